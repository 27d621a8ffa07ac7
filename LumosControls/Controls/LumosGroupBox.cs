using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed group box.</summary>
	public class LumosGroupBox : GroupBox
	{
	}
}
