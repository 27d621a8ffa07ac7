/*
 * Plain data types a program uses to describe itself: the system kind, a program name with its
 * maker, and LumosSystemInfo, which bundles these with host, version, addresses, session and port.
 * Both structs are Serializable and are set only in their constructors, except BuildDate, which
 * can be set afterwards.
 */
using System;
using System.Linq;
using System.Net;

namespace org.symefen.lumos.Kernel.Run
{
    public enum ESystemType
    {
        KERNEL,
        GUI,
        UNKNOWN
    }

    /// <summary>Name and maker of a program.</summary>
    [Serializable]
    public struct LumosProgrammName
    {
        public LumosProgrammName(string name, string company)
        {
            Name = name;
            Company = company;
        }

        public string Name { get; private set; }
        public string Company { get; private set; }

        public override string ToString()
        {
            // For example, name "Lumos" with company "Maker" gives "Lumos (Maker)".
            return Name + " (" + Company + ")";
        }
    }

    /// <summary>What one side of a connection tells the other about itself.</summary>
    [Serializable]
    public struct LumosSystemInfo
    {
        public LumosSystemInfo(LumosProgrammName programm, string hostName, LumosVersion version, IPAddress[] addresses, string sessionName, int port, ESystemType type)
            : this()
        {
            Programm = programm;
            HostName = hostName;
            Version = version;
            // A null address array becomes empty here, but default(LumosSystemInfo) still holds
            // null, which is why ToString checks again.
            IPAddresses = addresses ?? new IPAddress[0];
            SessionName = sessionName;
            Port = port;
            SystemType = type;
        }

        public LumosProgrammName Programm { get; private set; }
        public string HostName { get; private set; }
        public LumosVersion Version { get; private set; }
        public IPAddress[] IPAddresses { get; private set; }
        public string SessionName { get; private set; }
        public int Port { get; private set; }
        public ESystemType SystemType { get; private set; }
        public DateTime? BuildDate { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} [{2}] on {3} ({4}){5}", Programm, Version, SystemType, HostName,
                string.Join(", ", (IPAddresses ?? new IPAddress[0]).Select(c => c.ToString())),
                BuildDate.HasValue ? ", built " + BuildDate.Value.ToString("u") : string.Empty);
        }
    }
}
