// Stand-in for XNA (Microsoft.Xna.Framework.Input): the mouse state read from Windows Forms.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
	public enum ButtonState { Released, Pressed }

	/// <summary>
	/// Unlike XNA's MouseState, this stub has no scroll wheel value and no XButton1 or XButton2, so
	/// the constructor takes only the position and three buttons.
	/// </summary>
	public struct MouseState
	{
		public MouseState(int x, int y, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton) : this()
		{
			X = x; Y = y; LeftButton = leftButton; MiddleButton = middleButton; RightButton = rightButton;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public ButtonState LeftButton { get; private set; }
		public ButtonState MiddleButton { get; private set; }
		public ButtonState RightButton { get; private set; }
	}

	public static class Mouse
	{
		/// <summary>The window whose client coordinates the state is given in.</summary>
		public static IntPtr WindowHandle { get; set; }

		public static MouseState GetState()
		{
			System.Drawing.Point p = Control.MousePosition;
			Control window = WindowHandle == IntPtr.Zero ? null : Control.FromHandle(WindowHandle);
			if (window != null && !window.IsDisposed)
				p = window.PointToClient(p);
			MouseButtons buttons = Control.MouseButtons;
			Func<MouseButtons, ButtonState> state = b => (buttons & b) != 0 ? ButtonState.Pressed : ButtonState.Released;
			return new MouseState(p.X, p.Y, state(MouseButtons.Left), state(MouseButtons.Middle), state(MouseButtons.Right));
		}
	}
}
