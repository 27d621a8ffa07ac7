// Stand-in for the kernel server (Lumos.exe): its resource manager (lookup "/ResourceManager"). Resources are
// files below the kernel's profile folder (FileDatasourceConstants.LUMOS_PROFILE_PATH_KERNEL); the GUI reads
// and writes binary resources through file handles, and the project files saveProject writes are resources
// of the kind PROJECT whose name is their full path (the GUI on this machine reads them from there).
// The project keeps a copy of each device definition (DDF file) its devices use (ProjectDefinitions): diffResources
// lists those whose library file differs, deleteResourceReference drops the project's copy for the library's file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LumosLIB.Kernel.Devices;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Resource.Provider;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelResourceManager : AbstractResourceManager
    {
        private readonly KernelServer server;
        private readonly Xml2ManagedTreeConverter converter;
        private readonly FileAccessUtil fau;

        internal KernelResourceManager(KernelServer server)
        {
            this.server = server;
            converter = new Xml2ManagedTreeConverter(this);
            fau = new FileAccessUtil(FileDatasourceConstants.LUMOS_PROFILE_PATH_KERNEL, converter, () => StartupPath);
        }

        protected override IEnumerable<ResourceBundleBag> ResourceBundles
        {
            get { return Enumerable.Empty<ResourceBundleBag>(); }
        }

        protected override string StartupPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The path below the profile folder; binary resources have folders of their own here.</summary>
        private static string RelativePath(EResourceType type, string name)
        {
            switch (type)
            {
                case EResourceType.BINARY:
                    return Path.Combine("Binary", name ?? string.Empty);
                case EResourceType.FIXTURE_BINARIES:
                    return Path.Combine("FixtureBinaries", name ?? string.Empty);
                default:
                    return FileDatasourceConstants.getRelativePath(type, name);
            }
        }

        /// <summary>
        /// The file of a resource the GUI uploaded: a full path, the kernel's own temporary resource, or the GUI's
        /// temporary resource of that name (the GUI on this machine keeps its uploads in its profile's Temp folder).
        /// </summary>
        public string FindUploadedFile(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (Path.IsPathRooted(name))
                return File.Exists(name) ? name : null;
            string own = fau.getUsedFilenameForRead(RelativePath(EResourceType.TEMP, name));
            if (own != null)
                return own;
            string gui = Path.Combine(FileDatasourceConstants.LUMOS_PROFILE_PATH_GUI, RelativePath(EResourceType.TEMP, name));
            return File.Exists(gui) ? gui : null;
        }

        /// <summary>Deletes a temporary file of the kernel's own profile once it was read.</summary>
        public void DeleteOwnTempFile(string file)
        {
            string tempDir = Path.GetFullPath(Path.Combine(FileDatasourceConstants.LUMOS_PROFILE_PATH_KERNEL, RelativePath(EResourceType.TEMP, null)));
            if (Path.GetFullPath(file).StartsWith(tempDir + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                File.Delete(file);
        }

        protected override IFileHandle openReadFileHandle(EResourceType type, LumosResourceMetadata name)
        {
            string file = type == EResourceType.TEMP ? FindUploadedFile(name.Name) : fau.getUsedFilenameForRead(RelativePath(type, name.Name));
            return file == null ? null : new FileHandle(File.OpenRead(file), EResourceAccess.Read, type, name);
        }

        protected override IFileHandle openWriteFileHandle(EResourceType type, LumosResourceMetadata name)
        {
            string rel = RelativePath(type, name.Name);
            if (rel == null)
                return null;
            string file = Path.Combine(fau.getAppProfilePath(), rel);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return new FileHandle(File.Create(file), EResourceAccess.WRITE, type, name);
        }

        public override LumosResource loadResource(EResourceAccess access, EResourceType type, ELoadFlags flags, LumosResourceMetadata name)
        {
            string rel = RelativePath(type, name.Name);
            byte[] data = rel == null ? null : fau.loadResourceFromFile(rel, access);
            if (data == null)
                return null;
            if (name.Type == ELumosResourceType.MANAGED_TREE)
            {
                IEnumerable<IOError> errors;
                var resource = new LumosResource(name.Name, converter.GenerateManagedTree(data, flags, out errors));
                foreach (IOError e in errors ?? Enumerable.Empty<IOError>())
                    resource.PushIOError(e);
                return resource;
            }
            return new LumosResource(name.Name, data);
        }

        /// <returns>the full path of the file written</returns>
        protected override string saveResourceInternal(EResourceType type, LumosResource data)
        {
            string rel = RelativePath(type, data.Name);
            if (rel == null)
                return null;
            MemoryStream ms = data.Type == ELumosResourceType.MANAGED_TREE ? converter.GenerateData(data.ManagedData) : new MemoryStream(data.RawData ?? new byte[0]);
            return ms == null ? null : fau.saveResourceToFile(rel, ms);
        }

        protected override bool saveResourceInternal(EResourceDataType type, string name, byte[] data)
        {
            string rel = FileDatasourceConstants.getRelativePath(type, name).FirstOrDefault();
            if (rel == null || data == null)
                return false;
            fau.saveResourceToFile(rel, new MemoryStream(data));
            return true;
        }

        protected override bool existsResourceInternal(EResourceDataType type, string name)
        {
            return base.existsResourceInternal(type, name) || FileDatasourceConstants.getRelativePath(type, name).Any(fau.existsResourceInFile);
        }

        protected override byte[] loadResourceInternal(EResourceDataType type, string name)
        {
            string rel = FileDatasourceConstants.getRelativePath(type, name).FirstOrDefault(fau.existsResourceInFile);
            return rel != null ? fau.loadResourceFromFile(rel, EResourceAccess.Read) : base.loadResourceInternal(type, name);
        }

        /// <summary>The providers' resources of the kind and the files of the kind kept in the profile (those the GUI saved);
        /// the log files are those of the log appenders.</summary>
        public override ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type)
        {
            if (type == EResourceDataType.LOG)
                return base.allResources(type);
            string folder = Path.GetDirectoryName(FileDatasourceConstants.getRelativePath(type, "-").First());
            return base.allResources(type).Concat(fau.allResourcesInStorage(folder)
                .Select(c => new LumosDataMetadata(Path.GetFileName(c.Name)) { ChangeDate = c.ChangeDate })).ToList().AsReadOnly();
        }

        public override bool existsResource(EResourceType type, LumosResourceMetadata name)
        {
            string rel = RelativePath(type, name.Name);
            return rel != null && fau.existsResourceInFile(rel);
        }

        public override ReadOnlyCollection<LumosResourceMetadata> allResources(EResourceType type)
        {
            string rel = RelativePath(type, null);
            if (rel == null)
                return new List<LumosResourceMetadata>().AsReadOnly();
            return fau.allResourcesInStorage(rel)
                .Select(c => new LumosResourceMetadata(Path.GetFileName(c.Name), ELumosResourceType.BINARY) { ChangeDate = c.ChangeDate })
                .ToList().AsReadOnly();
        }

        /// <summary>The device definitions the project keeps whose library file differs from the project's copy.</summary>
        protected override IEnumerable<LumosDataMetadata> diffResourcesInternal(EResourceDataType type, bool compareContent)
        {
            KernelDeviceState s = type == EResourceDataType.DDF ? KernelDeviceState.Of(server) : null;
            return s == null ? new List<LumosDataMetadata>() : s.ProjectDefinitions.Differing(server.DeviceManager, compareContent);
        }

        /// <summary>The project drops its copy of the device definition and keeps the library's file instead.</summary>
        public override bool deleteResourceReference(EResourceDataType type, string name)
        {
            KernelDeviceState s = type == EResourceDataType.DDF ? KernelDeviceState.Of(server) : null;
            if (s == null || !s.ProjectDefinitions.TakeLibrary(server.DeviceManager, name))
                return false;
            server.ProjectManager.CurrentProject.Dirty = true;
            return true;
        }

        private sealed class FileHandle : IFileHandle
        {
            private readonly Stream stream;

            public FileHandle(Stream stream, EResourceAccess access, EResourceType type, LumosResourceMetadata name)
            {
                this.stream = stream;
                Handle = Guid.NewGuid().ToString();
                Access = access;
                Type = type;
                Name = name;
            }

            public string Handle { get; private set; }
            public EResourceAccess Access { get; private set; }
            public EResourceType Type { get; private set; }
            public LumosResourceMetadata Name { get; private set; }

            public void Write(byte[] data)
            {
                stream.Write(data, 0, data.Length);
            }

            public byte[] Read(int length)
            {
                var buffer = new byte[length];
                int read = stream.Read(buffer, 0, length);
                if (read != length)
                    Array.Resize(ref buffer, read);
                return buffer;
            }

            public void Dispose()
            {
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// The device definitions (DDF files) a project keeps for its devices: a copy of each library file a device is made
    /// of, with the library file's change date then, saved with the devices. The devices are made from the project's
    /// copy (also when the project is loaded), so a changed library file is used once the project takes it.
    /// </summary>
    internal sealed class ProjectDefinitions
    {
        private readonly KernelDeviceState state;
        // file name -> the copy and the library file's change date (UTC) when it was taken
        private readonly Dictionary<string, KeyValuePair<byte[], DateTime>> copies = new Dictionary<string, KeyValuePair<byte[], DateTime>>(StringComparer.OrdinalIgnoreCase);

        internal ProjectDefinitions(KernelDeviceState state)
        {
            this.state = state;
        }

        /// <summary>The file names of the definitions the devices and sub-devices use.</summary>
        private HashSet<string> Used
        {
            get { return new HashSet<string>(state.Devices.SelectMany(d => d.SubDevices.Concat(new[] { d })).Select(d => d.Definition.FileName), StringComparer.OrdinalIgnoreCase); }
        }

        private static KeyValuePair<byte[], DateTime> Copy(string file)
        {
            return new KeyValuePair<byte[], DateTime>(File.ReadAllBytes(file), File.GetLastWriteTimeUtc(file));
        }

        /// <summary>Takes a copy of the definition's library file, unless the project has one.</summary>
        internal void Keep(DeviceDefinition definition)
        {
            lock (copies)
                if (definition.FilePath != null && !copies.ContainsKey(definition.FileName))
                    copies[definition.FileName] = Copy(definition.FilePath);
        }

        /// <summary>The definition read from the project's copy; null if it has none (or the copy is no definition).</summary>
        internal DeviceDefinition Definition(string fileName)
        {
            KeyValuePair<byte[], DateTime> copy;
            lock (copies)
                if (!copies.TryGetValue(fileName, out copy))
                    return null;
            DeviceDefinition d = DeviceDefinition.Read(fileName, null, EDDFSource.PROJECTINSTALLED, copy.Key);
            return d.Metadata == null ? null : d;
        }

        /// <summary>The used definitions whose library file differs from the project's copy: in content, or else in its change date.</summary>
        internal List<LumosDataMetadata> Differing(KernelDeviceManager dm, bool compareContent)
        {
            var result = new List<LumosDataMetadata>();
            HashSet<string> used = Used;
            foreach (DeviceDefinition d in dm.Definitions().Where(c => used.Contains(c.FileName)))
            {
                KeyValuePair<byte[], DateTime> copy;
                lock (copies)
                    if (!copies.TryGetValue(d.FileName, out copy))
                        continue;
                if (compareContent ? !File.ReadAllBytes(d.FilePath).SequenceEqual(copy.Key) : File.GetLastWriteTimeUtc(d.FilePath) != copy.Value)
                    result.Add(new LumosDataMetadata(d.FileName) { ChangeDate = File.GetLastWriteTime(d.FilePath) });
            }
            return result;
        }

        /// <summary>The library's file becomes the project's copy; false if the project keeps no copy or the library has no such file.</summary>
        internal bool TakeLibrary(KernelDeviceManager dm, string fileName)
        {
            DeviceDefinition d = dm.Definitions().FirstOrDefault(c => string.Equals(c.FileName, fileName, StringComparison.OrdinalIgnoreCase));
            lock (copies)
            {
                if (d == null || !copies.ContainsKey(d.FileName))
                    return false;
                copies[d.FileName] = Copy(d.FilePath);
            }
            return true;
        }

        /// <summary>The copies of the used definitions, for the project file.</summary>
        internal IEnumerable<XElement> Write()
        {
            HashSet<string> used = Used;
            lock (copies)
                return copies.Where(c => used.Contains(c.Key)).Select(c => new XElement("DDF", new XAttribute("File", c.Key),
                    new XAttribute("LibraryDate", c.Value.Value.Ticks), Convert.ToBase64String(c.Value.Key))).ToList();
        }

        internal void Read(XElement devices)
        {
            lock (copies)
                foreach (XElement e in devices.Elements("DDF"))
                    copies[(string)e.Attribute("File")] = new KeyValuePair<byte[], DateTime>(Convert.FromBase64String(e.Value), new DateTime((long)e.Attribute("LibraryDate"), DateTimeKind.Utc));
        }
    }
}
