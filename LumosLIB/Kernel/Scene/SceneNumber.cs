/*
 * Serializable cue number of a scene. It is set once in the constructor and only read afterwards.
 * ToString gives the bare number, so 12 prints as "12".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Scene
{
    [Serializable]
    public class SceneNumber
    {
        public SceneNumber(uint number)
        {
            Number = number;
        }

        /// <summary>The cue number shown in the cue list.</summary>
        public uint Number { get; private set; }

        public override string ToString()
        {
            return Number.ToString();
        }
    }
}
