namespace LumosControls.Controls.ProgressBarEx
{
	/// <summary>The extended progress bar.</summary>
	public class ProgressBar : System.Windows.Forms.ProgressBar
	{
	}
}
