using System.Drawing;

namespace org.symefen.lumos.XNAViews.StageView {
	public static class IconConstants {
		/// <summary>
		/// The size of a new icon on the stage.
		/// </summary>
		public static readonly Size DefaultIconSize = new Size(64, 64);
	}
}
