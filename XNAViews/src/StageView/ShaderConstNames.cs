namespace org.symefen.lumos.XNAViews.StageView
{
	/// <summary>
	/// Description of _ShaderConstNames.
	/// </summary>
	public class ShaderConstNames
	{
		public const string ICON_INTENSITY_PATH = "drawText";
		public const string ICON_IMAGE_PATH = "drawIconImage";		
		public const string ICON_PATH = "drawIcon";
		public const string ICON_STATUS_OVERLAY_PATH = "drawDeviceStatus";
		public const string ICON_SHUTTER_PATH = "drawIconShutter";
		public const string ICON_BLADES_PATH = "drawIconBlades";
		public const string ICON_MATRIX_PATH = "drawGenerateIcon";

		public const string ICON_IMAGE_NAME = "Group-./DeviceImage";
		//Icon IntensityEffect Name
		public const string ICON_INTENSITY_NAME = "IntensityEffect";
		//Icon DeviceIcon Name
		public const string DEVICE_ICON_NAME = "DeviceIcon";
		//Icon DeviceIconShutter Name
		public const string DEVICE_ICON_SHUTTER_NAME = "DeviceIconShutter";
		//Icon DeviceIconBlades Name
		public const string DEVICE_ICON_BLADES_NAME = "DeviceIconBlades";
		//Icon DeviceMatrix Name
		public const string DEVICE_ICON_MATRIX_NAME = "DeviceMatrix";
		//Icon DeviceStatusOverlay Name
		public const string ICON_STATUS_OVERLAY_NAME = "DeviceStatusOverlay";
	}
}
