using System;

namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// Where an action may be shown (the EActionContainerType bits) and how its control looks (the other flags).
    /// </summary>
    [Flags]
    public enum EActionItemDisplayType
    {
        NONE = 0,

        MENU_STRIP = EActionContainerType.MENU_STRIP,
        TOOL_STRIP = EActionContainerType.TOOL_STRIP,
        CONTEXT_MENU = EActionContainerType.CONTEXT_MENU,
        STATUS_STRIP = EActionContainerType.STATUS_STRIP,
        /// <summary>a menu entry: menu strips and context menus</summary>
        MENU = MENU_STRIP | CONTEXT_MENU,
        ALL = MENU_STRIP | TOOL_STRIP | CONTEXT_MENU | STATUS_STRIP,

        /// <summary>with sub actions: a drop-down list of them</summary>
        COMBOBOX = 0x100,
        TRACK_BAR = 0x200,
        PROGRESS_BAR = 0x400,
        IMAGE_ONLY = 0x1000,
        TEXT_ONLY = 0x2000,
        /// <summary>image beside the text (top level items otherwise put it above)</summary>
        HORIZONTAL = 0x4000,
        ALIGN_RIGHT = 0x8000
    }
}
