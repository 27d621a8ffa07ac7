/*
 * Marks effects among attachables; it adds nothing to IGUIPropertyAttachable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace org.symefen.lumos.Kernel.PropertyValue.Effect
{
    public interface IGUIPropertyValueEffect : IGUIPropertyAttachable
    {
    }
}
