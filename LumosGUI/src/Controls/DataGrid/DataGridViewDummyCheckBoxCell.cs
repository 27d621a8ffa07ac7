/*
 * Text box cell that reports a bool formatted type, so it can fill a checkbox column as a
 * placeholder on rows that need none.
 */
using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid {
  internal class DataGridViewDummyCheckBoxCell : DataGridViewTextBoxCell {
    public override System.Type FormattedValueType {
      get {
        return typeof(bool);
      }
    }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, System.ComponentModel.TypeConverter valueTypeConverter, System.ComponentModel.TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context) {
      // A null value stays null rather than passing to the base bool formatting.
      return value == null ? null : base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
    }
  }
}
