/*
 * Declares the entry point for sessions: registering one by name, hosts or IPs and connection
 * type, checking whether a name is in use, and kernel status, remote control and system
 * information.
 */
using org.symefen.lumos.Kernel.Run;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.GUISession
{
    public interface IGUISessionManager
    {
        IGUISession registerSession(string sessionName, string[] hostsAndIPs, EConnectionType connectionType);
        bool IsSessionUsed(string sessionName);
        bool KernelStartupFinished { get; }
        string LastKernelLog { get; }
        void RemoteShutdown();
        void RemoteShow();
        LumosSystemInfo SystemInfo { get; }
    }
}
