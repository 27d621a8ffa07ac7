/*
 * A property value as the GUI sees it: the value, its type, the attachables on it, its read-only
 * state, its group handling and its fanning group size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace org.symefen.lumos.Kernel.PropertyValue
{
    public interface IGUIPropertyValue
    {
        object GUIValue { get; }
        IGUIPropertyType GUIType { get; }
        ReadOnlyCollection<AttachedAttachable> GUIValueAttachables { get; }
        bool IsReadOnly { get; }
        EPropertyValueGroupHandling GUIGroupHandling { get; }
        int GUIFanningGroupSize { get; }
    }
}
