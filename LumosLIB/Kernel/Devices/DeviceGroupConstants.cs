namespace org.symefen.lumos.Kernel.Devices
{
    public static class DeviceGroupConstants
    {
        /// <summary>Name of a group's collection property that holds its devices and sub groups (in change messages).</summary>
        public const string PropertyName_DevicesAndGroups = "DevicesAndGroups";
    }
}
