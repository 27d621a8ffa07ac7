using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Lumos.GUI.Facade.Scene.Fanning;
using Lumos.GUI.UICustomization;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Exceptions;

namespace Lumos.GUI.Controls.PropertyGrid.Converter
{
	/// <summary>
	/// Reads fanned values ("10->20", "1s 2s") from text through the FannedValueManager and shows
	/// them as text.
	/// </summary>
	public class FannedValueConverter : TypeConverter
	{
		/// <summary>
		/// The container (or value) type the text must give; null lets any container fit.
		/// </summary>
		public Type ExpectedType { get; set; }

		/// <summary>
		/// Text is read and shown as times (milliseconds shown as seconds).
		/// </summary>
		public bool IsTimeConverter { get; set; }

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			if (string.IsNullOrWhiteSpace(text))
				return null;
			Type expected = ExpectedType;
			if (expected == null && context != null && context.PropertyDescriptor != null)
				expected = context.PropertyDescriptor.PropertyType;
			IFannedValueContainer container;
			if (!FannedValueManager.getInstance().tryConvertFannedValue(text, IsTimeConverter ? EUiValueType.Time : EUiValueType.ABSOLUTE, expected, out container))
				throw new ConverterException("No valid fanned value: " + text, EConverterExceptionReason.INVALID_FORMAT);
			return container;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var container = value as IFannedValueContainer;
			if (destinationType == typeof(string) && container != null)
			{
				if (!IsTimeConverter)
					return container.ToString();
				string op = string.IsNullOrEmpty(container.Operator) ? " " : container.Operator;
				return string.Join(op, container.FanningValues.Select(c => FormatTime(c)));
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		private static string FormatTime(object milliseconds)
		{
			double ms;
			if (milliseconds is IConvertible && double.TryParse(Convert.ToString(milliseconds, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out ms))
				return (ms / 1000.0).ToString("0.###", CultureInfo.InvariantCulture) + "s";
			return Convert.ToString(milliseconds, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The value as <typeparamref name="T"/>: the value itself, or for a fanned value its
		/// first fanning value (numbers are converted between number types).
		/// </summary>
		/// <returns>False if there is no such value.</returns>
		public static bool ConvertTo<T>(object value, out T result)
		{
			result = default(T);
			var container = value as IFannedValueContainer;
			if (container != null)
				value = container.FanningValues.FirstOrDefault(c => c != null);
			if (value is T)
			{
				result = (T)value;
				return true;
			}
			if (value is IConvertible && !(value is string) && typeof(IConvertible).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(string))
			{
				try
				{
					result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
					return true;
				}
				catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
				{
				}
			}
			return false;
		}
	}
}
