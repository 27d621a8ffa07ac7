using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed push button of the GUI.</summary>
	public class LumosButton : Button
	{
	}
}
