namespace Calrara.Fx.Models.Features
{
    /// <summary>
    /// A parameter a feature target resolver needs.
    /// </summary>
    public class FeatureParam
    {
        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public string Name { get; set; }
    }
}
