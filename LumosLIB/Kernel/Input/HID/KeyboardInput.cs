using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LumosLIB.Kernel;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Input.v2;

namespace org.symefen.lumos.Kernel.Input.HID
{
    /// <summary>
    /// The PC keyboard as input sources of the given input manager: a key becomes a source ("Keyboard/&lt;key&gt;",
    /// category Keyboard) when it is first pressed in the program's windows, and its value is true while the key is
    /// down. The keys are read by a message filter of the program's message loop; each change is handed on through
    /// <paramref name="invoker"/>, so the loop doesn't wait for the sources.
    /// </summary>
    public class KeyboardInput : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105;

        private readonly AbstractInputManager _manager;
        private readonly Func<Delegate, IAsyncResult> _invoker;
        private readonly Dictionary<Keys, KeySource> _keys = new Dictionary<Keys, KeySource>();

        public KeyboardInput(AbstractInputManager manager, Func<Delegate, IAsyncResult> invoker)
        {
            _manager = manager;
            _invoker = invoker;
            Application.AddMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m)
        {
            bool down = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;
            if (!down && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYUP)
                return false;
            var key = (Keys)((int)m.WParam.ToInt64() & (int)Keys.KeyCode);
            _invoker(new Action(() => KeyChanged(key, down)));
            return false;
        }

        private void KeyChanged(Keys key, bool down)
        {
            KeySource source;
            if (!_keys.TryGetValue(key, out source))
            {
                if (!down)
                    return;
                _keys[key] = source = new KeySource(key);
                _manager.RegisterSource(source);
            }
            source.CurrentValue = down;
        }

        private class KeySource : AbstractInputSource
        {
            public KeySource(Keys key)
                : base("Keyboard/" + key, key.ToString(), new ParameterCategory("Keyboard", T._("Keyboard")))
            {
                AutofireChangedEvent = true;
            }

            public override EWellKnownInputType AutoGraphIOType { get { return EWellKnownInputType.Digital; } }
            public override object Min { get { return false; } }
            public override object Max { get { return true; } }
        }
    }
}
