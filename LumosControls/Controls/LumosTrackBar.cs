using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed track bar.</summary>
	public class LumosTrackBar : TrackBar
	{
	}
}
