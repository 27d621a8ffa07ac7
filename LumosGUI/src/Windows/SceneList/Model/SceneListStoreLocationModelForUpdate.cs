/*
 * Supplies a store-location model for updating an existing entry of a scene list, identified by
 * the list facade and a position in it. The name and ID getters read the GUI scene at that
 * position each time they are asked. The property value sources are fetched on demand from the
 * kernel through the connected GUI session and kept in a field. The two lookups then search those
 * sources by device or group together with property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.Programmer;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.SceneList.Model
{
    public class SceneListStoreLocationModelForUpdate : IStoreLocationModel
    {
        private readonly ISceneListFacade _sceneList;
        private readonly int _index;

        public SceneListStoreLocationModelForUpdate(ISceneListFacade sceneList, int index)
        {
            if(sceneList == null) throw new ArgumentNullException("sceneList");
            // Only a negative index is rejected here; the index is not checked against the length
            // of GUIScenes.
            if (index < 0) throw new ArgumentOutOfRangeException("index");

            _sceneList = sceneList;
            _index = index;
        }

        public string CurrentLocationName
        {
            get
            {
                var guiScene = _sceneList.GUIScenes[_index];
                return guiScene.Name;
            }
        }

        public string CurrentLocationID
        {
            get
            {
                var guiScene = _sceneList.GUIScenes[_index];
                return guiScene.ID;
            }
        }

        public EStoreLocationModelType ModelType
        {
            get
            {
                return EStoreLocationModelType.UPDATE;
            }
        }

        private List<PropertyValueSource> _list;
        public IEnumerable<PropertyValueSource> AllSourceInfos
        {
            get
            {
                if(_list.Empty()) FetchList();
                return _list.NullToEmpty();
            }
        }

        public PropertyValueSource getSourceInfoByDeviceAndProperty(string deviceId, string propertyId)
        {
            // object.Equals lets null IDs on either side compare without throwing, and two nulls
            // count as a match; null is returned when no source matches.
            return AllSourceInfos.FirstOrDefault(c => Equals(c.DeviceID, deviceId) && Equals(c.DevicePropertyID, propertyId));
        }

        public PropertyValueSource getSourceInfoByGroupAndProperty(string groupId, string propertyId)
        {
            // Groups are matched on PropertyID, while the device lookup matches on
            // DevicePropertyID.
            return AllSourceInfos.FirstOrDefault(c => Equals(c.GroupID, groupId) && Equals(c.PropertyID, propertyId));
        }

        private void FetchList()
        {
            // Without a connection the cached list is left as it was.
            if (!ConnectionManager.getInstance().Connected) return;
            var session = ConnectionManager.getInstance().GuiSession;
            var command = session.getCommandInstance("Kernel", "getProgrammerSourceByScenelistAndIndex");
            // The kernel command receives the session name, the scene list ID and the index; a
            // result of any type other than List<PropertyValueSource> becomes null through the as
            // cast.
            _list = command.execute(session.Name, _sceneList.ID, _index) as List<PropertyValueSource>;
        }
    }
}
