/*
 * Holds one or more absolute DMX start addresses and converts them to and from text.
 * TryParseSingle does all the reading: it accepts a plain number or a universe, separator and
 * channel, and checks the result against MaxAddress. The From methods wrap it, each throwing one
 * calling its Try counterpart. Format and ToString write the addresses back, by default in the
 * form they were read. Equality and hashing compare the whole address list, ordering looks only at
 * the first address, and the type converter reads single addresses for the component model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DMXLIB;

namespace org.symefen.lumos.Kernel.Devices
{
    /// <summary>
    /// One or more DMX start addresses. Addresses are absolute and 1-based: address 1 is channel 1 of
    /// the first universe, address 513 is channel 1 of the second. The text form is either absolute
    /// ("A", e.g. "513") or universe based ("U", e.g. "2.1", universes counted from 1); several
    /// addresses are separated by commas.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(DMXAddressTypeConverter))]
    public struct DMXAddress : IComparable<DMXAddress>, IComparable, IEquatable<DMXAddress>
    {
        /// <summary>
        /// Any of these separators marks the universe form, so "2:1", "2/1" and "2.1" are read the
        /// same; Format always writes '.'.
        /// </summary>
        private static readonly char[] UNIVERSE_SEPARATORS = { '.', ':', '/' };

        /// <summary>
        /// This array is null in default(DMXAddress), and every member treats null as no addresses.
        /// </summary>
        private readonly int[] _addresses;

        /// <summary>
        /// Only the factory methods below create instances; TryFromInt passes null for
        /// isUniverseBased because no text was read.
        /// </summary>
        private DMXAddress(int[] addresses, bool? isUniverseBased)
        {
            _addresses = addresses;
            IsUniverseBased = isUniverseBased;
        }

        public static int MaxAddress
        {
            // The highest valid absolute address, the product of the universe count and the
            // universe size.
            get { return LumosDMXConstants.MAX_DMX_UNIVERSES * LumosDMXConstants.UNIVERSE_SIZE; }
        }

        /// <summary>All start addresses (absolute, 1-based).</summary>
        public IEnumerable<int> Adresses
        {
            get { return _addresses ?? new int[0]; }
        }

        /// <summary>The first start address.</summary>
        public int Value
        {
            // A default instance yields 0, which is never a valid address.
            get { return _addresses != null && _addresses.Length > 0 ? _addresses[0] : 0; }
        }

        /// <summary>True when the text it was read from named the universe, null when not read from text.</summary>
        public bool? IsUniverseBased { get; private set; }

        public static void SplitAddressInAddressAndUniverse(int address, out int universe, out int value)
        {
            // The universe comes out zero-based: with a universe size of 512, address 513 gives
            // universe 512 / 512 = 1 and channel 512 % 512 + 1 = 1, while address 512 gives
            // universe 0 and channel 512.
            universe = (address - 1) / LumosDMXConstants.UNIVERSE_SIZE;
            value = (address - 1) % LumosDMXConstants.UNIVERSE_SIZE + 1;
        }

        public static bool TryFromInt(int address, out DMXAddress result)
        {
            result = default(DMXAddress);
            // Rejects 0, negatives and anything above MaxAddress; in that case result stays
            // default.
            if (address < 1 || address > MaxAddress) return false;
            result = new DMXAddress(new[] { address }, null);
            return true;
        }

        public static DMXAddress FromInt(int address)
        {
            DMXAddress result;
            if (!TryFromInt(address, out result)) throw new ArgumentOutOfRangeException("address", address, "DMX address out of range");
            return result;
        }

        public static bool TryFromStringSingle(string text, out DMXAddress result)
        {
            result = default(DMXAddress);
            int address;
            bool universeBased;
            // Reads exactly one address, so "1,2" fails because a comma is not part of an integer.
            if (!TryParseSingle(text, out address, out universeBased)) return false;
            result = new DMXAddress(new[] { address }, universeBased);
            return true;
        }

        public static DMXAddress FromStringSingle(string text)
        {
            DMXAddress result;
            if (!TryFromStringSingle(text, out result)) throw new FormatException("Not a DMX address: " + text);
            return result;
        }

        /// <summary>Reads one or more comma separated addresses.</summary>
        public static bool TryFromString(string text, out DMXAddress result)
        {
            result = default(DMXAddress);
            // Blank text fails, and so does an empty part between commas, such as in "1,,2" or
            // "5,".
            if (string.IsNullOrWhiteSpace(text)) return false;
            var list = new List<int>();
            bool universeBased = false;
            foreach (var part in text.Split(','))
            {
                int address;
                bool ub;
                // One bad part fails the whole text, and result stays default.
                if (!TryParseSingle(part, out address, out ub)) return false;
                list.Add(address);
                // If any part uses the universe form, the whole value counts as universe based, so
                // ToString then writes every address in that form.
                universeBased |= ub;
            }
            result = new DMXAddress(list.ToArray(), universeBased);
            return true;
        }

        private static bool TryParseSingle(string text, out int address, out bool universeBased)
        {
            address = 0;
            universeBased = false;
            if (string.IsNullOrWhiteSpace(text)) return false;
            // Trimming lets the parts of a comma list carry spaces, as in "1, 2.3".
            text = text.Trim();
            // Only the first separator splits the text, so "1.2.3" fails because "2.3" is not an
            // integer.
            var sep = text.IndexOfAny(UNIVERSE_SEPARATORS);
            if (sep < 0)
            {
                // NumberStyles.Integer accepts a sign, so "-5" parses here and is then rejected by
                // the range check at the end.
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out address)) return false;
            }
            else
            {
                int universe, channel;
                if (!int.TryParse(text.Substring(0, sep), NumberStyles.Integer, CultureInfo.InvariantCulture, out universe)
                    || !int.TryParse(text.Substring(sep + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out channel))
                    return false;
                // The universe has no upper bound here; a universe that is too high is caught by
                // the final range check.
                if (universe < 1 || channel < 1 || channel > LumosDMXConstants.UNIVERSE_SIZE) return false;
                // With a universe size of 512, "2.1" gives 1 * 512 + 1 = 513 and "1.512" gives
                // 512.
                address = (universe - 1) * LumosDMXConstants.UNIVERSE_SIZE + channel;
                universeBased = true;
            }
            // This single range check covers both forms.
            return address >= 1 && address <= MaxAddress;
        }

        private static string Format(int address, bool universe)
        {
            if (!universe) return address.ToString(CultureInfo.InvariantCulture);
            int u, v;
            SplitAddressInAddressAndUniverse(address, out u, out v);
            // Adds 1 because the split yields a zero-based universe, so 513 is written as "2.1".
            return (u + 1).ToString(CultureInfo.InvariantCulture) + "." + v.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>"U": universe.channel, "A": absolute; without a format the form it was read in.</summary>
        public string ToString(string format)
        {
            // "U" in any case forces the universe form; any other non-null format, not only "A",
            // gives the absolute form. With no format, a null IsUniverseBased counts as absolute.
            bool universe = string.Equals(format, "U", StringComparison.OrdinalIgnoreCase)
                            || (format == null && (IsUniverseBased ?? false));
            // A default instance formats as an empty string.
            return string.Join(",", Adresses.Select(a => Format(a, universe)));
        }

        public override string ToString()
        {
            return ToString(null);
        }

        public int CompareTo(DMXAddress other)
        {
            // Only the first address is compared, so "1,2" and "1,3" compare as equal even though
            // Equals returns false, and a default instance (value 0) sorts before every real
            // address.
            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object obj)
        {
            // Null or any other type counts as smaller, so this instance sorts after it.
            return obj is DMXAddress ? CompareTo((DMXAddress)obj) : 1;
        }

        public bool Equals(DMXAddress other)
        {
            // Compares the addresses in order and ignores IsUniverseBased, so "2.1" equals "513"
            // but "1,2" does not equal "2,1".
            return Adresses.SequenceEqual(other.Adresses);
        }

        public override bool Equals(object obj)
        {
            return obj is DMXAddress && Equals((DMXAddress)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same sequence Equals compares, so equal values get equal hashes; a
            // default instance hashes to 17.
            return Adresses.Aggregate(17, (h, a) => unchecked(h * 31 + a));
        }

        public static bool operator ==(DMXAddress a, DMXAddress b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(DMXAddress a, DMXAddress b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>Reads a DMX address from its text form (designer resources hold the start value of an address field so).</summary>
    public class DMXAddressTypeConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            // Only single addresses are accepted: a comma list or invalid text makes
            // FromStringSingle throw a FormatException.
            return text != null ? DMXAddress.FromStringSingle(text) : base.ConvertFrom(context, culture, value);
        }
    }
}
