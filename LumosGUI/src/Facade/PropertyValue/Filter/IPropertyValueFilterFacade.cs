namespace Lumos.GUI.Facade.PropertyValue.Filter
{
    /// <summary>
    /// A filter attached to a device property, as seen by the GUI.
    /// </summary>
    public interface IPropertyValueFilterFacade : IPropertyAttachableFacade
    {
    }
}
