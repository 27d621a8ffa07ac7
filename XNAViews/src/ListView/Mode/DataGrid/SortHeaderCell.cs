/*
 * A header cell with a sort box near its right edge. Clicking the box steps this header's ESort
 * mode, resets the other column headers to None, and sets the owner's RowSorter to this header's
 * comparer or to Comparer.Empty. The comparer wraps sortDelegate, which orders two nodes by the
 * display strings of their cells in this column, or of their header cells when there is no owner
 * column, using logical comparison where digit runs compare as numbers. Other left clicks go to
 * the base and, if unhandled, select every row, column and cell together with this header.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid;
using org.symefen.lumos.XNAViews.Tools;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class SortHeaderCell : HeaderCell
    {
        Comparer comparer;
        private const byte SORTBOXSIZE = 10;
        ESort sortMode = ESort.None;

        /// <summary>
        /// The shlwapi function compares digit runs by numeric value; it is used only on Win32NT
        /// platforms.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int StrCmpLogicalW(string x, string y);

        public override int PreferedWidth
        {
            get
            {
                // The extra 20 pixels make room for the 10-pixel sort box placed 15 pixels from
                // the right edge.
                return base.PreferedWidth + 20;
            }
        }

        public ESort SortMode
        {
            get => sortMode;
            internal set
            {
                if (sortMode != value)
                {
                    sortMode = value;
                    // A mode change asks the owner to update and invalidate, so the box is redrawn
                    // with the matching technique.
                    this.Owner?.RaiseUpdate();
                    this.Owner?.Owner?.Invalidate();
                }
            }
        }

        public Rectangle SortBox { get; private set; }

        internal SortHeaderCell(Column ownerColumn) : base(ownerColumn)
        {
            SortBox = Rectangle.Empty;
            comparer = new Comparer(sortDelegate);
        }

        internal SortHeaderCell(DataGridMode owner) : base(owner)
        {
            SortBox = Rectangle.Empty;
            comparer = new Comparer(sortDelegate);
        }

        protected override void Update()
        {
            base.Update();
            int y = (Bounds.Height - SORTBOXSIZE) / 2;
            // For example, a width of 100 and a height of 20 give a sort box at (85, 5) that is 10
            // by 10, relative to the cell.
            SortBox = new Rectangle(Bounds.Width - 15, y, SORTBOXSIZE, SORTBOXSIZE);
        }

        protected override void Draw(Matrix transformMatrix)
        {
            base.Draw(transformMatrix);

            EffectTechnique currentTech = Effect.Techniques.FirstOrDefault(t =>
                string.Equals(((SortMode == ESort.None ? "Sort" : SortMode == ESort.Ascending ? "SortAscending" : "SortDescending")).ToLower(), t.Name.ToLower()));
            Effect.CurrentTechnique = currentTech ?? Effect.Techniques.First();

            if (SortBox.Width > 0 && SortBox.Height > 0)
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, Effect, transformMatrix);
                Rectangle rect = SortBox;
                rect.Offset(Bounds.X, Bounds.Y);
                SpriteBatch.Draw(SimpleTexture, rect, Owner.ForeColor);
                SpriteBatch.End();
            }
        }

        internal override bool MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (SortBox.Intersects(new Rectangle(e.X, e.Y, 1, 1)))
                {
                    // The cast relies on every column's header being a ColumnHeaderCell, which
                    // Column.HeaderCell creates.
                    Owner.Columns.ToList().ForEach(delegate (Column c)
                    {
                        if (c != OwnerColumn)
                            ((ColumnHeaderCell)c.HeaderCell).SortMode = ESort.None;
                    });
                    // The mode steps through the enum values below AscendingAndDescending in
                    // declaration order, then wraps to None, which clears the sorter. Each step
                    // through the setter raises an update.
                    SortMode++;
                    if (SortMode >= ESort.AscendingAndDescending)
                    {
                        SortMode = ESort.None;
                        Owner.RowSorter = Comparer.Empty;
                    }
                    else
                    {
                        Owner.RowSorter = comparer;
                    }
                    // Both flags are set so the owner rebuilds the row layout in the new order.
                    Owner.needUpdateVertices = Owner.needUpdateChildBounds = true;
                    return true;
                }
            }
            if (base.MouseClick(sender, e))
                return true;
            else
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Everything is selected here, and a ColumnHeaderCell override then narrows
                    // the selection after this returns.
                    Owner.RowsInternal.ToList().ForEach(delegate (Row r) { r.Select(false); });
                    Owner.ColumnsInternal.ToList().ForEach(delegate (Column c) { c.Select(false); });
                    Owner.CellsInternal.ToList().ForEach(delegate (Cell cell) { cell.Select(false); });
                    Select(true);
                }
                return false;
            }
        }

        private int sortDelegate(object l, object r)
        {
            // Once the mode is back to None, the comparer detaches itself from the owner and
            // reports the rows as equal.
            if (SortMode == ESort.None)
            {
                Owner.RowSorter = Comparer.Empty;
                return 0;
            }
            // These casts require the sorted rows to be TreeGrid nodes.
            Node a = (Node)l;
            Node b = (Node)r;

            // A header built with the DataGridMode constructor has no owner column, so rows are
            // compared by their own header cells.
            Cell cellA = OwnerColumn == null ? a.HeaderCell : a.Cells.FirstOrDefault(c => c.OwnerColumn == OwnerColumn);
            Cell cellB = OwnerColumn == null ? b.HeaderCell : b.Cells.FirstOrDefault(c => c.OwnerColumn == OwnerColumn);
            if (OwnerColumn != null)
            {
                if (OwnerColumn.IsDisposed)
                {
                    Owner.RowSorter = Comparer.Empty;
                    return 0;
                }
            }

            string pcA = (cellA.Value != null ? cellA.Value.DrawString : string.Empty);
            string pcB = (cellB.Value != null ? cellB.Value.DrawString : string.Empty);

            // The result is clamped to the range -1 to 1, and Descending negates it. For example,
            // "item2" against "item10" gives -1 with logical ordering, where an ordinal comparison
            // would give 1.
            int result = Math.Max(-1, Math.Min(1, Environment.OSVersion.Platform == PlatformID.Win32NT ? StrCmpLogicalW(pcA, pcB) : ComparerTools.CompareLogical(pcA, pcB)));
            return SortMode == ESort.Descending
                ? -result
                : result;
        }

        internal override bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (MouseClick(sender, e))
                return true;
            return base.MouseDoubleClick(sender, e);
        }

        public override void Dispose()
        {
            // The owner's RowSorter is cleared even when this header was not the one that
            // installed it.
            Owner.RowSorter = Comparer.Empty;
            base.Dispose();
        }
    }
}
