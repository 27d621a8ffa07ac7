using System;

namespace LumosLIB.Kernel
{
    /// <summary>Event data that carries one value.</summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
