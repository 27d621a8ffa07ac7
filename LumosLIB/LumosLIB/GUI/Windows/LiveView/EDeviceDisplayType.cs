namespace LumosLIB.GUI.Windows.LiveView
{
    /// <summary>How a device is drawn in the live view.</summary>
    public enum EDeviceDisplayType
    {
        DEFAULT,
        IMAGE,
        ICON,
        CUSTOM_IMAGE
    }
}
