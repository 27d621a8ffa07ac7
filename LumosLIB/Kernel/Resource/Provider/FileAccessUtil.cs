using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace org.symefen.lumos.Kernel.Resource.Provider
{
    /// <summary>
    /// Reads and writes resource files below the profile folder; a file that is not in the profile is read from the
    /// program folder (defaults shipped with the program).
    /// </summary>
    public class FileAccessUtil
    {
        private readonly string profilePath;
        private readonly Xml2ManagedTreeConverter converter;
        private readonly Func<string> startupPath;

        public FileAccessUtil(string profilePath, Xml2ManagedTreeConverter converter, Func<string> startupPath)
        {
            this.profilePath = profilePath;
            this.converter = converter;
            this.startupPath = startupPath;
        }

        public string getAppProfilePath()
        {
            if (!Directory.Exists(profilePath))
                Directory.CreateDirectory(profilePath);
            return profilePath;
        }

        /// <returns>the full path of the file that is read for <paramref name="rel"/>, or null if there is none</returns>
        public string getUsedFilenameForRead(string rel)
        {
            if (string.IsNullOrEmpty(rel))
                return null;
            string file = Path.Combine(profilePath, rel);
            if (File.Exists(file))
                return file;
            string start = startupPath == null ? null : startupPath();
            if (!string.IsNullOrEmpty(start))
            {
                file = Path.Combine(start, rel);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }

        public bool existsResourceInFile(string rel)
        {
            return getUsedFilenameForRead(rel) != null;
        }

        public bool IsManagedTree(string rel)
        {
            string file = getUsedFilenameForRead(rel);
            return file != null && converter.IsManagedTree(File.ReadAllBytes(file));
        }

        public class StorageItem
        {
            public string Name { get; set; }
            public DateTime ChangeDate { get; set; }
        }

        /// <summary>The files in the folder <paramref name="path"/> (relative path as name), the profile's hiding the program's.</summary>
        public IEnumerable<StorageItem> allResourcesInStorage(string path)
        {
            var result = new Dictionary<string, StorageItem>(StringComparer.OrdinalIgnoreCase);
            string start = startupPath == null ? null : startupPath();
            foreach (string root in new[] { start, profilePath }.Where(c => !string.IsNullOrEmpty(c)))
            {
                string dir = Path.Combine(root, path ?? string.Empty);
                if (!Directory.Exists(dir))
                    continue;
                foreach (string f in Directory.GetFiles(dir))
                {
                    string name = Path.Combine(path ?? string.Empty, Path.GetFileName(f));
                    result[name] = new StorageItem { Name = name, ChangeDate = File.GetLastWriteTime(f) };
                }
            }
            return result.Values.ToList();
        }

        /// <returns>the content, or null if the file does not exist or cannot be read</returns>
        public byte[] loadResourceFromFile(string rel, EResourceAccess access)
        {
            string file = getUsedFilenameForRead(rel);
            if (file == null)
                return null;
            try
            {
                return File.ReadAllBytes(file);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <returns>the full path written</returns>
        public string saveResourceToFile(string rel, Stream data)
        {
            string file = Path.Combine(getAppProfilePath(), rel);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var fs = File.Create(file))
                data.CopyTo(fs);
            return file;
        }
    }
}
