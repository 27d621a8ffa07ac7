using Microsoft.Xna.Framework.Content.Pipeline;

namespace org.symefen.lumos.XNAViews.Tools
{
    /// <summary>
    /// The context in which the views compile their own effects at run time.
    /// </summary>
    public class MyContext : ContentProcessorContext
    {
    }
}
