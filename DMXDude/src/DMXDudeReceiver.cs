/*
 * Listens on UDP port 1337 for semicolon-separated UTF-8 datagrams, runs the discovery handshake
 * and routes later messages to DMXDude instances, and sends commands and bitmaps back to devices.
 * The handshake runs BRDCST_IAMHERE (record address and ID, reply CMD_CONNECT), ACK_CON (reply
 * RQST_KEYCFG), then KEY_CFG (build the key layout, create or reuse the DMXDude and call
 * Connected). After that, KCHANGE and ACK_ALIVE are forwarded to the matching instance. The static
 * broadcastedDudes table maps each address to its ID and is shared by all receiver instances;
 * every send looks up the address from the ID there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using OpenMacroBoard.SDK;

namespace org.symefen.DMXDude
{
    public class DMXDudeReceiver
    {
        /// <summary>
        /// Static, so every receiver instance shares it; holds one entry per IP address, keeping
        /// the first ID seen for it.
        /// </summary>
        static List<KeyValuePair<IPAddress, string>> broadcastedDudes = new List<KeyValuePair<IPAddress, string>>();


        #region Properties
        /// <summary>
        /// Used both as the local listening port and as the destination port for every send.
        /// </summary>
        private const int port = 1337;
        private UdpClient socket;

        internal List<DMXDude> discoveredDudes = new List<DMXDude>();
        /// <summary>
        /// A read-only wrapper over the live list, so later discoveries appear in it.
        /// </summary>
        public ReadOnlyCollection<DMXDude> DiscoveredDudes { get { return discoveredDudes.AsReadOnly(); } }

        public bool ReceieverRunning { get; private set; }
        #endregion

        #region Events
        public event EventHandler NewDudeDiscovered;
        #endregion


        #region Public Methods
        /// <summary>
        /// Binds to the given local address on port 1337 and starts the chain of asynchronous
        /// receives; calling it while running throws.
        /// </summary>
        public void StartRecieverThread(IPAddress ListenerIP)
        {
            if (!ReceieverRunning)
            {
                ReceieverRunning = true;
                socket = new UdpClient(new IPEndPoint(ListenerIP, port));
                socket.EnableBroadcast = true;
                socket.BeginReceive(new AsyncCallback(ReceiveCallback), null);
            } else
            {
                throw new Exception("Dude Reciever-Thread already running - cannot start twice!");
            }


        }

        ~DMXDudeReceiver()
        {
            Dispose();
        }

        public void Dispose()
        {
            socket?.Close();
        }

        public void StopReceive()
        {
            // Only clears the flag; the socket closes when the next datagram arrives and
            // ReceiveCallback sees it.
            ReceieverRunning = false;
        }

        public void sendCommandToDude(string ID, byte[] data)
        {
            // First throws InvalidOperationException if no broadcast with this ID has been
            // recorded.
            IPAddress DudeIP = broadcastedDudes.First(item => (object.Equals(item.Value, ID))).Key;
            sendUDPPackage(data, DudeIP);
        }

        public void sendBmpDataToDude(string ID, byte[] data, int keyId)
        {
            List<byte[]> packages = new List<byte[]>();
            // The 10368-byte 72x72 565 image splits into exactly 9 chunks of 1152 bytes.
            int bytesPerPackage = 1152;
            int InputBytesLen = data.Length;
            int currentBytesCount;
            currentBytesCount = 0;
            while (currentBytesCount < InputBytesLen)
            {
                byte[] package = new byte[bytesPerPackage];
                if (InputBytesLen < currentBytesCount + bytesPerPackage)
                {
                    // Shrinks the copy length for a final, shorter chunk.
                    bytesPerPackage = InputBytesLen - currentBytesCount;
                }
                Array.Copy(data, currentBytesCount, package, 0, bytesPerPackage);
                packages.Add(package);
                currentBytesCount += bytesPerPackage;
            }
            IPAddress DudeIP = broadcastedDudes.First(item => (object.Equals(item.Value, ID))).Key;
            int i = 0;
            foreach (byte[] package in packages.ToArray())
            {
                // Each packet is "KEY_BITMAP;<chunk index>;<keyId>;" followed by the chunk, so
                // chunks 0 to 8 can be placed by index.
                sendUDPPackage(Encoding.UTF8.GetBytes("KEY_BITMAP;" + i + ";" + keyId + ";")
                    .Concat(package)
                    .ToArray(), DudeIP);
                i++;
            }


        }
        #endregion
        #region Private Methods

        private void ReceiveCallback(IAsyncResult ar)
        {
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, port);
            // EndReceive overwrites ip with the sender's endpoint, whose address identifies the
            // device in PackageParser.
            byte[] data = socket.EndReceive(ar, ref ip);
            // Parsing runs on the thread pool so the next receive is armed at once; datagrams may
            // therefore be parsed concurrently.
            Task.Run(() =>
            {
                PackageParser(data, ip.Address);
            });
            if (ReceieverRunning)
            {
                socket.BeginReceive(new AsyncCallback(ReceiveCallback), null);
            }
            else
            {
                // Reached only after StopReceive: the datagram just received is still parsed, but
                // no further receive is started.
                socket.Client.Close();
            }

        }

        private void sendUDPPackage(byte[] data, IPAddress ip)
        {
            // A fresh client is used per send, so sending does not touch the listening socket.
            using (UdpClient uClient = new UdpClient() { ExclusiveAddressUse = false })
            {
                uClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                IPEndPoint ipep = new IPEndPoint(ip, port);
                uClient.Send(data, data.Length, ipep);
            }
        }

        private void PackageParser(byte[] data, IPAddress remoteIP)
        {
            // The first field selects the message type; messages of unknown type are ignored.
            string[] dataParts = Encoding.UTF8.GetString(data).Split(';');
            string GUID = null;
            switch (dataParts[0])
            {
                case "BRDCST_IAMHERE":
                    // The ID is the fifth '-'-separated segment of the second field; fewer
                    // segments throw IndexOutOfRangeException.
                    dataParts[1] = dataParts[1].Split('-')[4];
                    if (!broadcastedDudes.Any(item => (object.Equals(item.Key, remoteIP))))
                    {
                        broadcastedDudes.Add(new KeyValuePair<IPAddress, string>(remoteIP, dataParts[1]));
                    }
                    // Sent for every broadcast, including ones from addresses already recorded.
                    sendUDPPackage(System.Text.Encoding.ASCII.GetBytes("CMD_CONNECT"), remoteIP);
                    break;
                case "ACK_CON":
                    // Only addresses already seen in a broadcast get the key configuration
                    // request.
                    if (broadcastedDudes.Any(item => (object.Equals(item.Key, remoteIP))))
                    {
                        sendUDPPackage(System.Text.Encoding.ASCII.GetBytes("RQST_KEYCFG"), remoteIP);
                    }
                    break;
                case "KEY_CFG":
                    if (broadcastedDudes.Any(item => (object.Equals(item.Key, remoteIP))))
                    {
                        List<Rectangle> keys = new List<Rectangle>();
                        int DudeKeyCount = Convert.ToInt32(dataParts[1]);
                        // Each comma-separated entry splits on ':', '.' and '-', and fields 1 to 4
                        // become x, y, width and height: "0:10.20-72-72" gives Rectangle(10, 20,
                        // 72, 72).
                        string[] keyString = dataParts[2].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string key in keyString)
                        {
                            string[] keyConfig = key.Split(new char[] { ':', '.', '-' }, StringSplitOptions.RemoveEmptyEntries);
                            keys.Add(new Rectangle(Convert.ToInt32(keyConfig[1]), Convert.ToInt32(keyConfig[2]), Convert.ToInt32(keyConfig[3]), Convert.ToInt32(keyConfig[4])));
                        }
                        GUID = (broadcastedDudes.First(item => (object.Equals(item.Key, remoteIP)))).Value;
                        // A device that sends KEY_CFG again keeps its existing instance and
                        // layout, but Connected still runs and restarts its heartbeat.
                        if (!discoveredDudes.Any(d => d.ID == GUID))
                            AddDudeToDiscovered(new DMXDude(GUID, new KeyPositionCollection(keys), this));
                        discoveredDudes.FirstOrDefault(d => d.ID == GUID).Connected();
                    }
                    break;
                case "KCHANGE":
                    int keyId = Convert.ToInt32(dataParts[1]);
                    // "1" means pressed; any other value means released.
                    bool KeyStatus = dataParts[2].Equals("1") ? true : false;
                    GUID = (broadcastedDudes.First(item => (object.Equals(item.Key, remoteIP)))).Value;
                    discoveredDudes.FirstOrDefault(d => d.ID == GUID).KeyChange(keyId, KeyStatus);
                    break;
                case "ACK_ALIVE":
                    GUID = (broadcastedDudes.First(item => (object.Equals(item.Key, remoteIP)))).Value;
                    // Ends the pending heartbeat wait for that device.
                    discoveredDudes.FirstOrDefault(d => d.ID == GUID).ResetHeartbeatTimout();
                    break;
                default:
                    break;
            }
        }

        private static IPAddress getBroadcastIP(IPAddress hostIP)
        {
            IPAddress hostMask = getHostMask(hostIP);
            if (hostMask == null || hostIP == null) return null;
            byte[] broadcastIPBytes = new byte[4];
            byte[] hostMaskBytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                hostMaskBytes[i] = (byte)~((hostMask.GetAddressBytes()).ElementAt<byte>(i));
                broadcastIPBytes[i] = (byte)((hostIP.GetAddressBytes()).ElementAt<byte>(i) | hostMaskBytes[i]);
            }
            return new System.Net.IPAddress(broadcastIPBytes);
        }

        /// <summary>
        /// Matches by string form across all interfaces and returns the first IPv4 mask found, or
        /// null.
        /// </summary>
        private static IPAddress getHostMask(IPAddress hostIP)
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ipAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (ipAddressInformation.Address.ToString() == hostIP.ToString())
                    {
                        return ipAddressInformation.IPv4Mask;
                    }
                }
            }
            return null;
        }

        private void AddDudeToDiscovered(DMXDude dude)
        {
            try
            {
                // Exceptions from NewDudeDiscovered handlers are written to the console, and the
                // device stays in the list.
                discoveredDudes.Add(dude);
                NewDudeDiscovered?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        #endregion
    }
}
