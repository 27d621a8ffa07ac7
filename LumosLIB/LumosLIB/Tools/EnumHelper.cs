using System;
using System.Linq;

namespace LumosLIB.Tools
{
    public static class EnumHelper
    {
        public static T GetAttributeFromEnumValue<T>(Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
