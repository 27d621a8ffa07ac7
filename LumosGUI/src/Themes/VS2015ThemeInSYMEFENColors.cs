using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI.Themes
{
    /// <summary>
    /// The VS2015 docking theme painted in the colours of a GUI theme: the background and unselected tabs
    /// in BackColor, the active caption and tab in SelectedColor, inactive ones in BackColorTools, text in ForeColor.
    /// </summary>
    public class VS2015ThemeInSYMEFENColors : VS2015ThemeBase
    {
        public VS2015ThemeInSYMEFENColors(IGUITheme theme)
        {
            DockPanelColorPalette p = ColorPalette;
            p.MainWindowActive.Background = p.AutoHideStripDefault.Background = p.TabUnselected.Background = p.DockTarget.ButtonBackground = theme.BackColor;
            p.ToolWindowCaptionActive.Background = p.TabSelectedActive.Background = p.DockTarget.GlyphArrow = theme.SelectedColor;
            p.ToolWindowCaptionInactive.Background = p.TabSelectedInactive.Background = theme.BackColorTools;
            p.AutoHideStripDefault.Text = p.TabUnselected.Text = p.TabSelectedActive.Text = p.TabSelectedInactive.Text =
                p.ToolWindowCaptionActive.Text = p.ToolWindowCaptionInactive.Text = theme.ForeColor;
        }
    }
}
