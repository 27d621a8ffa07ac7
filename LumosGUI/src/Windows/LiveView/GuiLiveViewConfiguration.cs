using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Resource;
using PropertyChangedEventArgs = org.symefen.lumos.Kernel.Naming.PropertyChangedEventArgs;

namespace Lumos.GUI.Windows.LiveView
{
	/// <summary>
	/// The settings of one stage view (name, background, options, grid, beam display, colours).
	/// Each setting is a parameter as well: the property grid edits them, the project's defaults
	/// ("Stageview") fill them, and the live view settings file keeps them by parameter name.
	/// </summary>
	public class GuiLiveViewConfiguration : ICloneable, IParameterable<GenericParameter>
	{
		private static readonly EGenericParameterOptions RW = EGenericParameterOptions.Default;

		private static readonly List<GenericParameter> parameters = new List<GenericParameter>
		{
			new GenericParameter("Name", typeof(string), RW),
			new GenericParameter("Background", typeof(string), RW),
			new GenericParameter("BackgroundLayout", typeof(ImageLayout), RW),
			new GenericParameter("Options", typeof(ELiveViewOptions), RW),
			new GenericParameter("GridSpace", typeof(double), RW),
			new GenericParameter("BeamDisplayType", typeof(string), RW, new object[] { "DISABLED", "DROPDOWN", "ENABLED" }),
			new GenericParameter("ForeColor", typeof(Color), RW),
			new GenericParameter("ForeColorSelected", typeof(Color), RW),
			new GenericParameter("BackColor", typeof(Color), RW),
			new GenericParameter("BackColorSelected", typeof(Color), RW),
			new GenericParameter("BackColorRelatedSelected", typeof(Color), RW),
		};

		private readonly Dictionary<string, object> values = new Dictionary<string, object>
		{
			{ "Name", LumosLIB.Tools.I18n.T._("Stage View") },
			{ "Background", null },
			{ "BackgroundLayout", ImageLayout.None },
			{ "Options", ELiveViewOptions.DEVICE_NUMBER | ELiveViewOptions.DEVICE_NAME | ELiveViewOptions.INTENSITY | ELiveViewOptions.SHOW_MENU_STRIP },
			{ "GridSpace", 20d },
			{ "BeamDisplayType", "ENABLED" },
			{ "ForeColor", Color.White },
			{ "ForeColorSelected", Color.Black },
			{ "BackColor", Color.FromArgb(64, 64, 64) },
			{ "BackColorSelected", Color.Orange },
			{ "BackColorRelatedSelected", Color.FromArgb(255, 220, 160) },
		};

		/// <summary>Raised with the property (= parameter) name and the new value.</summary>
		public event PropertyChangedEvent PropertyChanged;

		public string Name
		{
			get { return (string)values["Name"]; }
			set { Set("Name", value); }
		}

		/// <summary>ID of the background picture resource; null for none.</summary>
		public string Background
		{
			get { return (string)values["Background"]; }
			set { Set("Background", value); }
		}

		public ImageLayout BackgroundLayout
		{
			get { return (ImageLayout)values["BackgroundLayout"]; }
			set { Set("BackgroundLayout", value); }
		}

		public ELiveViewOptions Options
		{
			get { return (ELiveViewOptions)values["Options"]; }
			set { Set("Options", value); }
		}

		public bool HasOption(ELiveViewOptions option)
		{
			return (Options & option) == option;
		}

		public void SetOption(ELiveViewOptions option)
		{
			Options = Options | option;
		}

		public void ClearOption(ELiveViewOptions option)
		{
			Options = Options & ~option;
		}

		public double GridSpace
		{
			get { return (double)values["GridSpace"]; }
			set { Set("GridSpace", value); }
		}

		/// <summary>How beams are drawn: DISABLED, DROPDOWN or ENABLED.</summary>
		public string BeamDisplayType
		{
			get { return (string)values["BeamDisplayType"]; }
			set { Set("BeamDisplayType", value); }
		}

		public Color ForeColor
		{
			get { return (Color)values["ForeColor"]; }
			set { Set("ForeColor", value); }
		}

		public Color ForeColorSelected
		{
			get { return (Color)values["ForeColorSelected"]; }
			set { Set("ForeColorSelected", value); }
		}

		public Color BackColor
		{
			get { return (Color)values["BackColor"]; }
			set { Set("BackColor", value); }
		}

		public Color BackColorSelected
		{
			get { return (Color)values["BackColorSelected"]; }
			set { Set("BackColorSelected", value); }
		}

		public Color BackColorRelatedSelected
		{
			get { return (Color)values["BackColorRelatedSelected"]; }
			set { Set("BackColorRelatedSelected", value); }
		}

		/// <returns>true if the value changed</returns>
		private bool Set(string name, object value)
		{
			if (Equals(values[name], value))
				return false;
			values[name] = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name, value));
			return true;
		}

		public List<GenericParameter> Parameters
		{
			get { return parameters; }
		}

		public object getParameter(GenericParameter parameter)
		{
			if (parameter == null || !values.ContainsKey(parameter.Name))
				throw new KeyNotFoundException(parameter == null ? null : parameter.Name);
			return values[parameter.Name];
		}

		public bool setParameter(GenericParameter parameter, object value)
		{
			if (!testParameter(parameter, value))
				return false;
			return Set(parameter.Name, ToType(parameter, value));
		}

		public bool testParameter(GenericParameter parameter, object value)
		{
			if (parameter == null || !values.ContainsKey(parameter.Name))
				return false;
			try
			{
				object v = ToType(parameter, value);
				return v != null || !parameter.ParameterType.IsValueType;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The value in the parameter's type (a saved value may come back as text).</summary>
		private static object ToType(GenericParameter parameter, object value)
		{
			if (value == null || parameter.ParameterType.IsInstanceOfType(value))
				return value;
			if (parameter.ParameterType == typeof(double))
				return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
			return TypeDescriptor.GetConverter(parameter.ParameterType).ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
		}

		public void SaveParameters(ManagedTreeItem item)
		{
			ParameterTools.SaveParameters(this, item);
		}

		public void LoadParameters(ManagedTreeItem item)
		{
			ParameterTools.LoadParameters(this, item);
		}

		public object Clone()
		{
			GuiLiveViewConfiguration clone = new GuiLiveViewConfiguration();
			foreach (var pair in values)
				clone.values[pair.Key] = pair.Value;
			return clone;
		}
	}
}
