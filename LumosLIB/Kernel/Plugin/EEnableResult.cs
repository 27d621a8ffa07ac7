/*
 * Outcomes of enabling an interface or a port; the base plug-in manager answers FAILED.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Plugin
{
    public enum EEnableResult
    {
        SUCCESS,
        FAILED,
        ERROR,
        OPEN_SETTINGS
    }
}
