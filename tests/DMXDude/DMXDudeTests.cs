/*
 * Exercises the host side of the macro-board link over UDP on loopback. Each test builds a Rig,
 * which starts a DMXDudeReceiver on 127.13.n.1, creates a DMXDudeBoard on 127.13.n.2 with a 3×2
 * key grid, and blocks until the discovered Dude reports itself connected. Tests then act through
 * the Dude or its IMacroBoard face and poll the board's recorded state with WaitFor, or act on the
 * board and watch Dude events. Rig.Dispose tears down in a fixed order and only passes once the
 * receiver's port on its host address can be bound again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using OpenMacroBoard.SDK;
using org.symefen.DMXDude;
using Stubs.DMXDude;
using Xunit;
using Dude = org.symefen.DMXDude.DMXDude;

namespace Lumos.Tests.DMXDude
{
    // The host's part for the macro-board driver, against the board stand-in on loopback (own addresses per test).
    public class DMXDudeTests
    {
        private sealed class Rig : IDisposable
        {
            public readonly DMXDudeReceiver Receiver = new DMXDudeReceiver();
            public readonly DMXDudeBoard Board;
            public Dude Dude;
            public bool? ConnectionState;

            private readonly IPAddress host;

            public Rig(int n)
            {
                // Each test passes its own n, so receiver and board of different tests sit on
                // separate loopback addresses even though all of them use the same
                // DMXDudeBoard.Port.
                host = IPAddress.Parse("127.13." + n + ".1");
                // The handler is attached before the receiver thread starts, so it is in place for
                // the board's first announcement; it takes the last entry of DiscoveredDudes as
                // the one just found and subscribes to its connection changes.
                Receiver.NewDudeDiscovered += (s, e) =>
                {
                    Dude = Receiver.DiscoveredDudes.Last();
                    Dude.ConnectionStateChanged += (d, c) => ConnectionState = c.NewConnectionState;
                };
                Receiver.StartRecieverThread(host);
                Board = new DMXDudeBoard(IPAddress.Parse("127.13." + n + ".2"), host, DMXDudeBoard.Grid(3, 2));
                // Waits up to about 3 s (WaitFor's limit) for a connected Dude; a failure here
                // fails the test before its own body runs.
                Assert.True(WaitFor(() => ConnectionState == true), "board did not connect");
            }

            public void Dispose()
            {
                // DMXDude.Dispose does nothing; its heartbeat timer stops only when the board counts as disconnected
                if (Dude != null)
                {
                    typeof(Dude).GetMethod("Disconnected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Dude, null);
                    Thread.Sleep(100);
                }
                Board.Dispose();
                // the receiver's own stop: after StopReceive the next datagram closes its socket (Dispose during a pending receive throws in the callback)
                Receiver.StopReceive();
                // A zero-length datagram to the receiver's own host and port is what lets its
                // pending receive complete after StopReceive; the sending client is disposed right
                // after.
                using (var nudge = new UdpClient()) nudge.Send(new byte[0], 0, new IPEndPoint(host, DMXDudeBoard.Port));
                Assert.True(WaitFor(() =>
                {
                    // Probes by binding a fresh UdpClient to the receiver's endpoint: the bind
                    // throws SocketException while the old socket still holds it, and once it
                    // succeeds the probe is closed at once.
                    try { new UdpClient(new IPEndPoint(host, DMXDudeBoard.Port)).Close(); return true; }
                    catch (SocketException) { return false; }
                }), "receiver socket still open");
            }
        }

        /// <summary>
        /// Checks the condition every 10 ms and returns true as soon as it holds; once more than
        /// 3000 ms have passed at a failed check it returns false without checking again.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 3000) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void BoardAnnouncingItselfIsConnectedWithItsKeyLayoutAndKeptAlive()
        {
            using (var rig = new Rig(1))
            {
                Assert.Single(rig.Receiver.DiscoveredDudes);
                // The Dude's ID must equal the fifth dash-separated group of the board's Guid
                // string, its last group.
                Assert.Equal(rig.Board.Guid.Split('-')[4], rig.Dude.ID);
                Assert.True(rig.Dude.IsConnected);
                Assert.Equal(6, rig.Dude.Keys.Count);
                Assert.Equal(new Rectangle(80, 80, 72, 72), rig.Dude.Keys[4]);
                Assert.True(WaitFor(() => rig.Board.AliveCount > 0), "no heartbeat");
                Assert.True(rig.Dude.IsConnected);

                // the key layout sent once more (as after a reconnect) keeps the one board
                Dude first = rig.Dude;
                byte[] keyConfig = System.Text.Encoding.UTF8.GetBytes("KEY_CFG;1;0:8.8-72-72");
                using (var again = new UdpClient(new IPEndPoint(IPAddress.Parse("127.13.1.2"), 0)))
                    again.Send(keyConfig, keyConfig.Length, new IPEndPoint(IPAddress.Parse("127.13.1.1"), DMXDudeBoard.Port));
                // 500 ms for the receiver to handle the repeated layout; Assert.Same then requires
                // the one listed Dude to be the very instance found first, not a new one.
                Thread.Sleep(500);
                Assert.Same(first, Assert.Single(rig.Receiver.DiscoveredDudes));
            }
        }

        [Fact]
        public void KeyChangeOnTheBoardArrivesAsKeyStateChangedAndIsAcknowledged()
        {
            using (var rig = new Rig(2))
            {
                // The handler may run on a different thread than the test, so events are collected
                // in a ConcurrentQueue.
                var events = new System.Collections.Concurrent.ConcurrentQueue<KeyEventArgs>();
                rig.Dude.KeyStateChanged += (s, k) => events.Enqueue(k);

                rig.Board.PressKey(4, true);
                Assert.True(WaitFor(() => events.Count == 1));
                rig.Board.PressKey(4, false);
                Assert.True(WaitFor(() => events.Count == 2));

                Assert.Equal(new[] { "4 True", "4 False" }, events.Select(k => k.Key + " " + k.IsDown));
                Assert.True(WaitFor(() => rig.Board.AcknowledgedKeys.Length == 2));
                Assert.Equal(new[] { "4", "4" }, rig.Board.AcknowledgedKeys);
            }
        }

        [Fact]
        public void BrightnessInPercentReachesTheBoardScaledTo255()
        {
            using (var rig = new Rig(3))
            {
                IMacroBoard board = rig.Dude;
                int open = System.IO.Directory.GetFiles("/proc/self/fd").Length;
                board.SetBrightness(50);
                Assert.True(WaitFor(() => rig.Board.Brightness != null));
                // 50 percent of 255 is 127.5, and the board must have received 127.
                Assert.Equal(127, rig.Board.Brightness);
                // each command's socket is closed again
                for (int i = 0; i < 50; i++)
                    board.SetBrightness(50);
                // After 50 more commands the descriptor count may exceed the baseline by at most
                // 10, so one descriptor left open per command would fail the range.
                Assert.InRange(System.IO.Directory.GetFiles("/proc/self/fd").Length - open, -50, 10);
            }
        }

        [Fact]
        public void KeyBitmapReachesTheBoardAsRgb565()
        {
            using (var rig = new Rig(4))
            {
                var pixels = new byte[72 * 72 * 3];
                for (int i = 0; i < pixels.Length; i += 3) pixels[i + 1] = 255; // B, G, R: green

                IMacroBoard board = rig.Dude;
                board.SetKeyBitmap(1, new KeyBitmap(72, 72, pixels));

                // A complete key is two bytes per pixel, 72 × 72 × 2 = 10368 bytes; the ?. keeps
                // the condition false while the board has no bitmap for key 1 yet.
                Assert.True(WaitFor(() => rig.Board.GetKeyBitmap(1)?.Length == 72 * 72 * 2), "bitmap incomplete");
                byte[] received = rig.Board.GetKeyBitmap(1);
                // Each pixel is read low byte first; full green in RGB565 is 0x07E0, all six green
                // bits set and no red or blue.
                Assert.All(Enumerable.Range(0, 72 * 72), p => Assert.Equal(0x07E0, received[2 * p] | received[2 * p + 1] << 8));
                Assert.Equal(new[] { 1 }, rig.Board.KeysWithBitmap);
            }
        }

        [Fact]
        public void KeyBitmapWithoutPixelsReachesTheBoardAsABlackKey()
        {
            using (var rig = new Rig(5))
            {
                IMacroBoard board = rig.Dude;
                board.SetKeyBitmap(2, new KeyBitmap(72, 72, null));

                Assert.True(WaitFor(() => rig.Board.GetKeyBitmap(2)?.Length == 72 * 72 * 2), "bitmap incomplete");
                // Every byte zero means every pixel is black in RGB565.
                Assert.All(rig.Board.GetKeyBitmap(2), b => Assert.Equal(0, b));
            }
        }
    }
}
