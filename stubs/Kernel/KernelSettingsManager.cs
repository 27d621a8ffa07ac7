// Stand-in for the kernel server (Lumos.exe): its settings manager (lookup "/SettingsManager"). The settings
// are kept in memory, one managed tree per kind of store; every change is sent to the sessions as the message
// SettingsManager/OnSettingChangedMsg.
using System.Collections.Generic;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelSettingsManager : AbstractSettingsManager
    {
        private readonly Dictionary<ESettingsType, LumosResource> stores = new Dictionary<ESettingsType, LumosResource>();

        internal KernelSettingsManager(KernelServer server)
        {
            SettingChanged += (sender, args) => server.Publish(new SettingChangedMessage("SettingsManager", "OnSettingChangedMsg")
            {
                Type = args.Type,
                Name = args.SettingsPath,
                NewValue = args.NewValue,
                IsRegistered = args.IsRegistered
            });
        }

        public override IEnumerable<string> RegisteredDefaultConfigurations
        {
            get { return KernelDefaultConfigurations.Names; }
        }

        protected override LumosResource getLumosResource(ESettingsType type)
        {
            lock (stores)
            {
                LumosResource store;
                if (!stores.TryGetValue(type, out store))
                    stores[type] = store = new LumosResource(type + "Settings", new ManagedTreeItem(type + "Settings"));
                return store;
            }
        }
    }
}
