/*
 * Handler signature for events about one programmer model column, passing the model as sender.
 */
namespace Lumos.GUI.Windows.Programmer
{
    internal delegate void ColumnEventHandler(ProgrammerModelColumn column,ProgrammerModel sender);
}
