using System.Drawing;
using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid
{
    /// <summary>
    /// The GUI's DataGridView. The VisualToolTipManager asks it for each cell's tool tip; a
    /// subclass can give cells their own title, text or image.
    /// </summary>
    public class LumosDataGridView : DataGridView
    {
        public virtual string GetCellToolTipTitle(DataGridViewCell cell)
        {
            return cell.OwningColumn != null ? cell.OwningColumn.HeaderText : null;
        }

        public virtual string GetCellToolTipText(DataGridViewCell cell)
        {
            return string.IsNullOrEmpty(cell.ToolTipText) ? null : cell.ToolTipText;
        }

        public virtual Image GetCellToolTipImage(DataGridViewCell cell)
        {
            return null;
        }
    }
}
