/*
 * Lays items out row by row in a grid Columns cells across and Rows cells down, shifted in whole
 * rows by the scroll bar's value. Mouse input becomes selections of items or overlays. A change of
 * either collection rehooks property handlers, recomputes the scroll range and repaints, while a
 * single item change repaints only that item's cell. CellBounds and IndexAt convert between item
 * index and position using the same cell size and scroll value, and painting, hit testing and the
 * overlay bands all rely on them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Lumos.GUI.ChannelOverview
{
    /// <summary>
    /// Shows items (for example DMX channels) as a grid of Columns x Rows cells, scrolled by rows,
    /// with overlays as bands over runs of items. Click selects an item, Ctrl+click toggles it,
    /// Shift+click or dragging selects a range; clicking a band selects its items if
    /// AutoSelectItemsOnOverlaySelection is set.
    /// </summary>
    public class PatchMatrixControl : Control
    {
        /// <summary>
        /// Height in pixels of the band an overlay draws at the top of each covered cell, and of
        /// the area where a click hits the overlay instead of the item.
        /// </summary>
        private const int OVERLAY_HEIGHT = 16;

        private readonly VScrollBar scrollBar;
        private int columns = 1;
        private int rows = 1;
        /// <summary>
        /// Item where the last plain or Ctrl click started a selection. It is -1 until then, which
        /// makes a Shift+click act as a plain click.
        /// </summary>
        private int anchor = -1;

        public PatchMatrixControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            Items = new MatrixItemCollection();
            Overlays = new MatrixOverlayCollection();
            // Handlers are removed before they are added, so an item or overlay that stays through
            // many Changed events is hooked only once.
            Items.Changed += (s, e) => { HookItems(); UpdateScrollBar(); Invalidate(); };
            Overlays.Changed += (s, e) =>
            {
                foreach (MatrixItemOverlay o in Overlays)
                {
                    o.PropertyChanged -= Overlay_PropertyChanged;
                    o.PropertyChanged += Overlay_PropertyChanged;
                }
                Invalidate();
            };
            // Docked on the right; CellSize subtracts its width, so cells never lie under it.
            scrollBar = new VScrollBar { Dock = DockStyle.Right, Minimum = 0 };
            scrollBar.ValueChanged += (s, e) => Invalidate();
            Controls.Add(scrollBar);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MatrixItemCollection Items { get; private set; }

        public MatrixOverlayCollection Overlays { get; private set; }

        /// <summary>Overlays may be dragged to other items (not supported: they stay where they are).</summary>
        public bool AllowOverlayMovement { get; set; }

        public bool AutoSelectItemsOnOverlaySelection { get; set; }

        public int Columns
        {
            get { return columns; }
            set
            {
                // Clamped to at least one, as are Rows, which keeps every division by columns and
                // rows in this class from dividing by zero.
                value = Math.Max(1, value);
                if (columns == value) return;
                columns = value;
                UpdateScrollBar();
                Invalidate();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Columns"));
            }
        }

        /// <summary>The rows shown at a time.</summary>
        public int Rows
        {
            get { return rows; }
            set
            {
                value = Math.Max(1, value);
                if (rows == value) return;
                rows = value;
                UpdateScrollBar();
                Invalidate();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rows"));
            }
        }

        private int TotalRows
        {
            // Rounds up: 512 items in 16 columns give 32 rows, 513 give 33, and no items give 0.
            get { return (Items.Count + columns - 1) / columns; }
        }

        private void HookItems()
        {
            foreach (MatrixItem item in Items)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Overlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Invalidate();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the cell of the changed item is repainted. An item scrolled out of view, or no
            // longer in Items, gives an empty rectangle and nothing is invalidated.
            int index = Items.IndexOf((MatrixItem)sender);
            Rectangle r = CellBounds(index);
            if (!r.IsEmpty)
                Invalidate(r);
        }

        private void UpdateScrollBar()
        {
            // With Maximum at TotalRows - 1 and LargeChange at Rows, the user can scroll the first
            // visible row only up to TotalRows - Rows: 32 rows with 8 shown allow first rows 0 to
            // 24. A value beyond that, left over after items were removed or Rows grew, is pulled
            // back.
            int max = Math.Max(0, TotalRows - 1);
            scrollBar.LargeChange = rows;
            scrollBar.Maximum = max;
            scrollBar.Enabled = TotalRows > rows;
            if (scrollBar.Value > Math.Max(0, TotalRows - rows))
                scrollBar.Value = Math.Max(0, TotalRows - rows);
        }

        private Size CellSize
        {
            get
            {
                // Integer division: the pixels left over after dividing among the columns and rows
                // stay empty on the right and at the bottom.
                int width = Math.Max(1, (ClientSize.Width - scrollBar.Width) / columns);
                int height = Math.Max(1, ClientSize.Height / rows);
                return new Size(width, height);
            }
        }

        /// <summary>Bounds of the item's cell; empty if it is scrolled out of view.</summary>
        public Rectangle CellBounds(int index)
        {
            if (index < 0 || index >= Items.Count)
                return Rectangle.Empty;
            // The row counts from the first visible row. With 16 columns and scroll value 2, item
            // 40 lands in row 40 / 16 - 2 = 0, at column 8.
            int row = index / columns - scrollBar.Value;
            if (row < 0 || row >= rows)
                return Rectangle.Empty;
            Size size = CellSize;
            return new Rectangle((index % columns) * size.Width, row * size.Height, size.Width, size.Height);
        }

        /// <summary>The index of the item at the point; -1 if none.</summary>
        public int IndexAt(Point p)
        {
            Size size = CellSize;
            if (p.X < 0 || p.Y < 0 || p.X >= size.Width * columns)
                return -1;
            // Inverse of CellBounds. With cells 30 wide and 20 high, 16 columns and scroll value
            // 2, the point (95, 45) gives (45 / 20 + 2) * 16 + 95 / 30 = 67.
            int index = (p.Y / size.Height + scrollBar.Value) * columns + p.X / size.Width;
            return index < Items.Count ? index : -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            // Only the rows in view are drawn, and of those only the cells touching the clip
            // rectangle.
            int first = scrollBar.Value * columns;
            int last = Math.Min(Items.Count, first + rows * columns);
            for (int i = first; i < last; i++)
            {
                Rectangle r = CellBounds(i);
                if (r.IntersectsWith(e.ClipRectangle))
                    Items[i].Draw(e.Graphics, r, Font);
            }
            // Overlays are drawn after all items, so their bands lie over the top of the cells.
            // The list is copied before drawing.
            foreach (MatrixItemOverlay overlay in Overlays.ToList())
                DrawOverlay(e.Graphics, overlay, first, last);
        }

        private void DrawOverlay(Graphics g, MatrixItemOverlay overlay, int first, int last)
        {
            // The band is limited to the visible items, so a band whose first item is scrolled
            // away shows no text.
            int from = Math.Max(first, overlay.StartIndex), to = Math.Min(last, overlay.StartIndex + overlay.Count);
            Color back = overlay.IsSelected ? overlay.Theme.SelectedBackColor : overlay.Theme.DeviceBackColor;
            using (var brush = new SolidBrush(back))
            using (var textBrush = new SolidBrush(overlay.Theme.DeviceForeColor))
            using (var pen = new Pen(overlay.Theme.OutlineColor))
            {
                for (int i = from; i < to; i++)
                {
                    Rectangle cell = CellBounds(i);
                    var band = new Rectangle(cell.X, cell.Y, cell.Width, Math.Min(OVERLAY_HEIGHT, cell.Height));
                    g.FillRectangle(brush, band);
                    g.DrawLine(pen, band.Left, band.Bottom, band.Right, band.Bottom);
                    // A left edge marks where the band begins and where it carries on at the start
                    // of a new row.
                    if (i == overlay.StartIndex || i % columns == 0)
                    {
                        g.DrawLine(pen, band.Left, band.Top, band.Left, band.Bottom);
                        // The text may run on over the band's following visible cells and is cut
                        // with an ellipsis.
                        if (i == overlay.StartIndex && !string.IsNullOrEmpty(overlay.Text))
                            g.DrawString(overlay.Text, Font, textBrush, new RectangleF(band.X + 2, band.Y + 1, Math.Max(1, (to - i) * cell.Width - 4), band.Height), new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter });
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Takes focus on any button; only left clicks go further.
            Focus();
            if (e.Button != MouseButtons.Left)
                return;
            int index = IndexAt(e.Location);
            if (index < 0)
                return;

            // Where overlays overlap, the first in the collection wins.
            MatrixItemOverlay overlay = Overlays.FirstOrDefault(o => o.Covers(index));
            Rectangle cell = CellBounds(index);
            // A click in the top OVERLAY_HEIGHT pixels of a covered cell selects that overlay
            // alone and, when AutoSelectItemsOnOverlaySelection is set, exactly its items.
            if (overlay != null && e.Y < cell.Top + OVERLAY_HEIGHT)
            {
                foreach (MatrixItemOverlay o in Overlays)
                    o.IsSelected = o == overlay;
                if (AutoSelectItemsOnOverlaySelection)
                    for (int i = 0; i < Items.Count; i++)
                        Items[i].IsSelected = overlay.Covers(i);
                // Overlay selection raises no event, so the control repaints itself here.
                Invalidate();
                return;
            }

            // Ctrl toggles one item and leaves the others alone, Shift selects from the anchor,
            // and a plain click selects only this item and makes it the new anchor.
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                Items[index].IsSelected = !Items[index].IsSelected;
                anchor = index;
            }
            else if ((ModifierKeys & Keys.Shift) == Keys.Shift && anchor >= 0)
                SelectRange(anchor, index);
            else
            {
                anchor = index;
                SelectRange(index, index);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Dragging with the left button held extends the selection from the anchor to the item
            // under the pointer.
            if (e.Button != MouseButtons.Left || anchor < 0)
                return;
            int index = IndexAt(e.Location);
            if (index >= 0)
                SelectRange(anchor, index);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event scrolls one row whatever its delta, upward for a positive delta,
            // clamped to the same range as the scroll bar. The scroll bar's ValueChanged then
            // repaints.
            int value = scrollBar.Value - Math.Sign(e.Delta);
            scrollBar.Value = Math.Max(0, Math.Min(Math.Max(0, TotalRows - rows), value));
        }

        /// <summary>Selects the items from one index to the other (both included), deselects the others.</summary>
        private void SelectRange(int from, int to)
        {
            // The two ends may come in either order. Every item is set, but only those whose state
            // changes raise PropertyChanged and get their cell repainted.
            int a = Math.Min(from, to), b = Math.Max(from, to);
            for (int i = 0; i < Items.Count; i++)
                Items[i].IsSelected = i >= a && i <= b;
        }
    }
}
