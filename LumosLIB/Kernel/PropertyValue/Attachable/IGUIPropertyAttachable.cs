/*
 * An attachable as the GUI sees it: ID, parent ID, name, type and group, a flag for fanned clones,
 * and its parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    public interface IGUIPropertyAttachable : ILookupable, IParameterable<AttachableParameter>
    {
        string ID { get; }
        string ParentID { get; }
        string Name { get; }
        string Type { get; }
        string AttachableGroup { get; }
        bool IsFannedClone { get; }
    }
}
