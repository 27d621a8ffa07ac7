using System;
using System.Drawing;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class DeviceColor
    {
        public DeviceColor(Color color) { Color = color; }

        public Color Color { get; private set; }

        /// <summary>The colour as the property grid shows it: its name, or "R, G, B".</summary>
        public override string ToString() { return new ColorConverter().ConvertToString(Color); }
    }
}
