// Stand-in for VisualHint SmartPropertyGrid: the controls the grid puts over a value to edit it in
// place (text box, drop-down list, UITypeEditor field) and the editor context/service it hands to
// a UITypeEditor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VisualHint.SmartPropertyGrid
{
	/// <summary>What every in-place control knows: the grid and the value it edits.</summary>
	internal interface IInPlaceControl
	{
		PropertyValue EditedValue { get; }
		void Bind(PropertyGrid grid, PropertyValue value);
	}

	/// <summary>Edits a value as text: Enter or leaving the box commits, Escape restores.</summary>
	public class PropInPlaceTextbox : TextBox, IInPlaceControl
	{
		private PropertyGrid grid;
		// the text the box was given or last committed: leaving the box commits a text typed since, not one the value changed away from
		private string shown;

		public PropInPlaceTextbox()
		{
			BorderStyle = BorderStyle.None;
		}

		public PropertyValue EditedValue { get; private set; }

		public PropertyEnumerator OwnerPropertyEnumerator
		{
			get { return EditedValue == null ? null : PropertyEnumerator.On(EditedValue.Owner); }
		}

		void IInPlaceControl.Bind(PropertyGrid grid, PropertyValue value)
		{
			this.grid = grid;
			EditedValue = value;
			Show(value.DisplayString);
			ReadOnly = value.ReadOnly;
		}

		/// <summary>Commits the text; false if it was refused.</summary>
		public bool CommitChanges(bool force)
		{
			if (EditedValue == null || EditedValue.ReadOnly) return false;
			if (!force && Text == shown) return true;
			if (!grid.CommitText(EditedValue, Text)) return false;
			shown = Text;
			return true;
		}

		internal void Show(string text)
		{
			Text = shown = text;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				if (CommitChanges(true)) SelectAll();
				e.Handled = e.SuppressKeyPress = true;
			}
			else if (e.KeyCode == Keys.Escape && EditedValue != null)
			{
				grid.CancelEdit(EditedValue);
				Show(EditedValue.DisplayString);
				SelectAll();
				e.Handled = e.SuppressKeyPress = true;
			}
			base.OnKeyDown(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			CommitChanges(false);
			base.OnLeave(e);
		}
	}

	/// <summary>Picks one of the standard values of a value from a drop-down list.</summary>
	public class PropInPlaceList : ComboBox, IInPlaceControl
	{
		private PropertyGrid grid;
		private List<KeyValuePair<object, string>> values;
		private bool filling;

		public PropInPlaceList()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			FlatStyle = FlatStyle.Flat;
		}

		/// <summary>When true every change of the selection is committed at once, also while the
		/// list is scrolled with the keyboard; otherwise only the user's final choice is.</summary>
		public bool RealtimeChange { get; set; }

		public PropertyValue EditedValue { get; private set; }

		public PropertyEnumerator OwnerPropertyEnumerator
		{
			get { return EditedValue == null ? null : PropertyEnumerator.On(EditedValue.Owner); }
		}

		void IInPlaceControl.Bind(PropertyGrid grid, PropertyValue value)
		{
			this.grid = grid;
			EditedValue = value;
			filling = true;
			try
			{
				RealtimeChange = false;
				values = value.StandardValues() ?? new List<KeyValuePair<object, string>>();
				Items.Clear();
				object current = value.GetValue();
				int selected = -1;
				for (int i = 0; i < values.Count; i++)
				{
					Items.Add(values[i].Value);
					if (Equals(values[i].Key, current)) selected = i;
				}
				SelectedIndex = selected;
				Enabled = !value.ReadOnly;
			}
			finally
			{
				filling = false;
			}
		}

		private void Commit()
		{
			if (filling || EditedValue == null || SelectedIndex < 0) return;
			object chosen = values[SelectedIndex].Key;
			if (!Equals(chosen, EditedValue.GetValue())) grid.CommitValue(EditedValue, chosen);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (RealtimeChange) Commit();
		}

		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
			base.OnSelectionChangeCommitted(e);
			Commit();
		}

		/// <summary>Enter takes the entry chosen with the keyboard (typed or scrolled to).</summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) Commit();
			base.OnKeyDown(e);
		}
	}

	/// <summary>A text field with a button that opens the value's UITypeEditor (drop-down or
	/// modal). The button is painted by the grid's draw manager.</summary>
	public class PropInPlaceUITypeEditor : UserControl, IInPlaceControl
	{
		private readonly PropInPlaceTextbox textBox = new PropInPlaceTextbox();
		private PropertyGrid grid;
		private UITypeEditorEditStyle style;
		private bool pressed;

		public PropInPlaceUITypeEditor()
		{
			textBox.Location = new Point(2, 2);
			Controls.Add(textBox);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		public PropertyValue EditedValue { get; private set; }

		public PropertyEnumerator OwnerPropertyEnumerator
		{
			get { return EditedValue == null ? null : PropertyEnumerator.On(EditedValue.Owner); }
		}

		public override string Text
		{
			get { return textBox.Text; }
			set { textBox.Show(value); }
		}

		void IInPlaceControl.Bind(PropertyGrid grid, PropertyValue value)
		{
			this.grid = grid;
			EditedValue = value;
			((IInPlaceControl)textBox).Bind(grid, value);
			// Text is typed in only where the value can be read back from text.
			textBox.ReadOnly = value.ReadOnly || !value.Converter.CanConvertFrom(value.Context, typeof(string));
			style = value.Editor != null ? value.Editor.GetEditStyle(value.Context) : UITypeEditorEditStyle.None;
			BackColor = grid.PropertyValueBackColor;
			textBox.BackColor = BackColor;
			textBox.ForeColor = grid.GridForeColor;
			OnResize(EventArgs.Empty);
			Invalidate();
		}

		/// <summary>Commits the text in the field through the grid's edit path.</summary>
		public bool CommitChanges(bool force)
		{
			return textBox.CommitChanges(force);
		}

		private Rectangle ButtonRect
		{
			get { return new Rectangle(ClientSize.Width - ClientSize.Height, 0, ClientSize.Height, ClientSize.Height); }
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			textBox.Width = Math.Max(0, ClientSize.Width - ClientSize.Height - 4);
			textBox.Top = Math.Max(0, (ClientSize.Height - textBox.Height) / 2);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (grid == null) return;
			if (style == UITypeEditorEditStyle.DropDown)
				grid.DrawManager.DrawDropDownButton(e.Graphics, this, true, ButtonRect, pressed, false, PropertyValue.DrawValueIn.InPlaceCtrl);
			else if (style == UITypeEditorEditStyle.Modal)
			{
				grid.DrawManager.DrawButton(e.Graphics, this, ButtonRect, pressed, false, PropertyValue.DrawValueIn.InPlaceCtrl);
				TextRenderer.DrawText(e.Graphics, "...", Font, ButtonRect, grid.DrawManager.GetButtonTextColor(),
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left && ButtonRect.Contains(e.Location) && EditedValue != null && !EditedValue.ReadOnly)
			{
				pressed = true;
				Invalidate();
				try { RunEditor(); }
				finally
				{
					pressed = false;
					Invalidate();
				}
			}
		}

		/// <summary>Opens the UITypeEditor and commits what it returns.</summary>
		public void RunEditor()
		{
			UITypeEditor editor = EditedValue.Editor;
			if (editor == null) return;
			var context = new PropertyTypeDescriptorContext(grid, EditedValue);
			context.EditorService = new EditorService(this);
			object result = editor.EditValue(context, context, EditedValue.GetValue());
			if (result != null && EditedValue != null) grid.CommitValue(EditedValue, result);
			if (EditedValue != null) Text = EditedValue.DisplayString;
		}

		/// <summary>Shows the editor's drop-down below the field or its dialog.</summary>
		private class EditorService : IWindowsFormsEditorService
		{
			private readonly Control owner;
			private ToolStripDropDown dropDown;

			public EditorService(Control owner)
			{
				this.owner = owner;
			}

			public void CloseDropDown()
			{
				if (dropDown != null) Dismiss(dropDown);
			}

			private static readonly System.Reflection.MethodInfo dismiss = typeof(ToolStripDropDown).GetMethod("Dismiss",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(ToolStripDropDownCloseReason) }, null);

			/// <summary>Closes the drop-down as Mono's main loop does (its internal Dismiss also takes back the keyboard capture,
			/// which Close leaves to the drop-down, disposed once closed).</summary>
			private static void Dismiss(ToolStripDropDown dropDown)
			{
				if (dismiss != null) dismiss.Invoke(dropDown, new object[] { ToolStripDropDownCloseReason.CloseCalled });
				else dropDown.Close();
			}

			public void DropDownControl(Control control)
			{
				dropDown = new ToolStripDropDown { AutoClose = true, Padding = Padding.Empty };
				var host = new ToolStripControlHost(control) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = control.Size };
				dropDown.Items.Add(host);
				dropDown.Show(owner, new Point(0, owner.Height));
				// Modal like the editor expects: returns when the drop-down closes; a click outside it closes it.
				var clickOutside = new ClickOutside(dropDown);
				Application.AddMessageFilter(clickOutside);
				while (dropDown.Visible)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Application.RemoveMessageFilter(clickOutside);
				host.Control.Parent = null;
				dropDown.Dispose();
				dropDown = null;
			}

			public DialogResult ShowDialog(Form dialog)
			{
				return dialog.ShowDialog(owner.FindForm());
			}

			/// <summary>Closes the drop-down when a mouse button goes down outside it: Mono's main loop does that for a drop-down,
			/// not Application.DoEvents, which the editor's wait runs on.</summary>
			private class ClickOutside : IMessageFilter
			{
				private readonly ToolStripDropDown dropDown;

				public ClickOutside(ToolStripDropDown dropDown)
				{
					this.dropDown = dropDown;
				}

				public bool PreFilterMessage(ref Message m)
				{
					// WM_LBUTTONDOWN, WM_RBUTTONDOWN, WM_MBUTTONDOWN
					if (m.Msg != 0x201 && m.Msg != 0x204 && m.Msg != 0x207) return false;
					for (Control c = Control.FromChildHandle(m.HWnd); c != null; c = c.Parent)
						if (c == dropDown) return false;
					Dismiss(dropDown);
					return false;
				}
			}
		}
	}

	/// <summary>The context a UITypeEditor or TypeConverter gets from the grid.</summary>
	public class PropertyTypeDescriptorContext : ITypeDescriptorContext, IServiceProvider
	{
		private readonly PropertyValue value;

		public PropertyTypeDescriptorContext(PropertyGrid grid, PropertyValue value)
		{
			PropertyGrid = grid;
			this.value = value;
		}

		public PropertyGrid PropertyGrid { get; private set; }

		public PropertyEnumerator OwnerPropertyEnumerator
		{
			get { return PropertyEnumerator.On(value.Owner); }
		}

		internal IWindowsFormsEditorService EditorService { get; set; }

		public IContainer Container
		{
			get { return null; }
		}

		public object Instance
		{
			get { return value.TargetInstance; }
		}

		public PropertyDescriptor PropertyDescriptor
		{
			get { return value.Descriptor; }
		}

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IWindowsFormsEditorService)) return EditorService;
			return null;
		}

		public bool OnComponentChanging()
		{
			return true;
		}

		public void OnComponentChanged()
		{
		}
	}
}
