using System;
using Lumos.GUI.UICustomization;
using LumosLIB.Kernel.Scene.Fanning;

namespace org.symefen.lumos.Kernel.Scene.Fanning.Parameter
{
    /// <summary>
    /// Checks fanned values whose values refer to a parameter: the values must be of a kind that the UI type shows.
    /// </summary>
    public sealed class ParameterManager
    {
        private static readonly ParameterManager instance = new ParameterManager();

        private ParameterManager() { }

        public static ParameterManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// True if <paramref name="container"/> has no parameter, or if its values fit <paramref name="uiType"/>:
        /// times and levels are numbers, absolute values may be of any type.
        /// </summary>
        public bool ValidateFannedValue(IFannedValueContainer container, EUiValueType uiType)
        {
            if (container == null)
                return false;
            if (!container.HasParameter || uiType == EUiValueType.ABSOLUTE)
                return true;
            Type t = container.FanningValuesType;
            return t != null && (t == typeof(double) || t == typeof(float) || t == typeof(long) || t == typeof(int) || t == typeof(uint) || t == typeof(ulong));
        }
    }
}
