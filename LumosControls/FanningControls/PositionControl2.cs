namespace LumosControls.FanningControls
{
	/// <summary>
	/// The position control of the position panel. It has one display style, so
	/// <see cref="DisplayStyleButton"/> (a switch button for it) shows nothing either way.
	/// </summary>
	public class PositionControl2 : PositionControl
	{
		public bool DisplayStyleButton { get; set; }
	}
}
