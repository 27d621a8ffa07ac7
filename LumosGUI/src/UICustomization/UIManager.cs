using System;
using System.Collections.Generic;
using System.Globalization;
using Lumos.GUI.UICustomization.Formatter;

namespace Lumos.GUI.UICustomization
{
    /// <summary>
    /// Hands out the format provider for each way of showing values (as value, as level, as
    /// time), used to show and to read fanned values and programmer values.
    /// </summary>
    public class UIManager
    {
        private static readonly UIManager instance = new UIManager();

        private readonly Dictionary<EUiValueType, UiFormatProvider> providers = new Dictionary<EUiValueType, UiFormatProvider>();

        private UIManager()
        {
            foreach (EUiValueType t in Enum.GetValues(typeof(EUiValueType)))
                providers[t] = new UiFormatProvider(t);
        }

        public static UIManager getInstance()
        {
            return instance;
        }

        public IFormatProvider GetProvider(EUiValueType type)
        {
            UiFormatProvider p;
            return providers.TryGetValue(type, out p) ? p : providers[EUiValueType.ABSOLUTE];
        }

        /// <summary>
        /// Formats numbers as the current culture does; the value is shown as it is stored.
        /// </summary>
        private class UiFormatProvider : IFormatProvider, IUiFormatProvider
        {
            private readonly EUiValueType type;

            public UiFormatProvider(EUiValueType type)
            {
                this.type = type;
            }

            public string FormatStyle
            {
                get { return type.ToString(); }
            }

            public EUiValueType SupportedType
            {
                get { return type; }
            }

            public double PreFormatCalculation(double input)
            {
                return input;
            }

            public double PostParseCalculation(double input)
            {
                return input;
            }

            public object GetFormat(Type formatType)
            {
                if (formatType == typeof(IUiFormatProvider))
                    return this;
                return CultureInfo.CurrentCulture.GetFormat(formatType);
            }
        }
    }
}
