/*
 * A drop-down editor for one ScenelistGroupIntelligentSettings value. Four radio buttons choose a
 * mode (off, name text, min/max numbers, or a set of property types), and each mode shows only its
 * own group box. Assigning Value rebuilds the UI through generateUI, which checks the radio button
 * that matches the value's Type and runs that button's handler. Each radio handler first detaches
 * the text and number handlers, loads the current value into its inputs, and then reattaches only
 * its own handlers. Later edits in the visible box replace the stored value and raise
 * ValuesChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LumosControls.Controls
{
    public partial class ScenelistGroupIntelligentSettingsEditorControl : UserControl
    {
        /// <summary>
        /// Null when the parameterless constructor is used, and then OK does nothing.
        /// </summary>
        private IWindowsFormsEditorService service = null;
        /// <summary>
        /// Matches the font the constructor assigns, so that font counts as the default.
        /// </summary>
        [DefaultValue(typeof(Font), "Microsoft Sans Serif; 13px")]
        public override Font Font { get => base.Font; set => base.Font = value; }
        public org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings Value
        {
            get => value;
            set
            {
                // Skips the UI rebuild when the new settings equal the current ones. On the first
                // assignment the field is null, so the rebuild always runs.
                if (this.value?.Equals(value) ?? false)
                    return;
                this.value = value;
                generateUI();
            }
        }
        public event EventHandler ValuesChanged;
        /// <summary>
        /// Backing field. Edit handlers replace it directly, so they do not trigger generateUI
        /// again.
        /// </summary>
        private org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings value;

        public ScenelistGroupIntelligentSettingsEditorControl()
        {
            InitializeComponent();
            this.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            Value = new org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings();
            // Builds one LumosCheckBox per EPropertyType name, and each box's Tag holds the parsed
            // enum value. With two columns the row count is half the name count, rounded down; for
            // example, 6 names give 3 rows. Any box beyond those cells is left to the table's grow
            // behaviour.
            var enumvalues = Enum.GetNames(typeof(org.symefen.lumos.Kernel.DeviceProperties.EPropertyType));
            decimal rowcnt = enumvalues.Length;
            rowcnt /= 2;
            tlpPropertys.RowCount = (int)Math.Floor(rowcnt);
            while (tlpPropertys.RowStyles.Count < tlpPropertys.RowCount)
                tlpPropertys.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            foreach (var val in enumvalues)
            {
                LumosControls.Controls.LumosCheckBox cb = new LumosControls.Controls.LumosCheckBox()
                {
                    Text = val,
                    Tag = Enum.Parse(typeof(org.symefen.lumos.Kernel.DeviceProperties.EPropertyType), val)
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                tlpPropertys.Controls.Add(cb);
            }
        }
        /// <summary>
        /// Stores the editor service so OK can close the drop-down. It then loads the given
        /// settings over the defaults that the chained constructor set.
        /// </summary>
        public ScenelistGroupIntelligentSettingsEditorControl(IWindowsFormsEditorService service, org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings value) : this()
        {
            this.service = service;
            Value = value;
        }
        private void generateUI()
        {
            // The handler is called explicitly because setting Checked raises CheckedChanged only
            // when the state actually changes. Without the call, an already checked button would
            // not reload its inputs.
            switch (Value.Type)
            {
                case org.symefen.lumos.Kernel.SceneList.ESceneListIntelligent.Off:
                    lrbNone.Checked = true;
                    lrbNone_CheckedChanged(null, EventArgs.Empty);
                    break;
                case org.symefen.lumos.Kernel.SceneList.ESceneListIntelligent.Text:
                    lrbName.Checked = true;
                    lrbName_CheckedChanged(null, EventArgs.Empty);
                    break;
                case org.symefen.lumos.Kernel.SceneList.ESceneListIntelligent.NumMinMax:
                    lrbNumber.Checked = true;
                    lrbNumber_CheckedChanged(null, EventArgs.Empty);
                    break;
                case org.symefen.lumos.Kernel.SceneList.ESceneListIntelligent.Propertys:
                    lrbPropertys.Checked = true;
                    lrbPropertys_CheckedChanged(null, EventArgs.Empty);
                    break;
            }
        }

        private void LtbName_TextChanged(object sender, EventArgs e)
        {
            value = new org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings(ltbName.Text);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
        private void LnudMinMax_ValueChanged(object sender, EventArgs e)
        {
            // Reads both boxes on every change, so editing either one rebuilds the settings from
            // the current min and max. Both boxes are limited to 0 to Int32.MaxValue, so the uint
            // cast never sees a negative value.
            value = new org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings((uint)lnudMin.Value, (uint)lnudMax.Value);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
        private void Cb_CheckedChanged(object sender, EventArgs e)
        {
            LumosControls.Controls.LumosCheckBox cb = sender as LumosControls.Controls.LumosCheckBox;
            // Rebuilds the property list from every checked box that has an EPropertyType tag, not
            // just the box that changed.
            var values = tlpPropertys.Controls.OfType<LumosControls.Controls.LumosCheckBox>()
                .Where(c => c.Tag?.GetType() == typeof(org.symefen.lumos.Kernel.DeviceProperties.EPropertyType) && c.Checked)
                .Select(c => (org.symefen.lumos.Kernel.DeviceProperties.EPropertyType)c.Tag)
                .ToArray();
            value = new org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings(values);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
        private void lbOK_Click(object sender, EventArgs e)
        {
            service?.CloseDropDown();
        }
        private void lrbNone_CheckedChanged(object sender, EventArgs e)
        {
            // Detaching first means that writing values into the inputs below does not raise edit
            // events. It also leaves a handler attached only while its mode is the selected one.
            ltbName.TextChanged -= LtbName_TextChanged;
            lnudMin.ValueChanged -= LnudMinMax_ValueChanged;
            lnudMax.ValueChanged -= LnudMinMax_ValueChanged;
            if (lrbNone.Checked)
            {
                lgbName.Visible = false;
                lgbNumber.Visible = false;
                lgbPropertys.Visible = false;
                lrbNone.Checked = true;
                // Only None writes a new value when it is selected; the other modes change the
                // value only once their inputs are edited. ValuesChanged is raised only when the
                // type was not already Off.
                if (value.Type != org.symefen.lumos.Kernel.SceneList.ESceneListIntelligent.Off)
                {
                    value = new org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings();
                    ValuesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private void lrbName_CheckedChanged(object sender, EventArgs e)
        {
            ltbName.TextChanged -= LtbName_TextChanged;
            lnudMin.ValueChanged -= LnudMinMax_ValueChanged;
            lnudMax.ValueChanged -= LnudMinMax_ValueChanged;
            if (lrbName.Checked)
            {
                lgbName.Visible = true;
                lgbNumber.Visible = false;
                lgbPropertys.Visible = false;
                lrbName.Checked = true;
                // The text is assigned before the handler is reattached, so loading it does not
                // raise ValuesChanged.
                ltbName.Text = Value.Text;
                ltbName.TextChanged += LtbName_TextChanged;
            }
        }
        private void lrbNumber_CheckedChanged(object sender, EventArgs e)
        {
            ltbName.TextChanged -= LtbName_TextChanged;
            lnudMin.ValueChanged -= LnudMinMax_ValueChanged;
            lnudMax.ValueChanged -= LnudMinMax_ValueChanged;
            if (lrbNumber.Checked)
            {
                lgbName.Visible = false;
                lgbNumber.Visible = true;
                lgbPropertys.Visible = false;
                // The Min and Max values are assigned before the handlers are reattached, so
                // loading them does not rebuild the value.
                lnudMin.Value = Value.Min;
                lnudMax.Value = Value.Max;
                lnudMin.ValueChanged += LnudMinMax_ValueChanged;
                lnudMax.ValueChanged += LnudMinMax_ValueChanged;
            }
        }
        private void lrbPropertys_CheckedChanged(object sender, EventArgs e)
        {
            ltbName.TextChanged -= LtbName_TextChanged;
            lnudMin.ValueChanged -= LnudMinMax_ValueChanged;
            lnudMax.ValueChanged -= LnudMinMax_ValueChanged;
            if (lrbPropertys.Checked)
            {
                lgbName.Visible = false;
                lgbNumber.Visible = false;
                lgbPropertys.Visible = true;
                // Every child of tlpPropertys is a LumosCheckBox tagged with an EPropertyType,
                // which the cast relies on.
                foreach (LumosControls.Controls.LumosCheckBox cb in tlpPropertys.Controls)
                {
                    org.symefen.lumos.Kernel.DeviceProperties.EPropertyType t = (org.symefen.lumos.Kernel.DeviceProperties.EPropertyType)cb.Tag;
                    // Each box's handler is detached while its state is synced, so the value is
                    // not rebuilt once per box.
                    cb.CheckedChanged -= Cb_CheckedChanged;
                    cb.Checked = Value.Propertys.Contains(t);
                    cb.CheckedChanged += Cb_CheckedChanged;
                }
            }
        }
    }
}
