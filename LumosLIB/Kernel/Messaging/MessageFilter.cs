/*
 * Filters messages for a listener by one parameter, or joins filters with | into one that passes
 * when any joined filter passes. CanPass reads the parameter through IMessage.getParameter and
 * compares it according to the option; a joined filter only asks its parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace org.symefen.lumos.Kernel.Messaging
{
    public enum EFilterOption
    {
        /// <summary>Passes if the parameter equals one of the values.</summary>
        OR_LIST_MATCH,
        /// <summary>Passes if the parameter equals none of the values.</summary>
        NOT_IN_LIST,
        /// <summary>Passes if the parameter (as text) matches one of the regular expressions; passes everything without one.</summary>
        REGEX
    }

    /// <summary>
    /// Decides whether a message reaches a listener, by one message parameter. Filters joined with | pass a message
    /// if one of them does.
    /// </summary>
    [Serializable]
    public class MessageFilter
    {
        private readonly List<MessageFilter> alternatives = new List<MessageFilter>();

        public MessageFilter(string parameterName, EFilterOption option, params object[] values)
        {
            ParameterName = parameterName;
            Option = option;
            // A null values argument gives an empty list. Then OR_LIST_MATCH never passes,
            // NOT_IN_LIST always passes and REGEX passes everything.
            Values = values ?? new object[0];
        }

        private MessageFilter(IEnumerable<MessageFilter> alternatives)
        {
            this.alternatives.AddRange(alternatives);
            Values = new object[0];
        }

        public string ParameterName { get; private set; }
        public EFilterOption Option { get; private set; }
        public object[] Values { get; private set; }

        public bool CanPass(IMessage message)
        {
            // A joined filter ignores its own ParameterName and Option. A null message fails every
            // part, so it fails the joined filter too.
            if (alternatives.Count > 0)
                return alternatives.Any(c => c.CanPass(message));
            if (message == null)
                return false;
            object value = message.getParameter(ParameterName);
            switch (Option)
            {
                case EFilterOption.OR_LIST_MATCH:
                    return Values.Any(v => ValueEquals(v, value));
                case EFilterOption.NOT_IN_LIST:
                    return !Values.Any(v => ValueEquals(v, value));
                case EFilterOption.REGEX:
                    if (Values.Length == 0)
                        return true;
                    // The regex is not anchored, so the pattern "Log" matches "KernelLogManager".
                    // A null parameter becomes "", and numbers convert with the invariant culture,
                    // e.g. 1.5 to "1.5". Null patterns are skipped, so a list of only nulls passes
                    // nothing.
                    string s = value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    return Values.Where(v => v != null).Any(v => Regex.IsMatch(s, v.ToString()));
                default:
                    return false;
            }
        }

        private static bool ValueEquals(object a, object b)
        {
            if (Equals(a, b))
                return true;
            // Falls back to ordinal comparison of the texts, so 5 matches "5". Two nulls are
            // equal, so a null in the list matches a parameter that returns null.
            return a != null && b != null && string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        public static MessageFilter operator |(MessageFilter a, MessageFilter b)
        {
            if (a == null) return b;
            if (b == null) return a;
            var parts = new List<MessageFilter>();
            // Flattens joined filters, so a | b | c holds three parts rather than a nested pair;
            // if either side is null, the other is returned as it is.
            parts.AddRange(a.alternatives.Count > 0 ? a.alternatives : new List<MessageFilter> { a });
            parts.AddRange(b.alternatives.Count > 0 ? b.alternatives : new List<MessageFilter> { b });
            return new MessageFilter(parts);
        }
    }
}
