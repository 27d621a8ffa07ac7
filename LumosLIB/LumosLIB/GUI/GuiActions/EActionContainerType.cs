namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// The kind of control an action container is. The values are single bits that EActionItemDisplayType shares:
    /// an action is shown in a container only when its display type has the container type's bit.
    /// </summary>
    public enum EActionContainerType
    {
        NONE = 0,
        MENU_STRIP = 0x1,
        TOOL_STRIP = 0x2,
        CONTEXT_MENU = 0x4,
        STATUS_STRIP = 0x8,
        SUB_MENU = 0x10
    }
}
