using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed rich text box.</summary>
	public class LumosRichTextBox : RichTextBox
	{
	}
}
