// Stand-in for the Skybound VisualTips library (rich tool tips with title, text, image and footer):
// only the members the GUI calls, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Skybound.VisualTips.Rendering;

namespace Skybound.VisualTips
{
	public enum VisualTipDisplayMode
	{
		Default,
		WinFormsTool,
		/// <summary>The tip stays shown when the mouse leaves its control, until HideTip is called.</summary>
		ManualHide
	}

	public class VisualTip
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public Image Image { get; set; }
		public string FooterText { get; set; }
		public Image FooterImage { get; set; }
		public int MaximumWidth { get; set; } = 300;
		public bool HideFooter { get; set; }
		/// <summary>The provider the tip was set on.</summary>
		public VisualTipProvider Provider { get; internal set; }
	}

	public class VisualTipEventArgs : EventArgs
	{
		public VisualTipEventArgs(object instance)
		{
			Instance = instance;
		}

		/// <summary>The component whose tip was shown.</summary>
		public object Instance { get; private set; }
	}

	/// <summary>
	/// Shows the tip set for a control or tool strip item when the mouse rests on it, and raises AccessKeyPressed
	/// when the access key is pressed while a tip is shown.
	/// </summary>
	public class VisualTipProvider : Component
	{
		private readonly Dictionary<object, VisualTip> _tips = new Dictionary<object, VisualTip>();
		private readonly Timer _timer = new Timer();
		private object _hovered;
		private TipWindow _window;
		private object _shownFor;

		public VisualTipProvider()
		{
			_timer.Tick += (s, e) =>
			{
				_timer.Stop();
				VisualTip tip;
				if (_hovered != null && _tips.TryGetValue(_hovered, out tip))
					Show(_hovered, tip, new Rectangle(Control.MousePosition, Size.Empty));
			};
		}

		public VisualTipProvider(IContainer container) : this()
		{
			container.Add(this);
		}

		public VisualTipDisplayMode DisplayMode { get; set; }
		public int InitialDelay { get; set; } = 500;
		public int ReshowDelay { get; set; } = 100;
		public bool ShowAlways { get; set; }
		public int MaximumWidth { get; set; } = 300;
		public VisualTipRenderer Renderer { get; set; } = new VisualTipOfficeRenderer();
		public Image FooterImage { get; set; }
		public string FooterText { get; set; }
		public Shortcut AccessKey { get; set; }
		public event EventHandler<VisualTipEventArgs> AccessKeyPressed;

		public bool IsTipDisplayed
		{
			get { return _window != null && _window.Visible; }
		}

		public void SetVisualTip(object component, VisualTip tip)
		{
			bool known = _tips.ContainsKey(component);
			_tips[component] = tip;
			if (tip != null)
				tip.Provider = this;
			var item = component as ToolStripItem;
			if (item != null && !known)
			{
				item.MouseHover += (s, e) => Hovered(item);
				item.MouseLeave += (s, e) => Left();
			}
			var control = component as Control;
			if (control == null || known)
				return;
			control.MouseHover += (s, e) => Hovered(control);
			control.MouseLeave += (s, e) => Left();
			control.KeyDown += (s, e) =>
			{
				if (IsTipDisplayed && (Keys)AccessKey == e.KeyData && AccessKeyPressed != null)
					AccessKeyPressed(this, new VisualTipEventArgs(_shownFor));
			};
		}

		private void Hovered(object component)
		{
			_hovered = component;
			_timer.Interval = Math.Max(1, Math.Min(InitialDelay, int.MaxValue / 2));
			if (InitialDelay != int.MaxValue)
				_timer.Start();
		}

		private void Left()
		{
			_timer.Stop();
			_hovered = null;
			if (DisplayMode != VisualTipDisplayMode.ManualHide)
				HideTip();
		}

		/// <summary>Shows the tip beside the excluded rectangle (in screen coordinates).</summary>
		public void ShowTip(VisualTip tip, Rectangle exclude)
		{
			object owner = null;
			foreach (var pair in _tips)
				if (pair.Value == tip)
					owner = pair.Key;
			Show(owner, tip, exclude);
		}

		private void Show(object owner, VisualTip tip, Rectangle exclude)
		{
			HideTip();
			if (tip.FooterText == null)
				tip.FooterText = FooterText;
			if (tip.FooterImage == null)
				tip.FooterImage = FooterImage;
			tip.MaximumWidth = Math.Max(tip.MaximumWidth, MaximumWidth);
			_shownFor = owner;
			_window = new TipWindow(Renderer, tip);
			_window.Location = new Point(exclude.Left, exclude.Bottom + 2);
			_window.Show();
		}

		public void HideTip()
		{
			if (_window == null)
				return;
			_window.Close();
			_window.Dispose();
			_window = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				HideTip();
				_timer.Dispose();
			}
			base.Dispose(disposing);
		}

		private class TipWindow : Form
		{
			private readonly VisualTipRenderer _renderer;
			private readonly VisualTip _tip;
			private readonly VisualTipLayout _layout;

			public TipWindow(VisualTipRenderer renderer, VisualTip tip)
			{
				_renderer = renderer;
				_tip = tip;
				_layout = renderer.CreateLayout(tip);
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				TopMost = true;
				StartPosition = FormStartPosition.Manual;
				Size = new Size(_layout.WindowBounds.Right, _layout.WindowBounds.Bottom);
				var mask = renderer.CreateMaskRegion(tip, _layout);
				if (mask != null)
					Region = mask;
			}

			protected override bool ShowWithoutActivation
			{
				get { return true; }
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				_renderer.Draw(e, _tip, _layout);
			}
		}
	}
}

