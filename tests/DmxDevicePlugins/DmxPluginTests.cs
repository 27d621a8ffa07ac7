/*
 * Drives each USB and serial DMX plug-in through the calls its host makes and compares frames
 * through files named <device>.dmx in the folder DmxLineFixture exports as DMXSTUB_DIR. Send
 * writes a frame through the plug-in and reads the device file back; Receive writes the file first
 * and collects what the plug-in reports through its DMX-in events. One fixture is shared by the
 * xUnit collection, whose tests do not run in parallel with each other, which matters because the
 * environment variable is process-wide. The serial-port test instead captures a socat
 * pseudo-terminal and, when a preloaded library is missing, reruns itself in a child mono process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using DMXLIB;
using org.symefen.lumos.Kernel.DMX;
using Xunit;

namespace Lumos.Tests.DmxDevicePlugins
{
    /// <summary>
    /// Points the device stand-ins' DMX lines ($DMXSTUB_DIR/&lt;device&gt;.dmx) at a temporary folder
    /// for the tests of this collection, and removes it afterwards.
    /// </summary>
    public class DmxLineFixture : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits) makes the folder name unique per fixture.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dmxlines-" + Guid.NewGuid().ToString("N"));

        public DmxLineFixture()
        {
            Directory.CreateDirectory(Dir);
            // An environment variable is process-wide, so every test of the collection shares this
            // one folder.
            Environment.SetEnvironmentVariable("DMXSTUB_DIR", Dir);
        }

        /// <summary>What the device has put on its line, once it starts with the expected bytes (or after 3 s).</summary>
        public byte[] WaitForLine(string device, byte[] expected)
        {
            var path = Path.Combine(Dir, device + ".dmx");
            byte[] line = new byte[0];
            // Rereads the file every 20 ms for up to 150 tries, about 3 s; the sleep sits in the
            // loop's increment, so it runs only after a failed check.
            for (int i = 0; i < 150; i++, Thread.Sleep(20))
                if (File.Exists(path) && (line = File.ReadAllBytes(path)).Take(expected.Length).SequenceEqual(expected))
                    break;
            // Returns the first expected.Length bytes of the last read, or an empty array if the
            // file never appeared, so a timeout shows up as a failed equality in the caller.
            return line.Take(expected.Length).ToArray();
        }

        /// <summary>A frame arrives on the device's line.</summary>
        public void PutOnLine(string device, byte[] frame)
        {
            File.WriteAllBytes(Path.Combine(Dir, device + ".dmx"), frame);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DMXSTUB_DIR", null);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The name ties this class to the [Collection] attribute below; xUnit creates one
    /// DmxLineFixture for the collection and passes it to the test class constructor.
    /// </summary>
    [CollectionDefinition("DMX device stand-ins")]
    public class DmxLineCollection : ICollectionFixture<DmxLineFixture>
    {
    }

    // Each plug-in driven as its host does: factory -> interface -> parameters -> ports -> enable ->
    // frame -> dispose, against the device stand-ins of stubs/.
    [Collection("DMX device stand-ins")]
    public class DmxPluginTests
    {
        private readonly DmxLineFixture _line;

        public DmxPluginTests(DmxLineFixture line)
        {
            _line = line;
        }

        private static byte[] Frame(int seed)
        {
            var frame = new byte[512];
            new Random(seed).NextBytes(frame);
            for (int i = 0; i < frame.Length; i++)
                frame[i] |= 1; // every channel differs from the all-zero start
            return frame;
        }

        /// <summary>
        /// initialize runs on the factory before Interfaces is read and on the interface before
        /// use; First throws if no metadata has the model ID.
        /// </summary>
        private static IDMXInterface Create(IDMXInterfaceFactory factory, string modelId, int? instance = null)
        {
            factory.initialize();
            var meta = factory.Interfaces.First(m => m.ModelID == modelId);
            if (instance.HasValue)
            {
                // With an instance number, the listed metadata is cloned, the clone gets the
                // number, and CreateInterface receives the clone.
                meta = meta.Clone(false);
                meta.GenericInstanceNumber = instance;
            }
            var itf = factory.CreateInterface(meta);
            itf.initialize();
            return itf;
        }

        /// <summary>Enables output port 0, sends the frame and returns what the device put on its line.</summary>
        private byte[] Send(IDMXInterfaceFactory factory, IDMXInterface itf, string device, byte[] frame, int channels = 512)
        {
            try
            {
                // Port 0 is switched on before the interface is enabled; after the frame,
                // PortComplete and InterfaceComplete close the port's and the interface's update.
                itf.SetOutputState(0, true);
                itf.Enabled = true;
                itf.SendDMX(0, 0, frame);
                itf.PortComplete(0);
                itf.InterfaceComplete();
                // Only the first channels bytes are awaited and returned, so models with fewer
                // than 512 channels are compared on their own range.
                return _line.WaitForLine(device, frame.Take(channels).ToArray());
            }
            finally
            {
                // The finally disposes interface and factory even when a call above throws.
                itf.Dispose();
                factory.Dispose();
            }
        }

        /// <summary>Puts the frame on the device's line, enables input port 0 and returns what the plug-in reported.</summary>
        private byte[] Receive(IDMXInterfaceFactory factory, IDMXInterface itf, string device, byte[] frame)
        {
            var received = new byte[512];
            // Both the per-channel and the block event write into one 512-byte buffer at the
            // reported address.
            itf.DMXInSingleChanged += (s, e) => received[e.Address] = e.Value;
            itf.DMXInChanged += (s, e) => Array.Copy(e.Value, 0, received, e.Address, e.Value.Length);
            try
            {
                // The frame is on the line before input is switched on and the interface enabled.
                _line.PutOnLine(device, frame);
                itf.SetInputState(0, true);
                itf.Enabled = true;
                // Up to 150 × 20 ms; on timeout the partly filled buffer is returned and the
                // caller's equality fails.
                for (int i = 0; i < 150 && !received.SequenceEqual(frame); i++)
                    Thread.Sleep(20);
                return received;
            }
            finally
            {
                itf.Dispose();
                factory.Dispose();
            }
        }

        [Fact]
        public void OksidizerSendsFrame()
        {
            var f = new OksidizerFactory();
            var frame = Frame(11);
            Assert.Equal(frame, Send(f, Create(f, "USB2DMX"), "OksidizerDasHard", frame));
        }

        [Theory]
        [InlineData("DMX-510USB", "DMX510", 510)]
        [InlineData("DMX-120", "DMX120", 120)]
        public void MonacorSendsFrame(string model, string device, int channels)
        {
            var f = new MonacorDMXInterfaceFactory();
            var frame = Frame(9);
            // With 510 or 120 channels only that many leading bytes of the frame are expected on
            // the line.
            Assert.Equal(frame.Take(channels), Send(f, Create(f, model), device, frame, channels));
        }

        [Fact]
        public void MiniDMXSendsFrame()
        {
            var f = new MiniDMXFactory();
            var itf = Create(f, "MiniDMX", 1);
            // First throws if the machine reports no serial port names.
            itf.SetParameter("Serial Port", SerialPort.GetPortNames().First());
            var frame = Frame(10);
            Assert.Equal(frame, Send(f, itf, "mdmxsvr", frame));
        }

        [Fact]
        public void SoundlightUSBDMXSendsFrame()
        {
            var f = new SoundlightUSBDMXFactory();
            var frame = Frame(12);
            Assert.Equal(frame, Send(f, Create(f, "USBDMX", 1), "DasHard", frame));
        }

        [Fact]
        public void SoundlightUSBDMXONESendsFrame()
        {
            var f = new SoundlightUSBDMXFactory();
            var frame = Frame(13);
            Assert.Equal(frame, Send(f, Create(f, "USBDMX-ONE"), "susbdmx", frame));
        }

        [Fact]
        public void SoundlightUSBDMXONEReceivesFrame()
        {
            var f = new SoundlightUSBDMXFactory();
            var frame = Frame(14);
            Assert.Equal(frame, Receive(f, Create(f, "USBDMX-ONE"), "susbdmx", frame));
        }

        [Fact]
        public void EnttecProSendsFrame()
        {
            var f = new EnttecProFactory();
            var frame = Frame(7);
            Assert.Equal(frame, Send(f, Create(f, "DMXUSBPRO"), "FTDI", frame));
        }

        [Fact]
        public void EnttecProReceivesFrame()
        {
            var f = new EnttecProFactory();
            var frame = Frame(8);
            Assert.Equal(frame, Receive(f, Create(f, "DMXUSBPRO"), "FTDI", frame));
        }

        private static IDMXInterface CreateOpenDmx(IDMXInterfaceFactory f)
        {
            var itf = Create(f, "OPENDMXUSB", 1);
            // Picks the first choice of the Device parameter whose text contains the searched
            // name; First throws if none does.
            var device = itf.Parameters.First(p => p.Name == "Device").EnumValues.First(d => d.ToString().Contains("Open DMX USB"));
            itf.SetParameter("Device", device);
            return itf;
        }

        [Fact]
        public void EnttecOpenDmxSendsFrame()
        {
            var f = new EnttecProFactory();
            var frame = Frame(5);
            Assert.Equal(frame, Send(f, CreateOpenDmx(f), "OpenDMXDLL", frame));
        }

        [Fact]
        public void EnttecOpenDmxReceivesFrame()
        {
            var f = new EnttecProFactory();
            var frame = Frame(6);
            Assert.Equal(frame, Receive(f, CreateOpenDmx(f), "OpenDMXDLL", frame));
        }

        [Fact]
        public void GarsalinSendsFrameOverSerialPort()
        {
            // Mono's SerialPort opens a pty only with the shim preloaded; without it this test
            // runs itself again in a child runner that has it.
            if (!File.ReadAllText("/proc/self/maps").Contains("libptyserial.so"))
            {
                RunSelfWithShim("GarsalinSendsFrameOverSerialPort");
                return;
            }

            // A socat pty pair stands in for the adapter: its far side is kept in a file.
            var port = "/dev/ttyUSBlumos" + Process.GetCurrentProcess().Id;
            var capture = Path.Combine(_line.Dir, "garsalin.bin");
            // socat -u copies one way, from the pty whose symlink is port into capture, in raw
            // mode without echo.
            var socat = Process.Start(new ProcessStartInfo("socat", string.Format("-u pty,raw,echo=0,link={0} CREATE:{1}", port, capture)) { UseShellExecute = false });
            try
            {
                // Waits up to 100 × 20 ms for socat to create the symlink.
                for (int i = 0; i < 100 && !File.Exists(port); i++)
                    Thread.Sleep(20);
                var f = new GarsalinUSBDMX512ProFactory();
                var itf = Create(f, "USBDMX512PRO");
                Assert.True(itf.SetParameter("Serial Port", port));
                var frame = Frame(6);
                try
                {
                    itf.SetOutputState(0, true);
                    itf.Enabled = true;
                    itf.SendDMX(0, 0, frame);
                }
                finally
                {
                    // 200 ms lets the writes reach socat before the interface is disposed.
                    Thread.Sleep(200);
                    itf.Dispose();
                    f.Dispose();
                }
                // Each frame: 7E 06, length 513 (LSB, MSB), start byte 0, 512 channels, E7.
                var packet = new byte[] { 0x7E, 0x06, 0x01, 0x02, 0x00 }.Concat(frame).Concat(new byte[] { 0xE7 }).ToArray();
                var sent = File.ReadAllBytes(capture);
                // Accepts the packet at any offset of the capture, since more than one frame may
                // have been written; Math.Max keeps the range empty when the capture is shorter
                // than one packet.
                Assert.Contains(Enumerable.Range(0, Math.Max(0, sent.Length - packet.Length + 1)), i => sent.Skip(i).Take(packet.Length).SequenceEqual(packet));
            }
            finally
            {
                // socat is killed and waited for, and the symlink removed, whether or not the test
                // passed.
                socat.Kill();
                socat.WaitForExit();
                socat.Dispose();
                File.Delete(port);
            }
        }

        private static void RunSelfWithShim(string test)
        {
            var shim = Path.Combine(Path.GetDirectoryName(typeof(DmxPluginTests).Assembly.Location), "libptyserial.so");
            // Runs mono with the current runner's path from GetCommandLineArgs()[0], this test
            // assembly and the full name of the one test method.
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" -noappdomain -method {2}.{3}",
                Environment.GetCommandLineArgs()[0], typeof(DmxPluginTests).Assembly.Location, typeof(DmxPluginTests).FullName, test))
            { UseShellExecute = false, RedirectStandardOutput = true };
            // LD_PRELOAD loads the library into the child, so the child's /proc/self/maps check
            // passes and it runs the test body itself.
            start.EnvironmentVariables["LD_PRELOAD"] = shim;
            using (var child = Process.Start(start))
            {
                var output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                // Passes only with exit code 0 and a summary of one test without errors or
                // failures; the child's output is the failure message otherwise.
                Assert.True(child.ExitCode == 0 && output.Contains("Total: 1, Errors: 0, Failed: 0"), output);
            }
        }
    }
}
