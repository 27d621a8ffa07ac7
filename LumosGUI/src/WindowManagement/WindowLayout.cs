/*
 * Holds a named layout as raw bytes and raises NameChanged on every assignment to Name, even when
 * the value is unchanged.
 */
using System;

namespace Lumos.GUI.WindowManagement
{
	public class WindowLayout : IDisposable
	{
		private string _name;
		public byte[] LayoutStream { get; set; }
		public WindowLayout(string name, byte[] layout)
		{
			LayoutStream = layout;
			// This runs inside the constructor, so the event fires before any handler can be
			// attached.
			this.Name = name;
		}

		~WindowLayout()
		{
			this.Dispose();
		}
		public string Name
		{
			get { return _name; }
			set { _name = value; OnNameChanged(); }
		}
		public event EventHandler NameChanged;
		private void OnNameChanged()
		{
			if (NameChanged != null) NameChanged(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			this.NameChanged = null;
		}
	}
}
