using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.AssemblyScan
{
    /// <summary>
    /// Keeps the program's and the plug-ins' assemblies, tells each listener about the types it listens for
    /// (a listener registered later is told about the types already known) and resolves registered assemblies by name.
    /// </summary>
    public abstract class AbstractAssemblyManager : AbstractManagerAndService
    {
        private sealed class Entry
        {
            public Assembly Assembly;
            public byte[] Raw;
            public EAssemblyType Type;
            public Type[] Types;
        }

        private readonly object sync = new object();
        private readonly List<Entry> assemblies = new List<Entry>();
        private readonly List<IAssemblyListener> listeners = new List<IAssemblyListener>();

        protected AbstractAssemblyManager()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
                registerAssembly(entry, null, EAssemblyType.INTERNAL, false);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (!a.IsDynamic && !a.GlobalAssemblyCache)
                    registerAssembly(a, null, EAssemblyType.INTERNAL, false);
        }

        /// <summary>Loads and registers the assemblies (*.dll, *.exe) of the program folder and of the plug-in folder, then starts the service.</summary>
        public void startManager(string startupPath, string pluginPath)
        {
            LoadFolder(startupPath, EAssemblyType.INTERNAL);
            if (!string.Equals(startupPath, pluginPath, StringComparison.OrdinalIgnoreCase))
                LoadFolder(pluginPath, EAssemblyType.PLUGIN);
            startService();
        }

        private void LoadFolder(string path, EAssemblyType type)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;
            foreach (string file in Directory.GetFiles(path, "*.dll").Concat(Directory.GetFiles(path, "*.exe")).OrderBy(c => c, StringComparer.Ordinal))
            {
                Assembly a;
                try
                {
                    a = Assembly.LoadFrom(file);
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException)
                {
                    log.Debug("Skipping {0}: {1}", file, e.Message);
                    continue;
                }
                registerAssembly(a, null, type, false);
            }
        }

        /// <summary>
        /// Registers <paramref name="assembly"/> and tells the listeners about its types.
        /// </summary>
        /// <param name="raw">the bytes it was loaded from, if it was loaded from memory (needed to resolve it by name)</param>
        /// <param name="replace">true to register it again (listeners are told about its types again) if it is already registered</param>
        /// <returns>false if it was already registered and not replaced</returns>
        public bool registerAssembly(Assembly assembly, byte[] raw, EAssemblyType type, bool replace)
        {
            Entry entry;
            IAssemblyListener[] currentListeners;
            lock (sync)
            {
                Entry existing = assemblies.FirstOrDefault(c => c.Assembly == assembly);
                if (existing != null)
                {
                    if (!replace)
                        return false;
                    assemblies.Remove(existing);
                }
                entry = new Entry { Assembly = assembly, Raw = raw, Type = type, Types = GetLoadableTypes(assembly) };
                assemblies.Add(entry);
                currentListeners = listeners.ToArray();
            }
            foreach (IAssemblyListener l in currentListeners)
                Inform(l, entry);
            return true;
        }

        /// <summary>Removes <paramref name="assembly"/>; the listeners are told that its types are gone.</summary>
        public bool deregisterAssembly(Assembly assembly, bool keepListenersUninformed)
        {
            Entry entry;
            IAssemblyListener[] currentListeners;
            lock (sync)
            {
                entry = assemblies.FirstOrDefault(c => c.Assembly == assembly);
                if (entry == null)
                    return false;
                assemblies.Remove(entry);
                currentListeners = listeners.ToArray();
            }
            if (!keepListenersUninformed)
                foreach (IAssemblyListener l in currentListeners)
                    foreach (Type t in MatchingTypes(l, entry))
                        Call(() => l.typeRemoved(t, entry.Type), l, t);
            return true;
        }

        public IEnumerable<Assembly> getAssemblys(EAssemblyType type)
        {
            lock (sync)
                return assemblies.Where(c => c.Type == type).Select(c => c.Assembly).ToList();
        }

        public IEnumerable<Assembly> Assemblies
        {
            get { lock (sync) return assemblies.Select(c => c.Assembly).ToList(); }
        }

        /// <summary>Adds a listener and tells it at once about the matching types of the assemblies registered so far.</summary>
        public void registerAssemblyListener(IAssemblyListener listener)
        {
            Entry[] current;
            lock (sync)
            {
                if (listeners.Contains(listener))
                    return;
                listeners.Add(listener);
                current = assemblies.ToArray();
            }
            foreach (Entry e in current)
                Inform(listener, e);
        }

        public void deregisterAssemblyListener(IAssemblyListener listener)
        {
            lock (sync)
                listeners.Remove(listener);
        }

        private void Inform(IAssemblyListener l, Entry e)
        {
            foreach (Type t in MatchingTypes(l, e))
                Call(() => l.scanNewType(t, e.Type), l, t);
        }

        private void Call(Action a, IAssemblyListener l, Type t)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                log.Error("Assembly listener {0} failed on type {1}: {2}", ex, l.GetType().Name, t.FullName, ex.Message);
            }
        }

        private static IEnumerable<Type> MatchingTypes(IAssemblyListener l, Entry e)
        {
            Type[] listening = l.ListeningTypes ?? new Type[0];
            return e.Types.Where(t => listening.Any(lt => lt != t && IsAssignable(lt, t))).ToList();
        }

        /// <summary>A type that can't be loaded (it names a type of an assembly this runtime lacks, e.g. WPF under Mono) matches nothing.</summary>
        private static bool IsAssignable(Type listening, Type t)
        {
            try
            {
                return listening.IsAssignableFrom(t);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private Type[] GetLoadableTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                log.Debug("Not all types of {0} could be loaded", a.FullName);
                return e.Types.Where(c => c != null).ToArray();
            }
            catch (Exception e)
            {
                log.Debug("Types of {0} could not be read: {1}", a.FullName, e.Message);
                return new Type[0];
            }
        }

        /// <summary>Resolves an assembly by name among the registered ones (e.g. those loaded from memory).</summary>
        protected Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            lock (sync)
            {
                Entry e = assemblies.FirstOrDefault(c => c.Assembly.FullName == args.Name)
                          ?? assemblies.FirstOrDefault(c => string.Equals(c.Assembly.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase));
                return e == null ? null : e.Assembly;
            }
        }
    }
}
