/*
 * Serializable audio entry that wraps the LumosDataMetadata passed to its constructor; only the
 * class itself can change Data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Resource;

namespace org.symefen.lumos.Kernel.Audio
{
    [Serializable]
    public class AudioMetadata : AudioFile
    {
        public AudioMetadata(LumosDataMetadata data)
        {
            Data = data;
        }

        public LumosDataMetadata Data { get; private set; }
    }
}
