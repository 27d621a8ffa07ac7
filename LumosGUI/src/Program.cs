/*
 * Starts the GUI process. It fixes the thread culture, refuses unsupported systems and takes a
 * named mutex so only one GUI runs. It then configures log4net from a file or from an embedded
 * default, parses the start parameters and hooks global exception handlers before starting the
 * GUI. runGui shows a splash screen while GuiRunManager starts managers and then services. The two
 * counters turn those start events into one progress percentage. After the main form's message
 * loop ends, shutdown runs, and the finally block shuts down logging and releases the mutex.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI.Properties;
using log4net;
using log4net.Appender;

using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Run;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

using System.Globalization;
using Lumos.GUI.Windows;
using LumosLIB.Kernel;
using System.Linq;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Run;

namespace Lumos.GUI
{
    static class Program
    {
        /// <summary>
        /// This counts ManagerStarting events and is never reset. Program_ServiceStarting adds it
        /// to both its current and total counts, so the bar continues from where the managers left
        /// off.
        /// </summary>
        private static int managerCounter = 0;
        private static int serviceCounter = 0;

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] param)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.DoEvents();

            // The main thread uses the invariant culture, so number and date formatting does not
            // depend on the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.Name = "Main GUI";

            // On an unsupported OS the message is shown and Main returns without creating the
            // mutex.
            if (!OSTools.IsOsSupported)
            {
                MessageBox.Show(T._("Sorry, your OS is currently not supported!"),
                                T._("Error"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
            }
            else
            {
                // required if app is closed with force.
                Mutex mtxs = new Mutex(false, LumosConstants.LUMOSGUI_MUTEX);
                // WaitOne with a zero timeout returns at once. False means another process already
                // owns the named mutex, so hasInstance becomes true.
                bool hasInstance = !mtxs.WaitOne(0, false);

                if (hasInstance)
                {
                    MessageBox.Show(T._("Another instance of the GUI is already running on this computer.\nProgram will exit."),
                                T._("Error"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                }
                else
                {

                    ILumosLog log = null;
                    try
                    {
                        FileDatasourceConstants.initializeLogPathEnvVariable();
                        bool usingDefaultConfig = false;
                        string logConfigFilePath = Path.Combine(AbstractRunManager<IGuiManager, IGuiService>.StartupPath,
                                                                FileDatasourceConstants.getLogConfigRelativePath());
                        if (File.Exists(logConfigFilePath))
                        {
                            // ConfigureAndWatch reloads the logging configuration whenever this
                            // file changes.
                            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(logConfigFilePath));
                        }
                        else
                        {
                            // The fallback configuration comes from an embedded resource turned
                            // into a stream, so it is not watched for changes.
                            log4net.Config.XmlConfigurator.Configure(LumosTools.ToMS(ResourceFiles.log4net_default_conf));
                            usingDefaultConfig = true;
                        }
                        //---------- Logging Manager Start ----------//
                        log = LumosLogger.getInstance("DMXControl 3 GUI");
                        log.Debug("Running DMXControl 3 GUI on Environment {0}.", Environment.Version);
                        if (usingDefaultConfig)
                        {
                            log.Warn("Unable to find Log4Net Config File in {0}. Fallback to default!", logConfigFilePath);
                        }
                        else
                        {
                            log.Info("Using Log4Net Config File: {0}", logConfigFilePath);
                        }
                        // This collects the directory of every file appender that has a file set.
                        // Putting them in a hash set means several appenders in one folder are
                        // listed once.
                        var logPaths = LumosTools.ToHashSet(log4net.LogManager.GetRepository()
                                                                              .GetAppenders()
                                                                              .OfType<FileAppender>()
                                                                              .Where(app => !String.IsNullOrEmpty(app.File))
                                                                              .Select(app => Path.GetDirectoryName(app.File)));
                        // Only the directories that exist are listed here. The missing ones are
                        // reported separately by the warning below.
                        log.Info("Logs will be written to: {0}", LumosTools.Implode(logPaths.Where(Directory.Exists), ", ", false));
                        if (logPaths.Any(c => !Directory.Exists(c)))
                        {
                            log.Warn("Some Logs Directorys don't exist: {0}", LumosTools.Implode(logPaths.Where(c => !Directory.Exists(c)), ", ", false));
                        }
                        if (LumosTools.NotEmpty(param))
                            log.Debug("Start Parameters: {0}", LumosTools.Implode(param, " ", false));
                        else
                            log.Debug("No Start Parameters provided.");

                        //---------- Read Start-Parameters ----------//
                        GuiRunManager.getInstance().ParseRunParameters(param);

                        // ZipStrings.CodePage is static, so this code page applies to every later
                        // SharpZipLib read or write in the process.
                        ZipStrings.CodePage = 850; //aufjedenfall! statt 437!

                        // Handle exceptions on the main thread.
                        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler((s, args) => GuiRunManager.getInstance().HandleException((Exception)args.ExceptionObject, args.IsTerminating, true));

                        // Handle exceptions on the main form thread.
                        Application.ThreadException += new ThreadExceptionEventHandler((s, args) => GuiRunManager.getInstance().HandleException(args.Exception, false, true));

                        //---------- Start GUI ----------//
                        if (GuiRunManager.getInstance().IsDebug)
                            runGui();
                        else
                        {
                            // Outside debug mode, any exception escaping runGui is reported as
                            // terminating. In debug mode it is not caught here.
                            try
                            {
                                runGui();
                            }
                            catch (Exception ex)
                            {
                                GuiRunManager.getInstance().HandleException(ex, true, true);
                            }
                        }
                    }
                    finally
                    {
                        // log is still null if setup failed before the logger was created, so the
                        // null-conditional call avoids a second exception.
                        log?.Info("GUI closing!");
                        log4net.LogManager.Shutdown();
                        // The release sits in finally so the mutex is freed even when startup
                        // throws. It runs on the same thread that acquired it, which a Mutex
                        // requires.
                        mtxs.ReleaseMutex();
                    }
                }
                // This is reached on both paths. When another instance was found, the mutex was
                // never owned, so it is only disposed, not released.
                mtxs.Dispose();
            }
        }

        private static void runGui()
        {
            if (!(LumosLIB.Tools.OSTools.IsRunningOnMono))
            {
                // The event is handed to ShowSplashScreen. The wait below blocks the main thread
                // until the splash side sets it, so the progress calls that follow have a window
                // to update.
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                // Create the splashscreen.
                Splash(() => LumosSplashScreenWPF.ShowSplashScreen(autoEvent));

                // Wait till splashscreen window (and thread) is started
                autoEvent.WaitOne();
            }

            //---------- Start Runmanager ----------//

            GuiRunManager.getInstance().ManagerStarting += Program_ManagerStarting;
            // Both handlers are subscribed before startupGui, because that call raises the start
            // events that drive the splash progress.
            GuiRunManager.getInstance().ServiceStarting += Program_ServiceStarting;

            if (GuiRunManager.getInstance().startupGui())
            {
                // The handlers are detached before the splash closes, so no later start event
                // tries to update it.
                GuiRunManager.getInstance().ManagerStarting -= Program_ManagerStarting;
                GuiRunManager.getInstance().ServiceStarting -= Program_ServiceStarting;

                Splash(() => LumosSplashScreenWPF.CloseSplashScreen());
                // Welchselt von WPF zur GH wieder zurück                 
                Application.Run(WindowManager.getInstance().MainFormWindow);
            }
            else
            {
                GuiRunManager.getInstance().HandleException(new KernelPanicException("Error in Startup"), true, true);
            }
            // This runs once Application.Run returns after the main form closes, or right after a
            // failed startup.
            GuiRunManager.getInstance().shutdownGui();
        }

        private static void Program_ManagerStarting(object sender, RunEventArgs<IGuiManager> e)
        {
            managerCounter++;
            // Example: at the 3rd of e.Total = 12 managers, perc = 3 / 12 * 100 = 25.
            double perc = ((double)managerCounter / (double)e.Total) * 100.0;
            Splash(() => LumosSplashScreenWPF.setLoadStatus((int)perc, e.Instance.ManagerName));
        }

        private static void Program_ServiceStarting(object sender, RunEventArgs<IGuiService> e)
        {
            serviceCounter++;
            // Example: with 10 managers already started and e.Total = 5 services, the 2nd service
            // gives current = 12 and total = 15. That is 80 percent, and the int cast below
            // truncates any fraction.
            int total = managerCounter + e.Total;
            int current = managerCounter + serviceCounter;
            double perc = ((double)current / (double)total) * 100.0;
            Splash(() => LumosSplashScreenWPF.setLoadStatus((int)perc, e.Instance.ServiceName));
        }

        /// <summary>
        /// Runs a call of the WPF splash screen, but not under Mono: Mono has no WPF and cannot
        /// compile a method that names a WPF type, so those calls stay in lambdas run only here.
        /// </summary>
        internal static void Splash(Action call)
        {
            if (!OSTools.IsRunningOnMono) call();
        }
    }
}
