/*
 * Keeps the project's softdesks in a dictionary keyed by ID, lists them in the main menu, and
 * stores them as one master file plus one layout file per desk. The master file holds each desk's
 * ID, name and edit mode. Creating or deleting a desk runs on the main form's thread, raises
 * SoftdeskAdded or SoftdeskRemoved, refreshes the menus and removes the desk's input sources and
 * sinks. loadProject clears all desks, recreates each listed desk under its stored ID, then loads
 * its layout on the UI thread. Adding a desk or leaving edit mode starts a background save, but
 * only while connected. Dirty is set on add and remove, and cleared after a load or save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI;
using Lumos.GUI.Actions;
using JetBrains.Annotations;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Input.v2;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using Lumos.GUI.Windows.Softdesk.Controls;
using Lumos.GUI.Windows.Softdesk.Controls.Input;
using Lumos.GUI.Windows.Softdesk.PE;
using WeifenLuo.WinFormsUI.Docking;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.Windows.Softdesk.Designer;

namespace Lumos.GUI.Windows.Softdesk
{
    /// <summary>
    /// Singleton: the constructor is private and the only instance is _instance, returned by
    /// getInstance.
    /// </summary>
    public class SoftdeskManager : AbstractManagerAndService, IGuiProjectManager, IGuiManager, IManager, IActionProvider
    {
        /// <summary>
        /// Master file that lists every desk. Its name is also the resource name when
        /// SaveMetadataFile writes it.
        /// </summary>
        private static readonly LumosResourceMetadata SOFTDESK_META = new LumosResourceMetadata("SoftDeskMaster.xml", ELumosResourceType.ProjectData);
        /// <summary>
        /// Layout file name pattern, filled with the desk ID by GetSoftdeskFile. For example, ID
        /// "abc" gives "SoftDesk_abc.xml".
        /// </summary>
        private static readonly String SOFTDESK_FILE = "SoftDesk_{0}.xml";
        private static readonly SoftdeskManager _instance = new SoftdeskManager();

        public event EventHandler<SoftdeskEventArgs> SoftdeskAdded;
        public event EventHandler<SoftdeskEventArgs> SoftdeskRemoved;

        /// <summary>
        /// Guarded by locking the dictionary itself. The load and save methods lock on the manager
        /// instead, so two different locks are in play.
        /// </summary>
        private readonly Dictionary<String, SoftdeskModel> _softdeskModels = new Dictionary<String, SoftdeskModel>();
        /// <summary>
        /// Created on first access and cast back to the list type, so callers always get the same
        /// non-null list.
        /// </summary>
        public List<AbstractSDControl> SoftdeskClipboard => (List<AbstractSDControl>)(_softdeskClipboard ?? (_softdeskClipboard = new List<AbstractSDControl>()));
        // Typed object so that Mono, which has no WPF, can load this manager.
        private object _softdeskClipboard;
        private SoftdeskBranch _sdBranch;

        private SoftdeskManager() : base()
        {
        }

        public static SoftdeskManager getInstance()
        {
            return _instance;
        }
        private static String GetSoftdeskFile(String id) => String.Format(SOFTDESK_FILE, id);
        #region Management
        public SoftdeskModel CreateSoftdesk() => CreateSoftdesk(Guid.NewGuid().ToString());
        /// <summary>
        /// When called off the UI thread, it re-enters itself through the main form's Invoke and
        /// returns that result, so the model, its Softdesk element and the event handlers are
        /// always created on the UI thread. It throws AlreadyRegisteredException for an ID that is
        /// already present. OnSoftdeskAdded runs while the dictionary lock is still held.
        /// </summary>
        private SoftdeskModel CreateSoftdesk(String id)
        {
            if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                return (SoftdeskModel)WindowManager.getInstance().MainFormWindow.Invoke(new Func<String, SoftdeskModel>(CreateSoftdesk), id);
            lock (_softdeskModels)
            {
                if (_softdeskModels.ContainsKey(id))
                    throw new AlreadyRegisteredException("Softdesk with ID already existing");
                var model = new SoftdeskModel(id);
                model.SoftdeskName = LumosTools.NextName(_softdeskModels.Values.Select(c => c.SoftdeskName), T._("New Softdesk"));
                _softdeskModels.Add(id, model);
                OnSoftdeskAdded(model);
                return model;
            }
        }
        /// <summary>
        /// Unregisters every SDControlInputSource and SDControlInputSink known to InputManager, not
        /// just those of the cleared desks. Removal events are raised only after the dictionary is
        /// already empty.
        /// </summary>
        private void ClearSoftdesks()
        {
            lock (_softdeskModels)
            {
                var toRemove = _softdeskModels.Values.ToList();
                _softdeskModels.Clear();
                var inputSources = InputManager.getInstance().RegisteredGuiSources.OfType<SDControlInputSource>();
                InputManager.getInstance().UnregisterSources(inputSources, true);
                var inputSinks = InputManager.getInstance().RegisteredGuiSinks.OfType<SDControlInputSink>();
                InputManager.getInstance().UnregisterSinks(inputSinks, true);
                toRemove.ForEach(OnSoftdeskRemoved);
            }
        }
        /// <summary>
        /// The public path always saves, so a deleted desk's layout file is emptied and the master
        /// file is rewritten.
        /// </summary>
        public bool DeleteSoftdesk(String id) => DeleteSoftdesk(id, true);
        /// <summary>
        /// When save is true, the desk's layout file is overwritten with zero bytes rather than
        /// removed, and the master file is rewritten in the background without the desk. Returns
        /// false for an unknown ID.
        /// </summary>
        private bool DeleteSoftdesk(String id, bool save)
        {
            if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                return (Boolean)WindowManager.getInstance().MainFormWindow.Invoke(new Func<String, Boolean, Boolean>(DeleteSoftdesk), id, save);
            lock (_softdeskModels)
            {
                SoftdeskModel target;
                if (!_softdeskModels.TryGetValue(id, out target))
                    return false;
                _softdeskModels.Remove(id);
                // The desk's control IDs are collected first, so that only input sources and sinks
                // bound to this desk's controls are unregistered.
                HashSet<String> toDelete = target.SoftdeskElement.GetControls().Select(c => c.ID).ToHashSet();
                var inputSources = InputManager.getInstance().RegisteredGuiSources.OfType<SDControlInputSource>().Where(c => toDelete.Contains(c.ControlID));
                InputManager.getInstance().UnregisterSources(inputSources, true);
                var inputSinks = InputManager.getInstance().RegisteredGuiSinks.OfType<SDControlInputSink>().Where(c => toDelete.Contains(c.ControlID));
                InputManager.getInstance().UnregisterSinks(inputSinks, true);
                if (save)
                {
                    ResourceManager.getInstance().saveResource(EResourceType.ProjectData, new LumosResource(GetSoftdeskFile(target.SoftdeskID), new byte[0]));
                    Task.Run(() =>
                    {
                        if (ConnectionManager.getInstance().Connected)
                            SaveMetadataFile();
                    });
                }
                OnSoftdeskRemoved(target);
                return true;
            }
        }
        #endregion Management
        #region Properties
        public IEnumerable<SoftdeskModel> SoftdeskModels
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate it while desks are
                // added or removed on other threads.
                lock (_softdeskModels)
                    return _softdeskModels.Values.ToList().AsReadOnly();
            }
        }
        #endregion Properties
        #region Actions
        /// <summary>
        /// Builds menu entries only while connected. Each desk gets an entry sorted by name, and an
        /// "Add Softdesk" entry is always appended, so a connected call always returns true.
        /// </summary>
        public Boolean GetMenuActions([NotNull] ActionItemMetadata parent)
        {
            if (ConnectionManager.getInstance().Connected)
            {
                Int32 idx = 0;
                foreach (var sd in SoftdeskModels.OrderBy(c => c.SoftdeskName, CompareTools.StringComparer))
                {
                    var tmpsd = sd;
                    // Tag carries the desk ID so that ShowSoftdesk_Action can find the model when
                    // the entry is clicked.
                    ActionItemMetadata meta = new ActionItemMetadata("ActShowSoftdesk/" + sd.SoftdeskID, ((IActionProvider)this).ID, null, KnownIcons.SOFTDESK, EActionItemDisplayType.ALL, idx++, "01_Softdesks", parent, ShowSoftdesk_Action, null, null) { Tag = sd.SoftdeskID };
                    // The name is read each time the entry is displayed, so a rename shows without
                    // rebuilding the menu.
                    meta.DisplayNameFunction = () => tmpsd.SoftdeskName;
                    parent.AddSubAction(meta);
                }

                ActionItemMetadata actAdd = new ActionItemMetadata("ActAddSoftdesk", ((IActionProvider)this).ID, T._("Add Softdesk"), KnownIcons.ADD, EActionItemDisplayType.ALL, idx++, "02_Management", parent, CreateSoftdesk_Click, null, null);
                parent.AddSubAction(actAdd);
                return idx > 0;
            }
            return false;
        }

        #endregion Actions
        #region Events
        /// <summary>
        /// Marks the manager dirty, rebuilds the menus, hooks the edit-mode handler, and then
        /// notifies listeners. A background task rewrites the master file only if a connection
        /// exists when it runs.
        /// </summary>
        private void OnSoftdeskAdded([NotNull] SoftdeskModel m)
        {
            Dirty = true;
            RefreshMenuOnSoftdeskCreatedOrDeleted();
            this.AssignEvents(m, true);
            if (SoftdeskAdded != null)
                SoftdeskAdded(this, new SoftdeskEventArgs(m));
            Task.Run(() =>
            {
                if (ConnectionManager.getInstance().Connected)
                    SaveMetadataFile();
            });
        }
        /// <summary>
        /// Unlike adding, removal does not save the master file here. DeleteSoftdesk does that
        /// itself when save is true.
        /// </summary>
        private void OnSoftdeskRemoved([NotNull] SoftdeskModel m)
        {
            Dirty = true;
            RefreshMenuOnSoftdeskCreatedOrDeleted();
            this.AssignEvents(m, false);
            if (SoftdeskRemoved != null)
                SoftdeskRemoved(this, new SoftdeskEventArgs(m));
        }
        #endregion Events
        #region EventHandlers
        private void CreateSoftdesk_Click()
        {
            this.CreateSoftdesk();
        }
        /// <summary>
        /// Acts only on release of the left button. A desk with no controls (IsNew), or a click
        /// with either Shift key held, opens the designer; otherwise the desk is opened for use.
        /// </summary>
        private void ShowSoftdesk_Action(Object sender, ActionItemMetadata meta, EMouseButtons buttons, Boolean down)
        {
            if (!down)
            {
                if (buttons == EMouseButtons.Left)
                {
                    String id = meta.Tag as String;
                    if (id == null)
                        return;
                    SoftdeskModel sd = SoftdeskModels.FirstOrDefault(c => c.SoftdeskID == id);
                    if (sd == null)
                        return;
                    if (sd.IsNew || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                        this.DesignSoftdesk(sd);
                    else
                        this.OpenSoftdesk(sd);
                }
            }
        }

        /// <summary>
        /// A desk in edit mode goes to the designer instead. A desk without a parent gets a new
        /// SoftdeskWindow. A desk that is already hosted has its hosting form shown again through
        /// WindowManager.
        /// </summary>
        public void OpenSoftdesk(SoftdeskModel desk, bool fullscreen = false)
        {
            if (!desk.SoftdeskElement.IsEditMode)
            {
                desk.SoftdeskElement.DisableEditMode();
                if (desk.SoftdeskElement.Parent == null)
                {
                    SoftdeskWindow wnd = new SoftdeskWindow(desk);
                    if (!fullscreen)
                        WindowManager.getInstance().ShowWindow(wnd);
                    else
                    {
                        // The fullscreen path shows the window maximized and bypasses
                        // WindowManager.ShowWindow.
                        wnd.WindowState = FormWindowState.Maximized;
                        wnd.Show();
                    }
                }
                else if (desk.SoftdeskElement.HostingForm != null)
                    WindowManager.getInstance().ShowWindow(desk.SoftdeskElement.HostingForm as ToolWindow);
            }
            else
            {
                DesignSoftdesk(desk);
            }
        }
        public void DesignSoftdesk(SoftdeskModel desk)
        {
            // Edit mode is switched on before the designer opens.
            desk.SoftdeskElement.EnableEditMode();
            desk.DesignTool.OpenDesigner();
        }
        #endregion EventHandlers
        #region IManager
        void IManager.initialize()
        {
            // The project explorer branch and the action provider are registered before
            // initializeManager runs.
            this._sdBranch = new SoftdeskBranch();
            PEManager.getInstance().registerProjectExplorerBranch(this._sdBranch);
            GuiActionManager.getInstance().registerActionProvider(this);
            this.initializeManager();
        }
        void IManager.shutdown()
        {
            this.shutdownManager();
        }
        #endregion IManager
        #region IGuiManager
        /// <summary>
        /// Loading happens only if a project is already loaded when the connection comes up.
        /// </summary>
        public void connectionEstablished(LumosGUIIOContext context)
        {
            if (ProjectManager.getInstance().IsProjectLoaded)
                loadProject(context);
        }
        public void connectionClosing(LumosGUIIOContext context)
        {
            this.closeProject(context);
        }
        #endregion IGuiManager
        #region IGuiProjectManager
        public void loadProject(LumosGUIIOContext context)
        {
            lock (this)
            {
                // Removes all existing desks before reading, so a reload never mixes old and new
                // desks.
                this.ClearSoftdesks();
                if (!ResourceManager.getInstance().existsResource(EResourceType.ProjectData, SOFTDESK_META))
                {
                    Dirty = false;
                    return;
                }
                LumosResource meta = ResourceManager.getInstance().loadResource(EResourceAccess.Read, EResourceType.ProjectData, SOFTDESK_META);
                foreach (ManagedTreeItem child in meta.ManagedData.GetChildren("Softdesk"))
                {
                    String name = child.getValueOrDefault("Name", "Unknown");
                    // An entry without an ID is skipped with a warning pushed to the IO context,
                    // and loading continues.
                    if (!child.hasValue<String>("ID"))
                    {
                        context.PushIOError(new IOError(EErrorType.WARNING, Translatable.CreateTranslated(T._("Unable to load Softdesk: {0}", name)), this.ManagerName));
                        continue;
                    }
                    // A missing IsEditMode value counts as edit mode.
                    bool isEditMode = child.getValueOrDefault("IsEditMode", true);
                    // Reuses the stored ID, so the layout file name matches the one written
                    // earlier. A repeated ID in the master file makes CreateSoftdesk throw
                    // AlreadyRegisteredException.
                    SoftdeskModel model = CreateSoftdesk(child.getValue<String>("ID"));
                    model.SoftdeskName = name;
                    if (model.SoftdeskElement != null)
                    {
                        if (isEditMode)
                        {
                            model.SoftdeskElement.EnableEditMode();
                        }
                        else
                        {
                            model.SoftdeskElement.DisableEditMode();
                        }
                    }
                    LumosResourceMetadata desk = new LumosResourceMetadata(GetSoftdeskFile(model.SoftdeskID), ELumosResourceType.ProjectData);
                    // If the layout file is missing, the desk stays without controls. IsNew is
                    // then true, and a menu click opens the designer.
                    if (ResourceManager.getInstance().existsResource(EResourceType.ProjectData, desk))
                    {
                        LumosResource deskLoaded = ResourceManager.getInstance().loadResource(EResourceAccess.Read, EResourceType.ProjectData, desk);
                        // Layout loading touches UI controls, so it runs on the main form's
                        // thread. A failure is logged, and the desk stays registered with whatever
                        // was loaded.
                        Action load = () =>
                        {
                            try
                            {
                                model.SoftdeskElement.LoadFromManagedTree(deskLoaded.ManagedData);
                            }
                            catch (Exception ex)
                            {
                                log.Error("Unable to load Model for Softdesk {0}: {1}", ex, model.SoftdeskName, ex.Message);
                            }
                        };
                        if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                            WindowManager.getInstance().MainFormWindow.Invoke(load);
                        else
                            load();
                    }
                }
                // Reset here because each CreateSoftdesk call above set Dirty through
                // OnSoftdeskAdded.
                Dirty = false;
            }
        }
        public void closeProject(LumosGUIIOContext context)
        {
            lock (this)
            {
                this.ClearSoftdesks();
            }
        }
        public void saveProject(LumosGUIIOContext context)
        {
            lock (this)
            {
                // The master file is written first, then each desk's layout file.
                this.SaveMetadataFile();
                this.SoftdeskModels.ForEach(SaveSoftdeskModelFile, false);
                Dirty = false;
            }
        }
        /// <summary>
        /// Can also run from background tasks. The lock on the manager serializes it with loads and
        /// the other saves.
        /// </summary>
        private void SaveMetadataFile()
        {
            lock (this)
            {
                ManagedTreeItem meta = new ManagedTreeItem("Softdesks");
                foreach (SoftdeskModel sd in SoftdeskModels)
                {
                    ManagedTreeItem desk = new ManagedTreeItem("Softdesk");
                    desk.setValue("ID", sd.SoftdeskID);
                    desk.setValue("Name", sd.SoftdeskName);
                    desk.setValue("IsEditMode", sd.SoftdeskElement.IsEditMode);
                    meta.AddChild(desk);
                }
                ResourceManager.getInstance().saveResource(EResourceType.ProjectData, new LumosResource(SOFTDESK_META.Name, meta));
            }
        }

        /// <summary>
        /// Serializes the desk on the main form's thread, because doing so reads the control tree.
        /// A null element only logs a warning. Any exception is logged and not rethrown, so one
        /// failing desk does not stop saving the others.
        /// </summary>
        private void SaveSoftdeskModelFile(SoftdeskModel model)
        {
            lock (this)
            {
                try
                {
                    ManagedTreeItem itm = null;
                    if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                        itm = (ManagedTreeItem)WindowManager.getInstance().MainFormWindow.Invoke(new Func<ManagedTreeItem>(() => model.SoftdeskElement?.SaveToManagedTreeItem()));
                    else
                        itm = model.SoftdeskElement?.SaveToManagedTreeItem();
                    if (itm != null)
                    {
                        String file = GetSoftdeskFile(model.SoftdeskID);
                        ResourceManager.getInstance().saveResource(EResourceType.ProjectData, new LumosResource(file, itm));
                        log.Debug("Saved Softdesk {0}", model.SoftdeskName);
                    }
                    else
                        log.Warn("Unable to save Softdesk {0}", model.SoftdeskName);
                }
                catch (Exception ex)
                {
                    log.Error("Unable to save Softdesk {0}", ex, model.SoftdeskName);
                }
            }
        }

        [NotNull]
        System.Collections.ObjectModel.ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                // Managers this one depends on: connection, resources, actions, project explorer
                // and settings.
                var col = new List<Type>();
                col.Add(typeof(ConnectionManager));
                col.Add(typeof(ResourceManager));
                col.Add(typeof(GuiActionManager));
                col.Add(typeof(PEManager));
                col.Add(typeof(SettingsManager));
                return col.AsReadOnly();
            }
        }
        public bool Dirty { get; private set; }
        #endregion IGuiProjectManager
        #region Sdc Events
        /// <summary>
        /// Always unsubscribes first, so subscribing twice never adds the handler twice. Passing
        /// false only detaches it.
        /// </summary>
        private void AssignEvents(SoftdeskModel m, Boolean assign)
        {
            m.SoftdeskElement.EditModeChanged -= SoftdeskElement_EditModeChanged;
            if (assign)
            {
                m.SoftdeskElement.EditModeChanged += SoftdeskElement_EditModeChanged;
            }
        }

        /// <summary>
        /// Saves a desk's layout in the background only when it leaves edit mode, and only if still
        /// connected when the task runs.
        /// </summary>
        private void SoftdeskElement_EditModeChanged(object sender, EventArgs e)
        {
            Softdesk sd = sender as Softdesk;
            if (sd == null || sd.IsEditMode)
                return;
            Task.Run(() =>
            {
                if (ConnectionManager.getInstance().Connected)
                    this.SaveSoftdeskModelFile(sd.Model);
            });
        }
        #endregion Sdc Events
        /// <summary>
        /// Raises ActionsChanged, then refreshes the main menu and main strip containers so that
        /// GetMenuActions rebuilds the desk list.
        /// </summary>
        private void RefreshMenuOnSoftdeskCreatedOrDeleted()
        {
            OnActionsChanged();
            GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
            GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
        }
        #region IActionProvider
        public event EventHandler<EventArgs> ActionsChanged;
        String IActionProvider.ID => "SoftdeskManager";
        /// <summary>
        /// There is no fixed action list. The entries are built per call in GetMenuActions, and
        /// each carries its own handler, which is why ActionInvoked does nothing.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions => null;
        System.Collections.ObjectModel.ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions => null;

        void IActionProvider.ActionInvoked(System.Object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
        {
        }
        private void OnActionsChanged()
        {
            if (ActionsChanged != null)
                ActionsChanged(this, EventArgs.Empty);
        }
        #endregion IActionProvider
    }
}
