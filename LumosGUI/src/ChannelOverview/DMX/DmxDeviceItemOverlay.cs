namespace Lumos.GUI.ChannelOverview.DMX
{
    /// <summary>The band of a device over its DMX channels in the channel overview.</summary>
    public class DmxDeviceItemOverlay : MatrixItemOverlay
    {
        /// <param name="deviceId">the device</param>
        /// <param name="deviceName">its name (the text of the band)</param>
        /// <param name="startIndex">index of its first channel in the matrix (0-based)</param>
        /// <param name="count">number of its channels</param>
        public DmxDeviceItemOverlay(string deviceId, string deviceName, int startIndex, int count)
            : base(startIndex, count, deviceName)
        {
            DeviceID = deviceId;
        }

        public string DeviceID { get; private set; }

        public string DeviceName
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
