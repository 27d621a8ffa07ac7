/*
 * Wraps a filter attached to a device property and passes it with its parent to the base, which
 * rejects a null parent. It then calls reloadFQN.
 */
using Lumos.GUI.Facade.DeviceProperties;

namespace Lumos.GUI.Facade.PropertyValue.Filter
{
    /// <summary>
    /// See <see cref="PropertyAttachableFacade"/>
    /// </summary>
    public class PropertyValueFilterFacade : PropertyAttachableFacade, IPropertyValueFilterFacade
    {
        public PropertyValueFilterFacade(IPropertyValueFilterFacade filter, IDevicePropertyFacade parentProperty)
            : base(filter, parentProperty)
        {
            reloadFQN();
        }
    }
}
