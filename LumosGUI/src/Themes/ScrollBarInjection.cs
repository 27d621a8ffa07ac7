using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Lumos.GUI.Themes
{
	/// <summary>
	/// The up/down buttons of a NumericUpDown or DomainUpDown are a child control that the theme
	/// doesn't reach: this gives them the colours the theme set on the control itself. The controls
	/// found are kept (weakly), so FindAllUpDown can colour them again after a theme change.
	/// </summary>
	public sealed class ScrollBarInjection
	{
		private static readonly ScrollBarInjection instance = new ScrollBarInjection();

		private readonly List<WeakReference<UpDownBase>> _upDowns = new List<WeakReference<UpDownBase>>();

		private ScrollBarInjection()
		{
		}

		public static ScrollBarInjection getInstance()
		{
			return instance;
		}

		/// <summary>
		/// Finds the up/down controls in parent (and below it) and colours their buttons.
		/// </summary>
		public void FindUpDown(Control parent)
		{
			if (parent == null)
				return;
			List<UpDownBase> found = new List<UpDownBase>();
			Collect(parent, found);
			lock (_upDowns)
			{
				foreach (UpDownBase upDown in found)
				{
					UpDownBase known;
					if (!_upDowns.Exists(r => r.TryGetTarget(out known) && known == upDown))
						_upDowns.Add(new WeakReference<UpDownBase>(upDown));
				}
			}
			found.ForEach(Inject);
		}

		/// <summary>
		/// Colours the buttons of every up/down control found so far (and forgets the disposed ones).
		/// </summary>
		public void FindAllUpDown()
		{
			List<UpDownBase> alive = new List<UpDownBase>();
			lock (_upDowns)
			{
				_upDowns.RemoveAll(r =>
				{
					UpDownBase upDown;
					if (!r.TryGetTarget(out upDown) || upDown.IsDisposed)
						return true;
					alive.Add(upDown);
					return false;
				});
			}
			alive.ForEach(Inject);
		}

		private static void Collect(Control parent, List<UpDownBase> found)
		{
			UpDownBase upDown = parent as UpDownBase;
			if (upDown != null)
			{
				found.Add(upDown);
				return;
			}
			foreach (Control child in parent.Controls)
				Collect(child, found);
		}

		private static void Inject(UpDownBase upDown)
		{
			if (upDown.IsDisposed)
				return;
			if (upDown.InvokeRequired)
			{
				upDown.BeginInvoke(new Action<UpDownBase>(Inject), upDown);
				return;
			}
			foreach (Control part in upDown.Controls)
			{
				if (part is TextBoxBase)
					continue;
				part.BackColor = upDown.BackColor;
				part.ForeColor = upDown.ForeColor;
			}
		}
	}
}
