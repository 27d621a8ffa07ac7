/*
 * Base for data grid rows and columns. It keeps the list of cells that belong to one row or
 * column, along with its bounds, name and docking flag, and leaves the header cell, the index and
 * the resize check to subclasses. Update drops cells that report IsDisposed, and Dispose disposes
 * every held cell before the base disposal.
 */
using System.Linq;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public abstract class DataGridCellParent : DataGridMember
    {
        public abstract HeaderCell HeaderCell { get; }
        public abstract bool SizeCanBeUpdated { get; }
        public abstract System.Collections.ObjectModel.ReadOnlyCollection<Cell> Cells { get; }
        public abstract int Index { get; }

        public Microsoft.Xna.Framework.Rectangle Bounds { get; internal set; }
        public virtual string Name { get; set; }
        protected System.Collections.Generic.List<Cell> CellsInternal { get { return cells; } }
        public bool IsDocked { get; set; }

        private System.Collections.Generic.List<Cell> cells = new System.Collections.Generic.List<Cell>();

        public DataGridCellParent(DataGridMode owner) : base(owner)
        {
        }

        /// <summary>
        /// There is no duplicate check, so adding a cell twice stores it twice, and RemoveCell
        /// takes out one occurrence per call.
        /// </summary>
        public void AddCell(Cell cell)
        {
            cells.Add(cell);
        }

        void RemoveCell(Cell cell)
        {
            if (cell == null)
                return;
            if (cells.Contains(cell))
                cells.Remove(cell);
        }

        protected override void Update()
        {
            // The loop runs over a ToList copy because RemoveCell changes the list, and
            // List.ForEach throws if its list is modified during the walk.
            cells.ToList().ForEach(delegate (Cell c)
            {
                if (c.IsDisposed)
                    RemoveCell(c);
            });
        }

        public override void Dispose()
        {
            cells.ForEach(delegate (Cell c) { c.Dispose(); });
            base.Dispose();
        }
    }
}
