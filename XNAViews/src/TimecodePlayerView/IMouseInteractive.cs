using Microsoft.Xna.Framework;
using System.Drawing;
using Point = Microsoft.Xna.Framework.Point;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView {
	internal interface IMouseInteractive {
		// Properties
		bool CanInteract { get; }
		bool InAction { get; }
		bool MouseOver { get; }

		// Methods
		void RaiseMouseClick(Point point);
		void RaiseMouseDoubleClick(Point point);
		void RaiseMouseUp(Point point);
		void RaiseMouseDown(Point point);
		void RaiseMouseMove(Point point);
		void RaiseMouseEnter();
		void RaiseMouseLeave();
		/// <summary>
		/// hit test rectangle with the x value on the timecode
		/// </summary>
		/// <param name="rectangle">rectangle to test against x values</param>
		/// <param name="x">x value on the timecode</param>
		bool IntersectsWith(RectangleF rectangle, params float[] x);
	}
}
