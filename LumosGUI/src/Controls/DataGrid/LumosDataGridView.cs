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
        /// <summary>
        /// The colour of the lines between the cells.
        /// </summary>
        public Color BorderColor
        {
            get { return GridColor; }
            set { GridColor = value; }
        }

        public Color CellBackColor
        {
            get { return DefaultCellStyle.BackColor; }
            set { DefaultCellStyle.BackColor = value; }
        }

        /// <summary>
        /// The back colour of the column and row headers (their visual styles are then off).
        /// </summary>
        public Color HeaderBackColor
        {
            get { return ColumnHeadersDefaultCellStyle.BackColor; }
            set
            {
                EnableHeadersVisualStyles = false;
                ColumnHeadersDefaultCellStyle.BackColor = value;
                RowHeadersDefaultCellStyle.BackColor = value;
            }
        }

        /// <summary>
        /// The back colour of selected cells.
        /// </summary>
        public Color HighlightColor
        {
            get { return DefaultCellStyle.SelectionBackColor; }
            set { DefaultCellStyle.SelectionBackColor = value; }
        }

        public Lumos.GUI.Themes.IGUITheme Theme { get; set; }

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
