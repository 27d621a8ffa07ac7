/*
 * Keeps the stage views (LiveViewMetadata keyed by ID) for the connected session, opens their
 * LiveStageView windows, stores them in the LiveView.xml settings resource, and supplies the
 * menus, context menus and per-view facade parameters that act on them. Callers reach the single
 * instance through getInstance. Creating, copying and deleting a view all go through
 * AddLiveViewMetadata and RemoveLiveViewMetadata, which keep OrderIndex contiguous and copy the
 * IDs into _liveViewIds for the action containers. Open windows live in _openLiveViews under a
 * lock separate from liveViews, and window work is passed to the main form thread. Changes inside
 * a view mark it dirty, and a one-minute timer saves the project while any view is dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.GUI.Windows.LiveView;
using LumosLIB.Kernel.Devices;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using Lumos.GUI.Windows.LiveView.PE;
using Lumos.GUI.Windows.Various;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.Windows;
#pragma warning disable 1591
namespace Lumos.GUI.Windows.LiveView { 
    /// <summary>
    /// Singleton that fills the project-manager, action-container, action and facade-parameter
    /// roles at once. Most interface members are implemented explicitly, so calls from inside the
    /// class cast this to the interface, as in ((IGuiProjectManager)this).saveProject(null).
    /// </summary>
    public sealed class LiveViewManager : AbstractManagerAndService, IGuiProjectManager, IGuiManager, IManager, IActionContainerProvider, IActionProvider, IFacadeParameterProvider {
    #region Singleton

        /// <summary>
        /// Singleton Object of LiveViewManager
        /// </summary>
        private static readonly LiveViewManager instance = new LiveViewManager();

        /// <summary>
        /// Return the instance of this LiveViewManager (singleton pattern)
        /// </summary>
        /// <returns>instance of the LiveViewManager</returns>
        public static LiveViewManager getInstance() { return instance; }

        #endregion
		/// <summary>
		/// Raised through OnContainerVisibleChanged with the container ID and its new visibility.
		/// </summary>
		public event EventHandler<VisibleChangedEventArgs> ContainerVisibleChanged;
		/// <summary>
		/// Raised after views are created, copied, removed or loaded, and each time the icon
		/// context menu opens, so listeners can rebuild action lists that depend on the current
		/// views or selection.
		/// </summary>
		public event EventHandler<EventArgs> ActionsChanged;

		/// <summary>
		/// Registered views by LiveViewID. The dictionary is also the lock object for view
		/// metadata, and every access in this class takes lock(liveViews). Its keys are copied into
		/// _liveViewIds when views are added and removed.
		/// </summary>
		private readonly Dictionary<string, LiveViewMetadata> liveViews = new Dictionary<string, LiveViewMetadata>();
        /// <summary>
        /// ToList copies the values under the lock, so callers can enumerate the result while views
        /// are added or removed on another thread. The metadata objects inside are the live
        /// instances.
        /// </summary>
        public IEnumerable<LiveViewMetadata> LiveViews {
            get {
                lock (liveViews) {
                    return liveViews.Values.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Returns null when no view has the ID. A null or empty ID throws instead, so callers
        /// never get null for a bad argument.
        /// </summary>
        public LiveViewMetadata getMetadataByID(string liveViewID) {
            if (string.IsNullOrEmpty(liveViewID)) throw new ArgumentException("liveViewID can't be null or empty", nameof(liveViewID));
            lock (liveViews) {
                return liveViews.TryGetWithDefault(liveViewID, null);
            }
        }

        /// <summary>
        /// Returns null both when the view is unknown and when the view does not hold the device.
        /// SingleOrDefault throws if one view lists the same device ID more than once.
        /// </summary>
        public LiveViewDeviceMetadata getDeviceMetadataByID(string liveViewID, string deviceID) {
            if (string.IsNullOrEmpty(liveViewID)) throw new ArgumentException("liveViewID can't be null or empty", nameof(liveViewID));
            if (string.IsNullOrEmpty(deviceID)) throw new ArgumentException("deviceID can't be null or empty", nameof(deviceID));
            lock (liveViews) {
                return liveViews.ContainsKey(liveViewID)
                    ? liveViews[liveViewID].Devices.SingleOrDefault(c => c.DeviceID.Equals(deviceID))
                    : null;
            }
        }

        /// <summary>
        /// Same lookup as getDeviceMetadataByID, but over the view's device groups.
        /// </summary>
        public LiveViewDeviceGroupMetadata getDeviceGroupMetadataByID(string liveViewID, string deviceGroupID) {
            if (string.IsNullOrEmpty(liveViewID)) throw new ArgumentException("liveViewID can't be null or empty", nameof(liveViewID));
            if (string.IsNullOrEmpty(deviceGroupID)) throw new ArgumentException("deviceGroupID can't be null or empty", nameof(deviceGroupID));
            lock (liveViews) {
                return liveViews.ContainsKey(liveViewID)
                    ? liveViews[liveViewID].DeviceGroups.SingleOrDefault(c => c.DeviceGroupID.Equals(deviceGroupID))
                    : null;
            }
        }
        /// <summary>
        /// Uses a fresh GUID as the ID and saves the project afterwards.
        /// </summary>
        public LiveViewMetadata CreateLiveView() { return CreateLiveView(Guid.NewGuid().ToString()); }

        /// <summary>
        /// The public overloads always save. The private overload lets CreateDefaultLiveView skip
        /// the save while a project is loading.
        /// </summary>
        public LiveViewMetadata CreateLiveView(string liveViewId) { return CreateLiveView(liveViewId,true); }

        /// <summary>
        /// Needs an open connection and throws NotConnectedException otherwise. If the ID is
        /// already registered, the existing metadata is returned unchanged and no events fire, but
        /// the save step still runs when save is true.
        /// </summary>
        private LiveViewMetadata CreateLiveView(string liveViewId, bool save) {
            if (!ConnectionManager.getInstance().Connected)
                throw new NotConnectedException("You have to be connected to create a LiveView!");
            bool changed = false;
            LiveViewMetadata m;
            lock (liveViews) {
                // check if liveView with same ID already exists 
                m = getMetadataByID(liveViewId);
                if (m == null) {
                    #region Create View
                    m = new LiveViewMetadata(liveViewId);
                    // The name is picked by LumosTools.NextName from every current view name and
                    // the new metadata's default name. The result is stored before the view is
                    // registered, so listeners of LiveViewAdded already see the final name.
                    m.Name = LumosTools.NextName(liveViews.Values.Select(c => c.Name), m.Name);
                    changed = AddLiveViewMetadata(m);
                    #endregion
                }
            }
            // Events and menu refreshes run after the lock is released. This way handlers that
            // read LiveViews or call back into the manager are not run while liveViews is held.
            if (changed) {
                OnActionsChanged();
                GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
                GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
            }
            // A null context makes saveProject also clear the dirty set and the Dirty flag.
            if (save) ((IGuiProjectManager) this).saveProject(null);
            return m;
        }

        /// <summary>
        /// Removes the view, refreshes the menus, closes its window and saves. Returns false and
        /// does nothing else when the ID is not registered.
        /// </summary>
        public bool DeleteLiveView( string liveViewID) {
            return DeleteLiveView(liveViewID,true,true);
        }

        /// <summary>
        /// ClearLiveViews passes false for both flags so that it can refresh the menus once at the
        /// end and skip saving during load or close.
        /// </summary>
        private bool DeleteLiveView( string liveViewID, bool save, bool refresh) {
            if (RemoveLiveViewMetadata(liveViewID)) {
                if (refresh) {
                    #region Refresh ServiceControls
                    OnActionsChanged();
                    GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
                    GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
                    #endregion
                }

                // The window is closed only after the metadata is gone, so nothing reopens it
                // through the lookups above.
                RemoveLiveViewScreen(liveViewID);
                if (save) ((IGuiProjectManager) this).saveProject(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws NotRegisteredException for an unknown ID. If the window cannot be built,
        /// CreateOrGetLiveViewScreen returns null and nothing is shown.
        /// </summary>
        public void ShowLiveView( string liveViewID) {
            lock (liveViews) {
                if (!liveViews.ContainsKey(liveViewID))
                    throw new NotRegisteredException("LiveView doesn't exist: " + liveViewID);
                LiveStageView screen = CreateOrGetLiveViewScreen(liveViewID);
                if (screen != null)
                    WindowManager.getInstance().ShowWindow(screen);
            }
        }

        /// <summary>
        /// Moves a view to index pos and shifts the views between the old and new index by one.
        /// Example with indices 0..4: moving index 3 to 1 raises the views at 1 and 2 to 2 and 3,
        /// and the moved view gets 1. Moving 1 to 3 lowers the views at 2 and 3 to 1 and 2. pos is
        /// not range-checked.
        /// </summary>
        public void MoveLiveView(string liveViewID, int pos) {
            lock (liveViews) {
                if (!liveViews.ContainsKey(liveViewID))
                    throw new NotRegisteredException("LiveView doesn't exist: " + liveViewID);
                // Relies on OrderIndex having a value, which AddLiveViewMetadata guarantees for
                // every registered view.
                int actPos = liveViews[liveViewID].OrderIndex.Value;

                // The project is saved only when the position really changes.
                if (actPos != pos) {
                    if (actPos > pos) {
                        foreach (LiveViewMetadata m in liveViews.Values.Where(c => c.OrderIndex >= pos && c.OrderIndex < actPos)) {
                            m.OrderIndex = m.OrderIndex + 1;
                        }
                    } else if (actPos < pos) {
                        foreach (LiveViewMetadata m in liveViews.Values.Where(c => c.OrderIndex > actPos && c.OrderIndex <= pos)) {
                            m.OrderIndex = m.OrderIndex - 1;
                        }
                    }

                    liveViews[liveViewID].OrderIndex = pos;

                    ((IGuiProjectManager) this).saveProject(null);
                }
            }
        }

        /// <summary>
        /// Builds a new view under a fresh GUID with a clone of the source configuration and a
        /// "Copy of" name. It adds the source's device and group entries to it, then copies each
        /// icon's stored layout from the source view ID to the new one. Returns null when the
        /// source ID is unknown, and the project is saved in either case.
        /// </summary>
        public LiveViewMetadata CopyLiveView( string liveViewId) {
            if (!ConnectionManager.getInstance().Connected)
                throw new NotConnectedException("You have to be connected to create a LiveView!");
            // The session is read before taking the lock and is used below to resolve device and
            // group facades.
            ISessionFacade sessionFacade = ConnectionManager.getInstance().GuiSession;

            LiveViewMetadata dolly = null;
            bool changed = false;
            lock (liveViews) {
                LiveViewMetadata m = getMetadataByID(liveViewId);
                if (m != null) {
                    #region Copy View
                    dolly = new LiveViewMetadata( Guid.NewGuid().ToString(), (GuiLiveViewConfiguration) m.Configuration.Clone()) {
                        Name = LumosTools.NextName(liveViews.Values.Select(c => c.Name), T._("Copy of {0}", m.Name)),
                    };
                    
                    // copy devices to new liveview
                    m.Devices.ForEach(c => dolly.AddDevice(c), false);
                    // Devices and groups are added to the copy before it is registered, so these
                    // additions reach no handlers of this manager.
                    m.DeviceGroups.ForEach(c => dolly.AddDeviceGroup(c),false);
                    changed = AddLiveViewMetadata(dolly);
                    // Layout is copied only when the copy was registered. Entries whose facade
                    // lookup returns null are dropped by NotNull.
                    if (changed) {
                        // transfer all position and size settings from the old to the new liveview
                        m.Devices.Select(d => sessionFacade.GetDeviceByID(d.DeviceID))
                            .NotNull()
                            .ForEach( d => CopyDeviceParameters(d, m.LiveViewID, dolly.LiveViewID), false);
                        // Groups go through CopyDeviceOrGroupParameters, so they get position and
                        // size but, unlike devices, no display type.
                        m.DeviceGroups.Select(g => sessionFacade.GetDeviceGroupByID(g.DeviceGroupID))
                            .NotNull()
                            .ForEach(g => CopyDeviceOrGroupParameters(g, m.LiveViewID, dolly.LiveViewID), false);
                        
                    }
                    #endregion
                }
            }
            if (changed) {
                #region Refresh ActionContainers
                OnActionsChanged();
                GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
                GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
                #endregion
            }
            ((IGuiProjectManager)this).saveProject(null);
            return dolly;
        }

        /// <summary>
        /// Registers an already instantiated <see cref="LiveStageView"/>.<para />
        /// Needed for restoring LiveViews.
        /// </summary>
        public void RegisterLiveViewScreen(LiveStageView screen) {
            // Throws AlreadyRegisteredException when a window for the same view ID is already
            // tracked.
            AddLiveViewScreenInternal(screen);
        }

        /// <summary>
        /// Returns the open window for the view, building one if needed. When called off the main
        /// form thread, it calls itself again through Invoke and blocks until that returns.
        /// </summary>
        private LiveStageView CreateOrGetLiveViewScreen( string liveViewID) {
            if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                return (LiveStageView) WindowManager.getInstance().MainFormWindow.Invoke(new Func<string,LiveStageView>(CreateOrGetLiveViewScreen),liveViewID);
            lock (_openLiveViews) {
                // A disposed window can still be in the map if its Disposed handler has not run
                // yet. Removing it first lets a new window be built below instead of returning the
                // dead one.
                if (_openLiveViews.ContainsKey(liveViewID) && _openLiveViews[liveViewID].IsDisposed)
                    RemoveLiveViewScreenInternal(liveViewID);

                if (!_openLiveViews.ContainsKey(liveViewID)) {
                    // An unknown ID makes liveViews[liveViewID] throw inside this try, so it ends
                    // up logged and returned as null like any failure of the constructor.
                    try {
                        LiveStageView screen = new LiveStageView(liveViews[liveViewID]);
                        AddLiveViewScreenInternal(screen);
                    } catch (Exception ex) {
                        log.Error("Error when instantiating LiveStageView: {0}", ex, ex.Message);
                        return null;
                    }
                }
                return _openLiveViews[liveViewID];
            }
        }

        /// <summary>
        /// Keeps _openLiveViews in step when a window is disposed from outside this class. The
        /// handler then detaches itself.
        /// </summary>
        private void LiveStageView_Disposed(object sender, EventArgs e) {
            LiveStageView l = (LiveStageView) sender;
            RemoveLiveViewScreenInternal(l.Metadata.LiveViewID);
            l.Disposed -= LiveStageView_Disposed;
        }

        private void LiveStageView_SelectedDeviceGroupChanged(object sender, EventArgs e) {
        }

        /// <summary>
        /// Invoke blocks, so when this returns the window has been removed on the main form thread.
        /// </summary>
        private void RemoveLiveViewScreen(string liveViewID)
        {
            if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                WindowManager.getInstance().MainFormWindow.Invoke(new Action<string>(RemoveLiveViewScreen), liveViewID);
            else
            {
                RemoveLiveViewScreenInternal(liveViewID);
            }
        }

        #region private bool AddLiveViewMetadata(LiveViewMetadata m)
        /// <summary>
        /// Fügt dem Manager eine neue <see cref="LiveViewMetadata"/> hinzu.
        /// </summary>
        /// <remarks>
        ///   Ist eine <see cref="LiveViewMetadata"/> mit der gleichen ID bereits vorhanden, wird die Devices nicht hinzugefügt.
        /// </remarks>
        bool AddLiveViewMetadata(LiveViewMetadata m) {
            // Registering sets OrderIndex if needed, hooks the change events, and raises
            // LiveViewAdded. Only after that is the ID added to _liveViewIds, so the two locks are
            // never held together here.
            bool changed = false;
            lock (liveViews) {
                if (!liveViews.ContainsKey(m.LiveViewID)) {
                    // A view without OrderIndex goes to the end, so with views at 0..2 a new view
                    // gets 3. Views read from the settings file keep their stored index.
                    if (!m.OrderIndex.HasValue)
                        m.OrderIndex = liveViews.Count;
                    liveViews[m.LiveViewID] = m;
                    // These subscriptions route every later change of the view to MarkAsDirty,
                    // which the save timer watches.
                    AssignEvents(m,true);
                    // Sets Dirty and raises LiveViewAdded while liveViews is still locked.
                    OnLiveViewAdded(m);
                    changed = true;
                }
            }
            if (changed) {
                // The ID list is what the action-container and action builders read, so each
                // registered view gets its own menu-strip container.
                lock (_liveViewIds) {
                    _liveViewIds.Add(m.LiveViewID);
                }
            }
            return changed;
        }
        #endregion
        #region private bool RemoveLiveViewMetadata(string id)

        /// <summary>
        /// Entfernt eine <see cref="LiveViewMetadata"/> aus dem Manager.
        /// </summary>
        /// <remarks>
        ///   Ist die übergebene <see cref="LiveViewMetadata"/> nicht im Manager vorhanden, wird kein Fehler geworfen,
        ///   das Device wird einfach nicht entfernt.
        /// </remarks>
        bool RemoveLiveViewMetadata(string id) {
            // The ID is taken out of _liveViewIds even when no view with it is registered.
            lock (_liveViewIds) {
                _liveViewIds.Remove(id);
            }
            lock (liveViews) {
                if (liveViews.ContainsKey(id)) {
                    LiveViewMetadata m = liveViews[id];
                    // Detaches the change events before removal, so later edits to the removed
                    // metadata no longer mark anything dirty.
                    AssignEvents(m,false);
                    liveViews.Remove(id);

                    // Closes the gap left by the removed view. Example with views at 0..3:
                    // removing index 1 moves the views at 2 and 3 down to 1 and 2.
                    foreach (LiveViewMetadata tmpm in liveViews.Values.Where(c => c.OrderIndex > m.OrderIndex)) {
                        tmpm.OrderIndex = tmpm.OrderIndex - 1;
                    }
                    OnLiveViewRemoved(m);
                    return true;
                }
                return false;
            }
        }

        #endregion
        /// <summary>
        /// Always unsubscribes first. Calling with true twice therefore leaves one subscription per
        /// event, and calling with false leaves none.
        /// </summary>
        void AssignEvents(LiveViewMetadata m, bool register) {
            m.NameChanged -= OnLiveViewNameChanged;
            m.ParameterChanged -= OnLiveViewParameterChanged;
            m.DeviceAdded -= OnLiveViewDeviceAdded;
            m.DeviceRemoved -= OnLiveViewDeviceRemoved;
            m.DeviceGroupAdded -= OnLiveViewDeviceGroupAdded;
            m.DeviceGroupRemoved -= OnLiveViewDeviceGroupRemoved;

            if (register) {
                m.NameChanged += OnLiveViewNameChanged;
                m.ParameterChanged += OnLiveViewParameterChanged;
                m.DeviceAdded += OnLiveViewDeviceAdded;
                m.DeviceRemoved += OnLiveViewDeviceRemoved;
                m.DeviceGroupAdded += OnLiveViewDeviceGroupAdded;
                m.DeviceGroupRemoved += OnLiveViewDeviceGroupRemoved;
            }
        }
        /// <summary>
        /// Open windows keyed by view ID, under their own lock. An entry can exist for a window
        /// that is hidden.
        /// </summary>
        private readonly Dictionary<string, LiveStageView> _openLiveViews = new Dictionary<string, LiveStageView>();

        /// <summary>
        /// Throws for a null or empty ID and returns null when no window is open. The entry may be
        /// a window that is already disposed.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        private LiveStageView GetLiveViewScreenInternal(String liveViewID) {
            if (string.IsNullOrEmpty(liveViewID))
                throw new ArgumentNullException(nameof(liveViewID));
            lock (_openLiveViews) {
                _openLiveViews.TryGetValue(liveViewID, out LiveStageView s);
                return s;
            }
        }

        /// <summary>
        /// A second window for the same view ID is refused with an exception. The Disposed
        /// subscription removes the entry again when the window goes away.
        /// </summary>
        private void AddLiveViewScreenInternal(LiveStageView view) {
            lock (_openLiveViews) {
                if (_openLiveViews.ContainsKey(view.Metadata.LiveViewID))
                    throw new AlreadyRegisteredException(
                        "A Screen for that LiveViewID is already registered: " + view.Metadata.LiveViewID);
                view.Disposed += LiveStageView_Disposed;
                view.SelectedDeviceGroupChanged += LiveStageView_SelectedDeviceGroupChanged;

                _openLiveViews[view.Metadata.LiveViewID] = view;
            }
        }

        /// <summary>
        /// Removes the entry before closing the window. Visible windows with a handle are closed,
        /// on their own thread if needed, and all others are disposed directly. If disposal follows
        /// the close, LiveStageView_Disposed calls back here, finds no entry and only detaches
        /// itself.
        /// </summary>
        private void RemoveLiveViewScreenInternal(String liveViewID) {
            lock (_openLiveViews) {
                if (_openLiveViews.ContainsKey(liveViewID)) {
                    LiveStageView l = _openLiveViews[liveViewID];
                    _openLiveViews.Remove(liveViewID);
                    l.SelectedDeviceGroupChanged -= LiveStageView_SelectedDeviceGroupChanged;
                    if (l.IsHandleCreated && l.Visible) {
                        if (l.InvokeRequired)
                            l.Invoke((Action) l.Close);
                        else
                            l.Close();
                    } else {
                        l.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Set when views are added or removed, and cleared by a save with a null or ResetDirty
        /// context. Changes inside a view only go to _dirtyLv and leave this flag as it is.
        /// </summary>
        public bool Dirty { get; private set; }

        /// <summary>
        /// Subscribes to device and group changes so that deleted devices and groups leave every
        /// view, then loads the views when a project is already open.
        /// </summary>
        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context) {
            ISessionFacade sessionFacade = ConnectionManager.getInstance().GuiSession;
            // subscribe device changed events
            sessionFacade.DeviceChanged += OnDeviceChanged;
            sessionFacade.DeviceGroupChanged += OnDeviceGroupChanged;

            if (ProjectManager.getInstance().IsProjectLoaded) {
                ((IGuiProjectManager)this).loadProject(context);
            }
        }

        /// <summary>
        /// Unsubscribes from the session and saves unless the connection is closing because of an
        /// error. It then always clears every view and window through closeProject.
        /// </summary>
        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context) {
            ISessionFacade sessionFacade = ConnectionManager.getInstance().GuiSession;
            if (sessionFacade!=null) {
                // unsubscribe device changed events
                sessionFacade.DeviceChanged -= OnDeviceChanged;
                sessionFacade.DeviceGroupChanged -= OnDeviceGroupChanged;
            }

            if (ProjectManager.getInstance().IsProjectLoaded && !context.OnError) {
                ((IGuiProjectManager) this).saveProject(context);
            }
            ((IGuiProjectManager) this).closeProject(context);
        }

        /// <summary>
        /// Replaces all views with those in the settings file, keeping only device and group IDs
        /// the session still knows. Any load error, including an entry without an ID, is caught and
        /// pushed to the context as an IOError, and views registered before the error stay. If no
        /// view exists afterwards, a default view is created.
        /// </summary>
        void IGuiProjectManager.loadProject(LumosGUIIOContext context) {
            lock (liveViews) {
                try {
                    // Runs with refresh off and without saving, so clearing the old views does not
                    // write an empty file before the new one is read.
                    ClearLiveViews(false);
                    // load
                    var devices = ConnectionManager.getInstance().GuiSession.Devices.Select(c => c.ID).ToList();
                    var groups = ConnectionManager.getInstance().GuiSession.DeviceGroups.Select(c => c.ID).ToList();

                    // Without the settings resource, nothing is loaded and the default-view branch
                    // below runs.
                    if (ResourceManager.getInstance().existsResource(EResourceType.SETTINGS, liveViewSettingsFile)) {
                        LumosResource res = ResourceManager.getInstance().loadResource(EResourceAccess.ToOpen, EResourceType.SETTINGS, liveViewSettingsFile);
                        bool changed = false;
                        foreach (ManagedTreeItem item in res.ManagedData.GetChildren("LiveView")) {
                            if (!item.hasValue<string>("ID"))
                                throw new ItemLoadException(Translatable.CreateTranslated(T._("Unable to get ID in LiveViewManager")));
                            LiveViewMetadata liveViewMeta = new LiveViewMetadata(item.getValue<string>("ID"));
                            if (item.hasValue<int>("OrderIndex"))
                                liveViewMeta.OrderIndex = item.getValue<int>("OrderIndex");
                            liveViewMeta.Configuration.LoadParameters(item);

                            foreach (ManagedTreeItem degItem in item.GetChildren("Device")) {
                                if (!degItem.hasValue<string>("ID"))
                                    throw new ItemLoadException(Translatable.CreateTranslated(T._("Unable to get ID in LiveViewManager")));
                                string id = degItem.getValue<string>("ID");
                                if (devices.Contains(id)) {
                                    LiveViewDeviceMetadata deviceMeta = new LiveViewDeviceMetadata(id);
                                    liveViewMeta.AddDevice(deviceMeta);
                                } else {
                                    log.Warn("Removing DeviceID {0} from LiveView {1} because Device doesn't exist!",id, liveViewMeta.Name);
                                }
                            }

                            foreach (ManagedTreeItem degItem in item.GetChildren("Group")) {
                                if (!degItem.hasValue<string>("ID"))
                                    throw new ItemLoadException(Translatable.CreateTranslated(T._("Unable to get ID in LiveViewManager")));
                                string id = degItem.getValue<string>("ID");
                                if (groups.Contains(id)) {
                                    LiveViewDeviceGroupMetadata deviceMeta = new LiveViewDeviceGroupMetadata(id);
                                    liveViewMeta.AddDeviceGroup(deviceMeta);
                                } else {
                                    log.Warn("Removing DeviceGroupID {0} from LiveView {1} because DeviceGroup doesn't exist!", id, liveViewMeta.Name);
                                }
                            }

                            // An ID repeated in the file makes AddLiveViewMetadata return false,
                            // so only its first entry is kept.
                            changed |= AddLiveViewMetadata(liveViewMeta);
                        }
                        if (changed) OnActionsChanged();
                    }
                } catch (Exception ex) {
                    IOError err = new IOError(EErrorType.InternalError, Translatable.CreateTranslated(T._("Unable to Load LiveViews because of corrupt File!")), ((IManager)this).ManagerName, ex);
                    context.PushIOError(err);
                }
            }
            // Holding _createDefaultLock across the count and the creation keeps two concurrent
            // loads from both seeing zero views and both creating a default.
            lock (_createDefaultLock) {
                bool create;
                lock (liveViews) {
                    create = liveViews.Count == 0;
                }
                if (create) {
                    // create one, if LiveView empty
                    bool wasClean = !Dirty;
                    CreateDefaultLiveView();
                    if (wasClean && Dirty)
                        Dirty = false;
                } else {
                    GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
                    GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
                }
            }
            // free Actions
            if (context.ResetDirty) Dirty = false;
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context) {
            // Removes every view, closes their windows and refreshes the menus, without saving.
            ClearLiveViews(true);
        }

        /// <summary>
        /// Writes every view to the settings resource as one tree, then clears the dirty state when
        /// the context is null or asks for a reset.
        /// </summary>
        void IGuiProjectManager.saveProject(LumosGUIIOContext context) {
            lock (_openLiveViews) {
                // Open windows first write their current icon positions into facade parameters, so
                // positions still being dragged are stored.
                foreach (LiveStageView v in _openLiveViews.Values) {
                    v.WritePositionsFacadeParameters();
                }
            }
            lock (liveViews) {
                // save
                ManagedTreeItem root = new ManagedTreeItem("LiveViewSettings");
                // The counters are used only for the debug log line.
                int deviceCount = 0, deviceGroupCount = 0;
                foreach (LiveViewMetadata m in liveViews.Values) {
                    ManagedTreeItem mv = new ManagedTreeItem("LiveView");
                    mv.setValue("ID", m.LiveViewID);
                    mv.setValue("OrderIndex", m.OrderIndex);
                    m.Configuration.SaveParameters(mv);
                    foreach (LiveViewDeviceMetadata d in m.Devices) {
                        ManagedTreeItem md = new ManagedTreeItem("Device");
                        md.setValue("ID", d.DeviceID);
                        mv.AddChild(md);
                        deviceCount++;
                    }
                    foreach (LiveViewDeviceGroupMetadata g in m.DeviceGroups) {
                        ManagedTreeItem mg = new ManagedTreeItem("Group");
                        mg.setValue("ID", g.DeviceGroupID);
                        mv.AddChild(mg);
                        deviceGroupCount++;
                    }
                    root.AddChild(mv);
                }
                // The stack trace in the log shows which caller started the save.
                var stackTrace = new System.Diagnostics.StackTrace();
                log.Debug("Saving LiveView Data with {0} LiveViews, {2} Devices, {3} Groups, StackTrace: {1}",
                    root.Children.Count, stackTrace, deviceCount, deviceGroupCount);
                // The whole file is rewritten on every save, under the same resource name
                // loadProject checks for.
                ResourceManager.getInstance()
                    .saveResource(EResourceType.SETTINGS, new LumosResource(liveViewSettingsFile.Name, root));
            }

            if (context == null || context.ResetDirty) {
                _dirtyLv.Clear();
                Dirty = false;
            }
        }

        /// <summary>
        /// Registers this instance as action-container provider, action provider, project-explorer
        /// branch source and facade-parameter provider. The two context menus are looked up only
        /// after initializeManager has run.
        /// </summary>
        void IManager.initialize() {
            GuiActionManager.getInstance().registerActionContainerProvider(this);
            GuiActionManager.getInstance().registerActionProvider(this);

            lvBranch = new LiveViewBranch();
            PEManager.getInstance().registerProjectExplorerBranch(lvBranch);

            FacadeManager.getInstance().registerParameterProvider(this);

            initializeManager();

            // Both shared containers are declared as CONTEXT_MENU, which is why they are cast to
            // ContextMenuStrip.
            ContextMenuStrip lvContainer = (ContextMenuStrip)GuiActionManager.getInstance().getActionContainerProviderContainer(this,LIVEVIEW_CONTEXT_CONTAINER_ID);
            ContextMenuStrip iconContainer = (ContextMenuStrip) GuiActionManager.getInstance().getActionContainerProviderContainer(this, ICON_CONTEXT_CONTAINER_ID);
            // Refreshing on Opening makes the items' enabled and checked states match the
            // selection at the moment the menu is shown.
            lvContainer.Opening += (o,e) => {
                GuiActionManager.getInstance().tryRefreshActionContainer(LIVEVIEW_CONTEXT_CONTAINER_ID, ERefreshFlags.ALL);
            };
            // The icon menu also raises ActionsChanged first, because the procedure submenu
            // depends on the icons selected right now.
            iconContainer.Opening += (o, e) => {
                OnActionsChanged();
                GuiActionManager.getInstance().tryRefreshActionContainer(ICON_CONTEXT_CONTAINER_ID, ERefreshFlags.ALL);
            };
        }

        void IManager.shutdown() {
            // Stops the autosave timer before the base shutdown, so no save starts during
            // teardown.
            _saveDirtyLvTimer.Dispose();
            shutdownManager();
        }
        ReadOnlyCollection<Type> IManager.ManagerDependencies {
            get {
                // A new list is built on each read and returned read-only.
                List<Type> result = new List<Type>();
                // shutdown before
                result.Add(typeof(ConnectionManager));
                result.Add(typeof(ResourceManager));
                result.Add(typeof(GuiActionManager));
                result.Add(typeof(PEManager));
                result.Add(typeof(SettingsManager));
                result.Add(typeof(FacadeManager));
                return result.AsReadOnly();
            }
        }

        /// <summary>
        /// Forwards to the base class flag.
        /// </summary>
        bool IManager.IsInitialized => base.IsInitialized;

        /// <summary>
        /// Fixed IDs of the two context menus shared by all views. getVisible and getContext use
        /// them to tell the shared menus from per-view containers, which are keyed by view ID.
        /// </summary>
        public static readonly String LIVEVIEW_CONTEXT_CONTAINER_ID = "{4575135E-2B6A-4642-B838-8703670254DB}";
        public static readonly String ICON_CONTEXT_CONTAINER_ID = "{FAB1107D-E8CF-4655-9062-10D6BB934A8D}";

        /// <summary>
        /// Lock that loadProject and CreateDefaultLiveView share so that at most one default view
        /// is created.
        /// </summary>
        private readonly object _createDefaultLock = new object();
        /// <summary>
        /// Creates the default LiveView (calls <see cref="CreateLiveView(string)"/> without <c>LiveViewId</c>). <para />
        /// Threadsafe, since multiple calls could occur when testing that the LiveView collection is empty before, 
        /// and <see cref="AddLiveViewMetadata"/> fails for subsequent calls, leaving the default LiveView non-existant.
        /// </summary>
        private void CreateDefaultLiveView() {
            lock (_createDefaultLock) {
                // Created without saving; loadProject decides about the dirty state itself.
                LiveViewMetadata m =  CreateLiveView(Guid.NewGuid().ToString(), false);
                // The window is created at once so the default view has a screen to show.
                CreateOrGetLiveViewScreen(m.LiveViewID);
            }
        }
        /// <summary>
        /// Removes all LiveViews in the manager and optionally refreshes the ActionContainer.
        /// </summary>
        /// <param name="refreshActionContainer"><c>True</c> if after clearing, the action container made available
        /// by <see cref="IActionContainerProvider.ActionContainers"/> should be refreshed.</param>
        private void ClearLiveViews(bool refreshActionContainer)
        {
            IEnumerable<string> liveViewIDs;
            lock (liveViews)
            {
                // The keys are copied under the lock, because each DeleteLiveView call below
                // changes liveViews.
                liveViewIDs = liveViews.Keys.ToList();
            }

            // Each view is removed without saving or refreshing; the single refresh follows below.
            foreach (string liveViewID in liveViewIDs)
                DeleteLiveView(liveViewID,false,false);
            // Free Action Container
            if (refreshActionContainer)
            {
                OnActionsChanged();
                GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
                GuiActionManager.getInstance()?.tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
            }
       }

        #region LiveView ActionContainer

        /// <summary>
        /// Only REMOVED messages matter here. The deleted device ID is dropped from every view, and
        /// each removal can mark that view dirty through its event.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs e) {
            // remove device from all liveviews (in case a device is removed)
            if (e.Type == AbstractChangedMessage.EChangeType.REMOVED) {
                foreach (LiveViewMetadata lv in LiveViews) {
                    lv.RemoveDevice(e.ID);
                }
            }
        }

        /// <summary>
        /// A deleted group is dropped from every view. For an added group, a pending entry from
        /// CreateNewGroupFromDevices names the view the group was created from, and the group is
        /// added there.
        /// </summary>
        private void OnDeviceGroupChanged(object sender, DeviceGroupChangedEventArgs e) {
            // remove group from all liveviews (in case a group is removed)
            if (e.Type == AbstractChangedMessage.EChangeType.REMOVED) {
                foreach (LiveViewMetadata lv in LiveViews) {
                    lv.RemoveDeviceGroup(e.ID);
                }
            } else if (e.Type == AbstractChangedMessage.EChangeType.ADDED) {
                // group created?
                lock (_createdGroupsByLiveView) {
                    if (_createdGroupsByLiveView.ContainsKey(e.ID)) {
                        LiveViewMetadata tmp = LiveViews.FirstOrDefault(c => c.LiveViewID.Equals(_createdGroupsByLiveView[e.ID]));
                        if (tmp != null) {
                            tmp.AddDeviceGroup(new LiveViewDeviceGroupMetadata(e.ID));
                        }
                        // The pending entry is removed even when its view no longer exists, so the
                        // map does not grow.
                        _createdGroupsByLiveView.Remove(e.ID);
                    }
                }
            }
        }

        private void OnContainerVisibleChanged(string containerId, bool visible) {
            ContainerVisibleChanged?.Invoke(this, new VisibleChangedEventArgs(containerId, visible));
        }

        /// <summary>
        /// This ID is reused as the action-provider and facade-parameter-provider ID.
        /// </summary>
        string IActionContainerProvider.ID => "LiveViewManager";

        /// <summary>
        /// Two shared context menus plus one MENU_STRIP container per registered view, keyed by
        /// view ID. With three views, this yields five containers.
        /// </summary>
        ReadOnlyCollection<ActionContainerMetadata> IActionContainerProvider.ActionContainers {
            get {
                List<ActionContainerMetadata> result = new List<ActionContainerMetadata> {
                    new ActionContainerMetadata(LIVEVIEW_CONTEXT_CONTAINER_ID, EActionContainerType.CONTEXT_MENU),
                    new ActionContainerMetadata(ICON_CONTEXT_CONTAINER_ID, EActionContainerType.CONTEXT_MENU)
                };
                lock (_liveViewIds) {
                    foreach (String id in _liveViewIds) {
                        result.Add(new ActionContainerMetadata(id, EActionContainerType.MENU_STRIP));
                    }
                }
                return result.AsReadOnly();
            }
        }

        /// <summary>
        /// The shared context menus count as visible while any window is visible. A per-view strip
        /// is visible only when that view's window is open and visible, and unknown IDs give false.
        /// </summary>
        bool IActionContainerProvider.getVisible(String containerId) {
            if (LIVEVIEW_CONTEXT_CONTAINER_ID.Equals(containerId) || ICON_CONTEXT_CONTAINER_ID.Equals(containerId)) {
                lock (_openLiveViews) {
                    return _openLiveViews.Any(c => c.Value.Visible);
                }
            }
            lock (_openLiveViews) {
                return _openLiveViews.ContainsKey(containerId) && _openLiveViews[containerId].Visible;
            }
        }

        /// <summary>
        /// The window that is visible and is the main form's active dock content, or null. Since it
        /// is matched by reference, at most one window can qualify.
        /// </summary>
        LiveStageView SelectedLiveView {
            get {
                lock (_openLiveViews) {
                    return _openLiveViews.Values.SingleOrDefault(
                        c => c.Visible && ReferenceEquals(c, WindowManager.getInstance().MainFormWindow.DockPanel.ActiveContent))
                        ;
                }
            }
        }

        /// <summary>
        /// Adds devices and groups to the active window's view. Without one, the view at OrderIndex
        /// 0 is used, as allowed by two GUI settings that both default to true. Each ID is tried as
        /// a device first and then as a group, and IDs that are neither are skipped. Nothing
        /// happens while disconnected.
        /// </summary>
        public void AddDevicesAndGroupsToSelectedLiveview(IEnumerable<string> devicesAndGroups, bool reposition) {
            LiveStageView selectedLv = SelectedLiveView;
            if (ConnectionManager.getInstance().Connected) {
                LiveViewMetadata meta = null;
                LiveViewMetadata metaGroups = null;
                Point? pos = null;
                if (selectedLv != null) {
                    // add to selected liveview
                    meta = metaGroups = selectedLv.Metadata;
                    pos = selectedLv.LastLvContextLocation;
                } else {
                    if (SettingsManager.getInstance()
                        .getUnregisteredGuiSetting("LIVEVIEW.AUTO_ADD_DEVICES_TO_FIRST_LIVEVIEW", true))
                        meta = LiveViews.FirstOrDefault(c => c.OrderIndex == 0);
                    if (SettingsManager.getInstance()
                        .getUnregisteredGuiSetting("LIVEVIEW.AUTO_ADD_GROUPS_TO_FIRST_LIVEVIEW", true))
                        metaGroups = meta ?? LiveViews.FirstOrDefault(c => c.OrderIndex == 0);
                }
                if (meta!=null || metaGroups !=null) {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    foreach (string id in devicesAndGroups) {
                        bool added = false;
                        bool isGroup = false;
                        IDeviceOrGroupFacade facade = session.GetDeviceByID(id);
                        if (facade != null) {
                            // Device
                            added = meta?.AddDevice(new LiveViewDeviceMetadata(id)) ?? false;
                        } else {
                            // Group
                            facade = session.GetDeviceGroupByID(id);
                            isGroup = true;
                            if (facade != null) {
                                added = metaGroups?.AddDeviceGroup(new LiveViewDeviceGroupMetadata(id)) ?? false;
                            } else {
                                continue;
                            }
                        }
                        // pos is set only when an active window exists, so selectedLv is not null
                        // here. Each newly added icon is placed next to the previous one, because
                        // pos moves to every new position in turn.
                        if (added && reposition && pos.HasValue) {
                            Point newPos = selectedLv.getPositionForNewIcon(pos.Value.X, pos.Value.Y);
                            var liveViewMetadata = isGroup ? metaGroups : meta;
                            facade.setPositionForLiveView(liveViewMetadata.LiveViewID, newPos);
                            pos = newPos;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// The shared context menus get the active window, which can be null. Per-view containers
        /// get their own open window, or null.
        /// </summary>
        object IActionContainerProvider.getContext(String containerId) {
            if (ICON_CONTEXT_CONTAINER_ID.Equals(containerId) || LIVEVIEW_CONTEXT_CONTAINER_ID.Equals(containerId)) {
                return SelectedLiveView;
            }
            return GetLiveViewScreenInternal(containerId);
        }

        string IActionProvider.ID => ((IActionContainerProvider)this).ID;


        /// <summary>
        /// Built fresh on every read. The procedure submenu is added only while a window is active,
        /// because it depends on that window's selection.
        /// </summary>
        ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions { 
            get {
                List<ActionItemMetadata> result = new List<ActionItemMetadata>();
                result.AddRange(GetIconActions());
                result.AddRange(GetLiveViewActions());

                LiveStageView selected = SelectedLiveView;
                if (selected!=null)
                    result.AddRange(GetLiveViewActions(selected));
                return result.AsReadOnly();
            }
        }

        /// <summary>
        /// Registers one command-line action with the key "d", handled by
        /// CommandLineDeviceNumber_Command.
        /// </summary>
        ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions {
            get {
                List<CommandLineActionMetadata> result = new List<CommandLineActionMetadata> {
                     new CommandLineActionMetadata("ComLineActDeviceNumber", ((IActionProvider)this).ID, "d", CommandLineDeviceNumber_Command)
                };
                return result.AsReadOnly();
            }
        }

        void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) { }

        private void OnActionsChanged() {
            ActionsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Gives false for a null view, so menu items checked against a non-view context stay
        /// disabled.
        /// </summary>
        private bool iconsSelected(LiveStageView sender) {
            if (sender == null) return false;
            return sender.SelectedDevices.Any() || sender.SelectedDeviceGroups.Any();
        }

        /// <summary>
        /// Builds the icon actions. Every item except the sort menu goes into all per-view strips,
        /// and every item including the sort menu goes into the icon context menu.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetIconActions() {
            // Top Level
            ActionItemMetadata sortMenu = new ActionItemMetadata(
                "ActSortMenu",((IActionProvider)this).ID,
                T._("Sort Selection"),
                KnownIcons.SORT,
                EActionItemDisplayType.MENU_STRIP,
                    2,
                    "4_Sort");
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByName", ((IActionProvider)this).ID, T._("Sort by Name"),
                    KnownIcons.SORT_NAME_ASC, 
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "",
                    sortMenu,
                    SortByName_Click
                )
            );
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByDMXAddress", ((IActionProvider)this).ID, T._("Sort by DMXAddress"),
                    KnownIcons.SORT_UP, 
                    EActionItemDisplayType.MENU_STRIP,
                    2,
                    "",
                    sortMenu,
                    SortByDMXAddress_Click
                )
            );
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByDeviceNumber", ((IActionProvider)this).ID, T._("Sort by Device Number"),
                    KnownIcons.SORT_ASC, 
                    EActionItemDisplayType.MENU_STRIP,
                    3,
                    "",
                    sortMenu,
                    SortByDeviceNumber_Click
                )
            );
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByHorizon", ((IActionProvider)this).ID, T._("Sort by Horizon"),
                    KnownIcons.SORT_LEFT_RIGHT,
                    EActionItemDisplayType.MENU_STRIP,
                    4,
                    "",
                    sortMenu,
                    SortByHorizon_Click
                )
            );
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByVertical", ((IActionProvider)this).ID, T._("Sort by Vertical"),
                    KnownIcons.SORT_UP_DOWN, 
                    EActionItemDisplayType.MENU_STRIP,
                    5,
                    "",
                    sortMenu,
                    SortByVertical_Click
                )
            );
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByShuffle", ((IActionProvider)this).ID, T._("Shuffle"),
                    KnownIcons.SHUFFLE, 
                    EActionItemDisplayType.MENU_STRIP,
                    6,
                    "",
                    sortMenu,
                    SortByShuffle_Click
                )
            );
            sortMenu.AddSubAction(
                new ActionItemMetadata("ActSortByFlip", ((IActionProvider)this).ID, T._("Flip"),
                    "replace2",
                    EActionItemDisplayType.MENU_STRIP,
                    7,
                    "",
                    sortMenu,
                    SortByFlip_Click
                )
            );

            
            // Items with a CheckEnabledFunction depend on the icon selection of the context view.
            List<ActionItemMetadata> result = new List<ActionItemMetadata> {
                new ActionItemMetadata("ActNewGroupFromSelection", ((IActionProvider)this).ID, T._("Create Group from Selection"),
                    KnownIcons.DEVICE_GROUPS_PE +"_add_16",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "3_DIR",
                    null,
                    DoNewGroup_Action,null,null) {CheckEnabledFunction = (o, st, t) => iconsSelected(o as LiveStageView)},

                new ActionItemMetadata("ActNewGroupFromSelectionInLVContext", ((IActionProvider)this).ID, T._("Create Group from Selection"),
                    KnownIcons.DEVICE_GROUPS_PE +"_add_16",
                    EActionItemDisplayType.CONTEXT_MENU,
                    1,
                    "3_DIR",
                    null,
                    DoNewGroup_Action,null,null) {CheckEnabledFunction = (o, st, t) => iconsSelected(o as LiveStageView)},

                new ActionItemMetadata("ActCopyValues", ((IActionProvider)this).ID, T._("Copy Values"),
                    KnownIcons.COPY+"_16",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "1_Copy",
                    null,
                    DoCopy_Action,null,null) {CheckEnabledFunction = (o, st, t) => iconsSelected(o as LiveStageView)},
                new ActionItemMetadata("ActSelectAll", ((IActionProvider)this).ID, T._("Select All"),
                    KnownIcons.SELECT_ALL+"_16",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "1_Generic",
                    null,
                    SelectAll_Action
                ),
                new ActionItemMetadata("ActResetView", ((IActionProvider)this).ID, T._("Reset View"),
                    "rotate_left_16",
                    EActionItemDisplayType.MENU_STRIP,
                    2,
                    "1_Generic",
                    null,
                    ResetView_Action
                ),
                new ActionItemMetadata("ActShowNavigation", ((IActionProvider)this).ID, T._("Camera Controls"),
                    "signpost_16",
                    EActionItemDisplayType.MENU_STRIP,
                    3,
                    "1_Generic",
                    null,
                    ShowHideControls_Action
                ),
                new ActionItemMetadata("ActPasteValues", ((IActionProvider)this).ID, T._("Paste Values"),
                    KnownIcons.PASTE+"_16",
                    EActionItemDisplayType.MENU_STRIP,
                    2,
                    "1_Copy",
                    null,
                    DoPaste_Action,null,null) {CheckEnabledFunction = (o, st, t) => iconsSelected(o as LiveStageView) && o is LiveStageView ? ((LiveStageView)o).ValuePasteBufferOK : false}
                 ,new ActionItemMetadata("ActCreateVisualCopy", ((IActionProvider)this).ID, T._("Create visual copy"),
                    "",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "2_VisCop",
                    null,
                    CreateVisCop_Action)
                { CheckEnabledFunction = (o, st, t) => o is LiveStageView && ((LiveStageView)o).SelectedDevices.Exactly(1)},
                 new ActionItemMetadata("ActDeleteVisualCopy", ((IActionProvider)this).ID, T._("Delete visual copy"),
                    "",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "2_VisCop",
                    null,
                    DeleteVisCop_Action)
                { CheckEnabledFunction = (o, st, t) => o is LiveStageView && ((LiveStageView)o).SelectedDevices.Exactly(1) }
            };
            // The ID list is copied under the lock before the containers are assigned.
            lock (_liveViewIds) {
                foreach (ActionItemMetadata m in result)
                    m.AddDefaultContainers(_liveViewIds.ToArray());
            }
            // The sort menu is added after the per-view loop, so it appears only in the icon
            // context menu.
            result.Add(sortMenu);

            foreach(ActionItemMetadata m in result)
                m.AddDefaultContainers(ICON_CONTEXT_CONTAINER_ID);
            
            return result;
        }

        /// <summary>
        /// Builds the view actions: a Show/Hide submenu whose check marks come from getOptionState,
        /// plus background, lock, and properties items. The Show/Hide parent goes into every
        /// per-view strip and, with the others, into the view context menu.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetLiveViewActions() {
            ActionItemMetadata parent = new ActionItemMetadata(
                    "ActShowMenu",((IActionProvider)this).ID,
                    T._("Show / Hide"),
                    "view",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "4_Show");

            // add Show-Submenus

            parent.AddSubAction(new ActionItemMetadata("ActShowDevNumber", ((IActionProvider)this).ID, T._("Device / Group Number"),
                    null,EActionItemDisplayType.MENU_STRIP,1,"1_ShowHide",
                    parent,
                    ShowDevNumber_Action)
            {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.DEVICE_NUMBER, s)});
            parent.AddSubAction(new ActionItemMetadata("ActShowSelNumber", ((IActionProvider)this).ID, T._("Selection Number"),
                    null,EActionItemDisplayType.MENU_STRIP,2,"1_ShowHide",
                    parent,
                    ShowSelNumber_Action)
            {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.SEL_NUMBER,s)});
            parent.AddSubAction(new ActionItemMetadata("ActShowDevName", ((IActionProvider)this).ID, T._("Device Name"),
                    null,EActionItemDisplayType.MENU_STRIP,3,"1_ShowHide",
                    parent,
                    ShowDevName_Action)
            {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.DEVICE_NAME, s)});
            parent.AddSubAction(new ActionItemMetadata("ActShowInt", ((IActionProvider)this).ID, T._("Intensity"),
                    null,EActionItemDisplayType.MENU_STRIP,4,"1_ShowHide",
                    parent,
                    ShowInt_Action)
            {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.INTENSITY, s)});
            parent.AddSubAction(new ActionItemMetadata("ActShowGrid", ((IActionProvider)this).ID, T._("Grid"),
                    null,EActionItemDisplayType.MENU_STRIP,5,"1_ShowHide",
                    parent,
                    ShowGrid_Action)
            {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.GRID, s)});
            // Unlike its siblings, this item is typed CONTEXT_MENU.
            parent.AddSubAction(new ActionItemMetadata("ActShowMenuStrip", ((IActionProvider)this).ID, T._("Menu Strip"),
                    null,EActionItemDisplayType.CONTEXT_MENU,6,"1_ShowHide",
                    parent,
                    ShowMenuStrip_Action)
            {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.SHOW_MENU_STRIP, s)});

            lock (_liveViewIds) {
                parent.AddDefaultContainers(_liveViewIds.ToArray());
            }

            var topLevel = new List<ActionItemMetadata> {
                new ActionItemMetadata("ActEditBackround", ((IActionProvider)this).ID, T._("Edit Background"),
                    "window_edit",
                    EActionItemDisplayType.MENU_STRIP,
                    1,
                    "2_BG",
                    null,
                    EditBackground_Action),
                new ActionItemMetadata("ActLockIcon", ((IActionProvider)this).ID, T._("Lock icon position"),
                        "_lock",
                        EActionItemDisplayType.CONTEXT_MENU,
                        1,
                        "3_Lock",
                        null,
                        LockIcon_Action)
                    {ItemCheckedFunction = (o, s, t) => getOptionState(ELiveViewOptions.LOCK_ICON_POSITON, s)},
                parent,
                new ActionItemMetadata("ActShowProperties", ((IActionProvider)this).ID, "Properties",
                    KnownIcons.PROPERTIES,
                    EActionItemDisplayType.CONTEXT_MENU,
                    0,
                    int.MaxValue+"_prop",
                    null,
                    ShowProperties_Action)
            };
            // Every top-level item, including the Show/Hide parent, also goes into the view
            // context menu.
            foreach (ActionItemMetadata m in topLevel)
                m.AddDefaultContainers(LIVEVIEW_CONTEXT_CONTAINER_ID);
            return topLevel;
        }

        /// <summary>
        /// Builds a Procedures context submenu from the procedures of the selected devices and
        /// groups, without duplicates and sorted by name. It is enabled only when it has entries.
        /// Nothing is offered while disconnected.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetLiveViewActions(LiveStageView view) {
            if (!ConnectionManager.getInstance().Connected)
                return Enumerable.Empty<ActionItemMetadata>();
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;

            var procedures = new ActionItemMetadata("ActProcedures", ((IActionProvider)this).ID, T._("Procedures"), null, EActionItemDisplayType.CONTEXT_MENU,1, "3_Procedures");
            // dynamic load
            procedures.CheckEnabledFunction = (o, st, t) => procedures.SubActions.Count > 0;
            var topLevel = new List<ActionItemMetadata> {procedures};

            // devices and groups in this view
            List<IDeviceFacade> devs = view.SelectedDevices.Select(c => session.GetDeviceByID(c.DeviceID)).NotNull().ToList();
            List<IDeviceGroupFacade> gr = view.SelectedDeviceGroups.Select( c => session.GetDeviceGroupByID(c.DeviceGroupID)).NotNull().ToList();
            // Procedures marked SingleExecution are enabled only when exactly one device and no
            // group are selected. With two devices selected, only1Device is false, so such items
            // are disabled.
            bool only1Device = devs.Count == 1 && gr.Count == 0;

            // The index i after sorting becomes each item's position. The ProcedureMetadata goes
            // into Tag for CallProcedure_Action.
            foreach (ActionItemMetadata m in devs.SelectMany(c => c.Procedures).Concat(gr.SelectMany(c => c.Procedures)).Distinct().OrderBy(c => c.Name,CompareTools.StringComparer).Select((c,i) => new  ActionItemMetadata(
                    "ActCallProcedure/" + c.Name, ((IActionProvider)this).ID, c.IsKnownProcedure ? T._(c.Name) : c.Name, c.SmallIcon,
                    EActionItemDisplayType.CONTEXT_MENU, i, "3_Procedure", procedures,
                    CallProcedure_Action) {Tag = c, CheckEnabledFunction = (o,st,t) => !c.SingleExecution | only1Device}))
                procedures.AddSubAction(m);

            foreach (ActionItemMetadata m in topLevel)
                m.AddDefaultContainers(ICON_CONTEXT_CONTAINER_ID);
            return topLevel;
        }

        /// <summary>
        /// Runs on left-button release. It merges the directly selected devices with the members of
        /// the selected groups, and Union removes duplicates. Only the item from the view context
        /// menu asks for the new group to be placed.
        /// </summary>
        private void DoNewGroup_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            LiveStageView s = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            if (s!=null && !down && buttons==EMouseButtons.Left) {
                if (ConnectionManager.getInstance().Connected) {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    IEnumerable<string> selectedDevices = s.SelectedDevices.Select(c => c.DeviceID).Union(
                        s.SelectedDeviceGroups.Select(c => session.GetDeviceGroupByID(c.DeviceGroupID)).NotNull()
                            .SelectMany(c => c.GUIDevices)
                            .Select(c => c.ID));

                    CreateNewGroupFromDevices(selectedDevices.ToArray(), s.Metadata.LiveViewID, meta!=null && meta.ActionID == "ActNewGroupFromSelectionInLVContext");
                }
            }
        }

        /// <summary>
        /// Creates a device group through the kernel command, names it with NextName, optionally
        /// places it in the source view, and then adds the devices. Returns null when no devices
        /// are given or the create command returns null.
        /// </summary>
        public IDeviceGroupFacade CreateNewGroupFromDevices(string[] devices,
            string sourceLiveViewId = null, bool reposition = false) {
            if (devices != null && devices.Length > 0) {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                ICommand addCommand = session.getCommandInstance("Kernel", "addDeviceToDeviceGroup");
                ICommand createCommand = session.getCommandInstance("Kernel", "createDeviceGroup");

                string newgr = (string)createCommand.execute();
                if (newgr != null) {
                    Point? pos = null;
                    if (sourceLiveViewId != null) {
                        lock (_createdGroupsByLiveView) {
                            // Records the source view so that OnDeviceGroupChanged adds the group
                            // to that view when the ADDED message for it arrives.
                            _createdGroupsByLiveView[newgr] = sourceLiveViewId;
                        }
                        if (reposition) {
                            LiveStageView s = GetLiveViewScreenInternal(sourceLiveViewId);
                            if (s != null) {
                                // The position of the last right-clicked item wins over the last
                                // right-click position on the view. getPositionForNewIcon then
                                // turns the chosen point into the place for the new icon.
                                pos = s.LastItemContextLocation ?? s.LastLvContextLocation;
                                if (pos.HasValue) {
                                    pos = s.getPositionForNewIcon(pos.Value.X, pos.Value.Y);
                                }
                            }
                        }
                    }
                    IDeviceGroupFacade grf = session.GetDeviceGroupByID(newgr);

                    grf.Name = LumosTools.NextName(session.DeviceGroups.Select(c => c.Name), T._("New SelectionDeviceGroup"));
                    if (pos.HasValue )
                        grf.setPositionForLiveView(sourceLiveViewId,pos.Value);

                    addCommand.execute(newgr, devices);
                    return grf;
                }
            }
            return null;
        }

        /// <summary>
        /// Like the handlers below it, this one acts on left-button release. It targets the active
        /// window, falling back to the window that owns the clicked menu item.
        /// </summary>
        private void DoCopy_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            sel?.CopySelectedGroupValues();
        }

        private void DoPaste_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            sel?.PasteSelectedGroupValues();
        }

        private void SelectAll_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            sel?.SelectAll();
        }

        private void ResetView_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            sel?.ResetCameraView();
        }

        private void ShowHideControls_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            sel?.ToggleCameraControlOverlay();
        }

        /// <summary>
        /// Flipping the option updates both the metadata and the menu check mark; see
        /// toggleOptionState.
        /// </summary>
        private void LockIcon_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            this.toggleOptionState(sender, ELiveViewOptions.LOCK_ICON_POSITON);
        }

        /// <summary>
        /// Opens the view's ItemConfig dialog modally over the main form and disposes it
        /// afterwards.
        /// </summary>
        private void ShowProperties_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            if (sel!=null)
            using (ItemConfig c = new ItemConfig(sel.Metadata, false, true)) {
                c.ShowDialog(WindowManager.getInstance().MainFormWindow);
            }
        }

        private void ShowDevNumber_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            this.toggleOptionState(sender, ELiveViewOptions.DEVICE_NUMBER);
        }

        private void ShowSelNumber_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            this.toggleOptionState(sender, ELiveViewOptions.SEL_NUMBER);
        }

        private void ShowDevName_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            this.toggleOptionState(sender, ELiveViewOptions.DEVICE_NAME);
        }

        private void ShowInt_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            this.toggleOptionState(sender, ELiveViewOptions.INTENSITY);
        }

        private void ShowGrid_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left) return;
            this.toggleOptionState(sender, ELiveViewOptions.GRID);
        }

        private void ShowMenuStrip_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (down || buttons != EMouseButtons.Left)
                return;
            this.toggleOptionState(sender, ELiveViewOptions.SHOW_MENU_STRIP);
        }

        /// <summary>
        /// A container ID that names a view gives that view's option. The shared context-menu IDs
        /// match no view, so they fall back to the active window, and the result is false when
        /// there is none.
        /// </summary>
        private bool getOptionState(ELiveViewOptions option, string containerId) {
            // global menu
            if (containerId != null) {
                var lv = LiveViews.FirstOrDefault(c => c.LiveViewID.Equals(containerId));
                if (lv != null)
                    return lv.HasOption(option);
            }
            LiveStageView sel = SelectedLiveView;
            if (sel==null)
                return false;
            return sel.Metadata.HasOption(option);
        }

        /// <summary>
        /// Only ToolStripMenuItem senders are handled, since the check mark is set on the item
        /// directly after flipping the option in the metadata.
        /// </summary>
        private void toggleOptionState(object sender, ELiveViewOptions option) {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            if (tsmi == null)
                return;
            LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(tsmi);
            if (sel==null)
                return;
            if (sel.Metadata.HasOption(option)) {
                sel.Metadata.ClearOption(option);
                tsmi.CheckState = CheckState.Unchecked;
            } else {
                sel.Metadata.SetOption(option);
                tsmi.CheckState = CheckState.Checked;
            }
        }

        /// <summary>
        /// Walks from a submenu item up to its top-level item and takes the ToolStrip that owns it.
        /// The view comes from that strip's Tag or, failing that, from the nearest parent control
        /// that is a LiveStageView.
        /// </summary>
        private LiveStageView GetStageViewByToolStripItem(ToolStripItem p) {
            if (p == null) return null;
            // walk to root owner
            while (p.OwnerItem != null) p = p.OwnerItem;

            // get ToolStrip
            ToolStrip o = p.Owner;

            // Tag set
            LiveStageView result = o.Tag as LiveStageView;

            // get parent
            if (result == null) {
                for (Control c = o.Parent; c != null && result == null; c = c.Parent) {
                    result = c as LiveStageView;
                }
            }
            return result;
        }

        /// <summary>
        /// Reacts to release of any button. Choosing clear resets the background and layout,
        /// exactly one selected image sets both, and any other selection leaves them as they were.
        /// Errors are logged instead of thrown.
        /// </summary>
        private void EditBackground_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            try {
                if (!down) {
                    LiveStageView sel = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
                    if (sel != null) {
                        using (PictureSelector ps = new PictureSelector(EResourceDataType.Picu) {
                            LayoutVisible = true,
                            ClearPicturePossible = true,
                        }) {
                            ps.SetSelectedID(sel.Metadata.Background);
                            ps.ImageLayout = sel.Metadata.BackgroundLayout;
                            if (ps.ShowDialog(WindowManager.getInstance().MainFormWindow)==DialogResult.OK) {
                                if (ps.ClearPictureSelected) {
                                    sel.Metadata.Background = null;
                                    sel.Metadata.BackgroundLayout = ImageLayout.None;
                                } else if (ps.SelectedImages.Exactly(1)) {
                                    sel.Metadata.Background = ps.SelectedImages.First().ID;
                                    sel.Metadata.BackgroundLayout = ps.ImageLayout;
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                log.Error("Can't open Picture Selector.",ex);
            }
        }

        /// <summary>
        /// The sort handlers take no arguments and act only on the active window, without the
        /// menu-item fallback.
        /// </summary>
        private void SortByName_Click() {
            SelectedLiveView?.SortByName();
        }

        private void SortByDMXAddress_Click() {
            SelectedLiveView?.SortByDMXAddress();
        }

        private void SortByDeviceNumber_Click() {
            SelectedLiveView?.SortByDeviceNumber();
        }

        private void SortByHorizon_Click() {
            SelectedLiveView?.SortByHorizon();
        }

        private void SortByVertical_Click() {
            SelectedLiveView?.SortByVertical();
        }
        private void SortByShuffle_Click() {
            SelectedLiveView?.SortByShuffle();
        }

        private void SortByFlip_Click() {
            SelectedLiveView?.SortByFlip();
        }

        /// <summary>
        /// Adds a visual copy by giving the first selected device a new GUID alias. Reacts to
        /// release of any button.
        /// </summary>
        private void CreateVisCop_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            LiveStageView s = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            if (!down && s!=null) {
                var one = s.SelectedDevices.FirstOrDefault();
                if (one == null) return;
                one.AddAlias(Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Removes every alias of the first selected device.
        /// </summary>
        private void DeleteVisCop_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            LiveStageView s = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            if (!down && s != null) {
                var one = s.SelectedDevices.FirstOrDefault();
                if (one == null) return;
                one.Aliases.ForEach(a => one.RemoveAlias(a),true);
            }
        }

        /// <summary>
        /// Runs the procedure stored in the item's Tag on the selected groups and devices through
        /// the kernel's executeProcedure command, passing the view's name as the last argument.
        /// </summary>
        private void CallProcedure_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            LiveStageView s = SelectedLiveView??GetStageViewByToolStripItem(sender as ToolStripItem);
            if (!down && s != null && meta.Tag is ProcedureMetadata && ConnectionManager.getInstance().Connected) {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand com = session.getCommandInstance("Kernel", "executeProcedure");

                string[] groups = s.SelectedDeviceGroups.Select(c => c.DeviceGroupID).ToArray();
                string[] devices = s.SelectedDevices.Select(c => c.DeviceID).ToArray();

                com.execute(groups, devices, (ProcedureMetadata)meta.Tag,s.Metadata.Name);
            }
        }

        /// <summary>
        /// Returns true whenever the command parses as device numbers, even if nothing gets
        /// selected. Devices are ordered as the numbers were typed. For typed numbers 5,2, the
        /// device numbered 5 comes first, and numbers matching no device are left out.
        /// </summary>
        private bool CommandLineDeviceNumber_Command(object sender, string command) {
            uint[] devices = DeviceOrGroupTools.GetDeviceOrGroupNumbers(command);
            if (devices != null) {
                if (ConnectionManager.getInstance().Connected) {
                    LiveStageView s = SelectedLiveView;
                    var sel = ConnectionManager.getInstance().GuiSession.Devices.Select(c => new { ID = c.ID, Pos = devices.IndexOf(c.Number)}).Where(c => c.Pos >= 0).OrderBy(c => c.Pos).Select(c => c.ID).ToArray();
                    if (s != null && sel.Length > 0) {
                        s.SelectDevices(true,true,false,sel);
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds one show item per view, sorted by name at positions 0 to n-1, followed by the Add
        /// Stage View item at position n. Always returns true.
        /// </summary>
        public bool GetMenuActions( ActionItemMetadata parent) {
            lock (liveViews) {
                int i = 0;
                foreach (LiveViewMetadata tmpm in liveViews.Values.OrderBy(c => c.Name,CompareTools.StringComparer)) {
                    // The loop variable is copied so that each DisplayNameFunction reads the
                    // current name of its own view.
                    var m = tmpm;
                    var tmppos = i++;
                    ActionItemMetadata submenuItem = new ActionItemMetadata(
                        "ActShowWindow/"+tmpm.LiveViewID, ((IActionProvider)this).ID,
                        null,
                        KnownIcons.STAGE_VIEW,
                        EActionItemDisplayType.MENU_STRIP,
                        tmppos,
                        "01_LiveViews",
                        parent,
                        ShowLiveView_Action) {DisplayNameFunction = () => m.Name, Tag = tmpm.LiveViewID};
                    parent.AddSubAction(submenuItem);
                }

                ActionItemMetadata addmenuItem = new ActionItemMetadata(
                    "ActAddLiveView",((IActionProvider)this).ID,
                    T._("Add Stage View"),
                    "add",
                    EActionItemDisplayType.MENU_STRIP,
                    i++,
                    "02_Management",
                    parent,
                    CreateLiveView_Click);
                parent.AddSubAction(addmenuItem);
                return true;
            }
        }

        /// <summary>
        /// The view ID stored in Tag selects the window to show.
        /// </summary>
        private void ShowLiveView_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down) {
            if (!down && buttons == EMouseButtons.Left) {
                if (meta.Tag is string) ShowLiveView((string)meta.Tag);
            }
        }

        private void CreateLiveView_Click() {
            CreateLiveView();
        }

        string IFacadeParameterProvider.ProviderID => ((IActionContainerProvider)this).ID;

        /// <summary>
        /// Lazy iterator, so the view snapshot is taken when the caller enumerates. For each view
        /// holding the device, it yields display type, position and size parameters carrying that
        /// view's name and ID. Groups get the same three, with display type defaulting to DEFAULT.
        /// </summary>
        IEnumerable<FacadeParameter> IFacadeParameterProvider.getProvidedParameters(IGUIFacade facade) {
            IDeviceFacade d = facade as IDeviceFacade;
            if (d != null) {
                foreach (LiveViewMetadata tmpm in LiveViews.Where(c => c.Devices.Any(e => e.DeviceID.Equals(d.ID)))) {
                    yield return new FacadeParameter(FacadeParameter.PARA_DEVICE_DISPLAY_TYPE, tmpm.Name, tmpm.LiveViewID, typeof (EDeviceDisplayType));
                    yield return new FacadeParameter(FacadeParameter.PARA_POSITION, tmpm.Name, tmpm.LiveViewID, typeof (Point));
                    yield return new FacadeParameter(FacadeParameter.PARA_SIZE, tmpm.Name, tmpm.LiveViewID, typeof (Size));
                }
            }
            var g = facade as IDeviceGroupFacade;
            if (g !=null) {
                foreach (LiveViewMetadata tmpm in LiveViews.Where(c => c.DeviceGroups.Any(e => e.DeviceGroupID.Equals(((IGUIDeviceOrGroup)g).ID)))) {
                    yield return new FacadeParameter(FacadeParameter.PARA_POSITION, tmpm.Name, tmpm.LiveViewID, typeof (Point));
                    FacadeParameter tmp = new FacadeParameter(FacadeParameter.PARA_SIZE, tmpm.Name, tmpm.LiveViewID, typeof (Size));
                    yield return tmp;
                    tmp = new FacadeParameter(FacadeParameter.PARA_DEVICE_DISPLAY_TYPE, tmpm.Name, tmpm.LiveViewID, typeof (EDeviceDisplayType)) {DefaultValue = EDeviceDisplayType.DEFAULT};
                    yield return tmp;
                }
            }
        }

        void IFacadeParameterProvider.providedParameterChanged(IGUIFacade facade, FacadeParameter parameter, Object newValue) {
        }

        /// <summary>
        /// Before a parameter value is read, the visible open window for the parameter's CategoryID
        /// writes its live value into the facade, so the read does not return a stale position.
        /// </summary>
        void IFacadeParameterProvider.getParameterValueHook(IGUIFacade facade, FacadeParameter parameter) {
            lock (_openLiveViews) {
                if (_openLiveViews.ContainsKey(parameter.CategoryID)) {
                    LiveStageView l = _openLiveViews[parameter.CategoryID];
                    if (l != null && l.Visible)
                        l.WriteFacadeParameter(facade,parameter);
                }
            }
        }

        /// <summary>
        /// Copies position and size, then the display type. Any value missing in the source view is
        /// left unset in the target.
        /// </summary>
        public void CopyDeviceParameters(IDeviceFacade device, string sourceLiveViewId, string targetLiveViewId) {
            CopyDeviceOrGroupParameters(device,sourceLiveViewId,targetLiveViewId);
            EDeviceDisplayType? type = device.getDisplayTypeForLiveView(sourceLiveViewId);
            if (type != null)
                device.setDisplayTypeForLiveView(targetLiveViewId,type.Value);
        }

        /// <summary>
        /// A null device or group throws. Position and size are copied one by one, and a missing
        /// value is skipped.
        /// </summary>
        public void CopyDeviceOrGroupParameters(IDeviceOrGroupFacade deviceOrGroup, string sourceLiveViewId, string targetLiveViewId) {
            if (deviceOrGroup == null) throw new ArgumentNullException(nameof(deviceOrGroup));

            Point? pos = deviceOrGroup.getPositionForLiveView(sourceLiveViewId);
            if (pos != null)
                deviceOrGroup.setPositionForLiveView(targetLiveViewId, pos.Value);
            Size? size = deviceOrGroup.getSizeForLiveView(sourceLiveViewId);
            if (size != null)
                deviceOrGroup.setSizeForLiveView(targetLiveViewId, size.Value);
        }

#region dirty helper
        /// <summary>
        /// Settings resource read by loadProject and written by saveProject.
        /// </summary>
        private static readonly LumosResourceMetadata liveViewSettingsFile = new LumosResourceMetadata("LiveView.xml", ELumosResourceType.Settings);
        /// <summary>
        /// Project-explorer branch created and registered in initialize.
        /// </summary>
        private LiveViewBranch lvBranch;

        /// <summary>
        /// Maps new group IDs to the view they were created from, until the matching ADDED message
        /// arrives.
        /// </summary>
        private readonly Dictionary<String, String> _createdGroupsByLiveView = new Dictionary<string, string>();
        /// <summary>
        /// Autosave timer; see SaveDirtyLvTimerOnTick.
        /// </summary>
        private readonly Timer _saveDirtyLvTimer = new Timer();
        /// <summary>
        /// IDs of views changed since the last save that cleared the dirty state.
        /// </summary>
        private readonly HashSet<string> _dirtyLv = new HashSet<string>();
        /// <summary>
        /// Copy of the registered view IDs, read by the action and container builders under its own
        /// lock.
        /// </summary>
        private readonly HashSet<string> _liveViewIds = new HashSet<string>();
        
        /// <summary>
        /// The timer is enabled at construction with a 60000 ms interval.
        /// </summary>
        private LiveViewManager() {
            _saveDirtyLvTimer.Enabled = true;
            _saveDirtyLvTimer.Interval = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
            _saveDirtyLvTimer.Tick += SaveDirtyLvTimerOnTick;
        }

        /// <summary>
        /// Does nothing while no view is dirty. The timer is off during the save so no tick starts
        /// another one, and the finally turns it back on even after an error. While disconnected,
        /// the dirty set is kept and retried a minute later.
        /// </summary>
        private void SaveDirtyLvTimerOnTick(object sender, EventArgs e) {
            if (_dirtyLv.Empty()) return;

            try {
                _saveDirtyLvTimer.Enabled = false;
                if (ConnectionManager.getInstance().Connected)
                    ((IGuiProjectManager) this).saveProject(null);
            } finally {
                _saveDirtyLvTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Each change handler funnels into MarkAsDirty with the sending metadata.
        /// </summary>
        private void OnLiveViewNameChanged(object sender, LiveViewMetadataEventArgs args) {
            this.MarkAsDirty(sender as LiveViewMetadata);
        }

        private void OnLiveViewParameterChanged(object sender, EventArgs args) {
            this.MarkAsDirty(sender as LiveViewMetadata);
    }

        private void OnLiveViewDeviceAdded(object sender, LiveViewMetadataEventArgs args) {
            this.MarkAsDirty(sender as LiveViewMetadata);
    }

        private void OnLiveViewDeviceRemoved(object sender, LiveViewMetadataEventArgs args) {
            this.MarkAsDirty(sender as LiveViewMetadata);
        }

        private void OnLiveViewDeviceGroupAdded(object sender, LiveViewMetadataEventArgs args) {
        this.MarkAsDirty(sender as LiveViewMetadata);
    }
        private void OnLiveViewDeviceGroupRemoved(object sender, LiveViewMetadataEventArgs args) {
            this.MarkAsDirty(sender as LiveViewMetadata);
        }

        private void MarkAsDirty(LiveViewMetadata m)
        {
            // Senders that are not LiveViewMetadata arrive as null and are ignored.
            if (m == null) return;
            _dirtyLv.Add(m.LiveViewID);
        }

        
        /// <summary>
        /// Sets Dirty, then notifies LiveViewAdded listeners.
        /// </summary>
        private void OnLiveViewAdded(LiveViewMetadata m) {
            Dirty = true;
            LiveViewAdded?.Invoke(this, new LiveViewEventArgs(m));
        }

        /// <summary>
        /// Sets Dirty, then notifies LiveViewRemoved listeners.
        /// </summary>
        private void OnLiveViewRemoved(LiveViewMetadata m) {
            Dirty = true;
            LiveViewRemoved?.Invoke(this, new LiveViewEventArgs(m));
        }
        public event EventHandler<LiveViewEventArgs> LiveViewAdded;

        public event EventHandler<LiveViewEventArgs> LiveViewRemoved;
        #endregion
    }
}
