/*
 * Check-box column whose cell template is TreeGridCheckBoxCell, so its cells get the centred-box
 * click toggle.
 */
using System.Windows.Forms;

namespace Lumos.GUI.Controls.TreeGridView
{
    internal class TreeGridCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        public TreeGridCheckBoxColumn()
        {
            CellTemplate = new TreeGridCheckBoxCell();
        }
    }
}
