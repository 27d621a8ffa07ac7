/*
 * Hosts a dockable tool window of lighting "masters" in four stacked group boxes: special (grand),
 * group, speed and parameter. Each master is a MasterControl with an integer fader and up to four
 * buttons. Fader moves and button toggles are sent to the kernel as named commands through the GUI
 * session. Server-side MasterChanged messages, plus device-group events, flow back in to add,
 * remove or retune the matching controls on the UI thread. connectionEstablished builds all four
 * panels and subscribes. closeProject and loadProject clear the panels and rebuild three of them,
 * toggling the Enabled flags that gate outgoing fader changes. connectionClosing unsubscribes and
 * clears the panels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.MasterCtrl;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using LumosControls.Controls;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Master;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Windows.Master
{
    /// <summary>
    /// Tool window that also receives kernel messages; onMessage is its listener entry point once
    /// connectionEstablished has registered it for MasterChanged messages.
    /// </summary>
    public class Master : ToolWindow, org.symefen.lumos.Kernel.Messaging.Listener.IMessageListener
    {

        /// <summary>
        /// Minimum pixel height one master row should get; resizeMasterPanels divides the window
        /// height by this to decide how many rows fit on screen at once.
        /// </summary>
        const byte MINMASTERHIGH = 200;

        /// <summary>
        /// Key of the single special master. It is used as the control key for
        /// Controls.Find/ContainsKey and matched against the fader Tag in
        /// specialMaster_ValueChanged.
        /// </summary>
        const string _GRANDMASTERID = "GRANDMASTER";
        /// <summary>
        /// The four category words name the group boxes and begin each inner panel's Name, which
        /// the constructor relies on to find the panels again with StartsWith.
        /// </summary>
        const string SPECIALMASTER = "Special";
        const string GROUPMASTER = "Group";
        const string SPEEDMASTER = "Speed";
        const string PARAMETERMASTER = "Parameter";

        /// <summary>
        /// Kernel master values are doubles in 0..1 while faders are integers, so values are
        /// multiplied by this on the way in and divided on the way out, e.g. 0.75 becomes 750 and
        /// 750 becomes 0.75.
        /// </summary>
        const int FADER_RESOLUTION = 1000;


        /// <summary>
        /// Kept from connectionEstablished so connectionClosing can deregister the listener from
        /// the same manager; it stays null until a connected session has been set up and is reset
        /// to null after closing.
        /// </summary>
        private ConnectionManager connectionManager;

        /// <summary>
        /// Inner panels holding the MasterControls of each category, found by name in the
        /// constructor after the group boxes are built.
        /// </summary>
        private System.Windows.Forms.Panel specialMasterPanel;
        private System.Windows.Forms.Panel groupMasterPanel;
        private System.Windows.Forms.Panel speedMasterPanel;
        private System.Windows.Forms.Panel parameterMasterPanel;

        /// <summary>
        /// Single-column table with one row per category box; it sits inside scrollPanel, and
        /// resizeMasterPanels sets its height larger than the window so the extra rows scroll.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.Panel scrollPanel;

        /// <summary>
        /// True only after TranslateForm finished without an exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Sets window title, tab text and Name to the same translated string; on failure the
        /// designer's "Master" values remain and the error is only logged.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                Text = TabText = Name = I18n.T._p("Master.Name = Master.TabText = Master.Text", "Master");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// Designer component container; Dispose releases it when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the layout in code after the designer run. TranslateForm comes before the boxes
        /// are added because each box label embeds the current window Text.
        /// </summary>
        public Master()
        {
            InitializeComponent();
            TranslateForm();
            this.SuspendLayout();

            // Drops anything the designer put in the table so the four category boxes added next
            // are its only rows.
            tableLayout.Controls.Clear();
            addNewMasterGroupBox(SPECIALMASTER);
            addNewMasterGroupBox(GROUPMASTER);
            addNewMasterGroupBox(SPEEDMASTER);
            addNewMasterGroupBox(PARAMETERMASTER);
            // Each box holds exactly one panel whose Name begins with the category word, so
            // matching on the prefix finds it whatever the translated window title is; if no match
            // exists the field stays null.
            specialMasterPanel =
                tableLayout.Controls
                .OfType<System.Windows.Forms.GroupBox>()
                .SelectMany(gb => gb.Controls.OfType<System.Windows.Forms.Panel>())
                .FirstOrDefault(p => p.Name.StartsWith(SPECIALMASTER));
            groupMasterPanel =
                tableLayout.Controls
                .OfType<System.Windows.Forms.GroupBox>()
                .SelectMany(gb => gb.Controls.OfType<System.Windows.Forms.Panel>())
                .FirstOrDefault(p => p.Name.StartsWith(GROUPMASTER));
            speedMasterPanel =
                tableLayout.Controls
                .OfType<System.Windows.Forms.GroupBox>()
                .SelectMany(gb => gb.Controls.OfType<System.Windows.Forms.Panel>())
                .FirstOrDefault(p => p.Name.StartsWith(SPEEDMASTER));
            parameterMasterPanel =
                tableLayout.Controls
                .OfType<System.Windows.Forms.GroupBox>()
                .SelectMany(gb => gb.Controls.OfType<System.Windows.Forms.Panel>())
                .FirstOrDefault(p => p.Name.StartsWith(PARAMETERMASTER));

            this.ResumeLayout();

            // Double buffering reduces flicker while many faders repaint during resizing.
            DoubleBuffered = true;
            this.SetStyle(ControlStyles.UserPaint |
              ControlStyles.AllPaintingInWmPaint |
              ControlStyles.DoubleBuffer, true);
        }

        public override EMenuGroups MenuGroup
        {
            get { return EMenuGroups.Control; }
        }

        /// <summary>
        /// Fits the master rows to the window. The visible row count is height / MINMASTERHIGH
        /// clamped to 1..RowCount, and the table is made tall enough for all rows at that size.
        /// Example: height 450 and 4 rows gives 450/200 = 2 visible rows and a table of 450/2*4 =
        /// 900 px; height 150 gives 0, raised to 1, so 600 px; height 1000 gives 5, capped at 4, so
        /// 1000 px.
        /// </summary>
        private void resizeMasterPanels(System.Windows.Forms.Panel panel, bool performLayout = true)
        {
            if (panel != null)
            {
                var rows = Math.Max(1, Math.Min(this.Size.Height / MINMASTERHIGH, tableLayout.RowCount));
                // Caps the panel width just inside the window; a zero height in MaximumSize means
                // the height is not limited.
                panel.MaximumSize = new Size(this.Width - 7, 0);
                scrollPanel.MaximumSize = this.Size;
                tableLayout.Height = scrollPanel.MaximumSize.Height / rows * tableLayout.RowCount;

                // Every MasterControl in all four panels is re-docked, not only those of the panel
                // passed in, so faders always line up side by side.
                var children = new List<MasterControl>();
                children.AddRange(parameterMasterPanel.Controls.OfType<MasterControl>());
                children.AddRange(speedMasterPanel.Controls.OfType<MasterControl>());
                children.AddRange(groupMasterPanel.Controls.OfType<MasterControl>());
                children.AddRange(specialMasterPanel.Controls.OfType<MasterControl>());

                foreach (var child in children)
                    if (child.Dock != DockStyle.Left)
                        child.Dock = DockStyle.Left;

                // resize passes false so it can lay out once for all panels instead of once per
                // panel.
                if (performLayout)
                    PerformLayout();
            }
        }

        /// <summary>
        /// Reorders the masters of one panel by label. With Dock Left, WinForms docks from the
        /// highest child index first, so descending labels in the collection show up ascending from
        /// left to right. Failures are only logged, and layout always resumes afterwards.
        /// </summary>
        private void SortMaster(Control box)
        {
            box.SuspendLayout();
            try
            {
                var ordered = box.Controls.OfType<MasterControl>().OrderByDescending(c => c.Label).ToList();

                var index = 0;
                foreach (var control in ordered)
                {
                    box.Controls.SetChildIndex(control, index);
                    index++;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Empty, e);
            }
            box.ResumeLayout();
        }

        /// <summary>
        /// Creates one category group box labelled "{category} {window title}" with an
        /// auto-scrolling panel filling it, and appends it as a new table row sharing height by
        /// percent.
        /// </summary>
        private void addNewMasterGroupBox(string Text)
        {
            var box = new LumosControls.Controls.LumosGroupBox()
            {
                AutoSize = true,
                Dock = DockStyle.Left,
                Margin = new System.Windows.Forms.Padding(2),
                MinimumSize = new System.Drawing.Size(100, 0),
                Name = Text,
                Padding = new System.Windows.Forms.Padding(2),
                Text = string.Format("{0} {1}", Text, this.Text),
            };
            var newMasterPanel = new System.Windows.Forms.Panel()
            {
                AutoScroll = true,
                AutoSize = true,
                Dock = DockStyle.Fill,
                Name = box.Text + " Panel",
            };
            box.Controls.Add(newMasterPanel);
            // RowCount must grow with each box because resizeMasterPanels uses it as the number of
            // rows to size for.
            tableLayout.RowCount++;
            tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayout.Controls.Add(box);
        }

        #region SpecialMaster

        /// <summary>
        /// Rebuilds the special panel from scratch; currently the grand master is the only special
        /// master it adds.
        /// </summary>
        private void createSpecialMaster()
        {
            specialMasterPanel.Controls.Clear();
            addSpecialMaster(_GRANDMASTERID, "Grand");
            SortMaster(specialMasterPanel);
            resizeMasterPanels(specialMasterPanel);
        }

        /// <summary>
        /// Adds one special master and wires its fader and buttons to kernel commands. The
        /// ContainsKey test compares control Names, so it prevents duplicates only because
        /// MasterControl is keyed by the ID given to its constructor.
        /// </summary>
        private void addSpecialMaster(string specialMasterID, string name)
        {
            if (specialMasterPanel.Controls.ContainsKey(specialMasterID))
                return;
            var specialMasterControl = new MasterControl(specialMasterID, string.Format("{0} Master", name));
            specialMasterPanel.Controls.Add(specialMasterControl);
            specialMasterControl.FaderResolution = FADER_RESOLUTION;

            // The starting position comes from the kernel, not from the window, e.g. 0.75 sets the
            // fader to 750 and shows a whole percentage.
            var grandMasterValue = (double)ConnectionManager.getInstance()
                .GuiSession.getCommandInstance("Kernel", "getGrandMaster")
                .execute();
            specialMasterControl.FaderValue = (int)(grandMasterValue * FADER_RESOLUTION);
            specialMasterControl.Value.Text = (grandMasterValue).ToString("P0");

            (specialMasterControl.Fader).ValueChanged +=
                new System.EventHandler(this.specialMaster_ValueChanged);

            // Name holds the untranslated action key that is sent to the kernel, while Text holds
            // its translation for display.
            specialMasterControl.Button1.Text = I18n.T._(specialMasterControl.Button1.Name = "Flash");
            specialMasterControl.Button2.Text = I18n.T._(specialMasterControl.Button2.Name = "Stomp");
            specialMasterControl.Button3.Text = I18n.T._(specialMasterControl.Button3.Name = "Full");
            specialMasterControl.Button4.Text = I18n.T._(specialMasterControl.Button4.Name = "Black");

            // Each button reports its own action key and new active state for this master ID on
            // every toggle, so press and release both reach the kernel.
            specialMasterControl.Button1.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance()
                .GuiSession.getCommandInstance("Kernel", "executeSpecialMasterAction")
                .execute(specialMasterID, specialMasterControl.Button1.Name, specialMasterControl.Button1.Active);
            specialMasterControl.Button2.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance()
                .GuiSession.getCommandInstance("Kernel", "executeSpecialMasterAction")
                .execute(specialMasterID, specialMasterControl.Button2.Name, specialMasterControl.Button2.Active);
            specialMasterControl.Button3.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance()
                .GuiSession.getCommandInstance("Kernel", "executeSpecialMasterAction")
                .execute(specialMasterID, specialMasterControl.Button3.Name, specialMasterControl.Button3.Active);
            specialMasterControl.Button4.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance()
                .GuiSession.getCommandInstance("Kernel", "executeSpecialMasterAction")
                .execute(specialMasterID, specialMasterControl.Button4.Name, specialMasterControl.Button4.Active);
            return;
        }

        /// <summary>
        /// Fader handler for special masters. It is ignored while the panel is disabled between
        /// closeProject and loadProject. It dispatches on the fader Tag, and only the grand master
        /// ID does anything.
        /// </summary>
        void specialMaster_ValueChanged(object sender, System.EventArgs e)
        {
            if (!specialMasterPanel.Enabled) return;
            switch ((string)(sender as LumosTrackBar).Tag)
            {
                case _GRANDMASTERID:
                    // Reads the value back from the grand master control and scales it to 0..1
                    // before sending it.
                    this.setGrandMaster(GrandMaster.FaderValue / (double)FADER_RESOLUTION);
                    break;
                default:
                    break;
            }
        }

        private void clearSpecialMaster()
        {
            specialMasterPanel.Controls.Clear();
        }

        /// <summary>
        /// Sends nothing when there is no connection, so fader moves while offline are dropped.
        /// </summary>
        private void setGrandMaster(double value)
        {
            if (ConnectionManager.getInstance().Connected)
            {
                ICommand command = ConnectionManager.getInstance()
                    .GuiSession.getCommandInstance("Kernel", "setGrandMaster");
                command.execute(value);
            }
        }

        /// <summary>
        /// The grand master control, or null when the special panel has been cleared.
        /// </summary>
        private MasterControl GrandMaster
        {
            get
            {
                return specialMasterPanel.Controls.Find(_GRANDMASTERID, false).FirstOrDefault() as MasterControl;
            }
        }
        #endregion

        #region GroupMaster

        /// <summary>
        /// Rebuilds group masters for every device group whose GroupMaster flag is set. Property
        /// handlers are attached to all groups so that later flag changes can add or remove
        /// masters.
        /// </summary>
        private void createGroupMaster()
        {
            clearGroupMaster();
            foreach (IDeviceGroupFacade group in ConnectionManager.getInstance().GuiSession.DeviceGroups)
            {
                // Removing before adding keeps exactly one subscription when this runs again on
                // reconnect.
                group.PropertyChanged -= group_PropertyChanged;
                group.PropertyChanged += group_PropertyChanged;
                if (group.GroupMaster) addGroupMaster(group);
            }
            SortMaster(groupMasterPanel);
            // Same remove-then-add pattern. connectionEstablished repeats it, and the pair still
            // leaves a single handler.
            ConnectionManager.getInstance().GuiSession.DeviceGroupChanged -= OnDeviceGroupChanged;
            ConnectionManager.getInstance().GuiSession.DeviceGroupChanged += OnDeviceGroupChanged;
        }

        /// <summary>
        /// Adds a master for one device group, keyed and tagged by the group ID and labelled
        /// "{group name} {window title}". It does not check for an existing control, so callers
        /// such as syncGroupMaster check first.
        /// </summary>
        private void addGroupMaster(IDeviceGroupFacade group)
        {
            var groupMasterControl = new MasterControl(group.ID, string.Format("{0} {1}", group.Name, this.Text));
            groupMasterPanel.Controls.Add(groupMasterControl);
            groupMasterControl.FaderResolution = FADER_RESOLUTION;


            // Initial fader position and percentage come from the kernel value for this group,
            // scaled by FADER_RESOLUTION.
            var masterValue = (double)ConnectionManager.getInstance()
                .GuiSession.getCommandInstance("Kernel", "getGroupMasterValue")
                .execute(group.ID);
            groupMasterControl.FaderValue = (int)(masterValue * FADER_RESOLUTION);
            groupMasterControl.Value.Text = (masterValue).ToString("P0");

            (groupMasterControl.Fader).ValueChanged += new System.EventHandler(this.GroupMaster_ValueChanged);
            groupMasterControl.Button1.Text = I18n.T._(groupMasterControl.Button1.Name = "Flash");
            groupMasterControl.Button2.Text = I18n.T._(groupMasterControl.Button2.Name = "Stomp");
            groupMasterControl.Button3.Text = I18n.T._(groupMasterControl.Button3.Name = "Full");
            groupMasterControl.Button4.Text = I18n.T._(groupMasterControl.Button4.Name = "Black");
            groupMasterControl.Button1.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeGroupMasterAction")
                    .execute(group.ID, groupMasterControl.Button1.Name, groupMasterControl.Button1.Active);
            groupMasterControl.Button2.ActiveChanged += (o, e) =>
                 ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeGroupMasterAction")
                 .execute(group.ID, groupMasterControl.Button2.Name, groupMasterControl.Button2.Active);
            groupMasterControl.Button3.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeGroupMasterAction")
                .execute(group.ID, groupMasterControl.Button3.Name, groupMasterControl.Button3.Active);
            groupMasterControl.Button4.ActiveChanged += (o, e) =>
                ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeGroupMasterAction")
                .execute(group.ID, groupMasterControl.Button4.Name, groupMasterControl.Button4.Active);

            // Renames are tracked so the label and sort order follow the group name.
            group.NameChanged -= group_NameChanged;
            group.NameChanged += group_NameChanged;
        }

        /// <summary>
        /// Runs the relabel synchronously on the UI thread; Invoke blocks the raising thread until
        /// it is done. Groups without a master control are ignored.
        /// </summary>
        private void group_NameChanged(object sender, string name)
        {
            var deviceGroup = sender as IDeviceGroupFacade;
            if (deviceGroup == null) return;
            Invoke((Action)(() =>
            {
                try
                {
                    var groupMasterControl = getGroupMasterControl(deviceGroup.ID);
                    if (groupMasterControl == null) return;
                    groupMasterControl.Label = string.Format("{0} {1}", name, this.Text);
                    // A new label can change the alphabetical position, so the panel is sorted
                    // again.
                    SortMaster(groupMasterPanel);
                }
                catch (Exception ex)
                {
                    Logger.Error("", ex);
                }
            }));
        }

        /// <summary>
        /// Only a change of the GroupMaster flag matters here; syncGroupMaster then adds or removes
        /// the control to match.
        /// </summary>
        void group_PropertyChanged(object sender, org.symefen.lumos.Kernel.Naming.PropertyChangedEventArgs args)
        {
            var deviceGroup = sender as IDeviceGroupFacade;
            if (deviceGroup == null) return;

            if (args.PropertyName == "GroupMaster")
            {
                syncGroupMaster(deviceGroup.ID);
            }
        }

        /// <summary>
        /// Keeps the group panel in step with groups being created or deleted; other change types
        /// are ignored.
        /// </summary>
        private void OnDeviceGroupChanged(object sender, DeviceGroupChangedEventArgs e)
        {
            if (e.Type == AbstractChangedMessage.EChangeType.REMOVED)
            {
                syncGroupMaster(e.ID);
            }
            else if (e.Type == AbstractChangedMessage.EChangeType.ADDED)
            {
                // A new group gets the property handler so that turning its flag on later creates
                // a master.
                var groupBack = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(e.ID);
                if (groupBack != null)
                {
                    groupBack.PropertyChanged -= group_PropertyChanged;
                    groupBack.PropertyChanged += group_PropertyChanged;
                }
                syncGroupMaster(e.ID);
            }
        }

        /// <summary>
        /// Reconciles one group with the panel and is safe to call repeatedly. If the group is gone
        /// or its flag is off but a control exists, the control is removed and disposed. If the
        /// flag is on and no control exists, one is added and sorted. Every other combination
        /// leaves the panel unchanged.
        /// </summary>
        private void syncGroupMaster(string deviceGroupId)
        {
            if (this.InvokeRequired)
            {
                // Device-group events can arrive off the UI thread, so the call is queued onto it
                // and this invocation stops.
                BeginInvoke(new Action<string>(syncGroupMaster), deviceGroupId);
                return;
            }
            var group = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(deviceGroupId);
            bool isGroupMasterKnown = groupMasterPanel.Controls.OfType<MasterControl>().Any(c => c.ID.Equals(deviceGroupId));
            if ((null == group || !group.GroupMaster) && isGroupMasterKnown)
            {
                var removedControl = groupMasterPanel.Controls[deviceGroupId];
                groupMasterPanel.Controls.RemoveByKey(deviceGroupId);
                if (removedControl != null) removedControl.Dispose();
                resizeMasterPanels(groupMasterPanel);
            }
            else if (null != group && group.GroupMaster && !isGroupMasterKnown)
            {
                addGroupMaster(group);
                SortMaster(groupMasterPanel);
                resizeMasterPanels(groupMasterPanel);
            }
        }

        /// <summary>
        /// Controls.Clear only detaches the controls, so they are listed first and disposed
        /// afterwards.
        /// </summary>
        private void clearGroupMaster()
        {
            var removedControls = groupMasterPanel.Controls.OfType<Control>().ToList();
            groupMasterPanel.Controls.Clear();
            removedControls.ForEach(c => c.Dispose());
        }

        /// <summary>
        /// Sends the moved fader's position for the group whose ID is in the fader Tag, scaled back
        /// to 0..1. It is skipped while the panel is disabled or offline.
        /// </summary>
        private void GroupMaster_ValueChanged(object sender, System.EventArgs e)
        {
            if (!groupMasterPanel.Enabled) return;
            if (sender == null) return;
            if (ConnectionManager.getInstance().Connected)
            {
                var _master = (LumosTrackBar)sender;
                ICommand command = ConnectionManager.getInstance()
                    .GuiSession.getCommandInstance("Kernel", "setGroupMasterValue");
                command.execute(_master.Tag, _master.Value / (double)FADER_RESOLUTION);
            }
        }

        /// <summary>
        /// Returns the group master with that key, or null when there is none or the lookup throws.
        /// </summary>
        private MasterControl getGroupMasterControl(string groupId)
        {
            try
            {
                var groupMasters = groupMasterPanel.Controls.Find(groupId, false);
                if (groupMasters.Length == 0)
                    return null;
                return groupMasters[0] as MasterControl;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception in getGroupMasterControl: {0}", ex, ex.Message);
            }
            return null;
        }
        #endregion

        #region SpeedMaster

        /// <summary>
        /// Rebuilds speed masters from the collection the kernel returns, cast to ISpeedMaster[],
        /// then sorts them by label.
        /// </summary>
        private void createSpeedMaster()
        {
            speedMasterPanel.Controls.Clear();
            foreach (ISpeedMaster speed in (ISpeedMaster[])ConnectionManager.getInstance().GuiSession
                .getCommandInstance("Kernel", "getSpeedMasterIDCollection")
                .execute())
            {
                addSpeedMaster(speed);
            }
            SortMaster(speedMasterPanel);
        }

        /// <summary>
        /// Adds one speed master showing its speed as a whole-number BPM converted from hertz. The
        /// fader uses the master's separate FaderValue. Any exception is logged at debug level.
        /// </summary>
        private void addSpeedMaster(ISpeedMaster speed)
        {
            try
            {
                var speedMasterControl = new MasterControl(speed.ID, speed.Name);
                speedMasterPanel.Controls.Add(speedMasterControl);
                speedMasterControl.FaderResolution = FADER_RESOLUTION;
                speedMasterControl.FaderValue = (int)(speed.FaderValue * FADER_RESOLUTION);
                speedMasterControl.Value.Text = string.Format("{0:F0}BPM", TimeTools.BPMFromHertz(speed.MasterSpeed));

                (speedMasterControl.Fader).ValueChanged += new System.EventHandler(this.SpeedMaster_ValueChanged);

                // Speed masters use a different set of action keys from special and group masters.
                speedMasterControl.Button1.Text = I18n.T._(speedMasterControl.Button1.Name = "Double");
                speedMasterControl.Button2.Text = I18n.T._(speedMasterControl.Button2.Name = "Half");
                speedMasterControl.Button3.Text = I18n.T._(speedMasterControl.Button3.Name = "Learn");
                speedMasterControl.Button4.Text = I18n.T._(speedMasterControl.Button4.Name = "Sync");

                speedMasterControl.Button1.ActiveChanged += (o, e) =>
                    ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeSpeedMasterAction")
                        .execute(speed.ID, speedMasterControl.Button1.Name, speedMasterControl.Button1.Active);
                speedMasterControl.Button2.ActiveChanged += (o, e) =>
                     ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeSpeedMasterAction")
                     .execute(speed.ID, speedMasterControl.Button2.Name, speedMasterControl.Button2.Active);
                speedMasterControl.Button3.ActiveChanged += (o, e) =>
                    ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeSpeedMasterAction")
                    .execute(speed.ID, speedMasterControl.Button3.Name, speedMasterControl.Button3.Active);
                speedMasterControl.Button4.ActiveChanged += (o, e) =>
                    ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "executeSpeedMasterAction")
                    .execute(speed.ID, speedMasterControl.Button4.Name, speedMasterControl.Button4.Active);
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception in addSpeedMaster: {0}", ex, ex.Message);
            }
        }

        private void clearSpeedMaster()
        {
            speedMasterPanel.Controls.Clear();
        }

        /// <summary>
        /// Sends the fader position for the speed master ID in the Tag, scaled to 0..1, when the
        /// panel is enabled and a connection exists.
        /// </summary>
        private void SpeedMaster_ValueChanged(object sender, System.EventArgs e)
        {
            if (!speedMasterPanel.Enabled) return;
            if (sender == null) return;
            if (ConnectionManager.getInstance().Connected)
            {
                var _master = ((LumosControls.Controls.LumosTrackBar)sender);
                ICommand command = ConnectionManager.getInstance()
                    .GuiSession.getCommandInstance("Kernel", "setSpeedMasterValue");
                command.execute(_master.Tag, _master.Value / (double)FADER_RESOLUTION);
            }
        }

        /// <summary>
        /// Indexing the Find result throws when nothing matches; that is caught, logged and turned
        /// into null.
        /// </summary>
        private MasterControl getSpeedMasterControl(string speedId)
        {
            try
            {
                return speedMasterPanel.Controls.Find(speedId, false)[0] as MasterControl;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception in getSpeedMasterControl: {0}", ex, ex.Message);
            }
            return null;
        }
        #endregion

        #region ParameterMaster

        /// <summary>
        /// Rebuilds parameter masters from the kernel collection, cast to IParameterMaster[], then
        /// sorts them.
        /// </summary>
        private void createParameterMaster()
        {
            parameterMasterPanel.Controls.Clear();
            foreach (IParameterMaster parameter in (IParameterMaster[])ConnectionManager.getInstance().GuiSession
                .getCommandInstance("Kernel", "getParameterMasterIDCollection")
                .execute())

            {
                addParameterMaster(parameter);
            }
            SortMaster(parameterMasterPanel);
        }

        /// <summary>
        /// Adds one parameter master. The readout shows the parameter value with two decimals, and
        /// the fader uses FaderValue. Only two action buttons are used, so the other two are
        /// hidden.
        /// </summary>
        private void addParameterMaster(IParameterMaster parameter)
        {
            try
            {
                var parameterMasterControl = new MasterControl(parameter.ID, parameter.Name);
                parameterMasterPanel.Controls.Add(parameterMasterControl);
                parameterMasterControl.FaderResolution = FADER_RESOLUTION;
                parameterMasterControl.FaderValue = (int)(parameter.FaderValue * FADER_RESOLUTION);
                parameterMasterControl.Value.Text = string.Format("{0:F2}", parameter.Value);

                (parameterMasterControl.Fader).ValueChanged += new System.EventHandler(this.ParameterMaster_ValueChanged);

                parameterMasterControl.Button1.Text = I18n.T._(parameterMasterControl.Button1.Name = "Double");
                parameterMasterControl.Button2.Text = I18n.T._(parameterMasterControl.Button2.Name = "Half");
                parameterMasterControl.Button3.Visible = false;
                parameterMasterControl.Button4.Visible = false;

                parameterMasterControl.Button1.ActiveChanged += (o, e) =>
                   ConnectionManager.getInstance().GuiSession
                       .getCommandInstance("Kernel", "executeParameterMasterAction")
                       .execute(parameter.ID, parameterMasterControl.Button1.Name, parameterMasterControl.Button1.Active);
                parameterMasterControl.Button2.ActiveChanged += (o, e) =>
                     ConnectionManager.getInstance().GuiSession
                     .getCommandInstance("Kernel", "executeParameterMasterAction")
                        .execute(parameter.ID, parameterMasterControl.Button2.Name, parameterMasterControl.Button2.Active);
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception in addParameterMaster: {0}", ex, ex.Message);
            }
        }

        private void clearParameterMaster()
        {
            parameterMasterPanel.Controls.Clear();
        }

        /// <summary>
        /// Sends the fader position for the parameter master ID in the Tag; the gate checks
        /// groupMasterPanel's Enabled flag, which closeProject and loadProject toggle.
        /// </summary>
        void ParameterMaster_ValueChanged(object sender, System.EventArgs e)
        {
            if (!groupMasterPanel.Enabled) return;
            if (sender == null) return;
            if (ConnectionManager.getInstance().Connected)
            {
                var _master = ((LumosControls.Controls.LumosTrackBar)sender);
                ICommand command = ConnectionManager.getInstance()
                    .GuiSession.getCommandInstance("Kernel", "setParameterMasterValue");
                command.execute(_master.Tag, _master.Value / (double)FADER_RESOLUTION);
            }
        }

        /// <summary>
        /// Same lookup pattern as getSpeedMasterControl: null when no control has that key.
        /// </summary>
        private MasterControl getParameterMasterControl(string parameterId)
        {
            try
            {
                return parameterMasterPanel.Controls.Find(parameterId, false)[0] as MasterControl;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception in getParameterMasterControl: {0}", ex, ex.Message);

            }
            return null;
        }
        #endregion

        #region General
        /// <summary>
        /// Does nothing unless the connection is up. It then builds all four panels and registers
        /// for master change messages, so onMessage only ever sees controls that already exist.
        /// </summary>
        public override void connectionEstablished()
        {
            if (ConnectionManager.getInstance().Connected)
            {
                connectionManager = ConnectionManager.getInstance();
                this.createSpecialMaster();
                this.createGroupMaster();
                this.createSpeedMaster();
                this.createParameterMaster();
                connectionManager.registerMessageListener(this, "MasterManager", "MasterChanged");

                ConnectionManager.getInstance().GuiSession.DeviceGroupChanged -= OnDeviceGroupChanged;
                ConnectionManager.getInstance().GuiSession.DeviceGroupChanged += OnDeviceGroupChanged;
            }
        }

        /// <summary>
        /// Deregisters through the stored manager, detaches the device-group handler if a session
        /// exists, and clears every panel before the base class handles closing.
        /// </summary>
        public override void connectionClosing()
        {
            if (connectionManager != null)
            {
                connectionManager.deregisterMessageListener(this, "MasterManager", "MasterChanged");
            }

            var session = ConnectionManager.getInstance().GuiSession;
            if (session != null)
                session.DeviceGroupChanged -= OnDeviceGroupChanged;

            clearSpecialMaster();
            clearGroupMaster();
            clearSpeedMaster();
            clearParameterMaster();
            base.connectionClosing();
            connectionManager = null;
        }

        /// <summary>
        /// Disables the special and group panels first so fader events raised while controls are
        /// removed are not sent to the kernel.
        /// </summary>
        public override void closeProject()
        {
            specialMasterPanel.Enabled = groupMasterPanel.Enabled = false;

            clearSpecialMaster();
            clearGroupMaster();
            clearSpeedMaster();
            clearParameterMaster();
            base.closeProject();
        }

        /// <summary>
        /// Rebuilds special, speed and parameter masters. Group masters are not rebuilt here; that
        /// panel is filled by createGroupMaster and syncGroupMaster. The panels are enabled again
        /// so fader changes are sent.
        /// </summary>
        public override void loadProject()
        {
            this.createSpecialMaster();
            this.createSpeedMaster();
            this.createParameterMaster();

            specialMasterPanel.Enabled = groupMasterPanel.Enabled = true;
            this.Refresh();
            base.loadProject();
        }

        /// <summary>
        /// Applies a MasterChanged message to the matching control. Values are always read back
        /// from the kernel instead of taken from the message. Other message types are ignored, and
        /// any exception is logged.
        /// </summary>
        public void onMessage(IMessage message)
        {
            try
            {
                if (message is MasterChangedMessage)
                {
                    // Messages can arrive on another thread; the same message is re-posted to the
                    // UI thread and handled there.
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke((Action)(() => this.onMessage(message)));
                        return;
                    }

                    MasterControl master = null;
                    var value = 0.0;

                    var masterMsg = (MasterChangedMessage)message;

                    // Grand and group masters only update existing controls; they are never added
                    // or removed by messages.
                    if (masterMsg.MasterType == MasterChangedMessage.EMasterChangeType.GrandMaster)
                    {
                        master = GrandMaster;
                        if (master == null) return;

                        value = (double)ConnectionManager.getInstance().GuiSession
                            .getCommandInstance("Kernel", "getGrandMaster")
                            .execute();

                        // Writes only when the scaled value differs, so an unchanged value does
                        // not touch the fader.
                        if (GrandMaster.FaderValue != (int)(value * FADER_RESOLUTION))
                            GrandMaster.FaderValue = (int)(value * FADER_RESOLUTION);

                        string s = value.ToString("P0");
                        if (!master.Value.Text.Equals(s))
                            master.Value.Text = s;
                    }
                    else if (masterMsg.MasterType == MasterChangedMessage.EMasterChangeType.GroupMaster)
                    {
                        master = getGroupMasterControl(masterMsg.MasterID);
                        if (master == null) return;

                        value = (double)ConnectionManager.getInstance().GuiSession
                            .getCommandInstance("Kernel", "getGroupMasterValue")
                            .execute(masterMsg.MasterID);

                        var fd = (int)(value * FADER_RESOLUTION);
                        if (master.FaderValue != fd)
                            master.FaderValue = fd;

                        string s = value.ToString("P0");
                        if (!master.Value.Text.Equals(s))
                            master.Value.Text = s;
                    }
                    else if (masterMsg.MasterType == MasterChangedMessage.EMasterChangeType.SpeedMaster)
                    {
                        // For speed masters the kernel object is fetched once and used by all
                        // three change types.
                        var speedMaster = (ISpeedMaster)ConnectionManager.getInstance().GuiSession
                            .getCommandInstance("Kernel", "getSpeedMaster")
                            .execute(masterMsg.MasterID);

                        switch (masterMsg.Type)
                        {
                            case MasterChangedMessage.EChangeType.ADD:

                                // A new speed master is added, then sorted and resized like the
                                // other panels.
                                addSpeedMaster(speedMaster);
                                SortMaster(speedMasterPanel);
                                resizeMasterPanels(speedMasterPanel);
                                break;
                            case MasterChangedMessage.EChangeType.REMOVE:

                                // Removal is by the ID of the object fetched from the kernel.
                                speedMasterPanel.Controls.RemoveByKey(speedMaster.ID);
                                resizeMasterPanels(speedMasterPanel);
                                break;
                            case MasterChangedMessage.EChangeType.MODIFY:

                                master = getSpeedMasterControl(masterMsg.MasterID);
                                if (master == null) return;
                                var lumosSlider = master.Fader;

                                // The BPM readout is updated even while the user is dragging; only
                                // the fader position is held back below.
                                string s = string.Format("{0:F0}BPM", TimeTools.BPMFromHertz(speedMaster.MasterSpeed));
                                if (!master.Value.Text.Equals(s))
                                    master.Value.Text = s;
                                // Moving the fader under the user's mouse would fight the drag, so
                                // the position update is skipped until the drag ends.
                                if (lumosSlider.IsInMouseAction)
                                    return;

                                value = speedMaster.FaderValue;

                                var v = (int)(value * FADER_RESOLUTION);
                                if (lumosSlider.Value != v)
                                {
                                    // Detaching the handler while setting the value keeps this
                                    // programmatic move from being sent back to the kernel as
                                    // setSpeedMasterValue.
                                    lumosSlider.ValueChanged -= SpeedMaster_ValueChanged;
                                    lumosSlider.Value = v;
                                    lumosSlider.ValueChanged += SpeedMaster_ValueChanged;
                                }
                                else if (!string.Equals(lumosSlider.Name, speedMaster.Name))
                                    lumosSlider.Name = speedMaster.Name;
                                break;
                        }
                    }
                    else if (masterMsg.MasterType == MasterChangedMessage.EMasterChangeType.ParameterMaster)
                    {
                        // Parameter masters follow the same add, remove and modify flow as speed
                        // masters, with a two-decimal readout.
                        var parameterMaster = (IParameterMaster)ConnectionManager.getInstance().GuiSession
                            .getCommandInstance("Kernel", "getParameterMaster")
                            .execute(masterMsg.MasterID);

                        switch (masterMsg.Type)
                        {
                            case MasterChangedMessage.EChangeType.ADD:

                                addParameterMaster(parameterMaster);
                                SortMaster(parameterMasterPanel);
                                resizeMasterPanels(parameterMasterPanel);
                                break;
                            case MasterChangedMessage.EChangeType.REMOVE:

                                parameterMasterPanel.Controls.RemoveByKey(parameterMaster.ID);
                                resizeMasterPanels(parameterMasterPanel);
                                break;
                            case MasterChangedMessage.EChangeType.MODIFY:

                                master = getParameterMasterControl(masterMsg.MasterID);
                                if (master == null) return;
                                var lumosSlider = master.Fader;

                                string s = string.Format("{0:F2}", parameterMaster.Value);
                                if (!master.Value.Text.Equals(s))
                                    master.Value.Text = s;
                                // As with speed masters, the readout is updated first and the
                                // fader is left alone during a mouse drag.
                                if (lumosSlider.IsInMouseAction)
                                    return;

                                value = parameterMaster.FaderValue;

                                var v = (int)(value * FADER_RESOLUTION);
                                if (lumosSlider.Value != v)
                                {
                                    // Detached so the programmatic value is not echoed back as
                                    // setParameterMasterValue.
                                    lumosSlider.ValueChanged -= ParameterMaster_ValueChanged;
                                    lumosSlider.Value = v;
                                    lumosSlider.ValueChanged += ParameterMaster_ValueChanged;
                                }
                                else if (!string.Equals(lumosSlider.Name, parameterMaster.Name))
                                    lumosSlider.Name = parameterMaster.Name;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Empty, ex);
            }
        }
        #endregion
        #region GUI
        /// <summary>
        /// Re-runs layout when the window becomes visible so rows are sized for the current size.
        /// </summary>
        protected override void OnVisibleChangedHook()
        {
            PerformLayout();
        }

        /// <summary>
        /// Docking changes the window size, so the rows are refitted.
        /// </summary>
        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            resize();
        }

        protected override void OnDockStateChanged(EventArgs e)
        {
            base.OnDockStateChanged(e);
            resize();
        }
        #endregion
        /// <summary>
        /// Refits every category panel with layout suspended and then performs one layout. It is
        /// skipped without a parent form or while minimized, where the size does not reflect usable
        /// space. Single expects exactly one panel in each box and throws otherwise.
        /// </summary>
        private void resize()
        {
            if (ParentForm == null || ParentForm.WindowState == FormWindowState.Minimized) return;
            SuspendLayout();
            if (tableLayout != null)
                tableLayout.Controls.OfType<GroupBox>().ForEach(
                    c => resizeMasterPanels(c.Controls.OfType<Panel>().Single(), performLayout: false), false);
            ResumeLayout();
        }

        /// <summary>
        /// Wired to SizeChanged in InitializeComponent.
        /// </summary>
        private void Master_SizeChanged(object sender, EventArgs e)
        {
            resize();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container when disposing managed resources, then lets the base
            // window clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Master));
            this.scrollPanel = new System.Windows.Forms.Panel();
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.scrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // scrollPanel
            // 
            this.scrollPanel.AutoScroll = true;
            this.scrollPanel.AutoSize = true;
            this.scrollPanel.Controls.Add(this.tableLayout);
            this.scrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrollPanel.Location = new System.Drawing.Point(0, 0);
            this.scrollPanel.Name = "scrollPanel";
            this.scrollPanel.Size = new System.Drawing.Size(384, 361);
            this.scrollPanel.TabIndex = 0;
            // 
            // tableLayout
            // 
            this.tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayout.ColumnCount = 1;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.Size = new System.Drawing.Size(384, 100);
            this.tableLayout.TabIndex = 0;
            // 
            // Master
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.scrollPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.ContentManagement;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MenuIconKey = "sort_up_down";
            this.MinimumSize = new System.Drawing.Size(42, 47);
            this.Name = "Master";
            this.TabText = "Master";
            this.Text = "Master";
            this.SizeChanged += new System.EventHandler(this.Master_SizeChanged);
            this.scrollPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
