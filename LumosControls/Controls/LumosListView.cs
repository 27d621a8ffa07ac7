using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed list view (double buffered against flicker).</summary>
	public class LumosListView : ListView
	{
		public LumosListView()
		{
			DoubleBuffered = true;
		}
	}
}
