/*
 * Event data carrying the id, name and kind of change of a default configuration; the three fields
 * are set once in the constructor and cannot change afterwards.
 */
using org.symefen.lumos.Kernel.Messaging.Message;
using System;

namespace Lumos.GUI.Facade.DefaultConfiguration
{
    public class DefaultConfigurationChangedEventArgs : EventArgs
    {
        #region Fields

        public readonly string ID;
        public readonly string Name;
        public readonly AbstractChangedMessage.EChangeType Type;

        #endregion

        #region Constructor

        public DefaultConfigurationChangedEventArgs(string id, string name, AbstractChangedMessage.EChangeType type)
        {
            ID = id;
            Name = name;
            Type = type;
        }

        #endregion
    }
}
