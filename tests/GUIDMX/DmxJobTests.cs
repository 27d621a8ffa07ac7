/*
 * Drives the DMX jobs through DmxDriver and checks three things: the interface grid's rows, what
 * the kernel keeps, and the frames the TPM2 writer puts in its files. xUnit builds one Host for
 * the whole class, so every test shares one GUI and one project. Before each test, the constructor
 * empties the interface grid and makes a fresh output folder. LastFrame reads the newest .tp2
 * file, and Wait polls until the GUI and kernel have caught up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIDMX
{
    /// <summary>
    /// The DMX jobs through the GUI's own windows and handlers against the kernel stand-in, which hosts the
    /// repository's DMX plug-ins: the TPM2 file writer shows in its files what reached the interface.
    /// </summary>
    [Collection("KernelStandIn")]
    public class DmxJobTests : IClassFixture<DmxJobTests.Host>
    {
        /// <summary>
        /// Opens the DMX Interfaces window once, before any test reads or edits its grid.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly DmxDriver Driver;
            public Host()
            {
                Driver = Run.Driver<DmxDriver>();
                Driver.NewProject();
                Driver.Open("DMXInterfaceForm");
            }
            public void Dispose() { Run.Dispose(); }
        }

        private const string OUT_DIR = "Output directory";
        private readonly GuiWithKernel run;
        private readonly DmxDriver d;
        private readonly string tpm2Dir;

        public DmxJobTests(Host host)
        {
            run = host.Run;
            d = host.Driver;
            // The row count is taken once before the loop, and row 0 is deleted that many times,
            // because each delete moves the remaining rows up.
            foreach (int i in Enumerable.Range(0, d.Rows().Length))
                d.Delete(0);
            // A new folder per test means LastFrame can only find frames written for the current
            // test.
            tpm2Dir = Path.Combine(run.Profile, "tpm2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tpm2Dir);
        }

        /// <summary>
        /// Calls f once, then up to 300 more times at 100 ms intervals (about 30 s). It returns the
        /// last value even if done never held, so the caller's assertion reports the failure.
        /// </summary>
        private static T Wait<T>(Func<T> f, Func<T, bool> done)
        {
            T t = f();
            for (int i = 0; i < 300 && !done(t); i++)
            {
                Thread.Sleep(100);
                t = f();
            }
            return t;
        }

        /// <summary>Adds a TPM2 writer into its own folder from "Add Interface"; its row is the first.</summary>
        private string[] AddTpm2()
        {
            return d.AddInterface("TPM2", new Dictionary<string, object> { { OUT_DIR, tpm2Dir } });
        }

        /// <summary>The last frame the TPM2 writer wrote: C9 DA 02 00, 512 channels, 36.</summary>
        private byte[] LastFrame()
        {
            // Takes the file whose name sorts last. Null means the writer has not created a file
            // yet.
            string file = Directory.GetFiles(tpm2Dir, "*.tp2").OrderBy(f => f).LastOrDefault();
            if (file == null)
                return null;
            byte[] all;
            using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                all = new byte[s.Length];
                s.Read(all, 0, all.Length);
            }
            // A frame is 517 bytes: a 4-byte header, 512 channels and one end byte, so channel n
            // is at index n+3. Trailing bytes of a frame still being written are skipped. For
            // example, a 1100-byte file gives 1100 % 517 = 66 and 1100 − 66 − 517 = 517, so bytes
            // 517..1033 are returned, the last complete frame.
            return all.Length < 517 ? null : all.Skip(all.Length - all.Length % 517 - 517).Take(517).ToArray();
        }

        [Fact]
        public void AddInterfaceOffersThePluginsInterfacesAndEnablesTheChosenOne()
        {
            string[] offered = AddTpm2();
            Assert.Contains("File", offered);
            Assert.Contains("TPM2", offered);
            string row = Assert.Single(d.Rows());
            Assert.StartsWith("True|File|TPM2|", row);
            // The window enables the new interface and its output port.
            Assert.StartsWith("True||True|", d.Kernel(0));
            d.Refresh();
            Assert.Matches(@"^True\|File\|TPM2\|[^|]*\|0\|\|True\|", d.Rows()[0]);
        }

        [Fact]
        public void PortAddressAndCommentAreSetInTheKernelAndShownAgain()
        {
            AddTpm2();
            // SetCell writes the cell value directly, without an editing control; EditCell, used
            // further on, goes through the editor instead.
            d.SetCell(0, "columnOutaddress", "2.1");
            d.SetCell(0, "columnComment", "stage left");
            d.SetCell(0, "columnOutEnabled", false);
            Assert.Equal("True|2.1|False|stage left", d.Kernel(0));
            d.Refresh();
            Assert.Contains("|2.1|False|", d.Rows()[0]);
            Assert.EndsWith("|stage left", d.Rows()[0]);
        }

        [Fact]
        public void OutputPortPatchedInTheGridSendsTheUniversesChannels()
        {
            AddTpm2();
            d.EditCell(0, "columnOutaddress", "2.1");
            d.Open("DmxOutputPatching");
            d.Universe(2);
            d.SetChannels(new[] { 5 }, 77);
            // The port is patched at universe 2, channel 1, so channel 5 of universe 2 is the
            // frame's fifth channel, at index 8.
            Assert.Equal((byte)77, Wait(LastFrame, f => f != null && f[8] == 77)?[8]);
        }

        [Fact]
        public void AdvancedSettingsSetTheDriversParameters()
        {
            AddTpm2();
            // The name, including its double space, must match the driver's parameter name
            // exactly, and the value is passed as a byte.
            Assert.Equal("Framerate  (Hz)=20", d.Advanced(0, new Dictionary<string, object> { { "Framerate  (Hz)", (byte)20 } }));
        }

        [Fact]
        public void AdvancedSettingsReadBackTheValueJustSet()
        {
            AddTpm2();
            Assert.Equal("30", d.AdvancedReadBack(0, "Framerate  (Hz)", (byte)30));
        }

        [Fact]
        public void DeleteRemovesTheInterfaceFromKernelAndList()
        {
            AddTpm2();
            AddTpm2();
            Assert.Equal(2, d.Rows().Length);
            d.Delete(0);
            Assert.Single(d.Rows());
            d.Refresh();
            Assert.Single(d.Rows());
        }

        [Fact]
        public void ChannelSetByHandInTheOverviewReachesThePatchedInterfaceAndIsShownBack()
        {
            AddTpm2();
            d.SetCell(0, "columnOutaddress", "1");
            d.Open("DmxOutputPatching");
            d.SetChannels(new[] { 1, 3 }, 200);
            byte[] frame = Wait(LastFrame, f => f != null && f[4] == 200 && f[6] == 200);
            // Channels 1 and 3 sit at indexes 4 and 6, after the header; channel 2 at index 5
            // stays 0.
            Assert.Equal(new byte[] { 0xC9, 0xDA, 0x02, 0x00, 200, 0, 200 }, frame.Take(7).ToArray());
            // The kernel's change message comes back into the matrix; the writer is listed among the active tools.
            Assert.Equal(new[] { "1=200", "2=0", "3=200" }, Wait(() => d.Shown(new[] { 1, 2, 3 }), s => s[0] == "1=200"));
            Assert.Contains("Channel Overview", Wait(d.ActiveTools, t => t.Contains("Channel Overview")));
            d.NumberFormat(3);
            // Index 3 is the hex format, so 200 is shown as C8.
            Assert.Equal(new[] { "1=C8" }, d.Shown(new[] { 1 }));
            // The GUI is shared by every test in the class, so the decimal format is restored
            // here.
            d.NumberFormat(0);
        }

        [Fact]
        public void TheMenuBarShowsTheValuesSentPerSecond()
        {
            AddTpm2();
            d.SetCell(0, "columnOutaddress", "1");
            d.Open("DmxOutputPatching");
            // Waiting more than a second lets the one-second count drop back to zero before the
            // channel is set.
            Thread.Sleep(1100);
            Assert.Equal(0, d.ValuesPerSecondBar());
            d.SetChannels(new[] { 1 }, 100);
            // one universe (512 values) in the last second, of the default maximum of 10000
            Assert.Equal(5, d.ValuesPerSecondBar());
            Thread.Sleep(1100);
            Assert.Equal(0, d.ValuesPerSecondBar());
        }

        [Fact]
        public void InToOutMappingIsKeptAndSurvivesSaveAndLoadWithTheInterfaces()
        {
            AddTpm2();
            d.SetCell(0, "columnOutaddress", "1");
            d.Map(new[] { new[] { "1", "513" }, new[] { "2.5", "7" } });
            Assert.Equal(new[] { "1=>513", "2.5=>7" }, d.Mapping());

            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(run.Gui.SaveProjectAs(zip));
            d.Delete(0);
            // An empty list removes every mapping row and adds none.
            d.Map(new string[0][]);
            Assert.Empty(d.Mapping());
            d.NewProject();
            Assert.True(run.Gui.LoadProject(zip));
            run.Gui.Idle();
            // The second pair reads back as 517 because 2.5 is universe 2, channel 5, which is 512
            // + 5 as a single address.
            Assert.Equal(new[] { "1=>513", "517=>7" }, d.Mapping());
            string row = Assert.Single(Wait(d.Rows, r => r.Length > 0));
            Assert.StartsWith("True|File|TPM2|", row);
            // After loading, the kernel again has the interface enabled, out address 1, its output
            // on and an empty comment.
            Assert.Equal("True|1|True|", d.Kernel(0));
        }
    }
}
