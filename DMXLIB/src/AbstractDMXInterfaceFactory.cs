/*
 * Base for a vendor's factory that lists interface metadata and builds interfaces. CreateInterface
 * checks that the metadata belongs to this vendor and delegates construction to
 * CreateInterfaceInternal. It then subscribes to the new interface's Disposing event, which leads
 * to OnInterfaceDisposing, and hands the interface a per-model communication factory when a shared
 * one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DMXLIB
{
    public abstract class AbstractDMXInterfaceFactory: IDMXInterfaceFactory
    {
        public abstract string VendorID { get; }
        /// <summary>
        /// Filled by subclasses. Interfaces returns a snapshot copy, so later changes do not reach
        /// earlier callers.
        /// </summary>
        protected readonly List<DMXInterfaceMetadata> Metadata = new List<DMXInterfaceMetadata>();

        /// <summary>
        /// Gets or sets the client communication factory.
        /// </summary>
        /// <value>
        /// The client communication factory.
        /// </value>
        public IClientCommunicationFactory CommunicationFactory { get; set; }

        #region Logger
        private ILog _logger = null;

        public ILog Logger
        {
            get { return _logger ?? Dev0Logger.Instance; }
            set
            {
                _logger = value;
                OnLoggerChanged();
            }
        }
        #endregion

        public virtual IEnumerable<DMXInterfaceMetadata> Interfaces
        {
            get
            {
                if (Metadata.Count <= 0)
                    return Enumerable.Empty<DMXInterfaceMetadata>();

                return Metadata.ToList();
            }
        }


        public virtual IEnumerable<DMXInterfaceMetadata> SupportedInterfaces
        {
            get { return Enumerable.Empty<DMXInterfaceMetadata>(); }
        }

        public virtual void initialize()
        {
        }

        public IDMXInterface CreateInterface(DMXInterfaceMetadata meta)
        {
            if (meta == null)
                throw new ArgumentNullException("meta");
            // Metadata from another vendor is rejected. A null from the hook is returned as is,
            // with no subscription made.
            if (meta.VendorID != VendorID)
                throw new ArgumentException("VendorID doesn't match!");

            var ret = CreateInterfaceInternal(meta);
            if (ret != null)
            {
                ret.Disposing += interface_Disposing;

                // apply communication factory to device
                if (CommunicationFactory != null)
                {
                    // Each interface gets its own factory made from the shared one for its model.
                    // With no shared factory, the interface's property is left as it is.
                    ret.CommunicationFactory = CommunicationFactory.CreateInterfaceFactory(ret.Metadata.Model);
                }
            }
            return ret;
        }

        protected abstract IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta);

        protected virtual void OnInterfaceDisposing(IDMXInterface sender)
        {
        }

        protected virtual void OnLoggerChanged()
        {
        }

        private void interface_Disposing(object sender, EventArgs e)
        {
            var iface = sender as IDMXInterface;
            if (iface != null)
                OnInterfaceDisposing(iface);
        }

        public virtual void Dispose()
        {
        }
    }
}
