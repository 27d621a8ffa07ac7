/*
 * Shows the device definitions (DDF metadata) that the connected kernel reports in a tree, and
 * creates devices of the chosen definition, either top-level devices patched to consecutive DMX
 * addresses or one subdevice per given parent device. The constructor loads the metadata and
 * favorites, builds the tree, proposes a start address after the highest address in use and fills
 * the group combo. Search text rebuilds the tree filtered by vendor and model. Add runs
 * CreateDevicesAndGroup on a worker task once per repeat while a wait screen polls the shared
 * _statusUpdate pair, and each run writes the next free address back into the start-address
 * control. Favorites are kept as DDF file names and saved when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DMXLIB;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Properties;
using Lumos.GUI.Resource;
using Lumos.GUI.Settings;
using Lumos.GUI.Themes;
using Lumos.GUI.Windows.Error;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Devices;
using LumosControls;
using DataGridViewTextBoxColumn = Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Settings;
using RenviTix;

namespace Lumos.GUI.Windows {
    /// <summary>
    /// The form is built either with parent devices, which puts it in subdevice mode, or without
    /// them. It collects the IDs of everything it creates in CreatedDevicesAndGroups.
    /// </summary>
    public sealed class NewDevice2 : LumosForm {
        /// <summary>
        /// Backing value for NewDeviceTypeName, which copies it into lblType.
        /// </summary>
        private string deviceTypeCaption;
        /// <summary>
        /// Metadata from the kernel lookup. In subdevice mode it holds only entries whose SubDevice
        /// flag is set. It stays null until a lookup returns the expected collection type.
        /// </summary>
        private ReadOnlyCollection<DeviceMetadata> _deviceMetadatas;
        /// <summary>
        /// File names that the kernel reports as error devices. They are shown under their own root
        /// node, but only in an unfiltered tree build.
        /// </summary>
        private ReadOnlyCollection<string> _errorDevices;
        /// <summary>
        /// Polls whether the DDF library can be reached. The tick handler turns the timer off while
        /// a check runs, so checks never overlap.
        /// </summary>
        private readonly System.Windows.Forms.Timer _ddfLibAvailableTimer;
        private readonly LazyImageList deviceTreeImageList;
        /// <summary>
        /// Progress shared between the worker and the wait-screen callback. Left is the name of the
        /// device created last, and Right is the number of devices created since the last reset in
        /// addDevices.
        /// </summary>
        private Pair<string, int> _statusUpdate;
        private System.Windows.Forms.ImageList newDeviceImages;
        private LumosControls.Controls.LumosButton buttonClose;
        private LumosControls.Controls.LumosTextBox_v2 textBoxData;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private RenviTix.MWTreeView newDevicesTree;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn dataGridViewTextBoxColumn1;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn dataGridViewTextBoxColumn2;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn dataGridViewTextBoxColumn3;
        private Lumos.GUI.Controls.DataGrid.DataGridViewLumosTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.Panel panel2;
        private LumosControls.Controls.LumosListView listViewSubdevices;
        private System.Windows.Forms.ColumnHeader columnName;
        private LumosControls.Controls.WatermarkTextBox_v2 textBoxSearch;
        private LumosControls.Controls.LumosButton buttonClearSearch;
        private LumosControls.Controls.LumosButton buttonDdfLib;
        private System.Windows.Forms.ContextMenuStrip cmsDeviceTree;
        private LumosControls.Controls.ToolStrip.LumosToolStripMenuItem addToFavoritesLumosToolStripMenuItem;
        private LumosControls.Controls.ToolStrip.LumosToolStripMenuItem removeFromFavoritesLumosToolStripMenuItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.Panel panel1;
        private LumosControls.Controls.LumosButton BtnPatching;
        private LumosControls.Controls.LumosButton BtnAdd;
        private LumosControls.Controls.LumosGroupBox groupBoxRepeat;
        private LumosControls.Controls.LumosNumericUpDown upDownRepeat;
        private LumosControls.Controls.LumosLabel labelRepeat;
        private LumosControls.Controls.LumosGroupBox groupBoxGroup;
        private LumosControls.Controls.LumosComboBox_v2 comboBoxGroupName;
        private LumosControls.Controls.LumosLabel labelGroupName;
        private LumosControls.Controls.LumosLabel labelAutogenerate;
        private LumosControls.Controls.LumosCheckBox checkBoxAutoGroup;
        private LumosControls.Controls.LumosTextBox_v2 textBoxDeviceName;
        private LumosControls.Controls.LumosLabel labelDeviceName;
        private LumosControls.Controls.LumosGroupBox groupBoxDMX;
        private LumosControls.Controls.LumosNumericUpDown upDownSpace;
        private LumosControls.Controls.LumosLabel labelSpace;
        private LumosControls.Controls.DmxAddressUpDown upDownStartAddress;
        private LumosControls.Controls.LumosLabel labelStartAddress;
        private LumosControls.Controls.LumosLabel lblType;
        private LumosControls.Controls.LumosNumericUpDown upDownDevCount;
        private LumosControls.Controls.LumosLabel labelNumDevices;

        /// <summary>
        /// Becomes true only when TranslateForm finishes without an exception. generateDevicesTree
        /// does nothing while it is false.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Any exception skips the remaining assignments and leaves IsInitTranslated false. That
        /// blocks every later tree build, so the form opens with an empty tree.
        /// </summary>
        private void TranslateForm() {
            try {
                this.buttonClose.Text = T._p("NewDevice2.buttonClose.Text", "Close");
                this.BtnPatching.Text = T._p("NewDevice2.BtnPatching.Text", "=> Patching");
                this.BtnAdd.Text = T._p("NewDevice2.BtnAdd.Text", "Add");
                this.groupBoxRepeat.Text = T._p("NewDevice2.groupBoxRepeat.Text", "Repeat Settings");
                this.labelRepeat.Text = T._p("NewDevice2.labelRepeat.Text", "Repeat:");
                this.groupBoxGroup.Text = T._p("NewDevice2.groupBoxGroup.Text", "Group Settings");
                this.labelGroupName.Text = T._p("NewDevice2.labelGroupName.Text", "Group Name:");
                this.labelAutogenerate.Text = T._p("NewDevice2.labelAutogenerate.Text", "Assign to (new) Group:");
                this.labelDeviceName.Text = T._p("NewDevice2.labelDeviceName.Text", "Device Name:");
                this.groupBoxDMX.Text = T._p("NewDevice2.groupBoxDMX.Text", "DMX Settings");
                this.labelSpace.Text = T._p("NewDevice2.labelSpace.Text", "DMX Space:");
                this.labelStartAddress.Text = T._p("NewDevice2.labelStartAddress.Text", "DMX Start Address:");
                this.labelNumDevices.Text = T._p("NewDevice2.labelNumDevices.Text", "Number of Devices:");
                this.columnName.Text = T._p("NewDevice2.columnName.Text", "Parent Devices");
                this.Text = T._p("NewDevice2.Text", "Add Device");
                this.dataGridViewTextBoxColumn1.HeaderText = T._p("NewDevice2.dataGridViewTextBoxColumn1.HeaderText", "Device Number");
                this.dataGridViewTextBoxColumn2.HeaderText = T._p("NewDevice2.dataGridViewTextBoxColumn2.HeaderText", "DMX Address");
                this.dataGridViewTextBoxColumn3.HeaderText = T._p("NewDevice2.dataGridViewTextBoxColumn3.HeaderText", "Name");
                this.dataGridViewTextBoxColumn4.HeaderText = T._p("NewDevice2.dataGridViewTextBoxColumn4.HeaderText", "Model");
                this.addToFavoritesLumosToolStripMenuItem.Text = T._p("NewDevice2.addToFavoritesLumosToolStripMenuItem.Text", "Add to Favorites");
                this.removeFromFavoritesLumosToolStripMenuItem.Text = T._p("NewDevice2.removeFromFavoritesLumosToolStripMenuItem.Text", "Remove from Favorites");
                this.textBoxSearch.Watermark = T._p("NewDevice2.textBoxSearch.Watermark", "Search...");
                this.comboBoxGroupName.ToolTipText = T._p("NewDevice2.comboBoxGroupName.ToolTipText", "Select existing group or type a new name to create a new group.");
                this.textBoxDeviceName.ToolTipText = T._p("NewDevice2.textBoxDeviceName.ToolTipText", "Specifies how the devices should be named, followed by a numbering");
                this.upDownSpace.ToolTipText = T._p("NewDevice2.upDownSpace.ToolTipText", "Specifies how many addresses should be left between the devices");
                this.upDownStartAddress.ToolTipText = T._p("NewDevice2.upDownStartAddress.ToolTipText", "Specifies the first DMX address. The address can be given in advance (1-8192), or in the formatting \"Universe.Channel\" (1.1-16.512).");
                this.upDownDevCount.ToolTipText = T._p("NewDevice2.upDownDevCount.ToolTipText", "Specifies how many devices should be created");
                this.textBoxSearch.ToolTipText = T._p("NewDevice2.textBoxSearch.ToolTipText", "Searches for locally stored devices");
                this.textBoxData.ToolTipText = T._p("NewDevice2.textBoxData.ToolTipText", "This text box will give you more detailed information about what device the selected DDF is and what version it is in");
                this.comboBoxGroupName.ToolTipTitle = T._p("NewDevice2.comboBoxGroupName.ToolTipTitle", "Select or Create");
                this.textBoxDeviceName.ToolTipTitle = T._p("NewDevice2.textBoxDeviceName.ToolTipTitle", "Device Name");
                this.upDownSpace.ToolTipTitle = T._p("NewDevice2.upDownSpace.ToolTipTitle", "DMX Space");
                this.upDownStartAddress.ToolTipTitle = T._p("NewDevice2.upDownStartAddress.ToolTipTitle", "DMX Start Address");
                this.upDownDevCount.ToolTipTitle = T._p("NewDevice2.upDownDevCount.ToolTipTitle", "Number of Devices");
                this.textBoxSearch.ToolTipTitle = T._p("NewDevice2.textBoxSearch.ToolTipTitle", "Search");
                this.textBoxData.ToolTipTitle = T._p("NewDevice2.textBoxData.ToolTipTitle", "Information");
                this.IsInitTranslated = true;
            }
            catch(Exception e) {
                // Only logged. Construction continues with the designer texts left in place.
                log.Warn("Unable to Translate Form: {0}", e, e.Message);
            }
        }

        /// <summary>
        /// Chains to the main constructor with null as the device list.
        /// </summary>
        public NewDevice2() : this(null) {}

        /// <summary>
        /// IDs of created devices and groups, collected across every Add while the form is open. It
        /// is only ever added to, through the CreatedDevicesAndGroups setter.
        /// </summary>
        private readonly HashSet<string> createdDevicesAndGroups = new HashSet<string>();
        /// <summary>
        /// When true, raising the device count above 1 checks the group box automatically. The
        /// constructor clears it for the "select" and "always" settings.
        /// </summary>
        private readonly bool _autoEnableDisableGroupControls = true;
        /// <summary>
        /// True when the combo text was produced by UpdateGroupName, so the next tree selection may
        /// replace it. comboBoxGroupName_TextChanged clears it.
        /// </summary>
        private bool _isAutoGroupName;
        /// <summary>
        /// Chooses how the combo is read. True means the text is a new group name (NewGroupName);
        /// false means an existing group is selected (ExistingGroupID).
        /// </summary>
        private bool _isNewGroupName;
        /// <summary>
        /// Guard against re-entering BtnAdd_Click. Adding shows a wait screen and calls
        /// Application.DoEvents, so another click can be processed before the first one finishes.
        /// </summary>
        private bool _blockAddButton;
        /// <summary>
        /// Favorites, keyed by the DDF XmlFile of each metadata entry.
        /// </summary>
        private readonly HashSet<string> _favoriteXmls = new HashSet<string>();
        /// <summary>
        /// Parent device IDs in subdevice mode. CreateDevicesAndGroup works on a copy of these IDs
        /// and removes each parent once it has been served.
        /// </summary>
        private readonly List<string> _devicesToAdd = new List<string>();
        private readonly bool _subDeviceMode;
        /// <summary>
        /// The last list given to generateDevicesTree. A later call with equal content and no force
        /// returns without rebuilding.
        /// </summary>
        private IList<DeviceMetadata> _lastTreeBackup = null;
        /// <summary>
        /// True when the last build was unfiltered. The favorites menu handlers rebuild the tree
        /// only in that case.
        /// </summary>
        private bool _lastTreeFull = false;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent and TranslateForm must run before any tree build, because
        /// generateDevicesTree checks IsInitTranslated and the designer creates the controls used
        /// below.
        /// </summary>
        public NewDevice2(IEnumerable<IDeviceFacade> devicesToAdd) {
            InitializeComponent();
            TranslateForm();

            // Created in the components container, so Dispose releases it together with the form.
            _ddfLibAvailableTimer = new System.Windows.Forms.Timer(this.components);
            _ddfLibAvailableTimer.Interval = 5000;
            _ddfLibAvailableTimer.Enabled = true;
            _ddfLibAvailableTimer.Tick += DdfLibAvailableTimerOnTick;

            this.textBoxSearch.WatermarkStyle = LumosControls.Controls.EShowWatermark.FocusedOrNotEmpty;
            this.listViewSubdevices.Items.Clear();
            // Removes the designer's test item and makes the single column 10 pixels narrower than
            // the list.
            columnName.Width = this.listViewSubdevices.Width - 10;

            // Subdevice mode lists each parent checked and fixes the device count to the number of
            // distinct parents, because one subdevice is created per parent. It also hides the
            // group and repeat settings, so devices are not grouped and NumberOfRepeats still
            // reads 1.
            if (devicesToAdd.NotEmpty()) {
                _subDeviceMode = true;
                _devicesToAdd.AddRange(devicesToAdd.Select(c => c.ID));
                foreach (var d in devicesToAdd) {
                    var i = this.listViewSubdevices.Items.Add(d.Name);
                    i.Checked = true;
                }
                Text = T.@_("Create Subdevice");
                // Duplicates count once, e.g. parents A, A and B give a count of 2.
                setNumberOfDevices(DeviceIDsToAttachSubDevices.Distinct().Count());
                this.upDownDevCount.Enabled = false;
                this.groupBoxGroup.Visible = false;
                this.groupBoxRepeat.Visible = false;
            }
            else {
                this.listViewSubdevices.Visible = false;
            }

            //Init Image ImageList
            deviceTreeImageList = new LazyImageList(ResourceManager.getInstance());
            // Tree icons are 16x16 with 32-bit colour. The image indexes come from loadImage calls
            // on this list.
            deviceTreeImageList.ImageList.ImageSize = new System.Drawing.Size(16, 16);
            deviceTreeImageList.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            deviceTreeImageList.AppendSizeOnLoad = true;
            this.newDevicesTree.ImageList = deviceTreeImageList.ImageList;

            //Start async
            deviceTreeImageList.CreateHandle();

            //Preload Common images
            deviceTreeImageList.loadImage(KnownIcons.FOLDER_OPEN);
            // Loads the common icons up front, before the first tree build asks for their indexes.
            deviceTreeImageList.loadImage(KnownIcons.LIB_DDF);
            deviceTreeImageList.loadImage(KnownIcons.USER_DDF);
            deviceTreeImageList.loadImage(KnownIcons.PROJECT_DDF);
            deviceTreeImageList.loadImage(KnownIcons.FAVORITE_DDF);
            deviceTreeImageList.loadImage(KnownIcons.ERROR_DDF);

            // Scales the designer images of both buttons to 24x24.
            if (this.BtnPatching.Image != null)
                this.BtnPatching.Image = this.BtnPatching.Image.Resize(24, 24, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic, true);
            if (this.BtnAdd.Image != null)
                this.BtnAdd.Image = this.BtnAdd.Image.Resize(24, 24, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic, true);

            // Favorites must be loaded before the first tree build, so the Favorite root is
            // filled.
            LoadFavoriteDevicesList();
            this.lblType.Text = "";

            // Everything below needs a session. A NotConnectedException in this block is
            // swallowed, which leaves the tree and group list empty and the group checkbox on its
            // default behaviour.
            if(ConnectionManager.getInstance().Connected) {
                try {
                    LoadDeviceMetadataFromKernel();
                    if(_deviceMetadatas != null)
                        generateDevicesTree(_deviceMetadatas, true);

                    // Proposes a start address just past the highest address in use (see
                    // refreshDMXStartAddress).
                    refreshDMXStartAddress();
                    refreshGroupList();

                    // group settings
                    var groupMode = SettingsManager.getInstance().getGuiSetting<string>("DEVICE_MANAGER.NEW_DEVICE.AUTOCREATE_GROUP", true);

                    // Indexes into SettingsConst.PAutoGenerateGroup_E: 0 = select, 1 = never, 2 =
                    // always.
                    const int valSelect = 0;
                    const int valNever = 1;
                    const int valAlways = 2;

                    int index = SettingsConst.PAutoGenerateGroup_E.IndexOf(groupMode);

                    // A setting that is not in the list is treated as "never".
                    if (index == -1) index = valNever;

                    // "select" only turns off automatic checking. "always" checks and locks the
                    // checkbox. "never" keeps the default, where a device count above 1 checks the
                    // box.
                    switch (index)
                    {
                        case valSelect:
                            _autoEnableDisableGroupControls = false;
                            break;
                        case valNever:
                            break;
                        case valAlways:
                            _autoEnableDisableGroupControls = false;
                            this.checkBoxAutoGroup.CheckState = CheckState.Checked;
                            this.checkBoxAutoGroup.Enabled = false;
                            break;
                    }
                }
                catch(Lumos.GUI.Exceptions.NotConnectedException) {
                }
            }

            ThemeManager.getInstance().ThemeChanged += this.ThemeChanged;
        }

        /// <summary>
        /// Runs the availability check on a pool thread and awaits it, so the UI stays responsive.
        /// The continuation then sets the button's Enabled state to the result and restarts the
        /// timer, so the 5-second interval counts from the end of each check.
        /// </summary>
        private async void DdfLibAvailableTimerOnTick(object sender, EventArgs eventArgs) {
            _ddfLibAvailableTimer.Enabled = false;
            var task = Task.Run(() => DDFAPIClient.DDFClient.IsAvailable(LumosConstants.DDF_LIB_BASE_URL));
            await task;
            this.buttonDdfLib.Enabled = task.Result;
            _ddfLibAvailableTimer.Enabled = true;
        }

        /// <summary>
        /// The theme change handler is subscribed but its body is empty.
        /// </summary>
        private void ThemeChanged(object sender, AbstractGUITheme theme) {

        }

        /// <summary>
        /// Runs two kernel lookups. Each field is replaced only when the result has the expected
        /// collection type; otherwise the previous value stays. Does nothing when not connected.
        /// </summary>
        private void LoadDeviceMetadataFromKernel() {
            if(!ConnectionManager.getInstance().Connected) return;
            ISessionFacade s = ConnectionManager.getInstance().GuiSession;

            var cmd = s.getLookupCommand("/DeviceManager/AvailableDevices");
            if(cmd.execute() is ReadOnlyCollection<DeviceMetadata> d) {
                // In subdevice mode only definitions that can be subdevices are kept, so the tree
                // offers nothing else.
                if (SubDeviceMode) {
                    d = d.Where(c => c.SubDevice).ToList().AsReadOnly();
                }
                _deviceMetadatas = d;
            }

            // Corrupted DDF names, used only for the error node in unfiltered trees.
            cmd = s.getLookupCommand("/DeviceManager/ErrorDevices");
            if (cmd.execute() is ReadOnlyCollection<string> e) {
                _errorDevices = e;
            }
        }

        /// <summary>
        /// Favorites are saved after the base class raises FormClosing. The save runs even if a
        /// handler set e.Cancel, so it happens on every closing attempt.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            SaveFavoriteDevicesList();
        }

        private bool SubDeviceMode { get { return _subDeviceMode; } }

        /// <summary>
        /// Empty outside subdevice mode, so callers can use it without checking the mode.
        /// </summary>
        private IEnumerable<string> DeviceIDsToAttachSubDevices {
            get {
                if (!SubDeviceMode) return Enumerable.Empty<string>();
                return _devicesToAdd;
            }
        }

        /// <summary>
        /// Looks at every DMX device and its subdevices and takes the highest address each one
        /// uses, plus its address count. If the count is null the sum becomes 1. The largest result
        /// becomes the start address. Example: a device at 1 with 16 channels gives 17 and one at
        /// 100 with 8 gives 108, so the start becomes 108. With no addressed devices the maximum is
        /// 0 and the control is left unchanged.
        /// </summary>
        private void refreshDMXStartAddress() {
            if(!ConnectionManager.getInstance().Connected) return;
            try
            {
                ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                if (s.Devices.Count > 0)
                {
                    var u = s.Devices.Concat(s.Devices.SelectMany(c => c.GUISubDevices)).Where(d => d.IsDMXDevice()).Select(d => new { d = d, addr = d.GetDmxAddress().Value }).Where(a => a.addr.Adresses.NotEmpty()).Select(a => new { a = a, max = (a.addr.Adresses.Max() + a.d.GetDmxAddressCount()) ?? 1 }).Select(a => a.max);
                    // DefaultIfEmpty(0) keeps Max from throwing when no device has an address.
                    int max = u.DefaultIfEmpty(0).Max();
                    if (max > 0)
                    {
                        setDMXStartAddress(max);
                    }
                }
                
            }
            catch(NotConnectedException) {
                //Someowhere over the rainbow it has been disconnected :-(
            }
        }

        /// <summary>
        /// Called from a non-UI thread, it posts itself with BeginInvoke and returns at once,
        /// before the list is refilled. On the UI thread it refills synchronously, which
        /// AddDevicesToNode relies on when it reads the items right afterwards.
        /// </summary>
        private void refreshGroupList() {
            if (!ConnectionManager.getInstance().Connected) return;
            if (InvokeRequired) {
                BeginInvoke((Action) refreshGroupList);
            } else {
                try {
                    comboBoxGroupName.Items.Clear();

                    // device groups
                    ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                    // Each session group becomes a GroupID item. Its ToString supplies the text
                    // shown in the combo.
                    comboBoxGroupName.Items.AddRange(s.DeviceGroups.Select(c => {
                        var g = new GroupID();
                        g.ID = c.ID;
                        g.Name = c.Name;
                        return g;
                    }));
                }
                catch(NotConnectedException) {
                    //Someowhere over the rainbow it has been disconnected :-(
                }
            }
        }

        /// <summary>
        /// The getter returns the live set. The private setter merges any non-null set into it and
        /// ignores null, so failed adds leave earlier IDs in place.
        /// </summary>
        public HashSet<string> CreatedDevicesAndGroups {
            get { return createdDevicesAndGroups; }
            private set {
                if (value != null)
                    createdDevicesAndGroups.UnionWith(value);
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch and keeps the user's expanded nodes. It stores the new
        /// list, records the FullPath of every expanded node, recreates the Favorite, Project and
        /// All roots and refills them. Afterwards it re-expands nodes whose FullPath is unchanged;
        /// FullPath is made of node texts, so expansion survives only while those texts stay the
        /// same.
        /// </summary>
        private void generateDevicesTree(IEnumerable<DeviceMetadata> data, bool force = false, bool filtered = false) {
            if (data == null) return;
            if (!IsInitTranslated) return;

            // The data is materialised once, because it is compared, stored and enumerated several
            // times.
            var list = data.ToListIfRequired();

            // The content comparison lets repeated searches that match the same entries skip the
            // rebuild. force bypasses it.
            if (!force && LumosTools.EqualsContent(_lastTreeBackup, list, null)) {
                //Same Data like in last call; do nothing
                return;
            }

            _lastTreeBackup = list;
            _lastTreeFull = !filtered;

            // Traverse visits every level, so expanded vendor and model nodes are remembered, not
            // just the roots.
            var expanded = this.newDevicesTree.Nodes.Cast<TreeNode>().Traverse(d => d.Nodes.Cast<TreeNode>()).Where(d => d.IsExpanded).Select(d => d.FullPath).ToHashSet();

            newDevicesTree.RemoveAllNodes();
            var others = new TreeNode(T.@_("All"));

            var favorites = new TreeNode(T._("Favorite"));
            favorites.SelectedImageIndex = favorites.ImageIndex = deviceTreeImageList.loadImage(KnownIcons.FAVORITE_DDF);

            var projectUsed = new TreeNode(T._("Project"));
            projectUsed.SelectedImageIndex = projectUsed.ImageIndex = deviceTreeImageList.loadImage(KnownIcons.PROJECT_DDF);

            // The order of these Add calls sets the display order: Favorite, Project, All.
            // DoSearch relies on it when it reads Nodes[0].
            this.newDevicesTree.Nodes.Add(favorites);
            this.newDevicesTree.Nodes.Add(projectUsed);
            this.newDevicesTree.Nodes.Add(others);

            // Every root receives a full vendor/model subtree of its own subset, so a device can
            // appear under more than one root.
            this.generateDeviceSubTree(list, others);
            this.generateDeviceSubTree(FilterProjectUsedDevices(list), projectUsed);
            this.generateDeviceSubTree(FilterFavoriteDevices(list), favorites);

            // A filtered tree drops roots that got no children and never shows the corrupted-DDF
            // node.
            if(filtered) {
                if(favorites.Nodes.Count == 0) this.newDevicesTree.Nodes.Remove(favorites);
                if(projectUsed.Nodes.Count == 0) this.newDevicesTree.Nodes.Remove(projectUsed);
                if(others.Nodes.Count == 0) this.newDevicesTree.Nodes.Remove(others);
            }
            else if(_errorDevices.NotEmpty()) {
                // Corrupted DDFs are added as plain TreeNodes sorted by name. Because they are not
                // NewDeviceNodes, selecting one disables Add.
                var errorNode = new TreeNode(T.@_("Corrupted DDFs"));
                errorNode.SelectedImageIndex = errorNode.ImageIndex = deviceTreeImageList.loadImage(KnownIcons.ERROR_DDF);
                errorNode.Nodes.AddRange(_errorDevices.OrderBy(c => c).Select(c => {
                    var n = new TreeNode(c);
                    n.ImageIndex = errorNode.ImageIndex;
                    n.SelectedImageIndex = errorNode.SelectedImageIndex;
                    return n;
                }).ToArray());

                this.newDevicesTree.Nodes.Add(errorNode);
            }


            // Expansion is restored only for nodes whose FullPath is the same as before the
            // rebuild.
            if (expanded.Count > 0) {
                this.newDevicesTree.Nodes.Cast<TreeNode>().Traverse(c => c.Nodes.Cast<TreeNode>()).Where(c => expanded.Contains(c.FullPath)).ForEach(c => c.Expand(), false);
            }
        }

        /// <summary>
        /// Builds vendor → model → mode. Vendors and models are sorted by key. A model whose
        /// entries have a mode gets its own node, with children ordered by address count, then
        /// mode, then comment. Entries without a mode hang directly under the vendor, ordered by
        /// address count, then comment. A model with both kinds produces both.
        /// </summary>
        private void generateDeviceSubTree(IEnumerable<DeviceMetadata> data, TreeNode rootNode) {
            foreach(var vendorGroup in data.GroupBy(c => c.Vendor).OrderBy(c => c.Key)) {
                var vendorNode = new TreeNode(vendorGroup.Key);
                rootNode.Nodes.Add(vendorNode);

                foreach(var modelGroup in vendorGroup.GroupBy(c => c.Model).OrderBy(c => c.Key)) {
                    var devicesNoMode = new List<NewDeviceNode>();
                    var devicesWithMode = new List<NewDeviceNode>();
                    modelGroup.ForEach(c => {
                        if(string.IsNullOrWhiteSpace(c.Mode)) devicesNoMode.Add(new NewDeviceNode(c));
                        else devicesWithMode.Add(new NewDeviceNode(c));
                    }, false);

                    // The image index is set only after the nodes have been added to the tree.
                    if(devicesWithMode.Count > 0) {
                        var modeNode = new TreeNode(modelGroup.Key);
                        modeNode.Nodes.AddRange(devicesWithMode.OrderBy(c => c.MetaData.DMXAddressCount).ThenBy(c => c.MetaData.Mode).ThenBy(c => c.MetaData.Comment).ToArray());
                        vendorNode.Nodes.Add(modeNode);
                        devicesWithMode.ForEach(c => c.SetImageIndexFromMetadata());
                    }

                    if(devicesNoMode.Count > 0) {
                        vendorNode.Nodes.AddRange(devicesNoMode.OrderBy(c => c.MetaData.DMXAddressCount).ThenBy(c => c.MetaData.Comment).ToArray());
                        devicesNoMode.ForEach(c => c.SetImageIndexFromMetadata());
                    }
                }
            }
        }

        /// <summary>
        /// A device node fills the info box, enables Add and enables the DMX box only when the
        /// definition has addresses. It shows "[Vendor] Model" as the type, uses the model as the
        /// device name and updates the group name. Any other node clears the info box and disables
        /// Add but leaves the name and DMX state as they were.
        /// </summary>
        private void newDevicesTree_AfterSelect(object sender, TreeViewEventArgs e) {
            if (this.newDevicesTree.SelectedNode is NewDeviceNode newDeviceNode) {
                this.textBoxData.Text = newDeviceNode.MetaData.ToDisplayString(c => T.@_(c));
                this.BtnAdd.Enabled = true;
                // Definitions with no DMX addresses disable the whole DMX box, and
                // CreateDevicesAndGroup skips patching for them.
                DMXEnabled = newDeviceNode.MetaData.DMXAddressCount > 0;
                NewDeviceTypeName = "[" + newDeviceNode.MetaData.Vendor + "] " + newDeviceNode.MetaData.Model;
                NewDeviceName = newDeviceNode.MetaData.Model;
                UpdateGroupName();
            } else {
                this.textBoxData.Text = "";
                this.BtnAdd.Enabled = false;
            }
        }

        /// <summary>
        /// The repeat control is enabled only together with group assignment. While it is disabled,
        /// NumberOfRepeats reads 1.
        /// </summary>
        private void checkBoxAutoGroup_CheckedChanged(object sender, EventArgs e) {
            this.comboBoxGroupName.Enabled = this.checkBoxAutoGroup.Checked;
            this.upDownRepeat.Enabled = this.checkBoxAutoGroup.Checked;
            if (this.checkBoxAutoGroup.Checked) {
                UpdateGroupName();
            }
        }

        /// <summary>
        /// Regenerates the group name as the device name plus the group word. It does this only
        /// when the combo is empty or holds a name generated earlier, so text the user typed is
        /// kept. Example: selecting model "Spot" with an empty combo gives "Spot " followed by that
        /// word.
        /// </summary>
        private void UpdateGroupName() {
            if (string.IsNullOrEmpty(this.NewDeviceName))
                return; //Keine Ahnung was drin steht
            // NewGroupName reads null whenever an existing group is selected (_isNewGroupName
            // false), so that case counts as empty here too.
            bool overrideGroupName = string.IsNullOrEmpty(this.NewGroupName)
                                     || _isAutoGroupName; //Entweder leer oder vorher generiert
            if (!overrideGroupName && !string.IsNullOrEmpty(ExistingGroupID)) {
                NewDeviceNode current = newDevicesTree.SelectedNode as NewDeviceNode;
                ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                if (current != null && s != null) {
                    var search = s.GetDeviceGroupByID(ExistingGroupID);
                    if (search != null) {
                        overrideGroupName = search.GUIDevices.All(
                            k => k.Model != current.MetaData.Model);
                    }
                }
            }
            // Goes through the NewGroupName setter, which switches the combo to new-name mode.
            if (overrideGroupName) {
                this.NewGroupName = this.NewDeviceName + " " + T.@_("Group");
                _isAutoGroupName = true;
            }
        }

        /// <summary>
        /// Enabled state of the DMX box, set on each tree selection.
        /// </summary>
        public bool DMXEnabled{
            get {
                return this.groupBoxDMX.Enabled;
            }
            private set {
                this.groupBoxDMX.Enabled = value;
            }
        }

        /// <summary>
        /// The setter also updates lblType, which is cleared to empty in the constructor.
        /// </summary>
        public string NewDeviceTypeName{
            get{
                return deviceTypeCaption;
            }
            set{
                deviceTypeCaption = value;
                this.lblType.Text = deviceTypeCaption;
            }
        }

        /// <summary>
        /// Reads the name text box directly. This text, followed by " (n)", forms each created
        /// device's name.
        /// </summary>
        public string NewDeviceName{
            get {
                return this.textBoxDeviceName.Text;
            }
            private set {
                this.textBoxDeviceName.Text = value;
            }
        }

        /// <summary>
        /// Null while the combo holds a typed name. CreateDevicesAndGroup reads this from a worker
        /// thread, so the combo lookup is marshalled to the UI thread with Invoke; the flag is
        /// checked before that.
        /// </summary>
        public string ExistingGroupID{
            get {
                if (_isNewGroupName) return null;
                if (InvokeRequired) return (string)Invoke((Func<string>) (() => this.ExistingGroupID));
                GroupID selected = this.comboBoxGroupName.SelectedItem as GroupID;
                if (selected != null) return selected.ID;
                return null;
            }
        }

        /// <summary>
        /// Returns the combo text only in new-name mode, otherwise null. Reads from other threads
        /// are marshalled the same way as ExistingGroupID.
        /// </summary>
        public string NewGroupName{
            get {
                if (InvokeRequired) return (string) Invoke((Func<string>) (() => this.NewGroupName));
                if (_isNewGroupName) return this.comboBoxGroupName.Text;
                return null;
            }
            private set {
                _isNewGroupName = true;
                // TextChanged is detached while the text is set, so this programmatic change does
                // not clear _isAutoGroupName. Re-attaching also subscribes the handler if it was
                // not attached yet.
                this.comboBoxGroupName.TextChanged -= this.comboBoxGroupName_TextChanged;
                this.comboBoxGroupName.Text = value;
                this.comboBoxGroupName.TextChanged += this.comboBoxGroupName_TextChanged;
            }
        }

        /// <summary>
        /// The designer limits this to 1..500.
        /// </summary>
        public int NumberOfDevices{
            get {
                return (int)this.upDownDevCount.Value;
            }
        }

        /// <summary>
        /// Invoke blocks until the UI thread has set the value, so a worker can read it right
        /// afterwards.
        /// </summary>
        private void setNumberOfDevices(int value) {
            if (InvokeRequired) Invoke((Action<int>) this.setNumberOfDevices, value);
            else this.upDownDevCount.Value = value;
        }

        /// <summary>
        /// Range 1..100. While the control is disabled it returns 1, whatever value it shows.
        /// </summary>
        public int NumberOfRepeats {
            get {
                return upDownRepeat.Enabled ? (int) upDownRepeat.Value : 1;
            }
        }

        /// <summary>
        /// Read at the start of each CreateDevicesAndGroup run, which is how a repeat continues at
        /// the address the previous run wrote back.
        /// </summary>
        DMXAddress DMXStartAddress{
            get {
                return this.upDownStartAddress.Value;
            }
        }

        /// <summary>
        /// Converts a plain address number with DMXAddress.FromInt on the UI thread, synchronously
        /// from workers.
        /// </summary>
        private void setDMXStartAddress(int value) {
            if (InvokeRequired) Invoke((Action<int>) this.setDMXStartAddress, value);
            else upDownStartAddress.Value = DMXAddress.FromInt(value);
        }

        /// <summary>
        /// Gap between devices, 0..100 per the designer.
        /// </summary>
        public int DMXSpace{
            get {
                return (int)this.upDownSpace.Value;
            }
        }

        public bool AssignToGroup{
            get{
                return this.checkBoxAutoGroup.Checked;
            }
        }

        /// <summary>
        /// Checks the group box when more than one device is requested. This is skipped in
        /// subdevice mode, when the box is already checked, while it has focus, or when a settings
        /// mode turned automatic checking off.
        /// </summary>
        private void upDownDevCount_ValueChanged(object sender, EventArgs e)
        {
            if(!SubDeviceMode && (upDownDevCount.Value > 1) && !checkBoxAutoGroup.Checked && !checkBoxAutoGroup.Focused && _autoEnableDisableGroupControls)
            {
                checkBoxAutoGroup.CheckState = CheckState.Checked;
            }
        }

        /// <summary>
        /// The flag and the reset of the count to 1 bracket the whole add, including the wait
        /// screen. A click that arrives during that time is ignored.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e) {
            if (!_blockAddButton) {
                _blockAddButton = true;
                NewDeviceNode current = this.newDevicesTree.SelectedNode as NewDeviceNode;
                AddDevicesToNode(current);
                this.upDownDevCount.Value = 1;
                _blockAddButton = false;
            }
        }

        /// <summary>
        /// A NotConnectedException leaves created null. The group list is refreshed either way. The
        /// combo then selects the first group whose ID is in the created set, i.e. the group just
        /// created or used, so the next Add targets it.
        /// </summary>
        private void AddDevicesToNode(NewDeviceNode n) {
            if (n != null) {
                HashSet<string> created = null;
                try
                {
                    CreatedDevicesAndGroups = created = this.addDevices(n);
                }
                catch(NotConnectedException) { }
                // Refreshes the list before the lookup below, so a group created by this add can
                // be found in it.
                this.refreshGroupList();
                if (created != null) {
                    var devGrpID = comboBoxGroupName.Items.OfType<GroupID>().FirstOrDefault(c => created.Contains(c.ID));
                    if (devGrpID != null)
                        this.comboBoxGroupName.SelectedItem = devGrpID;
                }
            }
        }
    
        /// <summary>
        /// In subdevice mode, sets the device count to the number of distinct parents. When there
        /// is more than one repeat, it asks for confirmation, e.g. 3 repeats of 4 devices report 3
        /// groups, 4 devices each and 12 in total. It then starts the async creation and blocks in
        /// a wait screen until it ends. Returns the created IDs, or null when the user declines or
        /// an exception was logged.
        /// </summary>
        private HashSet<string> addDevices(NewDeviceNode n) {
            if (InvokeRequired) return (HashSet<string>)Invoke((Action)(()=> this.addDevices(n)));
            if (n == null) throw new ArgumentNullException("n", "NewDeviceNode is NULL!");
            ISessionFacade s = ConnectionManager.getInstance().GuiSession;

            //workaround
            var addToDevices = new List<string>();
            // The count must match the parent list, because CreateDevicesAndGroup loops
            // NumberOfDevices times and takes one parent per device.
            if (SubDeviceMode) {
                addToDevices = DeviceIDsToAttachSubDevices.Distinct().ToList();
                //Workaround: NumberOfDevices muss gesetzt werden. Das sonst (über textBoxDeviceCount.TextChanged) passiert ist inkorrekt.
                setNumberOfDevices(addToDevices.Count);
            }

            bool doIt = true;
            if (NumberOfRepeats > 1) {
                var message = T.@_("You are about to create {0} Groups with {1} Devices in each. In sum {2} Devices. Continue?");
                var caption = T.@_("Create {0} Devices?");
                DialogResult result = MessageBox.Show(this, string.Format(message, NumberOfRepeats, NumberOfDevices, NumberOfRepeats * NumberOfDevices), string.Format(caption, NumberOfDevices * NumberOfRepeats), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (result != DialogResult.Yes) doIt = false;
            }

            if (doIt) {
                try {
                    // Resets progress before the worker starts, so the percentage starts at 0.
                    _statusUpdate = Pair.Create("", 0);
                    var createAndUpdateDevices = CreateDevicesAndGroups_Async(s, n.MetaData, addToDevices);
                    // The divisor for the percentage, at least 1.
                    var max = Math.Max(NumberOfDevices * NumberOfRepeats, 1);
                    using (WaitScreen p = new WaitScreen(T.@_("Creating devices, please wait..."), createAndUpdateDevices, 200)) {
                        p.Wait((out int? i, out string txt) => {
                            try {
                                var s1 = _statusUpdate;
                                // Integer percentage, e.g. 6 of 12 devices gives 6 * 100 / 12 =
                                // 50.
                                i = s1.Right * 100 / max;
                                txt = s1.Left;
                            }
                            catch(Exception e) {
                                log.Warn("", e);
                                // A failure while reading progress is logged. The callback then
                                // reports max with empty text.
                                i = max;
                                txt = string.Empty;
                            }
                        });
                    }

                    // Task.Result rethrows a worker failure wrapped in an AggregateException,
                    // which the catch below logs.
                    return createAndUpdateDevices.Result;
                }
                catch(Exception ex) {
                    log.Warn("Exception while adding Devices: {0}", ex, ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Runs CreateDevicesAndGroup once per repeat, one after another on pool threads. Each run
        /// reads the start address the previous run wrote back, and each creates its own group when
        /// no existing one is selected. A null run result returns null at once and discards the IDs
        /// already gathered.
        /// </summary>
        private async Task<HashSet<string>> CreateDevicesAndGroups_Async(ISessionFacade s, DeviceMetadata m, List<string> addToDevices) {
            var createdIDs = new HashSet<string>();
            for (int i = 0; i < NumberOfRepeats; i++) {
                var result = await Task.Run(() => CreateDevicesAndGroup(s, m, addToDevices));
                if (result != null)
                    createdIDs.UnionWith(result);
                else return null;
            }

            // After creating, it waits until the session's device count has stopped changing. Each
            // round sleeps 11 times 5 ms with DoEvents; four rounds (j 0 to 3) without a change
            // end the loop.
            var precCount = s.Devices.Count;
            int maxCount = 3;
            for (int j = 0; j <= maxCount; j++) {
                for (int k = 0; k <= 50; k += 5) {
                    System.Threading.Thread.Sleep(5);
                    Application.DoEvents();
                }
                var c = s.Devices.Count;
                if (precCount != c) {
                    precCount = c;
                    // A change restarts the count, because the loop's j++ turns -1 into 0.
                    j = -1;
                }
            }

            return createdIDs;
        }

        /// <summary>
        /// Creates NumberOfDevices devices or subdevices of one definition, patches each one and
        /// advances the address. It writes the next free address back to the start control and, if
        /// requested, puts the new top-level devices into an existing or newly created group.
        /// Returns the device IDs, plus the group ID when grouped, or null after a DDF parse error.
        /// </summary>
        private IEnumerable<string> CreateDevicesAndGroup(ISessionFacade s, DeviceMetadata meta, List<string> addToDevices) {
            var startAddress = DMXStartAddress;
            // Patching works on the first plain address number of the start address, so the
            // universe.channel form is converted to it.
            var currentAddress = startAddress.Adresses.First();
            // Numbering continues after LumosTools.MaxName of the existing names for this device
            // name, or 0. If that gives 3 and two devices are added, they are named "Spot (4)" and
            // "Spot (5)".
            int newDeviceCount = LumosTools.MaxName(s.Devices.Select(c => c.Name), NewDeviceName) ?? 0;
            ICommand cmd = s.getCommandInstance("Kernel", "createDevice");
            ICommand subCmd = null;
            // A subdevice command is created only when parents were given, and its presence
            // selects the subdevice path below.
            if (addToDevices.NotEmpty()) subCmd = s.getCommandInstance("Kernel", "createSubDevice");
            List<string> createdIDs = new List<string>();
            for (int i = 1; i <= NumberOfDevices; i++) {
                try {
                    #region Set Address
                    DMXAddress? target = null;
                    // Definitions with zero addresses leave target null, so the device is created
                    // without patching.
                    if (meta.DMXAddressCount > 0) {
                        //if autocalc universe for >1, Still possible to have a device with more then 512 channels
                        if (meta.DMXAddressCount <= LumosDMXConstants.UNIVERSE_SIZE && meta.DMXAddressCount > 1) {
                            // Moves a device with 2..UNIVERSE_SIZE channels that would cross a
                            // universe boundary to the start of the next universe. With a universe
                            // size of 512, a 16-channel device at 505 gives univStart = 504 / 512
                            // = 0 and univEnd = (504 + 15) / 512 = 1, so it moves to 1 * 512 + 1 =
                            // 513.
                            int univStart = (currentAddress - 1) / LumosDMXConstants.UNIVERSE_SIZE;
                            int univEnd = ((currentAddress - 1) + meta.DMXAddressCount - 1) / LumosDMXConstants.UNIVERSE_SIZE;
                            if (univStart != univEnd) { 
                                // When no next universe exists, the error is posted to the UI
                                // thread and the loop stops. Devices created before this point are
                                // kept, written back and grouped.
                                if (univEnd >= LumosDMXConstants.MAX_DMX_OUT_UNIVERSES) {
                                    BeginInvoke((MethodInvoker) (() => //Show Error in SyncUI Thread
                                        MessageBox.Show(this, T.@_("No dmx universe left to patch the device to"), T.@_("Error creating devices"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                                    break;
                                }

                                currentAddress = univEnd * LumosDMXConstants.UNIVERSE_SIZE + 1; //convert universe back to start address
                            }
                        }
                        // If the start address is universe-based, or has no known form, the target
                        // is re-parsed from its "U" string so the device is patched in the same
                        // notation.
                        if (DMXAddress.TryFromInt(currentAddress, out DMXAddress addr)) {
                            target = addr;
                            if (startAddress.IsUniverseBased ?? true) target = DMXAddress.FromStringSingle(addr.ToString("U"));
                        }
                        else {
                            BeginInvoke((MethodInvoker) (() => //Show Error in SyncUI Thread
                                   MessageBox.Show(this, T.@_("Error creating devices: DMXAddress out of range"), T.@_("Error creating devices"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                            break;
                        }
                    }
                    #endregion
                    // Takes a snapshot before creating, so the counter increments from the value
                    // seen at this point.
                    var p = _statusUpdate;
                    string newDeviceID;
                    IDeviceFacade newDevice;
                    // Always serves the first parent still in the list. When the subdevice is
                    // created, that parent is removed so the next iteration moves on. A null ID
                    // skips this iteration and keeps the parent, so it is tried again next time
                    // and still uses up one of the NumberOfDevices iterations.
                    if (subCmd != null) {
                        var parentID = addToDevices[0];
                        newDeviceID = (string) subCmd.execute(meta, parentID);
                        if (newDeviceID == null) continue; //no more subdevices for the given parent device

                        addToDevices.Remove(parentID);
                        var baseDevice = s.GetDeviceByID(parentID);
                        newDevice = baseDevice.GetSubDeviceByID(newDeviceID);
                    }
                    else {
                        newDeviceID = (string) cmd.execute(meta);
                        newDevice = s.GetDeviceByID(newDeviceID);
                    }
                    // The suffix uses the loop index, so skipped iterations leave gaps in the
                    // numbering.
                    var newName = NewDeviceName + " (" + (i + newDeviceCount) + ")";
                    _statusUpdate = Pair.Create(newName, p.Right + 1);
                    if (newDevice != null) {
                        newDevice.Name = newName;
                        // Subdevice IDs are not collected, so subdevices are never grouped, and
                        // only top-level devices are returned to the caller.
                        if (!newDevice.IsSubDevice) createdIDs.Add(newDevice.ID);

                        #region Set Address
                        if (meta.DMXAddressCount > 0 && target.HasValue) {
                            newDevice.TrySetDmxAddress(target.Value);//has set them correct
                            // Next address = current + count + space, e.g. 1 + 16 + 2 = 19.
                            var newaddr = currentAddress + meta.DMXAddressCount + DMXSpace;
                            
                            // When the next address would pass the last output channel, this
                            // device is already patched. The loop stops without advancing, so
                            // currentAddress keeps this device's start address for the write-back.
                            if(newaddr > LumosConstants.MAX_DMX_OUT_CHANNEL) {
                                BeginInvoke((MethodInvoker) (() => //Show Error in SyncUI Thread
                                    MessageBox.Show(this, T.@_("No dmx channel left to patch the device to"), T.@_("Error creating devices"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                                break;
                            }
                            else {
                                // Space is added after every device, so the gap lies between
                                // devices and after the last one.
                                currentAddress += meta.DMXAddressCount;
                                currentAddress += DMXSpace;
                            }
                        }
                        #endregion
                    }
                }
                catch (XmlParseException ex)
                {
                    // A DDF parse error is shown on the UI thread: an XML error screen with the
                    // file text and error lines when a file name is known, otherwise a generic
                    // message. The null return stops the remaining repeats and skips the address
                    // write-back and grouping for this run.
                    BeginInvoke((MethodInvoker) delegate
                    {
                        if (!string.IsNullOrWhiteSpace(ex.Filename))
                        {
                            using (XmlErrorScreen errorScreen = new XmlErrorScreen {TopLevel = true})
                            {
                                errorScreen.ErrorMessage = T.@_("There has been an Error when loading the DDF {0}:\n{1}", ex.Filename, ex.ErrorMessage);
                                errorScreen.Text = T.@_("Error when loading DDF {0}", ex.Filename);
                                errorScreen.SelectedLines = ex.Linenumbers;
                                var ddf = ResourceManager.getInstance().loadResource(EResourceDataType.DDF, ex.Filename);
                                if (ddf != null)
                                    using (StreamReader reader = new StreamReader(ddf.ToMS()))
                                        errorScreen.DisplayedXML = reader.ReadToEnd();

                                errorScreen.ShowDialog(this);
                            }
                        }
                        else
                        {
                            MessageBox.Show(this, T.@_("Unable to add device!"), T.@_("Error!"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    });
                    return null;
                }
            }
            
            // The next Add, or the next repeat, continues at this address.
            setDMXStartAddress(currentAddress);

            // Only top-level devices are grouped, and only when the checkbox is ticked. Without an
            // existing group a new group is created here, in every run, so repeats give one group
            // each.
            if (AssignToGroup && createdIDs.Count > 0) {
                //Prüfe ob existing group
                string devGrpID = ExistingGroupID;
                bool createGroup = false;
                if (string.IsNullOrEmpty(devGrpID)) { //oder neu erstellen
                    cmd = s.getCommandInstance("Kernel", "createDeviceGroup");
                    devGrpID = (string) cmd.execute();
                    createGroup = true;
                }
                ICommand cmdAddDeviceToDeviceGroup = s.getCommandInstance("Kernel", "addDeviceToDeviceGroup");
                var devGrp = s.GetDeviceGroupByID(devGrpID);
                if (devGrp != null) {
                    if(createGroup) {
                        var name = NewGroupName;
                        // The typed name is passed through LumosTools.NextName together with the
                        // existing group names before it is assigned.
                        devGrp.Name = LumosTools.NextName(s.DeviceGroups.Select(c => c.Name), name);//There is no way to determine what was really set
                    }
                    cmdAddDeviceToDeviceGroup.execute(devGrpID, createdIDs.ToArray());
                    // The group ID is appended so AddDevicesToNode can select that group
                    // afterwards. If the group cannot be found, only the device IDs are returned.
                    return createdIDs.Append(devGrp.ID);
                }
            }

            return createdIDs;
        }

        /// <summary>
        /// Typing marks the text as a user-chosen new name, which UpdateGroupName then keeps. Only
        /// the NewGroupName setter attaches this handler.
        /// </summary>
        private void comboBoxGroupName_TextChanged(object sender, EventArgs e) {
            _isAutoGroupName = false;
            _isNewGroupName = true;
        }

        /// <summary>
        /// Picking an entry switches back to existing-group mode, so ExistingGroupID returns that
        /// item's ID.
        /// </summary>
        private void comboBoxGroupName_SelectedIndexChanged(object sender, EventArgs e) {
            _isNewGroupName = false;
        }

        /// <summary>
        /// Combo item pairing a group ID with its name. ToString gives the text shown in the list.
        /// </summary>
        class GroupID {
            public string ID;
            public string Name;

            public override string ToString() {
                return T.@_("[existing: {0}]", Name);
            }
        }

        private void textBoxSearch_TextChanged(object dummy, EventArgs notUsed) {
            DoSearch();
        }

        /// <summary>
        /// Text of zero or one character shows the whole tree, through the non-forced build.
        /// Otherwise each space-separated term must appear, case-insensitively, in the vendor or
        /// the model: "acme spot" keeps entries matching "acme" in either field and "spot" in
        /// either field.
        /// </summary>
        private void DoSearch() {
            // While the watermark is shown, the text box reads as empty.
            var text = this.textBoxSearch.ShowsWatermark ? string.Empty : this.textBoxSearch.Text;//Remove watermark influence

            this.SuspendLayout();
            if (string.IsNullOrWhiteSpace(text) || text.Length <= 1) {
                this.generateDevicesTree(_deviceMetadatas);
            }
            else{
                var searchTerms = text.Trim().Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();//Using Regex may results in overcomplecation
                var used = _deviceMetadatas.NullToEmpty().ToList();
                foreach(var searchTerm in searchTerms) {
                    used.RemoveAll(c => !c.Vendor.ContainsIgnoreCase(searchTerm) && !c.Model.ContainsIgnoreCase(searchTerm));//AND connection
                }

                // The filtered build removes empty roots and the error node, and clears
                // _lastTreeFull.
                this.generateDevicesTree(used, filtered: true);
                // Distinct texts of the second-level nodes, which are vendor names. The query runs
                // later, when Exactly evaluates it.
                var visV = this.newDevicesTree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).Select(c => c.Text).Distinct();
                foreach(TreeNode tn in this.newDevicesTree.Nodes) {
                    tn.Expand();
                }

                // With fewer than 15 matches, or a single distinct vendor name, the first
                // remaining root's vendors are expanded. That root can be Favorite or Project when
                // those have matches.
                if(this.newDevicesTree.Nodes.Count > 0 && (used.Count < 15 || visV.Exactly(1))) {
                    var others = this.newDevicesTree.Nodes[0];
                    TreeNode fn = null;
                    for(int i = 0; i < others.Nodes.Count; i += 1) {
                        var vendor = others.Nodes[i];
                        vendor.Expand();
                        // fn ends up as the only child of the last vendor that has exactly one
                        // child.
                        if(vendor.Nodes.Count == 1) fn = vendor.Nodes[0];
                    }

                    // Selects that model or device node if it has no children, otherwise its first
                    // child.
                    if(fn != null) {
                        switch(fn.Nodes.Count) {
                            case 0:
                                this.newDevicesTree.SelNode = fn;
                                break;
                            case 1:
                                this.newDevicesTree.SelNode = fn.Nodes[0];
                                break;
                            default:
                                this.newDevicesTree.SelNode = fn.Nodes[0];
                                break;
                        }
                        
                    }
                }
            }

            this.ResumeLayout();
        }
        private IEnumerable<DeviceMetadata> FilterFavoriteDevices(IEnumerable<DeviceMetadata> data) {
            // No favorites, or no metadata loaded, gives an empty subtree.
            if (_deviceMetadatas.Empty() || _favoriteXmls.Empty()) return Enumerable.Empty<DeviceMetadata>();
            return data.Where(c => _favoriteXmls.Contains(c.XmlFile));
        }

        private IEnumerable<DeviceMetadata> FilterProjectUsedDevices(IEnumerable<DeviceMetadata> data) {
            if (_deviceMetadatas.Empty()) return Enumerable.Empty<DeviceMetadata>();
            if (!ConnectionManager.getInstance().Connected) return Enumerable.Empty<DeviceMetadata>();
            // Collects the DDF source file of each top-level session device. Subdevices are not
            // included.
            HashSet<string> xmls = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession.Devices.Select(c => c.getParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DDF_SOURCE_FILE) as string).NotNullOrEmpty().ToHashSet();
            if (xmls.Empty()) return Enumerable.Empty<DeviceMetadata>();
            return data.Where(c => xmls.Contains(c.XmlFile));
        }

        /// <summary>
        /// Resource under which the favorite DDF file names are stored.
        /// </summary>
        private static readonly LumosResourceMetadata FAVORITE_DEVICES = new LumosResourceMetadata("FavoriteDevices.xml", ELumosResourceType.DDF);

        private void LoadFavoriteDevicesList() {
            _favoriteXmls.Clear();
            if (ResourceManager.getInstance().existsResource(EResourceType.DDF, FAVORITE_DEVICES)) {
                var r = ResourceManager.getInstance().loadResource(EResourceAccess.MANAGED_ONLY, EResourceType.DDF, FAVORITE_DEVICES);
                // Each non-empty string attribute value of the stored tree is one favorite file
                // name.
                var favs = r.ManagedData.Attributes.Select(c => c.Right as string).NotNullOrEmpty();
                _favoriteXmls.AddRange(favs);
            }
        }

        /// <summary>
        /// Rewrites the whole resource on each close, with favorites stored under keys "0", "1" and
        /// so on, in set order.
        /// </summary>
        private void SaveFavoriteDevicesList() {
            var tree = new ManagedTreeItem("Favorites");
            int i = 0;
            foreach (var fav in _favoriteXmls) {
                tree.setValue(i.ToString(), fav);
                i++;
            }

            ResourceManager.getInstance().saveResource(EResourceType.DDF, new LumosResource(FAVORITE_DEVICES.Name, tree));
        } 

        private void buttonClearSearch_Click(object sender, EventArgs e) {
            this.textBoxSearch.Clear();
        }

        private void upDownDevCount_Enter(object sender, EventArgs e)
        {
            upDownDevCount.SelectAllText();
        }

        private void upDownStartAddress_Enter(object sender, EventArgs e)
        {
            upDownStartAddress.SelectAllText();
        }

        private void upDownSpace_Enter(object sender, EventArgs e)
        {
            upDownSpace.SelectAllText();
        }
        private void upDownRepeat_Enter(object sender, EventArgs e) {
            upDownRepeat.SelectAllText();
        }

        /// <summary>
        /// Return moves focus through the form: search, then tree, then count. In the count, name,
        /// address and space fields it triggers Add.
        /// </summary>
        private void newDevicesTree_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                this.upDownDevCount.Select();
            }
        }

        private void textBoxSearch_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                this.newDevicesTree.Select();
                // If nothing is selected, selects the first root so the tree has a current node.
                if (newDevicesTree.SelNodes.Count == 0 && newDevicesTree.Nodes.Count > 0)
                    newDevicesTree.SelNode = newDevicesTree.Nodes[0];
            }
        }

        private void upDownDevCount_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                PerformEnterAddOperation();
            }
        }

        private void textBoxDeviceName_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                PerformEnterAddOperation();
            }
        }

        private void upDownStartAddress_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                PerformEnterAddOperation();
            }
        }

        private void upDownSpace_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                PerformEnterAddOperation();
            }
        }

        /// <summary>
        /// Clicks Add and then focuses Close, so a second Return does not add again but closes
        /// instead (Close is the cancel button).
        /// </summary>
        private void PerformEnterAddOperation() {
            this.BtnAdd.PerformClick();
            this.buttonClose.Select();
        }

        /// <summary>
        /// Opens the library search dialog with the current metadata and search text. After a
        /// download it copies the dialog's search text, reloads the metadata and reruns the search
        /// so the new definitions appear. Exceptions are logged, and the dialog is disposed in
        /// every case.
        /// </summary>
        private void buttonDdfLib_Click(object sender, EventArgs args) {
            DDFLibSearchForm form = null;
            try {
                form = new DDFLibSearchForm(_deviceMetadatas, textBoxSearch.Text);
                form.ShowDialog(this);
                if (form.DownloadDone) {
                    if (!String.IsNullOrEmpty(form.SearchText)) {
                        textBoxSearch.Text = form.SearchText;
                    }

                    LoadDeviceMetadataFromKernel();
                    DoSearch();
                }
            }
            catch (Exception e) {
                log.Error("Exception when using DDFLib: {0}", e, e.Message);
            }
            finally {
                form?.Dispose();
            }
        }

        /// <summary>
        /// Removing a favorite redraws the tree only when the last build was unfiltered; a filtered
        /// view keeps its nodes until the next search.
        /// </summary>
        private void removeFromFavoritesLumosToolStripMenuItem_Click(object sender, EventArgs e) {
            var item = ((ToolStripMenuItem)sender).Tag as NewDeviceNode;
            if (item != null) {
                _favoriteXmls.Remove(item.MetaData.XmlFile);
                if(_lastTreeFull) generateDevicesTree(_deviceMetadatas, true);
            }
        }


        /// <summary>
        /// Same rule as removal: the Favorite root updates at once only in an unfiltered tree.
        /// </summary>
        private void addToFavoritesLumosToolStripMenuItem_Click(object sender, EventArgs e) {
            var item = ((ToolStripMenuItem)sender).Tag as NewDeviceNode;
            if (item != null) {
                _favoriteXmls.Add(item.MetaData.XmlFile);
                if (_lastTreeFull) generateDevicesTree(_deviceMetadatas, true);
            }
        }

        /// <summary>
        /// A right-click on a device node with an XmlFile enables exactly one of add and remove,
        /// based on membership, and puts the node in both items' Tag for the click handlers. Any
        /// other node disables both items.
        /// </summary>
        private void newDevicesTree_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                var tn = this.newDevicesTree.GetNodeAt(e.Location) as NewDeviceNode;
                if (tn == null) {
                    this.addToFavoritesLumosToolStripMenuItem.Enabled = this.removeFromFavoritesLumosToolStripMenuItem.Enabled = false;
                }
                else if(tn.MetaData.XmlFile != null) {
                    this.addToFavoritesLumosToolStripMenuItem.Enabled = !_favoriteXmls.Contains(tn.MetaData.XmlFile);
                    this.removeFromFavoritesLumosToolStripMenuItem.Enabled = !this.addToFavoritesLumosToolStripMenuItem.Enabled;
                    this.removeFromFavoritesLumosToolStripMenuItem.Tag = this.addToFavoritesLumosToolStripMenuItem.Tag = tn;
                }
                else {
                    this.addToFavoritesLumosToolStripMenuItem.Enabled = this.removeFromFavoritesLumosToolStripMenuItem.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Disposing components also releases the timer, image list and context menu created in
        /// that container.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and wires the controls. Close is the cancel button, and BtnPatching closes the
        /// dialog with DialogResult.Yes. The limits are 1..500 devices, 1..100 repeats and 0..100
        /// spacing. The list's test item is removed by the constructor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewDevice2));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("TestItemForDesigner");
            this.newDeviceImages = new System.Windows.Forms.ImageList(this.components);
            this.cmsDeviceTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToFavoritesLumosToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.removeFromFavoritesLumosToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.panel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.BtnPatching = new LumosControls.Controls.LumosButton();
            this.BtnAdd = new LumosControls.Controls.LumosButton();
            this.groupBoxRepeat = new LumosControls.Controls.LumosGroupBox();
            this.upDownRepeat = new LumosControls.Controls.LumosNumericUpDown();
            this.labelRepeat = new LumosControls.Controls.LumosLabel();
            this.groupBoxGroup = new LumosControls.Controls.LumosGroupBox();
            this.checkBoxAutoGroup = new LumosControls.Controls.LumosCheckBox();
            this.comboBoxGroupName = new LumosControls.Controls.LumosComboBox_v2();
            this.labelGroupName = new LumosControls.Controls.LumosLabel();
            this.labelAutogenerate = new LumosControls.Controls.LumosLabel();
            this.textBoxDeviceName = new LumosControls.Controls.LumosTextBox_v2();
            this.labelDeviceName = new LumosControls.Controls.LumosLabel();
            this.groupBoxDMX = new LumosControls.Controls.LumosGroupBox();
            this.upDownSpace = new LumosControls.Controls.LumosNumericUpDown();
            this.labelSpace = new LumosControls.Controls.LumosLabel();
            this.upDownStartAddress = new LumosControls.Controls.DmxAddressUpDown();
            this.labelStartAddress = new LumosControls.Controls.LumosLabel();
            this.lblType = new LumosControls.Controls.LumosLabel();
            this.upDownDevCount = new LumosControls.Controls.LumosNumericUpDown();
            this.labelNumDevices = new LumosControls.Controls.LumosLabel();
            this.newDevicesTree = new RenviTix.MWTreeView();
            this.textBoxSearch = new LumosControls.Controls.WatermarkTextBox_v2();
            this.buttonClearSearch = new LumosControls.Controls.LumosButton();
            this.buttonDdfLib = new LumosControls.Controls.LumosButton();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxData = new LumosControls.Controls.LumosTextBox_v2();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new LumosControls.Controls.LumosButton();
            this.listViewSubdevices = new LumosControls.Controls.LumosListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
            this.cmsDeviceTree.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.panel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBoxRepeat.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDownRepeat)).BeginInit();
            this.groupBoxGroup.SuspendLayout();
            this.groupBoxDMX.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDownSpace)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownStartAddress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownDevCount)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // newDeviceImages
            // 
            this.newDeviceImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.newDeviceImages.ImageSize = new System.Drawing.Size(16, 16);
            this.newDeviceImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // cmsDeviceTree
            // 
            this.cmsDeviceTree.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.cmsDeviceTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToFavoritesLumosToolStripMenuItem,
            this.removeFromFavoritesLumosToolStripMenuItem});
            this.cmsDeviceTree.Name = "cmsDeviceTree";
            this.cmsDeviceTree.Size = new System.Drawing.Size(197, 48);
            // 
            // addToFavoritesLumosToolStripMenuItem
            // 
            this.addToFavoritesLumosToolStripMenuItem.Enabled = false;
            this.addToFavoritesLumosToolStripMenuItem.Image = global::Lumos.GUI.Properties.ResourceImages16.pin2_yellow;
            this.addToFavoritesLumosToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addToFavoritesLumosToolStripMenuItem.Name = "addToFavoritesLumosToolStripMenuItem";
            this.addToFavoritesLumosToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.addToFavoritesLumosToolStripMenuItem.Text = "Add to Favorites";
            this.addToFavoritesLumosToolStripMenuItem.Click += new System.EventHandler(this.addToFavoritesLumosToolStripMenuItem_Click);
            // 
            // removeFromFavoritesLumosToolStripMenuItem
            // 
            this.removeFromFavoritesLumosToolStripMenuItem.Enabled = false;
            this.removeFromFavoritesLumosToolStripMenuItem.Image = global::Lumos.GUI.Properties.ResourceImages16.delete;
            this.removeFromFavoritesLumosToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.removeFromFavoritesLumosToolStripMenuItem.Name = "removeFromFavoritesLumosToolStripMenuItem";
            this.removeFromFavoritesLumosToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.removeFromFavoritesLumosToolStripMenuItem.Text = "Remove from Favorites";
            this.removeFromFavoritesLumosToolStripMenuItem.Click += new System.EventHandler(this.removeFromFavoritesLumosToolStripMenuItem_Click);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.panel, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 104F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(684, 501);
            this.tableLayoutPanel3.TabIndex = 4;
            // 
            // panel
            // 
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.Controls.Add(this.tableLayoutPanel1);
            this.panel.Location = new System.Drawing.Point(3, 3);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(678, 391);
            this.panel.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 390F));
            this.tableLayoutPanel1.Controls.Add(this.panel2, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.newDevicesTree, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBoxSearch, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonClearSearch, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonDdfLib, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 80);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(678, 391);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tableLayoutPanel5);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(290, 2);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.Name = "panel2";
            this.tableLayoutPanel1.SetRowSpan(this.panel2, 3);
            this.panel2.Size = new System.Drawing.Size(386, 387);
            this.panel2.TabIndex = 3;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 1;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel5.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 2;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 376F));
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new System.Drawing.Size(386, 387);
            this.tableLayoutPanel5.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.BtnPatching);
            this.panel1.Controls.Add(this.BtnAdd);
            this.panel1.Controls.Add(this.groupBoxRepeat);
            this.panel1.Controls.Add(this.groupBoxGroup);
            this.panel1.Controls.Add(this.textBoxDeviceName);
            this.panel1.Controls.Add(this.labelDeviceName);
            this.panel1.Controls.Add(this.groupBoxDMX);
            this.panel1.Controls.Add(this.lblType);
            this.panel1.Controls.Add(this.upDownDevCount);
            this.panel1.Controls.Add(this.labelNumDevices);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(380, 370);
            this.panel1.TabIndex = 0;
            // 
            // BtnPatching
            // 
            this.BtnPatching.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnPatching.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.BtnPatching.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.BtnPatching.Image = ((System.Drawing.Image)(resources.GetObject("BtnPatching.Image")));
            this.BtnPatching.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnPatching.Location = new System.Drawing.Point(251, 324);
            this.BtnPatching.Name = "BtnPatching";
            this.BtnPatching.Size = new System.Drawing.Size(125, 35);
            this.BtnPatching.TabIndex = 122;
            this.BtnPatching.Text = "=> Patching";
            this.BtnPatching.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnPatching.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // BtnAdd
            // 
            this.BtnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnAdd.Enabled = false;
            this.BtnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.BtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("BtnAdd.Image")));
            this.BtnAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnAdd.Location = new System.Drawing.Point(139, 324);
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.Size = new System.Drawing.Size(106, 35);
            this.BtnAdd.TabIndex = 121;
            this.BtnAdd.Text = "Add";
            this.BtnAdd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // groupBoxRepeat
            // 
            this.groupBoxRepeat.Controls.Add(this.upDownRepeat);
            this.groupBoxRepeat.Controls.Add(this.labelRepeat);
            this.groupBoxRepeat.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.groupBoxRepeat.Location = new System.Drawing.Point(9, 261);
            this.groupBoxRepeat.Name = "groupBoxRepeat";
            this.groupBoxRepeat.Size = new System.Drawing.Size(367, 57);
            this.groupBoxRepeat.TabIndex = 120;
            this.groupBoxRepeat.TabStop = false;
            this.groupBoxRepeat.Text = "Repeat Settings";
            // 
            // upDownRepeat
            // 
            this.upDownRepeat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.upDownRepeat.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.upDownRepeat.DecimalPlaces = 0;
            this.upDownRepeat.Enabled = false;
            this.upDownRepeat.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.upDownRepeat.Hexadecimal = false;
            this.upDownRepeat.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownRepeat.Location = new System.Drawing.Point(151, 19);
            this.upDownRepeat.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.upDownRepeat.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownRepeat.Name = "upDownRepeat";
            this.upDownRepeat.Size = new System.Drawing.Size(210, 20);
            this.upDownRepeat.TabIndex = 10;
            this.upDownRepeat.TabStop = false;
            this.upDownRepeat.Text = "1";
            this.upDownRepeat.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownRepeat.Enter += new System.EventHandler(this.upDownRepeat_Enter);
            // 
            // labelRepeat
            // 
            this.labelRepeat.AutoSize = true;
            this.labelRepeat.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelRepeat.Location = new System.Drawing.Point(4, 23);
            this.labelRepeat.Name = "labelRepeat";
            this.labelRepeat.Size = new System.Drawing.Size(51, 16);
            this.labelRepeat.TabIndex = 10;
            this.labelRepeat.Text = "Repeat:";
            // 
            // groupBoxGroup
            // 
            this.groupBoxGroup.Controls.Add(this.checkBoxAutoGroup);
            this.groupBoxGroup.Controls.Add(this.comboBoxGroupName);
            this.groupBoxGroup.Controls.Add(this.labelGroupName);
            this.groupBoxGroup.Controls.Add(this.labelAutogenerate);
            this.groupBoxGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.groupBoxGroup.Location = new System.Drawing.Point(9, 176);
            this.groupBoxGroup.Name = "groupBoxGroup";
            this.groupBoxGroup.Size = new System.Drawing.Size(367, 79);
            this.groupBoxGroup.TabIndex = 119;
            this.groupBoxGroup.TabStop = false;
            this.groupBoxGroup.Text = "Group Settings";
            // 
            // checkBoxAutoGroup
            // 
            this.checkBoxAutoGroup.AutoSize = true;
            this.checkBoxAutoGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.checkBoxAutoGroup.Location = new System.Drawing.Point(151, 25);
            this.checkBoxAutoGroup.Name = "checkBoxAutoGroup";
            this.checkBoxAutoGroup.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAutoGroup.TabIndex = 7;
            this.checkBoxAutoGroup.UseVisualStyleBackColor = true;
            this.checkBoxAutoGroup.CheckedChanged += new System.EventHandler(this.checkBoxAutoGroup_CheckedChanged);
            // 
            // comboBoxGroupName
            // 
            this.comboBoxGroupName.BackColor = System.Drawing.SystemColors.Control;
            this.comboBoxGroupName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.comboBoxGroupName.DropDownWidth = 210;
            this.comboBoxGroupName.Enabled = false;
            this.comboBoxGroupName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.comboBoxGroupName.Location = new System.Drawing.Point(151, 44);
            this.comboBoxGroupName.Margin = new System.Windows.Forms.Padding(2);
            this.comboBoxGroupName.Name = "comboBoxGroupName";
            this.comboBoxGroupName.Size = new System.Drawing.Size(210, 20);
            this.comboBoxGroupName.Sorted = false;
            this.comboBoxGroupName.TabIndex = 8;
            this.comboBoxGroupName.ToolTipText = "Select existing group or type a new name to create a new group.";
            this.comboBoxGroupName.ToolTipTitle = "Select or Create";
            this.comboBoxGroupName.SelectedIndexChanged += new System.EventHandler(this.comboBoxGroupName_SelectedIndexChanged);
            // 
            // labelGroupName
            // 
            this.labelGroupName.AutoSize = true;
            this.labelGroupName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelGroupName.Location = new System.Drawing.Point(4, 47);
            this.labelGroupName.Name = "labelGroupName";
            this.labelGroupName.Size = new System.Drawing.Size(84, 16);
            this.labelGroupName.TabIndex = 10;
            this.labelGroupName.Text = "Group Name:";
            // 
            // labelAutogenerate
            // 
            this.labelAutogenerate.AutoSize = true;
            this.labelAutogenerate.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelAutogenerate.Location = new System.Drawing.Point(4, 23);
            this.labelAutogenerate.Name = "labelAutogenerate";
            this.labelAutogenerate.Size = new System.Drawing.Size(140, 16);
            this.labelAutogenerate.TabIndex = 2;
            this.labelAutogenerate.Text = "Assign to (new) Group:";
            // 
            // textBoxDeviceName
            // 
            this.textBoxDeviceName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDeviceName.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.textBoxDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.textBoxDeviceName.Location = new System.Drawing.Point(160, 63);
            this.textBoxDeviceName.Name = "textBoxDeviceName";
            this.textBoxDeviceName.Size = new System.Drawing.Size(210, 20);
            this.textBoxDeviceName.TabIndex = 117;
            this.textBoxDeviceName.ToolTipText = "Specifies how the devices should be named, followed by a numbering";
            this.textBoxDeviceName.ToolTipTitle = "Device Name";
            this.textBoxDeviceName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxDeviceName_KeyUp);
            // 
            // labelDeviceName
            // 
            this.labelDeviceName.AutoSize = true;
            this.labelDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelDeviceName.Location = new System.Drawing.Point(13, 67);
            this.labelDeviceName.Name = "labelDeviceName";
            this.labelDeviceName.Size = new System.Drawing.Size(88, 16);
            this.labelDeviceName.TabIndex = 125;
            this.labelDeviceName.Text = "Device Name:";
            // 
            // groupBoxDMX
            // 
            this.groupBoxDMX.Controls.Add(this.upDownSpace);
            this.groupBoxDMX.Controls.Add(this.labelSpace);
            this.groupBoxDMX.Controls.Add(this.upDownStartAddress);
            this.groupBoxDMX.Controls.Add(this.labelStartAddress);
            this.groupBoxDMX.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.groupBoxDMX.Location = new System.Drawing.Point(9, 95);
            this.groupBoxDMX.Name = "groupBoxDMX";
            this.groupBoxDMX.Size = new System.Drawing.Size(367, 75);
            this.groupBoxDMX.TabIndex = 118;
            this.groupBoxDMX.TabStop = false;
            this.groupBoxDMX.Text = "DMX Settings";
            // 
            // upDownSpace
            // 
            this.upDownSpace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.upDownSpace.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.upDownSpace.DecimalPlaces = 0;
            this.upDownSpace.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.upDownSpace.Hexadecimal = false;
            this.upDownSpace.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownSpace.Location = new System.Drawing.Point(151, 45);
            this.upDownSpace.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.upDownSpace.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.upDownSpace.Name = "upDownSpace";
            this.upDownSpace.Size = new System.Drawing.Size(210, 20);
            this.upDownSpace.TabIndex = 5;
            this.upDownSpace.Text = "0";
            this.upDownSpace.ToolTipText = "Specifies how many addresses should be left between the devices";
            this.upDownSpace.ToolTipTitle = "DMX Space";
            this.upDownSpace.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.upDownSpace.Enter += new System.EventHandler(this.upDownSpace_Enter);
            this.upDownSpace.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDownSpace_KeyUp);
            // 
            // labelSpace
            // 
            this.labelSpace.AutoSize = true;
            this.labelSpace.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelSpace.Location = new System.Drawing.Point(4, 49);
            this.labelSpace.Name = "labelSpace";
            this.labelSpace.Size = new System.Drawing.Size(79, 16);
            this.labelSpace.TabIndex = 8;
            this.labelSpace.Text = "DMX Space:";
            // 
            // upDownStartAddress
            // 
            this.upDownStartAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.upDownStartAddress.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.upDownStartAddress.DecimalPlaces = 0;
            this.upDownStartAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.upDownStartAddress.Hexadecimal = false;
            this.upDownStartAddress.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownStartAddress.Location = new System.Drawing.Point(151, 19);
            this.upDownStartAddress.Maximum = new decimal(new int[] {
            -1,
            -1,
            -1,
            0});
            this.upDownStartAddress.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownStartAddress.Name = "upDownStartAddress";
            this.upDownStartAddress.Size = new System.Drawing.Size(210, 20);
            this.upDownStartAddress.TabIndex = 4;
            this.upDownStartAddress.Text = "1";
            this.upDownStartAddress.ToolTipText = "Specifies the first DMX address. The address can be given in advance (1-8192), o" +
    "r in the formatting \"Universe.Channel\" (1.1-16.512).";
            this.upDownStartAddress.ToolTipTitle = "DMX Start Address";
            this.upDownStartAddress.Value = ((org.symefen.lumos.Kernel.Devices.DMXAddress)(resources.GetObject("upDownStartAddress.Value")));
            this.upDownStartAddress.Enter += new System.EventHandler(this.upDownStartAddress_Enter);
            this.upDownStartAddress.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDownStartAddress_KeyUp);
            // 
            // labelStartAddress
            // 
            this.labelStartAddress.AutoSize = true;
            this.labelStartAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelStartAddress.Location = new System.Drawing.Point(4, 23);
            this.labelStartAddress.Name = "labelStartAddress";
            this.labelStartAddress.Size = new System.Drawing.Size(122, 16);
            this.labelStartAddress.TabIndex = 1;
            this.labelStartAddress.Text = "DMX Start Address:";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.Location = new System.Drawing.Point(12, 3);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(68, 22);
            this.lblType.TabIndex = 124;
            this.lblType.Text = "lblType";
            // 
            // upDownDevCount
            // 
            this.upDownDevCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.upDownDevCount.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.upDownDevCount.DecimalPlaces = 0;
            this.upDownDevCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.upDownDevCount.Hexadecimal = false;
            this.upDownDevCount.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownDevCount.Location = new System.Drawing.Point(160, 39);
            this.upDownDevCount.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.upDownDevCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownDevCount.Name = "upDownDevCount";
            this.upDownDevCount.Size = new System.Drawing.Size(210, 20);
            this.upDownDevCount.TabIndex = 116;
            this.upDownDevCount.Text = "1";
            this.upDownDevCount.ToolTipText = "Specifies how many devices should be created";
            this.upDownDevCount.ToolTipTitle = "Number of Devices";
            this.upDownDevCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownDevCount.ValueChanged += new System.EventHandler(this.upDownDevCount_ValueChanged);
            this.upDownDevCount.Enter += new System.EventHandler(this.upDownDevCount_Enter);
            this.upDownDevCount.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDownDevCount_KeyUp);
            // 
            // labelNumDevices
            // 
            this.labelNumDevices.AutoSize = true;
            this.labelNumDevices.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelNumDevices.Location = new System.Drawing.Point(13, 43);
            this.labelNumDevices.Name = "labelNumDevices";
            this.labelNumDevices.Size = new System.Drawing.Size(121, 16);
            this.labelNumDevices.TabIndex = 123;
            this.labelNumDevices.Text = "Number of Devices:";
            // 
            // newDevicesTree
            // 
            this.newDevicesTree.CheckedNodes = ((System.Collections.Hashtable)(resources.GetObject("newDevicesTree.CheckedNodes")));
            this.tableLayoutPanel1.SetColumnSpan(this.newDevicesTree, 3);
            this.newDevicesTree.ContextMenuStrip = this.cmsDeviceTree;
            this.newDevicesTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.newDevicesTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.newDevicesTree.HideSelection = false;
            this.newDevicesTree.HoveredTreeNodeBackColor = System.Drawing.Color.Empty;
            this.newDevicesTree.Location = new System.Drawing.Point(3, 35);
            this.newDevicesTree.MultiSelect = RenviTix.TreeViewMultiSelect.NoMulti;
            this.newDevicesTree.Name = "newDevicesTree";
            this.newDevicesTree.RubberbandGradientBlend = new RenviTix.MWRubberbandGradientBlend[0];
            this.newDevicesTree.RubberbandGradientColorBlend = new RenviTix.MWRubberbandGradientColorBlend[0];
            this.newDevicesTree.SelNodes = ((System.Collections.Hashtable)(resources.GetObject("newDevicesTree.SelNodes")));
            this.newDevicesTree.Size = new System.Drawing.Size(282, 353);
            this.newDevicesTree.TabIndex = 100;
            this.newDevicesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.newDevicesTree_AfterSelect);
            this.newDevicesTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this.newDevicesTree_KeyUp);
            this.newDevicesTree.MouseClick += new System.Windows.Forms.MouseEventHandler(this.newDevicesTree_MouseClick);
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSearch.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.textBoxSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.textBoxSearch.Location = new System.Drawing.Point(2, 7);
            this.textBoxSearch.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(220, 20);
            this.textBoxSearch.TabIndex = 0;
            this.textBoxSearch.ToolTipText = "Searches for locally stored devices";
            this.textBoxSearch.ToolTipTitle = "Search";
            this.textBoxSearch.Watermark = "Search...";
            this.textBoxSearch.WatermarkColor = System.Drawing.SystemColors.GrayText;
            this.textBoxSearch.WatermarkStyle = LumosControls.Controls.EShowWatermark.Never;
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            this.textBoxSearch.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxSearch_KeyUp);
            // 
            // buttonClearSearch
            // 
            this.buttonClearSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonClearSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.buttonClearSearch.Location = new System.Drawing.Point(226, 2);
            this.buttonClearSearch.Margin = new System.Windows.Forms.Padding(2);
            this.buttonClearSearch.Name = "buttonClearSearch";
            this.tableLayoutPanel1.SetRowSpan(this.buttonClearSearch, 2);
            this.buttonClearSearch.Size = new System.Drawing.Size(28, 28);
            this.buttonClearSearch.TabIndex = 101;
            this.buttonClearSearch.Text = "X";
            this.buttonClearSearch.Click += new System.EventHandler(this.buttonClearSearch_Click);
            // 
            // buttonDdfLib
            // 
            this.buttonDdfLib.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonDdfLib.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.buttonDdfLib.Image = ((System.Drawing.Image)(resources.GetObject("buttonDdfLib.Image")));
            this.buttonDdfLib.Location = new System.Drawing.Point(258, 2);
            this.buttonDdfLib.Margin = new System.Windows.Forms.Padding(2);
            this.buttonDdfLib.Name = "buttonDdfLib";
            this.tableLayoutPanel1.SetRowSpan(this.buttonDdfLib, 2);
            this.buttonDdfLib.Size = new System.Drawing.Size(28, 28);
            this.buttonDdfLib.TabIndex = 102;
            this.buttonDdfLib.Click += new System.EventHandler(this.buttonDdfLib_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 231F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 161F));
            this.tableLayoutPanel2.Controls.Add(this.textBoxData, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel4, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.listViewSubdevices, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 397);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(684, 104);
            this.tableLayoutPanel2.TabIndex = 3;
            // 
            // textBoxData
            // 
            this.textBoxData.CursorColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.textBoxData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxData.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.textBoxData.Location = new System.Drawing.Point(3, 3);
            this.textBoxData.Multiline = true;
            this.textBoxData.Name = "textBoxData";
            this.textBoxData.ReadOnly = true;
            this.textBoxData.Size = new System.Drawing.Size(286, 98);
            this.textBoxData.TabIndex = 0;
            this.textBoxData.ToolTipText = "This text box will give you more detailed information about what device the selec" +
    "ted DDF is and what version it is in";
            this.textBoxData.ToolTipTitle = "Information";
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.Controls.Add(this.buttonClose, 1, 1);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(523, 0);
            this.tableLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(161, 104);
            this.tableLayoutPanel4.TabIndex = 4;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.buttonClose.Location = new System.Drawing.Point(84, 78);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(74, 23);
            this.buttonClose.TabIndex = 10;
            this.buttonClose.Text = "Close";
            // 
            // listViewSubdevices
            // 
            this.listViewSubdevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName});
            this.listViewSubdevices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewSubdevices.FullRowSelect = true;
            this.listViewSubdevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            listViewItem1.Checked = true;
            listViewItem1.StateImageIndex = 1;
            this.listViewSubdevices.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
            this.listViewSubdevices.Location = new System.Drawing.Point(294, 2);
            this.listViewSubdevices.Margin = new System.Windows.Forms.Padding(2);
            this.listViewSubdevices.MultiSelect = false;
            this.listViewSubdevices.Name = "listViewSubdevices";
            this.listViewSubdevices.Size = new System.Drawing.Size(227, 100);
            this.listViewSubdevices.TabIndex = 5;
            this.listViewSubdevices.UseCompatibleStateImageBehavior = false;
            this.listViewSubdevices.View = System.Windows.Forms.View.Details;
            // 
            // columnName
            // 
            this.columnName.Text = "Parent Devices";
            this.columnName.Width = 231;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.FillWeight = 72.41962F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Device Number";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.Width = 111;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.FillWeight = 72.41962F;
            this.dataGridViewTextBoxColumn2.HeaderText = "DMX Address";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Width = 81;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.FillWeight = 72.41962F;
            this.dataGridViewTextBoxColumn3.HeaderText = "Name";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.Width = 80;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.FillWeight = 72.41962F;
            this.dataGridViewTextBoxColumn4.HeaderText = "Model";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 81;
            // 
            // NewDevice2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(684, 501);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(700, 540);
            this.Name = "NewDevice2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add Device";
            this.cmsDeviceTree.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.panel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBoxRepeat.ResumeLayout(false);
            this.groupBoxRepeat.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDownRepeat)).EndInit();
            this.groupBoxGroup.ResumeLayout(false);
            this.groupBoxGroup.PerformLayout();
            this.groupBoxDMX.ResumeLayout(false);
            this.groupBoxDMX.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDownSpace)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownStartAddress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownDevCount)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
