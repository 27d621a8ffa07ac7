/*
 * Adds three things to the tab control: a nesting update guard, reordering tabs by dragging them
 * with the left button, and a coloured line under the tab of each LumosTabPage that has an
 * UnderlignColor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed tab control; BeginUpdate/EndUpdate hold back layout and drawing while many pages change.</summary>
	public class LumosTabControl : TabControl
	{
		private int updateDepth;
		private TabPage draggedPage;

		/// <summary>Raised after the user dragged a tab to another position.</summary>
		public event EventHandler TabsReorder;

		public void BeginUpdate()
		{
			// Only the outermost BeginUpdate suspends layout, and each call must be matched by an
			// EndUpdate.
			if (updateDepth++ == 0)
				SuspendLayout();
		}

		public void EndUpdate()
		{
			// Unmatched EndUpdate calls are ignored, so the depth never goes below zero.
			if (updateDepth == 0)
				return;
			if (--updateDepth == 0) {
				ResumeLayout(true);
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			draggedPage = e.Button == MouseButtons.Left ? PageAt(e.Location) : null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			TabPage target = PageAt(e.Location);
			if (draggedPage == null || e.Button != MouseButtons.Left || target == null || target == draggedPage)
				return;
			// The dragged page takes the target's index. Dragging A over C in [A, B, C] removes A,
			// giving [B, C], and inserts it at 2, giving [B, C, A]. The page stays selected, and
			// TabsReorder fires on every step.
			int to = TabPages.IndexOf(target);
			TabPages.Remove(draggedPage);
			TabPages.Insert(to, draggedPage);
			SelectedTab = draggedPage;
			TabsReorder?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			draggedPage = null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			for (int i = 0; i < TabPages.Count; i++)
			{
				var page = TabPages[i] as LumosTabPage;
				if (page == null || page.UnderlignColor.IsEmpty)
					continue;
				Rectangle tab = GetTabRect(i);
				using (var pen = new Pen(page.UnderlignColor, 2))
					e.Graphics.DrawLine(pen, tab.Left + 2, tab.Bottom - 2, tab.Right - 2, tab.Bottom - 2);
			}
		}

		private TabPage PageAt(Point location)
		{
			for (int i = 0; i < TabPages.Count; i++)
				if (GetTabRect(i).Contains(location))
					return TabPages[i];
			return null;
		}
	}
}
