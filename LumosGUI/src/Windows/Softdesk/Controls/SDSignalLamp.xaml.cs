/*
 * A softdesk sink control that shows an incoming link value as a lamp by changing the opacity,
 * fill and glow of ellipses defined in its XAML. SetLinkValue tries the value as a number first,
 * then as a boolean, then as a color. Numbers are mapped between OffValue and OnValue, either
 * smoothly or on/off depending on Dimmable. LampColor and OffColor copy System.Drawing colors into
 * the XAML gradient stops and glow. The five settings are exposed by name through Parameters,
 * getParameter, setParameter and testParameter, so a new setting has to be added to all four.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LumosLIB.Kernel;
using LumosLIB.Tools;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaction logic for SDSignalLamp.xaml
    /// </summary>
    public partial class SDSignalLamp : AbstractSDControl
    {
        public double OffValue { get; set; } = 0;

        public double OnValue { get; set; } = 1;

        public bool Dimmable { get; set; } = true;
        
        private System.Drawing.Color _lampColor = System.Drawing.Color.Red;
        private System.Drawing.Color _offColor = System.Drawing.Color.Black;

        public System.Drawing.Color LampColor
        {
            get { return _lampColor; }
            set
            {
                // Copies the System.Drawing channels into a WPF Color and writes the XAML elements
                // directly, without the Dispatcher that SetLinkValue uses.
                RadialOuter.Color = GlowEffect.Color =
                    new Color {A = value.A, R = value.R, G = value.G, B = value.B};

                    // The inner stop is white for any lamp color, which gives the lamp a bright
                    // center.
                    RadialInner.Color = Colors.White;
                
                
                _lampColor = value;

            }
        }

        public System.Drawing.Color OffColor
        {
            get { return _offColor; }
            set
            {
                OffEllipseRadialOuter.Color =
                    new Color {A = value.A, R = value.R, G = value.G, B = value.B};

                // Any off color other than black gets a white inner stop. Black keeps both stops
                // black, so the off ellipse shows no highlight.
                if (value != System.Drawing.Color.Black)
                    OffEllipseRadialInner.Color = Colors.White;
                else
                {
                    OffEllipseRadialInner.Color = Colors.Black;
                }


                _offColor = value;

            }
        }


        public SDSignalLamp(string id = null) : base(id)
        {
            InitializeComponent();
        }

        public override string Type => Designer.ControlFactory.SIGNALLAMP_TYPE;

        /// <summary>
        /// The link range is OffValue to OnValue. OnValue may be below OffValue, which gives an
        /// inverted lamp.
        /// </summary>
        public override object MinLinkValue => OffValue;

        public override object MaxLinkValue => OnValue;

        public override bool IsSinkControl => true;

        public override ESDControlType SDControlType => ESDControlType.Styling;

        //#############################################################

        protected override object GetLinkValueInternal()
        {
            // As a sink, the lamp only receives values and reports false as its own value.
            return false;
        }

        public override void SetLinkValue(object newValue)
        {
            // Numeric conversion is tried first, so anything convertible to a double never reaches
            // the bool or color branches.
            double? valD = newValue.TryConvertToDouble();

            if (valD != null)
            {
                // Maps OnValue to opacity 1 and OffValue to opacity 0 through RuleOfThree.
                if (Dimmable)
                    LampEllipse.Dispatcher.Invoke(() =>
                            LampEllipse.Opacity = valD.Value.RuleOfThree(OnValue, OffValue, 1, 0)
                    );
                else
                {
                    // Threshold at the midpoint. For example, with OffValue 0 and OnValue 255,
                    // halfValue is 127.5: 200 lights the lamp and 100 darkens it. With OnValue 0
                    // and OffValue 10, halfValue is 5: 8 gives opacity 0 and 2 gives opacity 1. A
                    // value exactly at halfValue takes the off side.
                    double halfValue = (OnValue - OffValue)/2 + OffValue;
                    if (valD > halfValue)
                        LampEllipse.Dispatcher.Invoke(() => LampEllipse.Opacity = OnValue > OffValue ? 1 : 0);
                    else
                        LampEllipse.Dispatcher.Invoke(() => LampEllipse.Opacity = OnValue > OffValue ? 0 : 1);
                }
            }
            else
            {
                // True lights the lamp fully and false darkens it fully, regardless of OnValue,
                // OffValue or Dimmable.
                bool? boolVal = newValue.TryConvertToBool();
                if (boolVal != null)
                {
                    if (boolVal == true)
                    {
                        LampEllipse.Dispatcher.Invoke(() => LampEllipse.Opacity = 1);
                        
                    }
                    else
                    {
                        LampEllipse.Dispatcher.Invoke(() => LampEllipse.Opacity = 0);
                        
                    }
                }
                else
                {
                    // A value that converts to none of number, bool or color is ignored.
                    System.Drawing.Color? color = newValue.TryConvertToColor();
                    if (color != null)
                    {
                        System.Drawing.Color c = color.Value;

                        // Replaces the ellipse fill with a solid brush and sets the glow color at
                        // full opacity. The numeric and boolean branches only change opacity and
                        // never reset Fill.
                        LampEllipse.Dispatcher.Invoke(() =>
                        {
                            SolidColorBrush fillBrush = new SolidColorBrush();
                            fillBrush.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);

                            GlowEffect.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);


                            LampEllipse.Fill = fillBrush;
                            LampEllipse.Opacity = 1;
                        });

                    }
                }
            }
        }

        public override List<GenericParameter> Parameters
        {
            get
            {
                // Appends the five lamp settings to the base list. The names must match the cases
                // in getParameter, setParameter and testParameter.
                var par = base.Parameters;
                par.Add(new GenericParameter(nameof(LampColor), typeof(System.Drawing.Color), EGenericParameterOptions.Input));
                par.Add(new GenericParameter(nameof(OffColor), typeof(System.Drawing.Color), EGenericParameterOptions.Input));
                par.Add(new GenericParameter(nameof(Dimmable), typeof(bool), EGenericParameterOptions.Input));
                par.Add(new GenericParameter(nameof(OnValue), typeof(double), EGenericParameterOptions.Input));
                par.Add(new GenericParameter(nameof(OffValue), typeof(double), EGenericParameterOptions.Input));
                return par;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case nameof(LampColor):
                    return LampColor;
                case nameof(Dimmable):
                    return Dimmable;
                case nameof(OnValue):
                    return OnValue;
                case nameof(OffValue):
                    return OffValue;
                case nameof(OffColor):
                    return OffColor;

                default:
                    return base.getParameter(parameter);
            }
        }

        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case nameof(LampColor):
                    // The unchecked casts expect the types that testParameter checks. A handled
                    // name returns true, and other names are passed to the base class.
                    LampColor = (System.Drawing.Color) value;
                    break;
                case nameof(Dimmable):
                    Dimmable = (bool)value;
                    break;
                case nameof(OnValue):
                    OnValue = (double) value;
                    break;
                case nameof(OffValue):
                    OffValue = (double) value;
                    break;
                case nameof(OffColor):
                    OffColor = (System.Drawing.Color)value;
                    break;
                default:
                    return base.setParameter(parameter, value);
            }
            return true;
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case nameof(Dimmable):
                    return value is bool;
                // "Text" is type-checked here but not handled in getParameter or setParameter,
                // which pass it on to the base class.
                case "Text":
                    return value is string;
                case nameof(OffValue):
                case nameof(OnValue):
                    return value is double;
                case nameof(LampColor):
                case nameof(OffColor):
                return value is System.Drawing.Color;
                default:
                    return base.testParameter(parameter, value);
            }
        }
    }
}
