/*
 * Types arrive through the IAssemblyListener members into knownTypes, so they must be scanned
 * before startManager runs; types scanned later are only picked up by a later start. startManager
 * turns the types into instances through getInstance, orders managers and then services with
 * SortByDependencies, publishes both lists, initializes managers, starts services, then calls
 * StartupFinished and switches RunLevel to RUNNING. stopManager reads the same published lists and
 * walks them backwards. The lists are replaced under a lock rather than edited, so readers hold a
 * stable view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.AssemblyScan;
using org.symefen.lumos.Kernel.Exceptions;

namespace org.symefen.lumos.Kernel.Run
{
    /// <summary>
    /// Finds the manager and service singletons (as an assembly listener), orders them by their declared
    /// dependencies, initializes the managers, then starts the services, and shuts them down in reverse order.
    /// </summary>
    public abstract class AbstractRunManager<TManager, TService> : IAssemblyListener
        where TManager : class, IManager
        where TService : class, IService
    {
        public const string START_PARAM_HIDDEN = "-hidden";
        public const string START_PARAM_NONETWORK = "-nonetwork";
        public const string START_PARAM_MINIMIZED = "-minimized";
        public const string START_PARAM_DEBUG = "-debug";

        protected readonly ILumosLog log;

        /// <summary>
        /// Guards knownTypes and the replacement of the managers and services lists;
        /// startParameters and the flag properties are not set under it.
        /// </summary>
        private readonly object sync = new object();
        private readonly List<Type> knownTypes = new List<Type>();
        private List<TManager> managers = new List<TManager>();
        private List<IService> services = new List<IService>();
        private string[] startParameters = new string[0];

        protected AbstractRunManager()
        {
            log = LumosLogger.getInstance(GetType());
            RunLevel = ERunLevel.SYSTEM;
            // GetEntryAssembly is null when the process was started from unmanaged code, so the
            // run manager's own assembly is read instead.
            Assembly main = Assembly.GetEntryAssembly() ?? GetType().Assembly;
            BuildDate = ReadBuildDate(main);
            // GIT_COMMIT falls back to "unknown" when the assembly has no "GitCommit" metadata
            // entry.
            GIT_COMMIT = main.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false).OfType<AssemblyMetadataAttribute>()
                .Where(c => c.Key == "GitCommit").Select(c => c.Value).FirstOrDefault() ?? "unknown";
        }

        /// <summary>Folder of the program that is run.</summary>
        public static string StartupPath
        {
            get
            {
                Assembly main = Assembly.GetEntryAssembly();
                // Location is empty for assemblies loaded from bytes; the app domain base
                // directory is used then.
                if (main != null && !string.IsNullOrEmpty(main.Location))
                    return Path.GetDirectoryName(main.Location);
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public DateTime? BuildDate { get; private set; }

        public string GIT_COMMIT { get; private set; }

        public ERunLevel RunLevel { get; private set; }

        public bool AllManagersAndServicesStarted { get; private set; }

        public bool IsInitialized { get; private set; }

        public virtual string ManagerName
        {
            get { return GetType().Name; }
        }

        public bool NoNetwork { get; protected set; }

        public bool IsDebug { get; protected set; }

        public ReadOnlyCollection<string> StartParameters
        {
            get { return Array.AsReadOnly(startParameters); }
        }

        public abstract LumosSystemInfo SystemInfo { get; }

        public event EventHandler<RunEventArgs<TManager>> ManagerStarting;
        public event EventHandler<RunEventArgs<TService>> ServiceStarting;

        /// <summary>The managers in initialization order.</summary>
        public ReadOnlyCollection<TManager> Managers
        {
            // Returns a read-only view of the list that is current at the call. Because
            // startManager replaces the list instead of filling it, a view taken before the start
            // keeps showing the old, empty list.
            get { lock (sync) return managers.AsReadOnly(); }
        }

        /// <summary>The services in start order.</summary>
        public ReadOnlyCollection<IService> Services
        {
            get { lock (sync) return services.AsReadOnly(); }
        }

        public virtual void ParseRunParameters(params string[] parameters)
        {
            // The array is copied so later changes to the caller's array do not reach
            // StartParameters. The matching ignores case, so "-NoNetwork" counts. An attached
            // debugger also turns IsDebug on.
            startParameters = (parameters ?? new string[0]).ToArray();
            NoNetwork = startParameters.Any(c => string.Equals(c, START_PARAM_NONETWORK, StringComparison.OrdinalIgnoreCase));
            IsDebug = System.Diagnostics.Debugger.IsAttached || startParameters.Any(c => string.Equals(c, START_PARAM_DEBUG, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Initializes all managers (dependencies first), then starts all services.
        /// </summary>
        /// <returns>false if the order could not be found or a manager or service failed</returns>
        protected bool startManager()
        {
            RunLevel = ERunLevel.SYSTEM;
            List<TManager> sortedManagers;
            List<IService> sortedServices;
            try
            {
                List<object> instances = CreateInstances();
                sortedManagers = SortByDependencies(instances.OfType<TManager>(), m => m.ManagerDependencies, "manager");
                // Managers that are also services come first, in manager order, followed by the
                // other services. Distinct drops the second copy of an object that is both a
                // manager and a service.
                List<IService> serviceCandidates = sortedManagers.OfType<IService>().Concat(instances.OfType<IService>()).Distinct().ToList();
                // Every created instance's type counts, so a service may depend on a type that is
                // only a manager without that being reported as unknown.
                var satisfied = new HashSet<Type>(instances.Select(c => c.GetType()));
                sortedServices = SortByDependencies(serviceCandidates, s => s.ServiceDependencies, "service", satisfied);
            }
            catch (LumosException e)
            {
                // Reached on a cycle or an unknown dependency, before anything has been
                // initialized.
                log.Fatal("Unable to start: {0}", e, e.Message);
                return false;
            }
            lock (sync)
            {
                // Published before initialization, so Managers and Services show the full order
                // even if a later step fails, and stopManager walks these same lists.
                managers = sortedManagers;
                services = sortedServices;
            }

            for (int i = 0; i < sortedManagers.Count; i++)
            {
                TManager m = sortedManagers[i];
                // Raised before initialize, with a 0-based position; for example, the third of
                // five managers gives Index 2 and Total 5.
                ManagerStarting?.Invoke(this, new RunEventArgs<TManager>(m, i, sortedManagers.Count));
                try
                {
                    log.Debug("Initializing manager {0}", m.ManagerName);
                    // The run manager can be one of its own managers; in that case its flag is set
                    // before its initialize runs.
                    if (ReferenceEquals(m, this))
                        IsInitialized = true;
                    m.initialize();
                }
                catch (Exception e)
                {
                    log.Fatal("Unable to initialize manager {0}: {1}", e, m.ManagerName, e.Message);
                    // Stops at the first failure. The later managers stay uninitialized, no
                    // service starts, and RunLevel stays SYSTEM.
                    return false;
                }
            }

            // Event positions count only TService instances. For example, with services [A as
            // TService, B as IService only, C as TService], A gets Index 0 and Total 2, B gets no
            // event, and C gets Index 1 and Total 2.
            List<TService> eventServices = sortedServices.OfType<TService>().ToList();
            foreach (IService s in sortedServices)
            {
                TService ts = s as TService;
                if (ts != null)
                    ServiceStarting?.Invoke(this, new RunEventArgs<TService>(ts, eventServices.IndexOf(ts), eventServices.Count));
                try
                {
                    log.Debug("Starting service {0}", s.ServiceName);
                    s.startService();
                }
                catch (Exception e)
                {
                    log.Fatal("Unable to start service {0}: {1}", e, s.ServiceName, e.Message);
                    return false;
                }
            }

            AllManagersAndServicesStarted = true;
            RunLevel = ERunLevel.RUNNING;
            // Runs in manager order, and only on managers derived from AbstractManagerAndService.
            // A failure is logged but does not stop the others or change the result.
            DoManagerTopDown(m =>
            {
                var ms = m as AbstractManagerAndService;
                if (ms != null)
                {
                    try
                    {
                        ms.StartupFinished();
                    }
                    catch (Exception e)
                    {
                        log.Error("StartupFinished of {0} failed: {1}", e, m.ManagerName, e.Message);
                    }
                }
                return true;
            });
            return true;
        }

        /// <summary>
        /// Stops the services, then shuts the managers down, both in reverse start order.
        /// </summary>
        /// <param name="throwOnError">true to pass the first error on, false to log it and go on</param>
        protected void stopManager(bool throwOnError)
        {
            // SHUTDOWN is set before the hook, so code run from the hook already sees it.
            RunLevel = ERunLevel.SHUTDOWN;
            beforeServiceShutdownHook();
            List<IService> toStop;
            List<TManager> toShutdown;
            lock (sync)
            {
                // Reversed snapshots are taken under the lock; for example, start order A, B, C
                // stops C, then B, then A.
                toStop = services.AsEnumerable().Reverse().ToList();
                toShutdown = managers.AsEnumerable().Reverse().ToList();
            }
            foreach (IService s in toStop)
            {
                try
                {
                    // Services that never started, such as after a failed start, are skipped.
                    // Managers below are shut down without a similar check.
                    if (s.IsStarted)
                        s.stopService();
                }
                catch (Exception e)
                {
                    log.Error("Unable to stop service {0}: {1}", e, s.ServiceName, e.Message);
                    // With throwOnError, the first failure ends the whole shutdown: later services
                    // and all managers are left untouched, and the flags at the end are not reset.
                    if (throwOnError) throw;
                }
            }
            foreach (TManager m in toShutdown)
            {
                try
                {
                    m.shutdown();
                }
                catch (Exception e)
                {
                    log.Error("Unable to shut down manager {0}: {1}", e, m.ManagerName, e.Message);
                    if (throwOnError) throw;
                }
            }
            IsInitialized = false;
            AllManagersAndServicesStarted = false;
        }

        protected virtual void beforeServiceShutdownHook()
        {
        }

        /// <summary>Calls <paramref name="action"/> for each manager in initialization order until it returns false.</summary>
        public void DoManagerTopDown(Func<TManager, bool> action)
        {
            // The read-only view is taken under the lock, but the loop itself runs without it.
            foreach (TManager m in Managers)
                if (!action(m))
                    return;
        }

        /// <summary>Calls <paramref name="action"/> for each manager in reverse initialization order until it returns false.</summary>
        public void DoManagerButtomUp(Func<TManager, bool> action)
        {
            // LINQ's Reverse buffers all elements before yielding the first one.
            foreach (TManager m in Managers.Reverse())
                if (!action(m))
                    return;
        }

        /// <summary>
        /// Creates one object per known type by calling its public static parameterless getInstance
        /// through reflection; types that fail or lack the method are logged and left out.
        /// </summary>
        private List<object> CreateInstances()
        {
            Type[] types;
            lock (sync)
                types = knownTypes.ToArray();
            var result = new List<object>();
            // Sorting by full name makes the result independent of scan order. Because
            // SortByDependencies keeps this order between unrelated items, the start order is
            // repeatable.
            foreach (Type t in types.OrderBy(c => c.FullName, StringComparer.Ordinal))
            {
                object instance;
                try
                {
                    MethodInfo getInstance = t.GetMethod("getInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                    if (getInstance == null)
                    {
                        log.Warn("{0} has no public static getInstance() and is not started", t.FullName);
                        continue;
                    }
                    instance = getInstance.Invoke(null, null);
                }
                catch (Exception e) when (e is TargetInvocationException || e is TypeLoadException || e is TypeInitializationException || e is System.IO.FileNotFoundException)
                {
                    // Left out; a manager that depends on it is then reported as depending on an unknown one.
                    Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    log.Error("Unable to get the instance of {0}, it is not started: {1}", cause, t.FullName, cause.Message);
                    continue;
                }
                // A null result is skipped. Two types that return the same object, compared with
                // Equals, yield only one entry.
                if (instance != null && !result.Contains(instance))
                    result.Add(instance);
            }
            return result;
        }

        /// <summary>
        /// Orders <paramref name="items"/> so that each comes after its dependencies; items without a mutual
        /// dependency keep their given order.
        /// </summary>
        /// <exception cref="LumosException">on a dependency cycle or a dependency that is not in the list</exception>
        protected static List<T> SortByDependencies<T>(IEnumerable<T> items, Func<T, IEnumerable<Type>> dependencies, string kind, ICollection<Type> satisfiedElsewhere = null)
        {
            List<T> list = items.ToList();
            var byType = new Dictionary<Type, T>();
            // Keyed by exact runtime type; if two items share a type, the later one wins.
            foreach (T item in list)
                byType[item.GetType()] = item;

            var deps = new Dictionary<T, List<T>>();
            foreach (T item in list)
            {
                var d = new List<T>();
                foreach (Type dt in dependencies(item) ?? Enumerable.Empty<Type>())
                {
                    T dep;
                    // The exact type is tried first, then the first item that is an instance of
                    // the dependency type, so a dependency may name an interface or a base class.
                    // A dependency that resolves to the item itself is ignored.
                    if (byType.TryGetValue(dt, out dep) || (dep = list.FirstOrDefault(c => dt.IsInstanceOfType(c))) != null)
                    {
                        if (!ReferenceEquals(dep, item))
                            d.Add(dep);
                    }
                    else if (satisfiedElsewhere == null || !satisfiedElsewhere.Any(dt.IsAssignableFrom))
                        throw new LumosException(string.Format("The {0} {1} depends on {2}, which is unknown", kind, item.GetType().FullName, dt.FullName));
                }
                deps[item] = d;
            }

            var result = new List<T>();
            // Depth-first search that adds an item only after all its dependencies (post-order).
            // For example, with [A, B, C] and A depending on B, visiting A visits B first, giving
            // [B, A, C].
            var state = new Dictionary<T, int>(); // 1 = visiting, 2 = done
            var path = new List<T>();
            Action<T> visit = null;
            visit = item =>
            {
                int s;
                state.TryGetValue(item, out s);
                if (s == 2) return;
                if (s == 1)
                {
                    // The path holds the chain being visited. For example, with A depending on B
                    // and B on A, the path is [A, B] when A is reached again, and the message
                    // reads "A -> B -> A".
                    var cycle = path.Skip(path.IndexOf(item)).Concat(new[] { item }).Select(c => c.GetType().Name);
                    throw new LumosException(string.Format("Cyclic {0} dependency: {1}", kind, string.Join(" -> ", cycle)));
                }
                state[item] = 1;
                path.Add(item);
                foreach (T dep in deps[item])
                    visit(dep);
                path.RemoveAt(path.Count - 1);
                state[item] = 2;
                result.Add(item);
            };
            foreach (T item in list)
                visit(item);
            return result;
        }

        private static DateTime? ReadBuildDate(Assembly a)
        {
            string value = a.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false).OfType<AssemblyMetadataAttribute>()
                .Where(c => c.Key == "BuildDate").Select(c => c.Value).FirstOrDefault();
            DateTime d;
            // A value without a zone is taken as UTC, and the result has Kind Utc. A missing or
            // unparsable value gives null.
            if (value != null && DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out d))
                return d;
            return null;
        }

        #region IAssemblyListener
        Type[] IAssemblyListener.ListeningTypes
        {
            // Both type parameters are reported, so the scanner offers types that implement either
            // one.
            get { return new[] { typeof(TManager), typeof(TService) }; }
        }

        void IAssemblyListener.scanNewType(Type t, EAssemblyType type)
        {
            // Only concrete, closed classes are kept, because only they can provide an instance.
            // Repeated scans of the same type add it once.
            if (!t.IsClass || t.IsAbstract || t.ContainsGenericParameters)
                return;
            lock (sync)
                if (!knownTypes.Contains(t))
                    knownTypes.Add(t);
        }

        void IAssemblyListener.typeRemoved(Type t, EAssemblyType type)
        {
            // Affects only the next CreateInstances; an instance already started stays in Managers
            // or Services.
            lock (sync)
                knownTypes.Remove(t);
        }
        #endregion
    }
}
