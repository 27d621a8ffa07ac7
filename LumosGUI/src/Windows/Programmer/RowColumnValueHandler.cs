/*
 * Handler signature reporting a value for a named column of a programmer model row.
 */
using org.symefen.lumos.Kernel.SceneList;
namespace Lumos.GUI.Windows.Programmer
{
    internal delegate void RowColumnValueHandler(string columnName, ProgrammerModelRow sender, ProgrammerModelValue value);
}
