/*
 * Draws a device property's programmer value into the grid. The hook can wrap the facade for
 * relative editing, appends a property bound to "ProgrammerValue" with the attributes from
 * UIEditorManager, and then gives enum types that support images an image list. A top-level,
 * non-relative facade with no programmer value is painted in the conflict color. The constructor
 * subscribes to the grid's InPlaceCtrlVisible event so that a drop-down list for this property
 * applies changes in real time, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Lumos.GUI.Controls.PropertyGrid.UIEditor;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Resource;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.Resource;
using VisualHint.SmartPropertyGrid;
using ImageList = System.Windows.Forms.ImageList;

namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler {
	public class PropertyValueDrawHandler : AbstractPropertyDrawHandler {
		
		public PropertyValueDrawHandler(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, LumosPropertyGrid grid) : base(prop, propFacade, grid, EDrawOptions.ATTACHABLES) {
			// The grid keeps a reference to this handler through the event until Dispose removes
			// it.
			this.grid.InPlaceCtrlVisible += grid_InPlaceCtrlVisible;
		}
		
		public bool Relative {
			get; set;
		}
		
		public override void Dispose() {
			base.Dispose();
			grid.InPlaceCtrlVisible -= grid_InPlaceCtrlVisible;
		}
		
		protected override void drawPropertyHook(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, PropertyEnumerator root) {
			// The type check keeps a facade that is already relative from being wrapped a second
			// time.
			if(Relative && !(propFacade is DevicePropertyRelativeFacade)) propFacade = new DevicePropertyRelativeFacade(propFacade);
			List<Attribute> attributes = UIEditorManager.getInstance().getAttributesForValue(prop);
			PropertyEnumerator pe = grid.AppendProperty(root, propEnum, prop.DisplayName, propFacade, "ProgrammerValue", "", attributes.ToArray());
			pe.Property.Tag = prop;
			// This has to run after AppendProperty, because modifyProperty finds the new property
			// through grid.FindProperty(propEnum).
			modifyProperty(prop.Type);
			
			//No conflict -> No Prop => Color red
			if(!Relative && !(propFacade is IDeviceSubPropertyFacade)) {
				IGUIPropertyValue progProp = propFacade.ProgrammerPropValue;
				if(progProp == null) pe.Property.Value.BackColor = DeviceGroupHandler.ERROR_CONFLICT;
			}
		}
		
		protected override AbstractPropertyDrawHandler createSubPropertyHandler(DeviceSubPropertyDescriptor sub, IDeviceSubPropertyFacade subFacade) {
			return new PropertyValueDrawHandler(sub, subFacade, grid);
		}
		
		private void modifyProperty(PropertyTypeDescriptor type) {
			if(type.IsEnumType) {
				if(type.SupportsImageList) {
					ImageList imageList = new System.Windows.Forms.ImageList();
					imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
					
					// NullToEmpty lets a type whose EnumValues is null give an empty image list.
					foreach(IEnumObject eo in LumosTools.NullToEmpty(type.EnumValues)) {
						Image image;
						// A named image file that exists as a resource takes priority; otherwise a
						// 32x32 block of ImageColor is drawn, or white when no color is set.
						if(eo.ImageFile != null && ResourceManager.getInstance().existsResource(EResourceDataType.IMAGE, eo.ImageFile)) image = Image.FromStream(ResourceManager.getInstance().loadResource(EResourceDataType.IMAGE, eo.ImageFile).ToMS());
						else image = eo.ImageColor.GetValueOrDefault(Color.White).Color2Image(32, 32);
						// Each image is keyed by the enum ID, the same key that
						// AbstractDrawHandler.parentPropertyChanged looks up with IndexOfKey.
						imageList.Images.Add(eo.ID, image);
					}
					
					PropertyEnumerator pe = grid.FindProperty(propEnum);
					pe.Property.Value.ImageList = imageList;
				}
			}
		}
		
		private void grid_InPlaceCtrlVisible(object sender, InPlaceCtrlVisibleEventArgs e) {
			// The grid raises this event for every in-place control, so the handler checks both
			// the property id and the control type before acting.
			if(e.PropertyEnum.Property.Id == propEnum && e.InPlaceCtrl is PropInPlaceList) {
				PropInPlaceList list = e.InPlaceCtrl as PropInPlaceList;
				list.RealtimeChange = true;
			}
		}
		

	}
}
