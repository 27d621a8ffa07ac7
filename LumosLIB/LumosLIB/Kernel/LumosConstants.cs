/*
 * Holds fixed names and limits shared by kernel and GUI, the program version read from the
 * LumosLIB assembly, and the base address of the device-definition library, which can be
 * overridden at run time.
 */
using System;
using System.Configuration;
using org.symefen.lumos.Kernel.Run;

namespace LumosLIB.Kernel
{
    public static class LumosConstants
    {
        public const string LUMOS_MUTEX = "Global\\LumosKernelMutex";
        public const string LUMOSGUI_MUTEX = "Global\\LumosGUIMutex";
        public const string LUMOS_EVENT_HANDLE = "Global\\LumosKernelRunningEvent";
        public const string INSTDIR_REGKEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Lumos";
        public const string INSTALLER_LOG_FILE = "install.log";
        public const int CONNECTION_TIMEOUT_SECONDS = 30;
        /// <summary>
        /// Total output channels: the number of universes times the channels per universe, both
        /// taken from the DMX library constants.
        /// </summary>
        public static readonly int MAX_DMX_OUT_CHANNEL = DMXLIB.LumosDMXConstants.MAX_DMX_OUT_UNIVERSES * DMXLIB.LumosDMXConstants.UNIVERSE_SIZE;

        /// <summary>Version of this program (from the LumosLIB assembly).</summary>
        public static readonly LumosVersion SYMEFEN_VERSION = LumosVersion.FromVersion(typeof(LumosConstants).Assembly.GetName().Version);

        /// <summary>
        /// Base URL of the online device-definition library. Read from the environment variable or app setting
        /// "LUMOS_DDF_LIB_BASE_URL"; by default this machine.
        /// </summary>
        public static string DDF_LIB_BASE_URL
        {
            get
            {
                return Setting("LUMOS_DDF_LIB_BASE_URL") ?? "http://127.0.0.1:8765/";
            }
        }

        /// <summary>
        /// Looks first at the environment variable, then at the application's appSettings. An empty
        /// value in either counts as unset, and a broken configuration file counts as no setting
        /// instead of throwing. Returns null when neither gives a value, so callers can supply
        /// their own default with ??.
        /// </summary>
        private static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
            {
                try
                {
                    value = ConfigurationManager.AppSettings[name];
                }
                catch (ConfigurationErrorsException)
                {
                    value = null;
                }
            }
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    public static class LumosKernelRuntimeInformation
    {
        public static string ProductDescriptor
        {
            get { return "Lumos"; }
        }

        /// <summary>
        /// The same version as SYMEFEN_VERSION, as text.
        /// </summary>
        public static string ProductVersion
        {
            get { return LumosConstants.SYMEFEN_VERSION.ToString(); }
        }
    }
}
