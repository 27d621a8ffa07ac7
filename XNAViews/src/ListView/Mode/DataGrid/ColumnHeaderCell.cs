/*
 * A column header cell whose left clicks select its own column. The sort box in the base class is
 * handled first. When the base leaves the click unconsumed, it has already selected every row,
 * column and cell, and this override then narrows that selection to this column alone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class ColumnHeaderCell : SortHeaderCell
    {
        internal ColumnHeaderCell(Column ownerColumn) : base(ownerColumn)
        {
            
        }

        internal override bool MouseClick(object sender, MouseEventArgs e)
        {
            if (base.MouseClick(sender, e))
                return true;
            else
            {
                if (e.Button == MouseButtons.Left)
                {

                    // The ToList copies give ForEach a snapshot, so unselecting cannot disturb the
                    // enumeration. Rows and the other columns are cleared before the owner column
                    // is selected.
                    Owner.RowsInternal.ToList().ForEach(delegate (Row r) { r.Unselect(false); });
                    Owner.ColumnsInternal.ToList().ForEach(delegate (Column c) { if (c != OwnerColumn) c.Unselect(false); });
                    OwnerColumn.Select(true);
                }
                // The click is reported as not consumed even after the selection changes, so
                // callers still run their own handling.
                return false;
            }
        }

        internal override bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double click first runs the single-click path, including the selection change.
            // Only a hit on the sort box, which consumes the click, skips the base double-click
            // handling.
            if (MouseClick(sender, e))
                return true;
            return base.MouseDoubleClick(sender, e);
        }
    }
}
