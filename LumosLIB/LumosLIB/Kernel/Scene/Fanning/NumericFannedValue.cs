using System;
using System.Drawing;
using System.Linq;
using Lumos.GUI.UICustomization;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosLIB.Kernel.Scene.Fanning
{
    /// <summary>Fanned numbers.</summary>
    [Serializable]
    [SupportsType(typeof(int))]
    [SupportsType(typeof(float))]
    public class NumericFannedValue : AbstractFannedValueContainer<double>
    {
        public NumericFannedValue(FannedValueCreationContext context) : base(context) { }

        public NumericFannedValue(string op, object[] values) : base(op, values) { }

        public static NumericFannedValue FromOperatorAndValues(string op, object[] values, EUiValueType uiType = EUiValueType.ABSOLUTE)
        {
            return new NumericFannedValue(op, values);
        }

        /// <summary>The numbers of a fanned double value, taking each value's number for the device <paramref name="fixtureIndex"/> (else the first).</summary>
        public static NumericFannedValue FromLumosDoubleFannedValue(LumosDoubleFannedValue value, int fixtureIndex = 0)
        {
            return new NumericFannedValue(value.Operator, value.TypedValues.Select(c => (object)(c.GetValueFor(fixtureIndex) ?? c.MinValue ?? 0.0)).ToArray());
        }

        /// <summary>All values plus <paramref name="delta"/>.</summary>
        public NumericFannedValue add(double delta)
        {
            return new NumericFannedValue(Operator, TypedValues.Select(c => (object)(c + delta)).ToArray());
        }

        /// <summary>Spreads the fan: the n-th value (from 0) plus n times <paramref name="delta"/>.</summary>
        public NumericFannedValue shift(double delta)
        {
            return new NumericFannedValue(Operator, TypedValues.Select((c, i) => (object)(c + i * delta)).ToArray());
        }
    }

    /// <summary>Fanned double values with one number per device.</summary>
    [Serializable]
    public class LumosDoubleFannedValue : AbstractFannedValueContainer<LumosDouble>
    {
        public LumosDoubleFannedValue(FannedValueCreationContext context) : base(context) { }

        public LumosDoubleFannedValue(string op, object[] values) : base(op, values) { }

        protected override bool TryConvert(object value, IFormatProvider format, out LumosDouble result)
        {
            if (base.TryConvert(value, format, out result))
                return true;
            double d;
            if (value != null && double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, format, out d))
            {
                result = new LumosDouble(new double?[] { d });
                return true;
            }
            return false;
        }

        public static LumosDoubleFannedValue FromNumericFannedValue(NumericFannedValue value)
        {
            return new LumosDoubleFannedValue(value.Operator, value.TypedValues.Select(c => (object)new LumosDouble(new double?[] { c })).ToArray());
        }
    }

    /// <summary>Fanned colours; as a value of sub-values its sub-value "color" is the colour (System.Drawing.Color) of its values.</summary>
    [Serializable]
    public class ColorFannedValue : AbstractFannedValueContainer<LumosColor>, ILumosValue
    {
        public ColorFannedValue(FannedValueCreationContext context) : base(context) { }

        public ColorFannedValue(string op, object[] values) : base(op, values) { }

        public static ColorFannedValue FromOperatorAndValues(string op, object[] values)
        {
            return new ColorFannedValue(op, values);
        }

        public static ColorFannedValue FromLumosColor(LumosColor color)
        {
            return new ColorFannedValue(string.Empty, new object[] { color });
        }

        ILumosValue ILumosValue.Clone()
        {
            return (ILumosValue)Clone();
        }

        public object GetSubValue(string subPropertyName)
        {
            return subPropertyName == "color" && TypedValues.Length > 0 ? (object)TypedValues[0].ColorValue : null;
        }

        /// <summary>The colour "color" given to every value.</summary>
        public bool SetSubValue(string subPropertyName, object value)
        {
            if (subPropertyName != "color" || !(value is Color))
                return false;
            SetValues(Operator, FanningValues.Select(c => (object)new LumosColor { ColorValue = (Color)value }).ToArray());
            return true;
        }

        /// <summary>Takes the operator and colours of the fanned colours given.</summary>
        public void SetBaseValue(object value)
        {
            var colors = value as ColorFannedValue;
            if (colors != null)
                SetValues(colors.Operator, colors.FanningValues);
        }
    }

    [Serializable]
    public class PositionFannedValue : AbstractFannedValueContainer<Position>
    {
        public PositionFannedValue(FannedValueCreationContext context) : base(context) { }

        public PositionFannedValue(string op, object[] values) : base(op, values) { }

        public static PositionFannedValue FromOperatorAndValues(string op, object[] values)
        {
            return new PositionFannedValue(op, values);
        }
    }

    [Serializable]
    public class ColorTempNumericFannedValue : AbstractFannedValueContainer<Kelvin>
    {
        public ColorTempNumericFannedValue(FannedValueCreationContext context) : base(context) { }

        public ColorTempNumericFannedValue(string op, object[] values) : base(op, values) { }

        public static ColorTempNumericFannedValue FromOperatorAndValues(string op, object[] values)
        {
            return new ColorTempNumericFannedValue(op, values);
        }
    }

    [Serializable]
    public class StrobeFannedValue : AbstractFannedValueContainer<Strobe>
    {
        public StrobeFannedValue(FannedValueCreationContext context) : base(context) { }

        public StrobeFannedValue(string op, object[] values) : base(op, values) { }

        public static StrobeFannedValue FromOperatorAndValues(string op, object[] values)
        {
            return new StrobeFannedValue(op, values);
        }
    }

    [Serializable]
    public class BladesFannedValue : AbstractFannedValueContainer<Blades>
    {
        public BladesFannedValue(FannedValueCreationContext context) : base(context) { }

        public BladesFannedValue(string op, object[] values) : base(op, values) { }

        public static BladesFannedValue FromBlades(Blades blades)
        {
            return new BladesFannedValue(string.Empty, new object[] { blades });
        }
    }

    [Serializable]
    public class RawFannedValue : AbstractFannedValueContainer<Raw>
    {
        public RawFannedValue(FannedValueCreationContext context) : base(context) { }

        public RawFannedValue(string op, object[] values) : base(op, values) { }

        public static RawFannedValue FromOperatorAndValues(string op, object[] values)
        {
            return new RawFannedValue(op, values);
        }
    }

    [Serializable]
    public class ScaleFannedValue : AbstractFannedValueContainer<Scale>
    {
        public ScaleFannedValue(FannedValueCreationContext context) : base(context) { }

        public ScaleFannedValue(string op, object[] values) : base(op, values) { }

        public static ScaleFannedValue FromOperatorAndValues(string op, object[] values)
        {
            return new ScaleFannedValue(op, values);
        }
    }
}
