/*
 * Builds and recognises EffectHandler instances for the property grid, keyed by a device group or
 * by null when no group is given. CreateHandler makes a handler for a group facade or for null.
 * IsMatchingHandler lets an existing handler be reused when it holds the same group ID, or when
 * neither it nor the value has a group.
 */
using System;

using Lumos.GUI.Windows;
using Lumos.GUI.Facade.Devices;

namespace Lumos.GUI.Controls.DrawHandler.Factory
{
    /// <summary>
    /// The Factory for the EffectHandler
    /// </summary>
    class EffectHandlerFactory : IDrawHandlerFactory
    {
        public bool InvokeHandlerOnNull(IPropertyGridHandler handler)
        {
            return true;
        }

        public bool IsMatchingHandler(IPropertyGridHandler handler, object value)
        {
            var match = (value is IDeviceGroupFacade || value == null) && handler is EffectHandler;
            if (match)
            {
                // The XOR is true when exactly one side is null, so a handler with a group never
                // matches a null value, and a groupless handler never matches a group value.
                if ((value != null) ^ (((EffectHandler)handler).DeviceGroup != null))
                    match = false;
                else if (value != null && ((EffectHandler)handler).DeviceGroup != null)
                    match &= ((IDeviceGroupFacade)value).ID.Equals(((EffectHandler)handler).DeviceGroup.ID);
            }
            return match;
        }

        public IPropertyGridHandler CreateHandler(LumosPropertyGrid grid, object value)
        {
            if (value is IDeviceGroupFacade || value == null)
                return new EffectHandler(grid, value as IDeviceGroupFacade);
            else
                return null;
        }
    }
}
