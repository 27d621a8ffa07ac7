/*
 * Wraps the susbdmx.dll native API for one USBDMX-ONE device. It finds devices by serial number,
 * opens a handle and runs one BackgroundWorker that either transmits or receives DMX frames. A
 * 513-byte unmanaged buffer holds the start byte at offset 0 and channels 1 to 512 after it.
 * SendDMX writes channels into it and the transmit worker sends it, while the receive worker fills
 * it, copies changes into myDMXData and raises DMXInChanged for each changed channel. The IsInput
 * setter creates the worker, so OpenInterface must come first. CloseInterface stops the worker
 * before releasing the handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    public class SoundlightUSBDMXONELib
    {
        #region events

        /// <summary>
        /// Raised from the receive worker thread once per changed channel, with a zero-based
        /// channel number.
        /// </summary>
        public event EventHandler<DMXInChangedEventArgs<byte>> DMXInChanged;

        #endregion

        #region DLLCALLS
        [DllImport("susbdmx.dll")]
        private static extern Int16 susbdmx_version();

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_open(Int16 InterfaceNumber, ref int handle);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_close(int handle);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_device_id(int handle, ref Int16 typid);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_is_usbdmxone(int handle);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_product_get(int handle, ref string product_string, short size);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_serial_get(int handle, ref byte serialarray, short size);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_device_version(int handle, ref short pversion);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_tx(int handle, byte universe, short numslots, IntPtr buffer, byte config,
                                              float time,
                                              float time_break, float time_mab, ref short ptimestamp, ref byte pstatus);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_rx(int handle, byte universe, short slots_set, IntPtr buffer, float timeout,
                                              float timeout_rx,
                                              ref byte pslots_get, ref short ptimestamp, ref byte pstatus);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_id_led_set(int handle, byte id);

        [DllImport("susbdmx.dll")]
        private static extern bool susbdmx_id_led_get(int handle, ref byte id);

        [Flags]
        // ReSharper disable UnusedMember.Local
        public enum ELED
        {
            USB = 0xFF,
            USB_RS = 0xFE
        }

        [Flags]
        // ReSharper disable UnusedMember.Local
        public enum EStatus
        {
            /// <summary>
            /// Values of the status byte returned by tx and rx; the receive worker accepts a frame
            /// only when the status equals OK.
            /// </summary>
            OK = 0,
            Timeout = 1,
            TS_Start_Failes = 2,
            Universe_Wrong = 3,
            RX_Old_Frame = 16,
            RX_Timeout = 32,
            RX_No_Break = 64,
            RX_FrameError = 128
        }

        [Flags]
        // ReSharper disable UnusedMember.Local
        public enum ETXConfig
        {
            DELAY = 1,
            /// <summary>
            /// Value 2, which the transmit worker passes as its config argument.
            /// </summary>
            BLOCK = 2,
            RX = 4,
            NORETX = 8,
            TXIRQ = 64
        }

        #endregion

        #region vars

        private BackgroundWorker myDMXWorker;
        /// <summary>
        /// Last received frame, laid out like the unmanaged buffer with slot 0 for the start byte.
        /// GetDMXIn reads from it, and the receive worker compares each new frame against it.
        /// </summary>
        private readonly byte[] myDMXData;
        /// <summary>
        /// Unmanaged 513-byte frame shared by transmit and receive; it is allocated in the
        /// constructor and freed only in Dispose.
        /// </summary>
        private readonly IntPtr myBuffer;
        /// <summary>
        /// -1 means no open device. OpenInterface sets it and CloseInterface resets it.
        /// </summary>
        private int myHandle = -1;
        /// <summary>
        /// Break and mark after break in seconds, as passed to susbdmx_tx; the public properties
        /// show them in microseconds with fixed offsets.
        /// </summary>
        private float myBreakTime = 0.000175f;
        private float myMAB = 0.0002f;
        private ushort myUniverseSize = 512;
        private byte myStartByte;
        private bool isInput;
        private readonly DMXInterfaceMetadata meta;

        #endregion

        public SoundlightUSBDMXONELib(DMXInterfaceMetadata Meta)
        {
            meta = Meta;
            myDMXData = new byte[513];
            myBuffer = Marshal.AllocHGlobal(513);
            // Zeroes the newly allocated buffer, because AllocHGlobal memory is not initialised.
            Marshal.Copy(myDMXData, 0, myBuffer, 513);
        }

        public int BreakTime
        {
            // Example: the default 0.000175 s reads as 175 + 6 = 181 µs, and setting 181 stores
            // (181 - 6) / 1000000 again.
            get { return Convert.ToInt32(myBreakTime*1000000) + 6; }
            set
            {
                // Values are clamped to 80 to 690 before the 6 µs offset is removed, so the stored
                // time lies between 74 and 684 µs.
                if (value < 80) value = 80;
                if (value > 690) value = 690;
                myBreakTime = Convert.ToSingle(value - 6)/1000000;
            }
        }

        public int MAB
        {
            // Same scheme with a 12 µs offset and no clamping: the default 0.0002 s reads as 212.
            get { return Convert.ToInt32(myMAB*1000000) + 12; }
            set { myMAB = Convert.ToSingle(value - 12)/1000000; }
        }

        public byte Startbyte
        {
            get { return myStartByte; }
            set
            {
                myStartByte = value;
                // In input mode the buffer holds received data, so the start byte is only stored
                // here; the IsInput setter writes it when switching back to output.
                if (!isInput)
                    Marshal.WriteByte(myBuffer, value);
            }
        }

        public ushort UniverseSize
        {
            get { return myUniverseSize; }
            // Read by the transmit worker on every frame, which sends this many channels plus the
            // start byte; 512 sends 513 slots.
            set { myUniverseSize = value; }
        }

        /// <summary>
        /// False means new data has arrived that the transmit worker has not yet sent. The worker
        /// sets it to true before each transmit and checks it afterwards.
        /// </summary>
        private volatile bool doneOut = true;
        private readonly object myOutLock = new object();

        public void SendDMX(ushort address, byte[] data)
        {
            // address is zero-based and the +1 leaves offset 0 for the start byte. Example:
            // address 510 with 2 values passes the check, while 3 values throw.
            if (address+data.Length > 512) throw new Exception("Too many channels");
            Marshal.Copy(data, 0, DMXTools.Offset(myBuffer, address+1), data.Length);
            // myDMXWorker must exist, so IsInput has to be set before the first send. The lock
            // pairs with the completion handler, so a send that arrives as the worker finishes
            // either gets picked up by the still-running loop or restarts the worker.
            lock (myOutLock)
            {
                doneOut = false;
                if (!myDMXWorker.IsBusy) myDMXWorker.RunWorkerAsync();
            }
        }

        private void myDMXWorker_DMXOutCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = (BackgroundWorker) sender;
            lock (myOutLock)
            {
                // Restarts only the current, uncancelled worker, and only when data arrived after
                // its loop returned. e.Cancelled reflects the e.Cancel set by the transmit loop.
                if (!e.Cancelled && !doneOut && worker == myDMXWorker && !worker.IsBusy) worker.RunWorkerAsync();
            }
        }

        public byte[] GetDMXIn(ushort address, ushort count)
        {
            // Example: address 510 with count 2 returns channels 511 and 512, read from offsets
            // 511 and 512.
            if (address + count > 512) throw new ArgumentOutOfRangeException();
            var Values = new byte[count];
            Array.Copy(myDMXData, address + 1, Values, 0, count);
            return Values;
        }

        /// <returns>Dictionary (SerialNr, interface index) for every connected SUSBDMX</returns>
        public static Dictionary<string, Int16> getInterfaces()
        {
            var ra = new Dictionary<string, Int16>();

            Int16 counter = 0;
            int handle = 0;
            // Tries indices from 0 upward until susbdmx_open fails, so enumeration stops at the
            // first index that cannot be opened. Each opened device is closed again before the
            // next index is tried.
            while (susbdmx_open(counter, ref handle))
            {
                var serial = new byte[18];
                if (susbdmx_serial_get(handle, ref serial[0], 18))
                {
                    String ser = "";
                    // Takes every second byte of the 18-byte serial, at offsets 0, 2, up to 16,
                    // which gives nine characters before filtering.
                    for (int i = 0; i < serial.Length; i++, i++)
                    {
                        ser += Convert.ToChar(serial[i]);
                    }
                    ser = Regex.Replace(ser, "[^a-zA-Z0-9]", string.Empty);

                    // Dictionary.Add throws ArgumentException if two devices give the same
                    // filtered serial. A device whose serial cannot be read is left out but still
                    // counted.
                    ra.Add(ser, counter);
                }
                susbdmx_close(handle);
                counter++;
            }

            return ra;
        }

        public bool OpenInterface()
        {
            // The device index is looked up again by serial at open time instead of being taken
            // from the metadata handle.
            var ifc = getInterfaces();
            if (ifc.ContainsKey(meta.SerialNr))
            {
                if (!susbdmx_open(ifc[meta.SerialNr], ref myHandle))
                {
                    myHandle = -1;
                    throw new Exception("Unable to open interface");
                }
            }
            else
            {
                throw new Exception("No interface with this serialnumber found");
            }
            // Returns true on success; failures are reported only through exceptions.
            return true;
        }

        public bool CloseInterface()
        {
            // The worker is stopped first, so no tx or rx call runs on the handle being closed.
            endWorker();
            susbdmx_close(myHandle);
            myHandle = -1;
            return true;
        }

        private void myDMXWorker_DoDMXOut(object sender, DoWorkEventArgs e)
        {
            while (!myDMXWorker.CancellationPending)
            {
                // Set before transmitting. If SendDMX clears it during the blocking tx call, the
                // loop sends again with the newer data.
                doneOut = true;
                Int16 ts = 0;
                byte status = 0;
                // Sends UniverseSize + 1 slots, including the start byte, with config 2 and with
                // break and mark after break in seconds.
                susbdmx_tx(myHandle, 0, (short) (myUniverseSize + 1), myBuffer, 2, 0.1f, myBreakTime, myMAB, ref ts,
                           ref status);
                if (doneOut)
                {
                    return;
                }
            }
            // Reached only when cancellation ends the loop; it marks the run as cancelled so the
            // completion handler does not restart it.
            e.Cancel = true;
        }

        private void myDMXWorker_DoDMXIn(object sender, DoWorkEventArgs e)
        {
            while (!myDMXWorker.CancellationPending)
            {
                var arr = new byte[513];
                byte slots_get = 0;
                short ts = 0;
                byte status = 0;

                // Requests 513 slots into the shared buffer with a timeout of 1. The frame is used
                // only when the call succeeds and the status is OK.
                if (susbdmx_rx(myHandle, 0, 513, myBuffer, 1, 0.0f, ref slots_get, ref ts, ref status))
                {
                    if (status == (int) EStatus.OK)
                    {
                        Marshal.Copy(myBuffer, arr, 0, 513);
                        // Only channels that differ from the previous frame raise events; slot 0,
                        // the start byte, is never compared or stored.
                        if (!myDMXData.SequenceEqual(arr))
                        {
                            for (ushort i = 1; i < 513; i++)
                            {
                                if (myDMXData[i] != arr[i])
                                {
                                    if (DMXInChanged != null)
                                        DMXInChanged(this, new DMXInChangedEventArgs<byte>(meta.InterfaceID, 0, (ushort) (i - 1), arr[i]));
                                    myDMXData[i] = arr[i];
                                }
                            }
                        }
                    }
                }
                // Waits 25 ms between receive attempts.
                Thread.Sleep(25);
            }
        }

        public void Dispose()
        {
            CloseInterface();
            endWorker();
            // Frees the unmanaged buffer after CloseInterface has stopped the worker.
            Marshal.FreeHGlobal(myBuffer);
        }

        private void endWorker()
        {
            // Cancels a running worker and spins until it reports that it is no longer busy. The
            // worker object is disposed and cleared only in that busy case.
            if (myDMXWorker != null)
            {
                if (myDMXWorker.IsBusy)
                {
                    myDMXWorker.CancelAsync();
                    //Wait 4 completion
                    do
                    {
                    } while (myDMXWorker.IsBusy);
                    myDMXWorker.Dispose();
                    myDMXWorker = null;
                }
            }
        }

        public bool IsInput
        {
            get { return isInput; }
            set
            {
                // Runs on a change of direction, or on the first call when no worker exists yet.
                if (value != isInput || myDMXWorker == null)
                {
                    endWorker();
                    // Both buffers are zeroed, so data from the previous direction is neither sent
                    // nor reported as a change.
                    Marshal.Copy(new byte[513], 0, myBuffer, 513);
                    Array.Copy(new byte[513], myDMXData, 513);

                    if (value == false)
                    {
                        Marshal.WriteByte(myBuffer, myStartByte);
                        myDMXWorker = new BackgroundWorker();
                        myDMXWorker.WorkerSupportsCancellation = true;
                        myDMXWorker.DoWork += myDMXWorker_DoDMXOut;
                        myDMXWorker.RunWorkerCompleted += myDMXWorker_DMXOutCompleted;
                        // The first run sends the zeroed frame with the start byte straight away.
                        doneOut = false;
                        myDMXWorker.RunWorkerAsync();
                    }
                    else
                    {
                        myDMXWorker = new BackgroundWorker();
                        myDMXWorker.WorkerSupportsCancellation = true;
                        myDMXWorker.DoWork += myDMXWorker_DoDMXIn;
                        // The receive loop runs until it is cancelled and has no completion
                        // handler.
                        myDMXWorker.RunWorkerAsync();
                    }

                    // Stored last, after the new worker has started.
                    isInput = value;
                }
            }
        }
    }
}
