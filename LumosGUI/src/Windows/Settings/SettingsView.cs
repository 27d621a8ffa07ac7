/*
 * Shows a modal window that lists settings nodes from the project explorer's settings branch as
 * large-icon items in three groups: application settings, new-project defaults and current-project
 * settings. The list is rebuilt when the window is shown and again whenever the connection is
 * established or closing, because the connection state decides which nodes appear. Each item's Tag
 * holds its category and node. Double-click, Enter or the Properties context-menu entry turns that
 * category into a settings type and opens the node's properties. Escape closes the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using LumosControls.Controls.ToolStrip;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Resource;
using Lumos.GUI.Settings;
using Lumos.GUI.Settings.PE;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Windows.Settings
{
    public class SettingsView : Lumos.GUI.BaseWindow.BaseWindow
    {
        /// <summary>
        /// Its ImageList is the list view's LargeImageList, so the value loadImage returns for a
        /// node's key is used as that item's image.
        /// </summary>
        private readonly LazyImageList _imageList;

        # region Properties
        /// <summary>
        /// Set to true only after every text in TranslateForm has been assigned; it stays false if
        /// translation throws.
        /// </summary>
        private bool IsInitTranslated { get; set; }
        # endregion

        # region Windows Designer
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private LumosControls.Controls.LumosListView lstSettings;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private LumosToolStripMenuItem stripProperties;
        # endregion

        private void TranslateForm()
        {
            // Any exception is logged as a warning, and the form keeps the texts set by the
            // designer.
            try
            {
                stripProperties.Text = T._p("SettingsView.stripProperties.Text", "Properties");
                Text = T._p("SettingsView.Text", "Settings");
                TabText = T._p("SettingsView.TabText", "Settings");


                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }


        public SettingsView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it overwrites the designer's texts and
            // needs stripProperties to exist.
            TranslateForm();

            _imageList = new LazyImageList(ResourceManager.getInstance());
            // Image size and depth are set here, before refreshListView loads any image into the
            // list.
            _imageList.ImageList.ImageSize = new Size(32, 32);
            _imageList.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageList.TransparentColor = Color.Transparent;
            lstSettings.LargeImageList = _imageList.ImageList;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The list is filled on first show, not in the constructor.
            refreshListView();
        }


        /// <summary>
        /// Losing the connection narrows the filter in refreshListView to GUI-only nodes, so the
        /// list is rebuilt.
        /// </summary>
        public override void connectionClosing()
        {
            base.connectionClosing();
            refreshListView();
        }
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            refreshListView();
        }

        /// <summary>
        /// Clears and refills the list from the settings branch, one group per category, inside
        /// BeginUpdate and SuspendLayout so it redraws once.
        /// </summary>
        private void refreshListView()
        {
            try
            {
                SuspendLayout();
                lstSettings.BeginUpdate();
                lstSettings.Clear();


                string settingsBranchID = SettingsManager.getInstance().GetSettignsBranchID();
                // These early returns still run the finally block, so the update and layout calls
                // stay balanced and the list is left empty.
                if (string.IsNullOrEmpty(settingsBranchID))
                {
                    log.Warn("Unable to find Settings Branch ID");
                    return;
                }

                IProjectExplorerSettingsBranch branch = PEManager.getInstance().GetBranchByID(settingsBranchID) as IProjectExplorerSettingsBranch;
                if (branch == null)
                {
                    log.Warn("Unable to find Settings Branch");
                    return;
                }

                // Read once, so all three groups use the same connection state for the whole
                // refresh.
                bool connected = ConnectionManager.getInstance().ConnectionState == EConnectionState.CONNECTED;

                #region Application Settings
                // When connected, every node is kept; otherwise only nodes with
                // ContainsGUISettings are kept. For example, three nodes of which one holds GUI
                // settings show as one item while disconnected. ToList lets the count be logged
                // and the loop run on the same snapshot.
                var subNodes = branch.GetSubNodes(EDisplayCategory.ApplicationSettings)
                                            .Where(c => connected || c.ContainsGUISettings)
                                            .OrderBy(c => c.DisplayName, CompareTools.StringComparer)
                                            .ToList();

                log.Debug("{0} Application Settings found for Settings View.", subNodes.Count);

                // The group key is the enum name and the header is translated.
                ListViewGroup group = lstSettings.Groups.Add(EDisplayCategory.ApplicationSettings.ToString(), T._("Application Settings"));

                foreach (IProjectExplorerSettingsNode node in subNodes)
                {
                    ListViewItem item = new ListViewItem(node.DisplayName,
                                            _imageList.loadImage(node.LargeImageKey),
                                            group);

                    // The category is stored with the node because openNodeSettings needs it to
                    // choose the settings type; the same node object may be listed under several
                    // groups.
                    item.Tag = Pair.Create(EDisplayCategory.ApplicationSettings, node);

                    lstSettings.Items.Add(item);
                }
                #endregion
                #region New Project Defauls
                // Same filter, sort and item building as the application group, for the
                // new-project defaults category.
                subNodes = branch.GetSubNodes(EDisplayCategory.NewProjectSettings)
                                            .Where(c => connected || c.ContainsGUISettings)
                                            .OrderBy(c => c.DisplayName, CompareTools.StringComparer)
                                            .ToList();

                log.Debug("{0} New Project Defaults found for Settings View.", subNodes.Count);

                group = lstSettings.Groups.Add(EDisplayCategory.NewProjectSettings.ToString(), T._("New Project Default Settings"));

                foreach (IProjectExplorerSettingsNode node in subNodes)
                {
                    ListViewItem item = new ListViewItem(node.DisplayName,
                                            _imageList.loadImage(node.LargeImageKey),
                                            group);

                    item.Tag = Pair.Create(EDisplayCategory.NewProjectSettings, node);

                    lstSettings.Items.Add(item);
                }
                #endregion
                #region Current Project
                // Same pattern again, for the current-project category.
                subNodes = branch.GetSubNodes(EDisplayCategory.CurrentProjectSettings)
                                            .Where(c => connected || c.ContainsGUISettings)
                                            .OrderBy(c => c.DisplayName, CompareTools.StringComparer)
                                            .ToList();

                log.Debug("{0} Current Project Settings found for Settings View.", subNodes.Count);

                group = lstSettings.Groups.Add(EDisplayCategory.CurrentProjectSettings.ToString(), T._("Current Project Settings"));

                foreach (IProjectExplorerSettingsNode node in subNodes)
                {
                    ListViewItem item = new ListViewItem(node.DisplayName,
                                            _imageList.loadImage(node.LargeImageKey),
                                            group);

                    item.Tag = Pair.Create(EDisplayCategory.CurrentProjectSettings, node);

                    lstSettings.Items.Add(item);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged and the items added so far stay; the finally block still ends
                // the update.
                log.Error("Error when refreshing list: {0}", ex, ex.Message);
            }
            finally
            {
                lstSettings.EndUpdate();
                ResumeLayout();
            }
        }

        # region Right Click Context Menu

        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            // The menu is attached to the whole form, so Properties is enabled only when exactly
            // one item is selected.
            if (lstSettings.SelectedItems.Count != 1)
                stripProperties.Enabled = false;
            else
                stripProperties.Enabled = true;
        }

        /// <summary>
        /// Shared by double-click, Enter and the Properties menu entry. Each guard returns
        /// silently: not exactly one selection, no settings branch, a Tag that is not the expected
        /// pair, or a category with no settings type.
        /// </summary>
        private void openNodeSettings()
        {
            if (lstSettings.SelectedItems.Count != 1)
                return;

            IProjectExplorerSettingsBranch branch = PEManager.getInstance().GetBranchByID(SettingsManager.getInstance().GetSettignsBranchID()) as IProjectExplorerSettingsBranch;
            if (branch == null)
                return;

            ListViewItem row = lstSettings.SelectedItems[0];
            Pair<EDisplayCategory, IProjectExplorerSettingsNode> pair = row.Tag as Pair<EDisplayCategory, IProjectExplorerSettingsNode>;
            if (pair == null)
                return;

            // The mapping returns null for a category without a settings type, and then nothing
            // opens.
            ESettingsType? type = SettingsBranch.MapToSettingsType(pair.Left);
            if (type == null)
                return;

            pair.Right.showProperties(type.Value);
        }

        private void lstSettings_DoubleClick(object sender, EventArgs e)
        {
            openNodeSettings();
        }

        private void stripProperties_Click(object sender, EventArgs e)
        {
            openNodeSettings();
        }
        # endregion


        private void lstSettings_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter opens the selected item; Escape closes the window even while the list has
            // focus.
            if (e.KeyCode == Keys.Return)
            {
                openNodeSettings();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Handles Escape at form level for when the list does not have the focus.
        /// </summary>
        private void SettingsView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The image list is not part of components, so it is disposed here separately.
            if (_imageList != null) _imageList.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsView));
            this.lstSettings = new LumosControls.Controls.LumosListView();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.stripProperties = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstSettings
            // 
            this.lstSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstSettings.Location = new System.Drawing.Point(0, 0);
            this.lstSettings.Name = "lstSettings";
            this.lstSettings.Size = new System.Drawing.Size(563, 337);
            this.lstSettings.TabIndex = 0;
            this.lstSettings.UseCompatibleStateImageBehavior = false;
            this.lstSettings.DoubleClick += new System.EventHandler(this.lstSettings_DoubleClick);
            this.lstSettings.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lstSettings_KeyUp);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.stripProperties});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(128, 26);
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // stripProperties
            // 
            this.stripProperties.Name = "stripProperties";
            this.stripProperties.Size = new System.Drawing.Size(127, 22);
            this.stripProperties.Text = "Properties";
            this.stripProperties.Click += new System.EventHandler(this.stripProperties_Click);
            // 
            // SettingsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(561, 337);
            this.ContextMenuStrip = this.contextMenu;
            this.Controls.Add(this.lstSettings);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsModalWindow = true;
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Help;
            this.MenuIconKey = "control_panel";
            this.Name = "SettingsView";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TabText = "Settings";
            this.Text = "Settings";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SettingsView_KeyUp);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
