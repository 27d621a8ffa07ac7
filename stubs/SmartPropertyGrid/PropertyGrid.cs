// Stand-in for VisualHint SmartPropertyGrid: the property grid control. It holds a tree of
// categories and properties (filled by the Append* calls or from SelectedObject through
// TypeDescriptor), paints them through its draw manager, edits the selected value in place and
// raises the grid's events through overridable On* methods. Only the members the GUI calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
	public class PropertyGrid : UserControl, ISupportInitialize
	{
		public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
		public delegate void PropertySelectedEventHandler(object sender, PropertySelectedEventArgs e);

		public enum ToolTipModes
		{
			None,
			ToolTipsOnLabels,
			ToolTipsOnValues,
			ToolTipsOnLabelsAndValues
		}

		internal readonly List<Property> Roots = new List<Property>();
		private readonly Dictionary<int, Property> byId = new Dictionary<int, Property>();
		private readonly Dictionary<string, PropertyFeel> feels = new Dictionary<string, PropertyFeel>();
		private readonly Dictionary<Type, Control> inPlaceControls = new Dictionary<Type, Control>();
		// Values whose last new value was refused; the next outcome ends the episode with a retry result.
		private readonly HashSet<PropertyValue> refused = new HashSet<PropertyValue>();
		private readonly VScrollBar scrollBar = new VScrollBar();
		private Property selected;
		private Property hovered;
		private PropertyValue editedValue;
		private object selectedObject;
		private int updateCount;
		private CustomDrawManager drawManager = new DotnetDrawManager();

		public PropertyGrid()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			foreach (var name in new[] { "button", "editunit", "edit", "list", "uieditor" })
				feels[name] = new PropertyFeel(name);
			scrollBar.Dock = DockStyle.Right;
			scrollBar.Visible = false;
			scrollBar.ValueChanged += (s, e) => { PlaceInPlaceControl(); Invalidate(); };
			Controls.Add(scrollBar);
			CommentsHeight = 50;
			PropertyVerticalMargin = 4;
			CommentsBackColor = SystemColors.Control;
			CommentsForeColor = SystemColors.ControlText;
			GridBackColor = SystemColors.Window;
			GridColor = SystemColors.Control;
			GridForeColor = SystemColors.WindowText;
			DisabledForeColor = SystemColors.GrayText;
			HighlightedTextColor = SystemColors.HighlightText;
			ReadOnlyForeColor = SystemColors.GrayText;
			PropertyLabelBackColor = SystemColors.Window;
			PropertyValueBackColor = SystemColors.Window;
			SelectedBackColor = SystemColors.Highlight;
			SelectedNotFocusedBackColor = SystemColors.ControlDark;
		}

		#region Appearance

		public Color CommentsBackColor { get; set; }
		public Color CommentsForeColor { get; set; }
		public Color GridBackColor { get; set; }
		public Color GridColor { get; set; }
		public Color GridForeColor { get; set; }
		public Color DisabledForeColor { get; set; }
		public Color HighlightedTextColor { get; set; }
		public Color ReadOnlyForeColor { get; set; }
		public Color PropertyLabelBackColor { get; set; }
		public Color PropertyValueBackColor { get; set; }
		public Color SelectedBackColor { get; set; }
		public Color SelectedNotFocusedBackColor { get; set; }
		public int PropertyVerticalMargin { get; set; }
		public bool LazyLoading { get; set; }
		/// <summary>
		/// Nothing in this stub reads ToolTipMode, so no tooltips are ever shown, unlike
		/// SmartPropertyGrid, where this mode chooses whether tooltips appear on labels, on values,
		/// on both or on neither.
		/// </summary>
		public ToolTipModes ToolTipMode { get; set; }
		public int CommentsHeight { get; set; }
		public bool CommentsVisibility { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CustomDrawManager DrawManager
		{
			get { return drawManager; }
			set
			{
				drawManager = value ?? new DotnetDrawManager();
				Invalidate(true);
			}
		}

		public PropertyFeel GetRegisteredFeel(string name)
		{
			PropertyFeel feel;
			return feels.TryGetValue(name, out feel) ? feel : null;
		}

		#endregion

		#region Content

		/// <summary>Shows the browsable properties of the object, one root category per category.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual object SelectedObject
		{
			get { return selectedObject; }
			set
			{
				selectedObject = value;
				BeginUpdate();
				try
				{
					Clear();
					if (value == null) return;
					int id = 1;
					// Categories and the properties in them in alphabetical order.
					var categories = TypeDescriptor.GetProperties(value, new Attribute[] { BrowsableAttribute.Yes }).Cast<PropertyDescriptor>()
						.GroupBy(pd => pd.Category ?? CategoryAttribute.Default.Category).OrderBy(c => c.Key, StringComparer.CurrentCulture);
					foreach (var category in categories)
					{
						PropertyEnumerator cat = AppendRootCategory(id++, category.Key);
						foreach (var pd in category.OrderBy(c => c.DisplayName, StringComparer.CurrentCulture))
							AppendProperty(cat, id++, pd.DisplayName, value, pd.Name, pd.Description);
					}
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		public PropertyEnumerator AppendRootCategory(int id, string name)
		{
			return Add(null, new Property(this, id, name) { IsCategory = true });
		}

		public PropertyEnumerator AppendSubCategory(PropertyEnumerator parent, int id, string name)
		{
			return Add(parent.Property, new Property(this, id, name) { IsCategory = true });
		}

		/// <summary>Adds a row showing property <paramref name="propertyName"/> of <paramref name="target"/>.</summary>
		public PropertyEnumerator AppendProperty(PropertyEnumerator parent, int id, string name, object target, string propertyName, string comment, params Attribute[] attributes)
		{
			var p = new Property(this, id, name) { Comment = comment };
			p.Value = PropertyValue.ForTarget(p, target, propertyName, attributes);
			ApplyFeel(p, attributes);
			return Add(parent.Property, p);
		}

		/// <summary>Adds a row whose value the grid keeps itself.</summary>
		public PropertyEnumerator AppendManagedProperty(PropertyEnumerator parent, int id, string name, Type type, object value, string comment, params Attribute[] attributes)
		{
			var p = new Property(this, id, name) { Comment = comment };
			p.Value = PropertyValue.Managed(p, type, value, attributes);
			ApplyFeel(p, attributes);
			return Add(parent.Property, p);
		}

		private void ApplyFeel(Property p, Attribute[] attributes)
		{
			var feel = (attributes ?? new Attribute[0]).OfType<PropertyFeelAttribute>().FirstOrDefault();
			if (feel != null) p.Feel = GetRegisteredFeel(feel.FeelName);
		}

		private PropertyEnumerator Add(Property parent, Property p)
		{
			p.ParentProperty = parent;
			(parent != null ? parent.ChildList : Roots).Add(p);
			byId[p.Id] = p;
			var pe = PropertyEnumerator.On(p);
			OnPropertyCreated(new PropertyCreatedEventArgs(pe));
			Changed();
			return pe;
		}

		/// <summary>The row with this id, or <see cref="RightBound"/> if there is none.</summary>
		public PropertyEnumerator FindProperty(int id)
		{
			Property p;
			return byId.TryGetValue(id, out p) ? PropertyEnumerator.On(p) : RightBound;
		}

		public void DeleteProperty(PropertyEnumerator pe)
		{
			Property p = pe == null ? null : pe.Property;
			if (p == null) return;
			Detach(p);
			(p.ParentProperty != null ? p.ParentProperty.ChildList : Roots).Remove(p);
			Changed();
		}

		public void ClearUnderProperty(PropertyEnumerator pe)
		{
			Property p = pe == null ? null : pe.Property;
			if (p == null) return;
			foreach (var child in p.ChildList.ToArray()) Detach(child);
			p.ChildList.Clear();
			Changed();
		}

		public void Clear()
		{
			foreach (var p in Roots.ToArray()) Detach(p);
			Roots.Clear();
			Changed();
		}

		/// <summary>Forgets a subtree: ids, selection, hover and editing on it.</summary>
		private void Detach(Property p)
		{
			foreach (var child in p.ChildList) Detach(child);
			Property known;
			if (byId.TryGetValue(p.Id, out known) && known == p) byId.Remove(p.Id);
			if (p.Value != null) refused.Remove(p.Value);
			if (hovered == p) hovered = null;
			if (selected == p)
			{
				HideInPlaceControl();
				selected = null;
			}
		}

		public void ShowProperty(PropertyEnumerator pe, bool show)
		{
			if (pe == null || pe.Property == null) return;
			pe.Property.Visible = show;
			Changed();
		}

		/// <summary>True if the row is shown: it and its parents are visible and its parents expanded.</summary>
		public bool IsPropertyDisplayed(PropertyEnumerator pe)
		{
			Property p = pe == null ? null : pe.Property;
			if (p == null || !p.Visible) return false;
			for (Property parent = p.ParentProperty; parent != null; parent = parent.ParentProperty)
				if (!parent.Visible || !parent.Expanded) return false;
			return true;
		}

		/// <summary>Expands or collapses a row; <see cref="OnPropertyExpanding"/> may refuse it.</summary>
		public void ExpandProperty(PropertyEnumerator pe, bool expand)
		{
			Property p = pe == null ? null : pe.Property;
			if (p == null || p.Expanded == expand) return;
			var expanding = new PropertyExpandingEventArgs(pe, expand);
			OnPropertyExpanding(expanding);
			if (expanding.Handled) return;
			p.Expanded = expand;
			OnPropertyExpanded(new PropertyExpandedEventArgs(pe, expand));
			Changed();
		}

		public void ExpandAllProperties(bool expand)
		{
			foreach (var p in AllProperties().Where(c => c.ChildList.Count > 0).ToArray())
				ExpandProperty(PropertyEnumerator.On(p), expand);
		}

		private IEnumerable<Property> AllProperties()
		{
			var stack = new Stack<Property>(Roots.AsEnumerable().Reverse());
			while (stack.Count > 0)
			{
				var p = stack.Pop();
				yield return p;
				for (int i = p.ChildList.Count - 1; i >= 0; i--) stack.Push(p.ChildList[i]);
			}
		}

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0) updateCount--;
			Changed();
		}

		private void Changed()
		{
			if (updateCount > 0) return;
			UpdateScrollBar();
			PlaceInPlaceControl();
			Invalidate();
		}

		/// <summary>The position after the last root row; stands for "no row".</summary>
		public PropertyEnumerator RightBound
		{
			get { return new PropertyEnumerator(this, Roots, null, Roots.Count); }
		}

		#endregion

		#region Selection and editing

		/// <summary>The selected row, or <see cref="RightBound"/> if none is.</summary>
		public PropertyEnumerator SelectedPropertyEnumerator
		{
			get { return selected != null ? PropertyEnumerator.On(selected) : RightBound; }
		}

		public void SelectProperty(PropertyEnumerator pe)
		{
			Property p = pe == null ? null : pe.Property;
			if (p == selected) return;
			EndEdit();
			selected = p;
			if (p != null)
			{
				OnPropertySelected(new PropertySelectedEventArgs(PropertyEnumerator.On(p)));
				ScrollIntoView(p);
			}
			ShowInPlaceControl();
			Invalidate();
		}

		/// <summary>The control editing the selected value, or null.</summary>
		[Browsable(false)]
		public Control InPlaceControl { get; private set; }

		/// <summary>The control the rows are drawn in.</summary>
		[Browsable(false)]
		public Control InternalGrid
		{
			get { return this; }
		}

		private void ShowInPlaceControl()
		{
			HideInPlaceControl();
			PropertyValue value = selected == null ? null : selected.Value;
			if (value == null || value.ReadOnly || IsButtonFeel(selected) || !IsPropertyDisplayed(PropertyEnumerator.On(selected))) return;
			Type kind;
			var editor = value.Editor;
			if (editor != null && editor.GetEditStyle(value.Context) != System.Drawing.Design.UITypeEditorEditStyle.None)
				kind = typeof(PropInPlaceUITypeEditor);
			else if (value.StandardValues() != null)
				kind = typeof(PropInPlaceList);
			else
				kind = typeof(PropInPlaceTextbox);
			Control ctrl;
			if (!inPlaceControls.TryGetValue(kind, out ctrl))
			{
				ctrl = (Control)Activator.CreateInstance(kind);
				ctrl.Visible = false;
				Controls.Add(ctrl);
				inPlaceControls[kind] = ctrl;
				OnInPlaceCtrlCreated(new InPlaceCtrlCreatedEventArgs(ctrl));
			}
			ctrl.Font = Font;
			ctrl.BackColor = PropertyValueBackColor;
			ctrl.ForeColor = GridForeColor;
			((IInPlaceControl)ctrl).Bind(this, value);
			editedValue = value;
			InPlaceControl = ctrl;
			PlaceInPlaceControl();
			ctrl.Visible = true;
			OnInPlaceCtrlVisible(new InPlaceCtrlVisibleEventArgs(PropertyEnumerator.On(selected), ctrl));
		}

		private void HideInPlaceControl()
		{
			if (InPlaceControl != null) InPlaceControl.Visible = false;
			editedValue = null;
		}

		/// <summary>Commits what the in-place control holds, or gives up a refused value.</summary>
		private void EndEdit()
		{
			var textBox = InPlaceControl as PropInPlaceTextbox;
			if (editedValue != null && refused.Contains(editedValue)) CancelEdit(editedValue);
			else if (textBox != null && InPlaceControl.Visible) textBox.CommitChanges(false);
			HideInPlaceControl();
		}

		private void PlaceInPlaceControl()
		{
			if (InPlaceControl == null || editedValue == null || selected == null) return;
			Rectangle row = GetItemRect(PropertyEnumerator.On(selected));
			if (row.IsEmpty)
			{
				InPlaceControl.Visible = false;
				return;
			}
			Rectangle r = editedValue == selected.Value ? ValueRect(row) : UnitRect(ValueRect(row));
			InPlaceControl.Bounds = new Rectangle(r.X + 1, r.Y + 1, r.Width - 1, r.Height - 1);
			InPlaceControl.Visible = true;
		}

		/// <summary>Converts the text to the value's type and commits it.</summary>
		internal bool CommitText(PropertyValue value, string text)
		{
			object newValue;
			try
			{
				var std = value.StandardValues();
				var match = std == null ? (KeyValuePair<object, string>?)null : std.Where(c => c.Value == text).Select(c => (KeyValuePair<object, string>?)c).FirstOrDefault();
				if (match != null) newValue = match.Value.Key;
				// an untyped value (an object property holding null) takes the text as it is, unless its converter reads text
				else if (value.ValueType == typeof(string) || value.ValueType == typeof(object) && !value.Converter.CanConvertFrom(value.Context, typeof(string))) newValue = text;
				else newValue = value.Converter.ConvertFromString(value.Context, CultureInfo.CurrentCulture, text);
			}
			catch (Exception e)
			{
				Refuse(value, text, PropertyValue.ValueValidationResult.ExceptionByTypeConverter, e is TargetInvocationException ? e.InnerException : e);
				return false;
			}
			return CommitValue(value, newValue);
		}

		/// <summary>The grid's edit path: validators, then <see cref="OnPropertyChanging"/>, then the
		/// target; raises <see cref="OnValueValidation"/> when the value is refused and
		/// <see cref="OnPropertyChanged"/> when it is taken.</summary>
		internal bool CommitValue(PropertyValue value, object newValue)
		{
			var pe = PropertyEnumerator.On(value.Owner);
			var validator = value.Validator;
			if (validator != null && !validator.Check(newValue, false))
			{
				Refuse(value, newValue, PropertyValue.ValueValidationResult.ValidatorFailed, null);
				return false;
			}
			var changing = new PropertyChangingEventArgs(pe, newValue);
			OnPropertyChanging(changing);
			if (changing.Cancel) return false;
			try
			{
				value.Store(newValue);
			}
			catch (Exception e)
			{
				Refuse(value, newValue, PropertyValue.ValueValidationResult.ExceptionByTypeConverter, e is TargetInvocationException ? e.InnerException : e);
				return false;
			}
			if (refused.Remove(value))
				OnValueValidation(new ValueValidationEventArgs(pe, newValue, PropertyValue.ValueValidationResult.ErrorRejectUserRetry, null));
			OnPropertyChanged(new PropertyChangedEventArgs(pe));
			Invalidate();
			return true;
		}

		/// <summary>Drops the edit; after a refused value the previous value stays.</summary>
		internal void CancelEdit(PropertyValue value)
		{
			if (refused.Remove(value))
				OnValueValidation(new ValueValidationEventArgs(PropertyEnumerator.On(value.Owner), value.GetValue(), PropertyValue.ValueValidationResult.ErrorRejectAutoRetry, null));
		}

		private void Refuse(PropertyValue value, object newValue, PropertyValue.ValueValidationResult result, Exception e)
		{
			refused.Add(value);
			OnValueValidation(new ValueValidationEventArgs(PropertyEnumerator.On(value.Owner), newValue, result, e));
		}

		#endregion

		#region Layout

		private int RowHeight
		{
			get { return Font.Height + PropertyVerticalMargin; }
		}

		/// <summary>The comments area at the bottom, empty when it is hidden.</summary>
		public Rectangle CommentsRect
		{
			get
			{
				if (!CommentsVisibility) return Rectangle.Empty;
				int h = Math.Min(CommentsHeight, ClientSize.Height);
				return new Rectangle(0, ClientSize.Height - h, ClientSize.Width, h);
			}
		}

		private Rectangle RowsArea
		{
			get
			{
				int width = ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0);
				return new Rectangle(0, 0, Math.Max(0, width), Math.Max(0, ClientSize.Height - CommentsRect.Height));
			}
		}

		private int LabelWidth
		{
			get { return RowsArea.Width * 45 / 100; }
		}

		private Rectangle ValueRect(Rectangle row)
		{
			return new Rectangle(row.X + LabelWidth, row.Y, row.Width - LabelWidth, row.Height);
		}

		internal static Rectangle PlusMinusRect(Rectangle itemRect, int depth)
		{
			int x = itemRect.X + 4 + Math.Max(0, depth - 1) * 16;
			return new Rectangle(x, itemRect.Y + (itemRect.Height - 9) / 2, 8, 8);
		}

		private List<Property> VisibleRows()
		{
			var rows = new List<Property>();
			AddVisible(Roots, rows);
			return rows;
		}

		private static void AddVisible(List<Property> list, List<Property> rows)
		{
			foreach (var p in list)
			{
				if (!p.Visible) continue;
				rows.Add(p);
				if (p.Expanded) AddVisible(p.ChildList, rows);
			}
		}

		private void UpdateScrollBar()
		{
			int rows = VisibleRows().Count;
			int fit = Math.Max(1, (ClientSize.Height - CommentsRect.Height) / Math.Max(1, RowHeight));
			scrollBar.Visible = rows > fit;
			scrollBar.Minimum = 0;
			scrollBar.LargeChange = fit;
			scrollBar.Maximum = Math.Max(0, rows - 1);
			if (scrollBar.Value > Math.Max(0, rows - fit)) scrollBar.Value = Math.Max(0, rows - fit);
		}

		private int TopRow
		{
			get { return scrollBar.Visible ? scrollBar.Value : 0; }
		}

		private void ScrollIntoView(Property p)
		{
			int index = VisibleRows().IndexOf(p);
			if (index < 0 || !scrollBar.Visible) return;
			int fit = scrollBar.LargeChange;
			if (index < scrollBar.Value) scrollBar.Value = index;
			else if (index >= scrollBar.Value + fit) scrollBar.Value = Math.Min(scrollBar.Maximum, index - fit + 1);
		}

		/// <summary>Bounds of the row in the grid, empty if it isn't shown.</summary>
		public Rectangle GetItemRect(PropertyEnumerator pe)
		{
			int index = pe == null || pe.Property == null ? -1 : VisibleRows().IndexOf(pe.Property);
			if (index < TopRow) return Rectangle.Empty;
			var area = RowsArea;
			var r = new Rectangle(0, (index - TopRow) * RowHeight, area.Width, RowHeight);
			return r.Y >= area.Height ? Rectangle.Empty : r;
		}

		/// <summary>The row under the point (RightBound if none) and its bounds.</summary>
		public PropertyEnumerator PropertyItemFromPoint(Point point, out Rectangle itemRect)
		{
			itemRect = Rectangle.Empty;
			var area = RowsArea;
			if (!area.Contains(point)) return RightBound;
			var rows = VisibleRows();
			int index = TopRow + point.Y / RowHeight;
			if (index >= rows.Count) return RightBound;
			itemRect = new Rectangle(0, (index - TopRow) * RowHeight, area.Width, RowHeight);
			return PropertyEnumerator.On(rows[index]);
		}

		private static bool IsButtonFeel(Property p)
		{
			return p.Feel != null && p.Feel.Name == "button";
		}

		private static Rectangle ButtonRect(Rectangle valueRect)
		{
			int w = Math.Min(valueRect.Width, valueRect.Height + 6);
			return new Rectangle(valueRect.Right - w, valueRect.Y + 1, w - 1, valueRect.Height - 2);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			UpdateScrollBar();
			PlaceInPlaceControl();
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			var area = RowsArea;
			using (var back = new SolidBrush(GridBackColor)) g.FillRectangle(back, area);
			var rows = VisibleRows();
			var deep = new PropertyVisibleDeepEnumerator(this, rows, 0);
			using (var gridPen = new Pen(GridColor))
			{
				for (int i = TopRow; i < rows.Count; i++)
				{
					Rectangle row = new Rectangle(0, (i - TopRow) * RowHeight, area.Width, RowHeight);
					if (row.Y >= area.Height) break;
					deep.Index = i;
					PaintRow(g, rows[i], row, deep);
					g.DrawLine(gridPen, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
				}
			}
			PaintComments(g);
			base.OnPaint(e);
		}

		private void PaintRow(Graphics g, Property p, Rectangle row, PropertyVisibleDeepEnumerator deep)
		{
			bool isSelected = p == selected;
			Color selectionColor = Focused || ContainsFocus ? SelectedBackColor : SelectedNotFocusedBackColor;
			int indent = PlusMinusRect(row, p.Depth).Right + 6;
			Color textColor = isSelected ? HighlightedTextColor : p.Value != null && p.Value.ReadOnly ? ReadOnlyForeColor : Enabled ? GridForeColor : DisabledForeColor;
			if (p.IsCategory || p.Value == null)
			{
				using (var b = new SolidBrush(isSelected ? selectionColor : GridColor)) g.FillRectangle(b, row);
				if (p.ChildList.Count > 0) DrawManager.DrawPlusMinusSign(g, this, row, deep);
				DrawManager.DrawPropertyLabelText(g, row, new Rectangle(indent, row.Y, row.Width - indent, row.Height), textColor, deep);
				return;
			}
			Rectangle label = new Rectangle(row.X, row.Y, LabelWidth, row.Height);
			Rectangle valueRect = ValueRect(row);
			using (var b = new SolidBrush(isSelected ? selectionColor : PropertyLabelBackColor)) g.FillRectangle(b, label);
			using (var b = new SolidBrush(p.Value.BackColor.IsEmpty ? PropertyValueBackColor : p.Value.BackColor)) g.FillRectangle(b, valueRect);
			using (var pen = new Pen(GridColor)) g.DrawLine(pen, label.Right, row.Top, label.Right, row.Bottom);
			if (p.ChildList.Count > 0) DrawManager.DrawPlusMinusSign(g, this, row, deep);
			DrawManager.DrawPropertyLabelText(g, label, new Rectangle(indent, row.Y, label.Width - indent, row.Height), textColor, deep);

			Rectangle textRect = new Rectangle(valueRect.X + 3, valueRect.Y, valueRect.Width - 3, valueRect.Height);
			var imageList = p.Value.ImageList;
			if (imageList != null && p.Value.ImageIndex >= 0 && p.Value.ImageIndex < imageList.Images.Count)
			{
				int size = Math.Min(textRect.Height - 4, 16);
				g.DrawImage(imageList.Images[p.Value.ImageIndex], new Rectangle(textRect.X, textRect.Y + (textRect.Height - size) / 2, size, size));
				textRect.X += size + 3;
				textRect.Width -= size + 3;
			}
			Color valueColor = p.Value.ReadOnly ? ReadOnlyForeColor : GridForeColor;
			const TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
			if (IsButtonFeel(p))
			{
				Rectangle button = ButtonRect(valueRect);
				TextRenderer.DrawText(g, p.Value.DisplayString, Font, new Rectangle(textRect.X, textRect.Y, button.X - textRect.X, textRect.Height), valueColor, flags);
				if (!p.Value.ReadOnly)
				{
					DrawManager.DrawButton(g, this, button, false, p == hovered, PropertyValue.DrawValueIn.Grid);
					var settings = p.Value.Attributes[typeof(ButtonSettingsAttribute)] as ButtonSettingsAttribute;
					TextRenderer.DrawText(g, settings != null ? settings.Text : "...", Font, button, DrawManager.GetButtonTextColor(), flags | TextFormatFlags.HorizontalCenter);
				}
			}
			else if (p.Look is PropertyUnitLook && p.GetValue("unit") != null)
			{
				Rectangle unit = UnitRect(valueRect);
				TextRenderer.DrawText(g, p.Value.DisplayString, Font, new Rectangle(textRect.X, textRect.Y, unit.X - textRect.X, textRect.Height), valueColor, flags);
				TextRenderer.DrawText(g, p.GetValue("unit").DisplayString, Font, unit, valueColor, flags);
			}
			else
				TextRenderer.DrawText(g, p.Value.DisplayString, Font, textRect, valueColor, flags);
		}

		private static Rectangle UnitRect(Rectangle valueRect)
		{
			return new Rectangle(valueRect.X + valueRect.Width / 2, valueRect.Y, valueRect.Width - valueRect.Width / 2, valueRect.Height);
		}

		private void PaintComments(Graphics g)
		{
			Rectangle r = CommentsRect;
			if (r.IsEmpty) return;
			using (var b = new SolidBrush(CommentsBackColor)) g.FillRectangle(b, r);
			if (selected == null) return;
			using (var bold = new Font(Font, FontStyle.Bold))
			{
				var title = new Rectangle(r.X + 3, r.Y + 3, r.Width - 6, bold.Height);
				TextRenderer.DrawText(g, selected.DisplayName, bold, title, CommentsForeColor, TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
				var text = new Rectangle(r.X + 3, title.Bottom + 2, r.Width - 6, r.Bottom - title.Bottom - 4);
				TextRenderer.DrawText(g, selected.Comment ?? string.Empty, Font, text, CommentsForeColor, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
			}
		}

		#endregion

		#region Mouse and keyboard

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused && !ContainsFocus) Focus();
			Rectangle row;
			PropertyEnumerator pe = PropertyItemFromPoint(e.Location, out row);
			Property p = pe.Property;
			if (p != null)
			{
				Rectangle glyph = PlusMinusRect(row, p.Depth);
				glyph.Inflate(3, 3);
				if (p.ChildList.Count > 0 && e.Button == MouseButtons.Left && glyph.Contains(e.Location))
					ExpandProperty(pe, !p.Expanded);
				SelectProperty(pe);
				if (e.Button == MouseButtons.Left && p.Value != null && !p.Value.ReadOnly)
				{
					Rectangle valueRect = ValueRect(row);
					if (IsButtonFeel(p) && ButtonRect(valueRect).Contains(e.Location))
						OnPropertyButtonClicked(new PropertyButtonClickedEventArgs(pe));
					else if (p.Look is PropertyUnitLook && p.GetValue("unit") != null && UnitRect(valueRect).Contains(e.Location))
						EditUnit(p, valueRect);
					// the value's text field takes the focus, its text selected to be typed over (Mono leaves the focus with an
					// editor that took it while hidden, and selects a field's text only the first time it gets the focus)
					if (InPlaceControl != null && InPlaceControl.Visible && valueRect.Contains(e.Location))
					{
						var field = InPlaceControl as TextBox ?? InPlaceControl.Controls.OfType<TextBox>().FirstOrDefault();
						if (field == null) InPlaceControl.Focus();
						else
						{
							field.Focus();
							field.SelectAll();
						}
					}
				}
			}
			base.OnMouseDown(e);
		}

		/// <summary>Moves the in-place control to the second ("unit") value of the row.</summary>
		private void EditUnit(Property p, Rectangle valueRect)
		{
			EndEdit();
			PropertyValue unit = p.GetValue("unit");
			Control ctrl;
			if (!inPlaceControls.TryGetValue(typeof(PropInPlaceList), out ctrl))
			{
				ctrl = new PropInPlaceList();
				Controls.Add(ctrl);
				inPlaceControls[typeof(PropInPlaceList)] = ctrl;
				OnInPlaceCtrlCreated(new InPlaceCtrlCreatedEventArgs(ctrl));
			}
			((IInPlaceControl)ctrl).Bind(this, unit);
			editedValue = unit;
			InPlaceControl = ctrl;
			PlaceInPlaceControl();
			OnInPlaceCtrlVisible(new InPlaceCtrlVisibleEventArgs(PropertyEnumerator.On(p), ctrl));
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			Rectangle row;
			PropertyEnumerator pe = PropertyItemFromPoint(e.Location, out row);
			if (pe.Property != null && pe.Property.ChildList.Count > 0 && e.X < row.X + LabelWidth)
				ExpandProperty(pe, !pe.Property.Expanded);
			base.OnMouseDoubleClick(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Rectangle row;
			SetHovered(PropertyItemFromPoint(e.Location, out row).Property, e);
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			SetHovered(null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			base.OnMouseLeave(e);
		}

		private void SetHovered(Property p, MouseEventArgs e)
		{
			if (p == hovered) return;
			if (hovered != null) OnMouseLeaveProperty(new SPGMouseEventArgs(PropertyEnumerator.On(hovered), e));
			hovered = p;
			if (p != null) OnMouseEnterProperty(new SPGMouseEventArgs(PropertyEnumerator.On(p), e));
			Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (scrollBar.Visible)
				scrollBar.Value = Math.Max(0, Math.Min(scrollBar.Maximum - scrollBar.LargeChange + 1, scrollBar.Value - Math.Sign(e.Delta) * 3));
			base.OnMouseWheel(e);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			var rows = VisibleRows();
			int index = selected == null ? -1 : rows.IndexOf(selected);
			if (e.KeyCode == Keys.Down && index + 1 < rows.Count) SelectProperty(PropertyEnumerator.On(rows[index + 1]));
			else if (e.KeyCode == Keys.Up && index > 0) SelectProperty(PropertyEnumerator.On(rows[index - 1]));
			else if ((e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) && selected != null) ExpandProperty(SelectedPropertyEnumerator, e.KeyCode == Keys.Right);
			base.OnKeyDown(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion

		#region Events

		public event PropertySelectedEventHandler PropertySelected;
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<PropertyChangingEventArgs> PropertyChanging;
		public event EventHandler<PropertyExpandingEventArgs> PropertyExpanding;
		public event EventHandler<PropertyExpandedEventArgs> PropertyExpanded;
		public event EventHandler<PropertyCreatedEventArgs> PropertyCreated;
		public event EventHandler<PropertyButtonClickedEventArgs> PropertyButtonClicked;
		public event EventHandler<ValueValidationEventArgs> ValueValidation;
		public event EventHandler<SPGMouseEventArgs> MouseEnterProperty;
		public event EventHandler<SPGMouseEventArgs> MouseLeaveProperty;
		public event EventHandler<InPlaceCtrlCreatedEventArgs> InPlaceCtrlCreated;
		public event EventHandler<InPlaceCtrlVisibleEventArgs> InPlaceCtrlVisible;

		protected virtual void OnPropertySelected(PropertySelectedEventArgs e)
		{
			if (PropertySelected != null) PropertySelected(this, e);
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null) PropertyChanged(this, e);
		}

		protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
		{
			if (PropertyChanging != null) PropertyChanging(this, e);
		}

		protected virtual void OnPropertyExpanding(PropertyExpandingEventArgs e)
		{
			if (PropertyExpanding != null) PropertyExpanding(this, e);
		}

		protected virtual void OnPropertyExpanded(PropertyExpandedEventArgs e)
		{
			if (PropertyExpanded != null) PropertyExpanded(this, e);
		}

		protected virtual void OnPropertyCreated(PropertyCreatedEventArgs e)
		{
			if (PropertyCreated != null) PropertyCreated(this, e);
		}

		protected virtual void OnPropertyButtonClicked(PropertyButtonClickedEventArgs e)
		{
			if (PropertyButtonClicked != null) PropertyButtonClicked(this, e);
		}

		protected virtual void OnValueValidation(ValueValidationEventArgs e)
		{
			if (ValueValidation != null) ValueValidation(this, e);
		}

		protected virtual void OnMouseEnterProperty(SPGMouseEventArgs e)
		{
			if (MouseEnterProperty != null) MouseEnterProperty(this, e);
		}

		protected virtual void OnMouseLeaveProperty(SPGMouseEventArgs e)
		{
			if (MouseLeaveProperty != null) MouseLeaveProperty(this, e);
		}

		protected virtual void OnInPlaceCtrlCreated(InPlaceCtrlCreatedEventArgs e)
		{
			if (InPlaceCtrlCreated != null) InPlaceCtrlCreated(this, e);
		}

		protected virtual void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e)
		{
			if (InPlaceCtrlVisible != null) InPlaceCtrlVisible(this, e);
		}

		#endregion

		void ISupportInitialize.BeginInit()
		{
			BeginUpdate();
		}

		void ISupportInitialize.EndInit()
		{
			EndUpdate();
		}
	}
}
