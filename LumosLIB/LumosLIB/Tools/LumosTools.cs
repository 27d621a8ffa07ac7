/*
 * Offers static extension helpers used throughout the library for streams, collections, strings,
 * conversions, range mapping and naming. Many of the collection helpers route their input through
 * NullToEmpty, so a null sequence behaves like an empty one. The conversion helpers build on
 * TryConvertToDouble and TryString2Double, which read strings with either a comma or a dot as the
 * decimal separator. NextName relies on MaxName and two regular expressions to find the next free
 * number for a name. The only state the class keeps is a shared Random, guarded by a lock in
 * Shuffle, and the two compiled-once regular expressions.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Resource;

namespace LumosLIB.Tools
{
    /// <summary>
    /// General helpers (collections, strings, conversions, streams) used throughout Lumos.
    /// </summary>
    public static class LumosTools
    {
        /// <summary>
        /// ObjectToString returns null for a null object only with Null; any other value gives an
        /// empty string.
        /// </summary>
        public enum EStringBehavior { Null, Empty, DONT_DISPLAY_EMPTY }

        /// <summary>
        /// Selects how RuleOfThree treats input outside the source range and negative results;
        /// Default clamps the input only.
        /// </summary>
        public enum ERuleOfThreeBehavior { Default, ReturnValueWhenOutside, DestinationHandlesNegatives }

        /// <summary>
        /// Decides whether ToListIfRequired may hand back the caller's own list instead of a copy.
        /// </summary>
        public enum EToCollectionBehaviour { AlwaysNewCollection, ReuseIfPossible }

        // ---------- streams ----------
        public static MemoryStream ToMS(this byte[] data)
        {
            // A null array gives an empty stream.
            return new MemoryStream(data ?? new byte[0]);
        }

        public static MemoryStream ToMS(this string data)
        {
            // Strings are written as UTF-8 bytes, and null gives an empty stream.
            return new MemoryStream(Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        public static async Task CopyStreamAsync(this Stream source, Stream destination, int blockSize, Action<long> progress = null, CancellationToken token = default(CancellationToken))
        {
            // A block size of zero or less falls back to an 81920-byte buffer.
            byte[] buffer = new byte[blockSize > 0 ? blockSize : 81920];
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                total += read;
                // progress receives the running total of bytes copied, not the size of the last
                // block: with 100-byte blocks it sees 100, 200, 300.
                progress?.Invoke(total);
            }
        }

        // ---------- collections ----------
        public static HashSet<T> ToHashSet<T>(IEnumerable<T> items)
        {
            // A null sequence gives an empty set.
            return new HashSet<T>(items ?? Enumerable.Empty<T>());
        }

        public static bool Empty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static bool NotEmpty<T>(this IEnumerable<T> items)
        {
            return !Empty(items);
        }

        public static IEnumerable<T> NullToEmpty<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        public static T[] NullToEmpty<T>(this T[] items)
        {
            return items ?? new T[0];
        }

        public static string NullToEmpty(this string s)
        {
            return s ?? string.Empty;
        }

        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> items)
        {
            return NullToEmpty(items).Where(c => c != null);
        }

        /// <summary>Runs the action for each item (all items are read first); true if there was at least one item.</summary>
        public static bool ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            bool any = false;
            // ToList reads every item before the first action runs, so the actions may add to or
            // remove from the source collection.
            foreach (T item in NullToEmpty(items).ToList())
            {
                action(item);
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Runs the action for each item. With <paramref name="enforceFirst"/> all items are read before the first action
        /// runs (so the actions may change the source); without, each item is handled as it is read.
        /// </summary>
        public static bool ForEach<T>(this IEnumerable<T> items, Action<T> action, bool enforceFirst)
        {
            if (enforceFirst)
                return ForEach(items, action);
            bool any = false;
            // Each item is handled as it is read, so the actions must not change the source
            // collection.
            foreach (T item in NullToEmpty(items))
            {
                action(item);
                any = true;
            }
            return any;
        }

        /// <summary>The items followed by <paramref name="more"/>.</summary>
        public static IEnumerable<T> Append<T>(this IEnumerable<T> items, params T[] more)
        {
            return NullToEmpty(items).Concat(more ?? new T[0]);
        }

        public static void AddRange<T>(this IList list, IEnumerable<T> items)
        {
            // Goes through the non-generic IList, so each item must be acceptable to the list's
            // Add at run time.
            foreach (T item in NullToEmpty(items))
                list.Add(item);
        }

        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (T item in NullToEmpty(items))
            {
                // Returns the zero-based position of the first match; -1 when nothing matches or
                // the sequence is null.
                if (predicate(item))
                    return i;
                i++;
            }
            return -1;
        }

        public static int IndexOf<T>(this IEnumerable<T> items, T value)
        {
            // object.Equals handles nulls on both sides, so a null value finds the first null
            // item.
            return IndexOf(items, c => Equals(c, value));
        }

        /// <summary>
        /// Pre-order, depth first: each item is yielded before everything below it. A child
        /// function returning null ends that branch, because NullToEmpty turns it into an empty
        /// sequence.
        /// </summary>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            foreach (T item in NullToEmpty(items))
            {
                yield return item;
                foreach (T sub in Traverse(children(item), children))
                    yield return sub;
            }
        }

        /// <summary>The item and, depth first, all items below it.</summary>
        public static IEnumerable<T> Traverse<T>(this T item, Func<T, IEnumerable<T>> children)
        {
            return Traverse(new[] { item }, children);
        }

        public static bool EqualsContent(IEnumerable a, IEnumerable b, IEqualityComparer comparer)
        {
            // The same reference, including two nulls, counts as equal before anything is
            // enumerated.
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            // Both sequences are read fully, so the counts can be compared before any item is.
            var la = a.Cast<object>().ToList();
            var lb = b.Cast<object>().ToList();
            if (la.Count != lb.Count) return false;
            for (int i = 0; i < la.Count; i++)
                if (!(comparer != null ? comparer.Equals(la[i], lb[i]) : Equals(la[i], lb[i])))
                    return false;
            return true;
        }

        /// <summary>The items as list: the same list if they are one and <paramref name="behaviour"/> allows it, else a new list.</summary>
        public static List<T> ToListIfRequired<T>(this IEnumerable<T> items, EToCollectionBehaviour behaviour = EToCollectionBehaviour.ReuseIfPossible)
        {
            // With ReuseIfPossible, changes to the returned list also change the caller's list.
            if (behaviour == EToCollectionBehaviour.ReuseIfPossible && items is List<T> c)
                return c;
            return NullToEmpty(items).ToList();
        }

        public static TValue TryGetWithDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue def = default(TValue))
        {
            TValue value;
            // A null dictionary or key returns the default instead of reaching TryGetValue.
            if (dict != null && key != null && dict.TryGetValue(key, out value))
                return value;
            return def;
        }

        public static TValue TryGetWithDefault<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dict, TKey key, TValue def = default(TValue))
        {
            return TryGetWithDefault((IDictionary<TKey, TValue>)dict, key, def);
        }

        // ---------- strings ----------
        public static string Implode<T>(this IEnumerable<T> items, string separator, bool skipEmpty = false)
        {
            // Null items become empty strings, which skipEmpty then drops along with items whose
            // ToString is empty.
            var strings = NullToEmpty(items).Select(c => c == null ? string.Empty : c.ToString());
            if (skipEmpty)
                strings = strings.Where(c => c.Length > 0);
            return string.Join(separator, strings);
        }

        public static string Implode<T>(this IEnumerable<T> items, char separator, bool skipEmpty = false)
        {
            return Implode(items, separator.ToString(), skipEmpty);
        }

        public static bool EqualsIgnoreCase(this string a, string b, bool trim = false)
        {
            if (a == null || b == null)
                return a == b;
            if (trim)
            {
                a = a.Trim();
                b = b.Trim();
            }
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string s, string part)
        {
            return s != null && part != null && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string ObjectToString(object o, EStringBehavior behavior = EStringBehavior.Null)
        {
            if (o == null)
                return behavior == EStringBehavior.Null ? null : string.Empty;
            // Uses the invariant culture, so 1.5 always becomes "1.5" whatever the thread culture.
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        public static string ToCamelcase(this string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // Underscores and spaces split the words, and empty pieces are dropped: "LIGHT_level
            // one" becomes "LightLevelOne".
            var parts = s.Split(new[] { '_', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(parts.Select(p => p.Substring(0, 1).ToUpperInvariant() + p.Substring(1).ToLowerInvariant()));
        }

        /// <summary>
        /// Splits a trailing number from the name before it: "Light 2" gives base "Light" and num
        /// "2", and so does "Light2".
        /// </summary>
        private static readonly Regex NumberedName = new Regex(@"^(?<base>.*?)\s*(?<num>\d+)$");
        /// <summary>
        /// Also accepts the number in brackets: "Light (3)" gives base "Light" and num "3".
        /// </summary>
        private static readonly Regex NumberedOrBracketedName = new Regex(@"^(?<base>.*?)\s*(\((?<num>\d+)\)|(?<num>\d+))$");

        /// <summary>
        /// Highest number used behind <paramref name="baseName"/> ("Name n" or "Name (n)") in the given names, or null if none.
        /// </summary>
        public static int? MaxName(IEnumerable<string> names, string baseName)
        {
            int? max = null;
            foreach (string n in NotNull(names))
            {
                // The bare base name counts as number 0, so "Light" alone still gives a result of
                // 0 and not null.
                if (n == baseName)
                    max = Math.Max(max ?? 0, 0);
                Match m = NumberedOrBracketedName.Match(n);
                int num;
                // The lazy base group leaves spaces before the number out of the base, which is
                // therefore compared with the trimmed baseName.
                if (m.Success && m.Groups["base"].Value == baseName.Trim() && int.TryParse(m.Groups["num"].Value, out num))
                    max = Math.Max(max ?? 0, num);
            }
            return max;
        }

        /// <summary>
        /// Returns <paramref name="name"/> if it is not used yet, else the name with the next free number appended.
        /// </summary>
        public static string NextName(this IEnumerable<string> names, string name)
        {
            // Null names are left out of the set of used names.
            var used = new HashSet<string>(NotNull(names));
            if (!used.Contains(name))
                return name;
            // A name that already ends in a number continues from its base: if "Light 2" is taken,
            // the base is "Light".
            Match m = NumberedName.Match(name);
            string baseName = m.Success ? m.Groups["base"].Value : name;
            // With the used names "Light", "Light 2" and "Light (3)", MaxName gives 3, so the
            // first candidate is "Light 4"; the loop skips any candidate that is still taken.
            int i = (MaxName(used, baseName) ?? 0) + 1;
            while (used.Contains(baseName + " " + i))
                i++;
            return baseName + " " + i;
        }

        public static string FormatDouble(double value, int? decimals, bool trimZeros)
        {
            // With decimals the value is rounded to that many places; without, up to 15 decimals
            // are shown and trailing zeros never appear.
            string s = decimals.HasValue ? value.ToString("F" + decimals.Value, CultureInfo.InvariantCulture) : value.ToString("0.###############", CultureInfo.InvariantCulture);
            // Trimming only happens when there is a decimal point, so "100" keeps its zeros while
            // "1.50" becomes "1.5" and "2.00" becomes "2".
            if (trimZeros && s.Contains("."))
                s = s.TrimEnd('0').TrimEnd('.');
            return s;
        }

        // ---------- conversions ----------
        public static bool IsNumeric(this object o)
        {
            double d;
            return o != null && TryConvertToDouble(o, out d);
        }

        public static bool TryConvertToDouble(this object o, out double value)
        {
            value = 0;
            if (o == null) return false;
            // Strings go through TryString2Double with no culture, so both "1.5" and "1,5" give
            // 1.5.
            if (o is string s)
                return TryString2Double(s, out value, null);
            try
            {
                // Types that Convert cannot turn into a double, such as DateTime, throw here and
                // give false.
                value = Convert.ToDouble(o, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static double? TryConvertToDouble(this object o)
        {
            double d;
            return TryConvertToDouble(o, out d) ? d : (double?)null;
        }

        public static bool TryConvertToInt32(object o, out int value)
        {
            value = 0;
            double d;
            // Strings must hold a plain integer: "1.5" gives false here, while the double 1.5 is
            // rounded below.
            if (o is string s)
                return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            // The range check runs before the cast, so values beyond int give false instead of
            // wrapping around.
            if (!TryConvertToDouble(o, out d) || d < int.MinValue || d > int.MaxValue)
                return false;
            // Math.Round rounds halves to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
            value = (int)Math.Round(d);
            return true;
        }

        public static int? TryConvertToInt32(this object o)
        {
            int i;
            return TryConvertToInt32(o, out i) ? i : (int?)null;
        }

        public static bool? TryConvertToBool(this object o)
        {
            bool b;
            if (o is bool bo) return bo;
            // Strings never fall through to the numeric case: "2" gives null, while the number 2
            // gives true.
            if (o is string s) return TryString2Bool(s, out b) ? b : (bool?)null;
            double d;
            // Any other number is true when it is not zero, so 0.0 gives false and -1 gives true.
            if (TryConvertToDouble(o, out d)) return d != 0;
            return null;
        }

        public static bool TryString2Bool(string s, out bool value)
        {
            value = false;
            if (s == null) return false;
            s = s.Trim();
            // bool.TryParse accepts "true" and "false" in any case.
            if (bool.TryParse(s, out value)) return true;
            // The words are matched ignoring case after trimming, so " YES " is true.
            if (s == "1" || s.EqualsIgnoreCase("yes") || s.EqualsIgnoreCase("on")) { value = true; return true; }
            if (s == "0" || s.EqualsIgnoreCase("no") || s.EqualsIgnoreCase("off")) { value = false; return true; }
            return false;
        }

        public static bool TryString2Int(string s, out int value)
        {
            return int.TryParse((s ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public static bool TryString2Double(string s, out double value, CultureInfo culture)
        {
            s = (s ?? string.Empty).Trim();
            if (culture != null)
                return double.TryParse(s, NumberStyles.Float, culture, out value);
            // Without a culture a comma is read as the decimal point: "3,25" becomes 3.25.
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // ---------- arithmetic ----------
        public static T Limit<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // The lower bound is checked first, so with min greater than max the result is min.
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        /// <summary>
        /// Maps <paramref name="value"/> from the range [srcMin, srcMax] to [dstMin, dstMax].
        /// </summary>
        public static double RuleOfThree(this double value, double srcMax, double srcMin, double dstMax, double dstMin, ERuleOfThreeBehavior behavior = ERuleOfThreeBehavior.Default)
        {
            // Except with ReturnValueWhenOutside, the value is clamped to the source range,
            // whichever of srcMax and srcMin is larger; with it, a value outside the range is
            // returned unmapped.
            if (behavior != ERuleOfThreeBehavior.ReturnValueWhenOutside)
                value = Math.Max(Math.Min(value, Math.Max(srcMax, srcMin)), Math.Min(srcMax, srcMin));
            else if (value < Math.Min(srcMax, srcMin) || value > Math.Max(srcMax, srcMin))
                return value;
            // An empty source range would divide by zero, so it maps every value to dstMin.
            if (srcMax == srcMin)
                return dstMin;
            // Value 50 with source 0 to 100 and destination 0 to 255 gives 50 / 100 * 255 + 0 =
            // 127.5.
            double result = (value - srcMin) / (srcMax - srcMin) * (dstMax - dstMin) + dstMin;
            // DestinationHandlesNegatives turns any negative result into 0.
            if (behavior == ERuleOfThreeBehavior.DestinationHandlesNegatives && result < 0)
                result = 0;
            return result;
        }

        /// <summary>Maps a percentage (0 to 100) to the range [dstMin, dstMax].</summary>
        public static double RuleOfThree(double percent, double dstMax, double dstMin)
        {
            // Percent 25 with destination 100 to 200 gives 25 / 100 * 100 + 100 = 125; values
            // outside 0 to 100 are clamped first.
            return RuleOfThree(percent, 100, 0, dstMax, dstMin);
        }

        // ---------- misc ----------
        public static bool EqualsReferential(object a, object b)
        {
            return ReferenceEquals(a, b);
        }

        public static void Log(this IEnumerable<IOError> errors, ILumosLog log)
        {
            // Null entries are skipped; passing the text as an argument to "{0}" keeps braces
            // inside it from being read as placeholders.
            foreach (IOError e in NotNull(errors))
                log.Warn("{0}", e.ToString());
        }

        /// <summary>
        /// Waits (spinning) until the task completes, the timeout in seconds passes or <paramref name="cancel"/> returns true.
        /// It pumps no messages: its caller is a worker thread waiting for work it invoked on the GUI thread (under Mono,
        /// Application.DoEvents on a worker handles the GUI thread's X events there, which corrupts them).
        /// </summary>
        public static bool SpinTillComplete(IAsyncResult task, CancellationTokenSource cts, int timeoutSeconds, Func<bool> cancel)
        {
            // The deadline is fixed once from the wall clock; the loop compares against it on
            // every pass.
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!task.IsCompleted)
            {
                if ((cancel != null && cancel()) || DateTime.Now > end)
                {
                    // On a timeout or a true cancel the token source, if given, is cancelled
                    // before false is returned.
                    cts?.Cancel();
                    return false;
                }
                // Sleeping one millisecond per pass keeps the wait from occupying a processor
                // core.
                Thread.Sleep(1);
            }
            return true;
        }

        // ---------- more extensions ----------
        public static bool Between<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // Both bounds are inclusive: 5.Between(1, 5) is true.
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static long ElapsedMicroSeconds(this System.Diagnostics.Stopwatch sw)
        {
            // Multiplying before dividing keeps the precision of the tick count when Frequency
            // does not divide it evenly.
            return sw.ElapsedTicks * 1000000L / System.Diagnostics.Stopwatch.Frequency;
        }

        /// <summary>The value with at most two decimals.</summary>
        public static string FormatDouble2(this double value)
        {
            // 3.14159 gives "3.14" and 2.5 gives "2.5", because FormatDouble drops the trailing
            // zero.
            return FormatDouble(Math.Round(value, 2), 2, true);
        }

        /// <summary>1st, 2nd, 3rd, 4th ...</summary>
        public static string FormatOrdinal(this int n)
        {
            int mod100 = Math.Abs(n) % 100, mod10 = Math.Abs(n) % 10;
            // 11, 12 and 13 (and 111, 212 and so on) take "th"; otherwise the last digit decides,
            // so 21 gives "21st" and 102 gives "102nd".
            string suffix = mod100 >= 11 && mod100 <= 13 ? "th" : mod10 == 1 ? "st" : mod10 == 2 ? "nd" : mod10 == 3 ? "rd" : "th";
            // The suffix comes from the absolute value, while the sign stays on the number: -1
            // gives "-1st".
            return n + suffix;
        }

        public static bool MoreThen<T>(this IEnumerable<T> items, int count)
        {
            // True if there are more than count items; it reads at most count + 1 of them.
            return NullToEmpty(items).Skip(count).Any();
        }

        /// <summary>True if there are fewer than <paramref name="count"/> items (counts no further than needed).</summary>
        public static bool LessThen<T>(this IEnumerable<T> items, int count)
        {
            // A count of zero or less gives false; with count 3, a sequence of two items gives
            // true and one of three gives false.
            return count > 0 && !NullToEmpty(items).Skip(count - 1).Any();
        }

        /// <summary>True if one of the texts equals <paramref name="value"/>, ignoring case.</summary>
        public static bool ContainsIgnoreCase(this IEnumerable<string> items, string value)
        {
            // Null items match only a null value.
            return NullToEmpty(items).Any(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Waits until the task completes, calling <paramref name="spin"/> (e.g. to pump window messages) meanwhile.</summary>
        public static void SpinTillComplete(this Task task, Action spin)
        {
            while (!task.IsCompleted)
            {
                // spin may be null; the loop then only sleeps until the task completes.
                if (spin != null)
                    spin();
                Thread.Sleep(1);
            }
        }

        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            T ignored;
            // Dequeues until empty; items added meanwhile by other threads are removed too if they
            // arrive before the queue runs dry.
            while (queue.TryDequeue(out ignored)) { }
        }

        public static bool None<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return !NullToEmpty(items).Any(predicate);
        }

        public static bool Exactly<T>(this IEnumerable<T> items, int count)
        {
            // Take(count + 1) stops reading after one item too many, so long sequences are not
            // counted in full.
            return NullToEmpty(items).Take(count + 1).Count() == count;
        }

        /// <summary>True if all items are equal (also for no or one item).</summary>
        public static bool Same<T>(this IEnumerable<T> items)
        {
            var list = NullToEmpty(items).ToList();
            // An empty list satisfies All without reaching list[0], so no or one item gives true.
            return list.All(c => EqualityComparer<T>.Default.Equals(c, list[0]));
        }

        public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> required)
        {
            var set = new HashSet<T>(NullToEmpty(items));
            // The set is built once from items, so each required element is checked in constant
            // time.
            return NullToEmpty(required).All(set.Contains);
        }

        public static IEnumerable<string> NotNullOrEmpty(this IEnumerable<string> items)
        {
            return NullToEmpty(items).Where(c => !string.IsNullOrEmpty(c));
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            var seen = new HashSet<TKey>();
            // The first item of each key is kept; later items with a key already seen are dropped.
            return NullToEmpty(items).Where(c => seen.Add(key(c)));
        }

        private static readonly Random random = new Random();

        /// <summary>Puts the items of the list in random order (in place).</summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            // Random is not thread-safe, so the shared instance is locked; the loop swaps each
            // position from the end with a randomly chosen one at or before it.
            lock (random)
                for (int i = list.Count - 1; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    T tmp = list[i];
                    list[i] = list[j];
                    list[j] = tmp;
                }
        }

        public static bool EqualsOneIgnoreCase(this string s, params string[] candidates)
        {
            // A null string matches a null candidate, because EqualsIgnoreCase treats two nulls as
            // equal.
            return candidates.Any(c => EqualsIgnoreCase(s, c));
        }

        /// <summary>Compares the texts without the characters in <paramref name="ignore"/>.</summary>
        public static bool EqualsIgnoreText(string a, string b, string ignore)
        {
            // Removes every character that appears in ignore, so with ignore " -" the texts "a-b
            // c" and "abc" are equal; two nulls are equal as well.
            Func<string, string> strip = x => x == null ? null : string.Concat(x.Where(c => ignore.IndexOf(c) < 0));
            return strip(a) == strip(b);
        }

        public static bool EqualsContent<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            // Compares by position with object.Equals.
            return EqualsContent((IEnumerable)a, (IEnumerable)b, null);
        }

        public static IEnumerable<Type> getInheritances(this Type t, bool includeInterfaces)
        {
            // Yields the base classes from the nearest one up to object, then the interfaces if
            // asked for.
            for (Type b = t == null ? null : t.BaseType; b != null; b = b.BaseType)
                yield return b;
            if (includeInterfaces && t != null)
                foreach (Type i in t.GetInterfaces())
                    yield return i;
        }

        public static IEnumerable<TAttr> getAttributes<TAttr>(this Type t) where TAttr : Attribute
        {
            // Inherited attributes are included, because GetCustomAttributes is called with
            // inherit set to true.
            return t == null ? Enumerable.Empty<TAttr>() : t.GetCustomAttributes(typeof(TAttr), true).OfType<TAttr>();
        }

        public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
        {
            foreach (T item in NullToEmpty(items))
                set.Add(item);
        }

        public static IEnumerable<string> ReadLines(this Stream stream)
        {
            // Disposing the reader, once enumeration ends or is abandoned, disposes the stream
            // too.
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    yield return line;
            }
        }

        /// <summary>Observes the task's exception so it is not raised as unobserved.</summary>
        public static Task IgnoreExceptions(this Task task)
        {
            // Reading Exception marks the fault as observed, so it is not raised later as
            // unobserved; the task itself is returned unchanged.
            task.ContinueWith(t => { var ignored = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }

        /// <summary>The task's result; an exception of type <typeparamref name="TException"/> inside it is thrown as it is.</summary>
        public static TResult ResultUnwrapException<TException, TResult>(this Task<TResult> task) where TException : Exception
        {
            try
            {
                return task.Result;
            }
            catch (AggregateException e)
            {
                // Nested AggregateExceptions are flattened first; the first inner exception of the
                // wanted type is thrown in place of the wrapper, otherwise the AggregateException
                // is rethrown.
                var inner = e.Flatten().InnerExceptions.OfType<TException>().FirstOrDefault();
                if (inner != null)
                    throw inner;
                throw;
            }
        }

        public static bool inherritsType<TBase>(this Type t)
        {
            // Forwards to ReflectionTools with the type argument as a Type.
            return ReflectionTools.inherritsType(t, typeof(TBase));
        }

        public static bool implementsInterface<TInterface>(this Type t)
        {
            return ReflectionTools.implementsInterface(t, typeof(TInterface));
        }

        /// <summary>A byte count as text (B, KB, MB, GB).</summary>
        public static string FormatBytes(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double v = bytes;
            int u = 0;
            // Divides by 1024 until the value is below 1024 or the largest unit is reached: 1536
            // gives "1.5 KB".
            while (Math.Abs(v) >= 1024 && u < units.Length - 1)
            {
                v /= 1024;
                u++;
            }
            // Plain bytes show no decimals; larger units show up to two.
            return (u == 0 ? v.ToString("0", CultureInfo.InvariantCulture) : v.ToString("0.##", CultureInfo.InvariantCulture)) + " " + units[u];
        }

        public static IntPtr Offset(IntPtr ptr, int offset)
        {
            // The address is widened to 64 bits before the offset is added, so the sum works for
            // 32-bit and 64-bit pointers alike.
            return new IntPtr(ptr.ToInt64() + offset);
        }
    }
}
