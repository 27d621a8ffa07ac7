using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lumos.GUI.UICustomization;

namespace LumosLIB.Kernel.Scene.Fanning
{
    /// <summary>
    /// A value fanned over several devices: an operator (how the values are spread, e.g. "->") and the values it
    /// spreads (<see cref="Values"/> as given, <see cref="FanningValues"/> as values of <see cref="FanningValuesType"/>).
    /// </summary>
    public interface IFannedValueContainer
    {
        string Operator { get; }
        object[] Values { get; }
        object[] FanningValues { get; }
        Type FanningValuesType { get; }
        bool isValid { get; }
        bool HasParameter { get; }
        /// <summary>True if all values lie within the bounds, false if not, null if the values cannot be compared.</summary>
        bool? isInRange(object lower, object upper);
    }

    /// <summary>Names a value type (besides the container's own) that a fanned value container takes.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SupportsTypeAttribute : Attribute
    {
        public SupportsTypeAttribute(Type supportedType)
        {
            SupportedType = supportedType;
        }

        public Type SupportedType { get; private set; }
    }

    /// <summary>What a fanned value is built from: the operator and the value parts of the entered text.</summary>
    public class FannedValueCreationContext
    {
        public FannedValueCreationContext(string op, string[] parts, EUiValueType uiType)
        {
            Operator = op ?? string.Empty;
            Parts = parts ?? new string[0];
            UiType = uiType;
        }

        public string Operator { get; private set; }
        public string[] Parts { get; private set; }
        public EUiValueType UiType { get; private set; }
        /// <summary>Format of the parts; invariant culture if not set.</summary>
        public IFormatProvider FormatProvider { get; set; }
    }

    /// <summary>A fanned value whose values are of type <typeparamref name="T"/>.</summary>
    [Serializable]
    public abstract class AbstractFannedValueContainer<T> : IFannedValueContainer, ICloneable
    {
        protected AbstractFannedValueContainer(FannedValueCreationContext context)
            : this(context.Operator, context.Parts.Cast<object>().ToArray(), context.FormatProvider)
        {
        }

        protected AbstractFannedValueContainer(string op, object[] values, IFormatProvider format = null)
        {
            SetValues(op, values, format);
        }

        /// <summary>Takes the operator and values in place of those the container holds.</summary>
        protected void SetValues(string op, object[] values, IFormatProvider format = null)
        {
            Operator = op ?? string.Empty;
            rawValues = values ?? new object[0];
            var typed = new object[rawValues.Length];
            bool valid = rawValues.Length > 0;
            for (int i = 0; i < rawValues.Length; i++)
            {
                T v;
                if (TryConvert(rawValues[i], format ?? CultureInfo.InvariantCulture, out v))
                    typed[i] = v;
                else
                    valid = false;
            }
            FanningValues = typed;
            isValid = valid;
        }

        public string Operator { get; private set; }
        private object[] rawValues;

        /// <summary>The values as given (texts, numbers or values).</summary>
        object[] IFannedValueContainer.Values { get { return rawValues; } }

        /// <summary>The values as <typeparamref name="T"/> (those that could be converted).</summary>
        public T[] Values { get { return TypedValues; } }
        public object[] FanningValues { get; private set; }
        public bool isValid { get; private set; }
        public virtual bool HasParameter { get { return false; } }
        public Type FanningValuesType { get { return typeof(T); } }

        public T[] TypedValues
        {
            get { return FanningValues.OfType<T>().ToArray(); }
        }

        /// <summary>The lowest value (the first if the values cannot be compared).</summary>
        public T LB
        {
            get { return Bound(-1); }
        }

        /// <summary>The highest value (the last if the values cannot be compared).</summary>
        public T HB
        {
            get { return Bound(1); }
        }

        private T Bound(int sign)
        {
            T[] v = TypedValues;
            if (v.Length == 0)
                return default(T);
            try
            {
                return v.Aggregate((a, b) => Comparer<T>.Default.Compare(b, a) * sign > 0 ? b : a);
            }
            catch (ArgumentException)
            {
                return sign < 0 ? v[0] : v[v.Length - 1];
            }
        }

        /// <summary>Converts one given value (a <typeparamref name="T"/>, a number or a text) into <typeparamref name="T"/>.</summary>
        protected virtual bool TryConvert(object value, IFormatProvider format, out T result)
        {
            result = default(T);
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            if (value == null)
                return false;
            double d = 0;
            bool isNumber = value is string
                ? double.TryParse(((string)value).Trim(), NumberStyles.Float, format, out d)
                : (value is IConvertible && TryToDouble(value, out d));
            if (typeof(T) == typeof(double))
            {
                if (!isNumber) return false;
                result = (T)(object)d;
                return true;
            }
            if (isNumber && FromNumber(d, out result))
                return true;
            if (value is string)
            {
                TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));
                if (conv.CanConvertFrom(typeof(string)))
                {
                    try
                    {
                        result = (T)conv.ConvertFromString(null, format as CultureInfo ?? CultureInfo.InvariantCulture, (string)value);
                        return result != null;
                    }
                    catch (Exception e) when (e is FormatException || e is NotSupportedException || e is ArgumentException)
                    {
                    }
                }
            }
            return false;
        }

        private static bool TryToDouble(object value, out double d)
        {
            try
            {
                d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                d = 0;
                return false;
            }
        }

        /// <summary>A <typeparamref name="T"/> from a number, through an explicit conversion of <typeparamref name="T"/> from double or int.</summary>
        private static bool FromNumber(double d, out T result)
        {
            result = default(T);
            foreach (Type from in new[] { typeof(double), typeof(int), typeof(float) })
            {
                MethodInfo m = typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(c => (c.Name == "op_Explicit" || c.Name == "op_Implicit") && c.ReturnType == typeof(T) && c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == from);
                if (m != null)
                {
                    result = (T)m.Invoke(null, new[] { Convert.ChangeType(from == typeof(double) ? d : Math.Round(d), from, CultureInfo.InvariantCulture) });
                    return true;
                }
            }
            return false;
        }

        public virtual bool? isInRange(object lower, object upper)
        {
            var comparer = System.Collections.Comparer.DefaultInvariant;
            try
            {
                return FanningValues.All(v => (lower == null || comparer.Compare(v, lower) >= 0) && (upper == null || comparer.Compare(v, upper) <= 0));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public object Clone()
        {
            var copy = (AbstractFannedValueContainer<T>)MemberwiseClone();
            copy.rawValues = (object[])rawValues.Clone();
            copy.FanningValues = (object[])FanningValues.Clone();
            return copy;
        }

        /// <summary>"time..." formats: the values are milliseconds, shown as seconds ("1.5s"); other formats as <see cref="ToString()"/>.</summary>
        public string ToString(string format)
        {
            if (format == null || !format.StartsWith("time", StringComparison.OrdinalIgnoreCase))
                return ToString();
            return string.Join(Operator.Length > 0 ? Operator : " ", FanningValues.Select(c =>
            {
                double ms;
                return c is IConvertible && double.TryParse(Convert.ToString(c, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out ms)
                    ? (ms / 1000.0).ToString("0.###", CultureInfo.InvariantCulture) + "s"
                    : Convert.ToString(c, CultureInfo.InvariantCulture);
            }));
        }

        public override string ToString()
        {
            return string.Join(Operator.Length > 0 ? Operator : " ", rawValues.Select(c => Convert.ToString(c, CultureInfo.InvariantCulture)));
        }
    }
}
