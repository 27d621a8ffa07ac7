using System;
using System.Collections.ObjectModel;

namespace org.symefen.lumos.Kernel.Run
{
    /// <summary>
    /// A singleton (public static getInstance()) that the run manager initializes after the managers it depends on.
    /// </summary>
    public interface IManager
    {
        void initialize();
        void shutdown();
        /// <summary>The manager types that must be initialized before this one.</summary>
        ReadOnlyCollection<Type> ManagerDependencies { get; }
        bool IsInitialized { get; }
        string ManagerName { get; }
    }

    /// <summary>
    /// A service, started by the run manager after all managers were initialized and after the services it depends on.
    /// </summary>
    public interface IService
    {
        void startService();
        void stopService();
        /// <summary>The service types that must be started before this one.</summary>
        ReadOnlyCollection<Type> ServiceDependencies { get; }
        string ServiceName { get; }
        bool IsStarted { get; }
    }

    public enum ERunLevel
    {
        /// <summary>Managers and services are starting.</summary>
        SYSTEM,
        /// <summary>Everything started.</summary>
        RUNNING,
        /// <summary>Shutting down.</summary>
        SHUTDOWN
    }

    public class RunEventArgs<T> : EventArgs
    {
        public RunEventArgs(T instance, int index, int total)
        {
            Instance = instance;
            Index = index;
            Total = total;
        }

        public T Instance { get; private set; }
        /// <summary>Position (0-based) of the instance in the start order.</summary>
        public int Index { get; private set; }
        /// <summary>Number of instances that are started in this phase.</summary>
        public int Total { get; private set; }
    }
}
