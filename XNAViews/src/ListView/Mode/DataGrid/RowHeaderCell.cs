/*
 * A row header cell whose unconsumed left click clears selection on every column and every other
 * row, then selects its own row. The click is still reported as not consumed.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class RowHeaderCell : HeaderCell
    {
        internal RowHeaderCell(Row ownerRow) : base(ownerRow)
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

                    // The ToList copies let ForEach run over snapshots while the selection state
                    // changes.
                    Owner.ColumnsInternal.ToList().ForEach(delegate (Column c) { c.Unselect(false); });
                    Owner.RowsInternal.ToList().ForEach(delegate (Row r) { if (r != OwnerRow) r.Unselect(false); });
                    OwnerRow.Select(true);
                }
                return false;
            }
        }

        internal override bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double click runs the click selection first and reaches the base double-click
            // handling only when that click was not consumed.
            if (MouseClick(sender, e))
                return true;
            return base.MouseDoubleClick(sender, e);
        }
    }
}
