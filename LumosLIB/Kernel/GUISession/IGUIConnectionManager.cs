using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.GUISession
{
    /// <summary>
    /// The GUI's side of a session, called back by the kernel (served by the GUI as "ConnectionManager").
    /// </summary>
    public interface IGUIConnectionManager
    {
        bool Dirty { get; }
        string sendPing(string s);
        /// <summary>Messages the session registered for, in the order they were sent.</summary>
        void onMessage(org.symefen.lumos.Kernel.Messaging.Message.IMessage[] messages);
        /// <summary>The kernel disposed the session.</summary>
        void informSessionDisposed();
        /// <summary>Asks whether the project may be closed on behalf of the session <paramref name="sourceSession"/>.</summary>
        bool askCloseProject(string sourceSession);
        /// <summary>A project is about to be loaded (or created) in the kernel.</summary>
        bool beforeLoadProject();
        /// <summary>A project was loaded (or created) in the kernel: the GUI reads it.</summary>
        IEnumerable<org.symefen.lumos.Kernel.Resource.IOError> loadProject();
        /// <summary>The project is being closed in the kernel.</summary>
        IEnumerable<org.symefen.lumos.Kernel.Resource.IOError> closeProject();
        /// <summary>The project is being saved: the GUI stores its part in the kernel first.</summary>
        IEnumerable<org.symefen.lumos.Kernel.Resource.IOError> saveProject();
        /// <summary>Data sent by another session (binary formatted).</summary>
        void transportData(byte[] data, string sourceSession);
    }
}
