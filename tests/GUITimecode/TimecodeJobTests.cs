/*
 * Runs timecode jobs end to end against a GUI that runs with a kernel, through the TimecodeDriver
 * taken from the shared Host. The jobs are creating, copying, renaming, saving, loading and
 * deleting timecodes, and opening the player on an audio track. The explorer and the player update
 * only after messages arrive, so assertions go through the driver's polling helpers rather than
 * reading state at once. Every test starts with a new project, so none of them rests on what an
 * earlier test left in the shared GUI.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUITimecode
{
    /// <summary>
    /// xUnit runs test classes of one collection one after another, not in parallel.
    /// </summary>
    [Collection("KernelStandIn")]
    public class TimecodeJobTests : IClassFixture<TimecodeJobTests.Host>
    {
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly TimecodeDriver Timecodes;
            /// <summary>
            /// The driver is fetched once per fixture and reused by every test of the class.
            /// </summary>
            public Host() { Timecodes = Run.Driver<TimecodeDriver>(); }
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private readonly TimecodeDriver tc;
        private GuiDriver Gui => run.Gui;

        public TimecodeJobTests(Host host)
        {
            run = host.Run;
            tc = host.Timecodes;
        }

        private void NewProject()
        {
            Assert.True(Gui.NewProject());
        }

        /// <summary>Half a second of a 440 Hz tone, 8 kHz 16 bit mono.</summary>
        private static byte[] Wav()
        {
            // At 8000 frames per second, 4000 frames give half a second; each frame is two bytes,
            // so the data chunk is 8000 bytes and the RIFF size is 36 + 8000 = 8036.
            const int rate = 8000, frames = rate / 2;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + frames * 2); w.Write(Encoding.ASCII.GetBytes("WAVE"));
            // The fmt chunk is 16 bytes: format 1 (PCM), one channel, sample rate, byte rate
            // 16000, block align 2 and 16 bits per sample.
            w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(frames * 2);
            for (int i = 0; i < frames; i++)
                w.Write((short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 16000));
            return ms.ToArray();
        }

        /// <summary>A project file holding the timecode "Show" with an audio track playing <paramref name="audio"/>.</summary>
        private string ProjectWithAudioTrack(string audio)
        {
            // A fresh GUID in the name keeps files of repeated runs in one profile apart.
            string zip = Path.Combine(run.Profile, "timecode-" + Guid.NewGuid().ToString("N") + ".zip");
            // The track's Child holds the resource name, so the audio has to be saved under that
            // name before the project is loaded.
            var xml = new XElement("LumosProject", new XAttribute("FileVersion", 1), new XAttribute("ID", Guid.NewGuid().ToString()),
                new XElement("Timecodes", new XElement("Timecode", new XAttribute("ID", Guid.NewGuid().ToString()), new XAttribute("Name", "Show"), new XAttribute("Number", 1),
                    new XElement("Track", new XAttribute("Type", "AUDIOTRACK"), new XAttribute("Name", "Music"), new XElement("Child", audio)))));
            // Both usings dispose the entry stream and then the archive, so the zip is complete on
            // disk before it is returned.
            using (ZipArchive a = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var s = a.CreateEntry("Project.xml").Open())
                xml.Save(s);
            return zip;
        }

        [Fact]
        public void CreateTimecodeAddsItsNodeAndThePlayersTimecode()
        {
            NewProject();
            Assert.True(tc.Create("Timecode 1"));
            // The kernel ID of the new timecode has to appear among the timecodes the player
            // mirrors.
            Assert.Contains(tc.IdOf("Timecode 1"), tc.PlayerTimecodes);
        }

        [Fact]
        public void PlayerNamesTheTimecodeItShows()
        {
            NewProject();
            Assert.True(tc.Create("Timecode 1"));
            Assert.Equal("Timecode 1", tc.PlayerTimecodeName(tc.IdOf("Timecode 1")));
            // A new timecode has no tracks, so the player shows an empty list.
            Assert.Empty(tc.OpenPlayer("Timecode 1", 0));
            Assert.Equal("Timecode 1", tc.PlayerTitle);
        }

        [Fact]
        public void CopyRenameAndDeleteATimecode()
        {
            NewProject();
            Assert.True(tc.Create("Timecode 1"));
            tc.Copy("Timecode 1");
            // The message lists the actual names when the wait fails.
            Assert.True(tc.WaitForNames("Copy of Timecode 1", "Timecode 1"), string.Join(",", tc.Names));
            tc.Rename("Copy of Timecode 1", "Finale");
            Assert.True(tc.WaitForNames("Finale", "Timecode 1"), string.Join(",", tc.Names));

            string zip = Path.Combine(run.Profile, "timecodes.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            NewProject();
            // With no names given, this waits until the timecode branch is empty after the new
            // project.
            Assert.True(tc.WaitForNames());
            Assert.True(Gui.LoadProject(zip));
            Assert.True(tc.WaitForNames("Finale", "Timecode 1"), string.Join(",", tc.Names));

            // The ID is read before the delete, because IdOf looks the timecode up by name.
            string id = tc.IdOf("Timecode 1");
            tc.Delete("Timecode 1");
            Assert.True(tc.WaitForNames("Finale"), string.Join(",", tc.Names));
            // the player is told of the delete by a message of its own, which may come after the list's
            for (int i = 0; i < 100 && Array.IndexOf(tc.PlayerTimecodes, id) >= 0; i++)
                Thread.Sleep(100);
            Assert.DoesNotContain(id, tc.PlayerTimecodes);
        }

        [Fact]
        public void PlayerShowsTheAudioTrackWithItsWaveAndPlaysPausesStops()
        {
            NewProject();
            Assert.True(tc.SaveAudio("tone.wav", Wav()));
            Assert.True(Gui.LoadProject(ProjectWithAudioTrack("tone.wav")));
            Assert.True(tc.WaitForNames("Show"), string.Join(",", tc.Names));

            // The entry is the base type name of the track, then its name.
            Assert.Equal(new[] { "AudioTrack:Music" }, tc.OpenPlayer("Show", 1));
            // 4000 frames at 8000 Hz give a 500 ms snip.
            Assert.Equal(new[] { 500.0 }, tc.SnipLengths(500));

            // Press clicks the tool strip item by its field name and returns the kernel state
            // afterwards, so play, pause and release are checked in that order.
            Assert.Equal("PLAYING", tc.Press("tsbGoS"));
            Assert.Equal("PAUSED", tc.Press("tsbPause"));
            Assert.Equal("STOPPED", tc.Press("tsbRelease"));
        }
    }
}
