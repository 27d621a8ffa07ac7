using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed tab page.</summary>
	public class LumosTabPage : TabPage
	{
	}
}
