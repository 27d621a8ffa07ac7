using System;

namespace DMXLIB
{
    /// <summary>
    /// EventArgs for Interface-Working-State-Change
    /// </summary>
    public sealed class InterfaceWorkingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new State of the Interface
        /// </summary>
        public readonly bool NewState;
        /// <summary>
        /// True when the state change was caused by an error; defaults to false.
        /// </summary>
        public readonly bool Error;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="newState">The new Interface.State.</param>
        /// <param name="error">Specifies whether the interface shut down because of an error</param>
        public InterfaceWorkingChangedEventArgs(bool newState, bool error=false)
        {
            NewState = newState;
            Error = error;
        }
    }
}
