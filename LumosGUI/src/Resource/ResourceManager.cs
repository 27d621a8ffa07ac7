/*
 * Singleton resource manager for the GUI side that splits each request by resource type. BINARY
 * and FIXTURE_BINARIES resources (and most data-type operations) go to the kernel's resource
 * manager, which is looked up through the GUI session on every use. Other resource types are read
 * and written as local files under the application profile through FileAccessUtil, and
 * Xml2ManagedTreeConverter turns managed-tree files into objects and back. The nested FileHandle
 * gives callers one handle type for both a local stream and a kernel-side handle string. When the
 * kernel is not connected, most kernel-bound members fall back to local data or return null, false
 * or an empty result, but binary load and save throw NotConnectedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using LumosLIB.Tools;
using Lumos.GUI.AssemblyScan;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using log4net;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Resource.Provider;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.XNAViews;
using Lumos.GUI.Facade.GUISession;

// ReSharper disable once CheckNamespace
namespace Lumos.GUI.Resource
{
    public sealed class ResourceManager : AbstractResourceManager, IGuiManager, IGUIResourceManager
    {


        /// <summary>
        /// Converts raw bytes to managed trees and back; the same instance is handed to
        /// FileAccessUtil.
        /// </summary>
        private readonly Xml2ManagedTreeConverter converter;
        private readonly ResourceExtensionFilter filter = ResourceExtensionFilter.CreateDefault();
        /// <summary>
        /// Resolves relative resource paths against the GUI profile directory and performs the file
        /// I/O.
        /// </summary>
        private readonly FileAccessUtil fau;

        private ResourceManager()
        {
            // The converter must exist before FileAccessUtil is built, because FileAccessUtil
            // receives it; the StartupPath lambda is evaluated on demand rather than captured now.
            converter = new Xml2ManagedTreeConverter(this);
            fau = new FileAccessUtil(FileDatasourceConstants.LUMOS_PROFILE_PATH_GUI, converter, () => StartupPath);

            registerResourceProvider(new FileExtension.FileExtensionResourceProvider ());
            registerResourceProvider(new NumericGoboResourceProvider ());

            // Runs during static initialization of the singleton, so the texture manager is wired
            // to this instance as soon as the type is first touched.
            TextureManager.getInstance().ResourceManager = this;
        }

        /// <summary>
        /// Created eagerly when the type initializes; getInstance only hands out this one object.
        /// </summary>
        private static readonly ResourceManager instance = new ResourceManager ();

        public static IGUIResourceManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// An iterator, so a new set of bags is produced each time the property is enumerated; all
        /// three bundles come from the GUI assembly.
        /// </summary>
        protected override IEnumerable<ResourceBundleBag> ResourceBundles
        {
            get
            {
                yield return new ResourceBundleBag ("Lumos.GUI.Properties.ResourceFiles", GetType().Assembly);
                yield return new ResourceBundleBag ("Lumos.GUI.Properties.ResourceImages32", GetType().Assembly, "", "_32");
                yield return new ResourceBundleBag ("Lumos.GUI.Properties.ResourceImages16", GetType().Assembly, "_16");
            }
        }

        protected override string StartupPath
        {
            get{ return AbstractRunManager<IGuiManager, IGuiService>.StartupPath; }
        }

        /// <summary>
        /// A connected kernel's block size wins; otherwise the unregistered GUI setting is read
        /// with a default of 128 * 1024 = 131072 bytes.
        /// </summary>
        public override int FileHandleBlocksize
        {
            get
            {
                var resourceManager = KernelResourceManager;
                if(resourceManager != null)
                    return resourceManager.FileHandleBlocksize;
                return SettingsManager.getInstance().getUnregisteredGuiSetting("RUN.RESOURCE_BLOCKSIZE", 128 * 1024);
            }
        }

        /// <summary>
        /// Not cached: each access checks the connection and runs the "/ResourceManager" lookup
        /// command. A NotConnectedException thrown between the check and the call is swallowed, so
        /// callers must treat null as "kernel unavailable".
        /// </summary>
        private IResourceManager KernelResourceManager
        {
            get
            {
                if(ConnectionManager.getInstance().Connected)
                {
                    try
                    {
                        ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                        var cmd = session.getLookupCommand("/ResourceManager");
                        return (IResourceManager) cmd.execute();
                    }
                    catch(NotConnectedException)
                    {
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds an absolute path under the local profile directory from the base class's
        /// temporary file name, not a kernel path.
        /// </summary>
        public override string getTempResourceFilepath()
        {
            var tempResourceFilename = base.getTempResourceFilename();
            var rel = FileDatasourceConstants.getRelativePath(EResourceType.RES_FILE, tempResourceFilename);
            var appProfilePath = fau.getAppProfilePath();
            return Path.Combine(appProfilePath, rel);
        }

        /// <summary>
        /// Binary types get a handle whose reads and writes go through the kernel; other types open
        /// the first file FileAccessUtil reports for the relative path. Returns null when
        /// disconnected or when no local file exists.
        /// </summary>
        protected override IFileHandle openReadFileHandle(EResourceType type, LumosResourceMetadata name)
        {
            var rel = FileDatasourceConstants.getRelativePath(type, name.Name);
            if(type == EResourceType.BINARY || type == EResourceType.FIXTURE_BINARIES)
            {
                var krm = KernelResourceManager;
                if(krm == null)
                    return null;
                string handle = krm.openBinaryFileHandle(EResourceAccess.Read, type, name);
                // The callbacks look the kernel up again on every call, so a handle outlives a
                // disconnect: writes are then dropped, reads return null and dispose does nothing.
                return new FileHandle (handle, EResourceAccess.Read, WriteToKernelHandel, ReadFromKernelHandel, DisposeKernelHandel, type, name);
            }

            // Local handles have no kernel-side identity, so a fresh GUID serves as the handle
            // string.
            var fh = Guid.NewGuid().ToString();
            string usedFile = fau.getUsedFilenameForRead(rel);
            if(usedFile != null)
            {
                var stream = File.OpenRead(usedFile);
                return new FileHandle(fh, EResourceAccess.Read, stream, type, name);
            }
            // File does not exist, so we cannot read from it
            return null;
        }

        /// <summary>
        /// Silently does nothing when the kernel is gone.
        /// </summary>
        private void WriteToKernelHandel(byte[] data, string handle)
        {
            var krm = KernelResourceManager;
            if(krm != null)
                krm.writeData(data, handle);
        }

        private byte[] ReadFromKernelHandel(int length, string handle)
        {
            var krm = KernelResourceManager;
            if(krm != null)
                return krm.readData(length, handle);
            return null;
        }

        private void DisposeKernelHandel(string handle)
        {
            var krm = KernelResourceManager;
            if(krm != null)
                krm.closeBinaryFileHandle(handle);
        }

        /// <summary>
        /// Same split as openReadFileHandle. For local files, missing parent directories are
        /// created, and File.Create truncates any existing file at that path.
        /// </summary>
        protected override IFileHandle openWriteFileHandle(EResourceType type, LumosResourceMetadata name)
        {
            var rel = FileDatasourceConstants.getRelativePath(type, name.Name);
            if(type == EResourceType.BINARY || type == EResourceType.FIXTURE_BINARIES)
            {
                var krm = KernelResourceManager;
                if(krm == null)
                    return null;
                string handle = krm.openBinaryFileHandle(EResourceAccess.WRITE, type, name);
                return new FileHandle (handle, EResourceAccess.WRITE, WriteToKernelHandel, ReadFromKernelHandel, DisposeKernelHandel, type, name);
            }

            var fh = Guid.NewGuid().ToString();
            var appProfilePath = fau.getAppProfilePath();
            var filepath = Path.Combine(appProfilePath, rel);
            var parent = Path.GetDirectoryName(filepath);
            if(!Directory.Exists(parent))
                Directory.CreateDirectory(parent);
            var stream = File.Create(filepath);
            return new FileHandle (fh, EResourceAccess.WRITE, stream, type, name);
        }

        /// <summary>
        /// For non-binary types an empty relative path means "not found". A file marked
        /// MANAGED_TREE counts only if its content is recognized as a managed tree, so an existing
        /// non-tree file reports false.
        /// </summary>
        public override bool existsResource(EResourceType type, LumosResourceMetadata name)
        {
            // handle binary
            if(type == EResourceType.BINARY || type == EResourceType.FIXTURE_BINARIES)
            {
                var krm = KernelResourceManager;
                return krm != null && krm.existsResource(type, name);
            }

            var file = FileDatasourceConstants.getRelativePath(type, name.Name);
            if(!string.IsNullOrEmpty(file))
            {
                var exists = fau.existsResourceInFile(file);
                if(exists && name.Type == ELumosResourceType.MANAGED_TREE)
                    exists &= fau.IsManagedTree(file);
                return exists;
            }
            return false;
        }

        /// <summary>
        /// Checks the base resources first, then every candidate local file, and asks the kernel
        /// only when the candidate list is non-empty and no local file matched. The `|=` keeps any
        /// earlier true.
        /// </summary>
        protected override bool existsResourceInternal(EResourceDataType type, string name)
        {
            var retval = base.existsResourceInternal(type, name);
            var files = FileDatasourceConstants.getRelativePath(type, name);
            if(!retval && files.NotEmpty())
            {
                foreach(var file in files)
                {
                    retval |= fau.existsResourceInFile(file);
                }
                if(!retval)
                {
                    var krm = KernelResourceManager;
                    retval |= krm != null && krm.existsResource(type, name);
                }
            }
            return retval;
        }

        /// <summary>
        /// Read from where existsResourceInternal finds it: base resources, the local files, the server.
        /// </summary>
        protected override byte[] loadResourceInternal(EResourceDataType type, string name)
        {
            var data = base.loadResourceInternal(type, name);
            // Selects the first candidate path that exists locally; this runs even when the base
            // class already returned data.
            var file = FileDatasourceConstants.getRelativePath(type, name).FirstOrDefault(fau.existsResourceInFile);
            // Local data is used only if the base lookup returned null.
            if(data == null && file != null)
                data = fau.loadResourceFromFile(file, EResourceAccess.Read);
            var krm = KernelResourceManager;
            // The kernel is the last resort, and it is asked to load only after it confirms the
            // resource exists.
            if(data == null && krm != null && krm.existsResource(type, name))
                data = krm.loadResource(type, name);
            return data;
        }

        /// <summary>
        /// Only BINARY is delegated to the kernel. Every other type, FIXTURE_BINARIES included, is
        /// listed from local storage, and each entry is classified as MANAGED_TREE or BINARY by
        /// inspecting the file.
        /// </summary>
        public override ReadOnlyCollection<LumosResourceMetadata> allResources(EResourceType type)
        {
            if(type == EResourceType.BINARY)
            {
                var wrapper = KernelResourceManager;
                if(wrapper != null)
                    return wrapper.allResources(type);
            }
            else
            {
                // An empty name yields the storage path for the whole type rather than a single
                // file.
                var path = FileDatasourceConstants.getRelativePath(type, "");
                return fau.allResourcesInStorage(path)
                          .Select(c => new LumosResourceMetadata (c.Name, fau.IsManagedTree(c.Name) ? ELumosResourceType.MANAGED_TREE : ELumosResourceType.BINARY) { ChangeDate = c.ChangeDate })
                          .ToList()
                          .AsReadOnly();
            }
            // Reached only for BINARY while disconnected.
            return new List<LumosResourceMetadata>().AsReadOnly();
        }

        /// <summary>
        /// Both flags set gives local plus remote, one flag gives that side only, and neither gives
        /// an empty sequence.
        /// </summary>
        public IEnumerable<LumosDataMetadata> allLogfiles(bool includeLocal, bool includeRemote)
        {
            if(includeLocal && includeRemote)
                return allLogfiles();
            if(includeLocal)
                return base.allLogfiles();
            if(includeRemote)
                return allLogfilesFromKernel();
            return Enumerable.Empty<LumosDataMetadata>();
        }

        /// <summary>
        /// Local entries come first, followed by the kernel's entries or the guessed ones.
        /// </summary>
        protected override IEnumerable<LumosDataMetadata> allLogfiles()
        {
            List<LumosDataMetadata> retval = base.allLogfiles().ToList();
            retval.AddRange(allLogfilesFromKernel());
            return retval;
        }

        /// <summary>
        /// Kernel entries are flagged IsKernelFile. Without a kernel, the code guesses that kernel
        /// logs sit beside the GUI logs: each distinct local log directory has every "GUI" in its
        /// path replaced by "Kernel". Existing directories are scanned for files matching
        /// LOG_FILE_REGEX, and a hash set removes duplicates.
        /// </summary>
        private IEnumerable<LumosDataMetadata> allLogfilesFromKernel()
        {
            var krm = KernelResourceManager;
            if(krm != null)
            {
                var res = krm.allResources(EResourceDataType.LOG);
                res.ForEach(c => c.IsKernelFile = true);
                return res;
            }

            log.Info("Kernel not connected. Try to get Logfiles by guessing from GUI Paths.");
            var files = base.allLogfiles();
            var dirs = files.Select(c => Path.GetDirectoryName(c.Name))
                            .Distinct()
                            .Select(c => c.Replace("GUI", "Kernel"))
                            .Where(Directory.Exists)
                            .SelectMany(Directory.GetFiles)
                            .Where(file => LOG_FILE_REGEX.IsMatch(file))
                            .ToHashSet();
            if(dirs.NotEmpty())
                return dirs.Select(c => new LumosDataMetadata (c));
            return Enumerable.Empty<LumosDataMetadata>();
        }

        /// <summary>
        /// Diffing is only possible against the kernel; disconnected yields no differences.
        /// </summary>
        protected override IEnumerable<LumosDataMetadata> diffResourcesInternal(EResourceDataType type, bool compareContent)
        {
            var krm = KernelResourceManager;
            if(krm != null)
                return krm.diffResources(type, compareContent);
            return Enumerable.Empty<LumosDataMetadata>();
        }

        /// <summary>
        /// Deletion happens only on the kernel; returns false when disconnected.
        /// </summary>
        public override bool deleteResourceReference(EResourceDataType type, string name)
        {
            var krm = KernelResourceManager;
            if(krm != null)
                return krm.deleteResourceReference(type, name);
            return false;
        }

        /// <summary>
        /// Binary types require the kernel and throw NotConnectedException, after logging the
        /// current stack trace, rather than returning null. Other types return null for an empty
        /// path or an unreadable file.
        /// </summary>
        public override LumosResource loadResource(EResourceAccess access, EResourceType type, ELoadFlags flags, LumosResourceMetadata name)
        {
            if(type == EResourceType.BINARY || type == EResourceType.FIXTURE_BINARIES)
            {
                var krm = KernelResourceManager;
                if(krm != null)
                    return krm.loadResource(access, type, flags, name);
                var e = new StackTrace();
                log.Warn("NotConnectedException in: {0}"                    , e);
                throw new NotConnectedException("Not connected to Kernel!");
            }

            var rel = FileDatasourceConstants.getRelativePath(type, name.Name);
            if(!string.IsNullOrEmpty(rel))
            {
                var buf = fau.loadResourceFromFile(rel, access);
                if(buf == null)
                    return null;
                // Only MANAGED_TREE metadata is parsed; any other metadata type falls through to a
                // raw-byte resource.
                switch(name.Type)
                {
                    case ELumosResourceType.MANAGED_TREE:
                    {
                        IEnumerable<IOError> ioErrors;
                        // Parsing does not stop at recoverable errors; they come back through
                        // ioErrors and travel with the resource.
                        var mt = converter.GenerateManagedTree(buf, flags, out ioErrors);
                        var lr = new LumosResource (name.Name, mt);
                        // Add the possible errors during loading to new resource
                        if(ioErrors != null)
                            ioErrors.ForEach(c => lr.PushIOError(c));
                        return lr;
                    }
                }
                return new LumosResource (name.Name, buf);
            }
            return null;
        }

        /// <summary>
        /// Returns whatever the kernel or FileAccessUtil returns for a successful save. Binary
        /// types throw when disconnected; an empty relative path or a null stream yields null.
        /// </summary>
        protected override string saveResourceInternal(EResourceType type, LumosResource data)
        {
            var rel = FileDatasourceConstants.getRelativePath(type, data.Name);

            if(type == EResourceType.BINARY || type == EResourceType.FIXTURE_BINARIES)
            {
                var krm = KernelResourceManager;
                if(krm != null)
                    return krm.saveResource(type, data);
                throw new NotConnectedException("Not connected to Kernel!");
            }
            if(!string.IsNullOrEmpty(rel))
            {
                MemoryStream ms = null;
                switch(data.Type)
                {
                    case ELumosResourceType.MANAGED_TREE:
                        // Managed trees are serialized by the converter; every other resource type
                        // writes its raw bytes.
                        ms = converter.GenerateData(data.ManagedData);
                        break;
                    default:
                        ms = data.RawData.ToMS();
                        break;
                }
                if(ms != null)
                    return fau.saveResourceToFile(rel, ms);
            }
            return null;
        }

        /// <summary>
        /// Data-type saves go only to the kernel; false when disconnected.
        /// </summary>
        protected override bool saveResourceInternal(EResourceDataType type, string name, byte[] data)
        {
            var krm = KernelResourceManager;
            if(krm != null)
                return krm.saveResource(type, name, data);
            return false;
        }

        /// <summary>
        /// Each constructor sets either the stream or the three delegates, never both, so "stream
        /// is null" selects kernel mode in Write, Read and Dispose.
        /// </summary>
        class FileHandle : IFileHandle
        {
            private readonly string handle;
            private readonly EResourceAccess access;
            private readonly Stream stream;
            private readonly WriteDelegate writer;
            private readonly ReadDelegate reader;
            private readonly DisposeDelegate disposer;
            private readonly EResourceType type;
            private readonly LumosResourceMetadata name;

            /// <summary>
            /// Local mode: the stream is required, while the handle string is only an identifier.
            /// </summary>
            public FileHandle(string handle, EResourceAccess access, Stream stream, EResourceType type, LumosResourceMetadata name)
            {
                if(stream == null)
                    throw new ArgumentNullException("stream");
                this.handle = handle;
                this.access = access;
                this.stream = stream;
                this.type = type;
                this.name = name;
            }

            /// <summary>
            /// Kernel mode: the handle string and all three callbacks are required, because every
            /// operation forwards to them.
            /// </summary>
            public FileHandle(string handle, EResourceAccess access, WriteDelegate write, ReadDelegate read, DisposeDelegate disposer, EResourceType type, LumosResourceMetadata name)
            {
                if(handle == null)
                    throw new ArgumentNullException("handle");
                if(write == null)
                    throw new ArgumentNullException("write");
                if(read == null)
                    throw new ArgumentNullException("read");
                if(disposer == null)
                    throw new ArgumentNullException("disposer");
                
                this.handle = handle;
                this.access = access;
                writer = write;
                reader = read;
                this.disposer = disposer;
                this.type = type;
                this.name = name;
            }

            #region IFileHandle Members

            public EResourceType Type { get{ return type; } }

            public LumosResourceMetadata Name { get{ return name; } }

            public string Handle { get{ return handle; } }

            public EResourceAccess Access { get{ return access; } }

            /// <summary>
            /// Allowed only on handles opened with WRITE access; anything else throws
            /// InvalidOperationException.
            /// </summary>
            public void Write(byte[] data)
            {
                if(Access == EResourceAccess.WRITE)
                {
                    if(stream != null)
                        stream.Write(data, 0, data.Length);
                    else
                        writer(data, Handle);
                }
                else
                    throw new InvalidOperationException();
            }

            /// <summary>
            /// Allowed only on handles opened with Read access.
            /// </summary>
            public byte[] Read(int length)
            {
                if(Access == EResourceAccess.Read)
                {
                    if(stream != null)
                    {
                        // Makes one read call of at most length bytes and trims the array to what
                        // arrived. For example, asking for 4096 with 1000 bytes left returns 1000
                        // bytes, and at the end of the stream it returns an empty array.
                        var bytes = new byte[length];
                        length = stream.Read(bytes, 0, bytes.Length);
                        if(length != bytes.Length)
                            Array.Resize(ref bytes, length);
                        return bytes;
                    }
                    // In kernel mode the result is whatever the callback returns, which is null
                    // when the kernel has disconnected.
                    return reader(length, Handle);
                }
                else
                    throw new InvalidOperationException();
            }

            /// <summary>
            /// Local mode releases the file stream; kernel mode asks the kernel to close its
            /// handle.
            /// </summary>
            public void Dispose()
            {
                if(stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
                else
                    disposer(Handle);
            }

            #endregion

            public override string ToString()
            {
                // Assumes Name is set; a handle built with null metadata would throw here.
                return "FH: " + Name.Name;
            }

            #region Nested Type: DisposeDelegate

            public delegate void DisposeDelegate(string handle);

            #endregion

            #region Nested Type: ReadDelegate

            public delegate byte[] ReadDelegate(int length, string handle);

            #endregion

            #region Nested Type: WriteDelegate

            public delegate void WriteDelegate(byte[] data, string handle);

            #endregion
        }

        #region IManager Members

        /// <summary>
        /// The manager registers as an assembly listener before the base initialization runs.
        /// </summary>
        void IManager.initialize()
        {
            AssemblyManager.getInstance().registerAssemblyListener(this);
            initializeManager();
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        /// <summary>
        /// A new list is built on each access; AssemblyManager is needed because initialize
        /// registers with it.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                var types = new List<Type>();
                types.Add(typeof(GuiRunManager));
                types.Add(typeof(AssemblyManager));
                return types.AsReadOnly();
            }
        }

        bool IManager.IsInitialized
        {
            get{ return IsInitialized; }
        }

        #endregion
    }
}
