// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET.FTDI), which no registry serves; only the
// members the Enttec plug-in calls, plus its two extra ones (GetConntectedDevices, FindDevice).
// It emulates the FTDI chips attached to this machine: an Enttec DMX USB Pro widget and an Open DMX
// USB. The widget answers the label-10 serial request and the label-3 parameter request and keeps
// the label-4 parameters; the DMX frames it is sent (label 6) go on its line, the file
// $DMXSTUB_DIR/FTDI.dmx (default /tmp). After label 8 it receives that line: it reports each change
// as label 9 (change of state) or label 5 (whole frame), as label 8 asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_INVALID_PARAMETER }
        public enum FT_DATA_BITS : byte { FT_BITS_8 = 8 }
        public enum FT_STOP_BITS : byte { FT_STOP_BITS_1 = 0 }
        public enum FT_PARITY : byte { FT_PARITY_NONE = 0 }
        public enum FT_FLOW_CONTROL : ushort { FT_FLOW_NONE = 0 }
        public enum FT_PURGE : byte { FT_PURGE_RX = 1 }
        public enum FT_EVENTS : uint { FT_EVENT_RXCHAR = 1 }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        public class FT232R_EEPROM_STRUCTURE
        {
            public string Manufacturer;
        }

        private class Device
        {
            public string Serial, Description, Manufacturer;
            public uint LocId;
            public byte[] WidgetSerial; // null: no widget behind the chip
            public int OpenCount;
            public readonly Queue<byte> Rx = new Queue<byte>();
            public EventWaitHandle RxEvent;
            public byte[] Parameters = { 44, 1, 9, 1, 40 }; // firmware LSB/MSB, break, MAB, FPS
            public bool Receiving, ChangeOfState;
            public byte[] Received = new byte[512];
            public DateTime LastLineRead;
        }

        private static readonly Device[] Attached =
        {
            new Device { Serial = "EN000001", Description = "DMX USB PRO", Manufacturer = "ENTTEC", LocId = 0x111, WidgetSerial = new byte[] { 0x78, 0x56, 0x34, 0x12 } },
            new Device { Serial = "OD000001", Description = "Open DMX USB", Manufacturer = "FTDI", LocId = 0x112 },
        };

        private Device _device;

        public bool IsOpen
        {
            get { return _device != null; }
        }

        /// <summary>
        /// The count is fixed at the two emulated chips, while the real wrapper asks the driver how
        /// many are attached.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Attached.Length;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Each node gets only its serial number. The real wrapper's nodes also carry type, ID,
        /// location, description and handle.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (devicelist.Length < Attached.Length)
                return FT_STATUS.FT_INVALID_PARAMETER;
            for (int i = 0; i < Attached.Length; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = Attached[i].Serial };
            return FT_STATUS.FT_OK;
        }

        public IEnumerable<FTDIDeviceMetadata> GetConntectedDevices(bool includeOpen)
        {
            return Attached.Where(d => includeOpen || d.OpenCount == 0)
                .Select(d => new FTDIDeviceMetadata(d.Serial, d.Description, d.LocId, d.OpenCount > 0)).ToList();
        }

        public FTDIDeviceMetadata FindDevice(FTDIDeviceMetadata device)
        {
            return GetConntectedDevices(true).FirstOrDefault(d => string.IsNullOrEmpty(device.Serial) ? d.LocationID == device.LocationID : d.Serial == device.Serial);
        }

        /// <summary>
        /// A device may be opened by several FTDI objects at once, each raising OpenCount. The real
        /// D2XX driver refuses to open a device that is already in use.
        /// </summary>
        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            var device = Attached.FirstOrDefault(d => d.Serial == serialnumber);
            if (device == null)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            Close();
            lock (device)
                if (device.OpenCount++ == 0)
                {
                    // The first handle finds the widget sending and nothing queued.
                    device.Receiving = false;
                    device.Rx.Clear();
                    device.Received = new byte[512];
                }
            _device = device;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (_device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (_device)
                _device.OpenCount--;
            _device = null;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Only Manufacturer is filled and the chip type is not checked. The real call reads the
        /// whole EEPROM and rejects chips that are not FT232R.
        /// </summary>
        public FT_STATUS ReadFT232REEPROM(FT232R_EEPROM_STRUCTURE ee232r)
        {
            if (_device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            ee232r.Manufacturer = _device.Manufacturer;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// This and the other Set methods ignore their arguments and only report whether a device
        /// is open. The real ones configure the chip.
        /// </summary>
        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS dataBits, FT_STOP_BITS stopBits, FT_PARITY parity)
        {
            return _device == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS SetFlowControl(FT_FLOW_CONTROL flowControl, byte xon, byte xoff)
        {
            return _device == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return _device == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return _device == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS SetEventNotification(FT_EVENTS eventMask, EventWaitHandle eventHandle)
        {
            if (_device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _device.RxEvent = eventHandle;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            var device = _device;
            if (device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (device)
            {
                if (device.Receiving && DateTime.Now - device.LastLineRead > TimeSpan.FromMilliseconds(20))
                    ReceiveLine(device);
                rxQueue = (uint)device.Rx.Count;
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The call returns at once with whatever is queued. The real Read waits up to the read
        /// timeout for the requested count.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            var device = _device;
            if (device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (device)
            {
                numBytesRead = 0;
                while (numBytesRead < numBytesToRead && numBytesRead < dataBuffer.Length && device.Rx.Count > 0)
                    dataBuffer[numBytesRead++] = device.Rx.Dequeue();
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The mask is ignored and only the receive queue is emptied.
        /// </summary>
        public FT_STATUS Purge(FT_PURGE purgemask)
        {
            if (_device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (_device)
                _device.Rx.Clear();
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The real Write passes the bytes to the chip unchanged. Here an Open DMX's bytes are
        /// dropped. A widget's bytes are parsed as messages, and a malformed one yields
        /// FT_INVALID_PARAMETER, with any message before it already applied.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            var device = _device;
            if (device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            numBytesWritten = (uint)numBytesToWrite;
            if (device.WidgetSerial == null)
                return FT_STATUS.FT_OK;
            lock (device)
            {
                // Widget messages: 0x7E, label, length LSB, length MSB, payload, 0xE7.
                for (int i = 0; i + 4 < numBytesToWrite; )
                {
                    int length = dataBuffer[i + 2] | dataBuffer[i + 3] << 8;
                    if (dataBuffer[i] != 0x7E || i + 4 + length >= numBytesToWrite || dataBuffer[i + 4 + length] != 0xE7)
                        return FT_STATUS.FT_INVALID_PARAMETER;
                    var payload = new byte[length];
                    Array.Copy(dataBuffer, i + 4, payload, 0, length);
                    Widget(device, dataBuffer[i + 1], payload);
                    i += length + 5;
                }
            }
            return FT_STATUS.FT_OK;
        }

        private static void Widget(Device device, byte label, byte[] payload)
        {
            switch (label)
            {
                case 3:
                    Answer(device, 3, device.Parameters);
                    break;
                case 4:
                    if (payload.Length >= 5)
                        Array.Copy(payload, 2, device.Parameters, 2, 3);
                    break;
                case 6:
                    device.Receiving = false;
                    if (payload.Length > 0)
                        WriteLine(payload.Skip(1).ToArray());
                    break;
                case 8:
                    device.Receiving = true;
                    device.ChangeOfState = payload.Length > 0 && payload[0] == 1;
                    break;
                case 10:
                    Answer(device, 10, device.WidgetSerial);
                    break;
            }
        }

        private static void Answer(Device device, byte label, byte[] payload)
        {
            device.Rx.Enqueue(0x7E);
            device.Rx.Enqueue(label);
            device.Rx.Enqueue((byte)(payload.Length & 0xFF));
            device.Rx.Enqueue((byte)(payload.Length >> 8));
            foreach (var b in payload)
                device.Rx.Enqueue(b);
            device.Rx.Enqueue(0xE7);
            if (device.RxEvent != null)
                device.RxEvent.Set();
        }

        private static void ReceiveLine(Device device)
        {
            device.LastLineRead = DateTime.Now;
            byte[] line;
            try
            {
                line = File.ReadAllBytes(LinePath);
            }
            catch (IOException)
            {
                return;
            }
            var frame = new byte[512];
            Array.Copy(line, frame, Math.Min(line.Length, 512));
            if (frame.SequenceEqual(device.Received))
                return;
            if (!device.ChangeOfState)
                Answer(device, 5, new byte[] { 0, 0 }.Concat(frame).ToArray());
            else
                // Blocks of 40 slots (slot 0 is the start code): block number in units of 8 slots,
                // a 5-byte mask of changed slots, then the changed values.
                for (int block = 0; block * 8 <= 512; block += 5)
                {
                    var mask = new byte[5];
                    var values = new List<byte>();
                    for (int bit = 0; bit < 40; bit++)
                    {
                        int channel = block * 8 + bit - 1;
                        if (channel < 0 || channel >= 512 || frame[channel] == device.Received[channel])
                            continue;
                        mask[bit / 8] |= (byte)(1 << (bit % 8));
                        values.Add(frame[channel]);
                    }
                    if (values.Count > 0)
                        Answer(device, 9, new[] { (byte)block }.Concat(mask).Concat(values).ToArray());
                }
            device.Received = frame;
        }

        private static string LinePath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DMXSTUB_DIR");
                return Path.Combine(string.IsNullOrEmpty(dir) ? "/tmp" : dir, "FTDI.dmx");
            }
        }

        private static void WriteLine(byte[] frame)
        {
            var path = LinePath;
            var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllBytes(tmp, frame);
            if (File.Exists(path))
                File.Replace(tmp, path, null);
            else
                File.Move(tmp, path);
        }
    }
}
