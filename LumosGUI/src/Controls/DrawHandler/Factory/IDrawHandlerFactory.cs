namespace Lumos.GUI.Controls.DrawHandler.Factory
{
    /// <summary>
    /// Makes the IPropertyGridHandler that fits the object selected in a LumosPropertyGrid.
    /// </summary>
    public interface IDrawHandlerFactory
    {
        /// <summary>
        /// Whether the handler stays active when the selection becomes null.
        /// </summary>
        bool InvokeHandlerOnNull(IPropertyGridHandler handler);

        /// <summary>
        /// Whether the current handler can go on showing the value.
        /// </summary>
        bool IsMatchingHandler(IPropertyGridHandler handler, object value);

        IPropertyGridHandler CreateHandler(LumosPropertyGrid grid, object value);
    }
}
