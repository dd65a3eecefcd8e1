namespace Calrara.Fx.Models.JsonTypes.TypedModels
{
    /// <summary>
    /// Base of models stored by name, e.g. in a service property bag.
    /// </summary>
    public class CalraraNamedModel
    {
    }
}
