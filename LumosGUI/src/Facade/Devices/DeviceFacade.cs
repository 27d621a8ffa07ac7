/*
 * Wraps one remote device object (Value) for the GUI and caches each property it reads under a
 * string key in the base facade's indexer, so later reads don't go back to the device. Every
 * cached getter has the same shape: return the cached value if present, else fetch it from Value,
 * store it and return it; if the fetch throws and the base's reload accepts the exception, the
 * getter calls itself again, and reloadSuccess runs on every exit. Incoming change messages
 * refresh the cached sub-device list, drop the derived property cache and raise the Name,
 * parameter and sub-device events. The live-view methods and the IConfigurable members map
 * settings onto named facade parameters, device parameters, or parameters of properties found
 * through their category path.
 */
#region Using-Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.GUISession;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.DeviceProperties.SubProperties;
using org.symefen.lumos.Kernel.Messaging.Message;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.LiveView;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using System.Linq;
using Lumos.GUI.Facade.DeviceProperties;

#endregion

namespace Lumos.GUI.Facade.Devices
{
    /// <summary>
    /// Equality, hashing and GUIFacadeID all rest on the device ID, so two facades built for the
    /// same device compare equal even though the sub-device and beam getters create new facade
    /// instances.
    /// </summary>
    public class DeviceFacade : AbstractParameterableFacade<IGUIDevice, DeviceParameter>, IDeviceFacade, IConfigurable
    {
        /// <summary>
        /// Held in a field rather than in the indexer cache, and nothing in this class sends it to
        /// the device.
        /// </summary>
        private Image _customImage;

        #region Events

        public event FacadeChangedEvent<String> NameChanged;

        /// <summary>
        /// Declared with new, so it hides the base class event: handlers added through a reference
        /// typed as the base class attach to the base event, and only OnParameterChanged here
        /// raises this one.
        /// </summary>
        public new event FacadeParameterChangedEvent<object> ParameterChanged;

        public event FacadeChangedEvent<Image> CustomImageChanged;

        #endregion

        #region Constructors

        public DeviceFacade(IGUIDevice device) : base(device)
        {
            // Reading Name fills the Name cache during construction, so later reads such as
            // ToString or CompareTo need no trip to the device; a failure that reload doesn't
            // accept makes the constructor throw.
            var name = Name;
        }

        #endregion

        /// <summary>
        /// The base facade identifies this facade by the device ID, so the ID getter runs on first
        /// use.
        /// </summary>
        protected override string GUIFacadeID
        {
            get { return ID; }
        }

        protected override void DisposeHook()
        {
            base.DisposeHook();

            // Setting each event to null removes every subscriber, including SubDeviceChanged
            // declared further down, so a disposed facade notifies no one.
            NameChanged = null;
            ParameterChanged = null;
            CustomImageChanged = null;
            SubDeviceChanged = null;
        }

        #region Properties

        public string ID
        {
            get
            {
                // ID is cached as a string; a null from the cache counts as not cached, so a
                // device whose ID is null is asked again on every read.
                var val = this["ID"] as string;
                if (val != null)
                    return val;

                // The loop body always ends by returning or throwing; a retry after a failed fetch
                // comes from the recursive call in the catch block, which starts the getter over
                // from the cache check.
                while (true)
                {
                    try
                    {
                        this["ID"] = val = ((IGUIDeviceOrGroup)this.Value).ID;
                        return val;
                    }
                    catch (Exception e)
                    {
                        // When the base's reload accepts the exception the getter calls itself
                        // again; otherwise the bare throw rethrows the original exception with its
                        // stack trace.
                        if (reload(e))
                            return ID;
                        throw;
                    }

                    finally
                    {
                        // Sits in finally, so it runs on success, on retry and on rethrow alike;
                        // with a retry it runs once for each nested call.
                        this.reloadSuccess();
                    }
                }
            }
        }

