/*
 * End-to-end xUnit tests that drive a running GUI through its own menus and dialogs and check what
 * the GUI and kernel keep afterwards. One Host fixture is built once for the class and shared by
 * every test. Before start it writes a profile with the dark theme, a German catalog and a desk
 * lamp ID. It then records the starting theme and docked windows, starts watching crashes and
 * opens a new project. Each test reaches the same GUI through the fixture's driver, so a theme,
 * layout or window a test leaves behind is what later tests find.
 */
using System;
using System.IO;
using System.Linq;
using Lumos.Tests.GUIProject;
using org.symefen.lumos.Kernel.Resource;
using Xunit;

namespace Lumos.Tests.GUISettings
{
    /// <summary>
    /// The settings, theme, layout and window jobs, done through the GUI's own menu actions and dialogs against
    /// the kernel stand-in. The GUI starts with the dark theme stored in its settings file.
    /// </summary>
    [Collection("KernelStandIn")]
    public class SettingsJobTests : IClassFixture<SettingsJobTests.Host>
    {
        /// <summary>
        /// Owns the running GUI and the files and environment variable that PrepareProfile sets up,
        /// and undoes them in Dispose.
        /// </summary>
        public sealed class Host : IDisposable
        {
            /// <summary>
            /// The field initializer runs before the constructor body, so the GUI exists when the
            /// driver is fetched from it below.
            /// </summary>
            public readonly GuiWithKernel Run = new GuiWithKernel(false, PrepareProfile);
            public readonly SettingsDriver Driver;
            /// <summary>The theme and the dock panel's windows as the GUI started.</summary>
            public readonly string ThemeAtStart;
            /// <summary>
            /// Taken before any test runs, so the start-state test checks the stored theme even if
            /// another test has since switched it.
            /// </summary>
            public readonly string[] DockedAtStart;
            public Host()
            {
                Driver = Run.Driver<SettingsDriver>();
                ThemeAtStart = Driver.Theme();
                DockedAtStart = Driver.DockedWindows();
                // Crash watching begins here; the softdesk test expects Crashes to be empty from
                // this point on.
                Run.Gui.WatchCrashes();
                Driver.NewProject();
            }
            public void Dispose()
            {
                Run.Dispose();
                // The variable is process-wide, so clearing it keeps the lamp ID from leaking into
                // other test classes.
                Environment.SetEnvironmentVariable("DESKLAMP_IDS", null);
                File.Delete(LanguageFile);
                // Directory.Delete without recursion throws IOException on a non-empty folder, so
                // the Languages folder is removed only when the German catalog was its sole file.
                try { Directory.Delete(Path.GetDirectoryName(LanguageFile)); } catch (IOException) { }
            }

