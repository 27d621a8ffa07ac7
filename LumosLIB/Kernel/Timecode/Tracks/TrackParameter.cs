/*
 * A serializable parameter type for tracks that only adds the TRACK_TYPE name constant to
 * GenericParameter. Its constructor passes every argument unchanged to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Timecode.Tracks
{
    [Serializable]
    public class TrackParameter : GenericParameter
    {
        public const string TRACK_TYPE = "Track Type";

        public TrackParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
