/*
 * A radio button that mirrors and toggles the Used flag of a property value source. The source is
 * either set directly or taken from the selected item of a linked combo box. Checking the button
 * writes Used onto that source. Changing the combo selection makes the selected item the only used
 * source, unless no item is used yet.
 */
using System;
using System.Linq;
using LumosControls.Controls;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.Programmer
{
    internal class StoreLocationRadioButton : LumosRadioButton
    {
        private PropertyValueSource     _source;
        private LumosComboBox_v2        _cb;

        public StoreLocationRadioButton()
        {
            CheckedChanged  += StoreLocationRadioButton_CheckedChanged;

            Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
        }

        public PropertyValueSource Source
        {
            // A directly set source takes precedence; otherwise the linked box's selected item is
            // used if it is a PropertyValueSource, or null if it is not.
            get { return _source ?? LinkedPresetBox?.SelectedItem as PropertyValueSource; }
            set
            {
                _source = value;
                if (value != null)
                {
                    // The handler is detached while Checked is synced, so loading a source does
                    // not write Used back onto it.
                    CheckedChanged -= StoreLocationRadioButton_CheckedChanged;
                    Checked = value.Used;
                    CheckedChanged += StoreLocationRadioButton_CheckedChanged;
                }

                // The button is disabled only when the source's parent is of type Preset, and a
                // null source or one without a parent leaves it enabled.
                Enabled = value?.Parent == null || value.Parent.Type != EPropertyValueSourceType.Preset;
            }
        }

        public LumosComboBox_v2 LinkedPresetBox
        {
            get { return _cb; }
            set
            {
                // Assigning the same box again is ignored, and the old box's handler is detached
                // first, so only one box drives this button.
                if (_cb == value)
                    return;

                if (_cb != null)
                    _cb.SelectedIndexChanged -= _cb_SelectedIndexChanged;

                _cb = value;

                if (_cb != null)
                    _cb.SelectedIndexChanged += _cb_SelectedIndexChanged;
            }
        }

        private void StoreLocationRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var source = Source;

            if (source != null)
            {
                source.Used = Checked;
            }
        }

        private void _cb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If None reports that no item is used, the flags are left alone. Otherwise only the
            // selected item keeps Used, so [p0 used, p1] with index 1 selected becomes [p0 unused,
            // p1 used].
            if (_cb.Items.OfType<PropertyValueSource>().None(c => c.Used))
                return;

            for (int i = 0; i < _cb.Items.Count; i++)
            {
                var item = _cb.Items[i] as PropertyValueSource;
                // Items that are not sources are skipped, but they still count toward the index
                // that is compared with SelectedIndex.
                if (item == null) continue;

                item.Used = i == _cb.SelectedIndex;
            }
        }
    }
}
