using System;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Facade.Scene.Preset;
using LumosLIB.Tools;

namespace Lumos.GUI.Windows.Presets
{
    /// <summary>
    /// One preset of the Presets window: its name (editable), and the device groups and
    /// properties it holds.
    /// </summary>
    public class PresetRow : DataGridViewRow
    {
        private readonly IPresetFacade _preset;
        private readonly DataGridViewLumosTextBoxCell _name = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell _devices = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell _properties = new DataGridViewLumosTextBoxCell();

        public PresetRow(IPresetFacade preset)
        {
            _preset = preset;
            Cells.AddRange(_name, _devices, _properties);
            Update();
        }

        public IPresetFacade Preset
        {
            get { return _preset; }
        }

        /// <summary>
        /// True while the name cell is being edited.
        /// </summary>
        public bool IsNameInEditMode
        {
            get { return _name.IsInEditMode; }
        }

        /// <summary>
        /// Shows the preset's current name and contents again.
        /// </summary>
        public void Update()
        {
            _name.Value = _preset.Name;
            var entries = _preset.GUISceneEntrys.Where(c => c != null).ToList();
            _devices.Value = entries.Where(c => c.GUIDeviceGroup != null).Select(c => c.GUIDeviceGroup.Name).Distinct().Implode(", ");
            _properties.Value = entries.Where(c => c.GUIDeviceProperty != null).Select(c => c.GUIDeviceProperty.DisplayName).Distinct().Implode(", ");
        }

        public override object Clone()
        {
            return new PresetRow(_preset);
        }
    }
}
