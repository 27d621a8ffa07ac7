using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed label.</summary>
	public class LumosLabel : Label
	{
	}
}
