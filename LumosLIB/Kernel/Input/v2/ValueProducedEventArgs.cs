/*
 * Carries the value an input source produced to ValueProduced handlers; the value is set only in
 * the constructor.
 */
using System;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Serializable]
    public class ValueProducedEventArgs : EventArgs
    {
        public ValueProducedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }
}
