/*
 * Keeps a GUI-side input-layer registry in step with the kernel's input-layer manager, which is
 * reached over the current connection. Most queries and changes are tried against the local base
 * implementation first and go to the kernel manager only when the local side declines; if no
 * connection exists, the kernel side is treated as absent. Kernel messages handled in onMessage
 * register or drop channel callbacks, push channel values to local callbacks or the learn form,
 * and mirror listener feedback. A kernelEvent flag stops mirrored feedback from being sent back to
 * the kernel. initialize subscribes to kernel messages and loads special layers, shutdown
 * unsubscribes and saves them, and the project methods store links in a resource named after the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Windows.InputLayer;
using LumosLIB.Tools;
using Type = System.Type;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Input.Graph;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Exceptions;

namespace Lumos.GUI.Input
{
	/// <summary>
	/// Manages GUI's Input-Hub and is synchronized with Kernel's Input-Hub.
	/// </summary>
	public sealed class InputLayerManager : AbstractInputLayerManager, IGuiProjectManager, IGuiManager, IManager, IMessageListener
	{
		#region Singleton
		/// <summary>
		/// Created eagerly when the type is initialized; the constructor is private, so getInstance
		/// is the only way to reach it.
		/// </summary>
		private static readonly InputLayerManager instance = new InputLayerManager();

		private InputLayerManager()
		{
		}

		public static InputLayerManager getInstance()
		{
			return instance;
		}
		#endregion
		#region Members
		/// <summary>
		/// Base name of the per-session settings resource; loadProject and saveProject prefix it
		/// with the session name and "_", so a session named "Stage" uses
		/// "Stage_GuiInputConfig.xml".
		/// </summary>
		private static readonly LumosResourceMetadata inputSettingsFile = new LumosResourceMetadata("GuiInputConfig.xml", ELumosResourceType.SESSION_RESOURCE);
		/// <summary>
		/// Special layers are loaded from this resource in initialize and written back to it in
		/// shutdown, under the plain file name.
		/// </summary>
		private static readonly LumosResourceMetadata specialLayerFile = new LumosResourceMetadata("GuiSpecialLayerConfig.xml", ELumosResourceType.SESSION_RESOURCE);

		/// <summary>
		/// Non-null only while a learn session is open: putLearnCallback creates it, and
		/// releaseLearnCallback disposes it and clears the field.
		/// </summary>
		private InputLearnForm formLearn;
		private InputDisplayForm formDisplay;

		#endregion
		#region PropertiesOverride

		public override string SessionName
		{
			get
			{
				try
				{
					// Returns null instead of throwing when there is no connection, so callers
					// must allow for a null session name.
					return ConnectionManager.getInstance().GuiSession.Name;
				}
				catch (NotConnectedException ignored)
				{
					return null;
				}
			}
		}

		protected override IGraphManager GraphManager
		{
			get
			{
				return Graph.GraphManager.getInstance();
			}
		}

		private IInputLayerManager KernelInputLayerManager
		{
			get
			{
				try
				{
					// The lookup command runs on every access, so each member fetches the kernel
					// manager again; a null result stands for "not connected".
					var sessionFacade = ConnectionManager.getInstance().GuiSession;
					var cmdInputLayerManager = sessionFacade.getLookupCommand("/InputLayerManager");
					return (IInputLayerManager)cmdInputLayerManager.execute();
				}
				catch (NotConnectedException ignored)
				{
					return null;
				}
			}
		}

		public override ReadOnlyCollection<InputLayerMetadata> InputLayers
		{
			get
			{
				try
				{
					var kim = KernelInputLayerManager;
					// Falls back to an empty read-only list, so callers can enumerate the result
					// without a null check.
					return kim != null ? kim.InputLayers : Enumerable.Empty<InputLayerMetadata>().ToList().AsReadOnly();
				}
				catch (NotConnectedException ignored)
				{
					return Enumerable.Empty<InputLayerMetadata>().ToList().AsReadOnly();
				}
			}
		}

		public override ReadOnlyCollection<InputListenerMetadata> InputListeners
		{
			get
			{
				// Kernel listeners come first, then local ones; the two lists are concatenated
				// without removing duplicates.
				var l = new List<InputListenerMetadata>();
				var kim = KernelInputLayerManager;
				if (kim != null) l.AddRange(kim.InputListeners);
				l.AddRange(base.InputListeners);
				return l.AsReadOnly();
			}
		}

		public override InputLayerMetadata getInputLayerByID(InputID id)
		{
			try
			{
				var kim = KernelInputLayerManager;
				return kim != null ? kim.getInputLayerByID(id) : null;
			}
			catch (NotConnectedException ignored)
			{
				return null;
			}
		}

		public override InputChannelMetadata getInputChannelByID(InputChannelID id)
		{
			try
			{
				var kim = KernelInputLayerManager;
				return kim != null ? kim.getInputChannelByID(id) : null;
			}
			catch (NotConnectedException ignored)
			{
				return null;
			}
		}

		public override bool hasInputLayerRegistered(InputID id)
		{
			// The local registry is checked first, and the kernel is asked only when the local
			// registry says no.
			return base.hasInputLayerRegistered(id) || KernelInputLayerManager != null &&
				KernelInputLayerManager.hasInputLayerRegistered(id);
		}

		public override bool registerInputLayer(IInputLayer layer)
		{
			// Registration needs a reachable kernel manager: when it is null, the layer is not
			// registered even locally and false is returned.
			var kim = KernelInputLayerManager;
			if (kim != null)
			{
				if (base.registerInputLayer(layer))
				{
					// The kernel gets the layer's metadata, and the hooked events later route
					// value, channel and metadata changes through the handlers at the end of the
					// class.
					kim.registerGuiLayers(new[] { layer.Metadata });
					layer.Changed += handleLayerChannelChangedEvent;
					layer.ChannelAdded += handleLayerChannelAddedEvent;
					layer.ChannelRemoved += handleLayerChannelRemovedEvent;
					layer.MetadataChanged += handleLayerMetadataChangedEvent;
					refreshPreloadedListeners();
					return true;
				}
			}
			return false;
		}

		public override bool deregisterInputLayer(IInputLayer layer)
		{
			var kim = KernelInputLayerManager;
			if (kim != null)
			{
				if (base.deregisterInputLayer(layer))
				{
					// Events are unhooked before the kernel drops the layer, so no handler reports
					// a layer that is being removed.
					layer.Changed -= handleLayerChannelChangedEvent;
					layer.ChannelAdded -= handleLayerChannelAddedEvent;
					layer.ChannelRemoved -= handleLayerChannelRemovedEvent;
					layer.MetadataChanged -= handleLayerMetadataChangedEvent;
					kim.deregisterGuiLayers(new[] { layer.Metadata });
					return true;
				}
			}
			return false;
		}

		public override bool hasChannelCallbackRegistered(InputChannelID layerChannelID)
		{
			return base.hasChannelCallbackRegistered(layerChannelID) || KernelInputLayerManager != null &&
				KernelInputLayerManager.hasChannelCallbackRegistered(layerChannelID);
		}

		protected override CallbackRegisterState registerChannelCallback(InputChannelID layerChannelID, InputLayerChangedCallback cb, InputListenerMetadata listener, bool internalManaged)
		{
			var kim = KernelInputLayerManager;
			// Base registration runs even when the kernel manager is null; the kernel is told that
			// this session wants the channel only when the returned flags include BIND_KERNEL.
			var state = base.registerChannelCallback(layerChannelID, cb, listener, internalManaged);
			if (kim != null && (state & CallbackRegisterState.BIND_KERNEL) == CallbackRegisterState.BIND_KERNEL)
			{
				kim.registerGuiCallback(ConnectionManager.getInstance().GuiSession.Name, layerChannelID);
			}
			return state;
		}

		protected override CallbackRegisterState deregisterChannelCallback(InputChannelID layerChannelID, InputListenerMetadata listener)
		{
			var kim = KernelInputLayerManager;
			// Mirrors registration: the kernel callback is removed only when the base returns the
			// UNBIND_KERNEL flag.
			var state = base.deregisterChannelCallback(layerChannelID, listener);
			if (kim != null && (state & CallbackRegisterState.UNBIND_KERNEL) == CallbackRegisterState.UNBIND_KERNEL)
			{
				kim.deregisterGuiCallback(ConnectionManager.getInstance().GuiSession.Name, layerChannelID);
			}
			return state;
		}

		public override bool requestChannel(InputChannelMetadata data)
		{
			return base.requestChannel(data) ||
				KernelInputLayerManager != null && KernelInputLayerManager.requestChannel(data);
		}

		public override bool putLearnCallback(InputLayerLearnCallback cb)
		{
			// The local learn callback is set first; the learn form opens only after the kernel
			// accepts a learn registration for this session.
			if (base.putLearnCallback(cb))
			{
				var kim = KernelInputLayerManager;
				var b = kim != null && kim.registerLearnCallback(ConnectionManager.getInstance().GuiSession.Name);
				if (b)
				{
					formLearn = new InputLearnForm();
					formLearn.FormClosed += InputLearnForm_FormClosed;
					formLearn.Show();
				}
				return b;
			}
			return false;
		}

		protected override bool releaseLearnCallback()
		{
			// The form is disposed before the base is asked, so it closes whatever the base
			// returns; true comes back only when the base released the callback and a kernel
			// manager was reached.
			if (formLearn != null)
			{
				formLearn.Dispose();
				formLearn = null;
			}

			if (base.releaseLearnCallback())
			{
				var kim = KernelInputLayerManager;
				if (kim != null)
				{
					kim.deregisterLearnCallback(ConnectionManager.getInstance().GuiSession.Name);
				}
				return !(kim == null);
			}
			return false;
		}

		protected override bool sendInfoToLearnDelegate(InputChannelID id, object newValue)
		{
			var result = base.sendInfoToLearnDelegate(id, newValue);
			if (result && formLearn != null)
			{
				// When the base accepted the value, the form list is rebuilt with changed channels
				// first and then sorted by name; each entry's Tag keeps its ChannelLearnBag for
				// InputLearnForm_FormClosed.
				formLearn.SetLearnEntries(LearnMetadatas.Select(c =>
				{
					var id2 = c.Channel.ID;
					return new LearnFormEntry(id2.ToString(), c.Channel.Name, c.Change, !c.CanLink) { Tag = c };
				}).OrderByDescending(c => c.ChannelChange).ThenBy(c => c.ChannelName));
			}
			return result;
		}

		private void InputLearnForm_FormClosed(object sender, FormClosedEventArgs args)
		{
			// A confirmed selection sends the chosen channel's ID to the learn callback with false
			// as the second argument; releaseLearnCallback runs after both confirm and cancel,
			// which also disposes the form.
			if (formLearn.DialogResult == DialogResult.OK && LearnCallback != null && formLearn.SelectedEntry != null)
			{
				var bag = formLearn.SelectedEntry.Tag as ChannelLearnBag;
				if (bag != null)
				{
					LearnCallback(bag.Channel.ID, false);
				}
			}
			releaseLearnCallback();
		}

		public override ReadOnlyCollection<InputListenerMetadata> linkedListeners(InputChannelMetadata data)
		{
			// The owner of the channel's parent layer decides the source: a locally registered
			// layer is answered by the base, any other layer by the kernel, and null is returned
			// when neither applies.
			if (base.hasInputLayerRegistered(data.ID.ParentLayer))
			{
				return base.linkedListeners(data);
			}
			var kim = KernelInputLayerManager;
			if (kim != null)
			{
				return kim.linkedListeners(data);
			}
			return null;
		}

		public override ReadOnlyCollection<InputChannelMetadata> linkedChannels(InputListenerMetadata data)
		{
			// Same split as linkedListeners, keyed by whether the listener is registered locally.
			if (hasInputListenerRegistered(data.ID.ListenerID))
			{
				return base.linkedChannels(data);
			}
			var kim = KernelInputLayerManager;
			if (kim != null)
			{
				return kim.linkedChannels(data);
			}
			return null;
		}

		/// <summary>
		/// Rebuilt on every read of LinkedChannels; onMessage sets it to null when the kernel
		/// reports a link change.
		/// </summary>
		Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> linkedChannelsBuffer;
		public override Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> LinkedChannels
		{
			get
			{
				linkedChannelsBuffer = base.LinkedChannels;
				var kim = KernelInputLayerManager;
				if (kim != null)
				{
					var kt = kim.LinkedChannels;
					foreach (var kv in kt)
					{
						// Kernel entries are added into the dictionary returned by the base;
						// Dictionary.Add throws ArgumentException if the same listener key exists
						// on both sides.
						linkedChannelsBuffer.Add(kv.Key, kv.Value);
					}
				}
				return linkedChannelsBuffer;
			}
		}

		public override bool canLinkInputToListener(InputListenerMetadata listener, InputChannelMetadata data)
		{
			return base.canLinkInputToListener(listener, data) ||
				KernelInputLayerManager != null && KernelInputLayerManager.canLinkInputToListener(listener, data);
		}

		public override bool linkInputToListener(InputListenerMetadata listener, InputChannelMetadata data)
		{
			// Only a link made locally marks the project dirty; a link handled by the kernel
			// leaves Dirty unchanged.
			if (base.linkInputToListener(listener, data))
			{
				Dirty = true;
				return true;
			}
			return KernelInputLayerManager != null &&
				KernelInputLayerManager.linkInputToListener(listener, data);
		}

		public override bool removeInputFromListener(InputListenerMetadata listener, InputChannelMetadata data)
		{
			if (base.removeInputFromListener(listener, data))
			{
				Dirty = true;
				return true;
			}
			return KernelInputLayerManager != null &&
				KernelInputLayerManager.removeInputFromListener(listener, data);
		}

		/// <summary>
		/// Set by local link changes, and cleared by loadProject and saveProject when the context
		/// asks for ResetDirty.
		/// </summary>
		public bool Dirty	{ get; private set; }
		#endregion

		#region Implementation of IGuiManager

		void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
		{
			// Sends every locally held layer to the kernel once the connection is up; if the
			// kernel manager cannot be looked up, NotConnectedException is thrown.
			var layers = new List<InputLayerMetadata>(base.InputLayers);
			var im = KernelInputLayerManager;
			if (im != null)
			{
				im.registerGuiLayers(layers.ToArray());
			}
			else 
				throw new NotConnectedException("Not Connected to Kernel InputLayerManager!");
		}

		void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
		{
			var im = KernelInputLayerManager;
			if (im != null)
			{
				// Clears every GUI layer that the kernel holds for this session name.
				im.deregisterAllGuiLayers(ConnectionManager.getInstance().GuiSession.Name);
			}
		}

		void IGuiProjectManager.loadProject(LumosGUIIOContext context)
		{
			// The resource id is the session name, then "_", then the file name, so each session
			// reads its own link file.
			var resId = string.Concat(
				ConnectionManager.getInstance().GuiSession.Name + "_", //prefix
				inputSettingsFile.Name); //filename
			var resMeta = new LumosResourceMetadata(resId, inputSettingsFile.Type);

			if (ResourceManager.getInstance().existsResource(EResourceType.SESSION_RESOURCE, resMeta))
			{
				var res = ResourceManager.getInstance().loadResource(EResourceAccess.MANUAL_REMOTE, EResourceType.SESSION_RESOURCE, resMeta);
				try
				{
					// Any failure while reading becomes a warning pushed to the context, so
					// corrupt data leaves some links unmade instead of aborting the load.
					loadFromManagedTree(res.ManagedData, 1);
				}
				catch (Exception exc)
				{
					var ioError = new IOError(EErrorType.WARNING,
						"Not all Input Links have been made due to corrupt Data",
						((IManager)this).ManagerName, exc);
					context.PushIOError(ioError);
				}
			}

			if(context.ResetDirty)
			{
				Dirty = false;
			}
		}

		void IGuiProjectManager.closeProject(LumosGUIIOContext context)
		{
			CloseProject();
		}

		void IGuiProjectManager.saveProject(LumosGUIIOContext context)
		{
			var resId = string.Concat(
				ConnectionManager.getInstance().GuiSession.Name + "_", //prefix
				inputSettingsFile.Name); //filename
			// Root item "GuiInput" is stored under the same session-prefixed id that loadProject
			// reads.
			var data = new ManagedTreeItem("GuiInput");
			saveToManagedTree(data);
			ResourceManager.getInstance().saveResource(EResourceType.SESSION_RESOURCE,
				new LumosResource(resId, data));

			if (context.ResetDirty)
			{
				Dirty = false;
			}
		}

		#endregion

		#region Dependencies

		void IManager.initialize()
		{
			// Kernel topics are subscribed before the special layers are loaded and the base is
			// initialized; an ItemLoadException from the file is logged and initialization goes
			// on.
			ConnectionManager.getInstance().registerMessageListener(this, "KernelInputLayerManager", "LayerChannelChanged");
			ConnectionManager.getInstance().registerMessageListener(this, "KernelInputLayerManager", "InformRequired");

			if (ResourceManager.getInstance().existsResource(EResourceType.GLOBAL_RESOURCE, specialLayerFile))
			{
				var res = ResourceManager.getInstance().loadResource(EResourceAccess.MANUAL_REMOTE, EResourceType.GLOBAL_RESOURCE, specialLayerFile);
				try
				{
					loadSpecialLayersFromManagedTree(res.ManagedData);
				}
				catch (ItemLoadException ile)
				{
					log.Error("Unable to Load SpecialLayerFile: {0}", ile, ile.Message);
					LumosTools.Log(res.Errors, log);
				}
			}
			initializeManager();
		}

		void IManager.shutdown()
		{
			// The listeners are removed before the manager is shut down and the special layers
			// saved, so no incoming message touches a half-stopped manager.
			ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputLayerManager",
				"InformRequired");
			ConnectionManager.getInstance().deregisterMessageListener(this, "KernelInputLayerManager",
				"LayerChannelChanged");

			shutdownManager();

			// Special layers are saved after shutdownManager has run, to the global resource that
			// initialize reads.
			var data = new ManagedTreeItem("SpecialGuiLayers");
			saveSpecialLayersToManagedTree(data);
			ResourceManager.getInstance().saveResource(EResourceType.GLOBAL_RESOURCE, new LumosResource(specialLayerFile.Name, data));
		}

		bool IManager.IsInitialized
		{
			get { return IsInitialized; }
		}

		ReadOnlyCollection<Type> IManager.ManagerDependencies
		{
			get
			{
				// Names ConnectionManager and ResourceManager, the two managers this class calls
				// in initialize, shutdown and the project methods.
				var list = new List<Type>
					{
						typeof (ConnectionManager),
						typeof (ResourceManager)
					};
				return list.AsReadOnly();
			}
		}
		#endregion
		#region Implementation of IMessageListener

		void IMessageListener.onMessage(IMessage message)
		{
			// Built again for each message with identical IDs, so a callback registered by one
			// inform message can be matched and removed by a later one.
			var fakeListener = new InputListenerMetadata(
				new InputListenerMetadataID(new InputID("onMessage", SessionName), "GuiToKernelDelegate"),
				SessionName, null);
			if (message is InputChannelInformMessage)
			{
				var cim = (InputChannelInformMessage)message;
				var x = ConnectionManager.getInstance().GuiSession.Name;
				var y = cim.ID.ParentLayer.SessionName;
				// Only channels whose layer belongs to this GUI session are handled; registering
				// hooks sendInfoToKernelDelegate, so local changes to that channel reach the
				// kernel.
				if (x.Equals(y))
				{
					if (cim.Register)
					{
						registerChannelCallback(cim.ID,
							sendInfoToKernelDelegate, fakeListener, true);
					}
					else
					{
						deregisterChannelCallback(cim.ID, fakeListener);
					}
				}
			}
			if (message is InputChannelChangedMessage)
			{
				var ccm = (InputChannelChangedMessage)message;
				// The Learn flag sends the value to the learn path, which refreshes the learn
				// form, instead of to the normal channel callbacks.
				if (!ccm.Learn)
				{
					sendInfoToCallback(ccm.ID, ccm.NewValue);
				}
				else
				{
					sendInfoToLearnDelegate(ccm.ID, ccm.NewValue);
				}
			}

			if (message is InputLinkChangedMessage)
			{
				//we got a link command from kernel
				//so we have to invalidate our lists, so we can handle those commands
				//without refreshing the GUI-Settings (a link-data might not be visible onto our GUI-Channels/Listeners list)
				linkedChannelsBuffer = null;
			}

			if (message is InputListenerFeedbackInformMessage)
			{
				var fm = (InputListenerFeedbackInformMessage)message;
				var x = SessionName;
				var y = fm.InputChannelID.ParentLayer.SessionName;
				// The static object.Equals is used, so a null SessionName while disconnected
				// compares as unequal instead of throwing.
				if (Equals(x, y))
				{
					switch (fm.Type)
					{
						case AbstractChangedMessage.EChangeType.ADDED:
							// kernelEvent is true, so feedback changes that came from the kernel
							// are applied locally and never forwarded back.
							registerListenerFeedback(getInputListenerByID(fm.ListenerMetadataID.MetadataID), getInputChannelByID(fm.InputChannelID), true);
							break;
						case AbstractChangedMessage.EChangeType.REMOVED:
							deregisterListenerFeedback(getInputListenerByID(fm.ListenerMetadataID.MetadataID), getInputChannelByID(fm.InputChannelID), true);
							break;
					}
				}
			}

			if (message is InputListenerFeedbackChangedMessage)
			{
				var cm = (InputListenerFeedbackChangedMessage)message;
				// Kernel feedback values go to the local listener with kernelEvent true, so they
				// are not forwarded back to the kernel.
				sendFeedback(getInputListenerByID(cm.ListenerMetadataID.MetadataID), cm.NewValue, true);
			}
		}

		#endregion

		private void handleLayerChannelAddedEvent(IInputLayer sender, object value)
		{
			// Added, removed and metadata-changed events all reach
			// handleLayerChannelChangedEvent(InputLayerMetadata), which refreshes the kernel's
			// copy of the layer and the preloaded listeners.
			handleLayerChannelRemovedEvent(sender, value);
		}

		private void handleLayerMetadataChangedEvent(IInputLayer sender, EventArgs args)
		{
			//on metadata changed, the Layerviews have to be re-painted
			//so we just do the same as on layer-channel removed
			handleLayerChannelRemovedEvent(sender, args);
		}

		private void handleLayerChannelRemovedEvent(IInputLayer sender, object value)
		{
			handleLayerChannelChangedEvent(sender.Metadata);
		}

		private void handleLayerChannelChangedEvent(InputLayerMetadata metadata)
		{
			var km = KernelInputLayerManager;
			if (km != null)
			{
				// The kernel gets the updated layer metadata when it is reachable;
				// refreshPreloadedListeners runs in either case.
				km.refreshGuiLayers(new[] { metadata });
			}
			refreshPreloadedListeners();
		}

		private void handleLayerChannelChangedEvent(IInputChannel sender, object newValue)
		{
			// Hooked to layer.Changed: a local channel value goes to the registered callbacks,
			// including sendInfoToKernelDelegate when the kernel asked for that channel.
			sendInfoToCallback(sender.ID, newValue);
		}

		/// <summary>
		/// only call this, when the changing happened locally on this GUI
		/// /</summary>
		private bool sendInfoToKernelDelegate(InputChannelID id, object newValue)
		{
			// Returns false when no kernel manager is reachable, so the caller can tell that the
			// value was not delivered.
			var km = KernelInputLayerManager;
			if (km != null)
			{
				km.channelChangedEvent(id, newValue);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both overrides are empty, so listener metadata read from or written to a tree carries
		/// nothing extra here.
		/// </summary>
		protected override void loadFakeID(InputListenerMetadata meta, ManagedTreeItem item, int fileVersion)
		{
		}

		protected override void saveFakeID(InputListenerMetadata meta, ManagedTreeItem item)
		{
		}

		public override void registerListenerFeedback(InputListenerMetadata meta,
			InputChannelMetadata c)
		{
			// Public entry from GUI code; kernelEvent is false, so a registration the local side
			// does not take is passed on to the kernel.
			registerListenerFeedback(meta, c, false);
		}

		private void registerListenerFeedback(InputListenerMetadata meta,
			InputChannelMetadata c, bool kernelEvent)
		{
			// The kernel is asked only when the internal registration returns false, and never for
			// events that came from the kernel.
			if (!registerListenerFeedbackInternal(meta, c))
			{
				if (!kernelEvent)
				{
					var km = KernelInputLayerManager;
					if (km != null)
					{
						km.registerListenerFeedback(meta, c);
					}
				}
			}
		}

		public override void deregisterListenerFeedback(InputListenerMetadata meta,
			InputChannelMetadata c)
		{
			deregisterListenerFeedback(meta, c, false);
		}

		private void deregisterListenerFeedback(InputListenerMetadata meta,
			InputChannelMetadata c, bool kernelEvent)
		{
			if (!deregisterListenerFeedbackInternal(meta, c))
			{
				if (!kernelEvent)
				{
					var km = KernelInputLayerManager;
					if (km != null)
					{
						km.deregisterListenerFeedback(meta, c);
					}
				}
			}
		}

		public override void sendFeedback(InputListenerMetadata meta, object newValue)
		{
			sendFeedback(meta, newValue, false);
		}

		private void sendFeedback(InputListenerMetadata meta,
			object newValue, bool kernelEvent)
		{
			// Same rule as registration: the kernel gets the value only when no local handler took
			// it and the call did not come from a kernel message.
			if (!sendFeedbackInternal(meta, newValue))
			{
				if (!kernelEvent)
				{
					var km = KernelInputLayerManager;
					if (km != null)
					{
						km.sendFeedback(meta, newValue);
					}
				}
			}
		}
	}
}
