/*
 * Shows the kernel and GUI plugins known to the PluginManager singleton as checkable rows in one
 * list, grouped by plugin type. User check changes become enable or disable calls on that manager.
 * The list is rebuilt when the window becomes visible or the kernel connection opens or closes,
 * and it is emptied when the window is hidden. Refresh and clear re-post themselves to the UI
 * thread when called from elsewhere, and each row's Tag carries the PluginMetadata that the check
 * handler needs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Controls;
using Lumos.GUI.Plugin;
using Lumos.GUI.BaseWindow;
using org.symefen.lumos.Kernel.Plugin;
using LumosLIB.GUI.Windows;
using System.Collections.ObjectModel;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Plugin
{
    /// <summary>
    /// Windows Form zur Verwaltung der Plugins
    /// </summary>
    public class PluginManagerForm : ToolWindow
    {
        private System.ComponentModel.IContainer components = null;
        private LumosControls.Controls.LumosListView listViewPlugins;
        private System.Windows.Forms.ColumnHeader columnPlugin;
        /// <summary>
        /// Set only after all three texts were translated without an exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }
        private ListViewGroup lvgKernelPlugins;
        private ListViewGroup lvgGuiPlugins;

        /// <summary>
        /// Runs after InitializeComponent so the translated texts replace the designer defaults; an
        /// exception is only logged and leaves the texts not yet reached unchanged.
        /// </summary>
        private void TranslateForm()
        {
            try {
                this.columnPlugin.Text = T._p("PluginManagerForm.columnPlugin.Text", "Plugin Name");
                this.Text = T._p("PluginManagerForm.Text", "Plugin Management");
                TabText = T._p("PluginManagerForm.TabText", "Plugin Management");
                this.IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public PluginManagerForm()
        {
            InitializeComponent();
            TranslateForm();

            // The groups must exist and be added to the list before RefreshPluginList assigns
            // items to them; the kernel group is added first.
            lvgGuiPlugins = new ListViewGroup(T._("GUI Plugins"), HorizontalAlignment.Left);
            lvgGuiPlugins.Name = "lvgGuiPlugins";
            lvgKernelPlugins = new ListViewGroup(T._("Kernel Plugins"), HorizontalAlignment.Left);
            lvgKernelPlugins.Name = "lvgKernelPlugins";
            
            this.listViewPlugins.Groups.Add(this.lvgKernelPlugins);
            this.listViewPlugins.Groups.Add(this.lvgGuiPlugins);
        }

        /// <summary>
        /// Verbindung zum Kernel wurde hergestellt
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished ();
            // BeginInvoke needs a window handle, so before the handle exists no refresh is posted;
            // OnVisibleChangedHook fills the list once the window is shown.
            if(this.IsHandleCreated)
                BeginInvoke(new MethodInvoker(RefreshPluginList));
        }
        
        /// <summary>
        /// Verbindung zum Kernel wird beendet
        /// </summary>
        public override void connectionClosing()
        {
            base.connectionClosing ();
            if(this.IsHandleCreated)
                BeginInvoke(new MethodInvoker(RefreshPluginList));
        }

        /// <summary>
        /// Sichtbarkeit hat sich geändert
        /// Liste aktualisieren
        /// </summary>
        protected override void OnVisibleChangedHook() {
            if(this.Visible) {
                RefreshPluginList();
            } else {
                ClearPluginList();
            }
        }

        /// <summary>
        /// Plugin-Liste aktualisieren
        /// </summary>
        void RefreshPluginList()
        {
            // Called from connection callbacks as well as the UI thread, so off-thread calls are
            // re-posted asynchronously and return without touching the list.
            if(this.InvokeRequired) {
                BeginInvoke(new Action(this.RefreshPluginList));
                return;
            }
            
            SuspendLayout();
            
            ClearPluginList();
            ReadOnlyCollection<PluginMetadata> plugins = PluginManager.getInstance().Plugins;
            foreach (PluginMetadata data in plugins)
            {
                ListViewItem item = null;
                switch (data.Type)
                {
                case EPluginType.Kernel:
                    item = new ListViewItem(data.Name, this.lvgKernelPlugins);
                    break;
                case EPluginType.GUI:
                    item = new ListViewItem(data.Name, this.lvgGuiPlugins);
                    break;
                default:
                    // Plugins of any other type get no row.
                    continue;
                }
                
                bool enable = PluginManager.getInstance().IsPluginEnabled(data.ID);
                // A new item starts unchecked and is not yet in the list, so setting Checked here
                // does not reach listViewPlugins_ItemCheck and does not re-enable the plugin.
                if(enable != item.Checked)
                    item.Checked = enable;
                item.Tag = data;
                this.listViewPlugins.Items.Add(item);
            }
            
            ResumeLayout();
        }

        /// <summary>
        /// Plugin-Liste löschen
        /// </summary>
        void ClearPluginList()
        {
            if (this.InvokeRequired) {
                BeginInvoke(new Action(this.ClearPluginList));
                return;
            }
            this.listViewPlugins.Items.Clear();
        }

        void listViewPlugins_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the change is applied, so NewValue is the requested state and
            // CurrentValue is the old one; rows without PluginMetadata in Tag are ignored.
            PluginMetadata item = this.listViewPlugins.Items[e.Index].Tag as PluginMetadata;
            if(item == null) {
                return;
            }
            
            CheckState state = e.NewValue;
            if(state == e.CurrentValue)
                return; // no state change
            
            switch (state)
            {
            case CheckState.Checked:
                PluginManager.getInstance().EnablePlugin(item.ID);
                break;
            case CheckState.Unchecked:
                PluginManager.getInstance().DisablePlugin (item.ID);
                break;
            // Indeterminate changes neither plugin state.
            default:
                return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; CheckBoxes = true is what makes listViewPlugins raise ItemCheck, and
        /// the fixed texts set here are overwritten by TranslateForm.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginManagerForm));
            this.listViewPlugins = new LumosControls.Controls.LumosListView();
            this.columnPlugin = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewPlugins
            // 
            this.listViewPlugins.CheckBoxes = true;
            this.listViewPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnPlugin});
            this.listViewPlugins.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewPlugins.FullRowSelect = true;
            this.listViewPlugins.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewPlugins.Location = new System.Drawing.Point(0, 0);
            this.listViewPlugins.MultiSelect = false;
            this.listViewPlugins.Name = "listViewPlugins";
            this.listViewPlugins.Size = new System.Drawing.Size(292, 266);
            this.listViewPlugins.TabIndex = 0;
            this.listViewPlugins.UseCompatibleStateImageBehavior = false;
            this.listViewPlugins.View = System.Windows.Forms.View.Details;
            this.listViewPlugins.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewPlugins_ItemCheck);
            // 
            // columnPlugin
            // 
            this.columnPlugin.Text = "Plugin Name";
            this.columnPlugin.Width = 282;
            // 
            // PluginManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.listViewPlugins);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Settings;
            this.MenuIconKey = "components";
            this.Name = "PluginManagerForm";
            this.TabText = "Plugin Management";
            this.Text = "Plugin Management";
            this.ResumeLayout(false);
        }
    }
}
