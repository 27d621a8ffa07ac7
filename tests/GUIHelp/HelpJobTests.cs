/*
 * xUnit tests of the Help menu jobs, shortcut keys and command line, run against the single GUI
 * that HelpGuiFixture starts for the "GUIHelp" collection. Each test calls a HelpGuiHost method
 * and checks the strings it returns, or files the GUI writes under the fixture's profile
 * directory. Because the GUI is shared, the fullscreen tests toggle twice so the border ends where
 * it started, and the log test restores PATH and deletes the backup file it adds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Lumos.Tests.GUIHelp
{
    /// <summary>
    /// Joining the collection makes xUnit pass in the shared fixture.
    /// </summary>
    [Collection("GUIHelp")]
    public class HelpJobTests
    {
        private readonly HelpGuiFixture fixture;
        private readonly HelpGuiHost gui;

        public HelpJobTests(HelpGuiFixture fixture)
        {
            this.fixture = fixture;
            gui = fixture.Gui;
        }

        [Fact]
        public void InfoShowsVersionAndConnectionStateInOneWindow()
        {
            string[] texts = gui.ShowInfoTwice();
            Assert.Single(texts);
            Assert.Contains("Commit:", texts[0]);
            Assert.Contains("Not connected to a kernel.", texts[0]);
        }

        [Fact]
        public void OpenGuiLogHandsTheCurrentLogToTheShell()
        {
            // the desktop's opener (xdg-open) is a script here that writes down what it was given
            string bin = Path.Combine(fixture.ProfileDir, "bin"), opened = Path.Combine(bin, "opened.txt");
            Directory.CreateDirectory(bin);
            // The script writes its first argument to opened.txt.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            // The script must be executable before the action runs, so the test waits for chmod to
            // exit.
            Process.Start(new ProcessStartInfo("chmod", "+x " + Path.Combine(bin, "xdg-open")) { UseShellExecute = false }).WaitForExit();
            // A rotated backup next to the log checks that the current log is the one opened.
            File.WriteAllText(fixture.LogFile + ".1", "rotated backup");
            // the current log (its appender creates it with the GUI's first line, which may not have come yet)
            File.AppendAllText(fixture.LogFile, "");
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepended so this xdg-open is found first; environment variables belong to the
            // process, so the GUI's domain sees the change.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                gui.InvokeAction("ActOpenGUILog");
                // Polls for up to 150 × 100 ms = 15 s for the script to run.
                for (int i = 0; i < 150 && !File.Exists(opened); i++)
                    Thread.Sleep(100);
                // The file can appear before echo has finished writing it.
                Thread.Sleep(100);
                // Trim drops the newline that echo adds.
                Assert.Equal(fixture.LogFile, File.ReadAllText(opened).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                File.Delete(fixture.LogFile + ".1");
            }
        }

        [Fact]
        public void ExportLogsWritesTheLogsAndVersionInfoToAZip()
        {
            string zip = Path.Combine(fixture.ProfileDir, "export.zip");
            string[] seen = gui.ExportLogs(zip);
            // Only these three titles are compared, so the save dialog's title is ignored; an
            // Error dialog would change the sequence.
            Assert.Equal(new[] { "Attach DDFs?", "Success" }, seen.Where(t => t == "Attach DDFs?" || t == "Success" || t == "Error").ToArray());
            using (var file = new ZipFile(zip))
            {
                Assert.Contains("NOT CONNECTED!!!", file.ZipFileComment);
                Assert.Contains("LumosGUI.log", file.Cast<ZipEntry>().Select(e => e.Name));
            }
        }

        [Fact]
        public void ToggleFullscreenSwitchesTheMainFormAndBack()
        {
            // only the border shows under Xvfb: maximizing needs a window manager
            Assert.Equal(new[] { "Sizable", "None", "Sizable" }, gui.ToggleFullscreenTwice());
        }

        [Fact]
        public void ShortcutKeyRunsItsActionAndOtherKeysPassOn()
        {
            // F11 is the shortcut of Help -> Toggle Fullscreen
            Assert.Equal(new[] { "True None", "True Sizable", "False Sizable" }, gui.PressKeys(Keys.F11, Keys.F11, Keys.Control | Keys.Shift | Keys.F12));
        }

        [Fact]
        public void CommandLineGoesToTheProviderOfTheLongestMatchingPrefix()
        {
            // "d" takes device numbers; "disconnect" also starts with "d" and asks how to close the session
            Assert.Equal(new[] { "d 1-5: True", "d one: False", "unknown 3: False", "Disconnect: True", "Close or Suspend Session?" },
                gui.TypeCommands("d 1-5", "d one", "unknown 3", "Disconnect"));
        }
    }
}
