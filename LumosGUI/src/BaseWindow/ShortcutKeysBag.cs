/*
 * Pairs a control and its shortcut keys with a setter callback, so the keys can be cleared by
 * passing Keys.None and restored later.
 */
using System;
using System.Windows.Forms;

namespace Lumos.GUI.BaseWindow
{
	public sealed class ShortcutKeysBag
	{
		public readonly Object Control;
		public readonly Keys ShortcutKeys;
		public readonly Action<ShortcutKeysBag, Keys> Setter;

		public ShortcutKeysBag(Object control, Keys shortcutKeys, Action<ShortcutKeysBag, Keys> setter)
		{
			this.Control = control;
			this.ShortcutKeys = shortcutKeys;
			this.Setter = setter;
		}

		public void RestoreShortcutKeys()
		{
			Setter(this, ShortcutKeys);
		}
		
		public void ClearShortcutKeys()
		{
			Setter(this, Keys.None);
		}
		
		public override int GetHashCode()
		{
			// Adds three times the keys' hash, so the same control with different keys usually
			// hashes differently.
			return Control.GetHashCode() + 3 * ShortcutKeys.GetHashCode();
		}
	}
}
