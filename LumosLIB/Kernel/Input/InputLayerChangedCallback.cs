/*
 * Declares the callback that gets a channel ID and its new value and returns a bool.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input
{
    public delegate bool InputLayerChangedCallback(InputChannelID id, object newValue);
}
