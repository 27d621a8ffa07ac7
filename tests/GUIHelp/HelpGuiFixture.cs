/*
 * Starts the GUI once for a test collection in its own AppDomain, with a temporary profile
 * directory passed through LUMOS_PROFILE_DIR, and removes it all afterwards. HelpGuiFixture
 * creates the domain and a HelpGuiHost proxy inside it. The host's Start sets log4net to write to
 * the log file, starts an STA thread that runs startupGui and a message loop, and blocks until
 * that thread is ready. Each public host method passes its job to Run, which marshals it onto that
 * thread and rethrows any exception to the caller, and returns strings across the domain boundary.
 * Stop must come before the domain is unloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Lumos.GUI;
using Lumos.GUI.Actions;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Run;
using Lumos.GUI.Windows.Info;
using LumosLIB.Tools;
using Xunit;

namespace Lumos.Tests.GUIHelp
{
    /// <summary>
    /// The GUI's managers, started as Program does (a log file in a temp profile, startupGui, the
    /// main form shown) in their own AppDomain, since they are process-wide singletons; unloading
    /// the domain ends their threads and timers.
    /// </summary>
    public sealed class HelpGuiFixture : IDisposable
    {
        /// <summary>
        /// A new directory named by a GUID for each fixture, so runs share no profile state;
        /// Dispose deletes it.
        /// </summary>
        public readonly string ProfileDir = Path.Combine(Path.GetTempPath(), "lumos-guihelp-" + Guid.NewGuid().ToString("N"));
        public string LogFile { get { return Path.Combine(ProfileDir, "GUI", "Logs", "LumosGUI.log"); } }
        public readonly HelpGuiHost Gui;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the value from before
        /// the constructor overwrote it; Dispose puts it back, and null removes the variable.
        /// </summary>
        private readonly string profileBefore = Environment.GetEnvironmentVariable("LUMOS_PROFILE_DIR");
        private readonly AppDomain domain;

        public HelpGuiFixture()
        {
            // Environment variables belong to the whole process, so the GUI in the new domain sees
            // the temporary profile.
            Environment.SetEnvironmentVariable("LUMOS_PROFILE_DIR", ProfileDir);
            // ApplicationBase is the test's base directory, so the new domain can load this
            // assembly and the GUI's assemblies.
            domain = AppDomain.CreateDomain("LumosGUIHelp", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            // HelpGuiHost derives from MarshalByRefObject, so Gui is a proxy and every call on it
            // runs inside the new domain.
            Gui = (HelpGuiHost)domain.CreateInstanceAndUnwrap(typeof(HelpGuiHost).Assembly.FullName, typeof(HelpGuiHost).FullName);
            // Blocks until the GUI has started, or rethrows the startup error so the constructor
            // fails.
            Gui.Start(LogFile);
        }

        public void Dispose()
        {
            // Stop runs first so the message loop ends before the domain is unloaded; the finally
            // block still cleans up if Stop throws.
            try { Gui.Stop(); }
            finally
            {
                // An unload failure is swallowed so the variable is still restored and the
                // directory still deleted.
                try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
                Environment.SetEnvironmentVariable("LUMOS_PROFILE_DIR", profileBefore);
                // A directory that can't be deleted is left behind rather than failing the
                // collection.
                try { Directory.Delete(ProfileDir, true); } catch (IOException) { }
            }
        }
    }

    /// <summary>
    /// xUnit builds one HelpGuiFixture for all classes in the "GUIHelp" collection and disposes it
    /// after the last of them; tests in one collection don't run in parallel.
    /// </summary>
    [CollectionDefinition("GUIHelp")]
    public class HelpGuiCollection : ICollectionFixture<HelpGuiFixture>
    {
    }

    /// <summary>Lives in the GUI's domain; runs each job on the GUI thread and hands back plain results.</summary>
    public sealed class HelpGuiHost : MarshalByRefObject
    {
        /// <summary>
        /// The GUI thread; ui is created on it and serves only as the Invoke target that marshals
        /// work there.
        /// </summary>
        private Thread thread;
        private Control ui;

        /// <summary>
        /// A null lease means the proxy never expires, however long the tests go between calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(string logFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            // MinimalLock opens the file only while writing, so tests can read and append to the
            // log while the GUI runs.
            var appender = new FileAppender { File = logFile, AppendToFile = true, Layout = new PatternLayout("%message%newline"), LockingModel = new FileAppender.MinimalLock() };
            appender.ActivateOptions();
            // This configures the log4net repository of the GUI's domain, so the GUI's loggers
            // write to this file.
            log4net.Config.BasicConfigurator.Configure(appender);

            // Both are shared with the GUI thread; waiting on ready guarantees the write to error
            // is seen before it is read.
            Exception error = null;
            var ready = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                try
                {
                    // Created on the GUI thread, so its handle belongs there and Invoke runs
                    // delegates on that thread.
                    ui = new Control();
                    ui.CreateControl();
                    if (!GuiRunManager.getInstance().startupGui())
                        throw new InvalidOperationException("startupGui failed");
                    WindowManager.getInstance().MainFormWindow.Show();
                }
                catch (Exception e) { error = e; }
                // Set before Application.Run so Start returns once startup ends; the loop then
                // runs until Stop calls ExitThread.
                ready.Set();
                if (error == null)
                    Application.Run();
            }) { IsBackground = true, Name = "Main GUI" };
            // Must be set before Start; WinForms windows and modal dialogs expect an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            // ExceptionDispatchInfo keeps the original stack trace when rethrowing on the caller's
            // thread.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Stop()
        {
            // Skipped when startup failed and the thread has ended; otherwise ExitThread ends
            // Application.Run on the GUI thread.
            if (ui != null && thread.IsAlive)
                ui.Invoke(new Action(() => { WindowManager.getInstance().MainFormWindow.Hide(); Application.ExitThread(); }));
            // Waits at most 5 seconds; a background thread that hangs won't keep the process
            // alive.
            thread.Join(5000);
            // Closes the appender so the log file is released before Dispose deletes the profile.
            log4net.LogManager.Shutdown();
        }

        /// <summary>
        /// Invoke blocks until the step has run on the GUI thread; the exception is caught inside,
        /// so it comes back as itself rather than wrapped by Invoke.
        /// </summary>
        private void Run(Action step)
        {
            Exception error = null;
            ui.Invoke(new Action(() => { try { step(); } catch (Exception e) { error = e; } }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Invokes a WindowManager action as its menu item does.</summary>
        private static void Invoke(string actionId)
        {
            ((IActionProvider)WindowManager.getInstance()).Actions.Traverse(c => c.SubActions).First(c => c.ActionID == actionId).Invoke();
        }

        /// <summary>Runs the step while a timer answers each modal dialog with answer(form); returns the dialog titles seen.</summary>
        private List<string> RunAnswering(Action step, Func<Form, DialogResult> answer)
        {
            var seen = new List<string>();
            Run(() =>
            {
                // A WinForms timer ticks on the GUI thread, and its ticks still arrive while step
                // waits inside a modal dialog's nested loop, so dialogs get answered; disposing it
                // after step stops it.
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // ToList takes a snapshot because setting DialogResult closes forms while
                        // the loop runs; a dialog still open on a later tick is added to seen
                        // again.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                        {
                            seen.Add(f.Text);
                            DialogResult r = answer(f);
                            // None means answer handled the dialog itself; any other result closes
                            // the modal dialog with that value.
                            if (r != DialogResult.None)
                                f.DialogResult = r;
                        }
                    };
                    timer.Start();
                    step();
                }
            });
            return seen;
        }

        private static IEnumerable<Control> Descendants(Control c)
        {
            // Depth first: each child is followed by its own descendants, and c itself is left
            // out.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
        }

        /// <summary>Help -> Info twice; the texts of the info windows then open (they are closed again).</summary>
        public string[] ShowInfoTwice()
        {
            string[] texts = null;
            Run(() =>
            {
                Invoke("ActShowInfo");
                Invoke("ActShowInfo");
                // Counts every InfoScreen open after both invocations, so a second window shows up
                // as a second text.
                var infos = Application.OpenForms.OfType<InfoScreen>().ToList();
                // Single throws unless the window has exactly one direct TextBox child.
                texts = infos.Select(f => f.Controls.OfType<TextBox>().Single().Text).ToArray();
                infos.ForEach(f => f.Close());
            });
            return texts;
        }

        public void InvokeAction(string actionId)
        {
            Run(() => Invoke(actionId));
        }

        /// <summary>Help -> Logfiles -> Export into zip, answering the save dialog and "Attach DDFs?" yes; the dialog titles seen.</summary>
        public string[] ExportLogs(string zip)
        {
            // The dialog with a Save button is taken for the file dialog; every other modal
            // dialog, such as the DDF question, is answered Yes.
            return RunAnswering(() => Invoke("ActExportLogs"), f =>
            {
                var save = Descendants(f).OfType<Button>().FirstOrDefault(b => b.Text == "Save");
                if (save == null)
                    return DialogResult.Yes;
                // Overwrites the suggested file name, the combo text ending in ".zip", with the
                // target path.
                Descendants(f).OfType<ComboBox>().First(c => c.Text.EndsWith(".zip")).Text = zip;
                save.PerformClick();
                // The click closes the dialog, so no result is set here.
                return DialogResult.None;
            }).ToArray();
        }

        /// <summary>The main form's border before, after one and after a second Help -> Toggle Fullscreen.</summary>
        public string[] ToggleFullscreenTwice()
        {
            var borders = new List<string>();
            Run(() =>
            {
                MainForm main = WindowManager.getInstance().MainFormWindow;
                borders.Add(main.FormBorderStyle.ToString());
                Invoke("ActToggleFullscreen");
                borders.Add(main.FormBorderStyle.ToString());
                Invoke("ActToggleFullscreen");
                borders.Add(main.FormBorderStyle.ToString());
            });
            return borders.ToArray();
        }

        /// <summary>For each key: whether the key handler took it, and the main form's border after it.</summary>
        public string[] PressKeys(params Keys[] keys)
        {
            var results = new List<string>();
            Run(() =>
            {
                foreach (Keys k in keys)
                    results.Add(GuiActionManager.getInstance().handleKeyEvent(k) + " " + WindowManager.getInstance().MainFormWindow.FormBorderStyle);
            });
            return results.ToArray();
        }

        /// <summary>What the command line answers to each line; dialogs that open are answered No and their titles added.</summary>
        public string[] TypeCommands(params string[] lines)
        {
            var results = new List<string>();
            // Command results are added while the step runs; dialog titles are added after
            // RunAnswering returns, so every title follows all command lines.
            results.AddRange(RunAnswering(() => results.AddRange(lines.Select(l => l + ": " + GuiActionManager.getInstance().processCommandLineCommand(l)).ToList()),
                f => DialogResult.No));
            return results.ToArray();
        }
    }
}
