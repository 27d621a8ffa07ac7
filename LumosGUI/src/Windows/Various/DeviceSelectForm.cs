/*
 * Shows the devices of the connected GUI session as a checkable list, grouped by model, and lets
 * the caller read back the checked devices and a chosen placement mode. The public constructor
 * stores the device IDs to hide and builds the list. Each filter setter (property types to
 * include, to exclude, and a predicate) rebuilds the whole list from the session, so any earlier
 * checks are lost. SelectDevices should therefore come after the filters are set.
 */
using LumosControls.Controls;
using LumosLIB.Tools;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace Lumos.GUI.Windows.Various
{
    public class DeviceSelectForm : LumosForm
    {
        /// <summary>
        /// Combo-box positions of the five modes, assigned in the private constructor right after
        /// each item is added. Mode returns one of these, or -1.
        /// </summary>
        public readonly int ADD_IN_ROW_INDEX;
        public readonly int ADD_IN_COLUMN_INDEX;
        public readonly int SNAKE_IN_ROW_INDEX;
        public readonly int SNAKE_IN_COLUMN_INDEX;
        public readonly int ADD_TO_SINGLE_PIXEL_INDEX;

        /// <summary>
        /// Extra filter applied after the type filters. Null means no filtering.
        /// </summary>
        private Func<IDeviceFacade, bool> includeFilterPredicate;

        private LumosListView listViewDevices;
        private ColumnHeader columnHeader1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private LumosButton buttonOK;
        private LumosButton buttonCancel;
        private LumosComboBox_v2 comboBoxMode;

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// If any lookup throws, the warning is logged and the remaining controls keep their
        /// designer texts. IsInitTranslated becomes true only when all four texts were set.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                columnHeader1.Text = LumosLIB.Tools.I18n.T._p("DeviceSelectForm.columnHeader1.Text", "Device");
                buttonOK.Text = LumosLIB.Tools.I18n.T._p("DeviceSelectForm.buttonOK.Text", "OK");
                buttonCancel.Text = LumosLIB.Tools.I18n.T._p("DeviceSelectForm.buttonCancel.Text", "Cancel");
                this.Text = LumosLIB.Tools.I18n.T._p("DeviceSelectForm.Text", "Select Devices");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these translated strings already
        /// exist when the combo box is filled.
        /// </summary>
        private readonly string ADD_TO_SINGLE_PIXEL = LumosLIB.Tools.I18n.T._("Add to single Pixel");
        private readonly string ADD_IN_ROW = LumosLIB.Tools.I18n.T._("Add in Row");
        private readonly string ADD_IN_COLUMN = LumosLIB.Tools.I18n.T._("Add in Column");
        private readonly string SNAKE_IN_ROW = LumosLIB.Tools.I18n.T._("Snake in Row");
        private readonly string SNAKE_IN_COLUMN = LumosLIB.Tools.I18n.T._("Snake in Column");

        private readonly HashSet<EPropertyType> includeFilterTypes = new HashSet<EPropertyType>();

        private readonly HashSet<EPropertyType> excludeFilterTypes = new HashSet<EPropertyType>();

        /// <summary>
        /// IDs of devices never listed. They are filled once by the public constructor.
        /// </summary>
        private readonly HashSet<string> excludes = new HashSet<string>();

        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first so the controls exist. Each index is assigned just
        /// after its Add, so it matches the item's position in the list.
        /// </summary>
        private DeviceSelectForm()
        {
            InitializeComponent();
            TranslateForm();
            comboBoxMode.Items.Clear();
            comboBoxMode.Items.Add(ADD_IN_ROW);
            ADD_IN_ROW_INDEX = 0;
            comboBoxMode.Items.Add(ADD_IN_COLUMN);
            ADD_IN_COLUMN_INDEX = 1;
            comboBoxMode.Items.Add(SNAKE_IN_ROW);
            SNAKE_IN_ROW_INDEX = 2;
            comboBoxMode.Items.Add(SNAKE_IN_COLUMN);
            SNAKE_IN_COLUMN_INDEX = 3;
            comboBoxMode.Items.Add(ADD_TO_SINGLE_PIXEL);
            ADD_TO_SINGLE_PIXEL_INDEX = 4;
            comboBoxMode.SelectedItem = ADD_IN_ROW;
        }

        /// <summary>
        /// A null sequence becomes empty and null IDs are dropped. The list is built only after the
        /// excludes are stored, so excluded devices never appear.
        /// </summary>
        public DeviceSelectForm(IEnumerable<string> excludeDevices) : this()
        {
            excludes.AddRange(excludeDevices.NullToEmpty().NotNull());
            RefreshDevices();
        }

        public IEnumerable<EPropertyType> IncludeFilterTypes
        {
            get
            {
                return includeFilterTypes;
            }
            set
            {
                // Replaces the whole set rather than adding to it; assigning null just clears it.
                includeFilterTypes.Clear();
                if (value != null) includeFilterTypes.AddRange(value);
                RefreshDevices();
            }
        }

        public IEnumerable<EPropertyType> ExcludeFilterTypes
        {
            get
            {
                return excludeFilterTypes;
            }
            set
            {
                excludeFilterTypes.Clear();
                if (value != null) excludeFilterTypes.AddRange(value);
                RefreshDevices();
            }
        }

        public Func<IDeviceFacade, bool> IncludeFilterPredicate
        {
            get
            {
                return includeFilterPredicate;
            }
            set
            {
                includeFilterPredicate = value;
                RefreshDevices();
            }
        }

        /// <summary>
        /// Selects the given devices if they are in the list, otherwise deselects them
        /// </summary>
        /// <param name="selectedDevices"></param>
        public void SelectDevices(IEnumerable<string> selectedDevices)
        {
            // Null or empty input returns early, leaving existing checks untouched. Otherwise
            // every item is rechecked by membership. For example, {"a"} against items a and b
            // checks a and unchecks b.
            var selects = selectedDevices.NullToEmpty().NotNull().ToHashSet();
            if (selects.Count > 0)
            {
                foreach (ListViewItem item in listViewDevices.Items)
                {
                    if (item.Tag is IDeviceFacade && selects.Contains((item.Tag as IDeviceFacade).ID))
                        item.Checked = true;
                    else item.Checked = false;
                }
            }
        }

        public bool ModeVisible
        {
            get
            {
                return comboBoxMode.Visible;
            }
            set
            {
                // Off the UI thread the change is posted with BeginInvoke and happens later, so an
                // immediate read may still return the old value.
                if (InvokeRequired)
                    BeginInvoke(new Action(() => comboBoxMode.Visible = value));
                else comboBoxMode.Visible = value;
            }
        }

        public bool ModeEnabled
        {
            get
            {
                return comboBoxMode.Enabled;
            }
            set
            {
                if (InvokeRequired)
                    BeginInvoke(new Action(() => comboBoxMode.Enabled = value));
                else comboBoxMode.Enabled = value;
            }
        }

        public int Mode
        {
            get
            {
                // Only the Enabled state matters here: a hidden but enabled combo still reports
                // its index.
                if (ModeEnabled)
                {
                    return comboBoxMode.SelectedIndex;
                }
                else return -1;
            }
        }

        public IEnumerable<IDeviceFacade> SelectedDevices
        {
            get
            {
                // Items whose Tag is not a device become null through the cast and are then
                // dropped by NotNull.
                return listViewDevices.Items.Cast<ListViewItem>().Where(c => c.Checked).Select(c => c.Tag as IDeviceFacade).NotNull();
            }
        }

        private void RefreshDevices()
        {
            // Cleared every time, so when no connection exists the list is left empty.
            listViewDevices.Items.Clear();
            listViewDevices.Groups.Clear();
            if (ConnectionManager.getInstance().Connected)
            {
                var session = ConnectionManager.getInstance().GuiSession;
                IEnumerable<IDeviceFacade> devices = session.Devices;
                // All active filters combine as AND. Example: with include {A}, a device whose GUI
                // properties have types A and B is kept. Adding exclude {B} would then drop it.
                if (excludes.NotEmpty())
                    devices = devices.Where(c => !excludes.Contains(c.ID));
                if (includeFilterTypes.NotEmpty())
                    devices = devices.Where(c => c.GUIProperties.Select(p => p.PropertyType).Intersect(includeFilterTypes).NotEmpty());
                if (excludeFilterTypes.NotEmpty())
                    devices = devices.Where(c => c.GUIProperties.Select(p => p.PropertyType).Intersect(excludeFilterTypes).Empty());
                if (includeFilterPredicate != null)
                    devices = devices.Where(includeFilterPredicate);
                // Groups are ordered by model name, and devices within a group by the device
                // type's default ordering.
                foreach (var modelGroup in devices.GroupBy(c => c.Model).OrderBy(c => c.Key))
                {
                    var group = new ListViewGroup(modelGroup.Key, HorizontalAlignment.Left);
                    group.Name = modelGroup.Key;
                    listViewDevices.Groups.Add(group);
                    foreach (var device in modelGroup.OrderBy(c => c))
                    {
                        // The Tag carries the device facade that SelectDevices and SelectedDevices
                        // read back.
                        var item = new ListViewItem(device.Name, group) { Tag = device };
                        listViewDevices.Items.Add(item);
                    }
                }
            }
        }

        private void listViewDevices_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+A highlights every row. It does not change the check boxes that SelectedDevices
            // reads.
            if (e.Control && e.KeyCode == Keys.A)
            {
                listViewDevices.Items.Cast<ListViewItem>().ForEach(c => c.Selected = true, false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is only non-null if something assigned it, so the guard avoids disposing
            // null.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list takes about 89% of the height. The bottom bar holds the mode combo, which
        /// stretches, and two 80-pixel buttons whose DialogResult values close the form when it is
        /// shown as a dialog.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(DeviceSelectForm));
            listViewDevices = new LumosListView();
            columnHeader1 = new ColumnHeader();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            buttonOK = new LumosButton();
            buttonCancel = new LumosButton();
            comboBoxMode = new LumosComboBox_v2();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewDevices
            // 
            listViewDevices.CheckBoxes = true;
            listViewDevices.Columns.AddRange(new ColumnHeader[] { columnHeader1 });
            listViewDevices.Dock = DockStyle.Fill;
            listViewDevices.FullRowSelect = true;
            listViewDevices.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listViewDevices.Location = new Point(0, 0);
            listViewDevices.Margin = new Padding(0);
            listViewDevices.Name = "listViewDevices";
            listViewDevices.Size = new Size(371, 236);
            listViewDevices.TabIndex = 0;
            listViewDevices.UseCompatibleStateImageBehavior = false;
            listViewDevices.View = View.Details;
            listViewDevices.KeyUp += new KeyEventHandler(listViewDevices_KeyUp);
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Device";
            columnHeader1.Width = 332;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tableLayoutPanel1.Controls.Add(listViewDevices, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 89.09775f));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 10.90226f));
            tableLayoutPanel1.Size = new Size(371, 266);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 3;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80f));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80f));
            tableLayoutPanel2.Controls.Add(buttonOK, 1, 0);
            tableLayoutPanel2.Controls.Add(buttonCancel, 2, 0);
            tableLayoutPanel2.Controls.Add(comboBoxMode, 0, 0);
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.Location = new Point(0, 236);
            tableLayoutPanel2.Margin = new Padding(0);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel2.Size = new Size(371, 30);
            tableLayoutPanel2.TabIndex = 1;
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Dock = DockStyle.Fill;
            buttonOK.Location = new Point(214, 3);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(74, 24);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Dock = DockStyle.Fill;
            buttonCancel.Location = new Point(294, 3);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(74, 24);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Cancel";
            // 
            // comboBoxMode
            // 
            comboBoxMode.Dock = DockStyle.Fill;
            comboBoxMode.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxMode.Location = new Point(3, 3);
            comboBoxMode.Name = "comboBoxMode";
            comboBoxMode.Size = new Size(205, 21);
            comboBoxMode.TabIndex = 1;
            // 
            // DeviceSelectForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(371, 266);
            this.Controls.Add(tableLayoutPanel1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "DeviceSelectForm";
            this.Text = "Select Devices";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
