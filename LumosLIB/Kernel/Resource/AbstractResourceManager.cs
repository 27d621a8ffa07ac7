/*
 * Serves named data by asking registered resource providers first and embedded bundles second, and
 * leaves storage-specific work (typed resources, saving, diffs, file handles) to subclasses
 * through the abstract members. Providers come in through the assembly scan or
 * registerResourceProvider and are dropped again when their type is removed; every reader works on
 * a snapshot taken under a lock. Binary file access is handle-based: openBinaryFileHandle stores
 * the subclass's handle under its string, readData and writeData look it up, and
 * closeBinaryFileHandle removes and disposes it. Log files are listed from the folders of the
 * log4net file appenders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using org.symefen.lumos.Kernel.Resource.Provider;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>
    /// Common part of the resource managers: named data from registered providers and embedded bundles, open file
    /// handles by handle string, the local log files, and the entry points that call the storage specific parts.
    /// </summary>
    public abstract class AbstractResourceManager : AbstractManagerAndService, IResourceManager, org.symefen.lumos.Kernel.AssemblyScan.IAssemblyListener
    {
        public const string FILE_EXTENSION_ICON_PREFIX_SMALL = "fileext_small_";
        public const string FILE_EXTENSION_ICON_PREFIX_LARGE = "fileext_large_";

        /// <summary>Names of log files ("*.log", also rolled ones such as "x.log.1").</summary>
        public static readonly Regex LOG_FILE_REGEX = new Regex(@"\.log(\.\d+)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Guarded by locking the list itself; read it through ResourceProviders, which returns a
        /// copy.
        /// </summary>
        private readonly List<IResourceProvider> providers = new List<IResourceProvider>();
        /// <summary>
        /// Open handles keyed by their handle string; the concurrent dictionary lets open, read,
        /// write and close run in parallel without a lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, IFileHandle> handles = new ConcurrentDictionary<string, IFileHandle>();

        /// <summary>
        /// May be null; the readers here treat null as no bundles.
        /// </summary>
        protected abstract IEnumerable<ResourceBundleBag> ResourceBundles { get; }
        protected abstract string StartupPath { get; }
        /// <summary>
        /// 128 KiB, that is 131072 bytes, unless a subclass overrides it.
        /// </summary>
        public virtual int FileHandleBlocksize { get { return 128 * 1024; } }

        protected abstract IFileHandle openReadFileHandle(EResourceType type, LumosResourceMetadata name);
        protected abstract IFileHandle openWriteFileHandle(EResourceType type, LumosResourceMetadata name);
        protected abstract string saveResourceInternal(EResourceType type, LumosResource data);
        protected abstract bool saveResourceInternal(EResourceDataType type, string name, byte[] data);
        protected abstract IEnumerable<LumosDataMetadata> diffResourcesInternal(EResourceDataType type, bool compareContent);

        public abstract LumosResource loadResource(EResourceAccess access, EResourceType type, ELoadFlags flags, LumosResourceMetadata name);
        public abstract bool existsResource(EResourceType type, LumosResourceMetadata name);
        public abstract ReadOnlyCollection<LumosResourceMetadata> allResources(EResourceType type);
        public abstract bool deleteResourceReference(EResourceDataType type, string name);

        Type[] org.symefen.lumos.Kernel.AssemblyScan.IAssemblyListener.ListeningTypes
        {
            // Tells the assembly scan which type this manager listens for.
            get { return new[] { typeof(IResourceProvider) }; }
        }

        /// <summary>A resource provider found in an assembly (a class with a parameterless constructor) is registered.</summary>
        void org.symefen.lumos.Kernel.AssemblyScan.IAssemblyListener.scanNewType(Type t, org.symefen.lumos.Kernel.AssemblyScan.EAssemblyType type)
        {
            // Interfaces, abstract classes and types without a public parameterless constructor
            // are skipped, because Activator.CreateInstance needs such a constructor.
            if (!t.IsClass || t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null)
                return;
            try
            {
                // A failing constructor or cast is logged as a warning and does not stop the scan;
                // a provider whose Name is already registered is dropped by
                // registerResourceProvider.
                registerResourceProvider((IResourceProvider)Activator.CreateInstance(t));
            }
            catch (Exception e)
            {
                log.Warn("Unable to create resource provider {0}: {1}", t.FullName, e.Message);
            }
        }

        void org.symefen.lumos.Kernel.AssemblyScan.IAssemblyListener.typeRemoved(Type t, org.symefen.lumos.Kernel.AssemblyScan.EAssemblyType type)
        {
            // Removes each provider whose exact runtime type is t; instances of subclasses stay
            // registered.
            lock (providers)
                providers.RemoveAll(c => c.GetType() == t);
        }

        public void registerResourceProvider(IResourceProvider provider)
        {
            // Provider names must be unique: a later provider with a Name already present is
            // ignored without notice, so the first one registered wins.
            lock (providers)
                if (!providers.Any(c => c.Name == provider.Name))
                    providers.Add(provider);
        }

        protected IEnumerable<IResourceProvider> ResourceProviders
        {
            // Copies the list under the lock, so a caller's loop is not broken by a registration
            // or removal running at the same time.
            get { lock (providers) return providers.ToArray(); }
        }

        public LumosResource loadResource(EResourceAccess access, EResourceType type, LumosResourceMetadata name)
        {
            // Delegates with ELoadFlags.NONE.
            return loadResource(access, type, ELoadFlags.NONE, name);
        }

        public string saveResource(EResourceType type, LumosResource data)
        {
            // Null data is rejected here, before the subclass sees it.
            if (data == null) throw new ArgumentNullException("data");
            return saveResourceInternal(type, data);
        }

        public byte[] loadResource(EResourceDataType type, string name)
        {
            return loadResourceInternal(type, name);
        }

        /// <summary>A log file of this program (source GUI) is read from its path; anything else as <see cref="loadResource(EResourceDataType, string)"/>.</summary>
        public virtual byte[] loadResource(EResourceDataType type, EResourceSource source, string name)
        {
            // Only for GUI log files that exist on this machine: name is taken as a file path and
            // read whole, and FileShare.ReadWrite lets the file open while the logger is still
            // writing to it.
            if (type == EResourceDataType.LOG && source == EResourceSource.GUI && File.Exists(name))
            {
                using (var fs = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var ms = new MemoryStream())
                {
                    fs.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            return loadResource(type, name);
        }

        /// <summary>The data from the first provider or bundle that has it, or null.</summary>
        protected virtual byte[] loadResourceInternal(EResourceDataType type, string name)
        {
            // Providers are asked first, in registration order, then bundles, and the first hit
            // wins, so a provider takes precedence over a bundled resource of the same name. If
            // that provider then loads null, null is returned without trying the rest.
            foreach (IResourceProvider p in ResourceProviders)
                if (p.existsResource(type, name))
                    return p.loadResource(type, name);
            // Bundles are searched by name only; the type is not passed to them.
            foreach (ResourceBundleBag b in ResourceBundles ?? Enumerable.Empty<ResourceBundleBag>())
            {
                byte[] data = b.GetData(name);
                if (data != null)
                    return data;
            }
            return null;
        }

        public bool saveResource(EResourceDataType type, string name, byte[] data)
        {
            return saveResourceInternal(type, name, data);
        }

        public bool existsResource(EResourceDataType type, string name)
        {
            return existsResourceInternal(type, name);
        }

        protected virtual bool existsResourceInternal(EResourceDataType type, string name)
        {
            // True if any provider or bundle has the name, checked in the same order as loading.
            return ResourceProviders.Any(p => p.existsResource(type, name))
                   || (ResourceBundles ?? Enumerable.Empty<ResourceBundleBag>()).Any(b => b.Contains(name));
        }

        public virtual ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type)
        {
            var result = new List<LumosDataMetadata>();
            // For LOG the local log files come first, followed by each provider's list; a provider
            // returning null adds nothing, and duplicates across sources are kept.
            if (type == EResourceDataType.LOG)
                result.AddRange(allLogfiles());
            foreach (IResourceProvider p in ResourceProviders)
                result.AddRange(p.allResources(type) ?? new ReadOnlyCollection<LumosDataMetadata>(new LumosDataMetadata[0]));
            return result.AsReadOnly();
        }

        public IEnumerable<LumosDataMetadata> diffResources(EResourceDataType type, bool compareContent)
        {
            return diffResourcesInternal(type, compareContent);
        }

        /// <summary>The log files in the folders of this process's file log appenders.</summary>
        protected virtual IEnumerable<LumosDataMetadata> allLogfiles()
        {
            // Collects the distinct, existing folders of all file appenders in the default log4net
            // repository.
            var dirs = log4net.LogManager.GetRepository().GetAppenders().OfType<log4net.Appender.FileAppender>()
                .Where(c => !string.IsNullOrEmpty(c.File)).Select(c => Path.GetDirectoryName(c.File))
                .Distinct().Where(Directory.Exists);
            // Takes every file in those folders whose name ends in .log or .log.N, e.g. app.log
            // and app.log.3 but not app.log.bak, with its last write time as ChangeDate.
            return dirs.SelectMany(Directory.GetFiles).Where(c => LOG_FILE_REGEX.IsMatch(c)).Distinct()
                .Select(c => new LumosDataMetadata(c) { ChangeDate = File.GetLastWriteTime(c) }).ToList();
        }

        public string getTempResourceFilename()
        {
            // A GUID in "N" format (32 hex digits, no dashes) makes the name unique, giving "tmp_"
            // plus 32 hex digits plus ".tmp".
            return "tmp_" + Guid.NewGuid().ToString("N") + ".tmp";
        }

        public virtual string getTempResourceFilepath()
        {
            // Only builds a path in the system temp folder; no file is created.
            return Path.Combine(Path.GetTempPath(), getTempResourceFilename());
        }

        public string openBinaryFileHandle(EResourceAccess access, EResourceType type, LumosResourceMetadata name)
        {
            // WRITE or CREATE among the access flags opens for writing, anything else for reading;
            // a null handle from the subclass is passed on as null and not stored.
            IFileHandle h = (access & (EResourceAccess.WRITE | EResourceAccess.CREATE)) != 0 ? openWriteFileHandle(type, name) : openReadFileHandle(type, name);
            if (h == null)
                return null;
            // Indexer assignment replaces any entry with the same handle string instead of
            // throwing.
            handles[h.Handle] = h;
            return h.Handle;
        }

        private IFileHandle GetHandle(string handle)
        {
            IFileHandle h;
            // A null or unknown handle, e.g. one already closed, throws ArgumentException for both
            // reading and writing.
            if (handle == null || !handles.TryGetValue(handle, out h))
                throw new ArgumentException("Unknown file handle: " + handle);
            return h;
        }

        public byte[] readData(int length, string handle)
        {
            return GetHandle(handle).Read(length);
        }

        public void writeData(byte[] data, string handle)
        {
            GetHandle(handle).Write(data);
        }

        public void closeBinaryFileHandle(string handle)
        {
            IFileHandle h;
            // Null and unknown handles are ignored, so closing twice is harmless; TryRemove lets
            // only one of two concurrent callers dispose the handle.
            if (handle != null && handles.TryRemove(handle, out h))
                h.Dispose();
        }
    }
}
