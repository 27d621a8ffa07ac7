using System;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>
    /// A source of input values. With <see cref="AutofireChangedEvent"/> set, every change of
    /// <see cref="CurrentValue"/> raises <see cref="ValueProduced"/>; otherwise the subclass announces
    /// values itself through <see cref="OnValueProduced"/>.
    /// </summary>
    public abstract class AbstractInputSource : AbstractInputElement, IInputSource
    {
        private object _currentValue;

        protected AbstractInputSource(string id, string displayName, ParameterCategory category)
            : base(id, displayName, category)
        {
        }

        public event EventHandler<ValueProducedEventArgs> ValueProduced;

        /// <summary>When set, a CurrentValue that differs from the old one is announced at once.</summary>
        public bool AutofireChangedEvent { get; set; }

        public virtual EFeedbackType RecievesFeedback
        {
            get { return default(EFeedbackType); }
        }

        public object CurrentValue
        {
            get { return _currentValue; }
            set
            {
                var changed = !Equals(_currentValue, value);
                _currentValue = value;
                if (changed && AutofireChangedEvent) OnValueProduced(value);
            }
        }

        protected virtual void OnValueProduced(object value)
        {
            var handler = ValueProduced;
            if (handler != null) handler(this, new ValueProducedEventArgs(value));
        }

        protected override void DisposeHook(bool disposing)
        {
            ValueProduced = null;
            base.DisposeHook(disposing);
        }
    }
}
