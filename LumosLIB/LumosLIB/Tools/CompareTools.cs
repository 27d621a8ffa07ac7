using System;
using System.Collections.Generic;

namespace LumosLIB.Tools
{
    public static class CompareTools
    {
        /// <summary>Culture-aware, case-insensitive comparer for names shown to the user.</summary>
        public static readonly IComparer<string> StringComparer = System.StringComparer.CurrentCultureIgnoreCase;

        public static int Compare<T, TKey>(this T a, T b, Func<T, TKey> key)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            TKey ka = key(a), kb = key(b);
            if (ka is string sa && kb is string sb)
                return StringComparer.Compare(sa, sb);
            return Comparer<TKey>.Default.Compare(ka, kb);
        }
    }
}
