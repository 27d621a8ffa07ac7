/*
 * Handler signature for events about one programmer model row, with the model as sender.
 */
namespace Lumos.GUI.Windows.Programmer
{
    internal delegate void RowEventHandler(ProgrammerModelRow row, ProgrammerModel sender);
}
