using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace org.symefen.lumos.Kernel.Time
{
    /// <summary>
    /// Reads times typed by the user into milliseconds. Accepted: a number with a unit
    /// ("250ms", "1.5s", "2m", "2min", "1h"), a plain number (seconds) and clock forms
    /// ("m:ss", "h:mm:ss", each with optional ".fff").
    /// </summary>
    public class TimeConverter
    {
        private static readonly KeyValuePair<string, double>[] UNITS =
        {
            new KeyValuePair<string, double>("ms", 1),
            new KeyValuePair<string, double>("min", 60000),
            new KeyValuePair<string, double>("s", 1000),
            new KeyValuePair<string, double>("m", 60000),
            new KeyValuePair<string, double>("h", 3600000),
        };

        public bool TryParseString(string text, out long milliseconds)
        {
            milliseconds = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim().ToLowerInvariant();
            bool negative = text.StartsWith("-");
            if (negative) text = text.Substring(1).Trim();

            double ms;
            if (text.Contains(":"))
            {
                var parts = text.Split(':');
                if (parts.Length > 3) return false;
                ms = 0;
                for (int i = 0; i < parts.Length; i++)
                {
                    double v;
                    if (!double.TryParse(parts[i], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v)) return false;
                    if (i < parts.Length - 1 && v != Math.Floor(v)) return false;
                    ms = ms * 60 + v;
                }
                ms *= 1000;
            }
            else
            {
                double factor = 1000;
                foreach (var u in UNITS)
                {
                    if (text.EndsWith(u.Key))
                    {
                        factor = u.Value;
                        text = text.Substring(0, text.Length - u.Key.Length).Trim();
                        break;
                    }
                }
                double v;
                if (!double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v)) return false;
                ms = v * factor;
            }
            milliseconds = (long)Math.Round(negative ? -ms : ms);
            return true;
        }

        /// <summary>
        /// The step (a power of ten, at most <paramref name="baseFactor"/>) that fits the smallest of the
        /// values: small times move in small steps, long ones in steps of the base.
        /// </summary>
        public long CalculateMinimumTimeFactor(IEnumerable<long> values, long baseFactor)
        {
            var list = values == null ? new List<long>() : values.Select(Math.Abs).Where(v => v > 0).ToList();
            if (list.Count == 0) return baseFactor;
            long min = list.Min();
            long factor = baseFactor;
            while (factor > 1 && min < factor) factor /= 10;
            return Math.Max(1, factor);
        }
    }
}
