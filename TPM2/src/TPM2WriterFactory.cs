/*
 * Offers and creates TPM2 file-writer interfaces, with at most 16 alive at once. Interfaces yields
 * a single metadata entry while a slot is free, and its serial is the current counter value.
 * CreateInterfaceInternal takes a slot and advances the serial. OnInterfaceDisposing returns the
 * slot but leaves the serial alone, so a freed slot is offered again under a fresh serial.
 */
using System;
using System.Collections.Generic;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX {
    public class TPM2WriterFactory : AbstractDMXInterfaceFactory {
        private const int MAX_INSTANCES = 16;
        private int _instancesLeft = MAX_INSTANCES;
        private int _nextSerial;

        /// <summary>
        /// Each interface has exactly one output port, numbered 0.
        /// </summary>
        private DMXInterfaceMetadata GetMetadata(string serial) {
            return new DMXInterfaceMetadata(VendorID, "TPM2", serial, "File", "TPM2", String.Empty,
                                            new List<DMXPortMetadata> {DMXPortMetadata.GetOutputPort(0)}.AsReadOnly(), true, true);
        }

        #region Overrides of AbstractDMXInterfaceFactory

        public override string VendorID {
            get { return "File"; }
        }

        public override IEnumerable<DMXInterfaceMetadata> Interfaces {
            get {
                if (_instancesLeft > 0) {
                    // The serial counts every instance created so far, so a serial
                    // already in use is never offered again.
                    yield return GetMetadata(_nextSerial.ToString());
                }
            }
        }

        protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta) {
            if (_instancesLeft > 0) {
                _instancesLeft--;
                _nextSerial++;
                return new TPM2WriterInterface(meta);
            }
            // When all 16 slots are in use, this returns null instead of throwing.
            return null;
        }

        protected override void OnInterfaceDisposing(IDMXInterface sender) {
            _instancesLeft++;
        }

        #endregion
    }
}
