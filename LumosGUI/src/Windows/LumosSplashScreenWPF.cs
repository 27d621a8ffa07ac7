/*
 * Shows a splash window on its own background thread and lets other threads report progress and
 * close it. ShowSplashScreen starts the thread, which creates the single instance, shows and fades
 * in the window, then calls Application.DoEvents every 10 ms until CloseSplashScreen sets the
 * close flag. It then fades out, waits for the window to hide, and clears the static fields.
 * setLoadStatus writes to a shared binding context that the window uses as its DataContext.
 */
using Lumos.GUI.Themes;
using LumosLIB.Kernel;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using WPFCustomControlLIB;
using Application = System.Windows.Forms.Application;

namespace Lumos.GUI.Windows {
    public class LumosSplashScreenWPF {
        /// <summary>
        /// singleton instance of this class
        /// </summary>
        private static LumosSplashScreenWPF instance;

        /// <summary>
        /// Non-null while the splash thread runs, so ShowSplashScreen can refuse a second start.
        /// </summary>
        private static Thread runThread;

        /// <summary>
        /// Static, so setLoadStatus can update progress text without touching the window object
        /// itself.
        /// </summary>
        private static readonly SplashScreenBindingContext ctx = new SplashScreenBindingContext {
            Version = "",
            Build = "",
            Progress = 0,
            Status_3 = null
        };

        /// <summary>
        /// form is initialized in constructor
        /// </summary>
        private readonly SplashScreenWPF_v2 form;

        /// <summary>
        /// Set by CloseSplashScreen on another thread and polled by the loop in showScreen.
        /// </summary>
        private bool close;

        /// <summary>
        /// creates the splash screen and fills in the version and build number
        /// </summary>
        public LumosSplashScreenWPF() {
            ThemeManager.getInstance().ThemeChanged += LumosSplashScreen_ThemeChanged;
            form = new SplashScreenWPF_v2 {
                DataContext = ctx,
                Opacity = 0,
                Topmost = true,
                ShowInTaskbar = false
            };

            // A null or empty version string leaves ProgStatus empty instead of null.
            if(!string.IsNullOrEmpty(LumosConstants.SYMEFEN_VERSION.Version)) {
                ctx.ProgStatus = LumosConstants.SYMEFEN_VERSION.Version;
            } else {
                ctx.ProgStatus = string.Empty;
            }
            ctx.Version = "Version " + LumosConstants.SYMEFEN_VERSION.ToShortOrMediumString(false);
            ctx.Build   = "Build "   + LumosConstants.SYMEFEN_VERSION.Build;
        }

        private void LumosSplashScreen_ThemeChanged(object sender, AbstractGUITheme theme) {
        }

        public static void ShowSplashScreen(AutoResetEvent signal) {
            if (runThread != null) return;
            runThread = new Thread(showScreen);
            runThread.IsBackground = true;
            // WPF windows need a single-threaded apartment thread.
            runThread.SetApartmentState(ApartmentState.STA);
            runThread.Start(signal);
        }

        public static void CloseSplashScreen() {
            if (instance != null) {
                instance.close = true;
            }
        }

        public static void setLoadStatus(int percentage, string statusInfo = "") {
            // Values such as 150 or -1 are ignored, as is any call made before showScreen has
            // created the instance.
            if (instance != null && percentage >= 0 && percentage <= 100) {
                ctx.Progress = percentage;
                ctx.Status = statusInfo;
            }
        }

        private static void showScreen(object para) {
            AutoResetEvent signal = para as AutoResetEvent;
            instance = new LumosSplashScreenWPF();
            // The caller's signal fires only after the fade-in ends, so a thread waiting on it
            // sees a fully visible splash.
            if (signal != null) instance.form.FadeInDone += (sender, args) => signal.Set();
            instance.form.Show();
            instance.form.FadeIn();
            while (instance.close == false) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            instance.form.FadeOut();
            // FadeOut only starts the fade, so this loop waits until the window is actually
            // hidden.
            while (instance.form.IsVisible) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            ThemeManager.getInstance().ThemeChanged -= instance.LumosSplashScreen_ThemeChanged;
            instance = null;
            // Clearing this allows ShowSplashScreen to start a new splash later.
            runThread = null;
        }

    }
}