namespace Skybound.VisualTips.Rendering
{
	public enum VisualTipRenderElement
	{
		Header,
		Title,
		Text,
		Image,
		FooterImage,
		FooterText
	}

	public enum VisualTipOfficePreset
	{
		AutoSelect
	}

	public enum VisualTipOfficeBackgroundEffect
	{
		None
	}

	public class VisualTipLayout
	{
		private readonly Dictionary<VisualTipRenderElement, Rectangle> _bounds = new Dictionary<VisualTipRenderElement, Rectangle>();

		public Rectangle WindowBounds { get; set; }
		public Rectangle ShadowBounds { get; set; }

		public Rectangle GetElementBounds(VisualTipRenderElement element)
		{
			Rectangle r;
			return _bounds.TryGetValue(element, out r) ? r : Rectangle.Empty;
		}

		public void SetElementBounds(VisualTipRenderElement element, Rectangle bounds)
		{
			_bounds[element] = bounds;
		}
	}

	/// <summary>
	/// Lays out and paints a tip window: the shadow, the window, then each element.
	/// </summary>
	public abstract class VisualTipRenderer
	{
		internal VisualTipLayout CreateLayout(VisualTip tip)
		{
			return OnCreateLayout(tip);
		}

		internal Region CreateMaskRegion(VisualTip tip, VisualTipLayout layout)
		{
			return OnCreateMaskRegion(tip, layout);
		}

		internal void Draw(PaintEventArgs e, VisualTip tip, VisualTipLayout layout)
		{
			OnDrawShadow(e, tip, layout);
			OnDrawWindow(e, tip, layout);
			foreach (VisualTipRenderElement element in Enum.GetValues(typeof(VisualTipRenderElement)))
				OnDrawElement(e, tip, layout, element);
		}

		protected abstract VisualTipLayout OnCreateLayout(VisualTip tip);

		protected virtual Region OnCreateMaskRegion(VisualTip tip, VisualTipLayout layout)
		{
			return null;
		}

		protected virtual void OnDrawShadow(PaintEventArgs e, VisualTip tip, VisualTipLayout layout)
		{
		}

