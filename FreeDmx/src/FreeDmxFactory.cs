/*
 * Keeps at most one interface alive at a time through a single counter. The counter starts at one,
 * drops when an interface is created and rises when the base class reports one disposing. While it
 * is zero, the interface list is empty and creation returns null.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    public class FreeDmxFactory : AbstractDMXInterfaceFactory 
    {
        #region Public Properties

        public override string VendorID
        {
            get { return "CallaRia"; }
        }

        public override IEnumerable<DMXInterfaceMetadata> Interfaces
        {
            get
            {
                // Nothing is listed while the slot is taken, so the single output port is offered
                // only when creating it can succeed.
                if (this._instCnt > 0)
                    yield return new DMXInterfaceMetadata(this.VendorID, "freeDmxAp", "freeDmxAp", "Garsalin", "freeDMX AP", "", new List<DMXPortMetadata>() { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(), true, true);
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Free slots: 1 means an interface may be created, 0 means one already exists.
        /// </summary>
        private int _instCnt = 1;

        #endregion

        #region Protected methods

        protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
        {
            if (this._instCnt > 0)
            {
                this._instCnt--;
                return new FreeDmxInterface(meta);
            }
            return null;
        }

        protected override void OnInterfaceDisposing(IDMXInterface sender)
        {
            this._instCnt++;
        }

        #endregion
    }
}
