using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Project;
using Lumos.GUI.Run;
using Lumos.GUI.Windows.Project;
using Lumos.GUI.Windows.Various;
using org.symefen.lumos.Kernel.GUISession;
using Xunit;

namespace Lumos.Tests.GUIProject
{
    /// <summary>
    /// Runs the GUI (Program.runGui) in its own AppDomain whose base is the GUI's output folder, so that
    /// GuiRunManager.startLocalServer finds ../Kernel/Lumos.exe and starts the kernel stand-in itself. The
    /// jobs are done the way the menus do them: GuiActionManager.InvokeAliasClick on the GUI thread, and the
    /// dialogs that come up are answered through their own buttons.
    /// </summary>
    public sealed class GuiDriver : MarshalByRefObject
    {
        private Control ui;
        private Thread thread;
        private MainForm main;

        public override object InitializeLifetimeService() { return null; }

        /// <summary>The driver of this domain's GUI, for the area drivers (GuiWithKernel.Driver) made beside it.</summary>
        public static GuiDriver Current { get; private set; }

        /// <summary>Runs <paramref name="f"/> on the GUI thread of this domain's GUI.</summary>
        public static T RunOnGui<T>(Func<T> f) { return Current.OnGui(f); }

        public MainForm Main => main;

        private T OnGui<T>(Func<T> f)
        {
            IAsyncResult ar = ui.BeginInvoke(f);
            if (!ar.AsyncWaitHandle.WaitOne(30000))
                throw new TimeoutException("The GUI thread did not answer");
            return (T)ui.EndInvoke(ar);
        }

        private static T WaitFor<T>(Func<T> f, int ms = 20000) where T : class
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            do
            {
                T t = f();
                if (t != null)
                    return t;
                Thread.Sleep(100);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        private static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        /// <param name="viaMain">Runs Program.Main (its logging, handlers and crash dialog) instead of runGui.</param>
        public bool Start(bool viaMain)
        {
            Current = this;
            var created = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                created.Set();
                Type program = typeof(GuiRunManager).Assembly.GetType("Lumos.GUI.Program");
                // Program.Main shows the crash dialog for what runGui throws; without it that is kept here.
                try
                {
                    if (viaMain)
                        program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
                    else
                        program.GetMethod("runGui", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                }
                catch (TargetInvocationException e) { crashes += e.InnerException + "\n"; }
            }) { IsBackground = true };
            if (!viaMain)
                thread.Name = "Main GUI"; // Main names its thread itself
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            created.Wait();
            main = WaitFor(() => OnGui(() => Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible)));
            return main != null;
        }

        private string crashes = "";
        public string Crashes => crashes;

