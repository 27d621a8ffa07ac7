// Stand-in for the base class of DockPanelSuite's VS2015 themes (its theme package isn't served): a ThemeBase
// with the plain painting of SimpleThemeParts in light VS2015 colours. A subclass changes the colours by setting
// entries of ColorPalette in its constructor.
using System.Drawing;

namespace WeifenLuo.WinFormsUI.Docking
{
	public abstract class VS2015ThemeBase : ThemeBase
	{
		protected VS2015ThemeBase()
		{
			ColorPalette = new DockPanelColorPalette(new SimplePalette(Color.FromArgb(238, 238, 242), Color.FromArgb(30, 30, 30),
				Color.FromArgb(0, 122, 204), Color.White, Color.FromArgb(204, 206, 219), Color.FromArgb(30, 30, 30),
				Color.FromArgb(204, 206, 219)));
			SimpleThemeParts.Install(Extender);
		}
	}
}
