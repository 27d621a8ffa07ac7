/*
 * Gives any child of a timecode a read-only ID and number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Timecode
{
    public interface IGUITimecodeChild
    {
        string ID { get; }
        uint Number { get; }
    }
}
