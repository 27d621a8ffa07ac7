using System;
using System.Linq;
using System.Reflection;

namespace LumosLIB.Tools
{
    public static class ReflectionTools
    {
        /// <summary>The path of the file the assembly was loaded from (from its code base if it has no location), or null.</summary>
        public static string GetFileLocation(this Assembly assembly)
        {
            if (assembly == null || assembly.IsDynamic)
                return null;
            if (!string.IsNullOrEmpty(assembly.Location))
                return assembly.Location;
            Uri uri;
            return Uri.TryCreate(assembly.CodeBase, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : null;
        }

        public static bool isClassOrSubclass(this Type t, Type baseType)
        {
            return t != null && (t == baseType || t.IsSubclassOf(baseType));
        }

        public static bool inherritsType(this Type t, Type baseType)
        {
            return t != null && baseType.IsAssignableFrom(t);
        }

        public static bool implementsInterface(this Type t, Type iface)
        {
            return t != null && t.GetInterfaces().Contains(iface);
        }

        public static bool hasEmptyPublicConstructor(this Type t, bool allowAbstract = false)
        {
            return t != null && (allowAbstract || !t.IsAbstract) && t.GetConstructor(Type.EmptyTypes) != null;
        }

        public static bool hasPublicConstructorWithTypes(this Type t, params Type[] types)
        {
            return t != null && t.GetConstructor(types) != null;
        }

        public static bool hasAttributeAttached<T>(this Type t) where T : Attribute
        {
            return t != null && t.GetCustomAttributes(typeof(T), true).Any();
        }

        public static T getAttribute<T>(this Type t) where T : Attribute
        {
            return t == null ? null : (T)t.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }
    }
}
