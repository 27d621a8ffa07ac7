namespace LumosLIB.GUI.Windows
{
    /// <summary>The main menu a window or action is listed in.</summary>
    public enum MenuType
    {
        None,
        File,
        Connection,
        ContentManagement,
        Settings,
        Windows,
        Help
    }
}
