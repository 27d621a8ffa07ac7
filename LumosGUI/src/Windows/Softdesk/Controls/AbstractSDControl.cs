/*
 * Base class for softdesk controls. It gives each control an ID, a rotation, a display name and a
 * style choice, and exposes them through named parameters: getParameter reads them, testParameter
 * checks a value and setParameter writes one. When the parent softdesk's design tool holds a
 * design wrapper for this control, position, size and rotation go to that wrapper as well as, or
 * instead of, the control. Link values are gated by load state: GetLinkValue returns null until
 * LoadDone has run. LoadDone runs the subclass hook, sets the flag and raises LinkValueChanged if
 * a value already exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using static LumosLIB.Tools.LumosTools;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    public abstract class AbstractSDControl : UserControl, ISDControl, IParameterable<GenericParameter>, INotifyPropertyChanged
    {
        /// <summary>
        /// When this is null, no design wrapper is looked up, Styles is empty and FixDisplayName
        /// falls back to a GUID-based name.
        /// </summary>
        public Softdesk ParentSoftdesk { get; set; } = null;

        /// <summary>
        /// Null means no name has been assigned yet; the DisplayName getter fills it lazily through
        /// FixDisplayName.
        /// </summary>
        string _displayName = null;

        public delegate void RotationChanged(double newValue);
        public event RotationChanged OnRotationChanged = null;

        public delegate void StyleChanged(Softdesk.ApplyableStyle newStyle);
        public event StyleChanged OnStyleChanged = null;

        public abstract string Type
        {
            get; // z.B. Button, Slider
        }

        public abstract ESDControlType SDControlType
        {
            get;
        }

        /// <summary>
        /// A null id gets a fresh GUID. The stylus calls turn off press-and-hold, flicks and tap
        /// and touch feedback. DataContext is set to this control so bindings resolve against its
        /// own properties. The centred origin makes rotation turn about the middle.
        /// </summary>
        public AbstractSDControl(string id = null)
        {
            ID = id ?? Guid.NewGuid().ToString();

            Stylus.SetIsPressAndHoldEnabled(this, false);
            Stylus.SetIsFlicksEnabled(this, false);
            Stylus.SetIsTapFeedbackEnabled(this, false);
            Stylus.SetIsTouchFeedbackEnabled(this, false);

            DataContext = this;
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// Does the same setup as the other constructor, except that the ID is always a new GUID.
        /// </summary>
        public AbstractSDControl()
        {
            ID = Guid.NewGuid().ToString();
            Stylus.SetIsPressAndHoldEnabled(this, false);
            Stylus.SetIsFlicksEnabled(this, false);
            Stylus.SetIsTapFeedbackEnabled(this, false);
            Stylus.SetIsTouchFeedbackEnabled(this, false);

            DataContext = this;
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// Get-only, so it is fixed by whichever constructor ran.
        /// </summary>
        public string ID
        {
            get;
        }

        public double Rotation
        {
            get
            {
                // If a design wrapper exists, the angle is read from its RenderTransform,
                // otherwise from this control's. A transform that is not a RotateTransform reads
                // as 0.
                var designControl = ParentSoftdesk?.Model.DesignTool?.ActivatedDesigns.FirstOrDefault(n => n.DesigningControl == this);
                return designControl != null
                    ? (designControl.RenderTransform as RotateTransform)?.Angle ?? 0
                    : (this.RenderTransform as RotateTransform)?.Angle ?? 0;
            }
            set
            {
                // Each set replaces the whole RenderTransform, so any other transform on the
                // target is discarded.
                var newRendertransform = new RotateTransform(value);
                var designControl = ParentSoftdesk?.Model.DesignTool?.ActivatedDesigns.FirstOrDefault(n => n.DesigningControl == this);
                if (designControl != null) designControl.RenderTransform = newRendertransform;
                else
                {
                    // The origin is re-centred only on the control path; the wrapper keeps
                    // whatever origin it has.
                    RenderTransformOrigin = new Point(0.5, 0.5);
                    this.RenderTransform = newRendertransform;
                }

                // Raised with the requested angle whether the wrapper or the control was rotated.
                OnRotationChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Keeps only styles whose TargetType equals this runtime type exactly, so a style
        /// targeting a base class is excluded. Null entries are dropped, and a new read-only list
        /// is built on every read.
        /// </summary>
        public IReadOnlyList<Softdesk.ApplyableStyle> Styles
        {
            get => (ParentSoftdesk?.Styles).NullToEmpty()
                    .Where(n => n?.style?.TargetType == GetType())
                    .NullToEmpty().ToList().AsReadOnly();
        }

        public object GetLinkValue()
        {
            // Before LoadDone this returns null, whatever the subclass would report.
            return IsLoadDone ? GetLinkValueInternal() : null;
        }

        protected virtual object GetLinkValueInternal()
        {
            return null;
        }

		public virtual void SetLinkValue(object newValue)
        {
            // IGNORE
        }

        public virtual object MinLinkValue
        {
            get => null;  // return null if not supported
        }

        public virtual object MaxLinkValue
        {
            
            get => null;  // return null if not supported
        }

        
        public virtual bool IsSourceControl
        {
            get => false;
        }

        public virtual bool IsSinkControl
        {
            get => false;
        }

        public string DisplayName
        {
            get
            {
                // Reading the name never returns null, because a missing name is generated on
                // first access.
                if (_displayName == null) FixDisplayName();
                return _displayName;
            }
            set
            {
                string oldValue = _displayName;
                // Null, empty or whitespace never clears a name. Such a value keeps the existing
                // name, or generates one if none exists. For example, setting "" while the name is
                // "Button_1" leaves it unchanged and raises no event.
                if (Equals(value, _displayName)) return;
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (_displayName == null) FixDisplayName();
                }
                else
                {
                    _displayName = value;
                }

                // The event fires only when the stored name actually changed, including when it
                // was generated here.
                if (oldValue != _displayName)
                {
                    DisplayNameChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void FixDisplayName()
        {
            if (ParentSoftdesk != null)
            {
                // Reading the other controls' DisplayName can itself make them generate their own
                // names first.
                _displayName = (ParentSoftdesk.GetControls().Select(c => c.DisplayName)).NextName(Type);
            }
            else
            {
                // With no parent, the name is Type, an underscore and a GUID, for example
                // "Slider_" followed by a GUID.
                _displayName = Type + "_" + Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Subclasses call this when their link value changes.
        /// </summary>
        protected void OnLinkValueChanged()
        {
			LinkValueChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler LinkValueChanged;
        public event EventHandler DisplayNameChanged;

        #region Parameter getter/setter/tester

        /// <summary>
        /// A new list is built on each read. The Style entry carries the current Styles as its
        /// options, so it reflects the parent softdesk at the time of the call.
        /// </summary>
        public virtual List<GenericParameter> Parameters
        {
            get
            {
                List<GenericParameter> list = new List<GenericParameter>();
                list.Add(new GenericParameter("X", typeof(int)));
                list.Add(new GenericParameter("Y", typeof(int)));
                list.Add(new GenericParameter("Height", typeof(int), EGenericParameterOptions.Readable));
                list.Add(new GenericParameter("Width", typeof(int), EGenericParameterOptions.Readable));
                list.Add(new GenericParameter("Rotation", typeof(double), EGenericParameterOptions.Readable));
                list.Add(new GenericParameter("IsEnabled", typeof(bool), EGenericParameterOptions.Readable));
                list.Add(new GenericParameter("DisplayName", typeof(string), EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable));
                list.Add(new GenericParameter("Style",typeof(string),EGenericParameterOptions.Readable | EGenericParameterOptions.Writeable,Styles.ToArray()));
                return list;
            }
        }

        public virtual Object getParameter(GenericParameter parameter)
        {
            // A wrapper is looked up only in edit mode. SingleOrDefault throws if more than one
            // active design matches this control.
            var designControl = ParentSoftdesk?.IsEditMode == true
                ? ParentSoftdesk?.Model.DesignTool.ActivatedDesigns.SingleOrDefault(c => c.DesigningControl == this)
                : null;

            switch (parameter.Name)
            {
                case "X":
                    // X and Y are the left and top margins, taken from the wrapper in edit mode.
                    return designControl != null ? designControl.Margin.Left : Margin.Left;
                case "Y":
                    return designControl != null ? designControl.Margin.Top : Margin.Top;
                case "Height":
                    return Height;
                case "Width":
                    return Width;
                case "Rotation":
                    return Rotation;
                case "IsEnabled":
                    return IsEnabled;
                case "DisplayName":
                    return DisplayName;
                case "Style":
                    // Matches the current Style by reference and returns null if it is not among
                    // Styles.
                    return Styles.FirstOrDefault(s => s.style == Style)?.Name ;
                default:
                    return null;
            }
        }

        public virtual bool setParameter(GenericParameter parameter, Object value)
        {
            var designControl = ParentSoftdesk?.IsEditMode == true
                ? ParentSoftdesk?.Model.DesignTool.ActivatedDesigns.SingleOrDefault(c => c.DesigningControl == this)
                : null;

            switch (parameter.Name)
            {
                case "X":
                {
                    // A value that does not convert returns false and leaves the margin untouched.
                    // Only the left side is replaced; the other three sides are kept.
                    var valueInt = LumosTools.TryConvertToInt32(value);
                    if (!valueInt.HasValue) return false;
                    if (designControl != null)
                        designControl.Margin = new Thickness(valueInt.Value, designControl.Margin.Top, designControl.Margin.Right,
                            designControl.Margin.Bottom);
                    else
                        Margin = new Thickness(valueInt.Value, Margin.Top, Margin.Right, Margin.Bottom);
                    return true;
                }
                case "Y":
                {
                    var valueInt = LumosTools.TryConvertToInt32(value);
                    if (!valueInt.HasValue) return false;
                    if (designControl != null)
                        designControl.Margin = new Thickness(designControl.Margin.Left, valueInt.Value, designControl.Margin.Right,
                            designControl.Margin.Bottom);
                    else
                        Margin = new Thickness(Margin.Left, valueInt.Value, Margin.Right, Margin.Bottom);
                    return true;
                }
                case "Height":
                {
                    var valueInt = LumosTools.TryConvertToInt32(value);
                    if (!valueInt.HasValue) return false;
                    // The wrapper is resized only for values of 10 or more, while the control
                    // always takes the value. For example, 5 gives the control a height of 5 and
                    // leaves the wrapper at its old height.
                    if (designControl != null && valueInt >= 10) designControl.Height = valueInt.Value;
                    this.Height = valueInt.Value;
                    
                    return true;
                }
                case "Width":
                {
                    var valueInt = LumosTools.TryConvertToInt32(value);
                    if (!valueInt.HasValue) return false;
                    if (designControl != null && valueInt >= 10) designControl.Width = valueInt.Value;
                    this.Width = valueInt.Value;
                    return true;
                }
                case "Rotation":
                    // These are direct casts, so a boxed int for Rotation or a non-bool for
                    // IsEnabled throws instead of returning false.
                    Rotation = (double)value;
                    return true;
                case "IsEnabled":
                    IsEnabled = (bool)value;
                    return true;
                case "DisplayName":
                    DisplayName = (string)value;
                    return true;
                case "Style":
                    // A name is looked up in Styles. An unknown name sets Style to null and raises
                    // OnStyleChanged with null. A plain Style is assigned without raising the
                    // event, while an ApplyableStyle raises it.
                    if (value is string)
                    {
                        var newStyle = Styles.FirstOrDefault(s => s.Name.Equals((string) value));
                        Style = newStyle?.style;
                        OnStyleChanged?.Invoke(newStyle);
                    }
                    else if (value is Style) Style = (Style)value;
                    else if (value is Softdesk.ApplyableStyle)
                    {
                        Style = ((Softdesk.ApplyableStyle) value).style;
                        OnStyleChanged?.Invoke(((Softdesk.ApplyableStyle) value));
                    }
                    else return false;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks only the type and range of a value and does not look at edit mode or design
        /// wrappers.
        /// </summary>
        public virtual bool testParameter(GenericParameter parameter, Object value)
        {
            switch (parameter.Name)
            {
                case "X":
                case "Y":
                    if (value.IsNumeric())
                    {
                        // Numeric values pass if they convert to Int32; a number out of that range
                        // gives null and fails.
                        return LumosTools.TryConvertToInt32(value) != null;
                    }
                    else
                        return false;

                case "Height":
                case "Width":
                    if (value.IsNumeric())
                    {
                        // Width and height must be 0 or more. A failed conversion gives null,
                        // which compares false and falls through to return false.
                        if(LumosTools.TryConvertToInt32(value)>=0) return true;
                    }
                    return false;
                    
                case "Rotation":
                    // Only an actual double passes, matching the cast in setParameter.
                    return value is double;

                case "IsEnabled":
                    return value is bool;

                case "DisplayName":
                    return value is string;
                case "Style":
                {
                    if (value is string)
                        return Styles.FirstOrDefault(s => s.Name.Equals((string) value)) != null;
                    if (value is Style)
                        return true;
                    if (value is Softdesk.ApplyableStyle)
                        return true;
                        return false;
                }
                default:
                    return false;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when the value differs under the default equality comparer,
        /// and returns whether it changed. The property name comes from the calling member.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }

            return false;
        }

        #endregion

        public bool IsLoadDone { get; private set; } = false;

        public void LoadDone()
        {
            // The hook runs before the flag is set, so subclass initialization has finished while
            // GetLinkValue still returns null.
            LoadDoneHook();
            // The flag is set before the event is raised, so handlers that call GetLinkValue get
            // the real value instead of null.
            IsLoadDone = true;
            if (GetLinkValueInternal() != null) OnLinkValueChanged();
        }
        protected virtual void LoadDoneHook() { }

        /// <summary>
        /// Only forwards to the subclass hook, with no state change of its own.
        /// </summary>
        public void CloneDone()
        {
            CloneDoneHook();
        }
        protected virtual void CloneDoneHook() { }

        public static BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // The bitmap is encoded as PNG into memory, and the position is rewound so that
                // BitmapImage reads from the start.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream, so the image keeps its pixels after
                // the using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }


    }
}
