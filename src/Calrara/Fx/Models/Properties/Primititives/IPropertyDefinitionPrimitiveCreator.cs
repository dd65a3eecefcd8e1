namespace Calrara.Fx.Models.Properties.Primititives
{
    /// <summary>
    /// Creates the primitive form of a property definition's values.
    /// </summary>
    public interface IPropertyDefinitionPrimitiveCreator<TPropertyDefinition, TPropertyValue>
    {
    }
}
