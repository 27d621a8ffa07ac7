using System;
using System.ComponentModel;
using System.Globalization;
using DMXLIB.ValueTypes;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Input.v2;
using static org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter;

namespace Lumos.GUI.Controls.PropertyGrid.Converter
{
	/// <summary>
	/// Base of the converters between a value type and its text.
	/// </summary>
	public abstract class AbstractTextConverter<T> : TypeConverter
	{
		/// <summary>The value of a text; throws a <see cref="ConverterException"/> if the text is none.</summary>
		protected abstract T FromText(string text);

		protected virtual string ToText(T value)
		{
			return value == null ? string.Empty : value.ToString();
		}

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
			return text != null ? FromText(text) : base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && (value == null || value is T))
				return value == null ? string.Empty : ToText((T)value);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Shows a <see cref="NameNumberIDValue"/> as the ID it names and reads an ID.
	/// </summary>
	public class NameNumberIDConverter : AbstractTextConverter<NameNumberIDValue>
	{
		protected override NameNumberIDValue FromText(string text)
		{
			return string.IsNullOrWhiteSpace(text) ? null : new NameNumberIDValue(text.Trim());
		}
	}

	/// <summary>
	/// Shows a DMX address ("1.10" or "10", several separated by commas) and reads one back.
	/// </summary>
	public class DMXAddressConverter : AbstractTextConverter<DMXAddress>
	{
		protected override DMXAddress FromText(string text)
		{
			DMXAddress address;
			if (!DMXAddress.TryFromString(text, out address))
				throw new ConverterException("Not a DMX address: " + text, EConverterExceptionReason.INVALID_FORMAT);
			return address;
		}
	}

	/// <summary>
	/// Shows the rule of a scene list group; the rule is chosen in its editor, not typed.
	/// </summary>
	public class ScenelistGroupIntelligentSettingsConverter : AbstractTextConverter<ScenelistGroupIntelligentSettings>
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType != typeof(string) && base.CanConvertFrom(context, sourceType);
		}

		protected override ScenelistGroupIntelligentSettings FromText(string text)
		{
			throw new ConverterException("The rule is set in its editor", EConverterExceptionReason.NOT_CONVERTIBLE);
		}

		protected override string ToText(ScenelistGroupIntelligentSettings value)
		{
			string text = value.ToString();
			return string.IsNullOrEmpty(text) ? value.Type.ToString() : value.Type + ": " + text;
		}
	}

	/// <summary>
	/// Shows the value inside a <see cref="MultiTypeValue"/>; a text is read as a number or a
	/// boolean if it is one, else kept as text.
	/// </summary>
	public class MultiTypeValueConverter : AbstractTextConverter<MultiTypeValue>
	{
		protected override MultiTypeValue FromText(string text)
		{
			double d;
			bool b;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
				|| double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return new MultiTypeValue(d);
			if (bool.TryParse(text, out b))
				return new MultiTypeValue(b);
			return new MultiTypeValue(text);
		}
	}

	/// <summary>Converters of nullable numbers: an empty text is null.</summary>
	public class NullableByteConverter : NullableConverter
	{
		public NullableByteConverter() : base(typeof(byte?)) { }
	}

	public class NullableDoubleConverter : NullableConverter
	{
		public NullableDoubleConverter() : base(typeof(double?)) { }
	}

	public class NullableIntConverter : NullableConverter
	{
		public NullableIntConverter() : base(typeof(int?)) { }
	}

	public class NullableUIntConverter : NullableConverter
	{
		public NullableUIntConverter() : base(typeof(uint?)) { }
	}

	public class NullableLongConverter : NullableConverter
	{
		public NullableLongConverter() : base(typeof(long?)) { }
	}

	public class NullableULongConverter : NullableConverter
	{
		public NullableULongConverter() : base(typeof(ulong?)) { }
	}
}
