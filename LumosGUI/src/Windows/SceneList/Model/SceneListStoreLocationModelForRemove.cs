/*
 * Provides the store-location model used to remove values at one index of a scene list. Name and
 * ID are read from the facade's scene at that index on every access. Source infos are fetched from
 * the kernel through the getProgrammerSourceByScenelistAndIndex command when first needed and kept
 * in _list. The device and group lookups search that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Tools;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.Programmer;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.SceneList.Model
{
  public class SceneListStoreLocationModelForRemove : IStoreLocationModel
  {
    private readonly ISceneListFacade _sceneList;
    private readonly int _index;
    private List<PropertyValueSource> _list;

    public SceneListStoreLocationModelForRemove(ISceneListFacade sceneList, int index)
    {
      if (sceneList == null)
        throw new ArgumentNullException("sceneList");
      // Only negative indexes are rejected here; the upper bound is not checked until GUIScenes is
      // indexed.
      if (index < 0)
        throw new ArgumentOutOfRangeException("index");
      _sceneList = sceneList;
      _index = index;
    }

    public string CurrentLocationName
    {
      get
      {
        // Read on each access rather than cached, so the name follows the scene currently at that
        // index.
        var scene = _sceneList.GUIScenes[_index];
        return scene.Name;
      }
    }

    public string CurrentLocationID
    {
      get
      {
        var scene = _sceneList.GUIScenes[_index];
        return scene.ID;
      }
    }

    public EStoreLocationModelType ModelType
    {
      get { return EStoreLocationModelType.REMOVE; }
    }

    public IEnumerable<PropertyValueSource> AllSourceInfos
    {
      get
      {
        // FetchList leaves _list unchanged when there is no connection.
        if (_list.Empty())
          FetchList();
        return _list.NullToEmpty();
      }
    }

    public PropertyValueSource getSourceInfoByDeviceAndProperty(string deviceId, string propertyId)
    {
      // The static Equals treats two nulls as equal, so a null deviceId matches sources whose
      // DeviceID is also null.
      return AllSourceInfos.FirstOrDefault(c => Equals(c.DeviceID, deviceId) && Equals(c.DevicePropertyID, propertyId));
    }

    public PropertyValueSource getSourceInfoByGroupAndProperty(string groupId, string propertyId)
    {
      return AllSourceInfos.FirstOrDefault(c => Equals(c.GroupID, groupId) && Equals(c.PropertyID, propertyId));
    }

    private void FetchList()
    {
      if (!ConnectionManager.getInstance().Connected)
        return;
      var session = ConnectionManager.getInstance().GuiSession;
      var cmd = session.getCommandInstance("Kernel", "getProgrammerSourceByScenelistAndIndex");
      // Passes the session name, scene list ID and index; the as cast gives null when the result
      // is not a List<PropertyValueSource>.
      _list = cmd.execute(session.Name, _sceneList.ID, _index) as List<PropertyValueSource>;
    }
  }

  public static class SceneListStoreLocationModelFactory
  {
    public static IStoreLocationModel CreateLocationModel(ISceneListFacade facade, int selectedIndex, EStoreLocationModelType type)
    {
      return null;
    }
  }
}
