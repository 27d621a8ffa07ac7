using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed tab page.</summary>
	public class LumosTabPage : TabPage
	{
		/// <summary>Colour of the line the tab control draws under this page's tab; Empty for none.</summary>
		public Color UnderlignColor { get; set; } = Color.Empty;
	}
}
