/*
 * Exposes a softdesk control as an input sink, so values written to the sink are passed into the
 * control. The sink's ID is "Sink/" plus the control ID. Its category is "Softdesk" with the
 * parent softdesk's name beneath it. The sink listens to the control's display-name event and the
 * softdesk's name event and re-raises them as property changes. It drops both subscriptions when
 * disposed.
 */
using System;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Windows.Softdesk.Controls.Input
{
    public class SDControlInputSink : AbstractInputSink
    {
        readonly ISDControl _control;
        
        public SDControlInputSink(ISDControl control) : base("Sink/" + control.ID, control.DisplayName, CreateCategoryFromControl(control))
        {
            if (control == null) throw new ArgumentNullException("control");
            _control = control;
            _control.DisplayNameChanged+=_control_DisplayNameChanged;
            _control.ParentSoftdesk.Model.SoftdeskNameChanged +=Model_SoftdeskNameChanged;
        }

        /// <summary>
        /// If the event arrives after disposal, the handler unsubscribes itself from the sending
        /// model instead of raising a change on a dead sink.
        /// </summary>
        void Model_SoftdeskNameChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                var model = sender as SoftdeskModel;
                if(model!=null)
                    model.SoftdeskNameChanged -= Model_SoftdeskNameChanged;
                return;
            }
            // No value is passed, so listeners must read Category again; CategoryHook rebuilds it
            // from the current softdesk name.
            OnPropertyChanged(new PropertyChangedEventArgs("Category", null));
        }

        /// <summary>
        /// After disposal, the handler removes itself from the sending control and does nothing
        /// else.
        /// </summary>
        void _control_DisplayNameChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                var control = sender as ISDControl;
                if (control != null)
                {
                    control.DisplayNameChanged -= _control_DisplayNameChanged;
                }
                return;
            }
            OnPropertyChanged(new PropertyChangedEventArgs("DisplayName", DisplayName));
        }

        public string ControlID
        {
            get { return _control.ID; }
        }

        /// <summary>
        /// Builds a two-level category, "Softdesk" above the softdesk's own name. It is created
        /// anew on each call, so a renamed softdesk is picked up.
        /// </summary>
        private static ParameterCategory CreateCategoryFromControl(ISDControl c)
        {
            var softdeskCategory = new ParameterCategory(c.ParentSoftdesk.Model.SoftdeskName);
            return new ParameterCategory("Softdesk", T._("Softdesk"), softdeskCategory);
        }

        protected override String DisplayNameHook()
        {
            return  _control == null ? null : _control.DisplayName;
        }

        protected override ParameterCategory CategoryHook()
        {
            return CreateCategoryFromControl(_control);
        }

        /// <summary>
        /// Sliders map to Floating and colors to Color. A button's type follows its MaxLinkValue: a
        /// number such as 1.0 gives Floating, true gives Digital, a string gives Text. Any other
        /// value falls through to Any.
        /// </summary>
        public override EWellKnownInputType AutoGraphIOType
        {
            get
            {
                switch (_control.SDControlType)
                {
                    case ESDControlType.Slider:
                        return EWellKnownInputType.Floating;
                    case ESDControlType.Button:
                        if (LumosTools.IsNumeric(_control.MaxLinkValue))
                            return EWellKnownInputType.Floating;
                        if (_control.MaxLinkValue is bool)
                            return EWellKnownInputType.Digital;
                        if(_control.MaxLinkValue is string)
                            return EWellKnownInputType.Text;
                        break;
                    case ESDControlType.Color:
                        return EWellKnownInputType.Color;
                }
                return EWellKnownInputType.Any;
            }
        }

        public override Object Min
        {
            get { return _control.MinLinkValue; }
        }

        public override Object Max
        {
            get { return _control.MaxLinkValue; }
        }

        /// <summary>
        /// Unsubscribes from the control and its softdesk model after the base cleanup, so neither
        /// event reaches this sink afterwards.
        /// </summary>
        protected override void DisposeHook(bool disposing)
        {
            base.DisposeHook(disposing);
            _control.DisplayNameChanged-=_control_DisplayNameChanged;
            _control.ParentSoftdesk.Model.SoftdeskNameChanged -= Model_SoftdeskNameChanged;
        }

        /// <summary>
        /// Returns true only when the control took the value. If SetLinkValue throws, the exception
        /// is logged at debug level and false is returned instead of propagating.
        /// </summary>
        public override bool UpdateValue(object newValue)
        {
            try
            {
                if (_control != null)
                {
                    _control.SetLinkValue(newValue);
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Debug("Unable to SetValue into Control: {0}",e, e.Message);
            }
            return false;
        }   

        private readonly static ILumosLog log = LumosLogger.getInstance(typeof(SDControlInputSink));
    }
}
