using System;
using System.Drawing;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class DeviceColor
    {
        public DeviceColor(Color color) { Color = color; }

        public Color Color { get; private set; }
    }
}
