// Stand-in for the OpenMacroBoard SDK's event arguments: a key going down/up and a board connecting/disconnecting.
using System;

namespace OpenMacroBoard.SDK
{
    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(int key, bool isDown)
        {
            Key = key;
            IsDown = isDown;
        }

        public int Key { get; }
        public bool IsDown { get; }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(bool newConnectionState)
        {
            NewConnectionState = newConnectionState;
        }

        public bool NewConnectionState { get; }
    }
}
