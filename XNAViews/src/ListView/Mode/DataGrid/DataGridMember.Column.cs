/*
 * A data grid column. Its constructor creates one cell for each existing row and registers that
 * cell with both the row and this column, and its ColumnHeaderCell is created on first access. The
 * preferred width comes from the header and the cells, and Update tells the owner to rebuild
 * vertices and child bounds when that width differs from the current bounds. A WinForms timer and
 * Application.Idle both drive Tick, which invalidates the column's bounds and, when value
 * expansion is on, the last expansion rectangle. Update switches this animation off again.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class Column : DataGridCellParent
    {
        HeaderCell headerCell;
        internal int X = 0;

        public override ReadOnlyCollection<Cell> Cells
        {
            get
            {
                // Cells are returned in row order, skipping disposed cells that Update has not
                // pruned yet. Each access builds a new read-only list.
                return CellsInternal.OrderBy(c => c.RowIndex).Where(c => !c.IsDisposed).ToList().AsReadOnly();
            }
        }

        public Type CellValueType
        {
            get
            {
                // The type comes from the first cell, in row order, that has a non-null Value. The
                // result is null when the column has no cells or every Value is null.
                Cell cell = Cells.Where(c => c.Value != null).FirstOrDefault();
                if (cell == null)
                    return null;
                return cell.Value.Value.GetType();
            }
        }

        public int PreferedWidth
        {
            get
            {
                // DefaultIfEmpty(0) keeps Max from throwing on a column with no cells. For
                // example, a header wanting 60 and cells wanting 45 and 80 gives 80.
                return Math.Max(HeaderCell.PreferedWidth, Cells.Select(cell => cell.PreferedWidth).DefaultIfEmpty(0).Max());
            }
        }

        public int MinWidth { get; set; }

        private System.Windows.Forms.Timer animationInvalidationtimer { get; set; }

        public bool animationTimerEnabled = false;

        public bool AnimationTimerEnabled
        {
            get => animationTimerEnabled;
            set
            {
                if (animationTimerEnabled == value)
                    return;
                animationTimerEnabled = value;
                // Both handlers are stopped and detached before any re-attach, so the timer and
                // Idle each hold at most one Tick subscription.
                animationInvalidationtimer.Stop();
                animationInvalidationtimer.Tick -= Tick;
                Application.Idle -= Tick;
                if (value)
                {
                    animationInvalidationtimer.Tick += Tick;
                    Application.Idle += Tick;
                    animationInvalidationtimer.Start();
                }                
            }
        }

        public override HeaderCell HeaderCell
        {
            get
            {
                if (headerCell == null)
                    this.headerCell = new ColumnHeaderCell(this);
                return headerCell;
            }
        }

        public string HeaderText
        {
            get
            {
                // Text exists only when the header value is a StringWrapper; any other value reads
                // as empty.
                if (HeaderCell.Value is StringWrapper)
                    return HeaderCell.Value.DrawString;
                else
                    return String.Empty;
            }
            set
            {
                // A value that is not a StringWrapper is replaced; an existing wrapper is updated
                // in place instead.
                if (!(HeaderCell.Value is StringWrapper))
                    HeaderCell.Value = new StringWrapper(value);
                else
                    ((StringWrapper)HeaderCell.Value).Value= value;
            }
        }

        public override int Index
        {
            get
            {
                return Owner.ColumnsInternal.IndexOf(this);
            }
        }

        public override bool SizeCanBeUpdated
        {
            get
            {
                // PreferedWidth is recomputed over every cell on each call.
                return PreferedWidth != Bounds.Width;
            }
        }

        public Column(DataGridMode owner) : base(owner)
        {
            MinWidth = 40;
            // Only rows present at construction get a cell, and each new cell is added to both the
            // row and this column.
            Owner.RowsInternal.ToList().ForEach(
                delegate (Row row)
                {
                    Cell cell = new Cell(row, this);
                    row.AddCell(cell);
                    AddCell(cell);
                });
            animationInvalidationtimer = new System.Windows.Forms.Timer();
            // An interval of 33 ms gives roughly 30 ticks per second while the animation is
            // enabled.
            animationInvalidationtimer.Interval = 33;
        }

        public override void Dispose()
        {
            // Disabling first detaches Tick from the static Application.Idle event, which would
            // otherwise keep a reference to this column.
            AnimationTimerEnabled = false;
            animationInvalidationtimer.Dispose();
            base.Dispose();
        }

        ~Column()
        {
            // The null check covers a finalizer that runs on an object whose constructor did not
            // reach the timer creation.
            if (animationInvalidationtimer != null)
                animationInvalidationtimer.Tick -= Tick;
            Application.Idle -= Tick;
        }

        private void Tick(object sender, EventArgs e)
        {
            Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(Bounds));
            if (Owner?.LastExpansionRectangle != null && Owner.IsValueExpansionEnabled)
                Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(Owner.LastExpansionRectangle));
        }

        protected override void Update()
        {
            if (PreferedWidth != Bounds.Width)
                Owner.needUpdateVertices = Owner.needUpdateChildBounds = true;
            // Every update turns the animation off, so whatever turns it on must do so again after
            // each update.
            AnimationTimerEnabled = false;
        }
    }
}
