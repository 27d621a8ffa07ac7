using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Controls.PropertyGrid.Converter
{
	/// <summary>
	/// Base of the converters that offer a fixed list of values: shows each value by its text and
	/// reads a text back into the value of that text.
	/// </summary>
	public abstract class AbstractListValueConverter : TypeConverter
	{
		/// <summary>The values offered for the edited item, or null if it has none.</summary>
		protected abstract object[] GetValues(ITypeDescriptorContext context);

		/// <summary>True if only the offered values may be chosen.</summary>
		protected virtual bool IsExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>The text a value is shown as.</summary>
		protected virtual string GetText(object value)
		{
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		/// <summary>The wrapped object of the edited row (the row object itself if it wraps nothing).</summary>
		protected static object GetEditedObject(ITypeDescriptorContext context)
		{
			if (context == null)
				return null;
			var wrapper = context.Instance as IPropertyToMethodWrapper;
			return wrapper != null ? wrapper.WrappedObject : context.Instance;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			var values = GetValues(context);
			return values != null && values.Length > 0;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return IsExclusive(context);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection((ICollection)GetValues(context) ?? new object[0]);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return value == null ? string.Empty : GetText(value);
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			var values = GetValues(context) ?? new object[0];
			// the shown text first, then the value's own text (an ID typed by hand)
			var found = values.FirstOrDefault(c => string.Equals(GetText(c), text, StringComparison.CurrentCultureIgnoreCase))
				?? values.FirstOrDefault(c => c != null && string.Equals(c.ToString(), text, StringComparison.OrdinalIgnoreCase));
			if (found != null)
				return found;
			Type type = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.PropertyType : null;
			if (type != null && type.IsEnum && Enum.GetNames(type).Any(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase)))
				return Enum.Parse(type, text, true);
			if (!IsExclusive(context))
				return text;
			throw new ConverterException("Not one of the allowed values: " + text, EConverterExceptionReason.NOT_CONVERTIBLE);
		}
	}

	/// <summary>
	/// Converter of device property values whose type has a list of values (enum types): the
	/// values are those of the edited property (IPropertyGridElement.EnumValues), or the members of
	/// an enum type.
	/// </summary>
	public class EnumValueConverter : AbstractListValueConverter
	{
		protected override object[] GetValues(ITypeDescriptorContext context)
		{
			var element = GetEditedObject(context) as IPropertyGridElement;
			if (element != null && element.EnumValues != null)
				return element.EnumValues.Cast<object>().ToArray();
			Type type = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.PropertyType : null;
			if (type != null && type.IsEnum)
				return Enum.GetValues(type).Cast<object>().ToArray();
			return null;
		}

		protected override bool IsExclusive(ITypeDescriptorContext context)
		{
			var element = GetEditedObject(context) as IPropertyGridElement;
			return element == null || element.FixedEnumValues != false;
		}

		protected override string GetText(object value)
		{
			var e = value as IEnumObject;
			return e != null ? e.ID : base.GetText(value);
		}
	}

	/// <summary>
	/// Converter of parameters that have a list of allowed values (ParameterBase.EnumValues).
	/// </summary>
	public class ParameterEnumValueConverter : AbstractListValueConverter
	{
		protected override object[] GetValues(ITypeDescriptorContext context)
		{
			var parameter = GetEditedObject(context) as ParameterBase;
			if (parameter == null || parameter.EnumValues == null)
				return null;
			// a value container stands for its value
			return parameter.EnumValues.Select(c => c is ParameterValueContainer ? ((ParameterValueContainer)c).Value : c).ToArray();
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var parameter = GetEditedObject(context) as ParameterBase;
			if (destinationType == typeof(string) && parameter != null && parameter.EnumValues != null)
			{
				var container = parameter.EnumValues.OfType<ParameterValueContainer>().FirstOrDefault(c => Equals(c.Value, value));
				if (container != null)
					return container.DisplayName;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var parameter = GetEditedObject(context) as ParameterBase;
			var text = value as string;
			if (text != null && parameter != null && parameter.EnumValues != null)
			{
				var container = parameter.EnumValues.OfType<ParameterValueContainer>().FirstOrDefault(c => string.Equals(c.DisplayName, text, StringComparison.CurrentCultureIgnoreCase));
				if (container != null)
					return container.Value;
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
