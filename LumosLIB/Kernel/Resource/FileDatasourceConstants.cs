using System;
using System.Collections.Generic;
using System.IO;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>
    /// Where the program keeps its files: the profile below the user's home (the environment variable
    /// LUMOS_PROFILE_DIR points it elsewhere), one folder per resource kind, and the log folder.
    /// </summary>
    public static class FileDatasourceConstants
    {
        public const string PROFILE_DIR_VARIABLE = "LUMOS_PROFILE_DIR";
        /// <summary>Environment variable that the log configuration uses for the log folder.</summary>
        public const string LOG_PATH_VARIABLE = "LUMOS_LOG_PATH";

        private static string ProfileRoot
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(PROFILE_DIR_VARIABLE);
                if (!string.IsNullOrEmpty(dir))
                    return dir;
                string home = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (string.IsNullOrEmpty(home))
                    home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, "Lumos");
            }
        }

        public static string LUMOS_PROFILE_PATH_GUI
        {
            get { return Path.Combine(ProfileRoot, "GUI"); }
        }

        public static string LUMOS_PROFILE_PATH_KERNEL
        {
            get { return Path.Combine(ProfileRoot, "Kernel"); }
        }

        public static string LUMOS_LOG_PATH_GUI
        {
            get { return Path.Combine(LUMOS_PROFILE_PATH_GUI, "Logs"); }
        }

        /// <summary>Sets the log folder variable (unless it is set already) so the log configuration can use it.</summary>
        public static void initializeLogPathEnvVariable()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(LOG_PATH_VARIABLE)))
                Environment.SetEnvironmentVariable(LOG_PATH_VARIABLE, LUMOS_LOG_PATH_GUI);
        }

        /// <summary>The log configuration file, relative to the program folder.</summary>
        public static string getLogConfigRelativePath()
        {
            return Path.Combine("Config", "log4net.config");
        }

        /// <summary>The path of a resource relative to the profile folder; null for kinds that are not kept in files.</summary>
        public static string getRelativePath(EResourceType type, string name)
        {
            string folder;
            switch (type)
            {
                case EResourceType.CONFIG: folder = "Config"; break;
                case EResourceType.SETTINGS: folder = "Settings"; break;
                case EResourceType.LAYOUT: folder = "Layouts"; break;
                case EResourceType.DDF: folder = "DDF"; break;
                case EResourceType.PROJECT: folder = "Project"; break;
                case EResourceType.ProjectData: folder = Path.Combine("Project", "Data"); break;
                case EResourceType.SESSION_RESOURCE: folder = "Session"; break;
                case EResourceType.GLOBAL_RESOURCE: folder = "Resources"; break;
                case EResourceType.FILE: folder = "Files"; break;
                case EResourceType.DATA: folder = "Data"; break;
                case EResourceType.TEMP:
                case EResourceType.RES_FILE: folder = "Temp"; break;
                default: return null;
            }
            return string.IsNullOrEmpty(name) ? folder : Path.Combine(folder, name);
        }

        /// <summary>The paths (relative to the profile folder) where a named data resource may be kept.</summary>
        public static IEnumerable<string> getRelativePath(EResourceDataType type, string name)
        {
            if (string.IsNullOrEmpty(name))
                yield break;
            switch (type)
            {
                case EResourceDataType.IMAGE:
                case EResourceDataType.IMAGE_DATA:
                case EResourceDataType.BITMAP:
                case EResourceDataType.Png:
                case EResourceDataType.Picu:
                case EResourceDataType.GUIIMAGEDEFINITION:
                    foreach (string ext in new[] { "", ".png", ".jpg", ".bmp", ".gif" })
                        yield return Path.Combine("Images", name + ext);
                    break;
                case EResourceDataType.ICON:
                case EResourceDataType.CUSTOMICON:
                    foreach (string ext in new[] { "", ".png", ".ico" })
                        yield return Path.Combine("Icons", name + ext);
                    break;
                case EResourceDataType.LOG:
                    yield return Path.Combine("Logs", name);
                    break;
                case EResourceDataType.AUDIO:
                case EResourceDataType.TRACK:
                    yield return Path.Combine("Audio", name);
                    break;
                case EResourceDataType.DDF:
                    yield return Path.Combine("DDF", name);
                    break;
                default:
                    yield return Path.Combine("Resources", name);
                    break;
            }
        }
    }
}
