/*
 * Declares an input sink: an element with type and range information that takes new values through
 * UpdateValue, which returns a bool.
 */
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public interface IInputSink : IInputElement, IIOInformation, ILookupable
    {
        EFeedbackType ProvidesFeedback { get; }
        EWellKnownInputType AutoGraphIOType { get; }
        EWellKnownInputType[] AdditionallySupportedIOTypes { get; }
        object Min { get; }
        object Max { get; }
        bool UpdateValue(object newValue);
    }
}
