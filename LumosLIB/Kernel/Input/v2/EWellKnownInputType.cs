/*
 * Declares the value types an input element can exchange; NONE comes first, so it is the default
 * zero value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public enum EWellKnownInputType
    {
        NONE,
        Any,
        Floating,
        Digital,
        Push,
        STEP_FLOAT,
        Text,
        Color
    }
}
