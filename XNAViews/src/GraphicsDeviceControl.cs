/*
 * Hosts an XNA graphics device inside a Windows Forms control and turns each paint into a call of
 * the subclass's Draw. The device and its shared resources are made once the control is created,
 * and only then do the subclass hooks and Initialize run. Every paint after that sizes the back
 * buffer to the client area, resets viewport and scissor, and lets Draw render. It then copies the
 * device's BackBuffer image onto the paint surface, or clears the surface when nothing was drawn.
 * Paint counts feed per-second rates, and a disposed device or repeated Draw exceptions raise a
 * one-time damage event, while key events keep a list of held keys that presses and releases the
 * registered shortcuts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lumos.GUI.Themes;
using LumosLIB.Kernel.Log;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.symefen.lumos.XNAViews.Tools;
using Shortcut = org.symefen.lumos.XNAViews.Tools.Shortcut;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;

namespace org.symefen.lumos.XNAViews
{
	/// <summary>
	/// A Windows Forms control that owns a graphics device and lets its subclass draw into it on every paint.
	/// Keys pressed on the control trigger the registered shortcuts.
	/// </summary>
	public abstract class GraphicsDeviceControl : ScrollableControl
	{
		public static readonly ILumosLog LOGGING = LumosLogger.getInstance(typeof(GraphicsDeviceControl));

		/// <summary>
		/// Whether the views run as their own program (their test harness) rather than inside the GUI.
		/// </summary>
		public static bool IsRunAsOwnInstance
		{
			// True only when the process was started from this assembly itself.
			get { return Assembly.GetEntryAssembly() == typeof(GraphicsDeviceControl).Assembly; }
		}

		private IGUITheme theme;
		private readonly List<DebugOverlayDelegate> debugOverlayLeft = new List<DebugOverlayDelegate>();
		private readonly List<DebugOverlayDelegate> debugOverlayRight = new List<DebugOverlayDelegate>();
		private readonly Stopwatch statistics = new Stopwatch();
		/// <summary>
		/// frames counts paints that reached Draw, and draws counts those whose image was shown;
		/// both restart every second. failures counts Draw exceptions in a row.
		/// </summary>
		private int frames, draws, failures;
		/// <summary>
		/// Keeps ControlIsIrreparablyDamaged from being raised more than once.
		/// </summary>
		private bool damaged;

		protected GraphicsDeviceControl()
		{
			// Opaque and AllPaintingInWmPaint stop Windows Forms from erasing the background
			// before OnPaint covers the whole client area. ResizeRedraw repaints everything on
			// resize, which is when the back buffer is resized. Selectable lets the control take
			// focus and so receive the key events below.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
			AvailableShortcuts = new List<Shortcut>();
			ActiveShortcuts = new List<Shortcut>();
			PressedKeys = new List<Keys>();
		}

		public GraphicsDevice GraphicsDevice { get; private set; }
		public SpriteBatch SpriteBatch { get; private set; }
		public ContentManager ContentManager { get; private set; }
		/// <summary>A white pixel, stretched and tinted to fill rectangles.</summary>
		public Texture2D SimpleTexture { get; private set; }
		public SpriteFont StandartFont { get; private set; }
		public BasicEffect BasicEffect { get; private set; }
		/// <summary>Runs from the creation of the graphics device on.</summary>
		public Stopwatch Timer { get; private set; }

		/// <summary>The mouse in client coordinates of this control.</summary>
		public MouseState MouseState
		{
			get
			{
				// Before the window handle exists PointToClient can't be used, so the screen
				// position is returned unchanged.
				System.Drawing.Point p = IsHandleCreated ? PointToClient(Control.MousePosition) : Control.MousePosition;
				MouseButtons b = Control.MouseButtons;
				// A button counts as pressed when its flag is set in Control.MouseButtons; the
				// wheel value and extra buttons stay at their defaults.
				Func<MouseButtons, Microsoft.Xna.Framework.Input.ButtonState> s = m => (b & m) != 0 ? Microsoft.Xna.Framework.Input.ButtonState.Pressed : Microsoft.Xna.Framework.Input.ButtonState.Released;
				return new MouseState(p.X, p.Y, s(MouseButtons.Left), s(MouseButtons.Middle), s(MouseButtons.Right));
			}
		}

		public List<Keys> PressedKeys { get; private set; }
		public List<Shortcut> AvailableShortcuts { get; private set; }
		public List<Shortcut> ActiveShortcuts { get; private set; }

		/// <summary>Paints whose drawing was refused by the view.</summary>
		public long DropedFrames { get; private set; }
		public double FramesPerSecond { get; private set; }
		public double DrawsPerSecond { get; private set; }

		/// <summary>The transformation from the view's world to client coordinates.</summary>
		public virtual Matrix TransformMatrix
		{
			// With the identity, world and client coordinates are the same until a subclass
			// overrides this; InvalidateTransform uses whatever is returned here.
			get { return Matrix.Identity; }
		}

		public virtual IGUITheme Theme
		{
			get { return theme; }
			set
			{
				theme = value;
				// The hook runs only for a non-null theme, but a repaint is requested either way.
				if (theme != null)
					OnThemeChanged();
				Invalidate();
			}
		}

		public event EventHandler GraphicsDeviceChangedEvent;

		/// <summary>Raised once when the control can't draw any more: its graphics device is gone or drawing failed ten times in a row.</summary>
		public event EventHandler ControlIsIrreparablyDamaged;

		protected virtual void OnThemeChanged()
		{
		}

		/// <summary>Called once, after the graphics device was made.</summary>
		protected abstract void Initialize();

		/// <summary>Draws the part of the view in <paramref name="clipingRectangle"/> (client coordinates); false when nothing could be drawn.</summary>
		protected abstract bool Draw(XnaRectangle clipingRectangle);

		protected virtual void GraphicsDeviceChanged(GraphicsDevice newGraphicsDevice)
		{
		}

		public void AddDebugOverlayDelegateLeft(DebugOverlayDelegate overlay)
		{
			debugOverlayLeft.Add(overlay);
		}

		public void AddDebugOverlayDelegateRight(DebugOverlayDelegate overlay)
		{
			debugOverlayRight.Add(overlay);
		}

		/// <summary>Sets the viewport, limited to the back buffer, and gives it back.</summary>
		public Viewport SetViewport(int x, int y, int width, int height)
		{
			return SetViewport(GraphicsDevice, x, y, width, height);
		}

		/// <summary>Sets the viewport of <paramref name="graphicsDevice"/>, limited to its back buffer, and gives it back.</summary>
		public static Viewport SetViewport(GraphicsDevice graphicsDevice, int x, int y, int width, int height)
		{
			PresentationParameters pp = graphicsDevice.PresentationParameters;
			// Each edge is clamped into the back buffer, and right and bottom never fall below
			// left and top, so the size is never negative. With an 800x600 buffer, (700, -50, 200,
			// 100) gives left 700, top 0, right 800 and bottom 50, a 100x50 viewport; a rectangle
			// wholly outside gives size zero.
			int left = Math.Max(0, Math.Min(x, pp.BackBufferWidth)), top = Math.Max(0, Math.Min(y, pp.BackBufferHeight));
			int right = Math.Max(left, Math.Min(x + width, pp.BackBufferWidth)), bottom = Math.Max(top, Math.Min(y + height, pp.BackBufferHeight));
			Viewport viewport = new Viewport(left, top, right - left, bottom - top);
			graphicsDevice.Viewport = viewport;
			return viewport;
		}

		/// <summary>The axis-parallel bounds of <paramref name="rectangle"/> after the transformation <paramref name="matrix"/>.</summary>
		public static RectangleF CalculateBoundingRectangle(RectangleF rectangle, Matrix matrix)
		{
			Vector2[] corners =
			{
				new Vector2(rectangle.Left, rectangle.Top), new Vector2(rectangle.Right, rectangle.Top),
				new Vector2(rectangle.Left, rectangle.Bottom), new Vector2(rectangle.Right, rectangle.Bottom)
			};
			// All four corners are transformed in place, so the result also holds for rotation or
			// mirroring, where the transformed top-left need not stay the top-left.
			Vector2.Transform(corners, ref matrix, corners);
			float left = corners.Min(c => c.X), top = corners.Min(c => c.Y);
			return new RectangleF(left, top, corners.Max(c => c.X) - left, corners.Max(c => c.Y) - top);
		}

		/// <summary>Invalidates the client area that shows the world rectangle <paramref name="rectangle"/>.</summary>
		public void InvalidateTransform(System.Drawing.Rectangle rectangle)
		{
			RectangleF r = CalculateBoundingRectangle(rectangle, TransformMatrix);
			// The bounds are rounded outward and widened by one pixel on each side: a transformed
			// span from 10.3 to 20.6 invalidates 9 to 22.
			Invalidate(System.Drawing.Rectangle.FromLTRB((int)Math.Floor(r.Left) - 1, (int)Math.Floor(r.Top) - 1, (int)Math.Ceiling(r.Right) + 1, (int)Math.Ceiling(r.Bottom) + 1));
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// No device is made in the designer, and none is made twice if the control is created
			// again.
			if (GraphicsDevice == null && !DesignMode)
				CreateGraphicsDevice();
		}

		private void CreateGraphicsDevice()
		{
			// The client area can be zero-sized before layout or when minimized, so the back
			// buffer is kept at least 1x1.
			GraphicsDevice = new GraphicsDevice(new PresentationParameters
			{
				BackBufferWidth = Math.Max(1, ClientSize.Width),
				BackBufferHeight = Math.Max(1, ClientSize.Height),
				DeviceWindowHandle = Handle
			});
			// The ContentManager finds the device through the DeviceService below and loads assets
			// from the "Content" folder.
			ContentManager = new ContentManager(new DeviceService(GraphicsDevice), "Content");
			SpriteBatch = new SpriteBatch(GraphicsDevice);
			SimpleTexture = new Texture2D(GraphicsDevice, 1, 1);
			SimpleTexture.SetData(new[] { Microsoft.Xna.Framework.Color.White });
			StandartFont = ContentManager.Load<SpriteFont>("hudFont8");
			BasicEffect = new BasicEffect(GraphicsDevice);
			Timer = Stopwatch.StartNew();
			statistics.Start();
			// All shared resources exist before the subclass hook, the event and Initialize run,
			// so each of them can use them.
			GraphicsDeviceChanged(GraphicsDevice);
			GraphicsDeviceChangedEvent?.Invoke(this, EventArgs.Empty);
			Initialize();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Without a device (designer, or not yet created) the area is just cleared; a device
			// that has been disposed also marks the control damaged.
			if (GraphicsDevice == null || GraphicsDevice.IsDisposed)
			{
				e.Graphics.Clear(BackColor);
				if (GraphicsDevice != null)
					RaiseDamaged();
				return;
			}
			System.Drawing.Size size = ClientSize;
			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			// The device is reset only on a real size change and never to zero size, so a
			// minimized control keeps its old buffer.
			if (size.Width > 0 && size.Height > 0 && (pp.BackBufferWidth != size.Width || pp.BackBufferHeight != size.Height))
			{
				pp.BackBufferWidth = size.Width;
				pp.BackBufferHeight = size.Height;
				GraphicsDevice.Reset(pp);
			}
			// Drawing goes to the back buffer with a full-size viewport and scissor on every
			// paint, whatever a previous Draw left set.
			GraphicsDevice.SetRenderTarget(null);
			GraphicsDevice.Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
			GraphicsDevice.ScissorRectangle = new XnaRectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
			frames++;
			bool drawn = false;
			try
			{
				drawn = Draw(new XnaRectangle(e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height));
				// Any Draw call that returns, even with false, ends a failure streak; the tenth
				// exception in a row marks the control damaged.
				failures = 0;
			}
			catch (Exception ex)
			{
				LOGGING.Error("Drawing {0} failed", ex, GetType().Name);
				if (++failures >= 10)
					RaiseDamaged();
			}
			// drawn stays false both when Draw refused and when it threw, so both count as dropped
			// frames.
			if (drawn)
			{
				draws++;
				e.Graphics.DrawImageUnscaled(GraphicsDevice.BackBuffer, 0, 0);
				if (XNARuntimeParameters.DebugOverlay)
					DrawDebugOverlay(e.Graphics);
			}
			else
			{
				DropedFrames++;
				e.Graphics.Clear(BackColor);
			}
			if (statistics.ElapsedMilliseconds >= 1000)
			{
				// Rates are counts over the real elapsed time: 45 paints in 1125 ms give 40 frames
				// per second.
				FramesPerSecond = frames * 1000.0 / statistics.ElapsedMilliseconds;
				DrawsPerSecond = draws * 1000.0 / statistics.ElapsedMilliseconds;
				frames = draws = 0;
				statistics.Restart();
			}
		}

		private void RaiseDamaged()
		{
			if (damaged)
				return;
			damaged = true;
			ControlIsIrreparablyDamaged?.Invoke(this, EventArgs.Empty);
		}

		private void DrawDebugOverlay(Graphics g)
		{
			using (SolidBrush brush = new SolidBrush(System.Drawing.Color.Yellow))
			{
				// Every overlay delegate is called once per debug paint, and each gives one line.
				string left = string.Join(Environment.NewLine, debugOverlayLeft.Select(d => d()));
				string right = string.Join(Environment.NewLine, debugOverlayRight.Select(d => d()));
				g.DrawString(left, Font, brush, 2, 2);
				SizeF size = g.MeasureString(right, Font);
				// The right block is measured so it ends 2 pixels from the right edge.
				g.DrawString(right, Font, brush, ClientSize.Width - size.Width - 2, 2);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// A held key repeats KeyDown, so each key is stored once.
			if (!PressedKeys.Contains(e.KeyCode))
				PressedKeys.Add(e.KeyCode);
			// Iterates over a copy so a Press handler can change AvailableShortcuts. A shortcut
			// fires once, when its last missing key goes down: for keys Control and C, holding
			// Control and then pressing C presses it, and further KeyDowns don't press it again
			// while it stays active.
			foreach (Shortcut shortcut in AvailableShortcuts.ToList())
				if (!ActiveShortcuts.Contains(shortcut) && shortcut.Keys.All(PressedKeys.Contains))
				{
					ActiveShortcuts.Add(shortcut);
					shortcut.Press();
				}
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			PressedKeys.Remove(e.KeyCode);
			// Releases each active shortcut that lost one of its keys; the others stay active.
			ReleaseShortcuts();
			base.OnKeyUp(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Key-up events won't reach an unfocused control, so all keys are dropped and every
			// active shortcut is released.
			PressedKeys.Clear();
			ReleaseShortcuts();
			base.OnLostFocus(e);
		}

		private void ReleaseShortcuts()
		{
			// A copy is iterated because the loop removes from ActiveShortcuts.
			foreach (Shortcut shortcut in ActiveShortcuts.Where(s => !s.Keys.All(PressedKeys.Contains)).ToList())
			{
				ActiveShortcuts.Remove(shortcut);
				shortcut.Release();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && GraphicsDevice != null)
			{
				// Content and resources made on the device are released before the device itself.
				ContentManager?.Unload();
				SpriteBatch?.Dispose();
				SimpleTexture?.Dispose();
				BasicEffect?.Dispose();
				GraphicsDevice.Dispose();
			}
			base.Dispose(disposing);
		}

		private class DeviceService : IServiceProvider, IGraphicsDeviceService
		{
			public DeviceService(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

			public GraphicsDevice GraphicsDevice { get; private set; }

			/// <summary>
			/// Only IGraphicsDeviceService requests get an answer; any other type gets null.
			/// </summary>
			public object GetService(Type serviceType) => serviceType == typeof(IGraphicsDeviceService) ? this : null;
		}
	}
}
