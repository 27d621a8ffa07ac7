using System;

namespace LumosLIB.Tools.I18n
{
    /// <summary>
    /// A text that is passed on (e.g. across the connection) and translated where it is shown.
    /// </summary>
    [Serializable]
    public class Translatable
    {
        private Translatable(string text, object[] args, bool translated)
        {
            Text = text;
            Arguments = args ?? new object[0];
            IsTranslated = translated;
        }

        public string Text { get; private set; }
        public object[] Arguments { get; private set; }
        public bool IsTranslated { get; private set; }

        /// <summary>Creates a text that is already translated.</summary>
        public static Translatable CreateTranslated(string text)
        {
            return new Translatable(text, null, true);
        }

        /// <summary>Creates a text that is translated when shown.</summary>
        public static Translatable Create(string text, params object[] args)
        {
            return new Translatable(text, args, false);
        }

        public string Translated
        {
            get { return IsTranslated ? Text : T._(Text, Arguments); }
        }

        public override string ToString()
        {
            return Translated;
        }

        /// <summary>A plain text is translated when shown.</summary>
        public static implicit operator Translatable(string text)
        {
            return text == null ? null : Create(text);
        }

        public static implicit operator string(Translatable t)
        {
            return t == null ? null : t.Translated;
        }
    }
}

namespace LumosLIB.Tools.I18n
{
    public static class TranslationExtensions
    {
        /// <summary>The text translated (see <see cref="T._"/>).</summary>
        public static string _(this string text, params object[] args)
        {
            return T._(text, args);
        }
    }
}
