/*
 * Adapts SoundlightUSBDMXONELib to DMXLIB's AbstractDMXInterface. Output and input calls pass
 * through to the library, and the library's DMXInChanged events are raised again through
 * OnDMXInChanged. The port's input state decides whether the library runs its send worker or its
 * receive worker. OnEnable opens the device before setting the direction, because setting IsInput
 * starts a worker that uses the open handle. Four persistent parameters expose break time, mark
 * after break, start byte and universe size; they are read and written through library properties
 * and range-checked in TestParameterInternal.
 */
using System;
using System.Collections.Generic;
using DMXLIB;
using DMXLIB.I18N;

namespace org.symefen.lumos.Kernel.DMX
{
    public class SoundlightUSBDMXONEInterface : AbstractDMXInterface
        {
            private readonly SoundlightUSBDMXONELib soundlight;

            public SoundlightUSBDMXONEInterface(DMXInterfaceMetadata metadata) : base(metadata, false)
            {
                soundlight = new SoundlightUSBDMXONELib(metadata);
                // Subscribed once for the object's lifetime; events arrive on the library's
                // receive worker thread.
                soundlight.DMXInChanged += soundlight_DMXInChanged;
            }

            private void soundlight_DMXInChanged(object sender, DMXInChangedEventArgs<byte> e)
            {
                OnDMXInChanged(e);
            }

            protected override void DisposeHook()
            {
                // Closing stops the worker and releases the device handle before Dispose frees the
                // unmanaged buffer.
                soundlight.CloseInterface();
                soundlight.Dispose();
            }

            protected override byte[] GetDMXInternal(int port, int address, int count)
            {
                // Returns a copy of the last received values rather than a fresh read. The library
                // throws ArgumentOutOfRangeException when address plus count exceeds 512.
                return soundlight.GetDMXIn((ushort) address, (ushort) count);
            }

            protected override void SendDMXInternal(int port, int address, byte[] values)
            {
                // The library throws when address plus length exceeds 512. Otherwise it marks new
                // data and starts its transmit worker if that worker is idle; the port is ignored.
                soundlight.SendDMX((ushort) address, values);
            }

            protected override void OnEnable()
            {
                // Throws if no connected device has the metadata serial number or if opening
                // fails; in that case the direction is never set.
                soundlight.OpenInterface();
                // The first IsInput assignment always starts a worker, because the library has
                // none yet, even when the value equals its default of false.
                soundlight.IsInput = GetInputState(0);
            }

            protected override void OnDisable()
            {
                soundlight.CloseInterface();
            }

            protected override void OnInputStateChanged(int port, bool newState)
            {
                // Switching direction stops the running worker, clears both data buffers and
                // starts the worker for the new direction.
                soundlight.IsInput = newState;
            }

            protected override IEnumerable<DMXInterfaceParameter> ParametersInternal
            {
                get
                {
                    // Each parameter is registered as persistent, with the type that the setter
                    // casts or converts to.
                    yield return new DMXInterfaceParameter(PBreaktime, typeof (int), EDMXInterfaceParameterType.PERSISTENT);
                    yield return new DMXInterfaceParameter(PMarktime, typeof (int), EDMXInterfaceParameterType.PERSISTENT);
                    yield return new DMXInterfaceParameter(PStartbyte, typeof (byte), EDMXInterfaceParameterType.PERSISTENT);
                    yield return new DMXInterfaceParameter(PUniversesize, typeof (ushort), EDMXInterfaceParameterType.PERSISTENT);
                }
            }

            protected override object GetParameterInternal(string parameter)
            {
                // Values are in microseconds. The library converts break time and mark after break
                // from seconds and adds fixed offsets, so the default break time reads as 181.
                if (Equals(parameter, PBreaktime)) return soundlight.BreakTime;
                if (Equals(parameter, PMarktime)) return soundlight.MAB;
                if (Equals(parameter, PStartbyte)) return soundlight.Startbyte;
                if (Equals(parameter, PUniversesize)) return soundlight.UniverseSize;
                return base.GetParameterInternal(parameter);
            }

            protected override bool SetParameterInternal(string parameter, object value)
            {
                // The int and ushort casts unbox and need a value boxed as exactly that type. The
                // start byte goes through Convert.ToByte, which accepts any convertible number.
                if (Equals(parameter, PBreaktime)) soundlight.BreakTime = (int) value;
                else if (Equals(parameter, PMarktime)) soundlight.MAB = (int) value;
                else if (Equals(parameter, PStartbyte)) soundlight.Startbyte = Convert.ToByte(value);
                else if (Equals(parameter, PUniversesize)) soundlight.UniverseSize = (ushort) value;
                // Unknown names reach only the base, and for known names the base result is
                // returned too.
                return base.SetParameterInternal(parameter, value);
            }

            protected override bool TestParameterInternal(string parameter, object value)
            {
                //Valid Range for Breaktime: 80µs - 690µs
                if (Equals(parameter, PBreaktime))
                {
                    // Out-of-range values throw rather than return false. The library also clamps
                    // break time to the same 80 to 690 range.
                    if ((int) value < 80 || (int) value > 690) throw new Exception("Valid range for BreakTime: 80µs - 690µs");
                    return base.TestParameterInternal(parameter, value);
                }

                //Valid Range for MAB: 18µs - 695µs
                if (@Equals(parameter, PMarktime))
                {
                    if ((int) value < 18 || (int) value > 695) throw new Exception("Valid range for Mark after Break: 18µs - 695µs");
                    return base.TestParameterInternal(parameter, value);
                }

                //Valid Range for Universesize: 0 - 512
                if (@Equals(parameter, PUniversesize))
                {
                    // Zero is allowed, so the only limit is the 512-slot universe.
                    if ((ushort) value > 512) throw new Exception("UniverseSize must not be greater than 512");
                    return base.TestParameterInternal(parameter, value);
                }

                // The start byte and any other name get only the base check, so every byte value
                // is allowed as a start byte.
                return base.TestParameterInternal(parameter, value);
            }

            /// <summary>
            /// The get, set and test methods compare names with Equals, so each parameter must
            /// always be referred to through these fields.
            /// </summary>
            private static readonly string PBreaktime = T._("Breaktime");
            private static readonly string PMarktime = T._("Mark after Break");
            private static readonly string PStartbyte = T._("Startbyte");
            private static readonly string PUniversesize = T._("UniverseSize");
        }
}
