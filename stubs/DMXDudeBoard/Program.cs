// Stand-in for the DMXDude key board: console front end. Usage: DMXDudeBoard.exe [board address] [host address]
// (defaults 127.0.0.2 and 127.0.0.1). Type a key number and Enter to press and release that key; end input (or "q") to stop.
using System;
using System.Net;
using System.Threading;

namespace Stubs.DMXDude
{
    /// <summary>
    /// Runs a 3 x 2 key board. Each numbered line sends a key press, then a release 100 ms later.
    /// On exit it prints connection, heartbeats, brightness and each key's bitmap size.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.2");
            IPAddress hostAddress = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.1");
            using (var board = new DMXDudeBoard(address, hostAddress, DMXDudeBoard.Grid(3, 2)))
            {
                board.Log += line => Console.WriteLine("board received: " + line);
                Console.WriteLine("board " + board.Guid + " on " + address + ":" + DMXDudeBoard.Port + ", announcing to " + hostAddress + ":" + DMXDudeBoard.Port);
                string input;
                while ((input = Console.ReadLine()) != null && input.Trim() != "q")
                {
                    int keyId;
                    if (!int.TryParse(input.Trim(), out keyId)) continue;
                    board.PressKey(keyId, true);
                    Thread.Sleep(100);
                    board.PressKey(keyId, false);
                    Console.WriteLine("board pressed key " + keyId);
                }
                Console.WriteLine("board state: connected " + board.Connected + ", heartbeats " + board.AliveCount + ", brightness " + (board.Brightness?.ToString() ?? "not set"));
                foreach (int keyId in board.KeysWithBitmap)
                {
                    byte[] bitmap = board.GetKeyBitmap(keyId);
                    Console.WriteLine("board state: key " + keyId + " bitmap " + bitmap.Length + " bytes, first pixel (RGB565) 0x" + (bitmap[0] | bitmap[1] << 8).ToString("X4"));
                }
            }
            return 0;
        }
    }
}
