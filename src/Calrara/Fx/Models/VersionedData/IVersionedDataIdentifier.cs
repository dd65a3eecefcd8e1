namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Identifies a versioned data item.
    /// </summary>
    public interface IVersionedDataIdentifier
    {
    }
}
