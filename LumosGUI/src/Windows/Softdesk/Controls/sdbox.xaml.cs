/*
 * Implements a softdesk box that draws a styled border and can receive link values. Its color,
 * radius and thickness properties read from and write to the BoxBorder element. The setters go
 * through Dispatcher.Invoke so they can be called off the UI thread. System.Drawing colors are
 * converted to and from WPF colors channel by channel. As a link sink it accepts bitmaps as a
 * background image and colors as the control background, and it ignores any other value. The
 * generic parameter methods expose the four styling values by name, and testParameter checks the
 * exact types that setParameter casts to.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Input.v2;
using Color = System.Drawing.Color;
using Brush = System.Windows.Media.Brush;
using Image = System.Windows.Controls.Image;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaktionslogik für SDBox.xaml
    /// </summary>
    public partial class SDBox : AbstractSDControl
    {
        #region props

        public Color BaseColor
        {
            // Reads the brush without the dispatcher, so it has to run on the UI thread. If the
            // background is missing or is not a SolidColorBrush, a transparent solid brush is
            // installed and reported. The result is a System.Drawing color that keeps the alpha
            // channel.
            get { var brush = BoxBorder.Background as SolidColorBrush; if (brush == null) { brush = new SolidColorBrush(Colors.Transparent); BoxBorder.Background = brush; } return Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B); }
            // Each assignment installs a new brush and keeps the given alpha value.
            set { Dispatcher.Invoke(() => { var b = BoxBorder; Brush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B)); return b.Background = brush; }); }
        }

        public System.Drawing.Color BorderColor
        {
            // Same scheme as BaseColor, applied to the border brush.
            get { var brush = BoxBorder.BorderBrush as SolidColorBrush; if (brush == null) { brush = new SolidColorBrush(Colors.Transparent); BoxBorder.BorderBrush = brush; } return Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B); }
            set { Dispatcher.Invoke(() => { var b = BoxBorder; Brush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B)); return b.BorderBrush = brush; }); }
        }

        public double CornerRadius
        {
            // The setter always writes a uniform radius, so one corner is enough to read it back.
            get { return BoxBorder.CornerRadius.BottomLeft; }
            set { Dispatcher.Invoke(() => { var b = BoxBorder; CornerRadius r = new CornerRadius(value); return b.CornerRadius = r; }); }
        }

        public double BorderThickness
        {
            // Reads only the left edge; the setter always writes equal thickness on all four
            // sides.
            get { return BoxBorder.BorderThickness.Left; }
            set { Dispatcher.Invoke(() => { var b = BoxBorder; Thickness t = new Thickness(value); return b.BorderThickness = t; }); }
        }
        public override string Type
        {
            get { return ControlFactory.BOX_TYPE; }
        }

        public override ESDControlType SDControlType
        {
            get { return ESDControlType.Styling; }
        }
        #endregion

        public SDBox(string id = null) : base(id)
        {
            InitializeComponent();
        }

        public override bool IsSinkControl
        {
            get { return true; }
        }

        public override void SetLinkValue(object newValue)
        {
            // Bitmaps go to the image element, and colors go to the whole control's Background
            // rather than BoxBorder. FromRgb drops the alpha channel, so the color is applied
            // fully opaque. Any other value type is ignored.
            if (newValue is SerializableBitmap)
            {
                {
                    Dispatcher.Invoke(() =>
                    {
                        SerializableBitmap spv = (SerializableBitmap)newValue;
                        System.Drawing.Bitmap bm = spv.Bitmap;
                        BackgroundImage.Source = BitmapToImageSource(bm);
                    });
                }
            }
            else if (newValue is Color)
            {
                {
                    Dispatcher.Invoke(() => {
                        Color color = (Color)newValue;
                        Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
                    });
                }
            }
        }

        #region parameters

        public override List<GenericParameter> Parameters
        {
            get
            {
                List<GenericParameter> retVal = base.Parameters;
                retVal.Add(new GenericParameter("BaseColor", typeof(Color), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("BorderColor", typeof(Color), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("CornerRadius", typeof(double), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("BorderThickness", typeof(double), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                return retVal;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "BaseColor":
                    return BaseColor;
                case "BorderColor":
                    return BorderColor;
                case "CornerRadius":
                    return CornerRadius;
                case "BorderThickness":
                    return BorderThickness;
                default:
                    return base.getParameter(parameter);
            }
        }

        /// <summary>
        /// Uses direct casts, so callers should check with testParameter first. A mismatched type
        /// throws an InvalidCastException here.
        /// </summary>
        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "BaseColor":
                    BaseColor = (Color)value;
                    return true;
                case "BorderColor":
                    BorderColor = (Color)value;
                    return true;
                case "CornerRadius":
                    CornerRadius = (double)value;
                    return true;
                case "BorderThickness":
                    BorderThickness = (double)value;
                    return true;
                default:
                    return base.setParameter(parameter, value);
            }
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "BaseColor":
                    return value is Color;
                case "BorderColor":
                    return value is Color;
                case "CornerRadius":
                    return value is double;
                case "BorderThickness":
                    return value is double;
                default:
                    return base.testParameter(parameter, value);
            }
        }
        #endregion
    }
}
