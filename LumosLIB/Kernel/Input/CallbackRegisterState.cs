/*
 * Answers whether a channel's kernel binding must be made or dropped after a callback change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input
{
    [Flags]
    public enum CallbackRegisterState
    {
        NONE = 0,
        BIND_KERNEL = 1,
        UNBIND_KERNEL = 2
    }
}
