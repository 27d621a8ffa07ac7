/*
 * GUI view of a numbered, named group of scene lists, whose parameters are SceneListGroupParameter
 * values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.SceneList
{
    public interface IGUISceneListGroup : ILookupable, IParameterable<SceneListGroupParameter>
    {
        string ID { get; }
        string Name { get; set; }
        uint Number { get; set; }
        ReadOnlyCollection<IGUISceneList> GUISceneLists { get; }
    }
}