        /// <summary>Records what would reach GuiRunManager.HandleException (the crash dialog) from now on.</summary>
        public void WatchCrashes()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, a) => crashes += a.ExceptionObject + "\n";
            Application.ThreadException += (s, a) => crashes += a.Exception + "\n";
        }

        public string TryConnect() { return ConnectionManager.getInstance().tryConnect().ToString(); }
        public bool Connected => ConnectionManager.getInstance().Connected;

        /// <summary>Text of the status bar's connection item (the session count).</summary>
        public string StatusText => OnGui(() => string.Join("|", All(main).OfType<StatusStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Select(i => i.Text)));

        public string LastKernelLog => ConnectionManager.getInstance().LastKernelLog;
        public string ProjectName => ProjectManager.getInstance().IsProjectLoaded ? ProjectManager.getInstance().ProjectData.ProjectName : null;
        public string Title => OnGui(() => main.Text);
        public string ProjectID => ProjectManager.getInstance().IsProjectLoaded ? ProjectManager.getInstance().CurrentProject.ID : null;
        public string LocalProjectFilename => ConnectionManager.getInstance().GuiSession.LocalProjectFilename;

        /// <summary>Clicks the main-menu action as the user does; the GUI thread is not waited for (dialogs may come up).</summary>
        public void Click(string actionID) { Clicked(actionID); }

        /// <summary>Click; done when the handler has returned (a wait screen's message loop runs later clicks inside it).</summary>
        private IAsyncResult Clicked(string actionID)
        {
            return ui.BeginInvoke(new Action(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, MainForm.MAIN_MENU_CONTAINER_ID)));
        }

        /// <summary>Waits until the GUI thread is idle again (all dialogs answered).</summary>
        public void Idle() { OnGui(() => true); }

        private Form WaitForDialog(Func<Form, bool> match)
        {
            return WaitFor(() => OnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && match(f))));
        }

        private static Button ButtonOf(Form f, string text)
        {
            return All(f).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
        }

        /// <summary>Answers the first modal dialog (a message box: Mono draws its text) that has the button <paramref name="button"/>.</summary>
        public bool Answer(string button, int ms = 20000)
        {
            Form f = WaitFor(() => OnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Visible && d.Modal && ButtonOf(d, button) != null)), ms);
            if (f == null)
                return false;
            ui.BeginInvoke(new Action(() => ButtonOf(f, button).PerformClick()));
            return true;
        }

        /// <summary>Types <paramref name="file"/> into the open or save file dialog and presses its button.</summary>
        public bool FillFileDialog(string file)
        {
            Form f = WaitFor(() => OnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Visible && (ButtonOf(d, "Save") ?? ButtonOf(d, "Open")) != null && All(d).OfType<ComboBox>().Any())));
            if (f == null)
                return false;
            ui.BeginInvoke(new Action(() =>
            {
                All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                (ButtonOf(f, "Save") ?? ButtonOf(f, "Open")).PerformClick();
            }));
            return true;
        }

        /// <summary>Whether the main menu's entry of <paramref name="actionID"/> is enabled, once the menu checked it again.</summary>
        public bool MenuEnabled(string actionID)
        {
            Func<ToolStripItemCollection, IEnumerable<ToolStripItem>> items = null;
            items = c => c.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem ? items(((ToolStripMenuItem)i).DropDownItems) : new ToolStripItem[0]));
            return OnGui(() =>
            {
                GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, Lumos.GUI.GuiActions.ERefreshFlags.ENABLED);
                return All(main).OfType<MenuStrip>().SelectMany(m => items(m.Items)).First(i => (i.Tag as Lumos.GUI.GuiActions.ActionItemMetadata)?.ActionID == actionID).Enabled;
            });
        }

        /// <summary>File -> Project DDFs: the definitions the dialog lists; then OK (the checked ones take the library's file) or Cancel.</summary>
        public string[] ProjectDDFs(bool ok)
        {
            Click("ActProjectDDFDifferences");
            Form f = WaitForDialog(d => d is ProjectDDFDifferences);
            string[] listed = OnGui(() => All(f).OfType<CheckedListBox>().Single().Items.Cast<string>().ToArray());
            ui.BeginInvoke(new Action(() => All(f).OfType<Button>().First(b => b.DialogResult == (ok ? DialogResult.OK : DialogResult.Cancel)).PerformClick()));
            Idle();
            return listed;
        }

        /// <summary>Sets the name in the project properties dialog and presses OK.</summary>
        public bool FillProjectProperties(string name)
        {
            Form f = WaitForDialog(d => d is ProjectProperties);
            if (f == null)
                return false;
            ui.BeginInvoke(new Action(() =>
            {
                All(f).OfType<TextBox>().First().Text = name;
                All(f).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            }));
            return true;
        }

        /// <summary>WindowManager.loadProjectInKernel on the GUI thread; the "load the last layout?" question is answered No.</summary>
        public bool? LoadProject(string file)
        {
            Func<bool?> load = () => WindowManager.getInstance().loadProjectInKernel(file, false);
            IAsyncResult ar = ui.BeginInvoke(load);
            return AnswerNoUntil(() => ar.IsCompleted) ? (bool?)ui.EndInvoke(ar) : null;
        }

        /// <summary>Clicks <paramref name="actionID"/> and answers No to its questions until its handler returned and <paramref name="done"/>.</summary>
        private bool ClickAnswerNoUntil(string actionID, Func<bool> done)
        {
            IAsyncResult click = Clicked(actionID);
            return AnswerNoUntil(() => click.IsCompleted && done());
        }

        /// <summary>Answers No to each question that comes up until <paramref name="done"/> (a minute at most).</summary>
        private bool AnswerNoUntil(Func<bool> done)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(60); !done(); Thread.Sleep(100))
            {
                if (DateTime.UtcNow > end)
                    return false;
                Answer("No", 0);
            }
            Idle();
            return true;
        }

        /// <summary>File -> Save Project As into <paramref name="file"/>; true once the handler returned with the project saved there.</summary>
        /// <summary>Waits with a wait screen, as a project job does, for a task that fails within the screen's delay; the task's end as the caller then sees it.</summary>
        public string WaitForQuicklyFailingTask()
        {
            return OnGui(() =>
            {
                var task = System.Threading.Tasks.Task.Run(new Action(() => { Thread.Sleep(20); throw new InvalidOperationException("the job failed"); }));
                try
                {
                    using (var ws = new Lumos.GUI.Windows.WaitScreen("Loading project, please wait...", task, 200))
                        ws.Wait();
                    return task.Status.ToString();
                }
                catch (Exception e)
                {
                    return e.GetType().Name;
                }
            });
        }

        public bool SaveProjectAs(string file)
        {
            // what a new or loaded project's handlers still do may come first
            WaitFor(() => ProjectID, 20000);
            IAsyncResult click = Clicked("ActSaveProjectAs");
            return FillFileDialog(file) && AnswerNoUntil(() => click.IsCompleted && LocalProjectFilename == file);
        }

        /// <summary>File -> Recently used -> <paramref name="file"/>; a loaded project is closed without saving.</summary>
        public bool LoadRecentlyUsed(string file)
        {
            string before = ProjectID;
            return ClickAnswerNoUntil("ActLoadRecentlyUsed/" + file, () => ProjectID != null && ProjectID != before);
        }

        /// <summary>File -> New Project; a loaded project is closed without saving.</summary>
        public bool NewProject()
        {
            string before = ProjectID;
            return ClickAnswerNoUntil("ActNewProject", () => ProjectID != null && ProjectID != before);
        }

        /// <summary>File -> Close Project, without saving.</summary>
        public bool CloseProject()
        {
            return ClickAnswerNoUntil("ActCloseProject", () => ProjectID == null);
        }

        /// <summary>File -> Exit Programm, answered with Yes and the given shutdown options; true when the GUI thread ended.</summary>
        public bool Exit(bool shutdownKernel)
        {
            Click("ActExitProgramm");
            var ask = (ProgramExitForm)WaitForDialog(d => d is ProgramExitForm);
            if (ask == null)
                return false;
            ui.BeginInvoke(new Action(() =>
            {
                ask.SaveProject = false;
                ask.ShutdownKernel = shutdownKernel;
                All(ask).OfType<IButtonControl>().First(b => b.DialogResult == DialogResult.Yes).PerformClick();
            }));
            return thread.Join(30000);
        }
    }

    /// <summary>One GUI and the kernel stand-in that it starts; a temporary profile; nothing left running.</summary>
    public sealed class GuiWithKernel : IDisposable
    {
        public readonly string Profile = Path.Combine(Path.GetTempPath(), "lumos-guiproject-" + Guid.NewGuid().ToString("N"));
        public readonly GuiDriver Gui;
        private readonly AppDomain domain;
        private readonly string profileBefore = Environment.GetEnvironmentVariable("LUMOS_PROFILE_DIR");
        public string FirstConnect;
        private bool exited;

        /// <param name="prepareProfile">Fills the new profile folder before the GUI starts (stored settings).</param>
        public GuiWithKernel(bool viaMain = false, Action<string> prepareProfile = null)
        {
            Directory.CreateDirectory(Profile);
            prepareProfile?.Invoke(Profile);
            Opened = PutOpenerOnPath(Path.Combine(Profile, "bin"));
            Environment.SetEnvironmentVariable("LUMOS_PROFILE_DIR", Profile);
            string testDir = Path.GetDirectoryName(typeof(GuiDriver).Assembly.Location);
            string guiDir = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "LumosGUI", "bin", "Debug"));
            domain = AppDomain.CreateDomain("LumosGUI-" + Guid.NewGuid().ToString("N"), null, new AppDomainSetup { ApplicationBase = guiDir });
            Gui = (GuiDriver)domain.CreateInstanceFromAndUnwrap(typeof(GuiDriver).Assembly.Location, typeof(GuiDriver).FullName);
            if (!Gui.Start(viaMain))
                throw new InvalidOperationException("The GUI did not show its main window");
            // The first try starts ../Kernel/Lumos.exe. Under Mono the kernel's named mutex can't be seen from
            // here, so that try reports KERNEL_NOT_STARTED; the next one finds the kernel running.
            FirstConnect = Gui.TryConnect();
            if (!Gui.Connected)
                Gui.TryConnect();
        }

        /// <summary>The file the desktop's opener writes what it was given into.</summary>
        public readonly string Opened;

        /// <summary>
        /// Makes the desktop's opener (xdg-open) a script in <paramref name="bin"/> that writes down what it was given,
        /// first on PATH before the GUI runs; the file it writes.
        /// </summary>
        public static string PutOpenerOnPath(string bin)
        {
            string opened = Path.Combine(bin, "opened.txt");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "+x " + Path.Combine(bin, "xdg-open")) { UseShellExecute = false }).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            return opened;
        }

        /// <summary>A driver of an area's jobs, made in the GUI's domain beside Gui.</summary>
        public T Driver<T>() where T : MarshalByRefObject
        {
            return (T)domain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName);
        }

        /// <summary>The kernel stand-in started with this profile, or 0.</summary>
        public int KernelPid
        {
            get
            {
                foreach (string dir in Directory.GetDirectories("/proc"))
                {
                    int pid;
                    if (!int.TryParse(Path.GetFileName(dir), out pid))
                        continue;
                    try
                    {
                        if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains("Kernel/Lumos.exe")
                            && File.ReadAllText(Path.Combine(dir, "environ")).Split('\0').Contains("LUMOS_PROFILE_DIR=" + Profile))
                            return pid;
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
                return 0;
            }
        }

        public bool WaitForKernelExit(int ms)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (KernelPid != 0 && DateTime.UtcNow < end)
                Thread.Sleep(100);
            return KernelPid == 0;
        }

        public bool Exit(bool shutdownKernel)
        {
            exited = Gui.Exit(shutdownKernel);
            return exited;
        }

        public void Dispose()
        {
            if (!exited)
                try { Exit(true); } catch (Exception) { }
            if (!WaitForKernelExit(10000))
                try { System.Diagnostics.Process.GetProcessById(KernelPid).Kill(); } catch (Exception) { }
            // The domain is not unloaded: under Mono, finalizing its Windows Forms controls on unload fails.
            Environment.SetEnvironmentVariable("LUMOS_PROFILE_DIR", profileBefore);
            try { Directory.Delete(Profile, true); } catch (IOException) { }
        }
    }

    [Collection("KernelStandIn")]
    public class GuiProjectJobTests : IClassFixture<GuiProjectJobTests.Host>
    {
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private GuiDriver Gui => run.Gui;

        public GuiProjectJobTests(Host host)
        {
            run = host.Run;
        }

        private string TempZip(string name)
        {
            return Path.Combine(run.Profile, name + ".zip");
        }

        private string WaitForProjectName(string name)
        {
            for (int i = 0; i < 300 && Gui.ProjectName != name; i++)
                Thread.Sleep(100);
            return Gui.ProjectName;
        }

        private string WaitForTitle(Func<string, bool> match)
        {
            for (int i = 0; i < 300 && !match(Gui.Title); i++)
                Thread.Sleep(100);
            return Gui.Title;
        }

        /// <summary>The project name in the file once it reads <paramref name="expected"/> (the save ends after the GUI's wait screen).</summary>
        private static string ProjectNameInFile(string zip, string expected)
        {
            string name = null;
            for (int i = 0; i < 300 && name != expected; i++)
            {
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(zip))
                    using (var reader = new StreamReader(archive.GetEntry("Project.xml").Open()))
                    {
                        string xml = reader.ReadToEnd();
                        int start = xml.IndexOf("<ProjectName>", StringComparison.Ordinal) + "<ProjectName>".Length;
                        name = xml.Substring(start, xml.IndexOf("</ProjectName>", StringComparison.Ordinal) - start);
                    }
                }
                catch (IOException) { }
                catch (InvalidDataException) { }
                if (name != expected)
                    Thread.Sleep(100);
            }
            return name;
        }

        /// <summary>A new project; one that is loaded is closed without saving.</summary>
        private void NewProject()
        {
            Assert.True(Gui.NewProject());
        }

        private void SaveAs(string zip)
        {
            Assert.True(Gui.SaveProjectAs(zip));
        }

        private void Rename(string name)
        {
            Gui.Click("ActProjectProperties");
            Assert.True(Gui.FillProjectProperties(name));
            Assert.Equal(name, WaitForProjectName(name));
        }

        [Fact]
        public void ProjectDdfsListAUsedDefinitionChangedInTheLibraryUntilTheLibrarysIsTaken()
        {
            NewProject();
            run.Driver<GUIExplorer.ExplorerDriver>().MakeDevice(); // a device of Generic_Dimmer.xml
            Assert.False(Gui.MenuEnabled("ActProjectDDFDifferences"));
            // the library's file changes: the kernel profile's DDF folder comes before the installed one
            string installed = Path.Combine(Path.GetDirectoryName(typeof(GuiDriver).Assembly.Location), "..", "..", "..", "LumosGUI", "bin", "Kernel", "DDF", "Generic_Dimmer.xml");
            string library = Path.Combine(run.Profile, "Kernel", "DDF", "Generic_Dimmer.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(library));
            File.WriteAllText(library, File.ReadAllText(installed) + "<!-- changed -->");
            Assert.True(Gui.MenuEnabled("ActProjectDDFDifferences"));
            Assert.Equal(new[] { "Generic_Dimmer.xml" }, Gui.ProjectDDFs(true));
            Assert.Empty(Gui.ProjectDDFs(false));
        }

        [Fact]
        public void ConnectStartsTheKernelItselfAndShowsTheSessionCount()
        {
            // The fixture connected through ConnectionManager.tryConnect, which started ../Kernel/Lumos.exe.
            Assert.NotEqual(0, run.KernelPid);
            Assert.Contains("(1)", Gui.StatusText.Split('|'));
        }

        [Fact]
        public void NewProjectIsLoadedInTheKernelAndNamedInTheTitle()
        {
            NewProject();
            Assert.Equal("New Project", WaitForProjectName("New Project"));
            Assert.Contains("New Project", WaitForTitle(t => t.Contains("New Project")));
        }

        [Fact]
        public void ProjectPropertiesRenameTheProjectInKernelAndTitle()
        {
            NewProject();
            Rename("Garden Party");
            Assert.Equal("Garden Party", WaitForProjectName("Garden Party"));
            Assert.Contains("Garden Party", WaitForTitle(t => t.Contains("Garden Party")));
        }

        [Fact]
        public void CloseProjectAsksToSaveAndClosesIt()
        {
            NewProject();
            Gui.Click("ActCloseProject");
            Assert.True(Gui.Answer("No"));
            Assert.Null(WaitForProjectName(null));
            Assert.DoesNotContain("New Project", WaitForTitle(t => !t.Contains("New Project")));
        }

        [Fact]
        public void ShowKernelAndOpenKernelLogReachTheKernel()
        {
            Gui.Click("ActShowKernel");
            for (int i = 0; i < 150 && !Gui.LastKernelLog.Contains("Show requested"); i++)
                Thread.Sleep(100);
            Assert.Contains("Show requested by a GUI", Gui.LastKernelLog);

            File.Delete(run.Opened);
            // the opener is a process of its own: asked again when it hasn't written after 5 s
            for (int i = 0; i < 150 && !File.Exists(run.Opened); i++)
            {
                if (i % 50 == 0)
                    Gui.Click("ActOpenKernelLog");
                Thread.Sleep(100);
            }
            Thread.Sleep(100);
            Assert.Equal(Path.Combine(run.Profile, "Kernel", "Logs", "Lumos.log"), File.ReadAllText(run.Opened).Trim());
        }

        [Fact]
        public void SaveWritesTheProjectToItsFileAgain()
        {
            NewProject();
            string zip = TempZip("save");
            SaveAs(zip);
            Rename("Second Name");
            Gui.Click("ActSaveProject");
            Assert.Equal("Second Name", ProjectNameInFile(zip, "Second Name"));
        }

        [Fact]
        public void AWaitScreenReturnsWhenItsJobFailsQuickly()
        {
            // the caller (load, new, save) reads the failure from the task after the wait
            Assert.Equal("Faulted", Gui.WaitForQuicklyFailingTask());
        }

        [Fact]
        public void LoadProjectAndRecentlyUsedBringTheSavedProjectBackWithItsName()
        {
            NewProject();
            Rename("Stage Left");
            string zip = TempZip("load");
            SaveAs(zip);
            Assert.Equal("Stage Left", ProjectNameInFile(zip, "Stage Left"));
            Gui.Click("ActCloseProject");
            Assert.True(Gui.Answer("No"));
            Assert.Null(WaitForProjectName(null));

            Assert.True(Gui.LoadProject(zip));
            Assert.Equal("Stage Left", WaitForProjectName("Stage Left"));
            Assert.Contains("Stage Left", WaitForTitle(t => t.Contains("Stage Left")));

            NewProject();
            Assert.True(Gui.LoadRecentlyUsed(zip));
            Assert.Equal("Stage Left", WaitForProjectName("Stage Left"));
        }
    }

    [Collection("KernelStandIn")]
    public class GuiExitTests
    {
        [Fact]
        public void ExitWithShutdownKernelEndsGuiAndKernelWithoutCrash()
        {
            // Through Program.Main: its crash dialog would keep the GUI thread from ending.
            using (var run = new GuiWithKernel(true))
            {
                Assert.True(run.Gui.Connected);
                Assert.NotEqual(0, run.KernelPid);
                run.Gui.WatchCrashes();
                Assert.True(run.Exit(true));
                Assert.True(run.WaitForKernelExit(10000));
                Assert.Equal("", run.Gui.Crashes);
            }
        }
    }
}
