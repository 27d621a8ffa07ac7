using Lumos.GUI.Themes;

namespace LumosControls.Theme
{
	/// <summary>A control that draws itself in the colours of the GUI theme it is given.</summary>
	public interface IThemingControl
	{
		IGUITheme Theme { get; set; }
	}
}
