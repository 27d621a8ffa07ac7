/*
 * A property type as the GUI sees it: its descriptor, the descriptor of a named sub-property, and
 * its value type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.PropertyType
{
    public interface IGUIPropertyType
    {
        PropertyTypeDescriptor getTypeDescriptor(bool forUI);
        Type Value { get; }
        PropertyTypeDescriptor getSubTypeDescriptor(bool forUI, string subPropertyName);
    }
}
