using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The grid that shows which matrix pixels are patched (the GUI only gives it a tool tip).</summary>
	public class MatrixPatchingGrid : Control
	{
	}
}
