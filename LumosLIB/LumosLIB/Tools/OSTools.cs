using System;

namespace LumosLIB.Tools
{
    public static class OSTools
    {
        public static bool IsRunningOnMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        public static bool IsOsSupported
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT:
                        return Environment.OSVersion.Version.Major >= 6;
                    case PlatformID.Unix:
                    case PlatformID.MacOSX:
                        return IsRunningOnMono;
                    default:
                        return false;
                }
            }
        }
    }
}
