using System;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>
	/// Reports double clicks on a control that swallows them (e.g. a track bar): two mouse-downs
	/// within the system double-click time and area count as one double click.
	/// </summary>
	public class DoubleClickHelper<T> : IDisposable where T : Control
	{
		private DateTime lastDown = DateTime.MinValue;
		private System.Drawing.Point lastLocation;

		public DoubleClickHelper(T member)
		{
			Member = member;
			Member.MouseDown += Member_MouseDown;
		}

		public T Member { get; private set; }

		public event EventHandler<MouseEventArgs> DoubleClick;

		private void Member_MouseDown(object sender, MouseEventArgs e)
		{
			var now = DateTime.Now;
			var size = SystemInformation.DoubleClickSize;
			bool near = Math.Abs(e.X - lastLocation.X) <= size.Width && Math.Abs(e.Y - lastLocation.Y) <= size.Height;
			if (near && (now - lastDown).TotalMilliseconds <= SystemInformation.DoubleClickTime) {
				lastDown = DateTime.MinValue;
				DoubleClick?.Invoke(Member, e);
				return;
			}
			lastDown = now;
			lastLocation = e.Location;
		}

		public void Dispose()
		{
			if (Member != null)
				Member.MouseDown -= Member_MouseDown;
		}
	}
}
