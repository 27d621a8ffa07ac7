/*
 * Translates user-visible texts through a gettext-style catalog held in static state.
 * InitializeCatalog reads the .po files for a culture through ReadCatalog, builds a new dictionary
 * and then swaps it in, together with the culture and the language list, under one lock. The _, _p
 * and _n methods look a text up through Lookup and fill in arguments through Format, which uses
 * the selected culture. Until InitializeCatalog has run, the catalog is empty, so every text comes
 * back unchanged. Used as an attribute, an instance keeps a Key and a Text and translates Text
 * with Key as its context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LumosLIB.Tools.I18n
{
    /// <summary>
    /// Translation of user visible texts. A text without a translation in the loaded catalog is returned as it is.
    /// Used as an attribute too, to give an enum value or member a translatable text.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class T : Attribute
    {
        /// <summary>
        /// Always the first entry of the language list, and the fallback when the installed UI
        /// culture is the invariant one.
        /// </summary>
        public const string DefaultLanguage = "en";

        /// <summary>Folder below the startup path that holds one catalog per language (e.g. "de.po").</summary>
        public const string CATALOG_FOLDER = "Languages";

        /// <summary>
        /// Guards catalog and availableLanguages; InitializeCatalog also assigns CultureInfo inside
        /// the same lock.
        /// </summary>
        private static readonly object sync = new object();
        private static Dictionary<string, string> catalog = new Dictionary<string, string>();
        private static List<string> availableLanguages = new List<string> { DefaultLanguage };

        public T(string key, string text)
        {
            Key = key;
            Text = text;
        }

        public string Key { get; private set; }
        public string Text { get; private set; }

        public string TranslatedText { get { return _p(Key, Text); } }

        /// <summary>
        /// Format passes this culture to string.Format, so placeholders such as "{0:F1}" use its
        /// decimal separator.
        /// </summary>
        public static CultureInfo CultureInfo { get; private set; } = CultureInfo.GetCultureInfo(DefaultLanguage);

        public static string DefaultLanguageOnSystem
        {
            // The invariant culture (Mono under LANG=C) names no language ("iv"): then the default.
            get { return CultureInfo.InstalledUICulture.Equals(CultureInfo.InvariantCulture) ? DefaultLanguage : CultureInfo.InstalledUICulture.TwoLetterISOLanguageName; }
        }

        public static IEnumerable<string> AvailableLanguages
        {
            // Returns a copy, so a caller enumerating it is unaffected by a later
            // InitializeCatalog.
            get { lock (sync) return availableLanguages.ToArray(); }
        }

        /// <summary>
        /// Selects the language and loads its catalog from &lt;path&gt;/Languages/&lt;language&gt;.po.
        /// </summary>
        public static void InitializeCatalog(CultureInfo culture, string path)
        {
            var languages = new List<string> { DefaultLanguage };
            var newCatalog = new Dictionary<string, string>();
            // A null or empty path skips the folder entirely; the result is an empty catalog and
            // only the default language.
            string dir = string.IsNullOrEmpty(path) ? null : Path.Combine(path, CATALOG_FOLDER);
            if (dir != null && Directory.Exists(dir))
            {
                // Every .po file in the folder counts as an available language, whether or not it
                // matches the chosen culture.
                languages.AddRange(Directory.GetFiles(dir, "*.po").Select(Path.GetFileNameWithoutExtension));
                // For the culture de-AT, de.po is read first and de-AT.po second, so entries of
                // the regional file override the general ones; Distinct keeps a culture such as
                // "de" from loading the same file twice.
                foreach (string name in new[] { culture.TwoLetterISOLanguageName, culture.Name }.Distinct())
                {
                    string file = Path.Combine(dir, name + ".po");
                    if (File.Exists(file))
                        foreach (var entry in ReadCatalog(File.ReadAllLines(file, Encoding.UTF8)))
                            newCatalog[entry.Key] = entry.Value;
                }
            }
            // The new catalog was built outside the lock, so lookups wait only for these three
            // assignments.
            lock (sync)
            {
                CultureInfo = culture;
                catalog = newCatalog;
                availableLanguages = languages.Distinct().ToList();
            }
        }

        /// <summary>Reads the msgctxt/msgid/msgstr entries of a gettext catalog; the key of an entry with context is "context\u0004id".</summary>
        public static IEnumerable<KeyValuePair<string, string>> ReadCatalog(IEnumerable<string> lines)
        {
            // current remembers which field the last keyword line opened, so that following quoted
            // lines are appended to it.
            string ctxt = null, id = null, str = null, current = null;
            Func<KeyValuePair<string, string>?> flush = () =>
            {
                KeyValuePair<string, string>? result = null;
                // Entries with an empty msgid (the catalog header) or an empty msgstr (not yet
                // translated) are dropped, so lookups fall back to the source text.
                if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(str))
                    result = new KeyValuePair<string, string>(ctxt == null ? id : ctxt + "\u0004" + id, str);
                ctxt = id = str = current = null;
                return result;
            };
            // The appended empty line acts as a terminator that flushes the last entry when the
            // input ends without a blank line.
            foreach (string raw in lines.Concat(new[] { "" }))
            {
                string line = raw.Trim();
                // Blank lines and comment lines end an entry, but only once both its msgid and
                // msgstr have been read.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    if (id != null && str != null)
                    {
                        var entry = flush();
                        if (entry.HasValue) yield return entry.Value;
                    }
                    continue;
                }
                if (line.StartsWith("msgctxt "))
                {
                    // A new msgctxt or msgid right after a complete entry starts the next one, so
                    // entries need not be separated by blank lines.
                    if (id != null && str != null) { var entry = flush(); if (entry.HasValue) yield return entry.Value; }
                    current = "ctxt"; ctxt = Unquote(line.Substring(8));
                }
                else if (line.StartsWith("msgid "))
                {
                    if (id != null && str != null) { var entry = flush(); if (entry.HasValue) yield return entry.Value; }
                    current = "id"; id = Unquote(line.Substring(6));
                }
                else if (line.StartsWith("msgstr "))
                {
                    current = "str"; str = Unquote(line.Substring(7));
                }
                else if (line.StartsWith("\""))
                {
                    // Multi-line strings: a line holding only a quoted string extends whichever
                    // field was opened last.
                    if (current == "ctxt") ctxt += Unquote(line);
                    else if (current == "id") id += Unquote(line);
                    else if (current == "str") str += Unquote(line);
                }
            }
        }

        private static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
            // Resolves the escapes \n, \t, \" and \\ in that order after removing the outer
            // quotes.
            return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\"", "\"").Replace("\\\\", "\\");
        }

        private static string Lookup(string key)
        {
            string result;
            // A null key returns null without touching the dictionary, so callers can fall back
            // with ??.
            lock (sync)
                return key != null && catalog.TryGetValue(key, out result) ? result : null;
        }

        private static string Format(string text, object[] args)
        {
            // Without arguments the text is returned as it is, so a text with literal braces needs
            // no escaping in that case.
            if (text == null || args == null || args.Length == 0)
                return text;
            try
            {
                return string.Format(CultureInfo, text, args);
            }
            catch (FormatException)
            {
                // A translation whose placeholders do not match the arguments is shown unformatted
                // instead of throwing.
                return text;
            }
        }

        /// <summary>Translates <paramref name="text"/> and fills in the arguments.</summary>
        public static string _(string text, params object[] args)
        {
            return Format(Lookup(text) ?? text, args);
        }

        /// <summary>The translated description of the attribute, or null if there is none.</summary>
        public static string _(LumosLIB.Attributes.ParameterDescriptionAttribute description)
        {
            // A missing attribute or description gives null rather than an empty string.
            return description == null || description.Description == null ? null : _(description.Description);
        }

        /// <summary>Translates <paramref name="text"/> within the context <paramref name="context"/>.</summary>
        public static string _p(string context, string text, params object[] args)
        {
            // The text with context is preferred; without such an entry, the plain translation of
            // the text is used, and then the text itself.
            return Format(Lookup(context + "\u0004" + text) ?? Lookup(text) ?? text, args);
        }

        /// <summary>Translates the singular or plural form, chosen by <paramref name="n"/>.</summary>
        public static string _n(string singular, string plural, long n, params object[] args)
        {
            // Only n equal to 1 picks the singular: n = 0 or n = 2 both look up the plural text,
            // and the chosen text is then looked up on its own.
            string text = n == 1 ? singular : plural;
            return Format(Lookup(text) ?? text, args);
        }
    }
}