		protected abstract void OnDrawWindow(PaintEventArgs e, VisualTip tip, VisualTipLayout layout);

		protected abstract void OnDrawElement(PaintEventArgs e, VisualTip tip, VisualTipLayout layout, VisualTipRenderElement element);
	}

	/// <summary>Plain tip look: title in bold over the text, image below, footer last.</summary>
	public class VisualTipOfficeRenderer : VisualTipRenderer
	{
		private const int Padding = 4;

		public VisualTipOfficePreset Preset { get; set; }
		public VisualTipOfficeBackgroundEffect BackgroundEffect { get; set; }

		protected override VisualTipLayout OnCreateLayout(VisualTip tip)
		{
			var layout = new VisualTipLayout();
			using (var g = Graphics.FromHwnd(IntPtr.Zero))
			using (var bold = new Font(SystemFonts.DefaultFont, FontStyle.Bold))
			{
				int y = Padding;
				int right = 0;
				Action<VisualTipRenderElement, Size> place = (element, size) =>
				{
					layout.SetElementBounds(element, new Rectangle(Padding, y, size.Width, size.Height));
					y += size.Height + (size.Height > 0 ? Padding : 0);
					right = Math.Max(right, size.Width);
				};
				place(VisualTipRenderElement.Title, Measure(g, tip.Title, bold, tip.MaximumWidth));
				place(VisualTipRenderElement.Text, Measure(g, tip.Text, SystemFonts.DefaultFont, tip.MaximumWidth));
				place(VisualTipRenderElement.Image, tip.Image != null ? tip.Image.Size : Size.Empty);
				if (!tip.HideFooter)
				{
					place(VisualTipRenderElement.FooterImage, tip.FooterImage != null ? tip.FooterImage.Size : Size.Empty);
					place(VisualTipRenderElement.FooterText, Measure(g, tip.FooterText, SystemFonts.DefaultFont, tip.MaximumWidth));
				}
				layout.WindowBounds = new Rectangle(0, 0, right + 2 * Padding, y);
				layout.ShadowBounds = layout.WindowBounds;
			}
			return layout;
		}

		private static Size Measure(Graphics g, string text, Font font, int width)
		{
			return string.IsNullOrEmpty(text) ? Size.Empty : Size.Ceiling(g.MeasureString(text, font, width));
		}

		protected override void OnDrawWindow(PaintEventArgs e, VisualTip tip, VisualTipLayout layout)
		{
			e.Graphics.FillRectangle(SystemBrushes.Info, layout.WindowBounds);
			var border = layout.WindowBounds;
			border.Width -= 1;
			border.Height -= 1;
			e.Graphics.DrawRectangle(SystemPens.InfoText, border);
		}

		protected override void OnDrawElement(PaintEventArgs e, VisualTip tip, VisualTipLayout layout, VisualTipRenderElement element)
		{
			var bounds = layout.GetElementBounds(element);
			if (bounds.Width <= 0 || bounds.Height <= 0)
				return;
			switch (element)
			{
				case VisualTipRenderElement.Title:
					using (var bold = new Font(SystemFonts.DefaultFont, FontStyle.Bold))
						e.Graphics.DrawString(tip.Title, bold, SystemBrushes.InfoText, bounds);
					break;
				case VisualTipRenderElement.Text:
					e.Graphics.DrawString(tip.Text, SystemFonts.DefaultFont, SystemBrushes.InfoText, bounds);
					break;
				case VisualTipRenderElement.FooterText:
					e.Graphics.DrawString(tip.FooterText, SystemFonts.DefaultFont, SystemBrushes.InfoText, bounds);
					break;
				case VisualTipRenderElement.Image:
					e.Graphics.DrawImage(tip.Image, bounds);
					break;
				case VisualTipRenderElement.FooterImage:
					e.Graphics.DrawImage(tip.FooterImage, bounds);
					break;
			}
		}
	}
}
