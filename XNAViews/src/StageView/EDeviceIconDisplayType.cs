/*
 * Two display choices for a device icon: image or preview.
 */
namespace org.symefen.lumos.XNAViews.StageView
{
	public enum EDeviceIconDisplayType { Image, Preview }
}
