/*
 * Drives the device over a serial port by holding one complete frame in a byte buffer and
 * resending it every 25 ms while the port is open. SendDMX patches channel values into the buffer,
 * and the start byte and universe size setters rewrite its header and trailer bytes. Timer ticks
 * hand each write to a BackgroundWorker. Opening the port starts the timer, and closing it stops
 * the timer and cancels the worker.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Timers;

namespace org.symefen.lumos.Kernel.DMX
{
    public class GarsalinUSBDMX512PROLib : IDisposable
    {
        private readonly SerialPort serialport;
        private readonly Timer _timer;
        private readonly BackgroundWorker worker;

        private readonly byte[] buffer;
        private String _portName;
        private UInt16 _universesize;
        /// <summary>
        /// Set when a tick arrives while the worker is still writing, so the worker sends one more
        /// frame instead of losing that tick; the timer and worker threads both touch it.
        /// </summary>
        private volatile Boolean _workAgain;

        private readonly Boolean _isMk2;

        private void _timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            CheckWorkerRunningRunAgain();
        }

        private void CheckWorkerRunningRunAgain()
        {
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
            else
            {
                _workAgain = true;
            }
        }

        private void worker_DoWork(Object sender, DoWorkEventArgs e)
        {
            do
            {
                _workAgain = false;
                // Writes the header, the start byte, UniverseSize channel bytes and the trailing
                // byte, which is UniverseSize + 6 bytes, e.g. 518 for 512 channels.
                serialport.Write(buffer, 0, UniverseSize + 6);
            } while (_workAgain && !(worker.CancellationPending));
        }

        public GarsalinUSBDMX512PROLib(Boolean isMk2)
        {
            _isMk2 = isMk2;
            _timer = new Timer();
            _timer.Elapsed += _timer_Elapsed;
            _timer.Interval = 25;
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += worker_DoWork;
            // Frame layout: bytes 0–3 are the header, byte 4 is the start byte, channels begin at
            // byte 5, and a 0xE7 byte follows the last channel; 518 bytes fit 512 channels.
            buffer = new byte[518];
            buffer[0] = 126;
            buffer[1] = 6;
            buffer[517] = 231;
            Startbyte = 0x00;
            UniverseSize = 512;

            serialport = new SerialPort();
            serialport.DtrEnable = false;
            serialport.RtsEnable = false;

            if (isMk2)
                serialport.BaudRate = 250000;
            else
                serialport.BaudRate = 115200;

            serialport.Parity = Parity.None;
            serialport.DataBits = 8;
            serialport.StopBits = StopBits.One;
            serialport.WriteTimeout = 100;
        }

        public Boolean Enabled
        {
            get { return serialport != null && serialport.IsOpen; }

            set
            {
                // Setting the current state does nothing, so a repeated enable does not reopen the
                // port.
                if (value == Enabled)
                    return;
                if (value)
                {
                    if (serialport.IsOpen)
                        serialport.Close();
                    try
                    {
                        serialport.Open();


                    }
                    catch (Exception e)
                    {
                        // Open failures are rethrown with the requested port name and the ports
                        // currently listed.
                        throw new InvalidComPortException(serialport.PortName, e.Message);
                    }

                    if (serialport.IsOpen)
                        _timer.Enabled = true;
                }
                else
                {
                    _timer.Enabled = false;
                    _workAgain = false;
                    if (worker.IsBusy)
                    {
                        worker.CancelAsync();
                        while (worker.CancellationPending)
                        {
                        }
                    }
                    if (serialport.IsOpen)
                        serialport.Close();
                }
            }
        }

        public String PortName
        {
            get { return _portName; }
            set
            {
                if (_portName == value)
                    return;

                Boolean enabled = Enabled;
                _portName = value;
                if (enabled)
                    Enabled = false;
                // SerialPort refuses a new PortName while open, so the port is closed for the
                // change and reopened only if it was open before.
                serialport.PortName = value;
                if (enabled)
                    Enabled = true;
            }
        }

        public Byte Startbyte
        {
            get { return (buffer[4]); }
            set { buffer[4] = value; }
        }

        public UInt16 UniverseSize
        {
            get { return (_universesize); }
            set
            {
                if (value > 512)
                    throw new Exception("Valid range for UniverseSize: 0 - 512");

                // Zeroes the previous trailer position so a stale 0xE7 does not remain as a
                // channel value when the size grows; growing from 100 to 200 clears byte 105.
                buffer[5 + _universesize] = 0;
                _universesize = value;
                Boolean enabled = Enabled;
                if (enabled)
                    Enabled = false;
                // The length field counts the start byte too. For 512, value becomes 513 (0x201),
                // so byte 2 = 0x01, byte 3 = 0x02, and the trailer lands at byte 517.
                buffer[2] = (Byte)(++value);
                buffer[3] = (Byte)((value & 0x300) >> 8);
                buffer[4 + value] = 0xE7;
                if (enabled)
                    Enabled = true;
            }
        }

        public void SendDMX(UInt16 address, Byte[] data)
        {
            var length = (UInt16)(data.Length);

            // Cuts the data at the universe size; with 512 channels, address 510 with 5 values copies only 2.
            if ((length + address) > UniverseSize)
                length = (UInt16)Math.Max(0, UniverseSize - address);

            Array.Copy(data, 0, buffer, (address + 5), length);
        }

        public void Dispose()
        {
            // Closing first stops the timer and cancels the worker before both are disposed.
            if (Enabled)
                Enabled = false;
            if (_timer != null)
                _timer.Dispose();
            if (worker != null)
                worker.Dispose();
        }
    }

    class InvalidComPortException : Exception
    {
        public InvalidComPortException(string comPort, string message)
            : base(string.Format("Could not open Port: {0}, Existing: {1}, Message: {2}", comPort, string.Join(",", SerialPort.GetPortNames()), message))
        {

        }
    }
}
