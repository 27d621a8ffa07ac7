/*
 * Undoable command; Perform and Undo each receive a list of commands to work with as the stack.
 */
using System.Collections.Generic;

namespace Lumos.GUI.Windows.Softdesk.Commands
{
    public interface ICommand
    {
        void Perform(List<ICommand> stack);
        
        void Undo(List<ICommand> stack);
    }
}
