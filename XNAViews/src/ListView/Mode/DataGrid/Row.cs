/*
 * One row of a data grid: it owns one cell per column and gets its height, header and index from
 * those cells and from its owning grid.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.ObjectModel;
using System.Linq;
namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    /// <summary>
    /// Represents a row in a grid.
    /// </summary>
    public class Row : DataGridCellParent
    {
        private HeaderCell headerCell;

        /// <summary>
        /// Gets a collection of cells contains in the row.
        /// </summary>
        public override ReadOnlyCollection<Cell> Cells
        {
            get
            {
                // Hides disposed cells and sorts by column index, so the order matches the columns
                // whatever order the cells were added in.
                return this.CellsInternal
                    .OrderBy(c => c.ColumnIndex)
                    .Where(c => !c.IsDisposed).ToList().AsReadOnly();
            }
        }

        public int PreferedHeight
        {
            // The tallest cell's preferred height. MinHeight is used only when there are no cells;
            // it is not a lower bound. Cells wanting 12 and 30 give 30.
            get { return this.Cells.Select(cell => cell.PreferedHeight).DefaultIfEmpty(this.MinHeight).Max(); }
        }

        public int MinHeight
        {
            get;
            set;
        }

        public override HeaderCell HeaderCell
        {
            get
            {
                // The row header cell is created on first access and then reused.
                if (this.headerCell == null)
                    this.headerCell = new RowHeaderCell(this);
                return this.headerCell;
            }
        }
        public override int Index
        {
            get
            {
                return this.Owner.RowsInternal.IndexOf(this);
            }
        }

        public override bool SizeCanBeUpdated
        {
            get
            {
                // True whenever the preferred height differs from the height the row has now.
                return (this.PreferedHeight != this.Bounds.Height);
            }
        }

        public Row(DataGridMode owner)
             : base(owner)
        {
            this.MinHeight = 18;
            // Each cell is registered in both the row and its column, so either side can find it.
            this.Owner.ColumnsInternal.ToList().ForEach(column =>
            {
                Cell cell = new Cell(this, column);
                this.AddCell(cell);
                column.AddCell(cell);
            });
        }

        protected override void Update()
        {
        }
    }
}
