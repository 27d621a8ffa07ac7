// Stand-in for the DMXDude key board, a device that talks UDP on port 1337 to DMXDudeReceiver. It announces itself
// (BRDCST_IAMHERE) to a host address until the host connects, answers CMD_CONNECT, RQST_KEYCFG and CMD_ALIVE, sends
// KCHANGE when a key is pressed, and keeps what the host sent (SET_PARM brightness, KEY_BITMAP data) to be read back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.DMXDude
{
    /// <summary>
    /// Two background threads share one UDP socket. One repeats the announcement each second until
    /// CMD_CONNECT arrives. The other receives datagrams and passes them to Handle, which records
    /// heartbeats, acknowledged keys, brightness and bitmap packets for the caller to read.
    /// KEY_BITMAP packets are kept per key in a map sorted by packet number, and packet 0 starts
    /// that key's bitmap afresh, so GetKeyBitmap joins them in number order. Connected becomes true
    /// only after RQST_KEYCFG is answered. Dispose sets the flag and closes the socket, which ends
    /// both loops.
    /// </summary>
    public class DMXDudeBoard : IDisposable
    {
        public const int Port = 1337;

        private readonly UdpClient socket;
        private readonly IPEndPoint host;
        private readonly Rectangle[] keys;
        private readonly Dictionary<int, SortedDictionary<int, byte[]>> bitmapPackets = new Dictionary<int, SortedDictionary<int, byte[]>>();
        private readonly List<string> acknowledgedKeys = new List<string>();
        private volatile bool disposed, connectRequested;

        public DMXDudeBoard(IPAddress address, IPAddress hostAddress, IEnumerable<Rectangle> keyPositions)
        {
            Guid = System.Guid.NewGuid().ToString();
            keys = keyPositions.ToArray();
            host = new IPEndPoint(hostAddress, Port);
            socket = new UdpClient(new IPEndPoint(address, Port));
            new Thread(ReceiveLoop) { IsBackground = true, Name = "DMXDudeBoard receive" }.Start();
            new Thread(AnnounceLoop) { IsBackground = true, Name = "DMXDudeBoard announce" }.Start();
        }

        /// <summary>Columns x rows of 72 x 72 keys, 8 px apart.</summary>
        public static IEnumerable<Rectangle> Grid(int columns, int rows)
        {
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < columns; x++)
                    yield return new Rectangle(x * 80, y * 80, 72, 72);
        }

        public string Guid { get; }
        public bool Connected { get; private set; }
        /// <summary>Last SET_PARM;BRIGHTNESS value (0-255), null until the host sets one.</summary>
        public int? Brightness { get; private set; }
        public int AliveCount { get; private set; }
        /// <summary>Called with a line for each command received (CMD_ALIVE only counted).</summary>
        public event Action<string> Log;

        public string[] AcknowledgedKeys { get { lock (acknowledgedKeys) return acknowledgedKeys.ToArray(); } }

        public int[] KeysWithBitmap { get { lock (bitmapPackets) return bitmapPackets.Keys.ToArray(); } }

        /// <summary>The KEY_BITMAP packets received for a key, joined in packet order (null if none).</summary>
        public byte[] GetKeyBitmap(int keyId)
        {
            lock (bitmapPackets)
            {
                SortedDictionary<int, byte[]> packets;
                return bitmapPackets.TryGetValue(keyId, out packets) ? packets.Values.SelectMany(p => p).ToArray() : null;
            }
        }

        public void PressKey(int keyId, bool down)
        {
            Send("KCHANGE;" + keyId + ";" + (down ? "1" : "0"));
        }

        public void Dispose()
        {
            disposed = true;
            socket.Close();
        }

        private void Send(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            socket.Send(data, data.Length, host);
        }

        private void AnnounceLoop()
        {
            while (!disposed && !connectRequested)
            {
                try { Send("BRDCST_IAMHERE;" + Guid); } catch (ObjectDisposedException) { return; } catch (SocketException) { }
                Thread.Sleep(1000);
            }
        }

        private void ReceiveLoop()
        {
            while (!disposed)
            {
                byte[] data;
                try
                {
                    IPEndPoint from = null;
                    data = socket.Receive(ref from);
                }
                catch (Exception) when (disposed)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                try { Handle(data); } catch (ObjectDisposedException) { return; }
            }
        }

        private void Handle(byte[] data)
        {
            // KEY_BITMAP;<packet>;<key>;<binary pixel data> - only the header is text
            int header = IndexOfNth(data, (byte)';', 3);
            string[] parts = Encoding.UTF8.GetString(data, 0, header < 0 ? data.Length : header).Split(';');
            switch (parts[0])
            {
                case "CMD_CONNECT":
                    connectRequested = true;
                    Send("ACK_CON");
                    break;
                case "RQST_KEYCFG":
                    Send("KEY_CFG;" + keys.Length + ";" + string.Join(",", keys.Select((k, i) => i + ":" + k.X + "." + k.Y + "-" + k.Width + "-" + k.Height)));
                    Connected = true;
                    break;
                case "CMD_ALIVE":
                    AliveCount++;
                    Send("ACK_ALIVE");
                    return;
                case "ACK_KCHANGE":
                    lock (acknowledgedKeys) acknowledgedKeys.Add(parts[1]);
                    break;
                case "SET_PARM":
                    if (parts[1] == "BRIGHTNESS") Brightness = Convert.ToInt32(parts[2]);
                    break;
                case "KEY_BITMAP":
                    int packet = Convert.ToInt32(parts[1]), keyId = Convert.ToInt32(parts[2]);
                    byte[] pixels = new byte[data.Length - header - 1];
                    Array.Copy(data, header + 1, pixels, 0, pixels.Length);
                    lock (bitmapPackets)
                    {
                        if (packet == 0 || !bitmapPackets.ContainsKey(keyId)) bitmapPackets[keyId] = new SortedDictionary<int, byte[]>();
                        bitmapPackets[keyId][packet] = pixels;
                    }
                    Log?.Invoke("KEY_BITMAP packet " + packet + " for key " + keyId + " (" + pixels.Length + " bytes)");
                    return;
            }
            Log?.Invoke(string.Join(";", parts));
        }

        private static int IndexOfNth(byte[] data, byte value, int n)
        {
            for (int i = 0; i < data.Length; i++)
                if (data[i] == value && --n == 0) return i;
            return -1;
        }
    }
}
