namespace Lumos.GUI.Actions
{
    /// <summary>
    /// How an action ID is matched when an action is looked up in a container.
    /// </summary>
    public enum ESearchMode
    {
        EXACT,
        CONTAINS,
        STARTS_WITH,
        ENDS_WITH
    }
}
