// Stand-in for the OpenMacroBoard SDK's board interface: the members a board driver (DMXDude) implements and a host calls.
using System;

namespace OpenMacroBoard.SDK
{
    public interface IMacroBoard : IDisposable
    {
        IKeyPositionCollection Keys { get; }
        bool IsConnected { get; }

        event EventHandler<KeyEventArgs> KeyStateChanged;
        event EventHandler<ConnectionEventArgs> ConnectionStateChanged;

        void SetBrightness(byte percent);
        void SetKeyBitmap(int keyId, KeyBitmap bitmapData);
        void ShowLogo();
    }
}
