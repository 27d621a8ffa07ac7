/*
 * Wraps an effect attached to a device property as a property-attachable facade. It passes the
 * parent property to the base and calls reloadFQN once the base constructor has finished.
 */
using Lumos.GUI.Facade.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyValue.Effect;

namespace Lumos.GUI.Facade.PropertyValue.Effect
{
    /// <summary>
    /// See <see cref="PropertyAttachableFacade"/>
    /// </summary>
    public class PropertyValueEffectFacade : PropertyAttachableFacade, IPropertyValueEffectFacade
    {
        public PropertyValueEffectFacade(IGUIPropertyValueEffect effect, IDevicePropertyFacade parentProperty)
            : base(effect, parentProperty)
        {
            reloadFQN();
        }
    }
}
