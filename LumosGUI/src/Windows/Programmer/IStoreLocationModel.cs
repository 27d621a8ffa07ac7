/*
 * Describes the current store location by name and ID, its model type, and the property value
 * sources it holds, which can be looked up by group or device together with a property ID.
 */
using System.Collections.Generic;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.GUI.Windows.Programmer
{
    public interface IStoreLocationModel
    {
        string CurrentLocationName { get; }

        string CurrentLocationID { get; }

        EStoreLocationModelType ModelType { get; }

        IEnumerable<PropertyValueSource> AllSourceInfos { get; }

        PropertyValueSource getSourceInfoByGroupAndProperty(string groupId, string propertyId);

        PropertyValueSource getSourceInfoByDeviceAndProperty(string deviceId, string propertyId);
    }
}
