using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed list box.</summary>
	public class LumosListBox : ListBox
	{
	}
}
