// Stand-in for DockPanelSuite's VS2005 theme (its theme package isn't served): a ThemeBase with the plain
// painting of SimpleThemeParts in the system colours.
using System.Drawing;

namespace WeifenLuo.WinFormsUI.Docking
{
	public class VS2005Theme : ThemeBase
	{
		public VS2005Theme()
		{
			ColorPalette = new DockPanelColorPalette(new SimplePalette(SystemColors.Control, SystemColors.ControlText,
				SystemColors.ActiveCaption, SystemColors.ActiveCaptionText, SystemColors.InactiveCaption,
				SystemColors.InactiveCaptionText, SystemColors.ControlDark));
			SimpleThemeParts.Install(Extender);
		}
	}
}
