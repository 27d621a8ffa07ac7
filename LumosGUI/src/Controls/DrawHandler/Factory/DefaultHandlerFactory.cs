using System;
using System.Linq;

using Lumos.GUI.Windows;
using Lumos.GUI.Facade.Devices;

namespace Lumos.GUI.Controls.DrawHandler.Factory
{
    /// <summary>
    /// The Factory for the Default|apply-mode TreeGridHandler
    /// </summary>
    public class DefaultHandlerFactory : IDrawHandlerFactory
    {
        /// <summary>
        /// Getter/setter for the viewmode of this factory.
        /// This will define a default view mode for the handler to select
        /// </summary>
        public string ViewModeDefault { get; set; }

        /// <summary>
        /// Returning false means a null selection never gets a device group handler.
        /// </summary>
        public bool InvokeHandlerOnNull(IPropertyGridHandler handler)
        {
            return false;
        }

        /// <summary>
        /// A handler matches only a device group value of the same ID. Other value types, other
        /// handler types and null never match.
        /// </summary>
        public bool IsMatchingHandler(IPropertyGridHandler handler, object value)
        {
            bool match = value is IDeviceGroupFacade && handler is DeviceGroupHandler;
            if (match)
            {
                // This is compared by ID, so a different object for the same device group still
                // reuses the existing handler.
                match &= ((IDeviceGroupFacade)value).ID.Equals(((DeviceGroupHandler)handler).DeviceGroup.ID);
            }
            return match;
        }

        /// <summary>
        /// Returns null for anything that is not a device group, so the caller must handle a null
        /// result.
        /// </summary>
        public IPropertyGridHandler CreateHandler(LumosPropertyGrid grid, object value)
        {
            if (value is IDeviceGroupFacade)
            {
                var handler = new DeviceGroupHandler(grid, (IDeviceGroupFacade)value);
                //Select out viewmode
                if(ViewModeDefault != null && handler.ViewModes.Contains(ViewModeDefault))
                    handler.setViewMode(ViewModeDefault);
                return handler;
            }
            else
                return null;
        }
    }
}
