/*
 * A softdesk header control: a text field over a grid background, with a coloured bar on the left,
 * whose text, font and three colours are exposed as properties and as named generic parameters.
 * Setters marshal onto the control's Dispatcher with Invoke so they can be called from another
 * thread, and the colours are translated between System.Drawing.Color and WPF brushes. Parameters
 * lists the six settings, and getParameter, setParameter and testParameter switch on the same
 * names and fall back to the base control for anything else. As a sink, the header takes linked
 * values through SetLinkValue, turning colours into the bar colour and anything else into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using LumosLIB.Kernel;
using System.Drawing;
using Lumos.GUI.Windows.Softdesk.Designer;
using System.Windows.Media;
using System.Windows;
using LumosLIB.Tools;
using Color = System.Drawing.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Brush = System.Windows.Media.Brush;

namespace Lumos.GUI.src.Windows.Softdesk.Controls
{
    /// <summary>
    /// Header for softdesk.
    /// </summary>
    public partial class SDHeader : Lumos.GUI.Windows.Softdesk.Controls.AbstractSDControl
    {
        #region Properties

        public double FontSize
        {
            get
            {
                return TextField.FontSize;
            }
            set
            {
                // Dispatcher.Invoke runs synchronously, so the new size is applied before the
                // setter returns.
                TextField.Dispatcher.Invoke(() => TextField.FontSize = value);
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                return TextField.FontFamily;
            }
            set
            {
                TextField.Dispatcher.Invoke(() => TextField.FontFamily = value);
            }
        }

        public string Text
        {
            get
            {
                string val = "";
                // The lambda copies the text into val on the dispatcher thread; Invoke blocks
                // until it has run, so val holds the current text when returned.
                TextField.Dispatcher.Invoke(() => { return val = TextField.Text; });

                return val;
            }
            set
            {
                TextField.Dispatcher.Invoke(() => TextField.Text = value);
            }
        }

        public Color BaseColor
        {
            get
            {
                // Only a SolidColorBrush background has a single colour to report.
                SolidColorBrush b = MainGrid.Background as SolidColorBrush;
                if (b == null)
                {
                    // Any other or missing background is replaced by a transparent solid brush, so
                    // reading BaseColor can change what the grid shows.
                    b = new SolidColorBrush(System.Windows.Media.Colors.Transparent); ;
                    MainGrid.Background = b;
                }

                // Copies the ARGB channels one by one, e.g. WPF (255, 0, 128, 255) becomes the
                // same System.Drawing colour.
                return Color.FromArgb(b.Color.A, b.Color.R, b.Color.G, b.Color.B);
            }
            set
            {
                this.Dispatcher.Invoke(() =>
                {
                    Brush b = MainGrid.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B));
                    return b;
                });
            }
        }

        public Color ForeColor
        {
            get
            {
                SolidColorBrush b = TextField.Foreground as SolidColorBrush;
                if (b == null)
                {
                    // Unlike BaseColor and BarColor, a non-solid foreground is left in place and
                    // only reported as transparent.
                    b = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }

                return Color.FromArgb(b.Color.A, b.Color.R, b.Color.G, b.Color.B);
            }
            set
            {
                TextField.Dispatcher.Invoke(() =>
                {
                    Brush b = TextField.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B));
                    return b;
                });
            }
        }

        public Color BarColor
        {
            get
            {
                SolidColorBrush b = LeftBar.Background as SolidColorBrush;
                if (b == null)
                {
                    // The bar defaults to opaque white instead of transparent when it has no solid
                    // brush.
                    b = new SolidColorBrush(System.Windows.Media.Colors.White); ;
                    LeftBar.Background = b;
                }

                return Color.FromArgb(b.Color.A, b.Color.R, b.Color.G, b.Color.B);
            }
            set
            {
                LeftBar.Dispatcher.Invoke(() =>
                {
                    Brush b = LeftBar.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B));
                    return b;
                });
            }
        }

        /// <summary>
        /// Gets the meaningful identification of this control.
        /// It must be unique in the system (for example a combination with the parent).
        /// </summary>
        public override string Type
        {
            get { return ControlFactory.HEADER_TYPE; }
        }

        /// <summary>
        /// Gets the type of the softdsek control.
        /// </summary>
        public override Lumos.GUI.Windows.Softdesk.Controls.ESDControlType SDControlType
        {
            get { return Lumos.GUI.Windows.Softdesk.Controls.ESDControlType.Styling; }
        }

        /// <summary>
        /// Gets a value indicating whether the gui item is a sink
        /// e.g. receives a value.
        /// It must be connectable and linkable to a source.
        /// </summary>
        public override bool IsSinkControl { get => true; }

        public override void SetLinkValue(object newValue)
        {
            // Colour conversion is tried first, so any value ColorTools can read as a colour
            // recolours the bar and never becomes text.
            if(ColorTools.TryConvertToColor(newValue, out Color c, false))
            {
                BarColor = c;

            }else if (newValue != null)
            {
                // Null values are ignored; everything else is shown through ToString, e.g. 42
                // becomes "42".
                Text = newValue.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the gui item is a source
        /// e.g. provides a value.
        /// It must be connectable and linkable to a sink.
        /// </summary>
        public override bool IsSourceControl { get => false; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SDHeader"/> class.
        /// </summary>
        /// <param name="id">The ID.</param>
        public SDHeader(string id = null)
            : base(id)
        {
            // InitializeComponent builds TextField, MainGrid and LeftBar from the XAML, so the
            // properties can only be used after it has run.
            InitializeComponent();
        }

        #endregion

        #region Methods

        public override List<GenericParameter> Parameters
        {
            get
            {
                // The six header settings are appended after whatever the base control reports.
                List<GenericParameter> parameters = base.Parameters;

                parameters.Add(new GenericParameter("Text", typeof(string)));
                // The font family is edited as a string, offered as a choice among the installed
                // system font families.
                parameters.Add(new GenericParameter("FontFamily", typeof(string), values: System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.ToString()).ToArray()));
                parameters.Add(new GenericParameter("FontSize", typeof(double)));

                parameters.Add(new GenericParameter("BaseColor", typeof(Color)));
                parameters.Add(new GenericParameter("ForeColor", typeof(Color)));
                parameters.Add(new GenericParameter("BarColor", typeof(Color)));

                return parameters;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            // Cases must use the same names as the GenericParameter entries built in Parameters,
            // since parameters are matched only by Name.
            switch (parameter.Name)
            {
                case "Text":
                    {
                        return Text;
                    }
                case "FontFamily":
                    {
                        // Returned as a string to match the string-typed parameter; a null family
                        // gives an empty string.
                        return FontFamily?.ToString() ?? string.Empty;
                    }
                case "FontSize":
                    {
                        return FontSize;
                    }
                case "BaseColor":
                    {
                        return BaseColor;
                    }
                case "ForeColor":
                    {
                        return ForeColor;
                    }
                case "BarColor":
                    {
                        return BarColor;
                    }
                default:
                    return base.getParameter(parameter);
            }
        }

        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    {
                        // The casts expect exactly the types testParameter checks; a boxed int for
                        // FontSize, for example, throws InvalidCastException instead of
                        // converting.
                        Text = (string)value;
                        return true;
                    }
                case "FontFamily":
                    {
                        // The string is wrapped in a new FontFamily, which the setter then applies
                        // on the dispatcher.
                        FontFamily = new FontFamily((string)value);
                        return true;
                    }
                case "FontSize":
                    {
                        FontSize = (double)value;
                        return true;
                    }
                case "BaseColor":
                    {
                        BaseColor = (Color)value;
                        return true;
                    }
                case "ForeColor":
                    {
                        ForeColor = (Color)value;
                        return true;
                    }
                case "BarColor":
                    {
                        BarColor = (Color)value;
                        return true;
                    }
                default:
                    // For unknown names the return value is the base control's answer, while each
                    // of the six always reports true.
                    return base.setParameter(parameter, value);
            }
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    {
                        return value is string;
                    }
                case "FontFamily":
                    {
                        return value is string;
                    }
                case "FontSize":
                    {
                        // Only a boxed double passes; 12 as an int fails while 12.0 passes.
                        return value is double;
                    }
                case "BaseColor":
                case "ForeColor":
                case "BarColor":
                    {
                        // All three colour parameters expect System.Drawing.Color, not a WPF
                        // colour.
                        return value is Color;
                    }
                default:
                    return base.testParameter(parameter, value);
            }
        }

        #endregion

    }
}
