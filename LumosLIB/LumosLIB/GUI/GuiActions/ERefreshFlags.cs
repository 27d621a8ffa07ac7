using System;

namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// What a refresh of an action container (or of one action's control) updates.
    /// </summary>
    [Flags]
    public enum ERefreshFlags
    {
        NONE = 0,
        ENABLED = 0x1,
        VISIBLE = 0x2,
        /// <summary>rebuild the controls from the current action list</summary>
        UPDATE_DISPLAY = 0x4,
        CHECKED = 0x8,
        UPDATE_IMAGE = 0x10,
        UPDATE_NAME = 0x20,
        UPDATE_VALUE = 0x40,
        ALL = ENABLED | VISIBLE | UPDATE_DISPLAY | CHECKED | UPDATE_IMAGE | UPDATE_NAME | UPDATE_VALUE
    }
}
