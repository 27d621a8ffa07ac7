using System;
using System.Linq;

namespace LumosLIB.Tools
{
    public static class EnumTools
    {
        /// <summary>All values of the enum as texts made by <paramref name="toString"/>.</summary>
        public static string[] GetValuesAsStrings<TEnum>(Func<TEnum, string> toString) where TEnum : struct
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(toString).ToArray();
        }
    }
}
