using System;
using org.symefen.lumos.Kernel.Input.v2;

namespace org.symefen.lumos.Kernel.Input.HID
{
    /// <summary>Keyboard input of the program, for the given input manager; events are passed on through <paramref name="invoker"/>.</summary>
    public class KeyboardInput
    {
        private readonly AbstractInputManager _manager;
        private readonly Func<Delegate, IAsyncResult> _invoker;

        public KeyboardInput(AbstractInputManager manager, Func<Delegate, IAsyncResult> invoker)
        {
            _manager = manager;
            _invoker = invoker;
        }
    }
}
