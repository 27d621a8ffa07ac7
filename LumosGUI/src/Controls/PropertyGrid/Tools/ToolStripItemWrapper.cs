/*
 * Binds one checkable ToolStripMenuItem to a bool parameter value. A user click toggles Checked,
 * and the CheckedChanged handler forwards the new state to SetValue. Setting Value from code
 * changes Checked with the handler detached, so the change does not come back as a click.
 */
using System;
using System.Windows.Forms;
using LumosLIB.Kernel;
namespace Lumos.GUI.Controls.PropertyGrid.Tools
{
    public class ToolStripItemWrapper<TWrappedObject, TParameter> : AbstractWrapper<TWrappedObject, TParameter, bool>
        where TWrappedObject : ToolStripMenuItem where TParameter : ParameterBase
    {
        public ToolStripItemWrapper(TWrappedObject objectToWrap, IParameterable<TParameter> parameterable, TParameter parameter, Action<TParameter, TWrappedObject> changedCallback) : base(objectToWrap, parameterable, parameter, changedCallback)
        {
            this._wrappedObject.CheckOnClick = true;
            // Removing first keeps this instance subscribed at most once. Removing a handler that
            // is not attached has no effect.
            this._wrappedObject.CheckedChanged -= this.WrappedObject_CheckedChanged;
            this._wrappedObject.CheckedChanged += this.WrappedObject_CheckedChanged;
        }

        private void WrappedObject_CheckedChanged(object sender, EventArgs args)
        {
            // A CheckedChanged that arrives after disposal unsubscribes the handler instead of
            // forwarding a value.
            if (this.IsDisposed)
            {
                this.DisposeHook();
            }
            else
            {
                this.SetValue(this._wrappedObject.Checked);
            }
        }

        public override bool Value
        {
            get
            {
                return _wrappedObject.Checked;
            }

            protected set
            {
                // The handler is detached so that assigning Checked does not call SetValue again
                // from inside the setter.
                _wrappedObject.CheckedChanged -= WrappedObject_CheckedChanged;
                _wrappedObject.Checked = value;
                _wrappedObject.CheckedChanged += WrappedObject_CheckedChanged;
            }
        }

        protected override void DisposeHook()
        {
            if (this._wrappedObject != null)
                this._wrappedObject.CheckedChanged -= this.WrappedObject_CheckedChanged;
        }
    }
}
