using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows
{
	/// <summary>
	/// A dialog that lets the user pick one of the given items (shown by their text); OK is only
	/// possible with an item chosen, and a double-click chooses at once.
	/// </summary>
	public class ItemSelectForm : LumosForm
	{
		private readonly ListBox lstItems;
		private readonly Button bOk;

		public ItemSelectForm(string title, IEnumerable items)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.Sizable;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 280);

			lstItems = new ListBox { Location = new Point(12, 12), Size = new Size(276, 222), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, IntegralHeight = false };
			bOk = new Button { Location = new Point(132, 244), Size = new Size(75, 25), DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Text = T._("OK"), Enabled = false };
			var bCancel = new Button { Location = new Point(213, 244), Size = new Size(75, 25), DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Text = T._("Cancel") };
			Controls.AddRange(new Control[] { lstItems, bOk, bCancel });
			AcceptButton = bOk;
			CancelButton = bCancel;

			if (items != null)
				foreach (object item in items)
					lstItems.Items.Add(item);
			if (lstItems.Items.Count > 0)
				lstItems.SelectedIndex = 0;
			bOk.Enabled = lstItems.SelectedItem != null;

			lstItems.SelectedIndexChanged += (s, e) => bOk.Enabled = lstItems.SelectedItem != null;
			lstItems.DoubleClick += (s, e) =>
			{
				if (lstItems.SelectedItem != null)
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			};
		}

		public object SelectedItem
		{
			get { return lstItems.SelectedItem; }
		}
	}
}
