using System;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>
	/// Expands a tree node after the mouse has rested on it for <see cref="Timer.Interval"/> ms while
	/// dragging: setting <see cref="Node2Expand"/> (re)starts the wait, null stops it.
	/// </summary>
	public class ExpandTimer : Timer
	{
		private TreeNode node2Expand;

		public ExpandTimer()
		{
			Interval = 1000;
		}

		public TreeView ReferencedTree { get; set; }

		public TreeNode Node2Expand
		{
			get { return node2Expand; }
			set
			{
				if (value == node2Expand)
					return;
				Stop();
				node2Expand = value;
				if (value != null)
					Start();
			}
		}

		protected override void OnTick(EventArgs e)
		{
			Stop();
			var node = node2Expand;
			node2Expand = null;
			if (node != null && (ReferencedTree == null || node.TreeView == ReferencedTree))
				node.Expand();
			base.OnTick(e);
		}
	}
}
