using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LumosControls
{
	/// <summary>Small helpers for WinForms controls and menus.</summary>
	public static class ControlTools
	{
		/// <summary>Checks <paramref name="item"/> and unchecks its sibling menu items (radio-like menus).</summary>
		public static void CheckOnlyThisItem(ToolStripMenuItem item)
		{
			if (item == null)
				return;
			var owner = item.Owner;
			if (owner != null)
				foreach (ToolStripItem sibling in owner.Items)
					if (sibling is ToolStripMenuItem other && other != item)
						other.Checked = false;
			item.Checked = true;
		}

		/// <summary>Runs <paramref name="action"/> on the control's UI thread and waits for it.</summary>
		public static void Invoke(Control control, Action action)
		{
			if (control.InvokeRequired)
				control.Invoke(action);
			else
				action();
		}

		/// <summary>Queues <paramref name="action"/> on the control's UI thread; the task completes when it has run.</summary>
		public static Task BeginInvoke(Control control, Action action)
		{
			var done = new TaskCompletionSource<object>();
			control.BeginInvoke(new Action(() => {
				try {
					action();
					done.SetResult(null);
				} catch (Exception ex) {
					done.SetException(ex);
				}
			}));
			return done.Task;
		}

		/// <summary>The text a menu shows for a shortcut key, e.g. "Ctrl" or "Del"; a modifier alone is named without a key ("Ctrl", not "Ctrl+None").</summary>
		public static string GetShortcutKeyString(Keys keys)
		{
			return keysConverter.ConvertToString(keys).Replace("+None", string.Empty);
		}

		private static readonly KeysConverter keysConverter = new KeysConverter();

		/// <summary>Deletes the selected text of a text box, as the Delete key does.</summary>
		public static void RemoveSelectedText(TextBoxBase textBox)
		{
			if (textBox == null || textBox.SelectionLength == 0)
				return;
			int start = textBox.SelectionStart;
			textBox.Text = textBox.Text.Remove(start, textBox.SelectionLength);
			textBox.SelectionStart = start;
		}
	}
}
