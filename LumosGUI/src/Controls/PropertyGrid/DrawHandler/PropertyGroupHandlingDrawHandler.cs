/*
 * Draws a device property as a group size with a group-handling unit beside it. The main value is
 * bound to the facade's "ProgrammerGroupSize" member and checked by LumosValidatorMinMax, with 1
 * and null as its arguments. A second "unit" value is bound to "ProgrammerGroupHandling" and lists
 * each enum value as translated text in brackets. Sub-properties are drawn by new instances of
 * this same handler. GroupHandlingLook adds nothing to PropertyUnitLook and serves as a type of
 * its own.
 */
using Lumos.GUI.Controls.PropertyGrid.Validator;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Resource;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.Resource;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler {
	public class PropertyGroupHandlingDrawHandler : AbstractPropertyDrawHandler {
		
		/// <summary>
		/// These fields keep the text as DummyT._ returns it, and T._ translates it on every lookup
		/// in GroupHandling2String.
		/// </summary>
		private static readonly string CONCAT_GROUPS = DummyT._("Concat Groups");
		private static readonly string GROUP_IS_DEVICE = DummyT._("Group is Device");
		private static readonly string PARALLEL_GROUPS = DummyT._("Parallel Groups");
		
		public PropertyGroupHandlingDrawHandler(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, LumosPropertyGrid grid) : base(prop, propFacade, grid, EDrawOptions.NONE) {
		}
		
		protected override void drawPropertyHook(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, PropertyEnumerator root) {
			PropertyEnumerator pe = grid.AppendProperty(root, propEnum, prop.Name, propFacade, "ProgrammerGroupSize", "", new PropertyValidatorAttribute(typeof(LumosValidatorMinMax), 1, null));
			
			// The lambda passes "[{0}]" as the format, so CONCAT_GROUPS is shown as its translated
			// text in brackets, for example "[Concat Groups]" when no translation applies.
			pe.Property.AddValue("unit", propFacade, "ProgrammerGroupHandling", new PropertyValueDisplayedAsAttribute(EnumTools.GetValuesAsStrings<EPropertyValueGroupHandling>(c => GroupHandling2String(c, "[{0}]"))));
			pe.Property.Look = new GroupHandlingLook();
			// The "editunit" feel is looked up by name from those registered on the grid.
			pe.Property.Feel = grid.GetRegisteredFeel("editunit");
			pe.Property.Tag = prop;
		}
		
		protected override AbstractPropertyDrawHandler createSubPropertyHandler(DeviceSubPropertyDescriptor sub, IDeviceSubPropertyFacade subFacade) {
			return new PropertyGroupHandlingDrawHandler(sub, subFacade, grid);
		}

		private string GroupHandling2String(EPropertyValueGroupHandling handling, string format) {
			string basic = GroupHandling2String(handling);
			return string.Format(format, basic);
		}

		private string GroupHandling2String(EPropertyValueGroupHandling handling) {
			switch(handling) {
				case EPropertyValueGroupHandling.CONCAT_GROUPS: return T._(CONCAT_GROUPS);
				case EPropertyValueGroupHandling.GROUP_IS_DEVICE: return T._(GROUP_IS_DEVICE);
				case EPropertyValueGroupHandling.PARALLEL_GROUPS: return T._(PARALLEL_GROUPS);
				// An enum value with no case here throws, which aborts building the list of unit
				// strings, so every new member of EPropertyValueGroupHandling needs its own case.
				default: throw new System.InvalidOperationException("Unable to find String for EPropertyValueGroupHandling: " + handling);
			}
		}
	}
		
	internal class GroupHandlingLook : PropertyUnitLook {

	}
}
