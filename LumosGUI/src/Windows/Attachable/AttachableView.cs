/*
 * Shows the attachables the kernel offers as icons in list views, one tab per group name, with a
 * saved-preset group whose items can be renamed, deleted, edited and created by dropping parameter
 * bags. When the window is connected or becomes visible, loadAttachables first reads the saved
 * group name and then all metadata through lookup commands, and createOrAddAttachable builds the
 * tabs through createNewTabPage; closing or hiding calls clearView, which sets _viewCleared so the
 * next load fills the views again. A left click raises SelectedAttachableChanged, whose own
 * handler stores the metadata that the timer uses to reload that item's preview image while its
 * list has focus. The Apply dropdown and the double-click menu both ask the kernel which
 * properties of the selected device group accept the attachable, group them by beam and send
 * setProgrammerAttachable when one is clicked. Three registered GUI settings control the toolbar
 * visibility, the icon size and the preview rate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosControls.Controls.ToolStrip;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Resource;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace Lumos.GUI.Windows.Attachable
{

    /// <summary>
    /// Implements IMessageListener so that kernel group-change messages reach onMessage, which
    /// refreshes the named group.
    /// </summary>
    public class AttachableView : BaseWindow.ToolWindow, IMessageListener
    {
        /// <summary>
        /// Image cache shared by every list view as both its large and small image list; items
        /// point into it through keys built by CreateKey.
        /// </summary>
        private readonly LazyImageList _imageList;
        /// <summary>
        /// Current square icon size, kept equal to ImageList.ImageSize; loadImage uses its height
        /// as the scale prefix and SetListViewSpacing sizes the cells from it.
        /// </summary>
        private Size _imageSize;
        /// <summary>
        /// System drag-size box centred on the last left mouse-down over an attachable;
        /// Rectangle.Empty means no drag may start.
        /// </summary>
        private Rectangle _dragDropRectangle;

        /// <summary>
        /// Group name returned by the kernel for saved presets; the saved-view handlers index
        /// attachableViews with it, so they rely on loadAttachables having created that tab.
        /// </summary>
        private string _savedGroupName;

        /// <summary>
        /// Clone of the bags open in the edit dialog, set only while ItemConfig is shown and then
        /// reset to null; itemConfig_PropertyChanged writes live changes into its first entry.
        /// </summary>
        private Dictionary<AttachablePresetMetadata, AttachableParameterBag> editingAttachableParameterBag;

        #region translation stuff
        /// <summary>
        /// Set only once every text has been translated; stays false if a lookup throws.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces the design-time texts of the menu items, toolbar buttons and window title with
        /// translated ones, each looked up by a key built from the control name with the English
        /// text passed alongside.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                // ReSharper disable LocalizableElement
                stripEdit.Text = LumosLIB.Tools.I18n.T._p("AttachableView.stripEdit.Text", "Edit");
                stripRename.Text = LumosLIB.Tools.I18n.T._p("AttachableView.stripRename.Text", "Rename");
                stripDelete.Text = LumosLIB.Tools.I18n.T._p("AttachableView.stripDelete.Text", "Delete");
                tsmiDelete.Text = LumosLIB.Tools.I18n.T._p("AttachableView.tsmiDelete.Text", "Delete");
                tsmiRename.Text = LumosLIB.Tools.I18n.T._p("AttachableView.tsmiRename.Text", "Rename");
                tsmiEdit.Text = LumosLIB.Tools.I18n.T._p("AttachableView.tsmiEdit.Text", "Edit");
                tsbApply.Text = LumosLIB.Tools.I18n.T._p("AttachableView.tsbApply.Text", "Apply");
                this.Text = LumosLIB.Tools.I18n.T._p("AttachableView.Text", "Effects and Filters");
                TabText = LumosLIB.Tools.I18n.T._p("AttachableView.TabText", "Effects and Filters");
                // ReSharper restore LocalizableElement
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, so the controls keep the English texts set in
                // InitializeComponent.
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Setting paths; AttachableView_GUISettingChanged switches on these same constants, so
        /// registration and change handling always agree.
        /// </summary>
        private const string ATTACHABLE_VIEW_SHOW_MENU_STRIP = "ATTACHABLE_VIEW.SHOW_MENU_STRIP";
        private const string ATTACHABLE_VIEW_ICON_SIZE = "ATTACHABLE_VIEW.ICON_SIZE";
        private const string ATTACHABLE_VIEW_PREVIEW_RATE = "ATTACHABLE_VIEW.PREVIEV-RATE";

        /// <summary>
        /// Maps each group name to its list view; the tab page holding that view carries the same
        /// name in its Tag, which is how SelectedListView finds it.
        /// </summary>
        private readonly Dictionary<string, ListView> attachableViews = new Dictionary<string, ListView>();
        /// <summary>
        /// Drives preview reloads; setPreviewRate sets its interval, connectionEstablished starts
        /// it and connectionClosing stops it, and several handlers detach its Tick around longer
        /// work.
        /// </summary>
        private readonly Timer _animationTimer = new Timer();
        /// <summary>
        /// Used only by ListViewItem_SetSpacing to send LVM_SETICONSPACING to a list view handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// True while no tabs are loaded; loadAttachables runs only in that state, so repeated
        /// connection and visibility events do not add items twice.
        /// </summary>
        private bool _viewCleared = true;
        /// <summary>
        /// Last metadata raised through SelectedAttachableChanged; read by Animation_Timer_Tick.
        /// </summary>
        private AttachableMetadata _selectedAttachableMetadata;

        private System.ComponentModel.IContainer components = null;
        private LumosTabControl attachableTabControl;
        private ContextMenuStrip cMenu;
        private LumosToolStripMenuItem stripRename;
        private LumosToolStripMenuItem stripDelete;
        private LumosToolStripMenuItem stripEdit;
        private ContextMenuStrip cmsProperties;
        private ToolStripContainer toolStripContainer1;
        private LumosToolStrip toolStrip1;
        private LumosToolStripButton tsmiEdit;
        private LumosToolStripButton tsmiRename;
        private LumosToolStripButton tsmiDelete;
        private LumosToolStripDropDownButton tsbApply;

        /// <summary>
        /// Raised on a left click on an item, after a preset edit, and with the edited bag on every
        /// live change in the edit dialog.
        /// </summary>
        public event EventHandler<SelectetAttachableChanged> SelectedAttachableChanged;


        /// <summary>
        /// InitializeComponent must run before TranslateForm because the translation writes into
        /// controls it creates.
        /// </summary>
        public AttachableView()
        {
            InitializeComponent();
            TranslateForm();
            _imageList = new LazyImageList(ResourceManager.getInstance());
            // 24 px is also the registered default icon size, so applying a stored value of 24
            // later returns early in setAttachableIconSize.
            _imageList.ImageList.ImageSize = _imageSize = new Size(24, 24);
            _imageList.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageList.TransparentColor = Color.Transparent;

            // With no tabs TabCount is 0, so the conditions in CheckMenuItems stop before touching
            // SelectedTab or attachableViews and every toolbar button starts disabled.
            CheckMenuItems();

            // Registered under the window Text, which TranslateForm has already set; icon size is
            // limited to 8–128 px with 24 as default, preview rate to 1–24 Hz with 10 as default.
            Lumos.GUI.Settings.SettingsManager.getInstance().registerGuiSetting(new org.symefen.lumos.Kernel.Settings.SettingsMetadata(org.symefen.lumos.Kernel.Settings.ESettingsRegisterType.APPLICATION, "Settings:GUI", new string[] { Text }, "Show Menu Strip", ATTACHABLE_VIEW_SHOW_MENU_STRIP, string.Empty, null), true);
            Lumos.GUI.Settings.SettingsManager.getInstance().registerGuiSetting(new org.symefen.lumos.Kernel.Settings.SettingsMetadata(org.symefen.lumos.Kernel.Settings.ESettingsRegisterType.APPLICATION, "Settings:GUI", new string[] { Text }, "Icon Size", ATTACHABLE_VIEW_ICON_SIZE, "Pixel", null) { Min = 8, Max = 128 }, 24);
            Lumos.GUI.Settings.SettingsManager.getInstance().registerGuiSetting(new org.symefen.lumos.Kernel.Settings.SettingsMetadata(org.symefen.lumos.Kernel.Settings.ESettingsRegisterType.APPLICATION, "Settings:GUI", new string[] { Text }, "Preview-Rate", ATTACHABLE_VIEW_PREVIEW_RATE, "Hz", null) { Min = 1, Max = 24 }, 10);

            // Subscribed before the stored values are applied, so later edits in the settings are
            // handled by AttachableView_GUISettingChanged.
            Lumos.GUI.Settings.SettingsManager.getInstance().GUISettingChanged += AttachableView_GUISettingChanged;

            // With no argument each setter reads the stored value; the preview rate sets the timer
            // interval before the timer is ever started.
            setMenuStripVisible();
            setIconSize();
            setPreviewRate();

            // Only hooked up here; the timer itself starts in connectionEstablished.
            _animationTimer.Tick += Animation_Timer_Tick;

            // Listening to its own event keeps _selectedAttachableMetadata in step with every
            // raise, including those from the edit dialog.
            this.SelectedAttachableChanged += AttachableView_SelectedAttachableChanged;

            Themes.ThemeManager.getInstance().ThemeChanged += AttachableView_ThemeChanged;
        }

        /// <summary>
        /// Both context menus take the renderer of the new theme.
        /// </summary>
        private void AttachableView_ThemeChanged(object sender, Themes.AbstractGUITheme theme)
        {
            cMenu.Renderer = cmsProperties.Renderer = theme.GetRenderer();
        }

        /// <summary>
        /// Puts the window in the configuration menu group.
        /// </summary>
        public override EMenuGroups MenuGroup
        {
            get
            {
                return EMenuGroups.Configuration;
            }
        }

        #region connection stuff

        /// <summary>
        /// Subscribes to device group changes so the Apply dropdown follows the selected group,
        /// then loads the tabs under suspended layout and starts the preview timer.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();

            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;

            SuspendLayout();
            loadAttachables();
            CheckMenuItems();
            ResumeLayout();

            _animationTimer.Start();
        }

        /// <summary>
        /// Timer ticks are marshalled to the UI thread before any control is touched.
        /// </summary>
        private void Animation_Timer_Tick(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => Animation_Timer_Tick(sender, e)));
                return;
            }

            var lv = SelectedListView;

            // Only a selected attachable that supports animation is refreshed, and only while the
            // current tab's list view has keyboard focus.
            if (_selectedAttachableMetadata == null || lv == null || !_selectedAttachableMetadata.SupportsAnimation || !lv.Focused)
                return;

            // Uses the same key the item was created with, so its ImageKey still resolves once the
            // image is back.
            var key = CreateKey(_selectedAttachableMetadata);

            // The cached image is dropped first so the following load stores a fresh one under the
            // same key.
            _imageList.RemoveByKey(key);

            SuspendLayout();
            try
            {
                // The '+' suffix stays in the image id that loadImage builds but is trimmed from
                // the list key, e.g. key "wave.png" gives id "24#wave.png+" stored under
                // "wave.png".
                loadImage(key + "+");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ResumeLayout(false);
                PerformLayout();
            }
        }

        /// <summary>
        /// Presets share their image file with the attachable they came from, so the SavedID is
        /// appended to keep their images apart: ImageFile "wave.png" with SavedID 7 gives
        /// "wave.png.7", plain metadata gives "wave.png".
        /// </summary>
        private string CreateKey(AttachableMetadata m)
        {
            var pm = m as AttachablePresetMetadata;

            if (pm != null)
                return m.ImageFile + "." + pm.SavedID;
            else
                return m.ImageFile;
        }

        /// <summary>
        /// Returns at once when the size is unchanged; otherwise detaches the timer, clears the
        /// cache, sets the new size and reloads the image of every tagged item in every view before
        /// resizing the cells.
        /// </summary>
        private void setAttachableIconSize(int size)
        {
            if (_imageSize.Width == size && _imageSize.Height == size) return;

            _animationTimer.Tick -= Animation_Timer_Tick;

            // Off the UI thread the call is reposted to it, and this call only detaches and
            // re-attaches the Tick handler.
            if (InvokeRequired)
                BeginInvoke(new Action(() => setAttachableIconSize(size)));
            else
            {

                // Clearing drops all images so each is loaded again with the new height in its
                // image id.
                _imageList.Clear();
                _imageList.ImageList.ImageSize = _imageSize = new Size(size, size);

                AttachableMetadata m = null;
                foreach (var kv in attachableViews)
                {
                    foreach (ListViewItem lvi in kv.Value.Items)
                    {
                        if (lvi.Tag != null)
                        {
                            m = (AttachableMetadata)lvi.Tag;
                            // Items whose metadata has no image file have nothing to reload.
                            if (!string.IsNullOrEmpty(m.ImageFile))
                                loadImage(CreateKey(m));
                        }
                    }

                    // Cell spacing depends on the icon size, so every view is resized after its
                    // images.
                    SetListViewSpacing(kv.Value);
                }
            }

            _animationTimer.Tick += Animation_Timer_Tick;
        }

        /// <summary>
        /// Skipped while the views are already filled; the saved group name is read before any tab
        /// is created because createNewTabPage compares names with it.
        /// </summary>
        private void loadAttachables()
        {
            if (!_viewCleared)
                return;
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                ICommand lcmd = session.getLookupCommand("/AttachableManager/SavedGroupType");
                _savedGroupName = (string)lcmd.execute();

                lcmd = session.getLookupCommand("/AttachableManager/AvailableAttachables");
                ReadOnlyCollection<AttachableMetadata> tempList = (ReadOnlyCollection<AttachableMetadata>)lcmd.execute();
                // Logs the count together with a stack trace of the caller.
                log.Debug("Refreshing All Attachable Groups: {0} Attachables recieved. {1}", tempList.Count, new System.Diagnostics.StackTrace(true));

                foreach (AttachableMetadata meta in tempList)
                    createOrAddAttachable(meta);

                // Makes sure the saved tab exists even when the kernel reports no presets.
                if (!attachableViews.ContainsKey(_savedGroupName))
                    createNewTabPage(_savedGroupName);

                // Only the saved view gets the context menu, F2/Delete keys and label editing;
                // LabelEdit stays off until a rename starts it.
                attachableViews[_savedGroupName].ContextMenuStrip = cMenu;
                attachableViews[_savedGroupName].LabelEdit = false;
                attachableViews[_savedGroupName].AfterLabelEdit += attachableListView_AfterLabelEdit;
                attachableViews[_savedGroupName].KeyDown += attachableListView_KeyDown;
                attachableViews[_savedGroupName].SelectedIndexChanged += attachableView_SelectedIndexChanged;


                // Set only after success; a NotConnectedException leaves it true so the next call
                // tries again.
                _viewCleared = false;
            }
            catch (NotConnectedException)
            { }
        }

        /// <summary>
        /// The timer stops first so no tick touches list views that clearView is about to dispose;
        /// CheckMenuItems then runs with no tabs and disables the toolbar.
        /// </summary>
        public override void connectionClosing()
        {
            _animationTimer.Stop();

            base.connectionClosing();
            clearView();
            CheckMenuItems();

            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            if (session != null)
                session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
        }
        /// <summary>
        /// Keeps the selection that the preview timer reads.
        /// </summary>
        private void AttachableView_SelectedAttachableChanged(object sender, SelectetAttachableChanged e)
        {
            _selectedAttachableMetadata = e.AttachableMetadata;
        }

        /// <summary>
        /// Forgets all views, then removes tab pages from last to first so the indices stay valid
        /// while removing, disposing each page with its list view.
        /// </summary>
        private void clearView()
        {
            log.Debug("Clearing View.");
            attachableViews.Clear();
            for (var i = attachableTabControl.Controls.Count - 1; i >= 0; i--)
            {
                var page = attachableTabControl.Controls[i];
                attachableTabControl.Controls.RemoveAt(i);
                page.Dispose();
            }

            _viewCleared = true;
        }
        #endregion

        /// <summary>
        /// Refreshes the contents of a attachable listview group.
        /// </summary>
        /// <param name="name">The group name.</param>
        private void refreshAttachableGroup(string name)
        {
            // Empties the existing view but keeps its tab; createOrAddAttachable then refills it
            // and creates a tab when the group is new.
            if (attachableViews.ContainsKey(name))
                attachableViews[name].Items.Clear();

            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            // The group name is appended to the lookup path, e.g. "Effect" gives
            // "/AttachableManager/AvailableAttachables/Effect".
            ICommand lcmd = session.getLookupCommand("/AttachableManager/AvailableAttachables/" + name);
            ReadOnlyCollection<AttachableMetadata> tempList = (ReadOnlyCollection<AttachableMetadata>)lcmd.execute();
            log.Debug("Refreshing Attachable Group {0}: {1} Attachables recieved", name, tempList.Count);
            foreach (AttachableMetadata meta in tempList)
                createOrAddAttachable(meta);

        }

        #region Events

        #region SavedView Event Handling

        /// <summary>
        /// LabelEdit is switched off again so only an explicit rename starts editing; a null Label
        /// means the edit was cancelled and nothing is sent.
        /// </summary>
        private void attachableListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            attachableViews[_savedGroupName].LabelEdit = false;

            if (e.Label == null) return;
            AttachablePresetMetadata meta = attachableViews[_savedGroupName].Items[e.Item].Tag as AttachablePresetMetadata;

            // The new name is sent to the kernel by SavedID, only while connected and only for
            // preset items.
            if (ConnectionManager.getInstance().Connected && meta != null)
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = session.getCommandInstance("Kernel", "setAttachablePresetName");
                cmd.execute(meta.SavedID, e.Label);
            }
        }

        /// <summary>
        /// Renaming needs exactly one selected item; LabelEdit is enabled just for this edit and
        /// attachableListView_AfterLabelEdit turns it off.
        /// </summary>
        private void savedViewItemRename()
        {
            ListView lv = attachableViews[_savedGroupName];
            if (lv == null || lv.SelectedItems.Count != 1) return;

            lv.LabelEdit = true;
            lv.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Every selected Tag is cast to AttachablePresetMetadata and a delete command is sent for
        /// each SavedID; the query is deferred and enumerated by Any and again by ForEach.
        /// </summary>
        private void savedViewItemDelete()
        {
            ListView lv = attachableViews[_savedGroupName];
            if (lv == null) return;

            var selectedItems = lv.SelectedItems.Cast<ListViewItem>().Select(c => c.Tag).Cast<AttachablePresetMetadata>();
            if (ConnectionManager.getInstance().Connected && selectedItems.Any())
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = session.getCommandInstance("Kernel", "deleteAttachablePreset");
                selectedItems.ForEach(meta => cmd.execute(meta.SavedID), false);
            }
        }

        /// <summary>
        /// Loads the stored bag of each selected preset, shows them in a modal ItemConfig, then
        /// writes each bag back with replaceAttachablePreset and reloads its icon.
        /// </summary>
        private void savedViewItemEdit()
        {
            if (attachableViews[_savedGroupName].SelectedItems.Count > 0)
            {
                var items = attachableViews[_savedGroupName].SelectedItems.Cast<ListViewItem>()
                    .Select(m => m.Tag).Cast<AttachablePresetMetadata>();
                if (!ConnectionManager.getInstance().Connected) return;

                var bags = new Dictionary<AttachablePresetMetadata, AttachableParameterBag>();
                var converters = new List<AttachableParameterBagConverter>();
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = session.getCommandInstance("Kernel", "getAttachablePreset");
                items.ForEach(m => {
                    // Bags are fetched one by one by SavedID and paired with their metadata for
                    // the write-back below.
                    AttachableParameterBag bag = (AttachableParameterBag)cmd.execute(m.SavedID);
                    bags[m] = bag;
                    converters.Add(new AttachableParameterBagConverter(m, bag));
                }, false);

                using (ItemConfig config = new ItemConfig(converters, true))
                {
                    // Live preview changes from the dialog go into this clone rather than into the
                    // bags passed to the converters.
                    editingAttachableParameterBag = ObjectCopier.Clone(bags);
                    EventHandler<ItemConfig.ValueChanged> handler = itemConfig_PropertyChanged;
                    config.PropertyChanged += handler;
                    config.ShowDialog(this);
                    // Detached before the dialog is disposed at the end of the using block.
                    config.PropertyChanged -= handler;
                }

                // Runs after the dialog closes; each preset is replaced with its bag and its icon
                // dropped and reloaded under the same key.
                cmd = session.getCommandInstance("Kernel", "replaceAttachablePreset");
                items.ForEach(m =>
                {
                    cmd.execute(m.SavedID, bags[m]);
                    var key = CreateKey(m);
                    _imageList.RemoveByKey(key);
                    loadImage(key);
                } , false);

                // Cleared so itemConfig_PropertyChanged is only used while the dialog is open.
                editingAttachableParameterBag = null;

                if (SelectedAttachableChanged != null)
                {
                    // Looks up the tab keyed by the literal "Saved" and raises the event for its
                    // focused item.
                    var lv = attachableViews.Last(v => string.Equals(v.Key, "Saved"));
                    this.SelectedAttachableChanged(this, new SelectetAttachableChanged((AttachableMetadata)lv.Value.FocusedItem.Tag));
                }
            }
        }

        /// <summary>
        /// Writes the changed parameter into the first cloned bag and raises
        /// SelectedAttachableChanged with that bag, so listeners can preview the unsaved values.
        /// </summary>
        private void itemConfig_PropertyChanged(object sender, ItemConfig.ValueChanged e)
        {
            var bag = editingAttachableParameterBag.First();
            if (bag.Value != null && SelectedAttachableChanged != null)
            {
                bag.Value.SetParameter(e.Name, e.Value);
                SelectedAttachableChanged(this, new SelectetAttachableChanged(bag.Key, bag.Value));
            }
        }

        /// <summary>
        /// Wired only on the saved view: F2 renames, Delete deletes.
        /// </summary>
        private void attachableListView_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F2:
                    savedViewItemRename();
                    break;
                case Keys.Delete:
                    savedViewItemDelete();
                    break;
            }
        }

        /// <summary>
        /// The Tick handler is detached for the duration of the action and attached again
        /// afterwards.
        /// </summary>
        private void stripRename_Click(object sender, EventArgs e)
        {
            _animationTimer.Tick -= Animation_Timer_Tick;
            savedViewItemRename();
            _animationTimer.Tick += Animation_Timer_Tick;
        }

        private void stripDelete_Click(object sender, EventArgs e)
        {
            _animationTimer.Tick -= Animation_Timer_Tick;
            savedViewItemDelete();
            _animationTimer.Tick += Animation_Timer_Tick;
        }

        /// <summary>
        /// For edit the detached handler covers the whole modal ItemConfig dialog, whose message
        /// loop would otherwise keep running ticks.
        /// </summary>
        private void stripEdit_Click(object sender, EventArgs e)
        {
            _animationTimer.Tick -= Animation_Timer_Tick;
            savedViewItemEdit();
            _animationTimer.Tick += Animation_Timer_Tick;
        }

        /// <summary>
        /// Rename needs exactly one selected preset; edit and delete need at least one.
        /// </summary>
        private void cMenu_Opening(object sender, CancelEventArgs e)
        {
            stripRename.Enabled = attachableViews[_savedGroupName].SelectedItems.Count == 1;

            stripEdit.Enabled = stripDelete.Enabled = attachableViews[_savedGroupName].SelectedItems.Count > 0;
        }
        #endregion

        #region stuff

        /// <summary>
        /// Switching tabs reuses the selection handler so the toolbar and Apply dropdown follow the
        /// visible tab.
        /// </summary>
        private void attachableTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            attachableView_SelectedIndexChanged(sender, e);
        }

        private void attachableView_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckMenuItems();
        }
        /// <summary>
        /// The toolbar buttons only act on presets, so they need the saved tab selected (its Tag
        /// equal to _savedGroupName) and a fitting selection count; with no tabs the first
        /// condition stops the rest.
        /// </summary>
        private void CheckMenuItems()
        {

            tsmiRename.Enabled = attachableTabControl.TabCount > 0
                                 && Equals(attachableTabControl.SelectedTab.Tag, _savedGroupName)
                                 && attachableViews[_savedGroupName].SelectedItems.Count == 1;

            tsmiEdit.Enabled = tsmiDelete.Enabled = attachableTabControl.TabCount > 0
                               && Equals(attachableTabControl.SelectedTab.Tag, _savedGroupName)
                               && attachableViews[_savedGroupName].SelectedItems.Count > 0;

            // The Apply dropdown is rebuilt for the current tab after every check.
            RefreshMenuItems();
        }

        /// <summary>
        /// A click on empty space clears the selection; any other click outside a left click on an
        /// attachable clears the drag box.
        /// </summary>
        private void attachableListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var lv = (ListView)sender;
            ListViewItem listItem = lv.HitTest(e.Location).Item;
            if (listItem == null) { lv.SelectedItems.Clear(); return; }

            if (e.Button == MouseButtons.Left && listItem.Tag is AttachableMetadata)
            {
                // A left click on an item raises the selection event before forcing it to be the
                // only selected item.
                if (SelectedAttachableChanged != null)
                {
                    this.SelectedAttachableChanged(this, new SelectetAttachableChanged((AttachableMetadata)listItem.Tag));
                }

                lv.SelectedItems.Clear();
                listItem.Selected = true;
                Size dragSize = SystemInformation.DragSize;

                // With a 4x4 drag size and a click at (100, 50) the box becomes (98, 48, 4, 4);
                // leaving it starts the drag.
                _dragDropRectangle = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
                _dragDropRectangle = Rectangle.Empty;
        }

        /// <summary>
        /// A drag starts only with the left button held, one selected attachable and the pointer
        /// outside the mouse-down box.
        /// </summary>
        private void attachableListView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var lv = (ListView)sender;
            if (lv.SelectedItems.Count == 1 && e.Button == System.Windows.Forms.MouseButtons.Left && lv.SelectedItems[0].Tag is AttachableMetadata && _dragDropRectangle != Rectangle.Empty && !_dragDropRectangle.Contains(e.X, e.Y))
            {
                var data = (AttachableMetadata)lv.SelectedItems[0].Tag;
                // Disabled attachables cannot be dragged.
                if (data == null || data.Disabled) return;
                // Stored under the full type name of AttachableMetadata; drop targets must ask for
                // that same format.
                DataObject dataObject = new DataObject(typeof(AttachableMetadata).ToString(), data);


                lv.DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Link);
            }
        }

        /// <summary>
        /// Returns the view of the current tab via its Tag, or null when there are no tabs, the Tag
        /// is not a string or no view is registered for it.
        /// </summary>
        private ListView SelectedListView
        {
            get
            {
                ListView lv = null;
                if (attachableTabControl.TabCount > 0 && attachableTabControl.SelectedTab != null && attachableTabControl.SelectedTab.Tag is string)
                {
                    var key = (string)attachableTabControl.SelectedTab.Tag;
                    attachableViews.TryGetValue(key, out lv);
                }

                return lv;
            }
        }

        /// <summary>
        /// Device group changes may arrive off the UI thread, so the refresh is queued with
        /// BeginInvoke.
        /// </summary>
        private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new Action(RefreshMenuItems));
            else
                RefreshMenuItems();
        }

        private void RefreshMenuItems()
        {
            RefreshMenuItems(SelectedListView);
        }

        /// <summary>
        /// Rebuilds the Apply dropdown from scratch: it is emptied and disabled first, and stays so
        /// unless the view, the connection, a selected device group and exactly one enabled
        /// attachable are all present.
        /// </summary>
        private void RefreshMenuItems(ListView selected)
        {
            if (InvokeRequired)
                Invoke(new Action<ListView>(RefreshMenuItems), selected);
            else
            {
                if (tsbApply.DropDownItems.Count > 0)
                    tsbApply.DropDownItems.Clear();
                tsbApply.Enabled = false;

                if (selected == null || !ConnectionManager.getInstance().Connected) return;
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    IDeviceGroupFacade selectedDeviceGroup = session.SelectedDeviceGroup;

                 if (selectedDeviceGroup != null && selected.SelectedItems.Count == 1)
                {
                    AttachableMetadata m = selected.SelectedItems[0].Tag as AttachableMetadata;
                    if (m == null || m.Disabled) return;

                    try
                    {
                        ICommand cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "canAttachToGroup");
                        // The kernel returns the IDs of the properties of the group that can take
                        // this attachable; an empty set leaves Apply disabled.
                        var properties = (HashSet<String>)cmd.execute(m, selectedDeviceGroup.ID);
                        tsbApply.Enabled = properties.Count > 0;

                        // Keeps properties that accept the attachable themselves or through a
                        // sub-property, sorted by type then name and grouped by beam number in
                        // order of first appearance.
                        var beamGroup =
                            selectedDeviceGroup.GUIProperties
                                .OfType<IDevicePropertyFacade>()
                                .Where(
                                    prop =>
                                        properties.Contains(prop.ID)
                                        || prop.GUISubProperties.Any(sprop => properties.Contains(sprop.ID)))
                                .OrderBy(c => c.PropertyType)
                                .ThenBy(c => c.Name)
                                .GroupBy(prop => prop.ParentGUIBeam.BeamNumber);

                        foreach (var group in beamGroup)
                        {
                            var beamOptions = new List<ToolStripItem>();
                            bool hasNotAll = false;
                            foreach (var property in group)
                            {
                                // A property that does not accept the attachable itself is still
                                // listed when one of its sub-properties does.
                                var attached = properties.Contains(property.ID);
                                if (!attached)
                                {
                                    hasNotAll = true;
                                }

                                var subProperties = new List<ToolStripItem>();
                                foreach (var subProperty in
                                    property.GUISubProperties.OfType<IDevicePropertyFacade>()
                                        .Where(prop => properties.Contains(prop.ID))
                                        .OrderBy(c => c.PropertyType)
                                        .ThenBy(c => c.Name))
                                {
                                    // Each accepting sub-property gets its own clickable item
                                    // carrying it in Tag.
                                    LumosToolStripMenuItem subpropertyItem = new LumosToolStripMenuItem(subProperty.Name)
                                    {Tag = subProperty};
                                    subpropertyItem.Click += handlePropertyAttachableClick;
                                    subProperties.Add(subpropertyItem);
                                }
                                // Non-accepting properties get a null Tag and no click handler, so
                                // they only act as parents of their sub-property items.
                                LumosToolStripMenuItem propertyItem = new LumosToolStripMenuItem(property.Name,
                                    null,
                                    subProperties.ToArray())
                                {Tag = attached ? property : null};
                                if (attached)
                                {
                                    propertyItem.Click += handlePropertyAttachableClick;
                                }
                                beamOptions.Add(propertyItem);
                            }
                            // When some properties only hold sub-properties, accepting items are
                            // sorted first (false before true) and a separator is inserted before
                            // the first null-Tag item, e.g. [A, B(parent only), C] becomes [A, C,
                            // separator, B].
                            if (hasNotAll)
                            {
                                beamOptions =
                                    beamOptions.OrderBy(tsm => tsm.Tag == null)
                                        .ThenBy(tsm => tsm.Name)
                                        .ToList();

                                beamOptions.Insert(LumosTools.IndexOf(beamOptions, tsm => tsm.Tag == null),
                                    new ToolStripSeparator());
                            }
                            // beamGroup is a deferred query, so MoreThen enumerates it again; with
                            // more than one beam each gets a "Beam: n" submenu, otherwise the
                            // items go straight into the dropdown.
                            if (beamGroup.MoreThen(1))
                            {
                                LumosToolStripMenuItem beams = new LumosToolStripMenuItem("Beam: " + group.Key, null,
                                    beamOptions.ToArray())
                                {Tag = cmsProperties.Tag};
                                tsbApply.DropDownItems.Add(beams);
                            }
                            else
                            {
                                tsbApply.DropDownItems.AddRange(beamOptions.ToArray());
                            }
                        }
                    }
                    catch (NotConnectedException) { }
                }
            }
        }

        /// <summary>
        /// Reads the selection and device group again at click time and sends
        /// setProgrammerAttachable with the programmer session name, group ID, property ID and
        /// metadata, then closes the dropdown.
        /// </summary>
        private void handlePropertyAttachableClick(object sender, EventArgs e)
        {
            ToolStripMenuItem selectedItem = sender as ToolStripMenuItem;
            ListView selectedView = SelectedListView;
            if (selectedItem != null && selectedView != null && selectedView.SelectedItems.Count == 1 &&
                ConnectionManager.getInstance().Connected)
            {
                IDeviceGroupFacade selectedDeviceGroup = ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup;
                AttachableMetadata m = selectedView.SelectedItems[0].Tag as AttachableMetadata;
                IDevicePropertyFacade selectedProperty = selectedItem.Tag as IDevicePropertyFacade;
                if (selectedProperty != null && selectedDeviceGroup != null && m != null)
                {
                    try
                    {
                        ISessionFacade session = ConnectionManager.getInstance().GuiSession;


                        ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;

                        ICommand cmd = session.getCommandInstance("Kernel", "setProgrammerAttachable");
                        cmd.execute(programmerSession.Name, selectedDeviceGroup.ID, selectedProperty.ID, m);
                    }
                    catch (NotConnectedException) { }
                    tsbApply.DropDown.Hide();
                }
            }
        }

        /// <summary>
        /// Creates the tab on first use of a group name, then adds an item whose Tag is the
        /// metadata; disabled attachables get an explanatory tooltip.
        /// </summary>
        private void createOrAddAttachable(AttachableMetadata f)
        {
            if (!attachableViews.ContainsKey(f.GroupName))
                createNewTabPage(f.GroupName);
            var listViewItem = new ListViewItem(f.DisplayName);
            listViewItem.Tag = f;

            if (f.Disabled)
                listViewItem.ToolTipText = "Disabled due to missing requirements (e.g. graphics card)";

            if (f.ImageFile != null)
            {
                // loadImage returns the cache key, which becomes the item's ImageKey.
                listViewItem.ImageKey = loadImage(CreateKey(f));
            }

            var lv = attachableViews[f.GroupName];
            // Duplicates are detected by DisplayName only and are logged but still added.
            if (lv.Items.Cast<ListViewItem>().Any(c => c.Text == f.DisplayName))
            {
                log.Warn("Adding Attachable that's already in the List: {0}", f.DisplayName);
            }
            lv.Items.Add(listViewItem);
            string group;
            // Effects are grouped by cardinality, e.g. Type "Effect" with Cardinality 2 gives
            // "Effect 2D"; other types group by Type alone.
            switch (f.Type)
            {
                case "Effect":
                    group = string.Format("{0} {1}D", f.Type, f.Cardinality);
                    break;
                default:
                    group = f.Type;
                    break;
            }
            // Groups returns null for an unknown key, so the group is created on first use and
            // reused afterwards.
            listViewItem.Group = lv.Groups[group] ?? lv.Groups.Add(group, group);

            SetListViewSpacing(lv);
        }

        /// <summary>
        /// Loads an image at the current height: key "wave.png.7" at 24 px gives image id
        /// "24#wave.png.7" stored under "wave.png.7"; a trailing '+' stays in the id but not in the
        /// key.
        /// </summary>
        private string loadImage(string imageKey)
        {
            var key = imageKey.TrimEnd('+');
            // Convert.ToByte throws above 255; the icon size setting is limited to 128.
            var imgScaleOption = Convert.ToByte(_imageSize.Height);
            var imageId = string.Format(CultureInfo.InvariantCulture, "{0}#{1}", imgScaleOption, imageKey);
            _imageList.loadImage(imageId, key, null);

            return key;
        }

        /// <summary>
        /// Builds a large-icon, ascending-sorted list view sharing the image list, registers it
        /// under the group name and places it in a new tab page tagged with that name.
        /// </summary>
        private void createNewTabPage(string name)
        {
            var lv = new LumosListView();
            lv.Dock = DockStyle.Fill;
            lv.Location = new System.Drawing.Point(3, 3);
            lv.Margin = new Padding(2, 2, 2, 2);
            lv.MultiSelect = false;
            lv.Name = name + "ListView";
            lv.Size = new System.Drawing.Size(270, 232);
            lv.TabIndex = 0;
            lv.UseCompatibleStateImageBehavior = false;
            lv.View = View.LargeIcon;
            lv.MouseDown += attachableListView_MouseDown;
            lv.MouseMove += attachableListView_MouseMove;
            lv.MouseDoubleClick += attachableListView_MouseDoubleClick;
            lv.SelectedIndexChanged += attachableListView_SelectedIndexChanged;
            lv.LargeImageList = _imageList.ImageList;
            lv.SmallImageList = _imageList.ImageList;
            lv.ShowItemToolTips = true;
            lv.HideSelection = false;

            lv.Alignment = ListViewAlignment.Default;
            lv.AutoArrange = true;
            lv.Sorting = SortOrder.Ascending;

            // Only the saved group allows selecting several presets at once.
            if (Equals(name, _savedGroupName))
                lv.MultiSelect = true;

            attachableViews[name] = lv;

            var tp = new LumosTabPage();
            tp.Controls.Add(lv);
            tp.Location = new System.Drawing.Point(4, 22);
            tp.Name = name + "TabPage";
            tp.Padding = new Padding(3, 3, 3, 3);
            tp.Size = new System.Drawing.Size(276, 238);
            tp.TabIndex = 0;
            tp.Text = name;
            tp.UseVisualStyleBackColor = true;
            tp.Tag = name;
            // All pages are taken out, the new one added and the list sorted so "effect" comes
            // first, "saved" last and the rest alphabetically ignoring case, e.g. [Effect, Saved]
            // plus "Filter" gives [Effect, Filter, Saved].
            var tpl = new List<LumosTabPage>(attachableTabControl.TabPages.Cast<LumosTabPage>());
            attachableTabControl.TabPages.Clear();

            tpl.Add(tp);
            Comparison<LumosTabPage> comparison = (a, b) =>
            {
                // The comparison matches the literal names "effect" and "saved", not
                // _savedGroupName.
                if (a.Text.EqualsIgnoreCase("effect", true))
                    return b.Text.EqualsIgnoreCase("effect", true) ? 0 : -1;
                else if (a.Text.EqualsIgnoreCase("saved", true))
                    return b.Text.EqualsIgnoreCase("saved", true) ? 0 : 1;
                else if (b.Text.EqualsIgnoreCase("effect", true))
                    return 1;
                else if (b.Text.EqualsIgnoreCase("saved", true))
                    return -1;
                else
                    return string.Compare(a.Text,
                        b.Text,
                        StringComparison.InvariantCultureIgnoreCase);
            };
            tpl.Sort(comparison);
            attachableTabControl.TabPages.AddRange(tpl.ToArray());
            // The first tab is selected again after every new tab.
            attachableTabControl.SelectTab(0);
        }
        #endregion

        #region Activate Event Handling

        /// <summary>
        /// Any selection change rebuilds the Apply dropdown for the list that changed.
        /// </summary>
        private void attachableListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshMenuItems(sender as ListView);
        }

        /// <summary>
        /// Shows a context menu with the possible attachment targets for the selected attachable on double-click
        /// </summary>
        private void attachableListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            var lv = sender as ListView;

            if (lv == null) return;
            if (lv.SelectedItems.Count != 1) return;

            ListViewItem selectedItem = lv.SelectedItems[0];

            // Tags are always metadata because createOrAddAttachable sets them.
            AttachableMetadata m = (AttachableMetadata)selectedItem.Tag;

            HashSet<string> properties;
            IDeviceGroupFacade selectedDeviceGroup;
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                selectedDeviceGroup = session.SelectedDeviceGroup;
                // Without a selected device group, or when no property accepts the attachable, no
                // menu is shown.
                if (selectedDeviceGroup == null)
                    return;

                ICommand cmd = session.getCommandInstance("Kernel", "canAttachToGroup");
                properties = (HashSet<String>)cmd.execute(m, selectedDeviceGroup.ID);
                if (properties.Count == 0) return;
            }
            catch (NotConnectedException)
            {
                return;
            }
            // The menu opens at the centre of the item, converted to screen coordinates.
            Point controlCenter = new Point(selectedItem.Bounds.X + (selectedItem.Bounds.Width / 2), selectedItem.Bounds.Y + (selectedItem.Bounds.Height / 2));
            controlCenter = lv.PointToScreen(controlCenter);
            cmsProperties.Items.Clear();
            // The metadata and group ID at opening time are kept in the menu Tag, so a later click
            // uses them rather than the current selection.
            cmsProperties.Tag = Pair.Create(m, selectedDeviceGroup.ID);
            var beamGroup =
                    selectedDeviceGroup.GUIProperties
                        .OfType<IDevicePropertyFacade>()
                        .Where(
                            prop =>
                                properties.Contains(prop.ID)
                                || prop.GUISubProperties.Any(sprop => properties.Contains(sprop.ID)))
                        .OrderBy(c => c.PropertyType)
                        .ThenBy(c => c.Name)
                        .GroupBy(prop => prop.ParentGUIBeam.BeamNumber);

            // Builds the same beam-grouped property menu as the Apply dropdown, but clicks go to
            // handleCmsPropertiesEvent.
            foreach (var group in beamGroup)
            {
                var beamOptions = new List<ToolStripItem>();
                bool hasNotAll = false;
                foreach (var property in group)
                {
                    var attached = properties.Contains(property.ID);
                    if (!attached)
                    {
                        hasNotAll = true;
                    }

                    var subProperties = new List<ToolStripItem>();
                    foreach (var subProperty in
                        property.GUISubProperties.OfType<IDevicePropertyFacade>()
                            .Where(prop => properties.Contains(prop.ID))
                            .OrderBy(c => c.PropertyType)
                            .ThenBy(c => c.Name))
                    {
                        LumosToolStripMenuItem subpropertyItem = new LumosToolStripMenuItem(subProperty.Name) { Tag = subProperty };
                        subpropertyItem.Click += handleCmsPropertiesEvent;
                        subProperties.Add(subpropertyItem);
                    }
                    LumosToolStripMenuItem propertyItem = new LumosToolStripMenuItem(property.Name,
                        null,
                        subProperties.ToArray()) { Tag = attached ? property : null };
                    if (attached)
                    {
                        propertyItem.Click += handleCmsPropertiesEvent;
                    }
                    beamOptions.Add(propertyItem);
                }
                if (hasNotAll)
                {
                    beamOptions =
                        beamOptions.OrderBy(tsm => tsm.Tag == null)
                            .ThenBy(tsm => tsm.Name)
                            .ToList();

                    // Inserts the separator before the first property that only holds
                    // sub-properties.
                    beamOptions.Insert(beamOptions.IndexOf(beamOptions.First(tsm => tsm.Tag == null)),
                        new ToolStripSeparator());
                }

                if (beamGroup.MoreThen(1))
                {
                    LumosToolStripMenuItem beams = new LumosToolStripMenuItem("Beam: " + group.Key, null,
                        beamOptions.ToArray())
                    { Tag = cmsProperties.Tag };
                    cmsProperties.Items.Add(beams);
                }
                else
                {
                    cmsProperties.Items.AddRange(beamOptions.ToArray());
                }

            }
            cmsProperties.Show(controlCenter);
        }

        /// <summary>
        /// Acts only when the clicked item carries a property and the menu holds the (metadata,
        /// group ID) pair from opening; the command result is unused.
        /// </summary>
        private void handleCmsPropertiesEvent(object sender, EventArgs args)
        {
            var selectedItem = sender as ToolStripMenuItem;
            if (selectedItem?.Tag is IDevicePropertyFacade && cmsProperties?.Tag is Pair<AttachableMetadata, string>)
            {
                var selectedProperty = (IDevicePropertyFacade)selectedItem.Tag;
                var tag = (Pair<AttachableMetadata, string>)cmsProperties.Tag;

                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;
                    if (session != null && programmerSession != null)
                    {
                        ICommand cmd = session.getCommandInstance("Kernel", "setProgrammerAttachable");
                        object value = cmd.execute(programmerSession.Name, tag.Right, selectedProperty.ID, tag.Left);
                    }
                }
                catch (NotConnectedException) { }
                cmsProperties.Hide();
            }
        }

        #endregion

        #region Drag-and-Drop Event Handling
        /// <summary>
        /// Only parameter bags are accepted, so attachable items dragged out of this view get no
        /// effect here; hovering over a tab header selects that tab.
        /// </summary>
        private void attachableTabControl_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (!ConnectionManager.getInstance().Connected || !e.Data.GetDataPresent(typeof(AttachableParameterBag).ToString())) return;

            var cpos = attachableTabControl.PointToClient(new System.Drawing.Point(e.X, e.Y));

            LumosTabPage targetTP = null;
            for (int i = 0; i < attachableTabControl.TabCount; i++)
            {
                if (attachableTabControl.GetTabRect(i).Contains(cpos))
                {
                    targetTP = attachableTabControl.TabPages[i] as LumosTabPage;
                    break;
                }
            }

            if (targetTP != null && !ReferenceEquals(attachableTabControl.SelectedTab, targetTP)) attachableTabControl.SelectedTab = targetTP;

            // Link is offered only while the selected tab's text equals the saved group name.
            if (attachableTabControl.SelectedTab.Text.Equals(_savedGroupName)) e.Effect = DragDropEffects.Link;
        }

        /// <summary>
        /// The tab control is sized to the window with the Tick handler detached.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            _animationTimer.Tick -= Animation_Timer_Tick;

            if (attachableTabControl != null)
                attachableTabControl.Size = this.Size;

            base.OnResize(e);

            _animationTimer.Tick += Animation_Timer_Tick;
        }

        /// <summary>
        /// Dropping a bag on the saved tab stores it as a new preset through saveAttachablePreset.
        /// </summary>
        private void attachableTabControl_DragDrop(object sender, DragEventArgs e)
        {
            if (ConnectionManager.getInstance().Connected && attachableTabControl.SelectedTab.Text.Equals(_savedGroupName) && e.Data.GetDataPresent(typeof(AttachableParameterBag).ToString()))
            {
                AttachableParameterBag data = (AttachableParameterBag)e.Data.GetData(typeof(AttachableParameterBag).ToString());
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = session.getCommandInstance("Kernel", "saveAttachablePreset");
                cmd.execute(data);
            }
        }
        #endregion

        #region Settings Event Handling
        /// <summary>
        /// Handles only this window's three settings; the icon size and rate values go through
        /// Convert, the toolbar flag is cast to bool.
        /// </summary>
        private void AttachableView_GUISettingChanged(object sender, org.symefen.lumos.Kernel.Settings.SettingChangedEventArgs args)
        {
            switch (args.SettingsPath)
            {
                case ATTACHABLE_VIEW_SHOW_MENU_STRIP:
                    setMenuStripVisible((bool)args.NewValue);
                    break;
                case ATTACHABLE_VIEW_ICON_SIZE:
                    setIconSize(Convert.ToInt32(args.NewValue));
                    break;
                case ATTACHABLE_VIEW_PREVIEW_RATE:
                    setPreviewRate(Convert.ToDouble(args.NewValue));
                    break;
            }
        }

        /// <summary>
        /// With no argument the stored setting is read.
        /// </summary>
        private void setMenuStripVisible(bool? visible = null)
        {
            var visibleOrDefault = visible ?? Lumos.GUI.Settings.SettingsManager.getInstance().getGuiSetting<bool>(ATTACHABLE_VIEW_SHOW_MENU_STRIP, true);
            toolStripContainer1.TopToolStripPanelVisible = visibleOrDefault;
        }

        private void setIconSize(int? size = null)
        {
            var sizeOrDefault = size ?? Lumos.GUI.Settings.SettingsManager.getInstance().getGuiSetting<int>(ATTACHABLE_VIEW_ICON_SIZE, true);
            setAttachableIconSize(sizeOrDefault);
        }

        /// <summary>
        /// Interval in milliseconds is 1000 divided by the rate in Hz, truncated: 10 Hz gives 100
        /// ms, 24 Hz gives 41 ms.
        /// </summary>
        private void setPreviewRate(double? frequ = null)
        {
            var frequOrDefault = frequ ?? Lumos.GUI.Settings.SettingsManager.getInstance().getGuiSetting<double>(ATTACHABLE_VIEW_PREVIEW_RATE, true);
            _animationTimer.Interval = (int)((1000.0 / frequOrDefault));
        }
        #endregion

        #endregion

        /// <summary>
        /// Showing registers for group-change messages and loads the tabs if connected; hiding
        /// clears the view, so it reloads next time it is shown.
        /// </summary>
        protected override void OnVisibleChangedHook()
        {
            if (Visible)
            {
                ConnectionManager.getInstance().registerMessageListener(this, "AttachableManager", "OnAttachableGroupChanged");
                if (ConnectionManager.getInstance().Connected)
                    loadAttachables();
            }
            else
            {
                clearView();
                ConnectionManager.getInstance().deregisterMessageListener(this, "AttachableManager", "OnAttachableGroupChanged");
            }
        }

        /// <summary>
        /// A string message carries the changed group name; the refresh is posted to the UI thread
        /// and other message types are ignored.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            if (message is GenericStringMessage)
            {
                GenericStringMessage sm = (GenericStringMessage)message;
                BeginInvoke(new Action<string>(refreshAttachableGroup), sm.Message);
            }
        }

        /// <summary>
        /// Cell width is 8 plus the larger of icon width and widest label, height is 8 plus icon
        /// height plus tallest label: a 24 px icon with a 60x15 label gives 68x47, an empty list
        /// 32x32.
        /// </summary>
        private void SetListViewSpacing(ListView lv)
        {
            int maxWidth = 0, maxHeight = 0;
            if (lv.Items.Count > 0)
            {
                var sizes = lv.Items.Cast<ListViewItem>()
                    .Select(c => TextRenderer.MeasureText(c.Text, lv.Font))
                    .ToList();
                maxWidth = sizes.Max(c => c.Width);
                maxHeight = sizes.Max(c => c.Height);
            }
            var iconSize = _imageSize;

            int width = 8 + Math.Max(iconSize.Width, maxWidth);
            int height = 8 + iconSize.Height + maxHeight;

            ListViewItem_SetSpacing(lv, width, height);
        }

        /// <summary>
        /// Packs the low 16 bits of lowPart with highPart shifted into the high word: (68, 47)
        /// gives 0x002F0044.
        /// </summary>
        private int MakeLong(int lowPart, int highPart)
        {
            return (int)(((ushort)lowPart) | (uint)(highPart << 16));
        }

        /// <summary>
        /// LVM_SETICONSPACING is 0x1035; its lParam carries the horizontal spacing in the low word
        /// and the vertical in the high word.
        /// </summary>
        private void ListViewItem_SetSpacing(ListView listview, int leftPadding, int topPadding)
        {
            const int LVM_FIRST = 0x1000;
            const int LVM_SETICONSPACING = LVM_FIRST + 53;
            SendMessage(listview.Handle, LVM_SETICONSPACING, 0, MakeLong(leftPadding, topPadding));
        }

        /// <summary>
        /// The image list and timer are disposed whatever the disposing flag is.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (_imageList != null) _imageList.Dispose();
            if (_animationTimer != null) _animationTimer.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the fixed controls: the tab control sits in the toolbar container's content
        /// panel, toolbar buttons share the context menu's click handlers and AllowDrop on the tab
        /// control enables the drag handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachableView));
            this.attachableTabControl = new LumosTabControl();
            this.cMenu = new ContextMenuStrip(this.components);
            this.stripEdit = new LumosToolStripMenuItem();
            this.stripRename = new LumosToolStripMenuItem();
            this.stripDelete = new LumosToolStripMenuItem();
            this.cmsProperties = new ContextMenuStrip(this.components);
            this.toolStripContainer1 = new ToolStripContainer();
            this.toolStrip1 = new LumosToolStrip();
            this.tsmiDelete = new LumosToolStripButton();
            this.tsmiRename = new LumosToolStripButton();
            this.tsmiEdit = new LumosToolStripButton();
            this.tsbApply = new LumosToolStripDropDownButton();
            this.cMenu.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();

            this.attachableTabControl.AllowDrop = true;
            this.attachableTabControl.Dock = DockStyle.Fill;
            this.attachableTabControl.Location = new System.Drawing.Point(0, 0);
            this.attachableTabControl.Name = "attachableTabControl";
            this.attachableTabControl.SelectedIndex = 0;
            this.attachableTabControl.Size = new System.Drawing.Size(284, 222);
            this.attachableTabControl.TabIndex = 1;
            this.attachableTabControl.DragOver += new DragEventHandler(this.attachableTabControl_DragOver);
            this.attachableTabControl.DragDrop += new DragEventHandler(this.attachableTabControl_DragDrop);
            this.attachableTabControl.SelectedIndexChanged += new EventHandler(this.attachableTabControl_SelectedIndexChanged);

            this.cMenu.Items.AddRange(new ToolStripItem[] {
                this.stripEdit,
                this.stripRename,
                this.stripDelete});
            this.cMenu.Name = "cMenu";
            this.cMenu.Size = new System.Drawing.Size(118, 70);
            this.cMenu.Opening += new CancelEventHandler(this.cMenu_Opening);

            this.stripEdit.Image = global::Lumos.GUI.Properties.ResourceImages16.preferences;
            this.stripEdit.Name = "stripEdit";
            this.stripEdit.Size = new System.Drawing.Size(117, 22);
            this.stripEdit.Text = "Edit";
            this.stripEdit.Click += new EventHandler(this.stripEdit_Click);

            this.stripRename.Image = global::Lumos.GUI.Properties.ResourceImages16.edit;
            this.stripRename.Name = "stripRename";
            this.stripRename.Size = new System.Drawing.Size(117, 22);
            this.stripRename.Text = "Rename";
            this.stripRename.Click += new EventHandler(this.stripRename_Click);

            this.stripDelete.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
            this.stripDelete.Name = "stripDelete";
            this.stripDelete.Size = new System.Drawing.Size(117, 22);
            this.stripDelete.Text = "Delete";
            this.stripDelete.Click += new EventHandler(this.stripDelete_Click);

            this.cmsProperties.Name = "cmsProperties";
            this.cmsProperties.Size = new System.Drawing.Size(61, 4);

            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.attachableTabControl);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(284, 222);
            this.toolStripContainer1.Dock = DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(284, 260);
            this.toolStripContainer1.TabIndex = 2;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);

            this.toolStrip1.Dock = DockStyle.None;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.tsmiEdit,
                this.tsmiRename,
                this.tsmiDelete,
                this.tsbApply});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(192, 38);
            this.toolStrip1.TabIndex = 0;

            this.tsmiDelete.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
            this.tsmiDelete.Name = "tsmiDelete";
            this.tsmiDelete.Size = new System.Drawing.Size(44, 35);
            this.tsmiDelete.Text = "Delete";
            this.tsmiDelete.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsmiDelete.Click += new EventHandler(this.stripDelete_Click);

            this.tsmiRename.Image = global::Lumos.GUI.Properties.ResourceImages16.edit;
            this.tsmiRename.Name = "tsmiRename";
            this.tsmiRename.Size = new System.Drawing.Size(54, 35);
            this.tsmiRename.Text = "Rename";
            this.tsmiRename.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsmiRename.Click += new EventHandler(this.stripRename_Click);

            this.tsmiEdit.Image = global::Lumos.GUI.Properties.ResourceImages16.preferences;
            this.tsmiEdit.Name = "tsmiEdit";
            this.tsmiEdit.Size = new System.Drawing.Size(31, 35);
            this.tsmiEdit.Text = "Edit";
            this.tsmiEdit.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsmiEdit.Click += new EventHandler(this.stripEdit_Click);

            this.tsbApply.Image = global::Lumos.GUI.Properties.ResourceImages16.element_into;
            this.tsbApply.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbApply.Name = "tsbApply";
            this.tsbApply.Size = new System.Drawing.Size(51, 35);
            this.tsbApply.Text = "Apply";
            this.tsbApply.TextImageRelation = TextImageRelation.ImageAboveText;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(284, 260);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = MenuType.Settings;
            this.MenuIconKey = "flash_yellow";
            this.Name = "AttachableView";
            this.TabText = "Effects and Filters";
            this.Text = "Effects and Filters";
            this.cMenu.ResumeLayout(false);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
