/*
 * Filters which sub-properties the inherited value draw handler draws, by checking each
 * sub-property's ID against a set that can be assigned after construction.
 */
using System.Collections.Generic;
using org.symefen.lumos.Kernel.Devices;
using Lumos.GUI.Facade.DeviceProperties;

namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler
{
    public class PropertyEffectDrawHandler : PropertyValueDrawHandler
    {
        public PropertyEffectDrawHandler(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, LumosPropertyGrid grid)
            : base(prop, propFacade, grid)
        {
        }

        public HashSet<string> DevicePropertyIDs { get; set; }

        protected override bool drawSubProperty(DeviceSubPropertyDescriptor sub)
        {
            // A null set draws every sub-property, while an empty set draws none.
            return DevicePropertyIDs == null || DevicePropertyIDs.Contains(sub.ID);
        }
    }
}
