/*
 * Starts the GUI twice in one test process, each time in a new AppDomain, and checks four things
 * each time: it reaches a visible main window with the expected top-level menus and a "Dark"
 * theme, File -> Exit Programm asks before closing, the GUI thread ends with no errors, and a
 * layer config file is in the profile. GuiRun is created inside each domain, so its Run executes
 * there and only the serializable Result comes back. Run marshals every read and click onto the
 * GUI thread through a hidden control made on that thread. The profile directory comes from
 * LUMOS_PROFILE_DIR, which is set before the first start and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Core;
using Lumos.GUI;
using Lumos.GUI.Run;
using Lumos.GUI.Themes;
using Lumos.GUI.Windows.Various;
using Xunit;

namespace Lumos.Tests.GUI
{
    public class GuiStartExitTests
    {
        /// <summary>
        /// Serializable so it is copied by value back across the domain boundary; Menus and Themes
        /// stay null when no visible main form shows up.
        /// </summary>
        [Serializable]
        public class Result
        {
            public string[] Menus;
            public string[] Themes;
            public bool ExitAsked;
            public bool Closed;
            public string[] Errors;
        }

        /// <summary>
        /// Runs Program.runGui on its own STA thread in a fresh AppDomain (the GUI's managers are
        /// process-wide singletons, started once per domain), reads the main menu and exits through
        /// File -> Exit Programm, answering the exit question with Yes.
        /// </summary>
        public sealed class GuiRun : MarshalByRefObject
        {
            /// <summary>
            /// Made on the GUI thread before runGui starts its loop, so BeginInvoke on it runs
            /// delegates on that thread; it is read only after the created event is set.
            /// </summary>
            private Control ui;

            /// <summary>
            /// Blocks at most 10 s rather than hanging the test; EndInvoke hands back f's result,
            /// or an exception thrown by f.
            /// </summary>
            private T OnGui<T>(Func<T> f)
            {
                IAsyncResult ar = ui.BeginInvoke(f);
                if (!ar.AsyncWaitHandle.WaitOne(10000))
                    throw new TimeoutException("The GUI thread did not answer");
                return (T)ui.EndInvoke(ar);
            }

            /// <summary>
            /// Polls up to 300 times, 100 ms apart (about 30 s plus call time), and returns the
            /// first non-null value, or null.
            /// </summary>
            private T WaitFor<T>(Func<T> f) where T : class
            {
                for (int i = 0; i < 300; i++)
                {
                    T t = OnGui(f);
                    if (t != null)
                        return t;
                    Thread.Sleep(100);
                }
                return null;
            }

            /// <summary>
            /// Parents come before their children, and nested containers are searched too, so a
            /// button inside a panel is still found.
            /// </summary>
            private static IEnumerable<Control> All(Control c)
            {
                return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
            }

            public Result Run()
            {
                var result = new Result();
                var errors = new List<string>();
                // The memory appender becomes log4net's sink in this domain, so errors the GUI
                // only logs still reach Result.Errors.
                var memory = new MemoryAppender();
                memory.ActivateOptions();
                log4net.Config.BasicConfigurator.Configure(memory);
                // The lock is needed because the GUI thread's catch and the test thread both touch
                // the list.
                Application.ThreadException += (s, e) => { lock (errors) errors.Add(e.Exception.ToString()); };

                // runGui is a non-public static method, reached by reflection through the type's
                // full name.
                MethodInfo runGui = typeof(GuiRunManager).Assembly.GetType("Lumos.GUI.Program").GetMethod("runGui", BindingFlags.NonPublic | BindingFlags.Static);
                var created = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    ui = new Control();
                    // CreateControl forces the handle to exist on this thread before the test
                    // thread may call BeginInvoke on it.
                    ui.CreateControl();
                    created.Set();
                    try { runGui.Invoke(null, null); }
                    catch (Exception e) { lock (errors) errors.Add(e.ToString()); }
                    ui.Dispose();
                }) { IsBackground = true, Name = "Main GUI" };
                // Must be set before Start; WinForms needs an STA thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                created.Wait();

                MainForm main = WaitFor(() => Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible));
                if (main != null)
                {
                    // Only Available items are taken, so hidden menus don't enter the compared
                    // list.
                    result.Menus = OnGui(() => main.MainMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text).ToArray());
                    result.Themes = OnGui(() => ThemeManager.getInstance().RegisteredThemes.Select(t => t.Name).ToArray());
                    ToolStripItem exit = OnGui(() => main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "File")
                        .DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Exit Programm"));
                    // Not waited for: the click opens a modal question, and an OnGui call would
                    // block behind it until its timeout.
                    ui.BeginInvoke(new Action(exit.PerformClick));
                    ProgramExitForm ask = WaitFor(() => Application.OpenForms.OfType<ProgramExitForm>().FirstOrDefault(f => f.Visible));
                    result.ExitAsked = ask != null;
                    if (ask != null)
                        ui.BeginInvoke(new Action(() => All(ask).OfType<IButtonControl>().First(b => b.DialogResult == DialogResult.Yes).PerformClick()));
                }
                // Closed is false if runGui hasn't returned within 10 s, for example when the
                // question never appeared.
                result.Closed = thread.Join(10000);
                lock (errors)
                    result.Errors = errors.Concat(memory.GetEvents().Where(e => e.Level >= Level.Error)
                        .Select(e => e.RenderedMessage + " " + e.GetExceptionString())).ToArray();
                return result;
            }
        }

        /// <summary>The second start reads back what the first one saved at exit in the same profile.</summary>
        [Fact]
        public void GuiStartsToItsMainMenusAndFileExitClosesItTwice()
        {
            // A unique folder keeps earlier runs from leaking into this one.
            string profile = Path.Combine(Path.GetTempPath(), "lumos-guistart-" + Guid.NewGuid().ToString("N"));
            string before = Environment.GetEnvironmentVariable("LUMOS_PROFILE_DIR");
            Environment.SetEnvironmentVariable("LUMOS_PROFILE_DIR", profile);
            try
            {
                for (int start = 0; start < 2; start++)
                {
                    // The domain is left loaded when its GUI thread has ended: under Mono 6.8 unloading
                    // a domain that ran WinForms crashes the next GUI started in this process.
                    AppDomain domain = AppDomain.CreateDomain("LumosGUI" + start, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
                    // GuiRun is MarshalByRefObject, so this is a proxy and Run executes inside the
                    // new domain.
                    var run = (GuiRun)domain.CreateInstanceAndUnwrap(typeof(GuiRun).Assembly.FullName, typeof(GuiRun).FullName);
                    Result r = run.Run();
                    Assert.Equal(new[] { "File", "Connection", "ContentManagement", "Settings", "Windows", "Help" }, r.Menus);
                    Assert.Contains("Dark", r.Themes);
                    Assert.True(r.ExitAsked);
                    Assert.True(r.Closed);
                    Assert.Empty(r.Errors);
                    Assert.True(File.Exists(Path.Combine(profile, "GUI", "Resources", "GuiSpecialLayerConfig.xml")));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("LUMOS_PROFILE_DIR", before);
                // Only IOException is swallowed; other delete failures still fail the test.
                try { Directory.Delete(profile, true); } catch (IOException) { }
            }
        }
    }
}
