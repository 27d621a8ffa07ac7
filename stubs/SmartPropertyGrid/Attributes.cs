// Stand-in for VisualHint SmartPropertyGrid: the attributes that configure a row (validators,
// displayed texts, feel, button settings) and the look/feel classes. Written from the GUI's callers.
using System;
using System.Collections.Generic;

namespace VisualHint.SmartPropertyGrid
{
	/// <summary>Decides whether a new value is accepted.</summary>
	public abstract class PropertyValidatorBase
	{
		public abstract bool Check(object value, bool modify);
	}

	/// <summary>Attaches a validator, created from its type and constructor arguments.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyValidatorAttribute : Attribute
	{
		public PropertyValidatorAttribute(Type validatorType, params object[] arguments)
		{
			Validator = (PropertyValidatorBase)Activator.CreateInstance(validatorType, arguments ?? new object[0]);
		}

		public PropertyValidatorBase Validator { get; private set; }
	}

	/// <summary>The texts shown for the values, in the order of the standard values (for a bool:
	/// the text for true, then for false).</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyValueDisplayedAsAttribute : Attribute
	{
		private readonly string[] texts;

		public PropertyValueDisplayedAsAttribute(params string[] texts)
		{
			this.texts = texts ?? new string[0];
		}

		public PropertyValueDisplayedAsAttribute(string trueText, string falseText)
			: this(new[] { trueText, falseText })
		{
		}

		internal string TextFor(object value, int index)
		{
			if (value is bool) index = (bool)value ? 0 : 1;
			return index >= 0 && index < texts.Length ? texts[index] : Convert.ToString(value);
		}
	}

	/// <summary>Names the registered feel a row uses (e.g. "button").</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyFeelAttribute : Attribute
	{
		public PropertyFeelAttribute(string feelName)
		{
			FeelName = feelName;
		}

		public string FeelName { get; private set; }
	}

	/// <summary>Caption of the button a "button" feel draws in the value column.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ButtonSettingsAttribute : Attribute
	{
		public ButtonSettingsAttribute(string text, bool fullWidth)
		{
			Text = text;
			FullWidth = fullWidth;
		}

		public string Text { get; private set; }
		public bool FullWidth { get; private set; }
	}

	/// <summary>How a row's value is drawn.</summary>
	public class PropertyLook
	{
	}

	/// <summary>Draws the row's "unit" value after its main value; the value column is split in
	/// two halves that are edited separately.</summary>
	public class PropertyUnitLook : PropertyLook
	{
	}

	/// <summary>How a row's value is edited; registered in the grid by name.</summary>
	public class PropertyFeel
	{
		internal PropertyFeel(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
