/*
 * Callback that reports progress through out parameters: a nullable bar value and a text.
 */
namespace Lumos.GUI.Windows
{
    public delegate void WaitProgressDelegate(out int? barvalue, out string text);
}
