using System;

namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// An action (menu item, tool strip button ...) offered by a provider. It lives in LumosLIB, not in the GUI,
    /// because the project explorer contract (LumosLIB.GUI.Windows.ProjectExplorer) hands these out: its members
    /// (and the enums and delegates they use) belong in this folder.
    /// </summary>
    public class ActionItemMetadata
    {
    }

    public enum EMouseButtons
    {
        NONE,
        Left,
        Right,
        Middle
    }
}
