/*
 * Parameter type for scene lists, used by IGUISceneList; it only passes its arguments on to
 * GenericParameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.SceneList
{
    [Serializable]
    public class SceneListParameter : GenericParameter
    {
        public SceneListParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
