namespace Lumos.GUI.Windows
{
    /// <summary>
    /// The group a window's entry sits in within its main menu (see BaseWindow.MenuGroup).
    /// </summary>
    public enum EMenuGroups
    {
        Display,
        Control,
        Programming,
        Configuration,
    }
}
