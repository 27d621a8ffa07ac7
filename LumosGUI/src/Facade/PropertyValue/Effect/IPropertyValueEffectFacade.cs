namespace Lumos.GUI.Facade.PropertyValue.Effect
{
    /// <summary>
    /// An effect attached to a device property, as seen by the GUI.
    /// </summary>
    public interface IPropertyValueEffectFacade : IPropertyAttachableFacade
    {
    }
}
