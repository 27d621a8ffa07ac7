/*
 * Drives a USBDMX interface through SoundlightDasHardWrapper.DasHardCommand, adding this object's
 * zero-based instance number to each command code. SendDMXInternal only fills a 512-byte buffer. A
 * 22 ms timer starts a background worker that sends the whole buffer, and a flag makes a busy
 * worker send once more instead of skipping that tick. Sends that report status 2 count down a
 * keep-alive counter; when it runs out, the timer issues an extra command for USBDMX1 models.
 * OnEnable must succeed before the timer runs, and OnDisable stops the timer and the worker before
 * closing the device.
 */
using System;
using System.ComponentModel;
using System.Timers;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    public class SoundlightUSBDMXInterface : AbstractDMXInterface
        {
            private readonly int _instc;
            private readonly BackgroundWorker _worker;
            private readonly Timer _timer;
            private readonly byte[] _mBuffer;
            private readonly IntPtr NULL = IntPtr.Zero;
            /// <summary>
            /// Number of status-2 sends allowed before the timer issues the keep-alive command.
            /// </summary>
            private const int _keepAliveTime = 230;
            private int _keepAlive = _keepAliveTime;
            private string _interfaceModel = "";
            /// <summary>
            /// Set by the timer when it fires while the worker is still busy. It is volatile
            /// because the timer thread and the worker thread both read and write it.
            /// </summary>
            private volatile bool _workAgain;

            public SoundlightUSBDMXInterface(DMXInterfaceMetadata metadata) : base(metadata, false)
            {
                // GenericInstanceNumber counts from 1 and defaults to 1 when null. After the
                // decrement, instance 1 adds 0 to every command code and instance 2 adds 1.
                _instc = metadata.GenericInstanceNumber ?? 1;
                _instc--;

                _timer = new Timer();
                _timer.Interval = 22;
                _timer.Elapsed += _timer_Elapsed;

                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;
                _worker.DoWork += _worker_DoWork;

                _mBuffer = new byte[512];
            }

            protected override void OnEnable()
            {
                // Status 3 or 11 identifies the model. Any other non-negative status continues
                // with an empty model name, which skips the success log and the keep-alive
                // command.
                int status = SoundlightDasHardWrapper.DasHardCommand(1 + _instc, 0, NULL);

                if (status == 3)
                    _interfaceModel = "USBDMX1";
                else if (status == 11)
                    _interfaceModel = "USBDMX2";
                else if (status < 0)
                {
                    logError("Could not open USBDMX Interface.");
                    return;
                }

                if (!string.IsNullOrEmpty(_interfaceModel))
                    Logger.Debug("Successfully opened USBDMX Interface.", Metadata.InterfaceID, _interfaceModel);

                status = SoundlightDasHardWrapper.DasHardCommand(3 + _instc, 0, NULL);
                if (status == -2)
                {
                    logError("Error while command DHC_DMXOUTOFF: Interface should be open but is not");
                    return;
                }
                if (status == -1000)
                {
                    logError("Error while command DHC_DMXOUTOFF: DMXOut Packwrite error");
                    return;
                }
                // Only status 1 lets the timer start. Every failure path above returns before the
                // timer is enabled, so no frames are sent.
                if (status != 1)
                {
                    logError("Error while command DHC_DMXOUTOFF: Unknown error");
                    return;
                }

                _timer.Enabled = true;
            }

            protected override void OnDisable()
            {
                // The timer is stopped and the flag cleared first, so no new worker run or repeat
                // is requested while waiting for the current one.
                _timer.Enabled = false;
                _workAgain = false;
                if (_worker.IsBusy)
                {
                    _worker.CancelAsync();
                    //Wait 4 completion
                    do
                    {
                    } while (_worker.IsBusy);
                }
                // The device is closed only after the worker has finished, so no send runs against
                // a closed instance.
                if (SoundlightDasHardWrapper.DasHardCommand(2 + _instc, 0, NULL) == -1)
                {
                    logError("Could not close USBDMX Interface");
                }
            }

            private void _worker_DoWork(object sender, DoWorkEventArgs e)
            {
                do
                {
                    // Cleared before the send, so a timer tick that arrives during the send sets
                    // it again and causes exactly one more pass.
                    _workAgain = false;
                    // Sends all 512 slots as they stand in _mBuffer at this moment.
                    int status = SoundlightDasHardWrapper.DasHardCommand(4 + _instc, 512, _mBuffer);
                    if (status == 2)
                    //No Break (e.g. no DMX signal), Workaround: keepAlive -> Set DMX_OUT to OFF & ON
                        _keepAlive--;
                } while (_workAgain && !_worker.CancellationPending);
            }

            private void _timer_Elapsed(object sender, ElapsedEventArgs e)
            {
                if (_keepAlive <= 0)
                {
                    // Only USBDMX1 gets command 5 + _instc; for other models the counter is simply
                    // reset.
                    if (Equals(_interfaceModel, "USBDMX1"))
                        SoundlightDasHardWrapper.DasHardCommand(5 + _instc, 0, NULL);
                    _keepAlive = _keepAliveTime;
                }
                // RunWorkerAsync throws on a busy worker, so a busy worker is asked to loop again
                // instead.
                if (!_worker.IsBusy)
                    _worker.RunWorkerAsync();
                else
                    _workAgain = true;
            }

            private void logError(string error)
            {
                // Appends the interface ID and the model name through the logger's format
                // placeholders.
                Logger.Error(error + " ID: {0}, Model: {1}", Metadata.InterfaceID, _interfaceModel);
            }

            public override ESendMode SendMode => ESendMode.FULL_UNIVERSE;

            protected override void SendDMXInternal(int port, int address, byte[] values)
            {
                // Copies into the universe buffer at a zero-based slot; the port is ignored and
                // the data goes out on the next timer tick. Example: address 10 with 3 values
                // fills slots 10 to 12. Array.Copy throws if address plus length exceeds 512.
                Array.Copy(values, 0, _mBuffer, address, values.Length);
            }
        }
}
