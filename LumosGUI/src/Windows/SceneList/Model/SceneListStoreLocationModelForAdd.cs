/*
 * Provides the store-location model used when a new cue is added. It has no ID, a fixed name, and
 * reports the ADD type. Every device or group lookup ignores its arguments and returns one preset
 * source. That source is created on the first lookup and reused afterwards, so AllSourceInfos
 * yields nothing until a lookup method has run.
 */
using System.Collections.Generic;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.Programmer;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.SceneList.Model
{
  public class SceneListStoreLocationModelForAdd : IStoreLocationModel
  {
    private readonly ISceneListFacade _sceneList;
    /// <summary>
    /// Null until the first lookup, then the single source handed to every caller.
    /// </summary>
    private PropertyValueSource presetSource = null;

    public SceneListStoreLocationModelForAdd(ISceneListFacade sceneList)
    {
      if (sceneList == null)
        throw new System.ArgumentNullException("sceneList");
      _sceneList = sceneList;
    }

    public string CurrentLocationName
    {
      get { return "New Cue"; }
    }

    public string CurrentLocationID
    {
      // Null, because this model stands for a location that does not exist yet.
      get { return null; }
    }

    public EStoreLocationModelType ModelType
    {
      get { return EStoreLocationModelType.ADD; }
    }

    public IEnumerable<PropertyValueSource> AllSourceInfos
    {
      get
      {
        // Before any lookup this sequence is empty; afterwards it yields exactly the one cached
        // preset source.
        if (presetSource!=null)
          yield return presetSource;
      }
    }

    public PropertyValueSource getSourceInfoByDeviceAndProperty(string deviceId, string propertyId)
    {
      return getTheOnlyRealExistingAndForeverTruePresetPropertyValueSource();
    }

    public PropertyValueSource getSourceInfoByGroupAndProperty(string groupId, string propertyId)
    {
      return getTheOnlyRealExistingAndForeverTruePresetPropertyValueSource();
    }

    private PropertyValueSource getTheOnlyRealExistingAndForeverTruePresetPropertyValueSource()
    {
      if (presetSource == null)
      {
        // Created lazily, so later lookups for any device, group or property return this same
        // instance, with its linked source built alongside it.
        presetSource = new PropertyValueSource(null, "New Preset", EPropertyValueSourceType.Preset, new PropertyValueSource(null, "New Linked Preset", EPropertyValueSourceType.Linked));
      }
      return presetSource;
    }
  }
}
