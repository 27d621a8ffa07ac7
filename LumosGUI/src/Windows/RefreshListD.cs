/*
 * Handler signature for a list refresh notification that passes only the sender.
 */
namespace Lumos.GUI.Windows
{
    public delegate void RefreshListD(object sender);
}
