/*
 * Common base for manager and service singletons. It gives each a logger named after its concrete
 * type, keeps the initialized and started flags through the protected and virtual lifecycle
 * methods, and keeps the object alive for .NET remoting.
 */
using System;
using LumosLIB.Kernel.Log;

namespace org.symefen.lumos.Kernel.Run
{
    /// <summary>
    /// Base of the managers and services. Remote objects: they live as long as the process.
    /// </summary>
    public abstract class AbstractManagerAndService : MarshalByRefObject
    {
        protected readonly ILumosLog log;

        protected AbstractManagerAndService()
        {
            log = LumosLogger.getInstance(GetType());
        }

        public bool IsInitialized { get; private set; }

        public bool IsStarted { get; private set; }

        public virtual string ManagerName
        {
            get { return GetType().Name; }
        }

        public virtual string ServiceName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// This only sets the flag and logs, so a derived class has to call it itself once its own
        /// setup has succeeded.
        /// </summary>
        protected void initializeManager()
        {
            IsInitialized = true;
            log.Debug("{0} initialized", ManagerName);
        }

        protected void shutdownManager()
        {
            IsInitialized = false;
            log.Debug("{0} shut down", ManagerName);
        }

        /// <summary>
        /// Overrides should call this base, because the run manager's stopManager stops only
        /// services whose IsStarted is true.
        /// </summary>
        public virtual void startService()
        {
            IsStarted = true;
            log.Debug("{0} started", ServiceName);
        }

        public virtual void stopService()
        {
            IsStarted = false;
            log.Debug("{0} stopped", ServiceName);
        }

        /// <summary>Called by the run manager once every manager and service started.</summary>
        public virtual void StartupFinished()
        {
        }

        public override object InitializeLifetimeService()
        {
            // A null lease tells .NET remoting never to expire this object, so it stays reachable
            // as long as the process runs.
            return null;
        }
    }
}
