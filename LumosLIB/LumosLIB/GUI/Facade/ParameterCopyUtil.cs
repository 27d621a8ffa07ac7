using System;
using System.Collections.Generic;
using LumosLIB.Kernel;

namespace LumosLIB.GUI.Facade
{
    public static class ParameterCopyUtil
    {
        /// <summary>Copies each parameter's value from <paramref name="get"/> to <paramref name="set"/>; a parameter that cannot be read is skipped.</summary>
        public static void CopyParameter<T>(IEnumerable<T> parameters, Func<T, object> get, Action<T, object> set) where T : ParameterBase
        {
            foreach (T p in parameters ?? new T[0])
            {
                object value;
                try
                {
                    value = get(p);
                }
                catch (KeyNotFoundException)
                {
                    continue;
                }
                catch (ArgumentException)
                {
                    continue;
                }
                set(p, value);
            }
        }
    }
}
