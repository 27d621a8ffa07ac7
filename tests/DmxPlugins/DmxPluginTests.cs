/*
 * Drives the network and file-output plug-ins (TPM2 writer, FreeDmx and Art-Net) in the host's
 * call order and checks the bytes on disk or on the wire. The TPM2 tests use a fresh temp folder
 * per test and read the .tp2 file after the interface is disposed. The FreeDmx test plays the
 * access point on a loopback UDP socket, and the Art-Net tests bind the node to loopback through
 * an IIPAddressProvider and both read and inject ArtDmx packets on UDP port 6454. WaitFor polls
 * state changed by plug-in threads or by file writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DMXLIB;
using org.symefen.lumos.Kernel.DMX;
using Xunit;

namespace Lumos.Tests.DmxPlugins
{
    // Each plug-in driven as its host does: factory -> interface -> parameters -> enable -> frame -> dispose.
    public class DmxPluginTests
    {
        private static byte[] Frame(int seed)
        {
            var frame = new byte[512];
            new Random(seed).NextBytes(frame);
            for (int i = 0; i < frame.Length; i++)
                frame[i] |= 1; // every channel differs from the all-zero start
            return frame;
        }

        /// <summary>
        /// Uses the first metadata the factory lists; initialize runs on factory and interface as
        /// in the host.
        /// </summary>
        private static IDMXInterface Create(IDMXInterfaceFactory factory)
        {
            factory.initialize();
            var itf = factory.CreateInterface(factory.Interfaces.First());
            itf.initialize();
            return itf;
        }

        /// <summary>Gives the Art-Net interface its addresses and binds it to the one offered (loopback).</summary>
        private static void BindArtNet(IDMXInterface itf)
        {
            ((IIPAddressUser)itf).AddressProvider = new Addresses();
            itf.initialize();
            // Single requires the IP parameter to offer exactly one address once the provider is
            // set: the loopback entry of Addresses.
            var bindTo = itf.Parameters.Single(p => p.Name == ArtNetInterface.PARA_IP).EnumValues.Single();
            // The && means SetParameter runs only after TestParameter has accepted the value.
            Assert.True(itf.TestParameter(ArtNetInterface.PARA_IP, bindTo) && itf.SetParameter(ArtNetInterface.PARA_IP, bindTo));
        }

        /// <summary>
        /// Up to 250 tries at 20 ms, about 5 s; the condition is evaluated once more for the
        /// result, so a success during the last sleep still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++)
                Thread.Sleep(20);
            return condition();
        }

        [Fact]
        public void Tpm2WriterRecordsTheFrameInItsFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tpm2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var frame = Frame(13);
            using (var factory = new TPM2WriterFactory())
            {
                var itf = Create(factory);
                try
                {
                    Assert.True(itf.TestParameter(TPM2WriterInterface.PARA_OUT_DIR, dir) && itf.SetParameter(TPM2WriterInterface.PARA_OUT_DIR, dir));
                    itf.SetParameter(TPM2WriterInterface.PARA_FRAME_RATE, (byte)44);
                    itf.SetOutputState(0, true);
                    itf.Enabled = true;
                    itf.SendDMX(0, 0, frame);
                    itf.PortComplete(0);
                    // Records reach the file once the stream's buffer fills (8 records).
                    Assert.True(WaitFor(() => Directory.GetFiles(dir, "*.tp2").Any(f => new FileInfo(f).Length >= 8 * 517)));
                    itf.Enabled = false;
                }
                finally
                {
                    itf.Dispose();
                }
            }
            var bytes = File.ReadAllBytes(Directory.GetFiles(dir, "*.tp2").Single());
            Directory.Delete(dir, true);
            // Each record: C9 DA, length 512 big-endian, the universe, end byte 36; the last one carries the frame.
            Assert.True(bytes.Length >= 517 && bytes.Length % 517 == 0);
            var last = bytes.Skip(bytes.Length - 517).ToArray();
            // 512 is 0x0200, written high byte first as 02 00.
            Assert.Equal(new byte[] { 0xC9, 0xDA, 0x02, 0x00 }.Concat(frame).Concat(new byte[] { 0x36 }), last);
        }

        [Fact]
        public void Tpm2WriterDisabledDuringItsStartDelayRecordsNothing()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tpm2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var factory = new TPM2WriterFactory())
            {
                var itf = Create(factory);
                try
                {
                    itf.SetParameter(TPM2WriterInterface.PARA_OUT_DIR, dir);
                    itf.SetParameter(TPM2WriterInterface.PARA_START_DELAY, 1);
                    itf.SetOutputState(0, true);
                    itf.Enabled = true;
                    itf.Enabled = false;
                    // the delay (1 s) passes while the interface is off
                    Thread.Sleep(1500);
                    // Not even an empty .tp2 file may exist.
                    Assert.Empty(Directory.GetFiles(dir, "*.tp2"));
                }
                finally
                {
                    itf.Dispose();
                }
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Tpm2FactoryOffersNoSerialThatIsInUse()
        {
            using (var factory = new TPM2WriterFactory())
            {
                factory.initialize();
                var first = factory.CreateInterface(factory.Interfaces.Single());
                // Both interfaces come from the same, only listed metadata entry.
                var second = factory.CreateInterface(factory.Interfaces.Single());
                first.Dispose();
                try
                {
                    // the first one's slot is free again; the serial offered for it is not the second one's
                    Assert.NotEqual(second.Metadata.SerialNr, factory.Interfaces.Single().SerialNr);
                }
                finally
                {
                    second.Dispose();
                }
            }
        }

        [Fact]
        public void FreeDmxHandsTheFrameToTheAccessPointAfterItsHandshake()
        {
            var frame = Frame(5);
            using (var accessPoint = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var factory = new FreeDmxFactory())
            {
                // Receive throws SocketException after 3 s instead of blocking for good.
                accessPoint.Client.ReceiveTimeout = 3000;
                var itf = Create(factory);
                try
                {
                    itf.SetParameter(FreeDmxInterface.PARA_IP, "127.0.0.1");
                    itf.SetParameter(FreeDmxInterface.PARA_PORT, (ushort)((IPEndPoint)accessPoint.Client.LocalEndPoint).Port);
                    // The access point answers the handshake E5 <client port in 7-bit groups> with A7.
                    var handshake = Task.Run(() =>
                    {
                        // The access point waits in a background task started before Enabled is
                        // set, since the handshake is expected once the interface is enabled.
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var request = accessPoint.Receive(ref from);
                        accessPoint.Send(new byte[] { 0xA7 }, 1, from);
                        // The client port is rebuilt from three 7-bit groups, lowest first: port
                        // 50000 arrives as 80, 6, 3, and 80 | 6 << 7 | 3 << 14 = 50000; it must
                        // match the port the request came from.
                        return request[0] == 0xE5 && request.Length == 4 && (request[1] | request[2] << 7 | request[3] << 14) == from.Port;
                    });
                    itf.SetOutputState(0, true);
                    itf.Enabled = true;
                    // Result blocks until the task has received the request and answered it.
                    Assert.True(handshake.Result);

                    itf.SendDMX(0, 0, frame);
                    // Three bytes per channel: header (last-flag, address bits 7-8, value bit 7), address low 7 bits, value low 7 bits.
                    var received = new byte[512];
                    int channels = 0;
                    var ep = new IPEndPoint(IPAddress.Any, 0);
                    // Reads datagrams until 512 channel triples have arrived; each Receive gives
                    // up after 3 s.
                    while (channels < 512)
                    {
                        var datagram = accessPoint.Receive(ref ep);
                        // 240 bytes are at most 80 channel triples per datagram.
                        Assert.True(datagram.Length <= 240);
                        for (int i = 0; i < datagram.Length; i += 3, channels++)
                            received[datagram[i + 1] | (datagram[i] & 6) << 6] = (byte)(datagram[i + 2] | (datagram[i] & 1) << 7);
                    }
                    Assert.Equal(frame, received);
                    itf.Enabled = false;
                    // Once disabled, the plug-in must send the single byte AC as the next
                    // datagram.
                    Assert.Equal(new byte[] { 0xAC }, accessPoint.Receive(ref ep));
                }
                finally
                {
                    itf.Dispose();
                }
            }
        }

        private class Addresses : IIPAddressProvider
        {
            public IEnumerable<ObjectContainer> PossibleIPAddresses
            {
                // One choice for loopback; no address is reported as used.
                get { return new[] { new ObjectContainer("127.0.0.1 (Loopback)", "127.0.0.1") }; }
            }

            public IEnumerable<string> UsedIPAddresses
            {
                get { return Enumerable.Empty<string>(); }
            }
        }

        [Fact]
        public void ArtNetSendsTheFrameAndHandsBackWhatItReceives()
        {
            var frame = Frame(7);
            var sent = Frame(8);
            var received = new byte[512];
            // The node binds 127.0.0.1:6454 and broadcasts on loopback; the peer listens there and sends from a port of its own.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Parse("127.255.255.255"), 6454)))
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var factory = new ArtNetFactory())
            {
                listener.Client.ReceiveTimeout = 3000;
                factory.initialize();
                var itf = factory.CreateInterface(factory.Interfaces.First());
                try
                {
                    BindArtNet(itf);
                    // Only port 0 is recorded; values for other ports are ignored.
                    itf.DMXInSingleChanged += (s, e) => { if (e.Port == 0) received[e.Address] = e.Value; };
                    itf.SetOutputState(0, true);
                    itf.SetInputState(0, true);
                    itf.Enabled = true;
                    itf.SendDMX(0, 0, frame);
                    itf.PortComplete(0);

                    // ArtDmx of port 0: send universe 0, 512 channels.
                    var ep = new IPEndPoint(IPAddress.Any, 0);
                    byte[] packet;
                    // Skips packets until the OpCode, stored little-endian at bytes 8-9, is 0x5000
                    // (ArtDmx).
                    do
                        packet = listener.Receive(ref ep);
                    while (packet[8] != 0x00 || packet[9] != 0x50);
                    Assert.Equal("Art-Net\0", System.Text.Encoding.ASCII.GetString(packet, 0, 8));
                    // Bytes 10-11 hold protocol version 14 and bytes 14-17 hold SubUni 0, Net 0
                    // and length 512 high byte first; sequence and physical at 12-13 are not
                    // checked.
                    Assert.Equal(new byte[] { 0x00, 0x0E, 0x00, 0x00, 0x02, 0x00 }, packet.Skip(10).Take(2).Concat(packet.Skip(14).Take(4)));
                    // Channel data starts at byte 18 and must be the whole frame.
                    Assert.Equal(frame, packet.Skip(18).ToArray());

                    // Port 0 receives universe 4.
                    var dmx = System.Text.Encoding.ASCII.GetBytes("Art-Net\0").Concat(new byte[] { 0x00, 0x50, 0x00, 0x0E, 0x01, 0x00, 0x04, 0x00, 0x02, 0x00 }).Concat(sent).ToArray();
                    // The hand-built ArtDmx carries OpCode 0x5000, version 14, sequence 1,
                    // physical 0, SubUni 4, Net 0 and length 512, sent from the peer's own port to
                    // the node's 6454.
                    peer.Send(dmx, dmx.Length, new IPEndPoint(IPAddress.Loopback, 6454));
                    Assert.True(WaitFor(() => received.SequenceEqual(sent)));
                    // GetDMX must return the same received values for input port 0.
                    Assert.Equal(sent, itf.GetDMX(0, 0, 512));
                    itf.Enabled = false;
                }
                finally
                {
                    itf.Dispose();
                }
            }
        }

        [Fact]
        public void ArtNetHandsWhatTheSecondNodeReceivesBackOnItsOwnPort()
        {
            var sent = Frame(9);
            // One buffer per watched port, 0 and 4; the handler drops events for any other port.
            var received = new Dictionary<int, byte[]> { { 0, new byte[512] }, { 4, new byte[512] } };
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var factory = new ArtNetFactory())
            {
                factory.initialize();
                var itf = factory.CreateInterface(factory.Interfaces.First());
                try
                {
                    BindArtNet(itf);
                    // The lock shares the dictionary between the event handler and the test's
                    // polling and checks.
                    itf.DMXInSingleChanged += (s, e) => { lock (received) if (received.ContainsKey(e.Port)) received[e.Port][e.Address] = e.Value; };
                    // Only input port 4 is switched on, and no output port.
                    itf.SetInputState(4, true);
                    itf.Enabled = true;

                    // Port 4 is port 0 of the second node, which receives universe 12 (subnet 0, receive universe 12).
                    var dmx = System.Text.Encoding.ASCII.GetBytes("Art-Net\0").Concat(new byte[] { 0x00, 0x50, 0x00, 0x0E, 0x01, 0x00, 0x0C, 0x00, 0x02, 0x00 }).Concat(sent).ToArray();
                    // Same layout as the earlier ArtDmx, but SubUni 0x0C addresses universe 12.
                    peer.Send(dmx, dmx.Length, new IPEndPoint(IPAddress.Loopback, 6454));
                    Assert.True(WaitFor(() => { lock (received) return received[4].SequenceEqual(sent); }));
                    Assert.Equal(sent, itf.GetDMX(4, 0, 512));
                    lock (received)
                        Assert.All(received[0], b => Assert.Equal(0, b));
                    itf.Enabled = false;
                }
                finally
                {
                    itf.Dispose();
                }
            }
        }
    }
}
