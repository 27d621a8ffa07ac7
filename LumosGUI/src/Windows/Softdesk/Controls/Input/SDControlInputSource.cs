/*
 * Exposes a softdesk control as an input source whose current value mirrors the control's link
 * value. The source's ID is "Source/" plus the control ID, and it is filed under "Softdesk" and
 * then the parent softdesk's name. The constructor subscribes to the control's value and name
 * events and the softdesk's name event, then seeds CurrentValue from the control. Each later value
 * change copies the control's value in again. Disposal removes all three subscriptions.
 */
using System;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Windows.Softdesk.Controls.Input
{
    public class SDControlInputSource : AbstractInputSource
    {
        readonly ISDControl _control;
        
        public SDControlInputSource(ISDControl control) : base("Source/" + control.ID, control.DisplayName, CreateCategoryFromControl(control))
        {
            if (control == null) throw new ArgumentNullException("control");
            _control = control;
            _control.LinkValueChanged += _control_LinkValueChanged;
            _control.DisplayNameChanged += _control_DisplayNameChanged;
            _control.ParentSoftdesk.Model.SoftdeskNameChanged += Model_SoftdeskNameChanged;
            // Turned on before CurrentValue is first assigned, so the initial value and every
            // later copy are set with it enabled.
            AutofireChangedEvent = true;
            CurrentValue = _control.GetLinkValue();
        }

        /// <summary>
        /// After disposal, the handler unsubscribes itself from the sending model and returns
        /// without raising a change.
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
            OnPropertyChanged(new PropertyChangedEventArgs("Category", null));
        }

        /// <summary>
        /// A disposed source detaches both of its control handlers here, not just this one, since
        /// either event may be the first to arrive after disposal.
        /// </summary>
        void _control_DisplayNameChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                var control = sender as ISDControl;
                if (control != null)
                {
                    control.LinkValueChanged -= _control_LinkValueChanged;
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
        /// Builds a two-level category, "Softdesk" above the current softdesk name. It is rebuilt
        /// on each call, so a rename shows up after the Category change event.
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
        /// Sliders map to Floating and colors to Color. A button uses its MaxLinkValue: a numeric
        /// value gives Floating, a bool gives Digital, a string gives Text. Anything else,
        /// including a null maximum, gives Any.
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
        /// Removes all three subscriptions after the base cleanup.
        /// </summary>
        protected override void DisposeHook(bool disposing)
        {
            base.DisposeHook(disposing);
            _control.LinkValueChanged -= _control_LinkValueChanged;
            _control.DisplayNameChanged -= _control_DisplayNameChanged;
            _control.ParentSoftdesk.Model.SoftdeskNameChanged -= Model_SoftdeskNameChanged;
        }

        /// <summary>
        /// On each change the value is read again from the control rather than from the event
        /// arguments. A disposed source detaches from the sender instead.
        /// </summary>
        void _control_LinkValueChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                var control = sender as ISDControl;
                if(control!=null)
                {
                    control.LinkValueChanged -= _control_LinkValueChanged;
                    control.DisplayNameChanged -= _control_DisplayNameChanged;
                }
                return;
            }
            CurrentValue = _control.GetLinkValue();
        }        
    }
}
