/*
 * Drives an Enttec DMX USB Pro through either the FTDI D2XX driver or a serial port, framing every
 * request as 126, label, 16-bit little-endian length, payload, 231. The Mode setter builds the
 * transport. OpenInterface resolves the metadata serial through getInterfaces, opens the device
 * with SetInterface and then configures it for output or input; CloseInterface tears it down.
 * Outgoing requests are built with BuildMessage or Chr and written by Send, and ReadPort parses
 * incoming frames into label plus payload. In input mode a serial event or a polling
 * BackgroundWorker calls ReadDMXIn, which updates the 512-byte cache read by GetDMXIn and raises
 * DMXInChanged.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using FTD2XX_NET;
using DMXLIB;
using System.ComponentModel;
using System.Collections;

namespace Enttec_Pro_Lib
{
    public class EnttecProLib
    {
        SerialPort mySP;
        FTDI myFTDI;
        BackgroundWorker myFTDIDataHandler;
        /// <summary>
        /// Device identifier passed to SetInterface, either a COM port name or an FTDI serial
        /// number; Send uses it to reopen a closed FTDI handle, and CloseInterface clears it.
        /// </summary>
        String myID;
        /// <summary>
        /// Set by SetInterface and cleared by CloseInterface; while it is false, Send returns false
        /// and ReadPort throws.
        /// </summary>
        bool myOpen;
        /// <summary>
        /// Remembered so OpenInterface can apply it when the device is opened in input mode.
        /// </summary>
        bool myUpdateOnChange;
        
        /// <summary>
        /// Supplies SerialNr for OpenInterface and InterfaceID for DMXInChanged events;
        /// getInterfaces builds its probe instances with null here.
        /// </summary>
        readonly DMXInterfaceMetadata meta;
        /// <summary>
        /// Setting Mode creates the FTDI object, so a new instance is ready for SetInterface in
        /// D2XX mode without further setup.
        /// </summary>
        public EnttecProLib(DMXLIB.DMXInterfaceMetadata metadata)
        {
            this.meta = metadata;
            Mode = InterfaceMode.D2XX;
        }

        /// <summary>
        /// Registered with the driver for receive-character events when input starts in D2XX mode.
        /// </summary>
        EventWaitHandle myFTIDDataReceived = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Last received value of each of the 512 channels, indexed from 0; ReadDMXIn writes it and
        /// GetDMXIn copies from it.
        /// </summary>
        byte[] myDMXData = new byte[512];
        InterfaceMode myMode = InterfaceMode.D2XX;
        /// <summary>
        /// Selects whether OpenInterface configures the device for receiving or for sending.
        /// </summary>
        bool input;

        /// <summary>
        /// Switching mode closes and discards both transports before creating the new one, stopping
        /// the FTDI polling worker first. The new transport is configured but not opened, so
        /// SetInterface must run afterwards.
        /// </summary>
        public InterfaceMode Mode
        {
            get
            {
                return myMode;
            }

            set
            {
                myMode = value;

                if (myMode == InterfaceMode.COM)
                {
                    if (myFTDI != null)
                    {
                        myFTDI.Close();
                        myFTDI = null;
                    }

                    if (mySP != null)
                    {
                        mySP.Close();
                        mySP.Dispose();
                        mySP = null;
                    }

                    // 57600 baud with a 5 second read timeout; SetInterface assigns the port name
                    // later.
                    mySP = new SerialPort();
                    mySP.ReadTimeout = 5000;
                    mySP.BaudRate = 57600;
                    mySP.Encoding = Encoding.Default;
                }
                else
                {
                    if (mySP != null)
                    {
                        mySP.Close();
                        mySP.Dispose();
                        mySP = null;
                    }

                    if (myFTDI != null)
                    {
                        if(myFTDIDataHandler != null)
                        {
                            myFTDIDataHandler.CancelAsync();
                            myFTDIDataHandler.Dispose();
                            myFTDIDataHandler = null;
                        }
                        
                        myFTDI.Close();
                        myFTDI = null;
                    }

                    // Configures 8 data bits, 1 stop bit, no parity, no flow control, zero
                    // timeouts and 57600 baud on the fresh FTDI object.
                    myFTDI = new FTDI();
                    FTDI.FT_STATUS stat;
                    stat = myFTDI.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);
                    stat = myFTDI.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE, 0, 0);
                    stat = myFTDI.SetTimeouts(0, 0);
                    stat = myFTDI.SetBaudRate(57600);
                }
            }
        }

        /// <summary>
        /// Maps the serial number each Enttec device reports over the protocol, which is the key
        /// OpenInterface looks up, to the FTDI serial used to open it. Each device is opened
        /// briefly to read its FT232R EEPROM. Only devices whose manufacturer string is ENTTEC,
        /// case-insensitively, are probed with a temporary instance that asks for the serial and
        /// then closes. Devices that fail to open, are not Enttec or report a null serial are
        /// skipped. Dictionary.Add throws if two devices report the same serial.
        /// </summary>
        public static Dictionary<string, string> getInterfaces()
        {
            FTDI aFTDI = new FTDI();
            FTDI.FT_STATUS stat;
            uint numDevices = 0;
            Dictionary<string, string> foundInterfaces = new Dictionary<string, string>();

            stat = aFTDI.GetNumberOfDevices(ref numDevices);
            if (stat == FTDI.FT_STATUS.FT_OK)
            {
                FTDI.FT_DEVICE_INFO_NODE[] devInfoList = new FTDI.FT_DEVICE_INFO_NODE[numDevices];
                stat = aFTDI.GetDeviceList(devInfoList);
                if (stat == FTDI.FT_STATUS.FT_OK)
                {
                    foreach (FTDI.FT_DEVICE_INFO_NODE aDevice in devInfoList)
                    {
                        stat = aFTDI.OpenBySerialNumber(aDevice.SerialNumber);
                        if (stat == FTDI.FT_STATUS.FT_OK)
                        {
                            FTDI.FT232R_EEPROM_STRUCTURE eeprom = new FTDI.FT232R_EEPROM_STRUCTURE();
                            stat = aFTDI.ReadFT232REEPROM(eeprom);
                            if (stat == FTDI.FT_STATUS.FT_OK && eeprom.Manufacturer.Equals("ENTTEC",StringComparison.OrdinalIgnoreCase))
                            {
                                // The probe handle is closed first so the temporary instance can
                                // open the same device by its FTDI serial.
                                aFTDI.Close();
                                EnttecProLib aDMXUSBProInterface = new EnttecProLib(null);
                                aDMXUSBProInterface.SetInterface(aDevice.SerialNumber);
                                string serial = aDMXUSBProInterface.getSerial();
                                if (serial != null)
                                {
                                    foundInterfaces.Add(serial, aDevice.SerialNumber);
                                }
                                aDMXUSBProInterface.CloseInterface();
                            }
                        }
                        aFTDI.Close();
                    }
                }
            }

            return foundInterfaces;
        }

        /// <summary>
        /// Sends label 3 with a two-byte zero payload and decodes the reply; retdata[0] is the
        /// label and the payload starts at retdata[1]. Firmware is formatted as the second payload
        /// byte, a dot, then the first. Break time converts raw units as raw*10.67+100, so 9 gives
        /// 196 and 127 gives 1455. Mark-after-break converts as raw*10.67, so 1 gives 11.
        /// Out-of-range raw values throw; a failed send or another label returns false.
        /// </summary>
        private bool getInterfaceParameters(ref string FirmwareVersion, ref int Breaktime, ref int MarkAfterBreak, ref int FPS)
        {
            List<object> Interfaces = new List<object>();

            string data = Chr(3) + Chr(2) + Chr(0) + Chr(0) + Chr(0);
            if (Send(data))
            {
                byte[] retdata = ReadPort();
                if (retdata[0] == 3)
                {
                    FirmwareVersion = Convert.ToInt32(retdata[2]).ToString() + "." + Convert.ToInt32(retdata[1]).ToString();
                    if (retdata[3] < 9 || retdata[3] > 127)
                    {
                        throw new Exception("Invalid value for Breaktime received");

                    }
                    Breaktime = Convert.ToInt32((retdata[3]) * 10.67 + 100);
                    if (retdata[4] < 1 || retdata[4] > 127)
                    {
                        throw new Exception("Invalid value for MarkAfterBreak received");
                    }
                    MarkAfterBreak = Convert.ToInt32(retdata[4] * 10.67);
                    FPS = Convert.ToInt32(retdata[5]);
                    if (FPS < 0 || FPS > 40)
                    {
                        throw new Exception("Invalid value for FramesPerSecond received");
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inverse of the conversion in getInterfaceParameters: 196 becomes (196-100)/10.67 =
        /// 8.997, which Convert.ToInt32 rounds to 9, and a mark-after-break of 1355 becomes 127.
        /// The label 4 payload is two zero bytes followed by the three raw values. Opens the
        /// interface first when needed, so setting a timing property runs the full OpenInterface
        /// lookup.
        /// </summary>
        private bool setInterfaceParameters(int Breaktime, int MarkAfterBreak, int FPS)
        {
            if (Breaktime < 196 || Breaktime > 1455)
            {
                throw new Exception("Invalid value for Breaktime");
            }

            Breaktime = Convert.ToInt32((Breaktime - 100) / 10.67);

            if (MarkAfterBreak < 10 || MarkAfterBreak > 1355)
            {
                throw new Exception("Invalid value for MarkAfterBreak");
            }
            MarkAfterBreak = Convert.ToInt32(MarkAfterBreak / 10.67);
            if (FPS < 0 || FPS > 40)
            {
                throw new Exception("Invalid value for FramesPerSecond");
            }

            string data = BuildMessage(4, 0, 0, Breaktime, MarkAfterBreak, FPS);

            if (!myOpen) OpenInterface();

            return Send(data);
        }


        //<--Properties-->
        int myBreakTime, myMAB, myFPS;
        /// <summary>
        /// Clamped to 196..1455 on both get and set, so an unset field reads as 196 and the values
        /// handed to setInterfaceParameters stay inside its checked ranges. Each set immediately
        /// sends all three timing values to the device.
        /// </summary>
        public int BreakTime
        {
            get
            {
                if (myBreakTime < 196) myBreakTime = 196;
                if (myBreakTime > 1455) myBreakTime = 1455;
                return myBreakTime;
            }
            set
            {
                if (value < 196) value = 196;
                if (value > 1455) value = 1455;
                myBreakTime = value;
                setInterfaceParameters(BreakTime, MAB, FPS);
            }
        }

        /// <summary>
        /// Same pattern as BreakTime with the range 10..1355.
        /// </summary>
        public int MAB
        {
            get
            {
                if (myMAB < 10) myMAB = 10;
                if (myMAB > 1355) myMAB = 1355;
                return myMAB;
            }
            set
            {
                if (value < 10) value = 10;
                if (value > 1355) value = 1355;
                myMAB = value;
                setInterfaceParameters(BreakTime, MAB, FPS);
            }
        }
        /// <summary>
        /// Same pattern as BreakTime with the range 0..40.
        /// </summary>
        public int FPS
        {
            get
            {
                if (myFPS < 0) myFPS = 0;
                if (myFPS > 40) myFPS = 40;
                return myFPS;
            }
            set
            {
                if (value < 0) value = 0;
                if (value > 40) value = 40;
                myFPS = value;
                setInterfaceParameters(BreakTime, MAB, FPS);
            }
        }

        public event EventHandler<DMXInChangedEventArgs<byte>> DMXInChanged;
        /// <summary>
        /// Raised from ReadDMXIn on the thread that read the data: the serial port's event thread
        /// in COM mode, or the BackgroundWorker thread in D2XX mode.
        /// </summary>
        public void OnDMXInChanged(DMXInChangedEventArgs<byte> args)
        {
            if (DMXInChanged != null) DMXInChanged(this, args);
        }

        /// <summary>
        /// Write-only. On an open interface the setting is sent at once; otherwise OpenInterface
        /// sends it when input is enabled.
        /// </summary>
        public bool UpdateDMXInOnChange
        {
            set
            {
                myUpdateOnChange = value;
                if (myOpen) SetDMXInOnChange(value);
            }
        }

        /// <summary>
        /// Returns true at once if already open. Otherwise the metadata serial must be a key
        /// returned by getInterfaces, or it throws; the mapped FTDI serial or port name is then
        /// opened through SetInterface. The result is that of the final configuration send.
        /// </summary>
        public bool OpenInterface()
        {
            if (myOpen) return true;

            String requestedSerial = meta.SerialNr;
            Dictionary<string, string> Interfaces = getInterfaces();
            if (Interfaces.ContainsKey(requestedSerial))
            {
                SetInterface(Interfaces[requestedSerial]);
            }
            else
            {
                throw new Exception("No interface with serialnumber " + requestedSerial + " found");
            }

            // Output mode: receive handling is detached before the initial label 6 frame of 25
            // zero bytes is sent.
            if (!input)
            {
                if (myMode == InterfaceMode.COM)
                {
                    mySP.DataReceived -= mySP_DataReceived;
                }
                else
                {                        
                    if(myFTDIDataHandler != null)
                    {
                        myFTDIDataHandler.CancelAsync();
                        myFTDIDataHandler.Dispose();
                        myFTDIDataHandler = null;
                    }
                }

                int[] Data = new int[25]; for (int i = 0; i < 25; i++) Data[i] = 0;
                string sm = BuildMessage(6, Data);

                return Send(sm);
            }
            else
            {
                // Input mode: COM relies on the port's DataReceived event and D2XX on a worker
                // that polls the driver. After that, the change-only setting and a label 7 frame
                // with one zero byte are sent.
                if (myMode == InterfaceMode.COM)
                {
                    mySP.DataReceived += mySP_DataReceived;
                }
                else
                {
                    myFTDIDataHandler = new BackgroundWorker();
                    myFTDIDataHandler.WorkerSupportsCancellation = true;
                    myFTDIDataHandler.DoWork += FTDIDataHandler_DoWork;
                    myFTDIDataHandler.RunWorkerAsync();

                    myFTDI.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, myFTIDDataReceived);
                }

                SetDMXInOnChange(myUpdateOnChange);

                int[] Data2 = new int[1]; Data2[0] = 0;
                string sm = BuildMessage(7, Data2);

                return Send(sm);
            }
        }

        /// <summary>
        /// Clearing myOpen and myID makes later Send calls return false and forces the next
        /// OpenInterface to look the device up again. Always returns true.
        /// </summary>
        public bool CloseInterface()
        {
            if (myMode == InterfaceMode.COM)
            {
                mySP.Close();
            }
            else
            {
                // The input reader polls the device until cancelled, so it stops with the device.
                if (myFTDIDataHandler != null)
                {
                    myFTDIDataHandler.CancelAsync();
                    myFTDIDataHandler.Dispose();
                    myFTDIDataHandler = null;
                }
                myFTDI.Close();
            }

            myOpen = false;
            myID = null;

            return true;
        }

        /// <summary>
        /// The frame is label 6 with length data.Length+1, because a zero start code precedes the
        /// channel values. For 512 values, the length 513 goes out as LSB 0x01 and MSB 0x02. Throws
        /// when address plus data length exceeds 512. While the interface is closed, Send returns
        /// false, which is ignored here.
        /// </summary>
        public void SendDMX(ushort address, byte[] data)
        {
            if (address + data.Length > 512)
            {
                throw new Exception("Too many channels");
            }

            int length = data.Length + 1;

            byte lengthLsb = (byte)(length & 0xFF);
            byte lengthMsb = (byte)(length >> 8);

            string message = Chr(6) + Chr(lengthLsb) + Chr(lengthMsb) + Chr(0); //Start byte 0

            foreach (byte item in data)
                message += Chr(item);

            Send(message);
        }

        /// <summary>
        /// Copies from the cache rather than asking the device, so values are only as fresh as the
        /// last frame ReadDMXIn processed. Address plus count may reach 512 exactly, as with
        /// address 500 and count 12.
        /// </summary>
        public byte[] GetDMXIn(ushort address, ushort count)
        {
            if (address + count > 512)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] ret = new byte[count];
            Array.Copy(myDMXData, address, ret, 0, count);

            return ret;
        }


        /// <summary>
        /// Changing the direction of an open interface closes and reopens it so OpenInterface can
        /// attach or detach receive handling. On a closed interface the new value waits for the
        /// next open.
        /// </summary>
        public bool Input
        {
            set
            {
                if (value != input)
                {
                    input = value;

                    if (myOpen)
                    {
                        CloseInterface();
                        OpenInterface();
                    }
                }
            }
            get
            {
                return input;
            }
        }

        public void Dispose()
        {
            CloseInterface();
        }
        #region private
        /// <summary>
        /// Sends the flag as a one-byte label 8 payload; returns false while the interface is
        /// closed.
        /// </summary>
        private bool SetDMXInOnChange(bool b)
        {
            string data;
            if (b)
            {
                data = BuildMessage(8, 1);
            }
            else
            {
                data = BuildMessage(8, 0);
            }

            return Send(data);
        }

        /// <summary>
        /// Reads one frame and returns its label followed by its payload, without the 126 start,
        /// the length bytes or the 231 end marker. Bytes before a 126 are dropped. pos counts bytes
        /// from the start marker: 2 is the label, 3 and 4 the length, after which dmxStartPos is 5
        /// plus the length, the position of the end marker. Gives up after 100 seconds. Throws for
        /// a missing start or end, or a payload shorter than two bytes or longer than 602.
        /// </summary>
        private byte[] ReadPort()
        {
            if (!myOpen)
            {
                throw new Exception("No Interface opened");
            }

            List<byte> ret = new List<byte>();

            bool startOfPacketFound = false;
            byte DataCountLSB = 0;

            int dmxStartPos = 5;
            bool endOfPacketFound = false;

            int pos = 0;

            // Deadline of 100000 ms; the loop sleeps 1 ms whenever nothing is waiting.
            DateTime stop = DateTime.Now.AddMilliseconds(100000);
            byte[] recBuff = new byte[1];
            while ((!endOfPacketFound) && stop > DateTime.Now)
            {
                byte rec = 0;
                uint numBytesAvailable = 0;
                FTDI.FT_STATUS ret2;
                if (myMode == InterfaceMode.D2XX)
                {
                    ret2 = myFTDI.GetRxBytesAvailable(ref numBytesAvailable);
                    if (ret2 != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Error when tried to get available bytes. " + ret2.ToString());
                    }
                }
                else
                {
                    numBytesAvailable = (uint)mySP.BytesToRead;
                }

                if (numBytesAvailable < 1)
                {
                    Thread.Sleep(1);
                    continue;
                }

                pos++;
                if (myMode == InterfaceMode.COM)
                {
                    rec = (byte)mySP.ReadByte();
                }
                else if (myMode == InterfaceMode.D2XX)
                {
                    uint numBytesRead = 0;
                    uint numBytesToRead = 1;

                    // In D2XX mode the rest of the frame, payload plus end marker, is read in one
                    // call of length+1 bytes, e.g. 4 bytes for a length of 3.
                    if (pos == 5)
                    {
                        recBuff = new byte[dmxStartPos - 4];
                        numBytesToRead = (uint)(dmxStartPos - 4);
                    }
                    else
                        recBuff = new byte[1];

                    ret2 = myFTDI.Read(recBuff, numBytesToRead, ref numBytesRead);
                    if (ret2 != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Error when tried to read from FTDI. " + ret2.ToString());
                    }

                    rec = recBuff[0];
                }

                if (!startOfPacketFound)
                {
                    // A start marker resets pos to 1, so the next byte is counted as the label at
                    // position 2.
                    if (rec == (byte)126)
                    {
                        startOfPacketFound = true;
                        pos = 1;
                    }
                }
                else
                {
                    if (pos == 3)
                    {
                        DataCountLSB = rec;
                    }
                    else if (pos == 4)
                    {
                        // Length bytes 0x01 and 0x02 give 513, so the end marker sits at position
                        // 518.
                        dmxStartPos += DataCountLSB | rec << 8;

                        // A length that would put the end marker past position 600 cannot be a
                        // frame, so scanning resumes for the next 126.
                        if (dmxStartPos > 600)
                        {
                            //Start of packet isn't real.
                            dmxStartPos = 5;
                            startOfPacketFound = false;
                            pos = 1;
                        }
                    }
                    else if (pos == 5)
                    {
                        // Walks the block read in one call: positions 5 up to dmxStartPos-1 are
                        // payload, and the byte at dmxStartPos, buffer index equal to the length,
                        // must be 231. For a length of 3, buffer indices 0..2 are kept and index 3
                        // is checked.
                        foreach (byte b in recBuff)
                        {
                            if (pos == dmxStartPos)
                            {
                                if (recBuff[dmxStartPos - 5] == 231)
                                {
                                    endOfPacketFound = true;
                                }
                                else
                                {
                                    throw new Exception("End of messages was not found where expected");
                                }
                            }
                            else
                            {
                                ret.Add(b);
                            }
                            pos++;
                        }
                        // Skips the per-byte handling, since the whole block has been consumed.
                        continue;
                    }
                    else
                    {
                        // Keeps the label byte, which becomes element 0 of the result.
                        ret.Add(rec);
                    }
                }
            }

            if (!startOfPacketFound)
            {
                throw new Exception("Start of packet not found");
            }
            if (!endOfPacketFound)
            {
                throw new Exception("End of packet not found");
            }
            if (ret.Count < 3)
            {
                throw new Exception("Packet is to short");
            }
            if (ret.Count > 603)
            {
                throw new Exception("Packet is to long");
            }
            

            return ret.ToArray();
        }

        /// <summary>
        /// Wraps the payload in the 126 and 231 markers and writes it, opening the serial port or
        /// reopening the FTDI device by myID when it is not open. Returns false without writing
        /// while myOpen is false; write and open failures throw. Each char becomes one byte, so
        /// every value from Chr must stay within 0..255 or Convert.ToByte throws.
        /// </summary>
        private bool Send(string data)
        {
            if (!myOpen)
            {
                return false;
            }

            data = Chr(126) + data + Chr(231);

            if (myMode == InterfaceMode.COM)
            {
                if (mySP.IsOpen)
                {
                    try
                    {
                        mySP.Write(data);
                        return true;
                    }
                    catch (Exception exc)
                    {
                        throw new Exception("Unable to send message. " + exc.Message);
                    }
                }
                else
                {
                    try
                    {
                        mySP.Open();
                        if (mySP.IsOpen)
                        {
                            mySP.Write(data);
                            return true;
                        }
                    }
                    catch (Exception exc)
                    {
                        throw new Exception("Unable to send message. " + exc.Message);
                    }
                }
            }
            else if (myMode == InterfaceMode.D2XX)
            {
                uint numBytesWritten = 0;
                FTDI.FT_STATUS ret;
                int pos = 0;
                byte[] dataByte = new byte[data.Length];
                foreach (char c in data)
                {
                    dataByte[pos] = Convert.ToByte(c);
                    pos++;
                }

                if (myFTDI.IsOpen)
                {
                    ret = myFTDI.Write(dataByte, dataByte.Length, ref numBytesWritten);
                    if (ret != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Unable to send message. " + ret.ToString());
                    }
                    else
                        return true;
                }
                else
                {
                    // Only a successful reopen with a recorded myID leads to a write; any other
                    // outcome throws below.
                    ret = myFTDI.OpenBySerialNumber(myID);
                    if (myID != null && ret == FTDI.FT_STATUS.FT_OK)
                    {
                        ret = myFTDI.Write(dataByte, dataByte.Length, ref numBytesWritten);
                        if (ret != FTDI.FT_STATUS.FT_OK)
                        {
                            throw new Exception("Unable to send message. " + ret.ToString());
                        }
                        else
                            return true;
                    }
                    throw new Exception("Unable to reopen the device " + myID + ". " + ret.ToString());

                }
            }


            return false;
        }

        /// <summary>
        /// Attached only in COM input mode; each notification drains all buffered frames through
        /// ReadDMXIn.
        /// </summary>
        private void mySP_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            ReadDMXIn();
        }

        /// <summary>
        /// Polls the driver every 10 ms and drains available frames. It stops once cancellation is
        /// requested or Mode, OpenInterface or CloseInterface clears the worker field.
        /// </summary>
        private void FTDIDataHandler_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                uint len = 0;
                if (myMode == InterfaceMode.D2XX)
                {
                    myFTDI.GetRxBytesAvailable(ref len);
                }

                if (len > 0)
                    ReadDMXIn();

                Thread.Sleep(10);
            }
            while (myFTDIDataHandler != null && !myFTDIDataHandler.CancellationPending);
        }

        /// <summary>
        /// Reads frames while received bytes remain and applies the two input labels to the cache,
        /// raising DMXInChanged for affected channels. Label 5 carries a whole frame and label 9
        /// only changed channels; other labels are read and ignored.
        /// </summary>
        private void ReadDMXIn()
        {
            int channel = 0;

            FTDI.FT_STATUS stat;
            uint start = 0;
            if (myMode == InterfaceMode.D2XX)
            {

                stat = myFTDI.GetRxBytesAvailable(ref start);
                if (stat != FTDI.FT_STATUS.FT_OK)
                {
                    throw new Exception("Error when tried to get available bytes. " + stat.ToString());
                }
            }

            while ((myMode == InterfaceMode.COM && mySP.BytesToRead != 0) || (myMode == InterfaceMode.D2XX && start > 0))
            {

                byte[] data = ReadPort();

                if (myMode == InterfaceMode.D2XX)
                {
                    stat = myFTDI.GetRxBytesAvailable(ref start);
                    if (stat != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Error when tried to get available bytes. " + stat.ToString());
                    }
                }
                if (data[0] == (byte)5)
                {
                    if (data[1] == (byte)0)
                    {                        
                        // The data holds the label, a status byte, the start code, then channel
                        // values, so pos starts at -3 and reaches 0 at the first channel. Only a
                        // status of 0 is applied, and only channels whose value differs raise the
                        // event.
                        int pos = -3;
                        foreach (byte b in data)
                        {
                            if (pos >= 0 && myDMXData[pos] != b)
                            {
                                OnDMXInChanged(new DMXInChangedEventArgs<byte>(meta.InterfaceID, 0, pos, b));
                                myDMXData[pos] = b;
                            }
                            pos++;
                        }
                    }

                    // Anything still buffered after a full frame is discarded, so the next read
                    // starts with newly received data.
                    if (myMode == InterfaceMode.COM)
                    {
                        mySP.DiscardInBuffer();
                    }
                    else
                    {
                        myFTDI.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
                    }
                }
                else if (data[0] == (byte)9)
                {
                    // data[1] is a block number of 8 slots, and data[2..6] form a 40-bit mask
                    // whose bit 0 is the lowest bit of data[2]. The flagged values follow from
                    // data[7] in mask order. Slot 0 of the universe is the start code, hence the
                    // -1: block 2 with bit 3 set updates cache index 18. Block 0 bit 0 is skipped
                    // but still consumes a value. Every flagged slot raises the event.
                    channel = Convert.ToInt32(data[1]) * 8;

                    BitArray currentPos = new BitArray(new byte[] { data[2], data[3], data[4], data[5], data[6] });

                    int dataReadFromMessage = 0;
                    for (int i = 0; i < 40; i++)
                    {
                        if (currentPos[i])
                        {
                            if (channel + i > 0)
                            {
                                OnDMXInChanged(new DMXInChangedEventArgs<byte>(meta.InterfaceID, 0, channel + i - 1, data[dataReadFromMessage + 7]));
                                myDMXData[channel + i - 1] = data[dataReadFromMessage + 7];
                            }
                            dataReadFromMessage++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the transport chosen by Mode, using ID as the COM port name or FTDI serial number,
        /// then marks the instance open and records ID for Send. Open failures throw; false is
        /// returned only when the serial port opens without reporting IsOpen.
        /// </summary>
        private bool SetInterface(string ID)
        {
            if (myMode == InterfaceMode.COM)
            {
                mySP.PortName = ID;
                try
                {
                    mySP.Open();
                    if (mySP.IsOpen)
                    {
                        myOpen = true;
                        myID = ID;
                        return true;
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Unable to open Interface");
                }
            }
            else //D2XX
            {
                FTDI.FT_STATUS ret = myFTDI.OpenBySerialNumber(ID);
                if (ret == FTDI.FT_STATUS.FT_OK)
                {
                    myOpen = true;
                    myID = ID;
                    return true;   
                }
                else
                {
                    throw new Exception("Unable to open Interface " + ID + ": " + ret.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Sends label 10 and, on a matching reply, formats retdata[4], [3], [2], [1] as
        /// hexadecimal, most significant first. Payload bytes 0x78, 0x56, 0x34, 0x12 give
        /// "12345678". Returns null when the send fails or another label arrives.
        /// </summary>
        private string getSerial()
        {
            string data = BuildMessage(10, 212, 242);
            if (Send(data))
            {
                byte[] retdata = ReadPort();

                if (retdata[0] == 10) //Got serialnr response
                {

                    string msb1, msb2, lsb1, lsb2;

                    if (retdata[4] < 10)
                    {
                        msb1 = "0" + retdata[4].ToString("X");
                    }
                    else
                    {
                        msb1 = retdata[4].ToString("X");
                    }

                    if (retdata[3] < 10)
                    {
                        msb2 = "0" + retdata[3].ToString("X");
                    }
                    else
                    {
                        msb2 = retdata[3].ToString("X");
                    }

                    if (retdata[2] < 10)
                    {
                        lsb1 = "0" + retdata[2].ToString("X");
                    }
                    else
                    {
                        lsb1 = retdata[2].ToString("X");
                    }

                    if (retdata[1] < 10)
                    {
                        lsb2 = "0" + retdata[1].ToString("X");
                    }
                    else
                    {
                        lsb2 = retdata[1].ToString("X");
                    }


                    string serial = msb1 + msb2 + lsb1 + lsb2;

                    return serial;
                }
            }

            return null;
        }

        
        /// <summary>
        /// Produces the unframed part of a request: the label, the payload length as LSB then MSB,
        /// then one char per value; Send adds the markers. For BuildMessage(8, 1) the chars are 8,
        /// 1, 0, 1.
        /// </summary>
        private string BuildMessage(int label, params int[] data)
        {
            byte lengthLsb = (byte)(data.Length & 0xFF);
            byte lengthMsb = (byte)(data.Length >> 8);

            string returnMsg = Chr(label) + Chr(lengthLsb) + Chr(lengthMsb);
            foreach (int item in data)
                returnMsg += Chr(item);

            return returnMsg;
        }

        /// <summary>
        /// Convert.ToChar throws for negative values or values above 65535; callers here pass bytes
        /// or small labels.
        /// </summary>
        private string Chr(int o)
        {
            return Convert.ToChar(o).ToString();
        }
        #endregion
    }
}
