/*
 * Declares an input source: an element with type and range information that exposes its current
 * value and raises ValueProduced to hand out values.
 */
using System;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public interface IInputSource : IInputElement, IIOInformation, ILookupable
    {
        event EventHandler<ValueProducedEventArgs> ValueProduced;

        object CurrentValue { get; }
        EFeedbackType RecievesFeedback { get; }
        EWellKnownInputType AutoGraphIOType { get; }
        EWellKnownInputType[] AdditionallySupportedIOTypes { get; }
        object Min { get; }
        object Max { get; }
    }
}