            /// <summary>A German catalog beside the GUI (its Languages folder), so that the language setting offers German.</summary>
            public static readonly string LanguageFile = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location),
                "..", "..", "..", "LumosGUI", "bin", "Debug", "Languages", "de.po"));

            /// <summary>The GUI's settings file (profile GUI/Settings/GuiConfig.xml) with the theme setting "Dark";
            /// a desk lamp attached.</summary>
            private static void PrepareProfile(string profile)
            {
                // The desk lamp tests press and slide the lamp with exactly this ID.
                Environment.SetEnvironmentVariable("DESKLAMP_IDS", "LAMP-7");
                Directory.CreateDirectory(Path.GetDirectoryName(LanguageFile));
                // One catalog entry, msgid followed by its msgstr, is enough for the language
                // setting to offer German.
                File.WriteAllText(LanguageFile, "msgid \"Restart required\"\nmsgstr \"Neustart erforderlich\"\n");
                var tree = new ManagedTreeItem("GuiConfig");
                tree.setValue("GUI.THEME_SETTING", "Dark");
                Directory.CreateDirectory(Path.Combine(profile, "GUI", "Settings"));
                // The tree is stored as XML bytes under the profile's GUI/Settings folder, where
                // the GUI reads its settings at start.
                File.WriteAllBytes(Path.Combine(profile, "GUI", "Settings", "GuiConfig.xml"), tree.ToXml());
            }
        }

        private readonly Host host;
        private readonly SettingsDriver driver;

        /// <summary>
        /// xUnit builds a new instance for each test but hands every one the same Host, so the
        /// driver and GUI are shared.
        /// </summary>
        public SettingsJobTests(Host host)
        {
            this.host = host;
            driver = host.Driver;
        }

        [Fact]
        public void StoredDarkThemeIsAppliedAtStartToTheDockPanel()
        {
            // The value joins the theme setting and the dock panel theme with '|'.
            Assert.Equal("Dark|VS2015ThemeInSYMEFENColors", host.ThemeAtStart);
            // The dark theme's DockPanel shows the default tool windows docked.
            Assert.Contains("ProjectExplorerView:DockLeft", host.DockedAtStart);
        }

        [Fact]
        public void SettingsWindowListsPagesAndEditsAGuiSettingInItsPropertyGrid()
        {
            string[] pages = driver.OpenSettings();
            Assert.Contains("Application Settings/GUI", pages);
            Assert.Contains("Application Settings/General", pages);
            string[] rows = driver.OpenPage("Application Settings", "GUI");
            // Property grid rows come back as "Name=Value" with two leading spaces.
            Assert.Contains("  CSV Export Format=#{0};{1};{2};{3};'{4};{5}", rows);
            driver.EditAndCommit("CSV Export Format", "#{0};{1}");
            driver.CloseSettings();
            // The edit is read back under its settings key after the window closes, not from the
            // grid.
            Assert.Equal("#{0};{1}", driver.GuiSetting("DEVICE_PATCHING.CSV_EXPORT_FORMAT"));
        }

        [Fact]
        public void NewProjectDefaultsAreListedAndANewProjectsStageViewTakesThem()
        {
            string[] pages = driver.OpenSettings();
            Assert.Equal(new[] { "Affinity", "Cuelist", "Cuelist Group", "Executor", "Executor Page", "Stage View" },
                pages.Where(p => p.StartsWith("New Project Default Settings/")).Select(p => p.Substring(p.IndexOf('/') + 1)));
            driver.OpenPage("New Project Default Settings", "Stage View");
            driver.EditAndCommit("GridSpace", "35");
            driver.CloseSettings();
            // The default only reaches projects created after the edit, so a fresh project is
            // needed before adding the stage view.
            driver.NewProject();
            Assert.Equal(35d, driver.AddStageView());
        }

        [Fact]
        public void LanguageSettingAsksForARestartAndIsKept()
        {
            driver.OpenSettings();
            Assert.Contains("  Language=en - English", driver.OpenPage("Application Settings", "GUI"));
            driver.EditAndCommit("Language", "de - Deutsch", false);
            // The change does not take effect at once; the GUI shows a message whose text is
            // returned when "OK" is pressed.
            Assert.Equal("Restart required", driver.AnswerMessage("OK"));
            driver.CloseSettings();
            Assert.Equal("de - Deutsch", driver.GuiSetting("GUI.UI_LOCALE_SETTING"));
        }

        [Fact]
        public void DeviceColourIsPickedInItsValueDialogAndKeptByTheKernel()
        {
            string dimmer = driver.CreateDimmer();
            driver.OpenProperties("Devices", "Dimmer");
            Assert.Equal("ColorPickDialog2", driver.OpenValueEditor("Device Color"));
            // 0xFFFF8000 does not fit an int, so unchecked reinterprets its bits, giving -32768;
            // the kernel must return that same int.
            driver.PickDeviceColor(unchecked((int)0xFFFF8000));
            driver.CommitProperties();
            Assert.Equal(unchecked((int)0xFFFF8000), driver.KernelDeviceColor(dimmer));
        }

        [Fact]
        public void DeviceImageIsPickedInThePictureSelectorAndKeptByTheKernel()
        {
            driver.CreateDimmer();
            // The picture is stored as a resource first so that the selector has it to offer.
            driver.SavePicture(EResourceDataType.RESOURCE, "spot.png");
            driver.OpenProperties("Devices", "Dimmer");
            Assert.Equal("PictureSelector", driver.OpenValueEditor("Device Image"));
            driver.PickPicture("spot.png");
            driver.CommitProperties();
            Assert.Contains("spot.png", driver.KernelDeviceImages());
        }

        [Fact]
        public void ThemeSettingSwitchesThemeAndRedocksTheWindows()
        {
            string[] before = driver.DockedWindows();
            driver.OpenSettings();
            driver.OpenPage("Application Settings", "GUI");
            driver.EditAndCommit("Theme", "Default");
            driver.CloseSettings();
            Assert.Equal("Default|VS2005Theme", driver.Theme());
            // Comparing whole arrays checks that the switch redocks the same windows in the same
            // places and order.
            Assert.Equal(before, driver.DockedWindows());
            driver.OpenSettings();
            driver.OpenPage("Application Settings", "GUI");
            // Switching back checks the change works in both directions and ends on the stored
            // theme.
            driver.EditAndCommit("Theme", "Dark");
            driver.CloseSettings();
            Assert.Equal("Dark|VS2015ThemeInSYMEFENColors", driver.Theme());
        }

        [Fact]
        public void SavedLayoutIsListedAndLoadedAndTheLoadUndone()
        {
            driver.SaveLayout("Stage work");
            Assert.Contains("Stage work", driver.Layouts());
            string[] saved = driver.DockedWindows();
            driver.CloseWindow("ProjectExplorerView");
            Assert.DoesNotContain("ProjectExplorerView:DockLeft", driver.DockedWindows());
            driver.Click("ActLoad/Stage work");
            Assert.Equal(saved, driver.DockedWindows());
            // Undo goes back to the layout from before the load, so the explorer is closed again.
            driver.Click("ActUndoLayout");
            Assert.DoesNotContain("ProjectExplorerView:DockLeft", driver.DockedWindows());
            driver.Click("ActDefaultLayout");
            Assert.Contains("ProjectExplorerView:DockLeft", driver.DockedWindows());
            // a broken layout gives the default one instead of undocking every window
            driver.BreakLayout("Stage work");
            driver.CloseWindow("ProjectExplorerView");
            driver.Click("ActLoad/Stage work");
            Assert.Contains("ProjectExplorerView:DockLeft", driver.DockedWindows());
        }

        [Fact]
        public void SavedLayoutsAreKeptWithTheProjectAndReadBackOnTheNextLoad()
        {
            driver.SaveLayout("Kept");
            // The project is saved inside the test profile, so it goes when the profile does.
            driver.SaveProjectAs(Path.Combine(host.Run.Profile, "layouts.zip"));
            driver.NewProject();
            // The saved project left its window layout behind: the GUI may ask whether to load it.
            driver.Answer("No");
            Assert.Contains("Kept", driver.Layouts());
        }

        [Fact]
        public void LayoutIsRenamedAndDeletedInTheExplorer()
        {
            driver.SaveLayout("Rehearsal");
            driver.Select("Layouts");
            Assert.Contains("Rehearsal", driver.ListItems());
            driver.SelectItem("Rehearsal");
            driver.Act("ActRenameContext");
            // True means the new name was accepted.
            Assert.True(driver.EndListRename("Show"));
            Assert.Contains("Show", driver.Layouts());
            Assert.DoesNotContain("Rehearsal", driver.Layouts());
            driver.SelectItem("Show");
            driver.Act("ActDeleteContext");
            // Deletion waits for this confirmation.
            driver.Answer("Yes");
            Assert.DoesNotContain("Show", driver.ListItems());
            Assert.DoesNotContain("Show", driver.Layouts());
            // The menu's load entry of the layout has gone with it.
            Assert.False(driver.InMainMenu("ActLoad/Rehearsal"));
        }

        [Fact]
        public void ShowWindowMenuEntryShowsAClosedToolWindow()
        {
            driver.CloseWindow("PresetsView");
            Assert.Equal("DockRight", driver.ShowWindow("PresetsView"));
        }
    

        [Fact]
        public void PluginManagementDisablesAndEnablesAKernelPlugin()
        {
            const string tpm2 = "Kernel Plugins/org.symefen.lumos.Kernel.DMX.TPM2";
            // Entries read "group/plugin=checked state".
            Assert.Contains(tpm2 + "=True", driver.Plugins());
            driver.CheckPlugin("org.symefen.lumos.Kernel.DMX.TPM2", false);
            driver.CloseWindow("PluginManagerForm");
            // Reopened, the window reads the state back from the kernel.
            Assert.Contains(tpm2 + "=False", driver.Plugins());
            driver.CheckPlugin("org.symefen.lumos.Kernel.DMX.TPM2", true);
            driver.CloseWindow("PluginManagerForm");
            Assert.Contains(tpm2 + "=True", driver.Plugins());
            // Closed again so that later tests do not find the plugin window open.
            driver.CloseWindow("PluginManagerForm");
        }

        [Fact]
        public void MonitoringShowsTheUsageGraphsOfTheGui()
        {
            string[] graphs = driver.MonitoringGraphs();
            // Closed before asserting, so a failing check does not leave the window open for other
            // tests.
            driver.CloseWindow("MonitoringForm");
            Assert.Equal(new[] { "GUI CPU usage", "GUI RAM usage", "GUI RAM available" }, graphs);
        }
    

        [Fact]
        public void SoftdeskIsOfferedNeitherInTheMenuNorInTheExplorerUnderMono()
        {
            // Mono has no WPF: the Windows menu lists no softdesk and no "Add Softdesk", the explorer's
            // Softdesk branch stays empty and offers no "Create Softdesk", and nothing reached the crash handler.
            Assert.False(driver.InMainMenu("ActAddSoftdesk"));
            Assert.False(driver.InMainMenu("ActShowSoftdesk/", true));
            Assert.Empty(driver.BranchActions("Softdesk"));
            Assert.Empty(driver.Branch("Softdesk"));
            // An empty string means nothing was recorded since crash watching began in the
            // fixture.
            Assert.Equal("", driver.Crashes);
        }
    

        [Fact]
        public void DeskLampButtonLightsTheLampFullyWhilePressedThenAtTheSliderBrightness()
        {
            // With no DeskLamp ID set, the GUI finds the attached lamp by itself and shows its button.
            Assert.True(driver.WaitForDeskLamp());
            // r[0] is the slider value, r[1] the brightness while pressed, r[2] the brightness
            // after release.
            int[] r = driver.PressDeskLamp("LAMP-7");
            Assert.Equal(255, r[1]);
            // The expected release brightness is RuleOfThree of the slider value over 255, cast to
            // byte (keeping its low 8 bits) and then to int.
            Assert.Equal((int)(byte)global::LumosLIB.Tools.LumosTools.RuleOfThree(r[0], 255, 0), r[2]);
        }
    

        [Fact]
        public void DeskLampSliderSetsTheLampsBrightness()
        {
            Assert.True(driver.WaitForDeskLamp());
            // Returns the slider value and the lamp brightness it set.
            int[] r = driver.ClickDeskLampSlider("LAMP-7");
            // the slider at its end lights the lamp fully
            Assert.Equal(new[] { 100, 255 }, r);
        }

        [Fact]
        public void MainToolStripItemShowsItsVisualTipOnHover()
        {
            // A theme switch gives the main form's controls and tool strip items their tips.
            driver.OpenSettings();
            driver.OpenPage("Application Settings", "GUI");
            driver.EditAndCommit("Theme", "Default");
            driver.CloseSettings();
            // The hovered item yields its tip text and a second value that must be "True".
            Assert.Equal(new[] { "Blackout", "True" }, driver.HoverMainStripItem("Blackout"));
        }
    }
}
