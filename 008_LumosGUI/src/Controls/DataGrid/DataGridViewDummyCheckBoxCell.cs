using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid {
  /// <summary>
  /// Reports bool as its formatted type so it fits in checkbox columns while drawing as a plain
  /// text cell.
  /// </summary>
  internal class DataGridViewDummyCheckBoxCell : DataGridViewTextBoxCell {
    public override System.Type FormattedValueType {
      get {
        return typeof(bool);
      }
    }
  }
}
