namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Reference to one version.
    /// </summary>
    public interface IVersionReference
    {
    }
}
