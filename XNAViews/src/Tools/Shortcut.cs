using System;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.Tools
{
	/// <summary>
	/// An action run while a combination of keys is held on a view: pressed when all keys are down, released when one goes up.
	/// </summary>
	public class Shortcut
	{
		private readonly Action pressed;
		private readonly Action released;

		public Shortcut(Action pressed, params Keys[] keys) : this(pressed, null, keys)
		{
		}

		public Shortcut(Action pressed, Action released, params Keys[] keys)
		{
			if (keys == null || keys.Length == 0)
				throw new ArgumentException("A shortcut needs at least one key.", nameof(keys));
			this.pressed = pressed;
			this.released = released;
			Keys = keys;
		}

		public Keys[] Keys { get; private set; }

		internal void Press()
		{
			pressed?.Invoke();
		}

		internal void Release()
		{
			released?.Invoke();
		}
	}
}
