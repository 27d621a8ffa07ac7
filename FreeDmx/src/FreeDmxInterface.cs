/*
 * Drives a DMX output over UDP with a handshake, a keepalive and a receive loop. OnEnable binds a
 * local port, sends it to the configured address and waits for a one-byte acceptance before it
 * starts the keepalive timer and the asynchronous receive loop. SendDMXInternal packs each changed
 * channel into three bytes and sends batches of up to 80 channels. The timer sends a keepalive
 * only when no DMX data went out since its last tick. The receive loop stores the reported
 * connection quality, which is exposed as a read-only parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DMXLIB;
using DMXLIB.I18N;
using System.Timers;

namespace org.symefen.lumos.Kernel.DMX
{
    public class FreeDmxInterface : AbstractDMXInterface
    {
        #region Static members

        public static readonly string PARA_IP = T._("Interface IP");
        public static readonly string PARA_PORT = T._("Port");
        public static readonly string PARA_QUALITY = T._("Connection quality (0-100)");

        private static readonly IntPtr NULL = IntPtr.Zero;

        #endregion

        #region Private fields

        /// <summary>
        /// Fires every 2.5 seconds on a thread-pool thread; its handler reads mClient and
        /// mDataSent, which other threads also change.
        /// </summary>
        private readonly System.Timers.Timer mTimerSendAlive;

        private UdpClient mClient;
        private string mIp = "192.168.4.1";
        private ushort mPort = 10100;
        /// <summary>
        /// Set by SendDMXInternal and cleared by the timer, so a keepalive goes out only after a
        /// full interval with no data; volatile because the two run on different threads.
        /// </summary>
        private volatile bool mDataSent;
        private int mLastAliveReceived = 0;
        /// <summary>
        /// Last quality byte received in a 0xF0 message; stays 0 until one arrives.
        /// </summary>
        private byte mLastQuality = 0;

        #endregion

        #region Constructor

        public FreeDmxInterface(DMXInterfaceMetadata metadata)
            : base(metadata, false)
        {
            this.mTimerSendAlive = new Timer();
            this.mTimerSendAlive.Interval = 2.5*1000;
            this.mTimerSendAlive.Elapsed += this.mTimerSendAlive_Elapsed;
        }

        #endregion

        #region Overrides

        protected override void OnEnable() 
        {
            // Port 0 lets the OS pick a free local port, which is then sent to the device in the
            // request.
            this.mClient = new UdpClient(0);
            int port = ((IPEndPoint)this.mClient.Client.LocalEndPoint).Port;
            // The local port is split into 7+7+2 bits so each byte stays below 128; for port 50000
            // the bytes are 80, 6 and 3 (80 + 6·128 + 3·16384).
            byte[] req = { 0xE5, (byte)(port & 0x7f), (byte)((port & 0x3F80) >> 7), (byte)((port & 0xC000) >> 14) };
            try
            {
                this.mClient.Send(req, req.Length, this.mIp, this.mPort);
            }
            catch (Exception)
            {
                this.mClient.Close();
                this.mClient = null;
                throw;
            }
            // A synchronous wait of at most 3 seconds for the reply; on timeout the pending
            // receive is abandoned and OnDisable closes the socket.
            IAsyncResult async = this.mClient.BeginReceive(null, null);
            async.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3));
            if (async.IsCompleted)
            {
                try
                {
                    IPEndPoint ip = null;
                    byte[] resp = this.mClient.EndReceive(async, ref ip);
                    // Only the single byte 0xA7 counts as acceptance; any other reply is treated
                    // as the interface being in use.
                    if (resp.Length != 1 || resp[0] != 0xA7)
                    {
                        this.OnDisable();
                        throw new Exception("Failed to enable interface: Interface is already in use");
                    }
                }
                catch (Exception ex)
                {
                    this.OnDisable();
                    throw ex;
                }
            }
            else
            {
                this.OnDisable();
                throw new Exception("Failed to enable interface: Interface did not respond in time");
            }

            // Started only after a successful handshake, so keepalives and the receive loop never
            // run against an unaccepted connection.
            this.mTimerSendAlive.Enabled = true;
            this.mClient.BeginReceive(this.mClient_receive, null);
        }

        protected override void OnDisable() 
        {
            // The timer stops before the socket is closed; its handler also returns early once
            // mClient is null.
            this.mTimerSendAlive.Enabled = false;
            if (this.mClient != null)
            {
                // A one-byte message is sent to the device before closing; if Send throws, the
                // client is not closed or cleared.
                byte[] resp = { 0xAC };
                this.mClient.Send(resp, resp.Length, this.mIp, this.mPort);
                this.mClient.Close();
                this.mClient = null;
            }
        }

        public override EInterfaceOptions Options
        {
            get { return EInterfaceOptions.NONE; }
        }

        public override ESendMode SendMode
        {
            get { return ESendMode.DELTA_UNIVERSE; }
        }

        protected override IEnumerable<DMXInterfaceParameter> ParametersInternal
        {
            get
            {
                yield return new DMXInterfaceParameter(PARA_IP, typeof(string), EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PARA_PORT, typeof(ushort), EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PARA_QUALITY, typeof(byte), EDMXInterfaceParameterType.READONLY);
            }
        }

        /// <summary>
        /// Get a parameter value of the interface. If the parameter does not exist, null is to be returned.
        /// </summary>
        /// <param name="parameter">Parameter to get the value for</param>
        /// <returns>Parameter's value, if it exists</returns>
        protected override object GetParameterInternal(string parameter)
        {
            if (String.Equals(parameter, PARA_IP))
            {
                return this.mIp;
            }
            else if (String.Equals(parameter, PARA_PORT))
            {
                return this.mPort;
            }
            else if (String.Equals(parameter, PARA_QUALITY))
            {
                return this.mLastQuality;
            }
            else
            {
                return null;
            }
        }

        protected override bool SetParameterInternal(string parameter, object value)
        {
            if (String.Equals(parameter, PARA_IP))
            {
                this.mIp = Convert.ToString(value);
                // apply setting
                if (Enabled)
                {
                    this.Enabled = false;
                    Enabled = true;
                }
                return true;

            }
            else if (String.Equals(parameter, PARA_PORT))
            {
                this.mPort = Convert.ToUInt16(value);
                // apply setting
                if (Enabled)
                {
                    this.Enabled = false;
                    Enabled = true;
                }
                return true;
            }
            return false;
        }

        protected override bool TestParameterInternal(string parameter, object value)
        {
            // Only the IP is checked, and an invalid one throws instead of returning false; every
            // other parameter and value passes.
            if (String.Equals(parameter, PARA_IP))
            {
                string ip = Convert.ToString(value);
                IPAddress address;
                if (!IPAddress.TryParse(ip, out address))
                    throw new ArgumentException("'" + ip + "' is not a valid IP address");
            }
            return true;
        }

        protected override void SendDMXInternal(int port, int address, byte[] values)
        {
            // Each channel takes 3 bytes, so one 240-byte datagram carries at most 80 channels.
            byte[] dat = new byte[240];
            int cnt = 0;
            for (int i = 0; i < values.Length; i++)
            {
                // First byte: 192, or 128 for the last channel of the call, plus bits 7–8 of the
                // channel address moved to bits 1–2, plus the value's top bit. For address 300 and
                // value 200 this gives 192 + 4 + 1 = 197, followed by 44 and 72.
                dat[cnt++] = (byte)((i == values.Length - 1 ? 128 : 192) + ((address + i) >> 6 & 6) + (values[i] >> 7));
                dat[cnt++] = (byte)((address + i) % 128);
                dat[cnt++] = (byte)(values[i] % 128);
                // A full buffer is flushed and refilled from the start, with a 1 ms pause between
                // datagrams.
                if (cnt >= 240)
                {
                    if (this.mClient != null)
                    {
                        this.mClient.Send(dat, cnt, this.mIp, this.mPort);
                    }
                    cnt = 0;
                    // small delay
                    System.Threading.Thread.Sleep(1);
                }
            }
            // Sends the remaining bytes; with no open client the data is dropped silently, but
            // mDataSent is still set.
            if (this.mClient != null)
            {
                this.mClient.Send(dat, cnt, this.mIp, this.mPort);
            }
            this.mDataSent = true;
        }

        #endregion

        #region Private methods

        private void mTimerSendAlive_Elapsed(object sender, ElapsedEventArgs args)
        {
            if (this.mClient == null)
                return;

            // A single 0xAA byte is sent only when no DMX data went out during the interval; the
            // flag is then cleared for the next one.
            if (!this.mDataSent)
            {
                byte[] resp = { 0xAA };
                this.mClient.Send(resp, resp.Length, this.mIp, this.mPort);
            }
            this.mDataSent = false;
        }

        /// <summary>
        /// Completion callback for BeginReceive; each call re-arms the receive, so the loop runs
        /// until the client is closed.
        /// </summary>
        private void mClient_receive(IAsyncResult res)
        {
            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);
                byte[] resp = this.mClient.EndReceive(res, ref ip);

                //restart receiving, so we don't miss any packages...
                this.mClient.BeginReceive(this.mClient_receive, null);

                if (resp.Length == 0)
                    return;

                // 0xAA records the tick count of the last alive reply; 0xF0 needs a second byte,
                // which becomes the quality value.
                if (resp[0] == 0xAA)
                {
                    this.mLastAliveReceived = Environment.TickCount;
                }
                else if (resp[0] == 0xF0 && resp.Length >= 2)
                {
                    this.mLastQuality = resp[1];
                }
            }
            catch (Exception)
            {
                //keep receiving while the client is still open
                UdpClient client = this.mClient;
                if (client != null)
                {
                    try
                    {
                        client.BeginReceive(this.mClient_receive, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion
    }
}
