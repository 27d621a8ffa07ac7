/*
 * Shows a line of text on a softdesk that the user sets, a link sets, or that runs as a live
 * clock; font, size and colors are exposed as designer parameters. Choosing the Clock preset
 * starts a background task that writes the local time into the label once a second and blocks
 * other writes to Text. Choosing Custom again cancels that task. Incoming link values replace the
 * text, and the label reports whatever it shows as its own link value. Parameter get, set and test
 * calls are answered by name here, and unknown names fall through to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using Lumos.GUI.Windows.Softdesk.Designer;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaktionslogik for SDLabel.xaml
    /// </summary>
    public partial class SDLabel : AbstractSDControl
    {
        #region Static Vars

        public enum ELabelPresets
        {
            Custom,
            Clock
        }

        private static readonly ILumosLog log = LumosLogger.getInstance<SDLabel>();

        #endregion

        #region Member Vars
        private ELabelPresets _preset;
        /// <summary>
        /// Font and colors start from the current theme when the label is created; the size starts
        /// at 12.
        /// </summary>
        private FontFamily _font = new FontFamily(ThemeManagerHelper.Instance.Theme.FontName);
        private double _fontSize = 12.0;
        private System.Drawing.Color _baseColor = ThemeManagerHelper.Instance.Theme.BackColor;
        private System.Drawing.Color _foreColor = ThemeManagerHelper.Instance.Theme.ForeColor;

        /// <summary>
        /// Set only while the Clock preset is active; null otherwise.
        /// </summary>
        private System.Threading.CancellationTokenSource _clockTaskCancellationTokenSource;

        #endregion

        #region Properties

        public SDLabel(string id = null) : base(id)
        {
            InitializeComponent();
        }

        public string Text { get { return ContentLabel.Text; }
            set {
                // Writes are dropped under the Clock preset so the clock task keeps the text.
                // Otherwise the text is set through the label's dispatcher, which lets callers on
                // other threads use this setter.
                if (Preset == ELabelPresets.Clock) return;
                ContentLabel.Dispatcher.Invoke(() => ContentLabel.Text = value); } }

        public FontFamily TextFamily { get { return _font; } set { SetProperty(ref _font, value); } }
        public double TextSize { get { return _fontSize; } set { SetProperty(ref _fontSize, value); } }
        public System.Drawing.Color BaseColor { get { return _baseColor; } set { SetProperty(ref _baseColor, value); } }
        public System.Drawing.Color ForeColor { get { return _foreColor; } set { SetProperty(ref _foreColor, value); } }
        public ELabelPresets Preset
        {
            get { return _preset;}
            set
            {
                // Returning on an unchanged value stops a second assignment of Clock from starting
                // a second clock task.
                if (value==_preset)
                    return;

                _preset = value;

                if (value == ELabelPresets.Clock)
                {
                    // The source is also held in the local cts, so the loop keeps its own token
                    // even after the field is cleared.
                    var cts = _clockTaskCancellationTokenSource = new System.Threading.CancellationTokenSource();
                    var clockTask = System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            var token = cts.Token;

                            do
                            {
                                // The time is posted to the UI thread; awaiting the operation
                                // waits until the label has been updated.
                                await ContentLabel.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    ContentLabel.Text = DateTime.Now.ToLongTimeString();
                                }));
                                // A cancel during the delay throws OperationCanceledException,
                                // which ends the loop and is swallowed below. The while check
                                // catches a cancel that lands between delays.
                                await System.Threading.Tasks.Task.Delay(1000, token);
                            } while (!token.IsCancellationRequested);
                        }
                        catch (OperationCanceledException) { }
                        catch (Exception e)
                        {
                            // Any other failure stops the clock and is only logged at debug level.
                            log.Debug("Exception on Clock Task: {0}", e, e.Message);
                        }
                    });
                }
                else
                {
                    // Leaving Clock stops the task. The last shown time stays in the label until
                    // Text is set again.
                    _clockTaskCancellationTokenSource?.Cancel();
                    _clockTaskCancellationTokenSource = null;
                }
            }
        }

        public override string Type { get => Designer.ControlFactory.LABEL_TYPE; }
        public override bool IsSinkControl { get => true; }
        public override ESDControlType SDControlType { get => ESDControlType.Styling; }

        #endregion


        #region Fail-Safe-Mode
        protected override object GetLinkValueInternal()
        {
            // Returns whatever is shown, which under the Clock preset is the current time string.
            return Text;
        }

        public override void SetLinkValue(object newValue)
        {
            // Null is ignored and the text stays as it is. Any other value is shown via ToString,
            // unless the Clock preset blocks the write.
            if (newValue == null) return;

            Text = newValue.ToString();
        }

        #endregion

        #region Parameter

        public override List<GenericParameter> Parameters
        {
            get
            {
                var returnValue = base.Parameters;
                returnValue.Add(new GenericParameter("Text", typeof(string), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable));
                // The preset is offered as a string choice between the enum names, Custom and
                // Clock.
                returnValue.Add(new GenericParameter("Preset", typeof(string), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable, System.Enum.GetNames(typeof(ELabelPresets))));

                // The choices are the names of the font families installed on the system.
                returnValue.Add(new GenericParameter("FontFamily", typeof(string), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable, System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.ToString()).ToArray()));
                returnValue.Add(new GenericParameter("FontSize", typeof(double), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable));

                // With no style or the style named Default, both colors are linkable and not
                // marked user-editable. With any other style they become user-editable but not
                // linkable.
                if (Style == null || Style == Styles.FirstOrDefault(n=>n.Name=="Default").style)
                {
                    returnValue.Add(new GenericParameter("BaseColor", typeof(System.Drawing.Color), EGenericParameterOptions.Linkable));
                    returnValue.Add(new GenericParameter("ForeColor", typeof(System.Drawing.Color), EGenericParameterOptions.Linkable));
                }
                else
                {
                    returnValue.Add(new GenericParameter("BaseColor", typeof(System.Drawing.Color), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable));
                    returnValue.Add(new GenericParameter("ForeColor", typeof(System.Drawing.Color), EGenericParameterOptions.UserEditable | EGenericParameterOptions.NotLinkable));
                }

                return returnValue;
            }
        }

        public override object getParameter(GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "Text":
                    return Text;

                case "Preset":
                    return Preset.ToString();

                case "FontFamily":
                    // An unset family is reported as an empty string.
                    return TextFamily?.ToString() ?? string.Empty;

                case "FontSize":
                    return TextSize;

                case "BaseColor":
                    return this.BaseColor;

                case "ForeColor":
                    return this.ForeColor;                    

            }
            return base.getParameter(parameter);
        }

        public override bool setParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    Text = (string)value;
                    return true;

                case "Preset":
                    // Accepts the enum itself or its name. A string is parsed ignoring case and
                    // falls back to Custom when it matches no name, so "clock" gives Clock and
                    // "blink" gives Custom. Any other type is refused with false.
                    if (value is ELabelPresets)
                        Preset = (ELabelPresets)value;
                    else if (value is string)
                    {
                        ELabelPresets tvalue;
                        if(!Enum.TryParse((string)value, true, out tvalue))
                            tvalue = ELabelPresets.Custom;
                        Preset = tvalue;
                    }
                    else return false;
                    return true;

                case "FontFamily":
                    // The string is passed to the FontFamily constructor as a family name.
                    TextFamily = new FontFamily((string)value);
                    return true;

                case "FontSize":
                    TextSize = (double)value;
                    return true;

                case "BaseColor":
                    BaseColor = (System.Drawing.Color)value;
                    return true;

                case "ForeColor":
                    ForeColor = (System.Drawing.Color)value;
                    return true;
            }
            return base.setParameter(parameter, value);
        }

        public override bool testParameter(GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Text":
                    return value is string;

                case "Preset":
                    if (value is ELabelPresets)
                        return true;
                    else if (value is string)
                    {
                        // Stricter than setParameter: a string passes only if it equals a preset
                        // name ignoring case. So "blink" fails here, although setParameter would
                        // turn it into Custom.
                        return System.Enum.GetNames(typeof(ELabelPresets)).ContainsIgnoreCase((string)value);
                    }
                    return false;

                case "FontFamily":
                    return value is string;

                case "FontSize":
                    // Only a boxed double passes, which matches the cast in setParameter; an int
                    // such as 12 is rejected.
                    return value is double;

                case "BaseColor":
                    return value is System.Drawing.Color;

                case "ForeColor":
                    return value is System.Drawing.Color;
            }
            return base.testParameter(parameter, value);
        }

        #endregion


    }
}