        public Boolean Initialized
        {
            get
            {
                // Unlike the other getters this one is never cached, so every read asks the device
                // and reflects its current state.
                while (true)
                {
                    try
                    {
                        return Value.Initialized;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Initialized;
                        throw;
                    }

                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        public bool IsSubDevice
        {
            get
            {
                // The as-cast to Boolean? tells a missing cache entry (null) apart from a cached
                // false, which a plain bool test couldn't.
                var val = this["IsSubDevice"] as Boolean?;
                if (val != null)
                    return val.Value;

                while (true)
                {
                    try
                    {
                        var newVal = this.Value.IsSubDevice;
                        this["IsSubDevice"] = newVal;
                        return newVal;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return this.IsSubDevice;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <value> the name of the device instance </value>
        public String Name
        {
            get
            {
                var val = this["Name"] as string;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Name"] = val = ((IGUIDeviceOrGroup)Value).Name;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Name;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
            set
            {
                try
                {
                    // The cache entry is dropped before the write, so even if the device rejects
                    // the value the next read fetches the name again instead of showing a stale
                    // one.
                    clearCache("Name");
                    ((IGUIDeviceOrGroup)Value).Name = value;
                }
                catch (Exception e)
                {
                    // On an accepted failure the setter assigns the same value again through the
                    // property, repeating the cache clear and the write.
                    if (reload(e))
                        Name = value;
                    else
                        throw;
                }
                finally
                {
                    this.reloadSuccess();
                }
            }
        }

        /// <value> the type of the device </value>
        public String Type
        {
            get
            {
                var val = this["Type"] as string;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Type"] = val = Value.Type;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Type;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <value> the model of the device </value>
        public string Model
        {
            get
            {
                var val = this["Model"] as string;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Model"] = val = Value.Model;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Model;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <value> the mode of the device </value>
        public string Mode
        {
            get
            {
                var val = this["Mode"] as string;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Mode"] = val = Value.Mode;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Mode;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// the vendor of the device
        /// </summary>
        public string Vendor
        {
            get
            {
                var val = this["Vendor"] as string;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Vendor"] = val = Value.Vendor;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Vendor;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// the author of the device
        /// </summary>
        public string Author
        {
            get
            {
                var val = this["Author"] as string;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Author"] = val = Value.Author;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Author;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// get the image of the device
        /// </summary>
        public DeviceImage Image
        {
            get
            {
                // A null image counts as not cached, so a device without an image is asked again
                // on every access.
                var val = this["Image"] as DeviceImage;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Image"] = val = ((IGUIDeviceOrGroup)Value).Image;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Image;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// gets the device procedure list
        /// </summary>
        public ReadOnlyCollection<ProcedureMetadata> Procedures
        {
            get
            {
                var val = this["Procedures"] as ReadOnlyCollection<ProcedureMetadata>;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        this["Procedures"] = val = ((IGUIDeviceOrGroup)Value).Procedures;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Procedures;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        #region IDevice Members

        /// <summary>
        /// Gets the device configs.
        /// </summary>
        public ReadOnlyCollection<DeviceConfig> DeviceConfigs
        {
            get
            {
                var val = this["DeviceConfigs"] as ReadOnlyCollection<DeviceConfig>;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        // These config entries also supply the defaultdisplaystyle fallback used
                        // by getDisplayTypeForLiveView.
                        this["DeviceConfigs"] = val = Value.DeviceConfigs;
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return DeviceConfigs;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <value>
        /// Gets the device number.
        /// </value>
        public uint Number
        {
            get
            {
                // Value types are boxed in the cache, so the entry is tested with is uint instead
                // of a null check; a missing entry or one of another type falls through to a
                // fetch.
                var val = this["Number"];
                if (val is uint)
                    return (uint)val;

                while (true)
                {
                    try
                    {
                        this["Number"] = val = ((IGUIDeviceOrGroup)Value).Number;
                        // The cast unboxes the number just stored in val.
                        return (uint)val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Number;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// gets a flag for enabling or disabling the device
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Same boxed test as Number; a cached false is returned without asking the device.
                var val = this["Enabled"];
                if (val is bool)
                    return (bool)val;

                while (true)
                {
                    try
                    {
                        this["Enabled"] = val = Value.Enabled;
                        return (bool)val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Enabled;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// gets a flag wether the device is parked
        /// </summary>
        public bool Parked
        {
            get
            {
                // Cached with the same boxed bool test, so a parked state read once is kept until
                // the cache entry changes.
                var val = this["Parked"];
                if (val is bool)
                    return (bool)val;

                while (true)
                {
                    try
                    {
                        this["Parked"] = val = Value.Parked;
                        return (bool)val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return Parked;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// gets the flag determining if this device is a wrapping device
        /// </summary>
        public bool IsWrappingDevice
        {
            get
            {
                // Cached with the same boxed bool test as Enabled and Parked.
                var val = this["IsWrappingDevice"];
                if (val is bool)
                    return (bool)val;

                while (true)
                {
                    try
                    {
                        this["IsWrappingDevice"] = val = Value.IsWrappingDevice;
                        return (bool)val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return IsWrappingDevice;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// gets the device properties
        /// </summary>
        ReadOnlyCollection<IGUIDeviceProperty> IGUIDeviceOrGroup.GUIProperties
        {
            // Builds a new read-only list on every call from the cached GUIProperties, so callers
            // through this interface get a separate list holding the same facade objects.
            get { return GUIProperties.Cast<IGUIDeviceProperty>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// gets the device properties
        /// </summary>
        public ReadOnlyCollection<IDevicePropertyFacade> GUIProperties
        {
            get
            {
                var val = this["GUIProperties"] as ReadOnlyCollection<IDevicePropertyFacade>;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        // The property list is not fetched from the device but flattened from the
                        // beam facades, in beam order and then each beam's own order; two beams
                        // with 3 and 2 properties give a list of 5. The collection-change handler
                        // clears this entry so it gets rebuilt.
                        this["GUIProperties"] = val = GUIBeams.SelectMany(c => c.GUIProperties).Cast<IDevicePropertyFacade>().ToList().AsReadOnly();
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return GUIProperties;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        #region IDevice Members

        ReadOnlyCollection<IGUIDeviceBeam> IGUIDevice.GUIBeams
        {
            // Builds a new read-only list on every call, holding the same cached beam facades.
            get { return GUIBeams.Cast<IGUIDeviceBeam>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// gets the device beams
        /// </summary>
        public ReadOnlyCollection<IDeviceBeamFacade> GUIBeams
        {
            get
            {
                var val = this["GUIBeams"] as ReadOnlyCollection<IDeviceBeamFacade>;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        // Each device beam is wrapped in a new DeviceBeamFacade and the wrappers
                        // are cached, so repeated reads return the same beam facades until the
                        // entry is replaced.
                        this["GUIBeams"] = val = Value.GUIBeams.Select(p => new DeviceBeamFacade(p)).Cast<IDeviceBeamFacade>().ToList().AsReadOnly();
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return GUIBeams;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        #endregion

        #region IDeviceOrGroup Members

        /// <summary>
        /// gets the sub device collection
        /// </summary>
        ReadOnlyCollection<IGUIDevice> IGUIDevice.GUISubDevices
        {
            // Builds a new read-only list on every call from GUISubDevices, holding the same
            // sub-device facades.
            get { return GUISubDevices.Cast<IGUIDevice>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// gets the sub device collection
        /// </summary>
        public ReadOnlyCollection<IDeviceFacade> GUISubDevices
        {
            get
            {
                // Sub-devices are cached as a mutable List rather than a read-only collection so
                // the collection-change handler can add and remove entries in place; each read
                // hands out a fresh read-only copy, so a list a caller already holds never shows
                // later changes.
                var val = this["GUISubDevices"] as List<IDeviceFacade>;
                if (val != null)
                    return val.ToList().AsReadOnly();

                while (true)
                {
                    try
                    {
                        this["GUISubDevices"] = val = Value.GUISubDevices.Select(p => new DeviceFacade(p)).Cast<IDeviceFacade>().ToList();
                        return val.ToList().AsReadOnly();
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return GUISubDevices;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// this method returns a sub device given by it's ID. if there is no
        /// sub device with the desired ID, then null is returned
        /// </summary>
        public IDeviceFacade GetSubDeviceByID(String subDevice)
        {
            // first try the cache
            var cache = GUISubDevices;
            // IDs compare with string Equals, which is case-sensitive and ordinal; only the first
            // match is returned.
            var found = cache.FirstOrDefault(c => c.ID.Equals(subDevice));
            if (found != null)
                return found;

            // oh no, we couldn't find it (maybe its being added as we speak?)
            // check the device itself
            try
            {
                // This check asks the device directly and skips the cache; any exception here or
                // in the polling below is swallowed and ends in the null result.
                if (Value.GUISubDevices.Any(c => c.ID.Equals(subDevice)))
                {
                    // ok, yes, its there
                    // but the cache hasn't updated yet...
                    // for the next 200ms, we will try to get it from the cache every 20ms
                    // if we succeed in the mean time, great!
                    for (int i = 0; i < 10; i++)
                    {
                        // Polling blocks the calling thread for at most 10 × 20 ms = 200 ms, and
                        // only helps if the cached list is updated meanwhile, for example by
                        // OnCollectionPropertyChangedMessage, since GUISubDevices copies that same
                        // cached list.
                        found = GUISubDevices.FirstOrDefault(c => c.ID.Equals(subDevice));
                        if (found != null)
                            return found;
                        System.Threading.Thread.Sleep(20);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // we give up
            return null;
        }

        #endregion

        #region IDeviceOrGroup Members

        public IDeviceFacade GUIParentDevice
        {
            get 
            { 
                // Top-level devices return null at once, without touching the device or the parent
                // cache.
                if (!IsSubDevice)
                    return null;

                var val = this["GUIParentDevice"] as IDeviceFacade;
                if (val != null)
                    return val;

                while (true)
                {
                    try
                    {
                        var parent = this.Value.GUIParentDevice;
                        if (parent == null)
                            return null;
                        // The parent is resolved through the session by its ID, so the result is
                        // the session's facade for that device rather than a new DeviceFacade; a
                        // null parent from the device returns null uncached, so it is asked again
                        // next time.
                        this["GUIParentDevice"] = val = ConnectionManager.getInstance().GuiSession.GetDeviceByID(parent.ID);
                        return val;
                    }
                    catch (Exception e)
                    {
                        if (reload(e))
                            return GUIParentDevice;
                        throw;
                    }
                    finally
                    {
                        this.reloadSuccess();
                    }
                }
            }
        }

        IGUIDevice IGUIDevice.GUIParentDevice
        {
            get { return GUIParentDevice; }
        }

        #endregion

        #endregion

        #endregion

        #region LiveView Support

        public EDeviceDisplayType? getDisplayTypeForLiveView(string liveViewID)
        {
            // Live-view settings are facade parameters whose names combine the live view ID with a
            // setting kind; NameMatches picks the one for this view and the display-type kind.
            var facadePara = FacadeParameters.FirstOrDefault(c => c.NameMatches(liveViewID, FacadeParameter.PARA_DEVICE_DISPLAY_TYPE));
            if (facadePara != null)
            {
                var val = getFacadeParameter(facadePara.Name);
                // A stored value of any other type is ignored, and the device config default is
                // tried instead.
                if (val is EDeviceDisplayType)
                    return (EDeviceDisplayType) val;
            }

            // Config names compare ignoring case, and only the first matching entry is used.
            var defaultDisplayStyles = DeviceConfigs.Where(c => c.Name.EqualsIgnoreCase("defaultdisplaystyle"));
            if (defaultDisplayStyles.NotEmpty())
            {
                var defaultDisplayStyle = defaultDisplayStyles.First();

                try
                {
                    // Enum.Parse with ignoreCase true accepts a member name in any letter case; a
                    // value that names no member throws, the empty catch swallows it, and the
                    // method returns null.
                    EDeviceDisplayType output = (EDeviceDisplayType)Enum.Parse(typeof(EDeviceDisplayType), defaultDisplayStyle.Value, true);
                    // The parsed default is written back, but only when a display-type parameter
                    // for this view exists; without one the config is read and parsed again on
                    // every call.
                    setDisplayTypeForLiveView(liveViewID, output);
                    return output;
                }
                catch
                { }
            }

            return null;
        }

        public void setDisplayTypeForLiveView(string liveViewID, EDeviceDisplayType type)
        {
            // Does nothing when no display-type parameter exists for the view; no parameter is
            // created here.
            var facade = FacadeParameters.FirstOrDefault(c => c.NameMatches(liveViewID, FacadeParameter.PARA_DEVICE_DISPLAY_TYPE));
            if (facade != null)
                setFacadeParameter(facade, type);
        }


        public Size? getSizeForLiveView(string liveViewID)
        {
            // Returns null when there is no size parameter for the view or it holds something
            // other than a Size.
            var facadePara = FacadeParameters.FirstOrDefault(c => c.NameMatches(liveViewID, FacadeParameter.PARA_SIZE));
            if (facadePara != null)
            {
                var val = getFacadeParameter(facadePara.Name);
                if (val is Size)
                    return (Size)val;
            }

            return null;
        }

        public void setSizeForLiveView(string liveViewID, Size size)
        {
            // Does nothing when no size parameter exists for the view.
            var facade = FacadeParameters.FirstOrDefault(c => c.NameMatches(liveViewID, FacadeParameter.PARA_SIZE));
            if (facade != null)
                setFacadeParameter(facade, size);
        }

        public Point? getPositionForLiveView(string liveViewID)
        {
            // Returns null when there is no position parameter for the view or it holds something
            // other than a Point.
            var facadePara = FacadeParameters.FirstOrDefault(c => c.NameMatches(liveViewID, FacadeParameter.PARA_POSITION));
            if (facadePara != null)
            {
                var val = getFacadeParameter(facadePara.Name);
                if (val is Point)
                    return (Point)val;
            }

            return null;
        }

        public void setPositionForLiveView(string liveViewID, Point pos)
        {
            // Does nothing when no position parameter exists for the view.
            var facade = FacadeParameters.FirstOrDefault(c => c.NameMatches(liveViewID, FacadeParameter.PARA_POSITION));
            if (facade != null)
                setFacadeParameter(facade, pos);
        }

        public void clearPositionForLiveView(string liveViewID)
        {
            // Unlike the setters, this builds the parameter name directly with ToParameterName
            // instead of searching FacadeParameters, so it doesn't need a matching parameter to be
            // listed.
            string para = FacadeParameter.ToParameterName(liveViewID, FacadeParameter.PARA_POSITION);
            clearFacadeParameter(para);
        }

        #endregion

        #region Object Overridings

        public override bool Equals(object obj)
        {
            if (obj is DeviceFacade)
            {
                DeviceFacade other = (DeviceFacade)obj;
                // Comparing IDs may fetch either ID from the device on first use; any other kind
                // of object falls back to the base comparison.
                return other.ID.Equals(this.ID);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashing by ID matches Equals, so facades for the same device collapse to one entry
            // in hash sets and dictionaries.
            return this.ID.GetHashCode();
        }


        #endregion

        #region Virtual Message Handlers

        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            base.OnPropertyChangedMessage(m);

            // The Name handlers get the value read through the Name getter after the base handler
            // has run, so they see whatever the cache holds at that point.
            if (m.Name.Equals("Name"))
                OnNameChanged(Name);

            // A ParameterChangedMessage is handled here as a PropertyChangedMessage, so both
            // checks can apply to one message; the parameter event gets the message's new value
            // directly, not a re-read.
            if (m is ParameterChangedMessage)
            {
                ParameterChangedMessage parameterChangedMessage = (ParameterChangedMessage)m;
                OnParameterChanged(parameterChangedMessage.ParameterName, parameterChangedMessage.NewValue);
            }
        }

        #region SubDevices

        /// <summary>
        /// Raised once for each added or removed sub-device ID, after the cached list has been
        /// refreshed.
        /// </summary>
        public event EventHandler<SubDeviceChangedEventArgs> SubDeviceChanged;

        protected override void OnCollectionPropertyChangedMessage(CollectionPropertyChangedMessage m)
        {
            if (m.Name.Equals("SubDevices"))
            {
                // Beam property caches are refreshed and the flattened GUIProperties entry is
                // cleared first, so the next GUIProperties read rebuilds from the updated beams.
                GUIBeams.ForEach(c => c.updatePropertiesCache(), false);
                clearCache("GUIProperties");

                // When GUISubDevices hasn't been read yet, an empty list is cached and refreshed
                // from this message alone, and the getter then returns that list instead of
                // fetching from the device.
                var guiSubDevices = this["GUISubDevices"] as List<IDeviceFacade>;
                if (guiSubDevices == null)
                    this["GUISubDevices"] = guiSubDevices = new List<IDeviceFacade>();

                var session = ConnectionManager.getInstance().GuiSession;
                var com = session.getLookupCommand("");
                // Entries are keyed by each facade's ID; new ones come from a lookup path made of
                // this device's FQN, "/SubDevices/" and the ID, so FQN X with ID 3 looks up
                // X/SubDevices/3.
                RefreshFacadeList(guiSubDevices, m, c => c.ID, c => new DeviceFacade((IGUIDevice)com.execute(this.FQN + "/SubDevices/" + c)));

                // Only ADD and REMOVE raise events; any other change type updates the cache
                // without notifying SubDeviceChanged handlers.
                switch (m.Type)
                {
                    case EListChangeType.ADD:
                        foreach (string id in m.CollectionIDs)
                            this.OnSubDeviceChanged(new SubDeviceChangedEventArgs(id, this.ID, AbstractChangedMessage.EChangeType.CREATED));
                        break;
                    case EListChangeType.REMOVE:
                        foreach (string id in m.CollectionIDs)
                            this.OnSubDeviceChanged(new SubDeviceChangedEventArgs(id, this.ID, AbstractChangedMessage.EChangeType.DELETED));
                        break;
                }
            }
            else
                base.OnCollectionPropertyChangedMessage(m);
        }

        protected virtual void OnNameChanged(String name)
        {
            // The handlers run synchronously on the thread that delivered the message.
            if (this.NameChanged != null)
                this.NameChanged(this, name);
        }

        protected virtual void OnParameterChanged(String parameterName, object newValue)
        {
            // Handlers get the parameter name and new value as the message carried them.
            if (this.ParameterChanged != null)
                this.ParameterChanged(this, parameterName, newValue);
        }

        #endregion

        protected virtual void OnSubDeviceChanged(SubDeviceChangedEventArgs args)
        {
            // Handlers run synchronously, one call per changed sub-device ID.
            if (SubDeviceChanged != null)
                this.SubDeviceChanged(this, args);
        }

        #endregion

        public Image CustomImage
        {
            get
            {
                return _customImage;
            }
            set
            {
                // Every assignment raises CustomImageChanged, even when the same image is set
                // again.
                _customImage = value;

                if (CustomImageChanged != null)
                    CustomImageChanged(this, value);
            }
        }

        #region IParametersReloadable Members

        public override void reloadParameters()
        {
            base.reloadParameters();

            // After the base reload, each device property reloads its own parameters too, taken
            // from the cached GUIProperties list.
            GUIProperties.ForEach(p => p.reloadParameters(), false);
        }

        #endregion

        #region IConfigurable Members

        string IConfigurable.ConfigName
        {
            // The configuration is shown under the device Name.
            get { return this.Name; }
        }

        System.Collections.Generic.IEnumerable<LumosLIB.Kernel.GenericParameter> IConfigurable.ConfigParameters
        {
            get 
            { 
                // Device-level parameters come first, then every property's parameters, each
                // nested under a translated "Device Properties" top category.
                foreach (var para in this.ConfigParameters)
                    yield return para;
                foreach (var para in GUIProperties.SelectMany(getParametersForProperty))
                {
                    // Wrapping the category built by getParametersForProperty gives paths such as
                    // Device Properties > property > sub-property, which getPropertyForParameter
                    // later walks back down.
                    para.RootCategory = new ParameterCategory(LumosLIB.Tools.I18n.T._("Device Properties"), para.RootCategory);
                    yield return para;
                }
            }
        }

        IEnumerable<GenericParameter> getParametersForProperty(IGUIDevicePropertyBase prop)
        {
            // Top-level properties get their beam name appended, so DisplayName Dimmer on beam
            // Beam 1 gives "Dimmer (Beam 1)"; sub-properties keep only their DisplayName.
            var displayCategory = prop.DisplayName;
            if (!(prop is IGUIDeviceSubProperty))
                displayCategory += " (" + prop.ParentGUIBeam.Name + ")";

            foreach (var p in prop.Parameters)
            {
                // The category ID is the property ID, which getPropertyForParameter matches later;
                // the category is set on the parameter object itself and replaces what it had.
                p.RootCategory = new ParameterCategory(prop.ID, displayCategory);
                yield return p;
            }

            foreach (var subprop in prop.GUISubProperties.SelectMany(getParametersForProperty))
            {
                // Recursion goes to any depth, and each level wraps the category from the level
                // below, so a sub-sub-property parameter carries property, sub-property and
                // sub-sub-property categories from outside in.
                subprop.RootCategory = new ParameterCategory(prop.ID, displayCategory, subprop.RootCategory);
                yield return subprop;
            }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            // Dispatch goes by parameter type: device parameters to the base parameter API,
            // property parameters to the property found by their category path, anything else to
            // the facade parameters that also hold live-view settings.
            if (para is DeviceParameter)
                return getParameter((DeviceParameter)para);
            else if (para is DevicePropertyParameter)
            {
                var prop = getPropertyForParameter((DevicePropertyParameter)para);
                if (prop != null)
                    return prop.getParameter((DevicePropertyParameter)para);
                // A parameter whose property can't be found reads as null rather than throwing.
                return null;
            }
            else
                return getFacadeParameter(para);  
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            if (para is DeviceParameter)
                setParameter((DeviceParameter)para, value);
            else if (para is DevicePropertyParameter)
            {
                var prop = getPropertyForParameter((DevicePropertyParameter)para);
                // When no property matches, the value is dropped without error.
                if (prop != null)
                    prop.setParameter((DevicePropertyParameter)para, value);
            }
            else
                setFacadeParameter(para, value);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            if (para is DeviceParameter)
                return testParameter((DeviceParameter)para, value);
            else if (para is DevicePropertyParameter)
            {
                var prop = getPropertyForParameter((DevicePropertyParameter)para);
                if (prop != null)
                    return prop.testParameter((DevicePropertyParameter)para, value);
                // A parameter whose property can't be found fails the test.
                return false;
            }
            else
                return testFacadeParameter(para, value);
        }

        private IGUIDevicePropertyBase getPropertyForParameter(DevicePropertyParameter para)
        {
            // Combine joins the root category and the parameter's own category into one chain
            // whose top is the "Device Properties" category, so the property ID sits one level
            // down at SubCategory.
            var category = ParameterCategory.Combine(para.RootCategory, para.Category, true);
            if (category != null && category.SubCategory != null)
            {
                // The top-level property is matched by ID across all beams' properties.
                IGUIDevicePropertyBase prop = GUIProperties.FirstOrDefault(c => (c as IGUIDevicePropertyBase).ID.Equals(category.SubCategory.ID));
                // The loop has no body: each update moves prop to the sub-property whose ID
                // matches the next category and advances cat, stopping when the chain ends or a
                // level has no match. For Device Properties > p1 > s1 it finds p1, then with cat =
                // s1 moves to sub-property s1, then cat is null and s1 is returned; a missing s1
                // gives null.
                for (var cat = category.SubCategory.SubCategory; cat != null && prop != null; prop = prop.GUISubProperties.FirstOrDefault(c => c.ID.Equals(cat.ID)), cat = cat.SubCategory)
                {
                }
                return prop;
            }
            else
                return null;
        }

        #endregion

        #region IComparable<IDeviceFacade> Members

        public int CompareTo(IDeviceFacade other)
        {
            // Forwards to the IGUIDevice overload, so facades order by Name.
            return this.CompareTo((IGUIDevice)other);
        }

        #endregion

        #region IComparable<IGUIDevice> Members

        public int CompareTo(IGUIDevice other)
        {
            // A null other sorts before this device; otherwise the order comes from comparing
            // Names through CompareTools.
            if (other == null)
                return 1;
            return LumosLIB.Tools.CompareTools.Compare(this, other, c => c.Name);
        }

        #endregion

        #region IComparable<IDeviceOrGroupFacade> Members

        public int CompareTo(IDeviceOrGroupFacade other)
        {
            // Forwards to the IGUIDeviceOrGroup overload, which orders by Name.
            return CompareTo((IGUIDeviceOrGroup)other);
        }

        public int CompareTo(IGUIDeviceOrGroup other)
        {
            // As with devices, a null other sorts first and the rest order by Name.
            if (other == null)
                return 1;
            return LumosLIB.Tools.CompareTools.Compare(this, other, c => c.Name);
        }

        #endregion

        #region IGUIFacade Members

        public override string ToString()
        {
            // Reading Name can reach the device when it isn't cached yet, and can throw as that
            // getter does.
            return "DF: " + this.Name;
        }

        #endregion
    }
}
