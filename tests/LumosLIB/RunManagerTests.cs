/*
 * Runs small test managers and services through a run manager to check the start and stop order.
 * Marker interfaces split the test types into groups, and TestRunManager picks one group through
 * its type arguments. Prepare registers this assembly with an assembly manager, then attaches the
 * run manager as its listener. Each test manager logs its init, start, stop and shutdown calls
 * into the shared RunLog, so a test clears the log and compares it with the expected order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using org.symefen.lumos.Kernel.AssemblyScan;
using org.symefen.lumos.Kernel.Run;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    /// <summary>
    /// Marker interfaces: the run manager's type arguments choose which group of test managers and
    /// services it runs.
    /// </summary>
    public interface IOrderManager : IManager { }
    public interface IOrderService : IService { }
    public interface ICycleManager : IManager { }
    public interface IUnknownDepManager : IManager { }

    /// <summary>Records what the test managers did, in order.</summary>
    public static class RunLog
    {
        /// <summary>
        /// Static and shared by every test, which is why Prepare clears it first.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();
    }

    public abstract class TestManagerBase : AbstractManagerAndService, IManager
    {
        protected abstract Type[] Dependencies { get; }
        /// <summary>
        /// Logs the call, then hands on to the base class's own initialize or shutdown.
        /// </summary>
        void IManager.initialize() { RunLog.Calls.Add("init " + GetType().Name); initializeManager(); }
        void IManager.shutdown() { RunLog.Calls.Add("shutdown " + GetType().Name); shutdownManager(); }
        /// <summary>
        /// Each manager lists the manager types that must be initialised before it.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies => Array.AsReadOnly(Dependencies);
    }

    // Names are chosen so that the alphabetical order is not the dependency order.
    public sealed class ZRoot : TestManagerBase, IOrderManager
    {
        private static readonly ZRoot instance = new ZRoot();
        public static ZRoot getInstance() => instance;
        protected override Type[] Dependencies => new Type[0];
    }

    public sealed class MMiddle : TestManagerBase, IOrderManager, IOrderService
    {
        private static readonly MMiddle instance = new MMiddle();
        public static MMiddle getInstance() => instance;
        protected override Type[] Dependencies => new[] { typeof(ZRoot) };
        void IService.startService() { RunLog.Calls.Add("start MMiddle"); startService(); }
        void IService.stopService() { RunLog.Calls.Add("stop MMiddle"); stopService(); }
        /// <summary>
        /// As a service, MMiddle needs ALeaf started first, which is the reverse of their manager
        /// order.
        /// </summary>
        ReadOnlyCollection<Type> IService.ServiceDependencies => Array.AsReadOnly(new[] { typeof(ALeaf) });
    }

    public sealed class ALeaf : TestManagerBase, IOrderManager, IOrderService
    {
        private static readonly ALeaf instance = new ALeaf();
        public static ALeaf getInstance() => instance;
        protected override Type[] Dependencies => new[] { typeof(MMiddle) };
        void IService.startService() { RunLog.Calls.Add("start ALeaf"); startService(); }
        void IService.stopService() { RunLog.Calls.Add("stop ALeaf"); stopService(); }
        ReadOnlyCollection<Type> IService.ServiceDependencies => Array.AsReadOnly(new Type[0]);
    }

    public sealed class CycleA : TestManagerBase, ICycleManager
    {
        private static readonly CycleA instance = new CycleA();
        public static CycleA getInstance() => instance;
        /// <summary>
        /// CycleA and CycleB depend on each other, so no start order exists.
        /// </summary>
        protected override Type[] Dependencies => new[] { typeof(CycleB) };
    }

    public sealed class CycleB : TestManagerBase, ICycleManager
    {
        private static readonly CycleB instance = new CycleB();
        public static CycleB getInstance() => instance;
        protected override Type[] Dependencies => new[] { typeof(CycleA) };
    }

    public sealed class NeedsUnknown : TestManagerBase, IUnknownDepManager
    {
        private static readonly NeedsUnknown instance = new NeedsUnknown();
        public static NeedsUnknown getInstance() => instance;
        /// <summary>
        /// string is not a registered manager, so this dependency cannot be met.
        /// </summary>
        protected override Type[] Dependencies => new[] { typeof(string) };
    }

    public sealed class TestAssemblyManager : AbstractAssemblyManager { }

    public sealed class TestRunManager<TM, TS> : AbstractRunManager<TM, TS> where TM : class, IManager where TS : class, IService
    {
        public override LumosSystemInfo SystemInfo => new LumosSystemInfo();
        /// <summary>
        /// Exposes the protected start and stop; stop passes true.
        /// </summary>
        public bool Start() => startManager();
        public void Stop() => stopManager(true);
    }

    public class RunManagerTests
    {
        private static TestRunManager<TM, TS> Prepare<TM, TS>() where TM : class, IManager where TS : class, IService
        {
            RunLog.Calls.Clear();
            var rm = new TestRunManager<TM, TS>();
            var am = new TestAssemblyManager();
            am.registerAssembly(typeof(RunManagerTests).Assembly, null, EAssemblyType.INTERNAL, false);
            // registered after the assembly: the known types are replayed to the listener
            am.registerAssemblyListener(rm);
            return rm;
        }

        [Fact]
        public void StartInitializesManagersAfterTheirDependenciesThenStartsServicesAndStopsInReverse()
        {
            // The dependencies give the manager order ZRoot, MMiddle, ALeaf, and the service order
            // ALeaf then MMiddle.
            var rm = Prepare<IOrderManager, IOrderService>();
            var starting = new List<string>();
            rm.ManagerStarting += (s, e) => starting.Add(e.Instance.ManagerName + "/" + e.Total);
            rm.ServiceStarting += (s, e) => starting.Add(e.Instance.ServiceName + "/" + e.Total);

            Assert.True(rm.Start());

            // Every manager is initialised before any service starts.
            Assert.Equal(new[] { "init ZRoot", "init MMiddle", "init ALeaf", "start ALeaf", "start MMiddle" }, RunLog.Calls);
            // Total counts the three managers, then the two services.
            Assert.Equal(new[] { "ZRoot/3", "MMiddle/3", "ALeaf/3", "ALeaf/2", "MMiddle/2" }, starting);
            Assert.Equal(ERunLevel.RUNNING, rm.RunLevel);
            Assert.True(rm.AllManagersAndServicesStarted);

            var bottomUp = new List<string>();
            // Walks the managers from the last initialised backwards and stops when the callback
            // returns false, so ZRoot is never visited.
            rm.DoManagerButtomUp(m => { bottomUp.Add(m.ManagerName); return m.ManagerName != "MMiddle"; });
            Assert.Equal(new[] { "ALeaf", "MMiddle" }, bottomUp);

            RunLog.Calls.Clear();
            rm.Stop();
            // Services stop in the reverse of their start order, then managers shut down in the
            // reverse of their initialisation order.
            Assert.Equal(new[] { "stop MMiddle", "stop ALeaf", "shutdown ALeaf", "shutdown MMiddle", "shutdown ZRoot" }, RunLog.Calls);
            Assert.Equal(ERunLevel.SHUTDOWN, rm.RunLevel);
        }

        [Fact]
        public void CyclicOrUnknownDependencyStopsTheStartBeforeAnyManagerIsInitialized()
        {
            var cyclic = Prepare<ICycleManager, IOrderService>();
            // Start fails and nothing was logged, so the order is checked before any manager is
            // initialised.
            Assert.False(cyclic.Start());
            Assert.Empty(RunLog.Calls);
            Assert.False(cyclic.AllManagersAndServicesStarted);

            var unknown = Prepare<IUnknownDepManager, IOrderService>();
            Assert.False(unknown.Start());
            Assert.Empty(RunLog.Calls);
        }

        [Fact]
        public void RunParametersSetNoNetwork()
        {
            var rm = new TestRunManager<IOrderManager, IOrderService>();
            rm.ParseRunParameters("-minimized", "-NoNetwork");
            Assert.True(rm.NoNetwork);
            // Each parse sets NoNetwork anew, so a list without the flag clears it.
            rm.ParseRunParameters("-minimized");
            Assert.False(rm.NoNetwork);
        }
    }
}
