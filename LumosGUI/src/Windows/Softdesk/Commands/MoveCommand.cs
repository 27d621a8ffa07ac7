/*
 * Holds a softdesk control's position from before a move so it can be restored. Perform only
 * pushes the command onto the caller's undo stack; Undo puts the control back and pops it.
 */
using System.Collections.Generic;
using System.Windows;
using Lumos.GUI.Windows.Softdesk.Controls;

namespace Lumos.GUI.Windows.Softdesk.Commands
{
    public class MoveCommand : ICommand
    {
        private Point _oldPosition;
        private AbstractSDControl _control;

        public void Perform(List<ICommand> stack)
        {
            stack.Add(this);
        }

        public void Undo(List<ICommand> stack)
        {
            // Only the left and top margins are restored; right and bottom are set to zero.
            _control.Margin = new Thickness(_oldPosition.X, _oldPosition.Y, 0, 0);
            stack.Remove(this);
        }

        public MoveCommand(AbstractSDControl control, Point oldPosition)
        {
            _oldPosition = oldPosition;
            _control = control;
        }
    }
}
