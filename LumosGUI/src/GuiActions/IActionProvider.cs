/*
 * Supplies GUI actions and command line actions, and receives ActionInvoked calls with the sender,
 * the action metadata, the mouse buttons and a down flag.
 */
using System;
using System.Collections.ObjectModel;

namespace Lumos.GUI.GuiActions
{
    public interface IActionProvider
    {
        /// <summary>
        /// action provider id
        /// </summary>
        String ID { get; }

        event EventHandler<EventArgs> ActionsChanged;
        ReadOnlyCollection<ActionItemMetadata> Actions { get; }
        ReadOnlyCollection<CommandLineActionMetadata> CommandLineActions { get; }
        void ActionInvoked(Object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down);
    }
}
