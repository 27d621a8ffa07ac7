using Lumos.GUI.Facade.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;

namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler
{
	/// <summary>
	/// One drawn device property: its handler, its descriptor and facade, and the grid ID of its row.
	/// </summary>
	public class PropertyBag
	{
		public readonly IPropertyDrawHandler Handler;
		public readonly DevicePropertyDescriptor Deviceproperty;
		public readonly IDevicePropertyFacade DevicepropertyFacade;
		public readonly int Property;

		public PropertyBag(IPropertyDrawHandler handler, DevicePropertyDescriptor deviceProperty, IDevicePropertyFacade devicePropertyFacade, int property)
		{
			Handler = handler;
			Deviceproperty = deviceProperty;
			DevicepropertyFacade = devicePropertyFacade;
			Property = property;
		}
	}
}
