/*
 * Implements a vertical slider for the softdesk whose value is shown as the height of
 * ValueRectangle measured up from the control's bottom edge. Mouse and touch handlers turn the
 * pointer's Y position into that height, optionally snapped to Steps equal bands. UpdateDisplay
 * then converts the height back into Value, moves the gnob and labels and raises
 * OnLinkValueChanged. SetValue works the other way, from a value to a height, and raises nothing,
 * so each caller that must notify links does so itself. Link input arrives through SetLinkValue,
 * and the designer reads and writes settings through the Parameters, getParameter, setParameter
 * and testParameter members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using static Lumos.GUI.Windows.Softdesk.Softdesk;
using Color = System.Drawing.Color;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaction logic for SDSlider.xaml
    /// </summary>
    public partial class SDSlider
    {
        /// <summary>
        /// When true, a touch down captures the touch device to this control, and touch moves are
        /// applied only after a touch down here.
        /// </summary>
        public bool CaptureTouch { get; set; } = false;

        private readonly string _id;

        /// <summary>
        /// Set by a mouse down on this control and cleared by MouseScrollUp; MouseMoveScroll drags
        /// only while it is set, so a press that began elsewhere does not move the slider.
        /// </summary>
        private bool wasMouseDownInThisControl;

        /// <summary>
        /// True while a touch is in progress; set by the touch down and move handlers and cleared
        /// on touch up, touch leave and MouseScrollUp. MouseMoveScroll ignores mouse moves while it
        /// is set.
        /// </summary>
        private bool touched = false;

        private double _value;
        public double Value
        {
            get => _value;
            // Assigning Value goes through SetValue, which moves the bar and labels but does not
            // clamp to Minimum..Maximum and does not raise OnLinkValueChanged.
            set => SetValue(value);
        }

        private double _minimum = 0;
        public double Minimum
        {
            get => _minimum;
            set
            {
                // A minimum not below the current Maximum is dropped. To move the range up, say
                // from 0..100 to 200..300, set Maximum first; in the other order 200 is rejected
                // and the range becomes 0..300.
                if (value < Maximum) 
                    _minimum = value;
                
                // This visibility switch uses the assigned value even when it was rejected above.
                // For a negative minimum the bar is drawn by DisplayValueRectangle from the zero
                // line rather than from the bottom, and its top margin is the distance from the
                // top edge to where value 0 falls.
                if (value < 0)
                {
                    DisplayValueRectangle.Visibility = Visibility.Visible;
                    ValueRectangle.Visibility = Visibility.Hidden;
                    var displayHeight = ActualHeight - LumosTools.RuleOfThree(0, Maximum, Minimum, ActualHeight, 0, LumosTools.ERuleOfThreeBehavior.Default);
                    DisplayValueRectangle.Margin = new Thickness(0, displayHeight, 0, 0);

                }
                else
                {
                    DisplayValueRectangle.Visibility = Visibility.Collapsed;
                    ValueRectangle.Visibility = Visibility.Visible;
                }
            }
        }

        private double _maximum = 100d;
        public double Maximum
        {
            get => _maximum;
            set
            {
                // A maximum not above the current Minimum is ignored; Value and the bar are not
                // rescaled here.
                if (value > Minimum) 
                    _maximum = value;
            }
        }

        public bool UseSteps { get; set; }
        public int Steps { get; set; }

        public bool PassThrough { get; set; } = false;

        public override string Type => ControlFactory.SLIDER_TYPE;

        public bool UseMouseCaptureMode { get; set; }

        private Color _baseColor;

        public Color BaseColor
        {
            get { return _baseColor; }
            set { SetProperty(ref _baseColor, value); }
        }

        private Color _gnobColor = Color.Transparent;

        public Color GnobColor
        {
            get { return _gnobColor; }
            set { SetProperty(ref _gnobColor, value); }
        }

        private Color _middleBarColor = Color.Transparent;

        public Color MiddleBarColor
        {
            get { return _middleBarColor; }
            set { SetProperty(ref _middleBarColor, value); }
        }

        public double _gnobHeight = 20;
        public double GnobHeight
        {
            get => _gnobHeight;
            set => SetProperty(ref _gnobHeight, value);
        }

        


        /// <summary>
        /// Defaults to mouse capture, a white base color and ten steps with stepping off. Rotation
        /// changes counter-rotate the value labels, and style changes swap the color scheme.
        /// </summary>
        public SDSlider(string id = null)
            :base(id)
        {
            InitializeComponent();
            UseMouseCaptureMode = true;

            BaseColor = Color.White;

            UseSteps = false;
            Steps = 10;

            OnRotationChanged += RotateTextCounterwise;
            OnStyleChanged += SDSlider_OnStyleChanged;
        }

        /// <summary>
        /// Colors are filled in only when still transparent, so colors already chosen survive a
        /// style switch. Slim Gnob drops the base bar and hides lbl_Value. Any other style clears
        /// the gnob and middle bar colors and takes the theme's ProgressBarColor1 when no base
        /// color is set.
        /// </summary>
        private void SDSlider_OnStyleChanged(ApplyableStyle newStyle)
        {
            if (newStyle.Name == "Slim Gnob")
            {
                BaseColor = Color.Transparent;

                if (MiddleBarColor == Color.Transparent)
                    MiddleBarColor = Color.Black;

                if (GnobColor == Color.Transparent)
                    GnobColor = Color.DimGray;

                lbl_Value.Visibility = Visibility.Hidden;
            }
            else
            {
                MiddleBarColor = Color.Transparent;
                GnobColor = Color.Transparent;

                if (BaseColor == Color.Transparent)
                    BaseColor = ThemeManagerHelper.Instance.Theme.ProgressBarColor1;

                lbl_Value.Visibility = Visibility.Visible;
            }


        }

        /// <summary>
        /// Ends a mouse interaction: releases capture, applies the final pointer position and
        /// clears both interaction flags. It applies the position even if the press did not start
        /// on this control.
        /// </summary>
        private void MouseScrollUp(object sender, MouseButtonEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode)
                return;


            ReleaseMouseCapture();
            if (!UseSteps)
            {
                var height = ActualHeight - e.GetPosition(this).Y;
                // Positions above the top or below the bottom give a height outside 0..Height and
                // leave the bar as it was.
                if (height >= 0 && height <= Height)
                    ValueRectangle.Height = height;
            }
            else
            {
                if (Steps == 0)
                    return;

                // A Y beyond ActualHeight means the pointer is below the bottom edge, so the value
                // goes straight to Minimum; UpdateDisplay then recomputes Value from the new
                // height.
                if (e.GetPosition(this).Y > ActualHeight)
                {
                    SetValue(Minimum);
                } else {
                    // Snaps to the nearest band. With ActualHeight 200 and Steps 10 each band is
                    // 20 px; a pointer at Y 55 gives height 145, 145 / 20 = 7.25, rounded to 7, so
                    // the bar becomes 140 px. Math.Round sends halves to the even number, so 6.5
                    // bands become 6.
                    var steps = ActualHeight / Steps;
                    var height = ActualHeight - e.GetPosition(this).Y;
                    var newSteps = Math.Round(height / steps);
                    ValueRectangle.Height = newSteps * steps;
                }
            }

            UpdateDisplay();
            touched = false;
            wasMouseDownInThisControl = false;
        }

        private void MouseMoveScroll(object sender, MouseEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode)
                return;

            // Drags only while the left button is down, no touch is in progress and the press
            // began on this control. With mouse capture on, moves outside the control still arrive
            // here.
            if (e.LeftButton == MouseButtonState.Pressed && !touched && wasMouseDownInThisControl)
            {
                if (!UseSteps)
                {
                    var height = ActualHeight - e.GetPosition(this).Y;
                    if (height >= 0 && height <= Height)
                        ValueRectangle.Height = height;
                }
                else
                {
                    if (Steps == 0)
                        return;

                    // In step mode, only positions strictly inside the control are snapped;
                    // positions outside are handled by the edge checks below.
                    if (e.GetPosition(this).Y > 0 && e.GetPosition(this).Y < ActualHeight)
                    {
                        var steps = ActualHeight / Steps;
                        var height = ActualHeight - e.GetPosition(this).Y;
                        var newSteps = Math.Round(height / steps);
                        ValueRectangle.Height = newSteps * steps;
                    } 
                }

                // Past the top edge the value pins to Maximum, and past the bottom edge to
                // Minimum. UpdateDisplay then converts the bar height back to Value and notifies
                // links, which SetValue alone does not.
                if (e.GetPosition(this).Y <= 0)
                    SetValue(Maximum);
                if (e.GetPosition(this).Y >= Height)
                    SetValue(Minimum);


                UpdateDisplay();
            }
        }

        /// <summary>
        /// The link range is exposed in the slider's own units, and the control both sends and
        /// receives link values.
        /// </summary>
        public override object MaxLinkValue => Maximum;
        public override object MinLinkValue => Minimum;

        public override bool IsSourceControl => true;
        public override bool IsSinkControl => true;
        public override ESDControlType SDControlType => ESDControlType.Slider;

        /// <summary>
        /// Returns the stored value. After pointer input this is derived from the bar height; after
        /// SetValue it is the exact value passed.
        /// </summary>
        protected override object GetLinkValueInternal()
        {
            return Value;
        }

        public override void SetLinkValue(object newValue)
        {
            // Numbers are tried first, so a numeric string is taken as a value rather than as a
            // color or command. SetValue runs through Dispatcher.Invoke on the control's thread
            // and blocks until it finishes.
            var tempNewValueAsDouble = LumosTools.TryConvertToDouble(newValue);
            if (tempNewValueAsDouble.HasValue)
            {
                Dispatcher.Invoke(new Action(() => SetValue(tempNewValueAsDouble.Value)));
                // With PassThrough, the received value is sent on to this control's own links;
                // otherwise it only moves the slider.
                if (PassThrough)
                    OnLinkValueChanged();
            }
            else
            {
                Color tempColor;
                if (ColorTools.TryConvertToColor(newValue, out tempColor, true))
                    BaseColor = tempColor;
                else if (newValue is string)
                {
                    var msg = (string)newValue;
                    // A command such as "Rotation:90" sets Rotation to 90. Only the text between
                    // the first and second colon is read, and an angle that does not convert is
                    // ignored.
                    if (msg.StartsWith("Rotation:"))
                    {
                        var angle = LumosTools.TryConvertToDouble(msg.Split(':')[1]);
                        if (angle.HasValue)
                            Dispatcher.Invoke(() => Rotation = angle.Value);
                    }
                }
            }
        }


        /// <summary>
        /// Sets the bar from the touch point, snapped in step mode, and marks a touch as in
        /// progress. The non-step check is strict, so a touch exactly on the top or bottom edge
        /// leaves the bar unchanged, while the step branch has no range check. Marking the event
        /// handled stops it from routing further.
        /// </summary>
        private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
        {

            if (ParentSoftdesk.IsEditMode)
                return;


            if (!UseSteps)
            {
                if (ActualHeight - e.GetTouchPoint(this).Position.Y > 0 && ActualHeight - e.GetTouchPoint(this).Position.Y < Height)
                {
                    ValueRectangle.Height = ActualHeight - e.GetTouchPoint(this).Position.Y;
                }
            }
            else
            {
                if (Steps == 0)
                    return;

                var steps = ActualHeight / Steps;
                var height = ActualHeight - e.GetTouchPoint(this).Position.Y;
                var newSteps = Math.Round(height / steps);
                ValueRectangle.Height = newSteps * steps;
            }

            // Capturing keeps later moves and the touch up on this control even after the finger
            // leaves it.
            if (CaptureTouch)
            {
                e.TouchDevice.Capture(this);
            }
            UpdateDisplay();
            touched = true;
            e.Handled = true;
        }

        private void UpdateDisplay()
        {
            // ValueRectangle.Height is read rather than the rendered ActualHeight, so a Height set
            // just before this call is reflected at once. ActualHeight is used only while Height
            // is unset.
            var rectHeight = double.IsNaN(ValueRectangle.Height) ? ValueRectangle.ActualHeight : ValueRectangle.Height;
            // Scales the height from the pixel range 0..ActualHeight to Minimum..Maximum, the
            // inverse of the mapping in SetValue.
            var newValue = LumosTools.RuleOfThree(rectHeight, ActualHeight, 0, Maximum, Minimum, LumosTools.ERuleOfThreeBehavior.DestinationHandlesNegatives);
            _value = newValue;
            // The gnob's bottom margin is the bar height less half the gnob height, which centers
            // the gnob on the bar's top edge; a 140 px bar and a 20 px gnob give a margin of 130.
            SliderGnob.Margin = new Thickness(0, 0, 0, ValueRectangle.Height - (SliderGnob.Height / 2));
            lbl_Value.Text = $"{_value:0.00}";
            GnobValue.Text = $"{_value:0.00}";

            OnLinkValueChanged();

            // With a negative Minimum, the visible bar runs between the zero line and the value
            // level. invDisplayPos is the zero line's distance from the top.
            if (DisplayValueRectangle.Visibility == Visibility.Visible)
            {
                // Above zero, the bar spans from the value level down to the zero line: the top
                // margin is the space above the value, and the bottom margin is the zero line's
                // height. At or below zero, it spans from the zero line down to the value level.
                if (newValue > 0)
                {
                    var invDisplayPos = ActualHeight - LumosTools.RuleOfThree(0, _maximum, Minimum, ActualHeight, 0, LumosTools.ERuleOfThreeBehavior.Default);
                    var invDisplayHeight = ActualHeight - invDisplayPos;
                    var invValueHeight = ActualHeight - ValueRectangle.Height;
                    DisplayValueRectangle.Margin = new Thickness(0, invValueHeight, 0, invDisplayHeight);
                } else {
                    var invDisplayPos = ActualHeight - LumosTools.RuleOfThree(0, _maximum, Minimum, ActualHeight, 0, LumosTools.ERuleOfThreeBehavior.Default);
                    DisplayValueRectangle.Margin = new Thickness(0, invDisplayPos, 0, ValueRectangle.Height);
                }
            }
        }

        /// <summary>
        /// Maps a value onto a bar height over the pixel range 0..Height, the reverse of
        /// UpdateDisplay. The value is stored exactly as given, without clamping or step snapping,
        /// and no link notification is raised.
        /// </summary>
        private void SetValue(double val)
        {
            _value = val;
            var height = LumosTools.RuleOfThree(val, _maximum, Minimum, Height, 0, LumosTools.ERuleOfThreeBehavior.DestinationHandlesNegatives);
            ValueRectangle.Height = height;
            SliderGnob.Margin = new Thickness(0, 0, 0, ValueRectangle.Height - (SliderGnob.Height / 2));
            lbl_Value.Text = $"{_value:0.00}";
            GnobValue.Text = $"{_value:0.00}";
        }

        private void UserControl_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode)
                return;


            // In capture mode, a move counts only after a touch down on this control.
            if (CaptureTouch && !touched)
                return;

            if (!UseSteps)
            {
                if (ActualHeight - e.GetTouchPoint(this).Position.Y > 0 && ActualHeight - e.GetTouchPoint(this).Position.Y < Height)
                    ValueRectangle.Height = ActualHeight - e.GetTouchPoint(this).Position.Y;
            }
            else
            {
                if (Steps == 0)
                    return;

                if (e.GetTouchPoint(this).Position.Y > 0 && e.GetTouchPoint(this).Position.Y < ActualHeight)
                {
                    var steps = ActualHeight / Steps;
                    var height = ActualHeight - e.GetTouchPoint(this).Position.Y;
                    var newsteps = Math.Round(height / steps);
                    ValueRectangle.Height = newsteps * steps;
                } 
            }

            if (e.GetTouchPoint(this).Position.Y <= 0)
                SetValue(Maximum);
            if (e.GetTouchPoint(this).Position.Y >= Height)
                SetValue(Minimum);

            UpdateDisplay();
            touched = true;
            e.Handled = true;
        }

        /// <summary>
        /// Ends the touch and frees any touch capture taken in the touch down handler.
        /// </summary>
        private void UserControl_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode)
                return;

            touched = false;
            ReleaseAllTouchCaptures();
        }

        /// <summary>
        /// Clears the touch flag so mouse drags work again after the finger leaves, without
        /// releasing capture.
        /// </summary>
        private void UserControl_TouchLeave(object sender, TouchEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode)
                return;

            touched = false;
        }

        /// <summary>
        /// Starts a mouse drag: the flag lets MouseMoveScroll act, and the bar jumps to the clicked
        /// position. In step mode with Steps 0, it returns after setting the flag, without updating
        /// or capturing.
        /// </summary>
        private void SDSlider_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode)
                return;

            wasMouseDownInThisControl = true;
            if (!UseSteps)
            {
                var height = ActualHeight - e.GetPosition(this).Y;
                if (height >= 0 && height <= Height)
                    ValueRectangle.Height = height;
            }
            else
            {
                if (Steps == 0)
                    return;

                var steps = ActualHeight / Steps;
                var height = ActualHeight - e.GetPosition(this).Y;
                var newSteps = Math.Round(height / steps);
                ValueRectangle.Height = newSteps * steps;
            }

            UpdateDisplay();
            // Capture keeps mouse moves and the button release routed here when the pointer leaves
            // the slider.
            if (UseMouseCaptureMode)
                CaptureMouse();
        }

        private void SDSlider_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A missing ParentSoftdesk does not compare equal to false, so the wheel then does
            // nothing, just as in edit mode.
            if (ParentSoftdesk?.IsEditMode == false)
            {
                double wheelHeight = Math.Abs(Minimum - Maximum);
                // One wheel notch (Delta 120) moves the value by a hundredth of the range, so 1
                // for a 0..100 slider. Delta / 120 is integer division, so a partial notch moves
                // nothing and a Delta of 240 moves two hundredths.
                var increment = ((wheelHeight / 100) * (e.Delta / 120));
                // Results at or beyond an end pin to that end. Wheel changes bypass UpdateDisplay,
                // so they are not snapped to steps, and the link event is raised explicitly below.
                if ((Value + increment > Minimum) && (Value + increment < Maximum))
                {
                    SetValue(Value + increment);
                }
                else
                {
                    if (Value + increment <= Minimum)
                        SetValue(Minimum);

                    if (Value + increment >= Maximum)
                        SetValue(Maximum);
                }
                OnLinkValueChanged();
            }
        }

        private void RotateTextCounterwise(double newValue)
        {
            // Turns both value labels by the opposite of the control's rotation. The center is
            // given in absolute coordinates (0.5, 0.5), and both labels share one transform
            // object.
            var transformer = new RotateTransform(-newValue, 0.5, 0.5);
            lbl_Value.RenderTransform = transformer;
            GnobValue.RenderTransform = transformer;
        }

        public override List<GenericParameter> Parameters
        {
            get
            {
                // Adds the slider's eight settings to the base list. The three Slim Gnob settings
                // appear only under that style, and BaseColor only when a style other than Default
                // is set.
                var parameters = base.Parameters;

                parameters.Add(new GenericParameter("Minimum", typeof(double), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("Maximum", typeof(double), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("Value", typeof(double), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("PassThrough", typeof(bool), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("UseMouseCaptureMode", typeof(bool), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("CaptureTouch", typeof(bool), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("UseSteps", typeof(bool), EGenericParameterOptions.Optional));
                parameters.Add(new GenericParameter("Steps", typeof(int), EGenericParameterOptions.Optional));
                if (Style == Styles.FirstOrDefault(n => n.Name == "Slim Gnob").style)
                {
                    parameters.Add(new GenericParameter("GnobColor", typeof(Color), EGenericParameterOptions.Optional));
                    parameters.Add(new GenericParameter("GnobHeight", typeof(double), EGenericParameterOptions.Optional));
                    parameters.Add(new GenericParameter("MiddleBarColor", typeof(Color), EGenericParameterOptions.Optional));
                }
                if (!(Style == null || Style == Styles.FirstOrDefault(n => n.Name == "Default").style))
                    parameters.Add(new GenericParameter("BaseColor", typeof(Color), EGenericParameterOptions.Optional));

                return parameters;
            }
        } 

        public override object getParameter(GenericParameter parameter)
        {
            // Unknown names fall through to the base control.
            switch (parameter.Name)
            {
                case "UseMouseCaptureMode":
                    return UseMouseCaptureMode;
                case "Minimum":
                    return Minimum;
                case "Maximum":
                    return Maximum;
                case "Value":
                    return Value;
                case "PassThrough":
                    return PassThrough;
                case "BaseColor":
                    return BaseColor;
                case "CaptureTouch":
                    return CaptureTouch;
                case "GnobColor":
                    return GnobColor;
                case "GnobHeight":
                    return GnobHeight;
                case "MiddleBarColor":
                    return MiddleBarColor;
                case "UseSteps":
                    return UseSteps;
                case "Steps":
                    return Steps;
            }

            return base.getParameter(parameter);
        }

        public override bool setParameter(GenericParameter parameter, object value)
        {
            // The casts unbox, so each value must already have the exact type testParameter
            // checks, such as a boxed double for Minimum; an int there throws. Minimum and Maximum
            // go through their setters, so a value that would invert the range is dropped while
            // true is still returned.
            switch (parameter.Name)
            {
                case "UseMouseCaptureMode":
                    UseMouseCaptureMode = (bool)value;
                    return true;
                case "Minimum":
                    Minimum = (double)value;
                    return true;
                case "Maximum":
                    Maximum = (double)value;
                    return true;
                case "Value":
                    // The value is scaled against the current range, then sent to links, since
                    // SetValue raises no notification.
                    Value = (double)value;
                    OnLinkValueChanged();
                    return true;
                case "PassThrough":
                    PassThrough = (bool)value;
                    return true;
                case "BaseColor":
                    BaseColor = (Color)value;
                    return true;
                case "CaptureTouch":
                    CaptureTouch = (bool)value;
                    return true;
                case "GnobColor":
                    GnobColor = (Color)value;
                    return true;
                case "MiddleBarColor":
                    MiddleBarColor = (Color)value;
                    return true;
                case "GnobHeight":
                    GnobHeight = (double)value;
                    return true;
                case "UseSteps":
                    UseSteps = (bool) value;
                    return true;
                case "Steps":
                    Steps = (int)value;
                    return true;
            }

            return base.setParameter(parameter, value);
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            // Type checks are exact: an int passed for Minimum fails, and so does a double passed
            // for Steps.
            switch (parameter.Name)
            {
                case "UseMouseCaptureMode":
                case "PassThrough":
                case "CaptureTouch":
                case "UseSteps":
                    return value is bool;
                case "Minimum":
                case "Maximum":
                case "Value":
                case "GnobHeight":
                    return value is double;
                case "BaseColor":
                case "GnobColor":
                case "MiddleBarColor":
                    return value is Color;
                case "Steps":
                    return value is int;
            }

            return base.testParameter(parameter, value);
        }
    }
}
