/*
 * A horizontal colour bar that turns a pointer position into a colour and reports it as the
 * control's link value. Its gradient is built from a colour list, which is either set directly or
 * loaded from a named stop collection in the control's resources. GetRelativeColor interpolates
 * that gradient at the position divided by the width. The mouse and touch handlers move the
 * SelectionBar marker, write Value and call OnLinkValueChanged, and a left-Ctrl click instead
 * starts a Fade that walks the marker to the click point. The isTouched flag, set on touch down,
 * makes the mouse handlers skip picking while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaktionslogik für SDColorBar.xaml
    /// </summary>
    public partial class SDColorBar : AbstractSDControl
    {
        /// <summary>
        /// The last colour picked, returned as the link value; setting it through setParameter does
        /// not call OnLinkValueChanged, only the input handlers and Fade do.
        /// </summary>
        public System.Drawing.Color Value { get; set; }

        private string _preset;

        /// <summary>
        /// The name is stored whatever it is, but colours load only when it is the key of a
        /// GradientStopCollection in this control's Resources. Stop colours become opaque drawing
        /// colours and go through Colorlist, which respaces them evenly, so the resource's offsets
        /// are not kept: stops at 0, 0.2 and 1 come back at 0, 0.5 and 1.
        /// </summary>
        public string Preset
        {
            get
            {
                return _preset;
            }
            set
            {
                _preset = value;
                if (this.GradientStopNames.Contains(value))
                {
                    var resource = this.Resources[value] as System.Windows.Media.GradientStopCollection;
                    if (resource != null)
                    {
                        var newCP = new List<System.Drawing.Color>();
                        foreach (System.Windows.Media.GradientStop color in resource)
                        {
                            newCP.Add(System.Drawing.Color.FromArgb(color.Color.R, color.Color.G, color.Color.B));
                        }
                        this.Colorlist = newCP;
                    }
                }
            }
        }

        /// <summary>
        /// Fades started by Ctrl-clicks; each new click stops and removes the earlier ones, which
        /// then end at their next loop check.
        /// </summary>
        private List<Fade> _fades = new List<Fade>();

        private class Fade
        {
            private bool _isFading;
            
            public void Stop()
            {
                this._isFading = false;
            }


            /// <summary>
            /// Moves the bar from its current left margin to toPosition in 200 steps of one
            /// two-hundredth of the distance, about 10 ms apart. Example: from 0 to 400 is 2 units
            /// per step, about 2 seconds.
            /// </summary>
            public Task DoFade(SDColorBar source, double toPosition)
            {
                // Set before the task starts, so a Stop arriving later ends the loop at its next
                // check.
                _isFading = true;
                double currentPosition = source.SelectionBar.Margin.Left;
                double targetPosition = toPosition;
                double difference = targetPosition - currentPosition;
                // The step is fixed from the start position and added to whatever the margin is at
                // each step, so any other change to the margin during a fade shifts where it ends.
                double incrementVal = difference/200;

                // Task.Run keeps the sleeps off the UI thread, and each step goes back through
                // Dispatcher.Invoke, which waits for the UI thread to apply it before the next
                // sleep.
                return Task.Run(() =>
                {
                    
                    for (int i = 0; i < 200; i++)
                    {
                        if (!_isFading)
                            return;
                        source.Dispatcher.Invoke(() =>
                        {
                            source.SelectionBar.Margin =
                                new System.Windows.Thickness(source.SelectionBar.Margin.Left + incrementVal, 0, 0, 0);
                            
                            // The colour is read at the marker's left margin over the width, not
                            // at the pointer position used by the other handlers.
                            var color = GetRelativeColor(source.ColorGradient.GradientStops,
                                source.SelectionBar.Margin.Left / source.Width);
                            source.Value = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                            source.OnLinkValueChanged();
                        });
                        System.Threading.Thread.Sleep(10);
                    }
                });
            }
        }

        /// <summary>
        /// When true, mouse down captures the mouse so moves outside the bar still drive it until
        /// preview mouse up; when false, moves count only while the left button is pressed over the
        /// control.
        /// </summary>
        public bool UseCaptureMouse { get; set; } = true;
     
        public bool UseCaptureTouch { get; set; } = true;
      

        public SDColorBar(String id = null)
            : base(id)
        {
            InitializeComponent();
        }

        public override string Type => Designer.ControlFactory.COLORBAR_TYPE;
        /// <summary>
        /// The link range runs from opaque black to opaque white; the bar is a source only, so
        /// SetLinkValue ignores incoming values.
        /// </summary>
        public override object MinLinkValue => System.Drawing.Color.FromArgb(255, 0,0,0);
        public override object MaxLinkValue => System.Drawing.Color.FromArgb(255, 255,255,255);
        public override bool IsSourceControl => true;
        public override bool IsSinkControl => false;
        public override ESDControlType SDControlType => ESDControlType.Color;


        private List<System.Drawing.Color> _colorList = new List<System.Drawing.Color>();

        /// <summary>
        /// The setter rebuilds the gradient with opaque stops at offset i/(n-1), so three colours
        /// get 0, 0.5 and 1. A list with fewer than two colours leaves the gradient with no stops.
        /// The list object itself is kept, not copied.
        /// </summary>
        public List<System.Drawing.Color> Colorlist
        {
            get { return _colorList; }
            set
            {
                var gstops = new GradientStopCollection();
                if (value.Count > 1)
                {
                    for (int i = 0; i < value.Count; i++)
                        gstops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(value[i].R, value[i].G,value[i].B) , (1.0 / (value.Count - 1.0) * i)));
                }
                ColorGradient.GradientStops = gstops;
                this._colorList = value;
            }
        }

        protected override object GetLinkValueInternal()
        {
            return Value;
        }

        public override void SetLinkValue(object newValue)
        {
        }

        /// <summary>
        /// Set by preview touch down and cleared after each preview touch move; while it is set,
        /// mouse down and mouse move pick nothing.
        /// </summary>
        private bool isTouched = false;

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ParentSoftdesk.IsEditMode)
                return;
            if (this.UseCaptureMouse)
                this.CaptureMouse();

            if (!isTouched)
            {
                // Only left Ctrl switches from jumping to the point to a fade.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    // The margin centres the marker on the pointer, while the colour uses pointer
                    // X over width: on a 400-wide bar, a click at 100 picks offset 0.25.
                    SelectionBar.Margin = new System.Windows.Thickness( e.GetPosition(this).X -SelectionBar.Width/2, 0, 0, 0);
                    var color = GetRelativeColor(ColorGradient.GradientStops, e.GetPosition(this).X/this.Width);
                    Value = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                    OnLinkValueChanged();
                }
                else
                {
                    foreach (Fade fade in _fades)
                    {
                        fade.Stop();
                    }
                    _fades.Clear();

                    
                        Fade f = new Fade();
                    _fades.Add(f);
                    // The target is the raw pointer X used as the left margin, and the task is not
                    // awaited, so the handler returns at once.
                    f.DoFade(this, e.GetPosition(this).X);
                  
                }

            }
            
        }

        /// <summary>
        /// A stop at exactly the offset is returned as is, and two stops sharing that offset make
        /// SingleOrDefault throw. Otherwise the search starts from the lowest and highest stops and
        /// narrows to the nearest stop on each side. At least one stop is needed, or Min throws.
        /// </summary>
        public static Color GetRelativeColor(GradientStopCollection gsc, double offset)
        {
            var extendGSC = gsc.SingleOrDefault(f => f.Offset == offset);
            if (extendGSC != null)
                return extendGSC.Color;
            var minGSC = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
            var maxGSC = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();

            // Example: stops at 0, 0.5 and 1 with offset 0.25 keep min at 0 and move max to 0.5,
            // giving a weight of (0.25 - 0) / (0.5 - 0) = 0.5.
            foreach (var item in gsc)
            {
                if (item.Offset < offset && item.Offset > minGSC.Offset)
                    minGSC = item;
                if (item.Offset > offset && item.Offset < maxGSC.Offset)
                    maxGSC = item;
            }
            // Channels are interpolated as scRGB floats, so halfway between red and blue gives ScR
            // and ScB of 0.5, and the byte values follow WPF's scRGB-to-sRGB conversion.
            var rangeGSC = new Color
            {
                ScA = (float)((offset - minGSC.Offset) * (maxGSC.Color.ScA - minGSC.Color.ScA) / (maxGSC.Offset - minGSC.Offset) + minGSC.Color.ScA),
                ScR = (float)((offset - minGSC.Offset) * (maxGSC.Color.ScR - minGSC.Color.ScR) / (maxGSC.Offset - minGSC.Offset) + minGSC.Color.ScR),
                ScG = (float)((offset - minGSC.Offset) * (maxGSC.Color.ScG - minGSC.Color.ScG) / (maxGSC.Offset - minGSC.Offset) + minGSC.Color.ScG),
                ScB = (float)((offset - minGSC.Offset) * (maxGSC.Color.ScB - minGSC.Color.ScB) / (maxGSC.Offset - minGSC.Offset) + minGSC.Color.ScB)
            };
            return rangeGSC;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isTouched)
            {
                // By precedence this reads as (button pressed without capture, or capture held
                // with capture on) and left Ctrl up, so a Ctrl drag leaves a running fade alone.
                if ((e.LeftButton == MouseButtonState.Pressed && !UseCaptureMouse || UseCaptureMouse && IsMouseCaptured) && !Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    // Past the left edge, the marker is pinned at 0 and the first list colour is
                    // used directly rather than read from the gradient; a null or empty list gives
                    // black.
                    if (e.GetPosition(this).X <= 0)
                    {
                        SelectionBar.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                        if (this.Colorlist == null || this.Colorlist.Count == 0)
                        {
                            Value = System.Drawing.Color.Black;
                        }
                        else
                        {
                            Value = this.Colorlist[0];
                        }
                        OnLinkValueChanged();
                    }
                    else if (e.GetPosition(this).X >= this.Width)
                    {
                        // Past the right edge, the margin is width minus half the marker, centring
                        // it on the edge, and the last list colour or white is used.
                        SelectionBar.Margin = new System.Windows.Thickness(this.Width - SelectionBar.Width / 2, 0, 0, 0);
                        if (this.Colorlist == null || this.Colorlist.Count == 0)
                        {
                            Value = System.Drawing.Color.White;
                        }
                        else
                        {
                            Value = this.Colorlist[Colorlist.Count - 1];
                        }
                        OnLinkValueChanged();
                    }
                    else
                    {
                        SelectionBar.Margin = new System.Windows.Thickness(e.GetPosition(this).X - SelectionBar.Width/2, 0, 0, 0);
                        var color = GetRelativeColor(ColorGradient.GradientStops, e.GetPosition(this).X/this.Width);
                        Value = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                        OnLinkValueChanged();
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The flag makes the mouse handlers skip picking during touch input.
        /// </summary>
        private void SDColorBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            isTouched = true;
            if (UseCaptureTouch)
                e.TouchDevice.Capture(this);
        }

        private void SDColorBar_OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Like the move handler, lifting a finger past either end gives the first or last list
            // colour, or black or white when the list is empty.
            if (e.GetTouchPoint(this).Position.X <= 0)
            {
                SelectionBar.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                if (this.Colorlist == null || this.Colorlist.Count == 0)
                {
                    Value = System.Drawing.Color.Black;
                }
                else
                {
                    Value = this.Colorlist[0];
                }
                OnLinkValueChanged();
            }
            else if (e.GetTouchPoint(this).Position.X >= this.Width)
            {
                SelectionBar.Margin = new System.Windows.Thickness(this.Width - SelectionBar.Width / 2, 0, 0, 0);
                if (this.Colorlist == null || this.Colorlist.Count == 0)
                {
                    Value = System.Drawing.Color.White;
                }
                else
                {
                    Value = this.Colorlist[Colorlist.Count - 1];
                }
                OnLinkValueChanged();
            }
            else
            {
                SelectionBar.Margin = new System.Windows.Thickness(e.GetTouchPoint(this).Position.X - SelectionBar.Width / 2, 0, 0, 0);
                var color = GetRelativeColor(ColorGradient.GradientStops, e.GetTouchPoint(this).Position.X / this.Width);
                Value = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                OnLinkValueChanged();
            }
            // Ends the capture taken on touch down, along with any other touch capture on the
            // control.
            this.ReleaseAllTouchCaptures();
        }

        /// <summary>
        /// Collects the keys of this control's own Resources whose value is exactly a
        /// GradientStopCollection; it is rebuilt on every read and feeds Preset and its parameter
        /// choices.
        /// </summary>
        private IEnumerable<string> GradientStopNames
        {
            get
            {
                var names = new List<string>();
                foreach (System.Collections.DictionaryEntry entry in this.Resources)
                {
                    if (entry.Value.GetType() == typeof(System.Windows.Media.GradientStopCollection))
                    {
                        names.Add(entry.Key.ToString());
                    }
                }
                return names;
            }
        }
        private void SDColorBar_OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            if (e.GetTouchPoint(this).Position.X <= 0)
            {
                SelectionBar.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                if (this.Colorlist == null || this.Colorlist.Count == 0)
                {
                    Value = System.Drawing.Color.Black;
                }
                else
                {
                    Value = this.Colorlist[0];
                }
                OnLinkValueChanged();
            }
            else if (e.GetTouchPoint(this).Position.X >= this.Width)
            {
                SelectionBar.Margin = new System.Windows.Thickness(this.Width - SelectionBar.Width / 2, 0, 0, 0);
                if (this.Colorlist == null || this.Colorlist.Count == 0)
                {
                    Value = System.Drawing.Color.White;
                }
                else
                {
                    Value = this.Colorlist[Colorlist.Count - 1];
                }
                OnLinkValueChanged();
            }
            else
            {
                SelectionBar.Margin = new System.Windows.Thickness(e.GetTouchPoint(this).Position.X - SelectionBar.Width / 2, 0, 0, 0);
                var color = GetRelativeColor(ColorGradient.GradientStops, e.GetTouchPoint(this).Position.X / this.Width);
                Value = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                OnLinkValueChanged();
            }

            // Clearing the flag here means that after one touch move, the mouse handlers pick
            // again.
            isTouched = false;
        }

        /// <summary>
        /// Adds Value, CaptureTouch, CaptureMouse and Preset, with the resource names as Preset's
        /// choices; the get, set and test methods also accept Colors, which this list does not add.
        /// </summary>
        public override List<LumosLIB.Kernel.GenericParameter> Parameters
        {
            get
            {
                var baseList = base.Parameters;

                baseList.Add(
                  new LumosLIB.Kernel.GenericParameter("Value", typeof(System.Drawing.Color),
                                                       LumosLIB.Kernel.EGenericParameterOptions.Default, null));

                baseList.Add(
                  new LumosLIB.Kernel.GenericParameter("CaptureTouch", typeof(bool),
                                                       LumosLIB.Kernel.EGenericParameterOptions.Default, null));

                baseList.Add(
                  new LumosLIB.Kernel.GenericParameter("CaptureMouse", typeof(bool),
                                                       LumosLIB.Kernel.EGenericParameterOptions.Default, null));

                baseList.Add(
                  new LumosLIB.Kernel.GenericParameter("Preset", typeof(string),
                                                       LumosLIB.Kernel.EGenericParameterOptions.Default, GradientStopNames.ToArray()));

                return baseList;
            }
        }

        public override object getParameter(LumosLIB.Kernel.GenericParameter parameter)
        {
            switch (parameter.Name)
            {
                case "Value":
                    return Value;
                case "CaptureTouch":
                    return UseCaptureTouch;
                case "CaptureMouse":
                    return UseCaptureMouse;
                case "Preset":
                    return Preset;
                case "Colors":
                    return Colorlist;
            }
            return base.getParameter(parameter);
        }

        /// <summary>
        /// The casts throw on a wrong type; testParameter reports which types each name accepts.
        /// </summary>
        public override bool setParameter(LumosLIB.Kernel.GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Value":
                    Value = (System.Drawing.Color)value;
                    return true;
                case "CaptureTouch":
                    this.UseCaptureTouch = (bool)value;
                    return true;
                case "CaptureMouse":
                    this.UseCaptureMouse = (bool)value;
                    return true;
                case "Preset":
                    this.Preset = (string)value;
                    return true;
                case "Colors":
                    this.Colorlist = value as List<System.Drawing.Color>;
                    return true;
            }
            return base.setParameter(parameter, value);
        }

        public override bool testParameter(LumosLIB.Kernel.GenericParameter parameter, object value)
        {
            switch (parameter.Name)
            {
                case "Value":
                    return value is System.Drawing.Color;
                case "CaptureTouch":
                    return value is bool;
                case "CaptureMouse":
                    return value is bool;
                case "Preset":
                    return value is string;
                case "Colors":
                    return value is List<System.Drawing.Color>;
            }
            return base.testParameter(parameter, value);
        }

        private void SDColorBar_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the capture taken in mouse down.
            this.ReleaseMouseCapture();
        }
    }
}
