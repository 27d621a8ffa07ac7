/*
 * Gives a plugin window read access to the current session and relays messages produced by its own
 * plugin. Message ids are registered with the connection manager only while connected, and each id
 * is tracked in a set so it is registered at most once. Incoming messages are passed on only when
 * their producer is this plugin. Disposal, whether explicit or from the finalizer, deregisters
 * every tracked id and swallows any failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.GUI.Windows;
using LumosLIB.Kernel.Plugin;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.SceneList;

namespace Lumos.GUI.Facade.Plugin
{
    internal class PluginWindowContextImpl : IPluginWindowContext, IDisposable, IMessageListener
    {
        private readonly ISessionFacade session;

        private readonly IPluginInvoker invoker;

        private readonly string pluginId;

        /// <summary>
        /// Holds the ids currently registered with the connection manager; Dispose walks it to
        /// deregister them.
        /// </summary>
        private readonly HashSet<string> registeredMessages = new HashSet<string>();

        public event LumosMessageEvent MessageReceived;

        public PluginWindowContextImpl(string pluginId, ISessionFacade session, IPluginInvoker invoker)
        {
            this.session = session;
            this.invoker = invoker;
            this.pluginId = pluginId;
        }

        ~PluginWindowContextImpl()
        {
            Dispose(false);
        }

        public IPluginInvoker Invoker
        {
            get { return invoker; }
        }

        public bool Connected
        {
            get { return ConnectionManager.getInstance().Connected; }
        }

        public org.symefen.lumos.Kernel.GUISession.IGUISession Session
        {
            get { return session; }
        }

        public ReadOnlyCollection<org.symefen.lumos.Kernel.Devices.IGUIDevice> Devices
        {
            // Each read builds a new read-only snapshot, so a list already returned does not
            // follow later changes to the session's devices.
            get { return session.Devices.Cast<org.symefen.lumos.Kernel.Devices.IGUIDevice>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<org.symefen.lumos.Kernel.Devices.IGUIDeviceGroup> DeviceGroups
        {
            get
            {
                var groups = new List<org.symefen.lumos.Kernel.Devices.IGUIDeviceGroup>();

                foreach (IDeviceGroupFacade group in session.DeviceGroups)
                    groups.Add((org.symefen.lumos.Kernel.Devices.IGUIDeviceGroup)group);

                return groups.AsReadOnly();
            }
        }

        public ReadOnlyCollection<org.symefen.lumos.Kernel.SceneList.IGUISceneList> Scenelists
        {
            get
            {
                var scenelists = new List<org.symefen.lumos.Kernel.SceneList.IGUISceneList>();

                foreach (ISceneListFacade scenelist in session.SceneLists)
                    scenelists.Add((org.symefen.lumos.Kernel.SceneList.IGUISceneList)scenelist);

                return scenelists.AsReadOnly();
            }
        }

        void IPluginWindowContext.registerForMessage(string messageId)
        {
            // While disconnected the request is dropped without being remembered, so it has to be
            // repeated after connecting.
            if (Connected)
            {
                // The set prevents registering this listener twice for the same id.
                if (!registeredMessages.Contains(messageId))
                {
                    ConnectionManager.getInstance().registerMessageListener(this, pluginId, messageId);
                    registeredMessages.Add(messageId);
                }
            }
        }

        void IPluginWindowContext.deregisterForMessage(string messageId)
        {
            // While disconnected nothing is deregistered and the id stays in the set, so a later
            // Dispose tries again.
            if (Connected)
            {
                ConnectionManager.getInstance().deregisterMessageListener(this, pluginId, messageId);
                registeredMessages.Remove(messageId);
            }
        }

        void IMessageListener.onMessage(IMessage message)
        {
            // Only messages produced by this plugin reach subscribers; a null message, or a
            // message when there are no subscribers, is ignored.
            if (message != null && message.ProducerID.Equals(pluginId) && MessageReceived != null)
            {
                MessageReceived(message);
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            try
            {
                // Iterates over a copy because deregisterForMessage removes ids from the set, and
                // changing a HashSet while enumerating it throws.
                var messages = new List<string>(registeredMessages);

                foreach (var messageId in messages)
                {
                    ((IPluginWindowContext)this).deregisterForMessage(messageId);
                }
            }
            catch
            {
                // Disposing must not fail, whatever the connection throws.
            }
        }

    }
}
