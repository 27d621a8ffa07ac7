/*
 * Scene list group facade listing its scene lists, with name and list-change events and a settable
 * wrapper for group change events.
 */
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.SceneList;
using System;
using System.Collections.ObjectModel;

using LumosLIB.GUI.Facade;

namespace Lumos.GUI.Facade.SceneList
{
    public interface ISceneListGroupFacade : IGUISceneListGroup, ILookupable, IGUIFacade, IConfigurable, IParametersReloadable, IComparable<ISceneListGroupFacade>
    {
        event FacadeChangedEvent<string> NameChanged;
        /// <summary>
        /// The list event passes the new set of scene lists to handlers as an enumerable.
        /// </summary>
        event FacadeChangedEvent<System.Collections.Generic.IEnumerable<ISceneListFacade>> SceneListListChanged;
        EventWrapper<ScenelistGroupChangedEventArgs> SceneListGroupChanged { get; set; }

        ReadOnlyCollection<ISceneListFacade> GUISceneLists { get; }

        /// <summary>
        /// returns the matching scene list facade for the given id
        /// </summary>
        /// <param name="scenelistId"></param>
        /// <returns></returns>
        ISceneListFacade GetSceneListByID(string scenelistId);
    }
}
