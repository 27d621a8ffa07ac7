/*
 * A docked window shows the device group selected in the GUI session in three property grids, one
 * per tab: details, effects and group handling. A group with at least one GUI device is pushed
 * into all three grids through PropertyObject, and any other selection clears them. Programmer
 * scene changes refresh whole grids and scene entry messages refresh single properties; both hop
 * onto the UI thread, and if any grid reports null the selection is re-read on a thread-pool
 * thread. A help-toolbox GUI setting switches the comment area of all grids; the constructor
 * registers it and subscribes to changes, and Dispose unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.Facade.Devices;
using log4net;
using Microsoft.Xna.Framework;
using VisualHint.SmartPropertyGrid;
using Lumos.GUI.Controls.PropertyGrid;
using System.Threading;
using Lumos.GUI.Controls;
using Lumos.GUI.Controls.DrawHandler.Factory;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Settings;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Settings;
using Lumos.GUI.BaseWindow;
using LumosControls.Controls;

namespace Lumos.GUI.Windows
{
    public class PropertyGridView : AbstractPropertyPanel, IGUIControlInterface
    {
        /// <summary>
        /// Settings path of the help toolbox flag. It is used to register the setting, to read it
        /// in SetHelpToolbox and to filter change notifications, so all three must use the same
        /// key.
        /// </summary>
        private const string PROPERTY_GRID_SHOW_HELP_TOOLBOX = "PROPERTY_GRID.SHOW_HELP_TOOLBOX";

        private PropertyGridContextMenu inputContextMenu;
        private LumosTabControl tabControl1;
        private LumosTabPage tpProperties;
        private LumosTabPage tpEffects;
        private LumosPropertyGrid effectPropertyGrid;
        private LumosPropertyGrid detailPropertyGrid;
        private LumosTabPage tpGroupHandling;
        private LumosPropertyGrid groupHandlingPropertyGrid;

        /// <summary>
        /// Set to true only when every text in TranslateForm was assigned. It stays false if a
        /// lookup throws.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Each text is looked up by key with an English fallback. Any exception is logged as a
        /// warning and not rethrown, which leaves the designer texts in place. It must run after
        /// InitializeComponent, because the tab pages are null before that.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                tpProperties.Text = LumosLIB.Tools.I18n.T._p("PropertyGridView.tpProperties.Text", "Properties");
                tpEffects.Text = LumosLIB.Tools.I18n.T._p("PropertyGridView.tpEffects.Text", "Effects");
                Text = LumosLIB.Tools.I18n.T._p("PropertyGridView.Text", "Device control");
                TabText = LumosLIB.Tools.I18n.T._p("PropertyGridView.TabText", "Device control");
                tpGroupHandling.Text = LumosLIB.Tools.I18n.T._p("PropertyGridView.tpGroupHandling.Text", "Group Handling");
                IsInitTranslated = true;
            }
            catch (Exception exp)
            {
                log.Warn("Unable to Translate Form: {0}", exp, exp.Message);
            }
        }

        #region GUI Interface

        /// <summary>
        /// Gets the selected device group ID.
        /// </summary>
        /// <value>
        /// The selected device group ID, empty string, if no device is selected.
        /// </value>
        public string SelectedDeviceGroupID
        {
            get
            {
                // Reads what the detail grid holds, since the PropertyObject getter looks only at
                // that grid. Any object that is not a DeviceGroupFacade, null included, yields an
                // empty string.
                return PropertyObject is DeviceGroupFacade ? ((DeviceGroupFacade)PropertyObject).ID : string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Forwards each subscription to all three grids, so one handler hears effect selections
        /// from any tab. Add and remove must stay mirrored. The grids exist only after
        /// InitializeComponent, so this works once the constructor has run.
        /// </summary>
        public event EventHandler<SelectedPropertyEffectChangedArgs> SelectedPopertyEffectIDChanged
        {
            add
            {
                detailPropertyGrid.SelectedPopertyEffectIDChanged += value;
                effectPropertyGrid.SelectedPopertyEffectIDChanged += value;
                groupHandlingPropertyGrid.SelectedPopertyEffectIDChanged += value;
            }
            remove
            {
                detailPropertyGrid.SelectedPopertyEffectIDChanged -= value;
                effectPropertyGrid.SelectedPopertyEffectIDChanged -= value;
                groupHandlingPropertyGrid.SelectedPopertyEffectIDChanged -= value;
            }
        }

        public event EventHandler SelectedPopertyChanged;

        private System.ComponentModel.IContainer components = null;

        public PropertyGridView()
        {
            InitializeComponent();
            TranslateForm();

            // The setting is listed under this window's Text. That is the translated title only
            // because TranslateForm ran just before this call.
            SettingsManager.getInstance().registerGuiSetting(
                new SettingsMetadata(
                    ESettingsRegisterType.APPLICATION,
                    "Settings:GUI",
                    new string[] { this.Text },
                    "Show Help Toolbox",
                    PROPERTY_GRID_SHOW_HELP_TOOLBOX,
                    string.Empty,
                    null),
                true);
            SettingsManager.getInstance().GUISettingChanged += PropertyGridView_GUISettingChanged;
            // Passing null makes SetHelpToolbox read the stored setting instead of taking a value.
            SetHelpToolbox(null);

            // InitializeComponent leaves every HandlerFactory null, so the factories are set here.
            // The detail and group handling grids share a factory type but default to different
            // view modes.
            detailPropertyGrid.HandlerFactory = new DefaultHandlerFactory { ViewModeDefault = DeviceGroupHandler.VIEW_MODE_VALUES };
            effectPropertyGrid.HandlerFactory = new EffectHandlerFactory();
            groupHandlingPropertyGrid.HandlerFactory = new DefaultHandlerFactory { ViewModeDefault = DeviceGroupHandler.VIEW_MODE_GROUP_HANDLING };
        }

        #region Pugin Framework - Interface Implementation

        public override EMenuGroups MenuGroup
        {
            get { return EMenuGroups.Control; }
        }

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            var sessionFacade = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            // connectionClosing removes this handler. It can use a new delegate instance, because
            // delegate removal matches by target and method.
            sessionFacade.SelectedDeviceGroupChanged += new System.EventHandler<EventArgs>(onSelectedDeviceGroupChanged);
        }

        public override void connectionClosing()
        {
            base.connectionClosing();

            var sessionFacade = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            if (sessionFacade != null)
            {
                sessionFacade.SelectedDeviceGroupChanged -= new System.EventHandler<EventArgs>(onSelectedDeviceGroupChanged);
            }

            // Empties all three grids once the session goes away.
            PropertyObject = null;
        }

        public override void closeProject()
        {
            base.closeProject();
            PropertyObject = null;
            effectPropertyGrid.closeProject();
            detailPropertyGrid.closeProject();
            groupHandlingPropertyGrid.closeProject();
        }

        #endregion
        
        #region GUI Update Events

        /// <summary>
        /// Gets or sets the property object.
        /// </summary>
        /// <value>
        /// The property object.
        /// </value>
        private object PropertyObject
        {
            // The getter trusts the detail grid alone. This holds only because the setter always
            // writes the same object into all three grids.
            get
            {
                return detailPropertyGrid.SelectedObject;
            }
            set
            {
                effectPropertyGrid.SelectedObject = value;
                detailPropertyGrid.SelectedObject = value;
                groupHandlingPropertyGrid.SelectedObject = value;
            }
        }

        protected override void ClearAllFacades()
        {
            // empty, has no facades
        }

        private void PropertyGridView_DragEnter(object sender, DragEventArgs e)
        {
            // Link is offered for any dragged data, whatever its format.
            e.Effect = DragDropEffects.Link;
        }

        #endregion



        #region Event Handler

        /// <summary>
        /// Also called from a thread-pool thread by the refresh fallbacks, and it reads the
        /// session's selection afresh each time. Example: a selected group whose GUIDevices count
        /// is 0 clears the grids, the same as no selection.
        /// </summary>
        private void onSelectedDeviceGroupChanged(object o, EventArgs e)
        {
            var sessionFacade = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            var device = sessionFacade.SelectedDeviceGroup;
            if (device != null && device.GUIDevices.Count > 0)
                PropertyObject = device;
            else
                PropertyObject = null;
        }

        protected override void OnProgrammerSceneChanged()
        {
            RefreshPropertyGridByMessage();
        }

        private void RefreshPropertyGridByMessage()
        {
            // When called off the UI thread, BeginInvoke queues this method to run again on the UI
            // thread. The caller does not wait for it.
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(RefreshPropertyGridByMessage));
            }
            else
            {
                var detailResult = detailPropertyGrid.RefreshPropertyGrid(false);
                var effectResult = effectPropertyGrid.RefreshPropertyGrid(true);
                var groupHandlingResult = groupHandlingPropertyGrid.RefreshPropertyGrid(false);

                //somehow no handler here --> then robustness code, otherwise no property refresh resp. removed
                if ((detailResult == null || effectResult == null) || groupHandlingResult == null)
                {
                    log.Debug("Handler is null, robust code resets selected Device Group");
                    // Queued instead of called directly, so the reset runs after this handler
                    // returns. It re-reads the session selection and sets it into all three grids
                    // again.
                    ThreadPool.QueueUserWorkItem( o => onSelectedDeviceGroupChanged(this, EventArgs.Empty));
                }
            }
        }

        protected override void OnMessage(IMessage message)
        {
            // Only scene entry changes are handled here; every other message type is ignored.
            SceneEntryChangedMessage msg = message as SceneEntryChangedMessage;
            if (msg != null)
            {
                RefreshPropertyByMessage(msg.PropertyID);
            }
        }

        private void RefreshPropertyByMessage(string propertyId)
        {
            if (InvokeRequired)
            {
                // The property ID travels as the BeginInvoke argument, so the queued call
                // refreshes the same property.
                BeginInvoke(new System.Action<string>(RefreshPropertyByMessage), propertyId);
            }
            else
            {
                var detailResult = detailPropertyGrid.RefreshProperty(propertyId);
                var effectResult = effectPropertyGrid.RefreshProperty(propertyId);
                var groupHandlingResult = groupHandlingPropertyGrid.RefreshProperty(propertyId);

                //somehow no handler here --> then robustness code, otherwise no property refresh resp. removed
                if ((detailResult == null || effectResult == null) || groupHandlingResult == null)
                {
                    log.Debug("Handler is null, robust code resets selected Device Group");
                    ThreadPool.QueueUserWorkItem( o => onSelectedDeviceGroupChanged(this, EventArgs.Empty));
                }
            }
        }

        private void inputContextMenu_Opening(object sender, CancelEventArgs e)
        {
            var contextMenu = sender as PropertyGridContextMenu;
            if (contextMenu != null)
            {
                // The menu is attached to the detail and group handling grids. If its
                // SourceControl is not a LumosPropertyGrid, the detail grid builds the menu.
                var grid = contextMenu.SourceControl as LumosPropertyGrid ?? detailPropertyGrid;
                grid.RefreshInputContextMenu(contextMenu, e);
            }
        }

        bool IGUIControlInterface.IsActive
        {
            get
            {
                // Focused is read on the UI thread. Invoke blocks the calling thread until the UI
                // thread has answered.
                if (InvokeRequired)
                    return (bool)Invoke(new Func<bool>(() => Focused));
                return Focused;
            }
        }

        bool IGUIControlInterface.HandleJogEvent(EJogChannel channel, double delta)
        {
            // Returning false reports the jog and button events as not handled by this window.
            return false;
        }

        bool IGUIControlInterface.HandleButtonEvent(EButtonChannel channel, bool down)
        {
            return false;
        }

        #endregion

        private void detailPropertyGrid_PropertySelected(object sender, PropertySelectedEventArgs e)
        {
            
        }

        private void detailPropertyGrid_PropertyChanged(object sender, VisualHint.SmartPropertyGrid.PropertyChangedEventArgs e)
        {
            // Both property-changed handlers raise the same event without arguments. The group
            // handling grid has no PropertyChanged handler wired, so its edits do not raise it.
            if (SelectedPopertyChanged != null)
                SelectedPopertyChanged(this, EventArgs.Empty);
        }

        private void effectPropertyGrid_PropertyChanged(object sender, VisualHint.SmartPropertyGrid.PropertyChangedEventArgs e)
        {
            if (SelectedPopertyChanged != null)
                SelectedPopertyChanged(this, EventArgs.Empty);
        }

        #region configuration hiding help toolbox and adapting

        private void PropertyGridView_GUISettingChanged(object sender, org.symefen.lumos.Kernel.Settings.SettingChangedEventArgs args)
        {
            var settingsPath = args.SettingsPath;
            if (settingsPath == PROPERTY_GRID_SHOW_HELP_TOOLBOX)
            {
                // The cast assumes the new value is a bool; any other type throws
                // InvalidCastException.
                SetHelpToolbox((bool)args.NewValue);
            }
        }

        private void SetHelpToolbox(bool? visible)
        {
            // Example: with visible null and nothing stored, getGuiSetting returns the default
            // true, so comments are shown.
            var visibleValue = visible ?? SettingsManager.getInstance().getGuiSetting<bool>(PROPERTY_GRID_SHOW_HELP_TOOLBOX, true);

            detailPropertyGrid.CommentsVisibility = visibleValue;
            effectPropertyGrid.CommentsVisibility = visibleValue;
            groupHandlingPropertyGrid.CommentsVisibility = visibleValue;
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The settings manager is a singleton, so this subscription would otherwise keep
                // the disposed window reachable and still receive setting changes.
                SettingsManager.getInstance().GUISettingChanged -= PropertyGridView_GUISettingChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three tab pages, each holding one docked grid, with the context menu on the
        /// detail and group handling grids. It wires the menu's Opening, PropertyChanged of the
        /// effect and detail grids, PropertySelected of the detail grid, and DragEnter of the
        /// window.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyGridView));
            this.inputContextMenu = new PropertyGridContextMenu();
            this.tabControl1 = new LumosTabControl();
            this.tpProperties = new LumosTabPage();
            this.tpEffects = new LumosTabPage();
            this.effectPropertyGrid = new LumosPropertyGrid();
            this.tpGroupHandling = new LumosTabPage();
            this.groupHandlingPropertyGrid = new LumosPropertyGrid();
            this.detailPropertyGrid = new LumosPropertyGrid();
            this.tabControl1.SuspendLayout();
            this.tpProperties.SuspendLayout();
            this.tpEffects.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.effectPropertyGrid)).BeginInit();
            this.tpGroupHandling.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupHandlingPropertyGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailPropertyGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // inputContextMenu
            // 
            this.inputContextMenu.Name = "inputContextMenu";
            this.inputContextMenu.Size = new System.Drawing.Size(137, 48);
            this.inputContextMenu.SwitchCategoryAction = null;
            this.inputContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.inputContextMenu_Opening);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpProperties);
            this.tabControl1.Controls.Add(this.tpEffects);
            this.tabControl1.Controls.Add(this.tpGroupHandling);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(361, 378);
            this.tabControl1.TabIndex = 2;
            // 
            // tpProperties
            // 
            this.tpProperties.Controls.Add(this.detailPropertyGrid);
            this.tpProperties.Location = new System.Drawing.Point(4, 25);
            this.tpProperties.Name = "tpProperties";
            this.tpProperties.Padding = new System.Windows.Forms.Padding(3);
            this.tpProperties.Size = new System.Drawing.Size(353, 349);
            this.tpProperties.TabIndex = 0;
            this.tpProperties.Text = "Properties";
            this.tpProperties.UseVisualStyleBackColor = true;
            // 
            // tpEffects
            // 
            this.tpEffects.Controls.Add(this.effectPropertyGrid);
            this.tpEffects.Location = new System.Drawing.Point(4, 25);
            this.tpEffects.Name = "tpEffects";
            this.tpEffects.Padding = new System.Windows.Forms.Padding(3);
            this.tpEffects.Size = new System.Drawing.Size(353, 349);
            this.tpEffects.TabIndex = 1;
            this.tpEffects.Text = "Effects";
            this.tpEffects.UseVisualStyleBackColor = true;
            // 
            // effectPropertyGrid
            // 
            this.effectPropertyGrid.AllowDrop = true;
            this.effectPropertyGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.effectPropertyGrid.CommentsVisibility = true;
            this.effectPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.effectPropertyGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.effectPropertyGrid.HandlerFactory = null;
            this.effectPropertyGrid.LazyLoading = true;
            this.effectPropertyGrid.Location = new System.Drawing.Point(3, 3);
            this.effectPropertyGrid.Name = "effectPropertyGrid";
            this.effectPropertyGrid.PropertyVerticalMargin = 10;
            this.effectPropertyGrid.Size = new System.Drawing.Size(347, 343);
            this.effectPropertyGrid.TabIndex = 0;
            this.effectPropertyGrid.Text = "effectPropertyGrid";
            this.effectPropertyGrid.ToolTipText = "";
            this.effectPropertyGrid.ToolTipTitle = "";
            this.effectPropertyGrid.PropertyChanged += new VisualHint.SmartPropertyGrid.PropertyGrid.PropertyChangedEventHandler(this.effectPropertyGrid_PropertyChanged);
            // 
            // tpGroupHandling
            // 
            this.tpGroupHandling.Controls.Add(this.groupHandlingPropertyGrid);
            this.tpGroupHandling.Location = new System.Drawing.Point(4, 25);
            this.tpGroupHandling.Name = "tpGroupHandling";
            this.tpGroupHandling.Padding = new System.Windows.Forms.Padding(3);
            this.tpGroupHandling.Size = new System.Drawing.Size(353, 349);
            this.tpGroupHandling.TabIndex = 2;
            this.tpGroupHandling.Text = "Group Handling";
            this.tpGroupHandling.UseVisualStyleBackColor = true;
            // 
            // groupHandlingPropertyGrid
            // 
            this.groupHandlingPropertyGrid.AllowDrop = true;
            this.groupHandlingPropertyGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.groupHandlingPropertyGrid.CommentsVisibility = true;
            this.groupHandlingPropertyGrid.ContextMenuStrip = this.inputContextMenu;
            this.groupHandlingPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupHandlingPropertyGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.groupHandlingPropertyGrid.HandlerFactory = null;
            this.groupHandlingPropertyGrid.LazyLoading = true;
            this.groupHandlingPropertyGrid.Location = new System.Drawing.Point(3, 3);
            this.groupHandlingPropertyGrid.Name = "groupHandlingPropertyGrid";
            this.groupHandlingPropertyGrid.PropertyLabelBackColor = System.Drawing.SystemColors.Window;
            this.groupHandlingPropertyGrid.PropertyValueBackColor = System.Drawing.SystemColors.Window;
            this.groupHandlingPropertyGrid.PropertyVerticalMargin = 10;
            this.groupHandlingPropertyGrid.Size = new System.Drawing.Size(347, 343);
            this.groupHandlingPropertyGrid.TabIndex = 1;
            this.groupHandlingPropertyGrid.ToolTipMode = VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.ToolTipsOnValues;
            this.groupHandlingPropertyGrid.ToolTipText = "TTText";
            this.groupHandlingPropertyGrid.ToolTipTitle = "TTTitle";
            // 
            // detailPropertyGrid
            // 
            this.detailPropertyGrid.AllowDrop = true;
            this.detailPropertyGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.detailPropertyGrid.CommentsVisibility = true;
            this.detailPropertyGrid.ContextMenuStrip = this.inputContextMenu;
            this.detailPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.detailPropertyGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.detailPropertyGrid.HandlerFactory = null;
            this.detailPropertyGrid.LazyLoading = true;
            this.detailPropertyGrid.Location = new System.Drawing.Point(3, 3);
            this.detailPropertyGrid.Name = "detailPropertyGrid";
            this.detailPropertyGrid.PropertyLabelBackColor = System.Drawing.SystemColors.Window;
            this.detailPropertyGrid.PropertyValueBackColor = System.Drawing.SystemColors.Window;
            this.detailPropertyGrid.PropertyVerticalMargin = 10;
            this.detailPropertyGrid.Size = new System.Drawing.Size(347, 343);
            this.detailPropertyGrid.TabIndex = 0;
            this.detailPropertyGrid.ToolTipMode = VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.ToolTipsOnValues;
            this.detailPropertyGrid.ToolTipText = "TTText";
            this.detailPropertyGrid.ToolTipTitle = "TTTitle";
            this.detailPropertyGrid.PropertySelected += new VisualHint.SmartPropertyGrid.PropertyGrid.PropertySelectedEventHandler(this.detailPropertyGrid_PropertySelected);
            this.detailPropertyGrid.PropertyChanged += new VisualHint.SmartPropertyGrid.PropertyGrid.PropertyChangedEventHandler(this.detailPropertyGrid_PropertyChanged);
            // 
            // PropertyGridView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(361, 378);
            this.Controls.Add(this.tabControl1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "pencil2";
            this.Name = "PropertyGridView";
            this.TabText = "Device control";
            this.Text = "Device control";
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.PropertyGridView_DragEnter);
            this.tabControl1.ResumeLayout(false);
            this.tpProperties.ResumeLayout(false);
            this.tpEffects.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.effectPropertyGrid)).EndInit();
            this.tpGroupHandling.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupHandlingPropertyGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailPropertyGrid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
