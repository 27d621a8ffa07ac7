using System;
using System.Threading.Tasks;

namespace LumosLIB.Tools
{
    /// <summary>A task that completes the first time one of its handlers is called (attach them to an event).</summary>
    public class EventBasedAwaitable<TEventArgs>
    {
        private readonly TaskCompletionSource<TEventArgs> tcs = new TaskCompletionSource<TEventArgs>();

        public Task<TEventArgs> Task
        {
            get { return tcs.Task; }
        }

        /// <summary>Handler for events without arguments.</summary>
        public void Event()
        {
            tcs.TrySetResult(default(TEventArgs));
        }

        /// <summary>Handler for events with sender and arguments.</summary>
        public void Event2(object sender, TEventArgs args)
        {
            tcs.TrySetResult(args);
        }

        public System.Runtime.CompilerServices.TaskAwaiter<TEventArgs> GetAwaiter()
        {
            return tcs.Task.GetAwaiter();
        }
    }

    /// <summary>Turning direction of a radix (ring) control.</summary>
    public enum ERadixScrollDirection
    {
        Clockwise,
        CounterClockwise
    }
}
