/*
 * Records a DMX universe to a file. SendDMXInternal copies incoming values into a 512-byte buffer,
 * and a repeating timer appends that whole buffer as one framed block on each tick to a file named
 * by timestamp. Recording starts when both the interface and output port 0 are enabled, either at
 * once or after a one-shot start-delay timer. Disabling either one stops the timers and closes the
 * file. The lock guards the stream, because timer callbacks run on pool threads alongside setup
 * and the parameter setter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using DMXLIB;
using DMXLIB.I18N;
using Timer = System.Timers.Timer;

namespace org.symefen.lumos.Kernel.DMX {
    public class TPM2WriterInterface : AbstractDMXInterface {
        public static readonly string PARA_OUT_DIR = T._("Output directory");
        public static readonly string PARA_FRAME_RATE = T._("Framerate  (Hz)");
        public static readonly string PARA_START_DELAY = T._("Start delay (s)");
        /// <summary>
        /// Holds the latest full universe, and each tick writes all 512 bytes however few channels
        /// were sent.
        /// </summary>
        private readonly byte[] _bufferTx = new byte[512];
        private readonly object _locker = new object();
        private readonly Timer _timerSaveBlock;
        private readonly Timer _timerStartDelay;
        private byte _frameRate = 25;
        private FileStream _fwrite;
        private string _outDirectory = "";
        private int _startDelay;

        public TPM2WriterInterface(DMXInterfaceMetadata metadata): base(metadata, false) {
            // Integer division gives 40 ms at the default 25 Hz, and 22 ms rather than 22.7 at 44
            // Hz.
            _timerSaveBlock = new Timer {Interval = 1000 / _frameRate};
            _timerSaveBlock.Elapsed += timerSaveBlock_Elapsed;
            // Math.Max keeps the interval positive when the delay is 0, which Timer requires. This
            // one-shot timer is only started when the delay is above zero.
            _timerStartDelay = new Timer {Interval = 1000 * Math.Max(_startDelay, 1), AutoReset = false};
            _timerStartDelay.Elapsed += timerStartDelay_Elapsed;
        }

        public override EInterfaceOptions Options {
            get { return EInterfaceOptions.NONE; }
        }

        public override ESendMode SendMode {
            get { return ESendMode.FULL_UNIVERSE; }
        }

        protected override void OnEnable() {
            // OnOutputEnable mirrors this check from the port side, so whichever of the two is
            // enabled last starts recording. A save timer that is already running prevents a
            // second file from being opened.
            if (_timerSaveBlock.Enabled == false && GetOutputState(0)) {
                if (_startDelay > 0) {
                    _timerStartDelay.Enabled = true;
                    return;
                }
                if (OpenFile()) {
                    _timerSaveBlock.Enabled = true;
                }
                else {
                    // If the file cannot be opened, the interface is turned off again rather than
                    // left enabled with nothing being written.
                    Enabled = false;
                }
            }
        }

        protected override void OnDisable() {
            _timerStartDelay.Enabled = false;
            if (_timerSaveBlock.Enabled) {
                _timerSaveBlock.Enabled = false;
                // The lock waits for any block write in progress before the stream is flushed and
                // closed.
                lock (_locker) {
                    if (_fwrite != null) {
                        _fwrite.Flush();
                        _fwrite.Close();
                        _fwrite.Dispose();
                        _fwrite = null;
                        Logger.Info("Closed TPM2 file.");
                    }
                }
            }
        }

        protected override void OnOutputEnable(int port) {
            if (_timerSaveBlock.Enabled == false && Enabled) {
                if (_startDelay > 0) {
                    _timerStartDelay.Enabled = true;
                    return;
                }
                if (OpenFile()) {
                    _timerSaveBlock.Enabled = true;
                }
                else {
                    Enabled = false;
                }
            }
        }

        protected override void OnOutputDisable(int port) {
            // Port 0 is the only port, so disabling it stops recording exactly as disabling the
            // interface does.
            OnDisable();
        }


        protected override void SendDMXInternal(int port, int address, byte[] values) {
            // Values land at their address offset, and Array.Copy throws if address plus length
            // goes past 512.
            Array.Copy(values, 0, _bufferTx, address, values.Length);
        }


        private void timerStartDelay_Elapsed(object sender, ElapsedEventArgs args) {
            if (OpenFile()) {
                _timerSaveBlock.Enabled = true;
            }
            else {
                Enabled = false;
            }
        }

        private void timerSaveBlock_Elapsed(object sender, ElapsedEventArgs args) {
            lock (_locker) {
                if (_fwrite != null) {
                    // Each frame has two fixed marker bytes, then the payload length as big-endian
                    // 16 bits (512 gives 0x02, 0x00), then the payload, then one end byte.
                    var tpm2Start = new byte[] {0xC9, 0xDA, (byte)((_bufferTx.Length >> 8) & 0xff), (byte)(_bufferTx.Length & 0xff)};
                    var tpm2End = new byte[] {0x36};

                    _fwrite.Write(tpm2Start, 0, tpm2Start.Length);
                    _fwrite.Write(_bufferTx, 0, _bufferTx.Length);
                    _fwrite.Write(tpm2End, 0, tpm2End.Length);
                }
            }
        }

        private bool OpenFile() {
            // Names are unique only to the second, so two openings in the same second append to
            // the same file.
            var fname = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".tp2";
            var fpath = Path.Combine(_outDirectory, fname);

            lock (_locker) {
                try {
                    // The stream is assigned under the lock so a tick never sees it half-set. On
                    // failure it stays null, and ticks then write nothing.
                    _fwrite = new FileStream(fpath, FileMode.Append);
                    Logger.Info("Opened TPM2 file '{0}'.", fpath);
                    return true;
                }
                catch (Exception e) {
                    Logger.Error("Could not open TPM2 file '{0}' for writing: {1}", fpath, e.Message);
                    _fwrite = null;
                }
            }

            return false;
        }

        #region Setup stuff

        protected override IEnumerable<DMXInterfaceParameter> ParametersInternal {
            get {
                yield return new DMXInterfaceParameter(PARA_OUT_DIR, typeof (string), EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PARA_FRAME_RATE, typeof (byte), EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PARA_START_DELAY, typeof (int), EDMXInterfaceParameterType.PERSISTENT);
            }
        }

        protected override object GetParameterInternal(string parameter) {
            if (string.Equals(parameter, PARA_OUT_DIR)) {
                return _outDirectory;
            }
            if (string.Equals(parameter, PARA_FRAME_RATE)) {
                return _frameRate;
            }
            if (string.Equals(parameter, PARA_START_DELAY)) {
                return _startDelay;
            }
            return base.GetParameterInternal(parameter);
        }

        protected override bool SetParameterInternal(string parameter, object value) {
            if (string.Equals(parameter, PARA_OUT_DIR)) {
                var dir = value as string;
                // Changing the directory closes the current file and, if recording is running,
                // opens a new file in the new directory. Setting the same value does nothing.
                if (!Equals(dir, _outDirectory)) {
                    lock (_locker) {
                        if (_fwrite != null) {
                            _fwrite.Flush();
                            _fwrite.Close();
                            _fwrite.Dispose();
                            _fwrite = null;
                            Logger.Info("Closed TPM2 file.");
                        }
                        _outDirectory = dir;
                    }
                    if (_timerSaveBlock.Enabled && !OpenFile()) {
                        Enabled = false;
                    }
                }
                return true;
            }
            if (string.Equals(parameter, PARA_FRAME_RATE)) {
                _frameRate = Convert.ToByte(value);
                // This takes effect on the running timer at once. TestParameterInternal accepts
                // only 20 to 44, which keeps this division away from zero.
                _timerSaveBlock.Interval = 1000 / _frameRate;
                return true;
            }
            if (string.Equals(parameter, PARA_START_DELAY)) {
                _startDelay = Convert.ToInt32(value);
                // This only affects the next delayed start; for example, 5 gives 5000 ms.
                _timerStartDelay.Interval = 1000 * Math.Max(_startDelay, 1);
                return true;
            }
            return base.SetParameterInternal(parameter, value);
        }

        protected override bool TestParameterInternal(string parameter, object value) {
            if (string.Equals(parameter, PARA_OUT_DIR)) {
                if (string.IsNullOrEmpty((value as string))) {
                    throw new ArgumentException("Directory can not be empty, please enter a path.");
                }
                if (Directory.Exists((string) value) == false) {
                    throw new ArgumentException("Directory does not exist!");
                }
                return true;
            }
            else if (string.Equals(parameter, PARA_FRAME_RATE)) {
                // The value must already be a boxed byte, so an int 25 fails the type test and
                // gets the range message.
                if ((value is byte) == false || (byte) value < 20 || (byte) value > 44) {
                    throw new ArgumentOutOfRangeException(string.Format("Valid range for Framerate: {0} - {1}", 20, 44));
                }
            }
            else if (string.Equals(parameter, PARA_START_DELAY)) {
                if ((value is int) == false || (int) value < 0 || (int) value > 300) {
                    throw new ArgumentOutOfRangeException(string.Format("Valid range for Start delay: {0} - {1}", 0, 300));
                }
            }
            // Frame rate and start delay still go through the base check after passing here, while
            // the directory returns true without it.
            return base.TestParameterInternal(parameter, value);
        }

        #endregion
    }
}
