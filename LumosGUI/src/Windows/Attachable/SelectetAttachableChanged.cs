/*
 * Event data for a change of the selected attachable: it carries the attachable metadata and,
 * optionally, a parameter bag, both set only by the constructors.
 */
using System;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace Lumos.GUI.Windows.Attachable
{
    public class SelectetAttachableChanged : EventArgs
    {
        public AttachableMetadata AttachableMetadata { get; private set; }

        public AttachableParameterBag ParameterBag { get; private set; }

        /// <summary>
        /// Chains to the two-argument constructor with a null bag, so ParameterBag stays null when
        /// only metadata is given.
        /// </summary>
        public SelectetAttachableChanged(AttachableMetadata attachableMetadata) : this(attachableMetadata, null)
        {
        }

        public SelectetAttachableChanged(AttachableMetadata attachableMetadata, AttachableParameterBag parameterBag)
        {
            AttachableMetadata = attachableMetadata;
            ParameterBag = parameterBag;
        }
    }
}
