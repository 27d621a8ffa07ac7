using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed radio button.</summary>
	public class LumosRadioButton : RadioButton
	{
	}
}
