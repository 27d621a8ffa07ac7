using System;
using System.Drawing;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>An RGB colour with components 0..1.</summary>
    [Serializable]
    public class LumosColor
    {
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }

        public Color ColorValue
        {
            get { return ToStageViewColor(); }
            set
            {
                Red = value.R / 255.0;
                Green = value.G / 255.0;
                Blue = value.B / 255.0;
            }
        }

        /// <summary>Hue in degrees (0..360).</summary>
        public double Hue
        {
            get { return ToStageViewColor().GetHue(); }
        }

        /// <summary>Saturation (0..1) of the HSV model.</summary>
        public double Saturation
        {
            get
            {
                double max = Math.Max(Red, Math.Max(Green, Blue));
                return max <= 0 ? 0 : (max - Math.Min(Red, Math.Min(Green, Blue))) / max;
            }
        }

        /// <summary>Value (brightness, 0..1) of the HSV model: the largest component.</summary>
        public double Value
        {
            get { return Math.Max(Red, Math.Max(Green, Blue)); }
        }

        public Color ToStageViewColor()
        {
            return Color.FromArgb(ToByte(Red), ToByte(Green), ToByte(Blue));
        }

        private static int ToByte(double v)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
        }

        public override string ToString()
        {
            return string.Format("R{0:0.###} G{1:0.###} B{2:0.###}", Red, Green, Blue);
        }
    }
}
