/*
 * Wraps a kernel device group for the GUI, caching each value read from it in the base class's
 * keyed cache and resolving member IDs to shared device and group facades through the connection's
 * GUI session. The cached getters share one pattern: return the cached entry, otherwise read
 * Value, store and return it; if that read throws and reload(ex) returns true the getter calls
 * itself again, and reloadSuccess() runs in finally either way. Collection-changed messages for
 * the DevicesAndGroups property update or rebuild the member caches, then raise the four list
 * events in a fixed order. Live-view layout and configuration values are routed to the base
 * class's facade and group parameter storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.LiveView;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using LumosLIB.Tools;

namespace Lumos.GUI.Facade.Devices
{
    public class DeviceGroupFacade : AbstractParameterableFacade<IGUIDeviceGroup, GroupParameter>, IDeviceGroupFacade
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(DeviceGroupFacade));

        /// <summary>
        /// Cache key for the list of direct devices; it is cleared on every membership change
        /// because RefreshFacadeList only updates the combined list.
        /// </summary>
        private const String DEVICES_CACHE = "Devices";

        /// <summary>
        /// Cache key for the combined list of devices and subgroups; GUIDevicesWithoutSubgroups and
        /// GUIGroups are both filtered from this single entry.
        /// </summary>
        private const String DEVICES_AND_GROUPS_CACHE = "DevicesAndGroups";

        #region Events

        public event FacadeChangedEvent<String> NameChanged;
        public event FacadeParameterChangedEvent<Object> ParameterChanged;

        public event FacadeChangedEvent<IEnumerable<IDeviceFacade>> DeviceListChanged;
        public event FacadeChangedEvent<IEnumerable<IDeviceFacade>> DeviceListWithoutSubgroupsChanged;

        public event FacadeChangedEvent<IEnumerable<IDeviceGroupFacade>> GroupListChanged;

        public event FacadeChangedEvent<IEnumerable<IDeviceOrGroupFacade>> DevicesAndGroupsListChanged;

        #endregion


        public DeviceGroupFacade(IGUIDeviceGroup deviceGroup) 
            : base(deviceGroup)
        {
            // Reading Name fills the "Name" cache entry as soon as the facade is built, so later
            // reads of Name come from the cache.
            var name = Name;
        }

        protected override String GUIFacadeID
        {
            get { return ID; }
        }

        /// <summary>
        /// Nulls every event after the base cleanup so this facade no longer invokes or holds
        /// references to any subscriber.
        /// </summary>
        protected override void DisposeHook()
        {
            base.DisposeHook();

            NameChanged = null;
            ParameterChanged = null;
            DeviceListChanged = null;
            DeviceListWithoutSubgroupsChanged = null;
            GroupListChanged = null;
            DevicesAndGroupsListChanged = null;
        }

        
        #region Cached-/Value-Properties

        public String ID
        {
            get
            {
                // A null string is never stored as a hit, so a group whose ID is null is read from
                // Value on every call.
                var cache = this["ID"] as String;
                if (cache != null)
                    return cache;

                try
                {
                    this["ID"] = cache = Value.ID;
                    return cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    // Retries by calling the getter again once reload(ex) has returned true; any
                    // further failure goes through reload(ex) again, and a false result rethrows
                    // the original exception.
                    return ID;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public String Name
        {
            get
            {
                var cache = this["Name"] as String;
                if (cache != null)
                    return cache;

                try
                {
                    this["Name"] = cache = Value.Name;
                    return cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Name;
                }
                finally
                {
                    reloadSuccess();
                }
            }

            set
            {
                try
                {
                    // The old cached name is removed before writing, so the next get reads back
                    // from Value; on a reloadable failure the whole setter, including this clear,
                    // runs again.
                    clearCache("Name");
                    Value.Name = value;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    Name = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public Boolean GroupMaster
        {
            get
            {
                var cache = this["GroupMaster"];
                // The flag is boxed in the cache, so the type test both detects a miss and guards
                // the cast; a cached false counts as a hit just like true.
                if (cache is Boolean)
                    return (Boolean) cache;

                try
                {
                    this["GroupMaster"] = cache = Value.GroupMaster;
                    return (Boolean) cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return GroupMaster;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public Boolean Temporary
        {
            get
            {
                var cache = this["Temporary"];
                if (cache is Boolean)
                    return (Boolean)cache;

                try
                {
                    this["Temporary"] = cache = Value.Temporary;
                    return (Boolean)cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Temporary;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public UInt32 Number
        {
            get
            {
                var cache = this["Number"];
                // Same boxed-value check as for the flags: only a UInt32 entry counts as cached,
                // so 0 is cached and returned like any other number.
                if (cache is UInt32)
                    return (UInt32) cache;

                try
                {
                    this["Number"] = cache = Value.Number;
                    return (UInt32) cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Number;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public DeviceImage Image
        {
            get
            {
                // A null image is not cached, so groups without an image read Value.Image on every
                // access.
                var cache = this["Image"] as DeviceImage;
                if (cache != null)
                    return cache;

                try
                {
                    this["Image"] = cache = Value.Image;
                    return cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Image;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        ReadOnlyCollection<IGUIDevice> IGUIDeviceGroup.GUIDevices
        {
            // Copies the facade list into a new read-only list typed as the kernel interface, so
            // each call allocates; the same copying is used by the other explicit interface
            // members below.
            get { return GUIDevices.Cast<IGUIDevice>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IDeviceFacade> GUIDevices
        {
            get
            {
                // Separate from the combined list: this entry is built from Value.GUIDevices and
                // is never updated in place, only cleared.
                var cache = this[DEVICES_CACHE] as List<IDeviceFacade>;
                if (cache != null)
                    return cache.AsReadOnly();

                try
                {
                    // Stays true only while every device ID resolves to a facade; a single miss
                    // leaves the list uncached.
                    var noFacadeFound = true;
                    var session = ConnectionManager.getInstance().GuiSession;
                    cache = new List<IDeviceFacade>();
                    foreach (var sub in Value.GUIDevices)
                    {
                        // Members are looked up as shared facades in the GUI session by ID rather
                        // than wrapped anew, so every group refers to the same device facade
                        // objects.
                        var facade = session.GetDeviceByID(sub.ID);
                        if (facade != null)
                            cache.Add(facade);
                        else
                            noFacadeFound = false;
                    }
                    // When a lookup failed the partial list is still returned, but because nothing
                    // is cached the next read retries all lookups; e.g. 3 members with 1
                    // unresolved yields 2 entries now.
                    if (noFacadeFound)
                        this[DEVICES_CACHE] = cache;
                    return cache.AsReadOnly();
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return GUIDevices;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        ReadOnlyCollection<IGUIDevice> IGUIDeviceGroup.GUIDevicesWithoutSubgroups
        {
            get { return GUIDevicesWithoutSubgroups.Cast<IGUIDevice>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IDeviceFacade> GUIDevicesWithoutSubgroups
        {
            // Derived from the combined list, so it holds only the group's direct devices and
            // shares that list's caching; each call builds a new filtered list.
            get { return GUIDevicesAndGroups.OfType<IDeviceFacade>().ToList().AsReadOnly(); }
        }

        ReadOnlyCollection<IGUIDeviceGroup> IGUIDeviceGroup.GUIGroups
        {
            get { return GUIGroups.Cast<IGUIDeviceGroup>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IDeviceGroupFacade> GUIGroups
        {
            // Also filtered from the combined list: only direct subgroups, in the order the
            // wrapped group lists them.
            get { return GUIDevicesAndGroups.OfType<IDeviceGroupFacade>().ToList().AsReadOnly(); }
        }

        ReadOnlyCollection<IGUIDeviceOrGroup> IGUIDeviceGroup.GUIDevicesAndGroups
        {
            get { return GUIDevicesAndGroups.Cast<IGUIDeviceOrGroup>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IDeviceOrGroupFacade> GUIDevicesAndGroups
        {
            get
            {
                var cache = this[DEVICES_AND_GROUPS_CACHE] as List<IDeviceOrGroupFacade>;
                if (cache != null)
                    return cache.AsReadOnly();

                try
                {
                    var noFacadeFound = true;
                    var session = ConnectionManager.getInstance().GuiSession;
                    cache = new List<IDeviceOrGroupFacade>();
                    // Keeps the wrapped group's member order; devices and subgroups are resolved
                    // through the matching session lookup.
                    foreach (var sub in Value.GUIDevicesAndGroups)
                    {
                        if (sub is IGUIDevice)
                        {
                            var facade = session.GetDeviceByID(sub.ID);
                            if (facade != null)
                                cache.Add(facade);
                            else
                                noFacadeFound = false;
                        }
                        else if (sub is IGUIDeviceGroup)
                        {
                            var facade = session.GetDeviceGroupByID(sub.ID);
                            if (facade != null)
                                cache.Add(facade);
                            else
                                noFacadeFound = false;
                        }
                        else
                            throw new InvalidOperationException();
                    }
                    if (noFacadeFound)
                        this[DEVICES_AND_GROUPS_CACHE] = cache;
                    return cache.AsReadOnly();
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return GUIDevicesAndGroups;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        ReadOnlyCollection<IGUIDeviceProperty> IGUIDeviceOrGroup.GUIProperties
        {
            get { return GUIProperties.Cast<IGUIDeviceProperty>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IDevicePropertyFacade> GUIProperties
        {
            get
            {
                var cache = this["GUIProperties"] as ReadOnlyCollection<IDevicePropertyFacade>;
                if (cache != null)
                    return cache;

                try
                {
                    var list = new List<IDevicePropertyFacade>();
                    foreach (var guiProp in Value.GUIProperties)
                        list.Add(new DevicePropertyFacade(guiProp, this));
                    this["GUIProperties"] = cache = list.AsReadOnly();
                    return cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return GUIProperties;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ReadOnlyCollection<ProcedureMetadata> Procedures
        {
            get
            {
                var cache = this["Procedures"] as ReadOnlyCollection<ProcedureMetadata>;
                if (cache != null)
                    return cache;

                try
                {
                    // The wrapped group's collection is cached as returned, without copying or
                    // wrapping.
                    this["Procedures"] = cache = Value.Procedures;
                    return cache;
                }
                catch (Exception ex)
                {
                    if (!reload(ex))
                        throw;

                    return Procedures;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        #endregion

        #region LiveView Properties

        public EDeviceDisplayType getDisplayTypeForLiveView(String liveViewID)
        {
            // Live-view values are stored as facade parameters whose names combine the live view
            // ID with a parameter kind; NameMatches picks the one for this view and kind.
            var facadePara = FacadeParameters.FirstOrDefault(
                c => c.NameMatches(liveViewID, FacadeParameter.PARA_DEVICE_DISPLAY_TYPE));
            if (facadePara != null)
            {
                var value = getFacadeParameter(facadePara.Name);
                if (value is EDeviceDisplayType)
                    return (EDeviceDisplayType)value;
            }

            // Falls back to DEFAULT both when no parameter exists for this view and when its
            // stored value is not an EDeviceDisplayType.
            return EDeviceDisplayType.DEFAULT;
        }

        public Size? getSizeForLiveView(String liveViewID)
        {
            var facadePara = FacadeParameters.FirstOrDefault(
                c => c.NameMatches(liveViewID, FacadeParameter.PARA_SIZE));
            if (facadePara != null)
            {
                var value = getFacadeParameter(facadePara.Name);
                if (value is Size)
                    return (Size)value;
            }

            // Null means no usable stored size, either because no parameter matched or because the
            // stored value is not a Size.
            return null;
        }

        public void setSizeForLiveView(String liveViewID, Size size)
        {
            var facadePara = FacadeParameters.FirstOrDefault(
                c => c.NameMatches(liveViewID, FacadeParameter.PARA_SIZE));
            // Without a matching parameter for this live view the size is not stored at all and
            // the call has no effect.
            if (facadePara != null)
                setFacadeParameter(facadePara, size);
        }

        public Point? getPositionForLiveView(String liveViewID)
        {
            var facadePara = FacadeParameters.FirstOrDefault(
                c => c.NameMatches(liveViewID, FacadeParameter.PARA_POSITION));
            if (facadePara != null)
            {
                var value = getFacadeParameter(facadePara.Name);
                if (value is Point)
                    return (Point)value;
            }

            return null;
        }

        public void setPositionForLiveView(String liveViewID, Point pos)
        {
            var facadePara = FacadeParameters.FirstOrDefault(
                c => c.NameMatches(liveViewID, FacadeParameter.PARA_POSITION));
            // As with the size, nothing is stored unless a position parameter already matches this
            // live view.
            if (facadePara != null)
                setFacadeParameter(facadePara.Name, pos);
        }

        public void clearPositionForLiveView(String liveViewID)
        {
            // Builds the parameter name directly instead of searching FacadeParameters, so the
            // clear is requested even when no matching parameter is listed.
            var paraName = FacadeParameter.ToParameterName(liveViewID, FacadeParameter.PARA_POSITION);
            clearFacadeParameter(paraName);
        }

        #endregion

        #region Message-Handling

        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            // Name is read only after the base handler has run, and the new name is passed on to
            // NameChanged subscribers.
            base.OnPropertyChangedMessage(m);

            if (m.Name.Equals("Name"))
                OnNameChanged(Name);

            // A parameter change arrives as a subclass of the property message, so both checks can
            // apply to one message.
            if (m is ParameterChangedMessage)
            {
                var pcm = (ParameterChangedMessage)m;
                OnParameterChanged(pcm.ParameterName, pcm.NewValue);
            }
        }

        protected virtual void OnNameChanged(String name)
        {
            if (NameChanged != null)
                NameChanged(this, name);
        }

        protected virtual void OnParameterChanged(String parameterName, Object newValue)
        {
            if (ParameterChanged != null)
                ParameterChanged(this, parameterName, newValue);
        }

        protected override void OnCollectionPropertyChangedMessage(CollectionPropertyChangedMessage m)
        {
            // Only membership changes of the DevicesAndGroups property are handled here; every
            // other collection property goes to the base handler.
            if (m.Name.Equals(DeviceGroupConstants.PropertyName_DevicesAndGroups))
            {
                var cache = this[DEVICES_AND_GROUPS_CACHE] as List<IDeviceOrGroupFacade>;
                // No cached list means there is nothing to patch, so the list is rebuilt from
                // Value and compared with the IDs the message reports.
                if (cache == null)
                {
                    var value = GUIDevicesAndGroups;
                    // Null entries count as an empty-string ID; the error is only logged, and the
                    // events below are raised either way.
                    if (value == null || !value.Select(c => c != null ? c.ID : string.Empty).ContainsAll(m.CollectionIDs))
                        DeviceGroupFacade.log.Error("Something is wrong here!");

                    OnAllChanged(false);
                }
                else
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var success = false;
                    try
                    {
                        // Patches the cached list in place from the message, using ID to match
                        // entries and the lambda to resolve new IDs to facades.
                        success = RefreshFacadeList(cache, m, c => c.ID, c =>
                        {
                            // A new member ID is tried first as a device and then as a group; if
                            // neither is found the exception aborts the refresh and lands in the
                            // catch below.
                            var device = session.GetDeviceByID(c);
                            if (device != null)
                                return device;

                            var group = session.GetDeviceGroupByID(c);
                            if (group != null)
                                return group;

                            throw new InvalidOperationException(String.Format("Neither a device nor a group with id {0} was found!", c));
                        });
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        DeviceGroupFacade.log.Error("Error in processing CollectionPropertyChanged Message: {0}", ex, ex.Message);
                        // After a failed refresh the combined cache may be inconsistent, so it is
                        // discarded and rebuilt when the events read it.
                        OnAllChanged(true);
                    }

                    // A refresh that returns false without throwing raises no events and leaves
                    // the caches as they are.
                    if (success)
                    {
                        OnAllChanged(false);
                    }
                }
            }
            else
                base.OnCollectionPropertyChangedMessage(m);
        }

        /// <summary>
        /// The device-only cache is always cleared because it is never patched; the combined cache
        /// is cleared only when it cannot be trusted.
        /// </summary>
        private void OnAllChanged(bool clearDeviceAndGroupsCache)
        {
            if (clearDeviceAndGroupsCache)
                clearCache(DEVICES_AND_GROUPS_CACHE);
            clearCache(DEVICES_CACHE);

            // The combined list is read first so it is rebuilt or confirmed before the device,
            // device-only and group lists, two of which are filtered from it.
            OnDevicesAndGroupsListChanged(GUIDevicesAndGroups);

            OnDeviceListChanged(GUIDevices);
            OnDeviceListWithoutSubgroupsChanged(GUIDevicesWithoutSubgroups);

            OnGroupListChanged(GUIGroups);
        }

        protected virtual void OnDeviceListChanged(ReadOnlyCollection<IDeviceFacade> list)
        {
            if (DeviceListChanged != null)
                DeviceListChanged(this, list);
        }

        protected virtual void OnDeviceListWithoutSubgroupsChanged(ReadOnlyCollection<IDeviceFacade> list)
        {
            if (DeviceListWithoutSubgroupsChanged != null)
                DeviceListWithoutSubgroupsChanged(this, list);
        }

        protected virtual void OnGroupListChanged(ReadOnlyCollection<IDeviceGroupFacade> list)
        {
            if (GroupListChanged != null)
                GroupListChanged(this, list);
        }

        protected virtual void OnDevicesAndGroupsListChanged(ReadOnlyCollection<IDeviceOrGroupFacade> list)
        {
            if (DevicesAndGroupsListChanged != null)
                DevicesAndGroupsListChanged(this, list);
        }

        #endregion Message-Handling

        public override string ToString()
        {
            return "DGF: " + Name;
        }

        #region IConfigurable

        string IConfigurable.ConfigName
        {
            get { return Name; }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get { return ConfigParameters; }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            // Group parameters are handled by the base class's group parameter methods; every
            // other parameter kind is treated as a facade parameter.
            if (para is GroupParameter)
                return getParameter((GroupParameter)para);
            else
                return getFacadeParameter(para);
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            if (para is GroupParameter)
                setParameter((GroupParameter)para, value);
            else
                setFacadeParameter(para, value);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            if (para is GroupParameter)
                return testParameter((GroupParameter)para, value);
            else
                return testFacadeParameter(para, value);
        }

        #endregion

        #region IComparable

        public int CompareTo(IDeviceGroupFacade other)
        {
            // The typed overloads only cast and delegate, so groups are ordered by Name regardless
            // of which interface the caller holds.
            return CompareTo((IGUIDeviceGroup) other);
        }

        public int CompareTo(IGUIDeviceGroup other)
        {
            // A null other returns 1, so this group sorts after null; otherwise both sides are
            // ordered by their Name.
            return other == null ? 1 : this.Compare(other, c => c.Name);
        }

        public int CompareTo(IDeviceOrGroupFacade other)
        {
            return CompareTo((IGUIDeviceOrGroup) other);
        }

        public int CompareTo(IGUIDeviceOrGroup other)
        {
            return other == null ? 1 : this.Compare(other, c => c.Name);
        }

        #endregion
    }
}
