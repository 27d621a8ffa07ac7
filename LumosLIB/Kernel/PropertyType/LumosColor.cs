/*
 * Holds an RGB colour as three doubles in 0..1, converts it to and from System.Drawing.Color, and
 * derives HSV values from it. ToString writes the same "R.. G.. B.." pattern that the
 * TypeConverter parses back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>An RGB colour with components 0..1.</summary>
    [Serializable]
    [TypeConverter(typeof(LumosColorTypeConverter))]
    public class LumosColor
    {
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }

        public Color ColorValue
        {
            get { return ToStageViewColor(); }
            // Maps each byte 0..255 to 0..1, e.g. R 128 gives about 0.502; alpha is dropped.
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
            // Taken from the byte-rounded colour, so it only has the precision of 8 bits per
            // channel.
            get { return ToStageViewColor().GetHue(); }
        }

        /// <summary>Saturation (0..1) of the HSV model.</summary>
        public double Saturation
        {
            get
            {
                double max = Math.Max(Red, Math.Max(Green, Blue));
                // Black (all components 0) gives 0 instead of dividing by zero; e.g. R1 G0.5 B0
                // gives (1 - 0) / 1 = 1.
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
            // Clamps to 0..1 before scaling, e.g. 1.2 gives 255, -0.1 gives 0, and 0.5 gives
            // 127.5, which rounds to even 128.
            return (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
        }

        public override string ToString()
        {
            // Formats with the current culture and at most three decimals, so 0.12345 is written
            // as 0.123.
            return string.Format("R{0:0.###} G{1:0.###} B{2:0.###}", Red, Green, Blue);
        }
    }

    /// <summary>Reads a colour from its text form "R1 G0.5 B0".</summary>
    public class LumosColorTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);
            // Each channel is a letter followed by a run of non-space characters, in R, G, B
            // order; letters match in either case, so "r1 g0.5 b0" is accepted.
            Match m = Regex.Match(text.Trim(), @"^R(\S+)\s+G(\S+)\s+B(\S+)$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new FormatException("No colour (R G B): " + text);
            // Parses with the culture passed in (the current culture when it is null); a part that
            // is not a number makes double.Parse throw.
            Func<int, double> part = i => double.Parse(m.Groups[i].Value, NumberStyles.Float, culture);
            return new LumosColor { Red = part(1), Green = part(2), Blue = part(3) };
        }
    }
}
