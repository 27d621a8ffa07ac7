using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LumosControls.Controls
{
	/// <summary>
	/// A drop-down list of items shown by name and number; <see cref="Value"/> is the ID of the
	/// selected item. Selecting an item raises <see cref="ValuesChanged"/>; a double click or Enter
	/// also closes the drop-down.
	/// </summary>
	public class NameNumberIDEditorControl : UserControl
	{
		private readonly ListView list = new ListView {
			Dock = DockStyle.Fill,
			View = View.Details,
			FullRowSelect = true,
			MultiSelect = false,
			HideSelection = false,
			HeaderStyle = ColumnHeaderStyle.Nonclickable
		};
		private readonly IWindowsFormsEditorService service;

		public NameNumberIDEditorControl(IWindowsFormsEditorService service, string[] names, string[] ids, string[] numbers)
		{
			this.service = service;
			Size = new Size(250, 200);
			list.Columns.Add("Number", 60);
			list.Columns.Add("Name", 170);
			for (int i = 0; i < ids.Length; i++)
				list.Items.Add(new ListViewItem(new[] { i < numbers.Length ? numbers[i] : string.Empty, i < names.Length ? names[i] : string.Empty }) { Tag = ids[i] });
			Controls.Add(list);
			list.SelectedIndexChanged += (s, e) => {
				if (list.SelectedItems.Count > 0)
					ValuesChanged?.Invoke(this, EventArgs.Empty);
			};
			list.DoubleClick += (s, e) => Close();
			list.KeyDown += (s, e) => {
				if (e.KeyCode == Keys.Enter)
					Close();
			};
		}

		public event EventHandler ValuesChanged;

		/// <summary>The ID of the selected item; setting it (an ID, name or number) selects that item.</summary>
		public object Value
		{
			get { return list.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag : null; }
			set
			{
				string text = value?.ToString();
				var item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => Equals(i.Tag, text))
					?? list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[1].Text == text || i.SubItems[0].Text == text);
				list.SelectedItems.Clear();
				if (item != null) {
					item.Selected = true;
					item.EnsureVisible();
				}
			}
		}

		private void Close()
		{
			service?.CloseDropDown();
		}
	}
}
