// Stand-in for the drawing parts of DockPanelSuite's theme packages (not served; the 3.1.1 core holds none):
// the factories a ThemeBase's DockPanelExtender needs, with plain painting in the theme's ColorPalette.
// The core's base classes do the docking, dragging, activating and auto-hiding; these parts lay out and paint.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
	/// <summary>Fills the palette entries the simple parts paint with.</summary>
	internal sealed class SimplePalette : IPaletteFactory
	{
		readonly Color back, text, active, activeText, inactive, inactiveText, border;

		public SimplePalette(Color back, Color text, Color active, Color activeText, Color inactive, Color inactiveText, Color border)
		{
			this.back = back; this.text = text; this.active = active; this.activeText = activeText;
			this.inactive = inactive; this.inactiveText = inactiveText; this.border = border;
		}

		public void Initialize(DockPanelColorPalette p)
		{
			p.MainWindowActive.Background = back;
			p.AutoHideStripDefault.Background = back;
			p.AutoHideStripDefault.Border = border;
			p.AutoHideStripDefault.Text = text;
			p.ToolWindowCaptionActive.Background = p.TabSelectedActive.Background = active;
			p.ToolWindowCaptionActive.Text = p.TabSelectedActive.Text = activeText;
			p.ToolWindowCaptionInactive.Background = p.TabSelectedInactive.Background = inactive;
			p.ToolWindowCaptionInactive.Text = p.TabSelectedInactive.Text = inactiveText;
			p.TabUnselected.Background = back;
			p.TabUnselected.Text = text;
			p.DockTarget.ButtonBackground = back;
			p.DockTarget.ButtonBorder = border;
			p.DockTarget.GlyphArrow = active;
		}
	}

	/// <summary>
	/// These parts paint plain rectangles and lines in palette colours. The VS2005 and VS2015 theme
	/// packages draw their indicators, glyphs and tab shapes from images and theme measures
	/// instead.
	/// </summary>
	internal sealed class SimpleThemeParts : DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
		DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory, DockPanelExtender.IDockIndicatorFactory,
		DockPanelExtender.IDockOutlineFactory, DockPanelExtender.IDockPaneSplitterControlFactory,
		DockPanelExtender.IWindowSplitterControlFactory, DockPanelExtender.IDockWindowFactory,
		DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory
	{
		internal const int Cell = 24;
		internal const TextFormatFlags TextFlags = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter |
			TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;

		public static void Install(DockPanelExtender e)
		{
			var f = new SimpleThemeParts();
			e.DockPaneCaptionFactory = f; e.DockPaneStripFactory = f; e.AutoHideStripFactory = f;
			e.AutoHideWindowFactory = f; e.DockIndicatorFactory = f; e.DockOutlineFactory = f;
			e.DockPaneSplitterControlFactory = f; e.WindowSplitterControlFactory = f; e.DockWindowFactory = f;
			e.PaneIndicatorFactory = f; e.PanelIndicatorFactory = f;
		}

		public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) => new SimpleCaption(pane);
		public DockPaneStripBase CreateDockPaneStrip(DockPane pane) => new SimplePaneStrip(pane);
		public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) => new SimpleAutoHideStrip(panel);
		public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) => new SimpleAutoHideWindow(panel);
		public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler handler) => new SimpleDockIndicator(handler);
		public DockOutlineBase CreateDockOutline() => new SimpleOutline();
		public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) => new DockPane.SplitterControlBase(pane);
		public SplitterBase CreateSplitterControl(ISplitterHost host) => new SimpleWindowSplitter(host);
		public DockWindow CreateDockWindow(DockPanel panel, DockState dockState) => new SimpleDockWindow(panel, dockState);
		public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) => new SimplePaneIndicator(theme);
		public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) => new SimplePanelIndicator(style, theme);

		internal const ControlStyles PaintStyles = ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
			ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer;

		internal static void Fill(Graphics g, Color color, Rectangle r)
		{
			using (var brush = new SolidBrush(color)) g.FillRectangle(brush, r);
		}

		/// <summary>A dock target: a small window glyph whose docked side (or whole face for Fill) is filled.</summary>
		internal static void PaintTarget(Graphics g, Rectangle r, DockStyle style, bool hot, DockPanelColorPalette p)
		{
			Fill(g, hot ? p.TabSelectedActive.Background : p.DockTarget.ButtonBackground, r);
			Rectangle inner = Rectangle.Inflate(r, -5, -5);
			Rectangle part = style == DockStyle.Left ? new Rectangle(inner.X, inner.Y, inner.Width / 3, inner.Height)
				: style == DockStyle.Right ? new Rectangle(inner.Right - inner.Width / 3, inner.Y, inner.Width / 3, inner.Height)
				: style == DockStyle.Top ? new Rectangle(inner.X, inner.Y, inner.Width, inner.Height / 3)
				: style == DockStyle.Bottom ? new Rectangle(inner.X, inner.Bottom - inner.Height / 3, inner.Width, inner.Height / 3)
				: inner;
			Fill(g, hot ? p.TabSelectedActive.Text : p.DockTarget.GlyphArrow, part);
			using (var pen = new Pen(p.DockTarget.ButtonBorder))
			{
				g.DrawRectangle(pen, inner);
				g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}
	}

	internal sealed class SimpleDockWindow : DockWindow
	{
		public SimpleDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState) { }
	}

	/// <summary>The window an auto-hidden pane slides out in: the pane beside a splitter on the inner side.</summary>
	internal sealed class SimpleAutoHideWindow : DockPanel.AutoHideWindowControl
	{
		public SimpleAutoHideWindow(DockPanel dockPanel) : base(dockPanel) { }

		protected override void OnLayout(LayoutEventArgs levent)
		{
			m_splitter.Dock = DockState == DockState.DockLeftAutoHide ? DockStyle.Right
				: DockState == DockState.DockRightAutoHide ? DockStyle.Left
				: DockState == DockState.DockTopAutoHide ? DockStyle.Bottom : DockStyle.Top;
			Rectangle shown = DisplayingRectangle;
			foreach (Control c in Controls)
				if (c is DockPane pane)
					pane.Bounds = pane == ActivePane ? shown : new Rectangle(-shown.Width, shown.Y, shown.Width, shown.Height);
			base.OnLayout(levent);
		}
	}

	internal sealed class SimpleDockIndicator : DockPanel.DockDragHandler.DockIndicator
	{
		public SimpleDockIndicator(DockPanel.DockDragHandler handler) : base(handler) { }

		/// <summary>A DragForm is disabled so that it takes no input, and Mono drops WM_CLOSE for a disabled form.</summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x10)
				Enabled = true;
			base.WndProc(ref m);
		}
	}

	/// <summary>The splitter beside a dock window or an auto-hide window; dragging it resizes that window.</summary>
	internal sealed class SimpleWindowSplitter : SplitterBase
	{
		readonly ISplitterHost host;

		public SimpleWindowSplitter(ISplitterHost host) { this.host = host; }

		protected override int SplitterSize =>
			host.IsDockWindow ? host.DockPanel.Theme.Measures.SplitterSize : host.DockPanel.Theme.Measures.AutoHideSplitterSize;

		protected override void StartDrag() =>
			host.DockPanel.BeginDrag(host, ((Control)host).RectangleToScreen(Bounds));
	}

	/// <summary>The caption of a tool window pane: its text, an auto-hide pin and a close button.</summary>
	internal sealed class SimpleCaption : DockPaneCaptionBase
	{
		/// <summary>
		/// The caption has only a close button and an auto-hide pin. The VS2005 theme's caption
		/// also carries an options button that drops down a menu.
		/// </summary>
		readonly GlyphButton close = new GlyphButton(false), autoHide = new GlyphButton(true);

		public SimpleCaption(DockPane pane) : base(pane)
		{
			SetStyle(SimpleThemeParts.PaintStyles, true);
			close.Click += (s, e) => DockPane.CloseActiveContent();
			autoHide.Click += (s, e) => DockPane.DockState = DockHelper.ToggleAutoHideState(DockPane.DockState);
			Controls.Add(close);
			Controls.Add(autoHide);
		}

		protected override int MeasureHeight() => Font.Height + 6;

		protected override void OnRefreshChanges()
		{
			PerformLayout();
			Invalidate(true);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			int size = Math.Max(0, Height - 4);
			close.Bounds = new Rectangle(Width - size - 2, 2, size, size);
			autoHide.Bounds = new Rectangle(close.Left - size - 2, 2, size, size);
			IDockContent content = DockPane.ActiveContent;
			close.Visible = content != null && content.DockHandler.CloseButton && content.DockHandler.CloseButtonVisible;
			autoHide.Visible = !DockPane.IsFloat;
			base.OnLayout(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DockPanelColorPalette p = DockPane.DockPanel.Theme.ColorPalette;
			ToolWindowCaptionPalette c = DockPane.IsActivated ? p.ToolWindowCaptionActive : p.ToolWindowCaptionInactive;
			e.Graphics.Clear(c.Background);
			close.BackColor = autoHide.BackColor = c.Background;
			close.ForeColor = autoHide.ForeColor = c.Text;
			TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, new Rectangle(4, 0, Math.Max(0, autoHide.Left - 4), Height), c.Text,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
		}
	}

	internal sealed class GlyphButton : Control
	{
		readonly bool pin;

		public GlyphButton(bool pin)
		{
			this.pin = pin;
			SetStyle(SimpleThemeParts.PaintStyles, true);
			SetStyle(ControlStyles.Selectable, false);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle r = Rectangle.Inflate(ClientRectangle, -4, -4);
			using (var pen = new Pen(ForeColor, 1.5f))
			{
				if (pin)
				{
					int mid = r.X + r.Width / 2, foot = r.Y + r.Height * 2 / 3;
					e.Graphics.DrawRectangle(pen, r.X + r.Width / 4, r.Y, r.Width / 2, foot - r.Y);
					e.Graphics.DrawLine(pen, r.X, foot, r.Right, foot);
					e.Graphics.DrawLine(pen, mid, foot, mid, r.Bottom);
				}
				else
				{
					e.Graphics.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
					e.Graphics.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
				}
			}
		}
	}

	/// <summary>The tabs of a pane (documents on top, tool windows below); tabs shrink so that all fit.</summary>
	internal sealed class SimplePaneStrip : DockPaneStripBase
	{
		public SimplePaneStrip(DockPane pane) : base(pane) { SetStyle(SimpleThemeParts.PaintStyles, true); }

		protected override int MeasureHeight() => Font.Height + 8;

		/// <summary>
		/// No tab is ever scrolled out of sight, since TabRect squeezes each tab to at most Width /
		/// Tabs.Count, so bringing a tab into view only needs a repaint. The themes' document
		/// strips instead scroll or move hidden tabs behind an overflow button.
		/// </summary>
		protected override void EnsureTabVisible(IDockContent content) => Invalidate();

		protected override int HitTest(Point point)
		{
			for (int i = 0; i < Tabs.Count; i++)
				if (TabRect(i).Contains(point))
					return i;
			return -1;
		}

		protected override Rectangle GetTabBounds(Tab tab) => TabRect(Tabs.IndexOf(tab));

		/// <summary>
		/// The outline is a plain rectangle around the tab plus one around the pane body, not the
		/// tab's drawn shape.
		/// </summary>
		public override GraphicsPath GetOutline(int index)
		{
			var path = new GraphicsPath();
			path.AddRectangle(RectangleToScreen(TabRect(index)));
			path.AddRectangle(DockPane.RectangleToScreen(DockPane.DisplayingRectangle));
			return path;
		}

		Rectangle TabRect(int index)
		{
			if (index < 0 || index >= Tabs.Count)
				return Rectangle.Empty;
			int x = 0, most = Math.Max(1, Width / Tabs.Count), width = 0;
			for (int i = 0; i <= index; i++)
			{
				x += width;
				width = Math.Min(most, TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? "", Font).Width + 16);
			}
			return new Rectangle(x, 0, width, Height);
		}

		protected override void OnRefreshChanges() => Invalidate();

		protected override void OnPaint(PaintEventArgs e)
		{
			DockPanelColorPalette p = DockPane.DockPanel.Theme.ColorPalette;
			e.Graphics.Clear(p.MainWindowActive.Background);
			using (var pen = new Pen(p.AutoHideStripDefault.Border))
				for (int i = 0; i < Tabs.Count; i++)
				{
					IDockContent content = Tabs[i].Content;
					bool selected = content == DockPane.ActiveContent;
					TabPalette sel = DockPane.IsActivated ? p.TabSelectedActive : p.TabSelectedInactive;
					Rectangle r = TabRect(i);
					SimpleThemeParts.Fill(e.Graphics, selected ? sel.Background : p.TabUnselected.Background, r);
					e.Graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
					TextRenderer.DrawText(e.Graphics, content.DockHandler.TabText, Font, r, selected ? sel.Text : p.TabUnselected.Text, SimpleThemeParts.TextFlags);
				}
		}
	}

	/// <summary>The tabs of auto-hidden windows along the edges of the DockPanel.</summary>
	internal sealed class SimpleAutoHideStrip : AutoHideStripBase
	{
		static readonly DockState[] States = { DockState.DockLeftAutoHide, DockState.DockRightAutoHide, DockState.DockTopAutoHide, DockState.DockBottomAutoHide };

		public SimpleAutoHideStrip(DockPanel panel) : base(panel) { SetStyle(SimpleThemeParts.PaintStyles, true); }

		protected override int MeasureHeight() => Font.Height + 8;

		/// <summary>
		/// The strip fills the DockPanel and shows only its edges through its Region. Mono doesn't cut a child
		/// window to its Region, so the strip stays behind the dock windows, which leave the edges free.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1)
				SendToBack();
		}

		/// <summary>Walks every tab with its bounds; stops when visit returns true.</summary>
		void EachTab(Func<Tab, Rectangle, bool, bool> visit)
		{
			foreach (DockState state in States)
			{
				Rectangle strip = GetTabStripRectangle(state);
				bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
				int pos = 0;
				foreach (Pane pane in GetPanes(state))
					foreach (Tab tab in pane.AutoHideTabs)
					{
						int length = TextRenderer.MeasureText(tab.Content.DockHandler.TabText ?? "", Font).Width + 16;
						Rectangle r = vertical ? new Rectangle(strip.X, strip.Y + pos, strip.Width, length)
							: new Rectangle(strip.X + pos, strip.Y, length, strip.Height);
						pos += length + 2;
						if (visit(tab, r, vertical))
							return;
					}
			}
		}

		protected override IDockContent HitTest(Point point)
		{
			IDockContent hit = null;
			EachTab((tab, r, v) => { if (r.Contains(point)) hit = tab.Content; return hit != null; });
			return hit;
		}

		protected override Rectangle GetTabBounds(Tab tab)
		{
			Rectangle bounds = Rectangle.Empty;
			EachTab((t, r, v) => { if (t == tab) bounds = r; return t == tab; });
			return bounds;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			AutoHideStripPalette p = DockPanel.Theme.ColorPalette.AutoHideStripDefault;
			e.Graphics.Clear(p.Background);
			using (var pen = new Pen(p.Border))
			using (var brush = new SolidBrush(p.Text))
			using (var vertical = new StringFormat(StringFormatFlags.DirectionVertical) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
			using (var horizontal = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
				EachTab((tab, r, v) =>
				{
					e.Graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
					e.Graphics.DrawString(tab.Content.DockHandler.TabText, Font, brush, r, v ? vertical : horizontal);
					return false;
				});
		}
	}

	/// <summary>Shows where a dragged window would land as a translucent rectangle.</summary>
	internal sealed class SimpleOutline : DockOutlineBase
	{
		DragForm form;

		protected override void OnShow()
		{
			Rectangle r = Target();
			if (form == null || form.IsDisposed)
				form = new DragForm { BackColor = SystemColors.Highlight, Opacity = 0.5, StartPosition = FormStartPosition.Manual };
			if (r.IsEmpty)
			{
				form.Hide();
				return;
			}
			form.Bounds = r;
			form.Show(false);
		}

		protected override void OnClose()
		{
			form?.Dispose(); // not Close: Mono doesn't close a disabled form
			form = null;
		}

		Rectangle Target()
		{
			if (DockTo is DockPane pane)
				return Part(pane.RectangleToScreen(pane.DisplayingRectangle), Dock, 2);
			if (DockTo is DockPanel panel)
				return Part(panel.RectangleToScreen(FlagFullEdge ? panel.DockArea : panel.DocumentWindowBounds), Dock, 4);
			return FloatWindowBounds;
		}

		static Rectangle Part(Rectangle r, DockStyle dock, int share)
		{
			switch (dock)
			{
				case DockStyle.Left: return new Rectangle(r.X, r.Y, r.Width / share, r.Height);
				case DockStyle.Right: return new Rectangle(r.Right - r.Width / share, r.Y, r.Width / share, r.Height);
				case DockStyle.Top: return new Rectangle(r.X, r.Y, r.Width, r.Height / share);
				case DockStyle.Bottom: return new Rectangle(r.X, r.Bottom - r.Height / share, r.Width, r.Height / share);
				case DockStyle.Fill: return r;
				default: return Rectangle.Empty;
			}
		}
	}

	/// <summary>The dock target at an edge of the DockPanel.</summary>
	internal sealed class SimplePanelIndicator : Control, DockPanel.IPanelIndicator
	{
		readonly DockStyle style;
		readonly ThemeBase theme;
		DockStyle status;

		public SimplePanelIndicator(DockStyle style, ThemeBase theme)
		{
			this.style = style;
			this.theme = theme;
			SetStyle(SimpleThemeParts.PaintStyles, true);
			Size = new Size(SimpleThemeParts.Cell, SimpleThemeParts.Cell);
		}

		public DockStyle Status { get => status; set { status = value; Invalidate(); } }

		public DockStyle HitTest(Point pt) => Visible && ClientRectangle.Contains(PointToClient(pt)) ? style : DockStyle.None;

		/// <summary>
		/// The target is a filled cell with its docked side marked in the glyph colour. The themes'
		/// panel indicators show arrow images.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) =>
			SimpleThemeParts.PaintTarget(e.Graphics, ClientRectangle, style, status == style, theme.ColorPalette);
	}

	/// <summary>The cross of dock targets over a pane: top, left, fill, right and bottom cells.</summary>
	internal sealed class SimplePaneIndicator : Control, DockPanel.IPaneIndicator
	{
		const int C = SimpleThemeParts.Cell;
		static readonly (DockStyle style, Rectangle cell)[] Cells =
		{
			(DockStyle.Top, new Rectangle(C, 0, C, C)), (DockStyle.Left, new Rectangle(0, C, C, C)),
			(DockStyle.Fill, new Rectangle(C, C, C, C)), (DockStyle.Right, new Rectangle(2 * C, C, C, C)),
			(DockStyle.Bottom, new Rectangle(C, 2 * C, C, C))
		};
		readonly ThemeBase theme;
		DockStyle status;

		public SimplePaneIndicator(ThemeBase theme)
		{
			this.theme = theme;
			SetStyle(SimpleThemeParts.PaintStyles, true);
			Size = new Size(3 * C, 3 * C);
			DisplayingGraphicsPath = new GraphicsPath();
			DisplayingGraphicsPath.AddRectangle(new Rectangle(C, 0, C, 3 * C));
			DisplayingGraphicsPath.AddRectangle(new Rectangle(0, C, C, C));
			DisplayingGraphicsPath.AddRectangle(new Rectangle(2 * C, C, C, C));
			Region = new Region(DisplayingGraphicsPath);
		}

		public GraphicsPath DisplayingGraphicsPath { get; }

		public DockStyle Status { get => status; set { status = value; Invalidate(); } }

		public DockStyle HitTest(Point pt)
		{
			if (!Visible)
				return DockStyle.None;
			Point p = PointToClient(pt);
			foreach (var c in Cells)
				if (c.cell.Contains(p))
					return c.style;
			return DockStyle.None;
		}

		/// <summary>
		/// Each of the five cells is painted the same way as a panel target. The themes draw this
		/// cross from a single bitmap with per-direction highlight images.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			foreach (var c in Cells)
				SimpleThemeParts.PaintTarget(e.Graphics, c.cell, c.style, status == c.style, theme.ColorPalette);
		}
	}
}
