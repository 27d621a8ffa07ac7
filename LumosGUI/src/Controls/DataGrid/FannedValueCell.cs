/*
 * Keeps a NumericFannedValue in a grid cell, shows it as text (in the time format when IsTimeValue
 * is set) and parses typed text back with its own converter. AllowNull and IsTimeValue are copied
 * to every clone and, each time editing starts, to the DataGridFannedValueUpDown editor. The
 * editor is then handed the stored value itself and not the formatted text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lumos.GUI.Controls.PropertyGrid.Converter;
using LumosLIB.Kernel.Scene.Fanning;

namespace Lumos.GUI.Controls.DataGrid
{
    /// <summary>
    /// A cell that holds a fanned value (NumericFannedValue) and edits it with
    /// DataGridFannedValueUpDown. With IsTimeValue the text is read and shown as a time.
    /// </summary>
    public class FannedValueCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// This converter belongs to the cell and is separate from the editor's; IsTimeValue writes
        /// through to it.
        /// </summary>
        private readonly FannedValueConverter converter = new FannedValueConverter { ExpectedType = typeof(NumericFannedValue) };

        /// <summary>
        /// An empty entry is allowed and stands for "no value".
        /// </summary>
        public bool AllowNull { get; set; }

        public bool IsTimeValue
        {
            get { return converter.IsTimeConverter; }
            set { converter.IsTimeConverter = value; }
        }

        public override Type EditType
        {
            get { return typeof(DataGridFannedValueUpDown); }
        }

        public override Type ValueType
        {
            get { return typeof(NumericFannedValue); }
        }

        /// <summary>
        /// The grid builds new rows by cloning the column's template cell, so both settings must be
        /// copied here or new rows would fall back to the defaults.
        /// </summary>
        public override object Clone()
        {
            var c = (FannedValueCell)base.Clone();
            c.AllowNull = AllowNull;
            c.IsTimeValue = IsTimeValue;
            return c;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The as-cast skips setup when the current editor is not a DataGridFannedValueUpDown.
            var editor = DataGridView.EditingControl as DataGridFannedValueUpDown;
            if (editor != null)
            {
                editor.AllowNull = AllowNull;
                editor.IsTimeValue = IsTimeValue;
                // Replaces the formatted string that the base call put into the editor with the
                // stored NumericFannedValue, so the editor starts from the parsed value.
                editor.EditingControlFormattedValue = GetValue(rowIndex);
            }
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            var fv = value as NumericFannedValue;
            // A value that is not a NumericFannedValue is shown through its own ToString, and null
            // is shown as empty text.
            if (fv == null)
                return value == null ? string.Empty : value.ToString();
            return IsTimeValue ? fv.ToString("time-flat") : fv.ToString();
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            if (formattedValue is NumericFannedValue)
                return formattedValue;
            string text = formattedValue as string;
            // Empty text parses to null here whatever AllowNull is set to.
            if (string.IsNullOrEmpty(text))
                return null;
            // Any exception the converter throws on unreadable text passes on to the caller.
            return converter.ConvertFrom(null, null, text);
        }
    }
}
