/*
 * A pan/tilt pair with value equality and a "pan/tilt" text form that the converter parses back.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A pan/tilt position.</summary>
    [Serializable]
    [TypeConverter(typeof(PositionTypeConverter))]
    public class Position : IEquatable<Position>
    {
        public Position() { }

        public Position(double pan, double tilt)
        {
            Pan = pan;
            Tilt = tilt;
        }

        public double Pan { get; set; }
        public double Tilt { get; set; }

        public bool Equals(Position other)
        {
            // Uses double.Equals, so NaN equals NaN; a null other is unequal.
            return other != null && Pan.Equals(other.Pan) && Tilt.Equals(other.Tilt);
        }

        public override bool Equals(object obj) { return Equals(obj as Position); }

        /// <summary>
        /// Multiplication binds tighter than ^, so this is (pan hash * 397) xor tilt hash; equal
        /// positions give equal hashes.
        /// </summary>
        public override int GetHashCode() { return Pan.GetHashCode() * 397 ^ Tilt.GetHashCode(); }

        /// <summary>
        /// Uses the current culture, while ConvertFrom parses with the culture it is given.
        /// </summary>
        public override string ToString() { return Pan + "/" + Tilt; }
    }

    /// <summary>Reads a position from its text form "pan/tilt".</summary>
    public class PositionTypeConverter : TypeConverter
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
            // Text with no slash or more than one, e.g. "1/2/3", throws; each part must parse as a
            // double, or double.Parse throws.
            string[] parts = text.Split('/');
            if (parts.Length != 2)
                throw new FormatException("No position (pan/tilt): " + text);
            return new Position(double.Parse(parts[0], NumberStyles.Float, culture), double.Parse(parts[1], NumberStyles.Float, culture));
        }
    }
}
