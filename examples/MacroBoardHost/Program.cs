// The host's part for the DMXDude macro board (the program that uses macro boards isn't in this repository):
// find the board, print its key presses, set its brightness and one key's bitmap.
// Usage: MacroBoardHost.exe [listen address] [seconds to run]   (defaults 127.0.0.1 and 10)
using System;
using System.Linq;
using System.Net;
using System.Threading;
using OpenMacroBoard.SDK;
using org.symefen.DMXDude;

namespace MacroBoardHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPAddress listenAddress = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int seconds = args.Length > 1 ? int.Parse(args[1]) : 10;
            var connected = new ManualResetEventSlim();
            IMacroBoard board = null;

            var receiver = new DMXDudeReceiver();
            receiver.NewDudeDiscovered += (sender, e) =>
            {
                var dude = receiver.DiscoveredDudes.Last();
                Console.WriteLine("found board " + dude.ID + " with " + dude.Keys.Count + " keys");
                dude.ConnectionStateChanged += (s, c) =>
                {
                    Console.WriteLine(c.NewConnectionState ? "board connected" : "board disconnected");
                    if (c.NewConnectionState) connected.Set();
                };
                dude.KeyStateChanged += (s, k) => Console.WriteLine("KeyStateChanged: key " + k.Key + (k.IsDown ? " down" : " up"));
                board = dude;
            };
            receiver.StartRecieverThread(listenAddress);
            Console.WriteLine("waiting for a board on " + listenAddress + ":1337 ...");
            var until = DateTime.Now.AddSeconds(seconds);
            if (!connected.Wait(TimeSpan.FromSeconds(seconds)))
            {
                Console.WriteLine("no board found");
                receiver.StopReceive();
                return 1;
            }

            board.SetBrightness(50);
            Console.WriteLine("brightness set to 50 %");
            var pixels = new byte[72 * 72 * 3];
            for (int i = 0; i < pixels.Length; i += 3) pixels[i + 2] = 255; // B, G, R: red
            board.SetKeyBitmap(0, new KeyBitmap(72, 72, pixels));
            Console.WriteLine("key 0 bitmap set (red)");

            var left = until - DateTime.Now;
            if (left > TimeSpan.Zero) Thread.Sleep(left);
            receiver.StopReceive();
            return 0;
        }
    }
}
