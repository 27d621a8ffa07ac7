using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed tab control; BeginUpdate/EndUpdate hold back layout and drawing while many pages change.</summary>
	public class LumosTabControl : TabControl
	{
		private int updateDepth;

		public void BeginUpdate()
		{
			if (updateDepth++ == 0)
				SuspendLayout();
		}

		public void EndUpdate()
		{
			if (updateDepth == 0)
				return;
			if (--updateDepth == 0) {
				ResumeLayout(true);
				Invalidate();
			}
		}
	}
}
