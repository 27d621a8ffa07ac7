/*
 * Specialises IconEditor to pick general resources and turns the chosen picture string into a
 * DeviceImage by explicit conversion.
 */
namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    class DeviceImageEditor : IconEditor
    {
        public DeviceImageEditor() : base(org.symefen.lumos.Kernel.Resource.EResourceDataType.RESOURCE) { }

        protected override object CreateObjectFromPictureString(string val)
        {
            return (org.symefen.lumos.Kernel.Devices.DeviceImage)val;
        }
    }
}
