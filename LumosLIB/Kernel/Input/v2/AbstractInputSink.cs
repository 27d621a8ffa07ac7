using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>A target of input values; <see cref="UpdateValue"/> hands a new value to it.</summary>
    public abstract class AbstractInputSink : AbstractInputElement, IInputSink
    {
        protected AbstractInputSink(string id, string displayName, ParameterCategory category)
            : base(id, displayName, category)
        {
        }

        public virtual EFeedbackType ProvidesFeedback
        {
            get { return default(EFeedbackType); }
        }

        public abstract bool UpdateValue(object newValue);
    }
}
