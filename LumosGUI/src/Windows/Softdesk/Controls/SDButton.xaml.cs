/*
 * Implements a softdesk button that emits link values when pressed and also reacts to incoming
 * link values. Mouse and touch handlers set Value to ValueActivated or ValueDeactivated and call
 * OnLinkValueChanged. Touch presses set _isTouched so that the mouse events WPF promotes from the
 * same touch are skipped. SetLinkValue dispatches on the runtime type of the incoming value.
 * Bools, scene-list states and numbers move the toggle state, colors recolor the button, bitmaps
 * set the background, and anything else becomes the label text. The generic parameter methods
 * expose the settings by name, and testParameter checks the exact types that setParameter later
 * casts to.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.SceneList;
using LumosLIB.Tools;
using Color = System.Drawing.Color;
using FontFamily = System.Windows.Media.FontFamily;
using DescRWType = System.Int32;
using Menu = System.Windows.Controls.Menu;
using Image = System.Windows.Controls.Image;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaktionslogik für SDButton.xaml
    /// </summary>
    public partial class SDButton : AbstractSDControl
    {
        #region basics 
        /// <summary>
        /// Value is set after both endpoints so that it refers to the same boxed ValueDeactivated
        /// object. When ValueActivated is assigned here, Value and the old field are both null, so
        /// that setter's equality check is true and OnLinkValueChanged already fires during
        /// construction. BaseColor is set to black, which replaces the dark gray from the field
        /// initializer.
        /// </summary>
        public SDButton(string id = null) : base(id)
        {
            InitializeComponent();
            ValueActivated = 1;
            ValueDeactivated = 0;
            Value = ValueDeactivated;
            BaseColor = Color.Black;
            ForeColor = Color.White;
        }

        public string Text
        {
            get
            {
                string val = "";
                // Dispatcher.Invoke runs the lambda synchronously on the label's UI thread, so val
                // is filled in before it is returned and the property can be read from non-UI
                // threads.
                TextLabel.Dispatcher.Invoke(() => val = TextLabel.Text);
                return val;
            }
            set
            {
                TextLabel.Dispatcher.Invoke(() => TextLabel.Text = value);
            }
        }

        public double FontSize
        {
            get { return TextLabel.Dispatcher.Invoke(() => TextLabel.FontSize); }
            set
            {
                TextLabel.Dispatcher.Invoke(() => TextLabel.FontSize = value);
            }
        }

        public FontFamily FontFamily
        {
            get { return TextLabel.Dispatcher.Invoke(() => TextLabel.FontFamily); }
            set
            {
                TextLabel.Dispatcher.Invoke(() => TextLabel.FontFamily = value);
            }
        }

        /// <summary>
        /// Only reachable through getParameter, setParameter and testParameter under the name
        /// "OutputType". Nothing else in this class reads it.
        /// </summary>
        public EOutputValueType OutputType { get; set; }
        #endregion

        #region GUI

        /// <summary>
        /// These are System.Drawing colors, not WPF brushes. SetProperty is the base-class setter
        /// for these fields.
        /// </summary>
        private Color _baseColor = Color.FromArgb(255, 64, 64, 64);
        private Color _foreColor = Color.White;
        private Color _offColor = Color.DimGray;
        private Color _onColor = Color.Lime;

        public Color BaseColor
        {
            get { return _baseColor; }
            set { SetProperty(ref _baseColor, value); }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set { SetProperty(ref _foreColor, value); }
        }

        public Color OffColor
        {
            get { return _offColor; }
            set { SetProperty(ref _offColor, value); }
        }

        public Color OnColor
        {
            get { return _onColor; }
            set { SetProperty(ref _onColor, value); }
        }

        #endregion

        #region State

        private object _valueActivated;
        private object _valueDeactivated;

        /// <summary>
        /// Declared but never read or written in this class; scene-list states are handled directly
        /// in SetLinkValue.
        /// </summary>
        private ESceneListState lastState;

        /// <summary>
        /// der wert der beim klicken oder toggeln gewählt wird
        /// </summary>
        public object ValueActivated
        {
            get { return _valueActivated; }
            set
            {
                // Both sides are object, so == compares references; a boxed 1 and another boxed 1
                // are not equal here. The change is announced only when the button was currently
                // showing the value being replaced.
                bool OldEqual = Value == _valueActivated;
                // The comparison is also by reference, so assigning an equal but separately boxed
                // value still replaces the field.
                if (value == _valueActivated) return;
                _valueActivated = value;
                if (OldEqual) OnLinkValueChanged();
            }
        }

        /// <summary>
        /// der wert der beim nicht klicken oder toggeln gewählt wird
        /// </summary>
        public object ValueDeactivated
        {
            get { return _valueDeactivated; }
            set
            {
                // Same rule as ValueActivated: listeners are notified only if Value was the same
                // object as the old deactivated value.
                bool OldEqual = Value == _valueDeactivated;
                if (value == _valueDeactivated) return;
                _valueDeactivated = value;
                if (OldEqual) OnLinkValueChanged();
            }
        }

        /// <summary>
        /// Holds whichever endpoint object was last chosen by input or by SetLinkValue.
        /// GetLinkValueInternal returns it as the control's output.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Set by PreviewTouchDown and cleared by the next MouseUp. While it is set, the promoted
        /// mouse events for the same touch do nothing.
        /// </summary>
        private bool _isTouched = false;

        /// <summary>
        /// When true, incoming link values that move the toggle also update Value and re-emit it
        /// through OnLinkValueChanged. When false, they only change the visual toggle state.
        /// </summary>
        public bool PassThrough { get; set; } = false;

        #endregion

        public bool IsToggleButton
        {
            get { return (bool)GetValue(IsToggleButtonProperty); }
            set { SetValue(IsToggleButtonProperty, value); }
        }

        public static readonly DependencyProperty IsToggleButtonProperty =
            DependencyProperty.RegisterAttached("IsToggleButton", typeof(bool), typeof(SDButton), new PropertyMetadata(false));

        public bool IsToggleDown
        {
            get { return (bool)GetValue(IsToggleDownProperty); }
            set { SetValue(IsToggleDownProperty, value); }
        }

        public static readonly DependencyProperty IsToggleDownProperty =
            DependencyProperty.RegisterAttached("IsToggleDown", typeof(bool), typeof(SDButton), new PropertyMetadata(false));

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.RegisterAttached("IsPressed", typeof(bool), typeof(SDButton), new PropertyMetadata(false));



        public override string Type
        {
            get
            {
                return ControlFactory.BUTTON_TYPE;
            }
        }

        /// <summary>
        /// The link range runs from the deactivated to the activated value. SetLinkValue compares
        /// incoming values against these endpoints.
        /// </summary>
        public override object MinLinkValue
        {
            get { return ValueDeactivated; }
        }

        public override object MaxLinkValue
        {
            get { return ValueActivated; }
        }

        public override bool IsSourceControl
        {
            get { return true; }
        }

        public override bool IsSinkControl
        {
            get { return true; }
        }

        public override ESDControlType SDControlType
        {
            get { return ESDControlType.Button; }
        }

        protected override object GetLinkValueInternal()
        {
            return Value;
        }

        public override void SetLinkValue(object newValue)
        {
            // Null is ignored. The order of the branches below matters: bool is tested before the
            // color conversion, so a bool never reaches ColorTools.
            if (newValue == null) return;
            Color color;
            double dVal;

            if (newValue is bool)
            {
                // n is null if the conversion fails. The branch conditions below then fall back to
                // comparing against the endpoints with Equals.
                var n = LumosTools.TryConvertToBool(newValue);
                {
                    Dispatcher.Invoke(() =>
                    {
                        // For a non-toggle button, an incoming bool has no effect.
                        if (IsToggleButton)
                        {
                            if (Equals(newValue, MinLinkValue) || (n != null && !((bool)n)))
                            {
                                IsToggleDown = false;
                                if (PassThrough) Value = MinLinkValue;
                            }
                            else if (Equals(newValue, MaxLinkValue) || (n != null && ((bool)n)))
                            {
                                IsToggleDown = true;
                                if (PassThrough) Value = MaxLinkValue;
                            }
                            // With PassThrough, the value is re-emitted even if neither branch
                            // matched, carrying the unchanged Value.
                            if (PassThrough)
                            {
                                OnLinkValueChanged();
                            }
                        }
                    });
                }
            }
            else if (ColorTools.TryConvertToColor(newValue, out color, true))
            {
                // Both the idle and the on color take the incoming color.
                BaseColor = color;
                OnColor = color;
            }
            else if (newValue is ESceneListState)
            {
                {
                    Dispatcher.Invoke(() =>
                    {
                        ESceneListState state = (ESceneListState)newValue;
                        // Any state other than ON, not only OFF, releases the toggle.
                        if (IsToggleButton)
                        {
                            if (state == ESceneListState.ON)
                            {
                                IsToggleDown = true;
                                if (PassThrough)
                                {
                                    Value = MaxLinkValue;
                                    OnLinkValueChanged();
                                }
                            }
                            else
                            {
                                IsToggleDown = false;
                                if (PassThrough)
                                {
                                    Value = MinLinkValue;
                                    OnLinkValueChanged();
                                }
                            }
                        }
                    });
                }
            }
            else if (newValue is SerializableBitmap)
            {
                {
                    Dispatcher.Invoke(() =>
                    {
                        SerializableBitmap spv = (SerializableBitmap)newValue;
                        System.Drawing.Bitmap bm = spv.Bitmap;
                        // BitmapToImageSource comes from the base class and converts the
                        // System.Drawing bitmap into a WPF image source.
                        BackgroundImage.Source = BitmapToImageSource(bm);
                    });

                }
            }
            else if (LumosTools.TryConvertToDouble(newValue, out dVal))
            {
                {
                    // Compares the number with the endpoints after converting both to double. With
                    // endpoints 1 and 0, an input of 1.0 sets IsToggleDown and, with PassThrough,
                    // Value becomes the ValueActivated object. An input of 0.5 matches neither
                    // endpoint and leaves the state unchanged.
                    Dispatcher.Invoke(() =>
                    {
                        double minV, maxV;
                        bool minVIsDbl = LumosTools.TryConvertToDouble(MinLinkValue, out minV);
                        bool maxVIsDbl = LumosTools.TryConvertToDouble(MaxLinkValue, out maxV);
                        if (IsToggleButton)
                        {
                            if (minVIsDbl && Equals(dVal, minV))
                            {
                                IsToggleDown = false;
                                if (PassThrough) Value = MinLinkValue;
                            }
                            else if (maxVIsDbl && Equals(dVal, maxV))
                            {
                                IsToggleDown = true;
                                if (PassThrough) Value = MaxLinkValue;
                            }
                            // Re-emitting requires both endpoints to be numeric, so a button with
                            // non-numeric endpoints never echoes a numeric input.
                            if (PassThrough && minVIsDbl && maxVIsDbl)
                            {
                                OnLinkValueChanged();
                            }
                        }
                    });
                }
            }
            else
            {
                // Reached for strings and any other value that did not convert. Its ToString()
                // becomes the label.
                Text = newValue.ToString();
            }
        }


        #region events

        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // In edit mode the designer handles clicks, so the button neither changes state nor
            // emits.
            if (!ParentSoftdesk.IsEditMode)
            {
                // This press was already handled by PreviewTouchDown, and this is WPF's promoted
                // mouse event for the same touch.
                if (_isTouched) return;
                IsPressed = true;

                if (!IsToggleButton)
                {
                    Value = ValueActivated;
                    OnLinkValueChanged();
                }
                else
                {
                    // The new value is chosen from the state before the flip. Up → Value becomes
                    // ValueActivated, then IsToggleDown becomes true. Down → Value becomes
                    // ValueDeactivated, then IsToggleDown becomes false.
                    Value = IsToggleDown ? ValueDeactivated : ValueActivated;
                    IsToggleDown = !IsToggleDown;
                    OnLinkValueChanged();
                }
                // Capturing the mouse ensures MouseUp arrives here even if the pointer is released
                // outside the button, so a momentary button is not left activated.
                CaptureMouse();

            }
        }

        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!ParentSoftdesk.IsEditMode)
            {
                // After a touch, the release was already handled in PreviewTouchUp. Only the flag
                // reset below applies.
                if (!_isTouched)
                {
                    IsPressed = false;
                    if (!ParentSoftdesk.IsEditMode)
                    {
                        // A momentary button falls back to ValueDeactivated on release. A toggle
                        // keeps the value it chose on press.
                        if (!IsToggleButton)
                        {
                            Value = ValueDeactivated;
                            OnLinkValueChanged();
                        }
                        else
                        {
                            // nothing
                        }
                    }
                    ReleaseMouseCapture();
                }
                // Cleared here, on the promoted mouse-up, so that the next real mouse press is
                // handled again.
                _isTouched = false;
            }
        }

        private void UserControl_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (!ParentSoftdesk.IsEditMode)
            {
                IsPressed = true;

                _isTouched = true;
                if (!IsToggleButton)
                {
                    // Touch capture is taken only for momentary buttons, matching the
                    // ReleaseTouchCapture in PreviewTouchUp.
                    CaptureTouch(e.TouchDevice);
                    Value = ValueActivated;
                    OnLinkValueChanged();
                }
                else
                {
                    Value = IsToggleDown ? ValueDeactivated : ValueActivated;
                    IsToggleDown = !IsToggleDown;
                    OnLinkValueChanged();
                }
            }
        }

        private void UserControl_PreviewTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (!ParentSoftdesk.IsEditMode)
            {
                IsPressed = false;

                // The flag stays set until the promoted mouse-up clears it.
                if (!IsToggleButton)
                {
                    ReleaseTouchCapture(e.TouchDevice);
                    Value = ValueDeactivated;
                    OnLinkValueChanged();
                }
                else
                {
                    // nothing
                }
            }
        }
        #endregion




        public enum EOutputValueType
        {
            Number, Text, Color
        }

        #region parameters
        /// <summary>
        /// Appends this button's settings to the base list. ValueActivated and ValueDeactivated are
        /// typed as MultiTypeValue so the property grid can edit values of any type.
        /// </summary>
        public override List<GenericParameter> Parameters
        {
            get
            {
                List<GenericParameter> retVal = base.Parameters;
                retVal.Add(new GenericParameter("Text", typeof(string), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("ValueActivated", typeof(MultiTypeValue), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("ValueDeactivated", typeof(MultiTypeValue), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("FontFamily", typeof(string), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable, Fonts.SystemFontFamilies.Select(f => f.ToString()).ToArray()));
                retVal.Add(new GenericParameter("FontSize", typeof(double), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("IsToggleButton", typeof(bool), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("PassThrough", typeof(bool), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("BaseColor", typeof(Color), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("ForeColor", typeof(Color), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("OffColor", typeof(Color), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                retVal.Add(new GenericParameter("OnColor", typeof(Color), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                return retVal;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "Text":
                    return Text;
                case "OutputType":
                    return OutputType;
                case "ValueActivated":
                    // Endpoints are wrapped in a MultiTypeValue for the grid. setParameter unboxes
                    // them with MultiTypeValue.Unbox.
                    return new MultiTypeValue(ValueActivated);
                case "ValueDeactivated":
                    return new MultiTypeValue(ValueDeactivated);
                case "FontFamily":
                    // Empty string when no font family is set.
                    return FontFamily?.ToString() ?? string.Empty;
                case "FontSize":
                    return FontSize;
                case "IsToggleButton":
                    return IsToggleButton;
                case "BaseColor":
                    return BaseColor;
                case "ForeColor":
                    return ForeColor;
                case "PassThrough":
                    return PassThrough;
                case "OffColor":
                    return OffColor;
                case "OnColor":
                    return OnColor;
                default:
                    return base.getParameter(parameter);
            }
        }

        /// <summary>
        /// Uses direct casts, so the value must already have passed testParameter for the same
        /// name, or an InvalidCastException is thrown. Returns true for every name it handles and
        /// delegates the rest to the base class.
        /// </summary>
        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    Text = (string)value;
                    return true;
                case "OutputType":
                    OutputType = (EOutputValueType)value;
                    return true;
                case "ValueActivated":
                    ValueActivated = MultiTypeValue.Unbox(value);
                    return true;
                case "ValueDeactivated":
                    ValueDeactivated = MultiTypeValue.Unbox(value);
                    return true;
                case "FontFamily":
                    FontFamily = new FontFamily((string)value);
                    return true;
                case "FontSize":
                    FontSize = (double)value;
                    return true;
                case "IsToggleButton":
                    IsToggleButton = (bool)value;
                    return true;
                case "BaseColor":
                    BaseColor = (Color)value;
                    return true;
                case "ForeColor":
                    ForeColor = (Color)value;
                    return true;
                case "PassThrough":
                    PassThrough = (bool)value;
                    return true;
                case "OffColor":
                    OffColor = (Color)value;
                    return true;
                case "OnColor":
                    OnColor = (Color)value;
                    return true;
                default:
                    return base.setParameter(parameter, value);
            }
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    return value is string;
                case "OutputType":
                    return value is EOutputValueType;
                case "ValueActivated":
                    // The endpoints accept any non-null value; the MultiTypeValue wrapping is
                    // removed in setParameter.
                    return value != null;
                case "ValueDeactivated":
                    return value != null;
                case "FontFamily":
                    return value is string;
                case "FontSize":
                    return value is double;
                case "IsToggleButton":
                    return value is bool;
                case "BaseColor":
                    return value is Color;
                case "ForeColor":
                    return value is Color;
                case "PassThrough":
                    return value is bool;
                case "OffColor":
                    return value is Color;
                case "OnColor":
                    return value is Color;
                default:
                    return base.testParameter(parameter, value);
            }
        }
        #endregion

        /// <summary>
        /// After loading, the button starts released, without notifying link listeners.
        /// </summary>
        protected override void LoadDoneHook()
        {
            Value = ValueDeactivated;
        }

        protected override void CloneDoneHook()
        {
            // Reference comparison: listeners are notified only if the clone's Value is not
            // already the same ValueDeactivated object.
            if (Value != ValueDeactivated)
            {
                Value = ValueDeactivated;
                OnLinkValueChanged();
            }
        }
    }
}
