using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed progress bar.</summary>
	public class LumosProgressBar : ProgressBar
	{
	}
}
