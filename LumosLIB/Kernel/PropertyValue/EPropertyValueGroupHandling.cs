/*
 * Chooses how a property value deals with device groups; it has three options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.PropertyValue
{
    public enum EPropertyValueGroupHandling
    {
        CONCAT_GROUPS,
        GROUP_IS_DEVICE,
        PARALLEL_GROUPS
    }
}
