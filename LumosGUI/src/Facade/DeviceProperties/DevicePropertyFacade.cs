/*
 * Wraps one device property from the GUI session so that the GUI can read and edit it. Reads of
 * its descriptive data go to the wrapped property and are stored in the base class's keyed cache.
 * On failure, reload(e) decides whether the read is retried or the exception rethrown. Programmer
 * state (value, group handling, group size, fade, delay) is read from and written to
 * ConnectionManager's ProgrammerSession under this facade's DeviceGroup ID and its own ID. Setters
 * update the cache first and then send, and a per-field flag stops a second send of the same field
 * while one is under way. clearBuffer drops the programmer cache entries so the next reads fetch
 * them again from the session.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.UICustomization;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.UICustomization;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.DeviceProperties.SubProperties;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.HAL;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using System;

namespace Lumos.GUI.Facade.DeviceProperties
{
    /// <summary>
    /// Adds sub-property facades, programmer editing and property-grid metadata to the parameter
    /// handling it inherits from AbstractParameterableFacade.
    /// </summary>
    public class DevicePropertyFacade : AbstractParameterableFacade<IGUIDeviceProperty, DevicePropertyParameter>, IDevicePropertyFacade
    {
        /// <summary>
        /// Group that every programmer read and write is keyed by; it is also passed to each
        /// sub-property facade.
        /// </summary>
        protected readonly IDeviceGroupFacade deviceGroup;

        /// <summary>
        /// Raised from OnPropertyChangedMessage when a ParameterChangedMessage arrives, with the
        /// parameter name and its new value.
        /// </summary>
        public event FacadeParameterChangedEvent<object> ParameterChanged;
        /// <summary>
        /// Raised by clearBuffer, and by the overload that is handed the value, after programmer
        /// data may have changed.
        /// </summary>
        public event FacadeChangedEvent<object> ProgrammerValueChanged;

        /// <summary>
        /// Each flag is true only while the matching send method is inside its session call. A
        /// setter that runs during that call only updates the cache and sends nothing. Every send
        /// method resets its flag in finally, even when the session is null or the call throws.
        /// </summary>
        protected bool _sendingProgrammerValue = false;
        protected bool _sendingGroupHandling = false;
        protected bool _sendingGroupSize = false;
        protected bool _sendingFade = false;
        protected bool _sendingDelay = false;

        /// <summary>
        /// Shared by all instances; only sendProgrammerValue and sendProgrammerGroupHandling log to
        /// it.
        /// </summary>
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(DevicePropertyFacade).Name);
        /// <summary>
        /// One default mapper shared by all instances; the IPropertyGridElement.ValueType getter
        /// uses it to turn PropertyType into an EUiValueType.
        /// </summary>
        private static readonly PropertyTypeMapper _mapper = PropertyTypeMapper.CreateDefault();

        public DevicePropertyFacade(IGUIDeviceProperty property, IDeviceGroupFacade deviceGroup)
            : base(property)
        {
            this.deviceGroup = deviceGroup;
            // The result is discarded. Reading Name here fills its cache entry during
            // construction, so later reads of Name do not go to the wrapped property.
            var name = this.Name;
        }

        /// <summary>
        /// The facade's GUI identity is the same string as the wrapped property's ID.
        /// </summary>
        protected override string GUIFacadeID { get { return ID; } }

        /// <summary>
        /// Deep resets all event operations 
        /// </summary>
        protected override void DisposeHook()
        {
            // Clearing both events removes every subscriber, so a disposed facade keeps no
            // references to them and raises nothing.
            base.DisposeHook();
            ParameterChanged = null;
            ProgrammerValueChanged = null;
        }

        #region Caching and interface implementations

        /// <summary>
        /// ID, Name, DisplayName, HALMetadata and ParentGUIBeam share one pattern. A non-null cache
        /// entry is returned at once; otherwise the value is read from Value and stored. A null
        /// result is never seen as cached, so it is read again on each access. If reading throws
        /// and reload(e) returns false, the exception goes to the caller. If it returns true, the
        /// getter calls itself again, and reloadSuccess runs in finally on every path.
        /// </summary>
        public string ID
        {
            get
            {
                string result = this["ID"] as string;
                if (result != null) return result;
                try
                {
                    this["ID"] = result = Value.ID;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return ID;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string Name
        {
            get
            {
                string result = this["Name"] as string;
                if (result != null) return result;
                try
                {
                    this["Name"] = result = Value.Name;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return Name;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string DisplayName
        {
            get
            {
                string result = this["DisplayName"] as string;
                if (result != null) return result;
                try
                {
                    this["DisplayName"] = result = Value.DisplayName;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return DisplayName;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public EPropertyType PropertyType
        {
            get
            {
                // PropertyType and IsGlobal are value types, so an 'is' test replaces the null
                // test. A missing entry is null, fails the test and leads to a fetch.
                object cached = this["PropertyType"];
                if (cached is EPropertyType) return (EPropertyType)cached;
                try
                {
                    EPropertyType result = Value.PropertyType;
                    this["PropertyType"] = result;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return PropertyType;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public bool IsGlobal
        {
            get
            {
                object cached = this["IsGlobal"];
                if (cached is bool) return (bool)cached;
                try
                {
                    bool result = Value.IsGlobal;
                    this["IsGlobal"] = result;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return IsGlobal;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public HALDevicePropertyMetadata HALMetadata
        {
            get
            {
                var result = this["HALMetadata"] as HALDevicePropertyMetadata;
                if (result != null) return result;
                try
                {
                    this["HALMetadata"] = result = Value.HALMetadata;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return HALMetadata;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public IGUIDeviceBeam ParentGUIBeam
        {
            get
            {
                var result = this["ParentGUIBeam"] as IGUIDeviceBeam;
                if (result != null) return result;
                try
                {
                    // The beam is matched by ID among the parent device facade's GUIBeams rather
                    // than taken from Value. Single throws when no beam or more than one beam has
                    // that ID, and that exception goes down the same reload path.
                    string beamId = Value.ParentGUIBeam.ID;
                    this["ParentGUIBeam"] = result = ParentGUIDevice.GUIBeams.Single(c => c.ID.Equals(beamId));
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return ParentGUIBeam;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public IGUIDevice ParentGUIDevice
        {
            get
            {
                var result = this["ParentGUIDevice"] as IGUIDevice;
                if (result != null) return result;
                try
                {
                    // The device is looked up by ID in the GUI session, so the result is the
                    // session's device facade and not the object that Value refers to.
                    IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(Value.ParentGUIDevice.ID);
                    result = device;
                    this["ParentGUIDevice"] = device;
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return ParentGUIDevice;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// CurrentGUIValue, MergedGUIPropertyType and CurrentOutputValue are never cached, because
        /// live values change. Each read goes to Value, with the same reload-and-retry handling on
        /// failure.
        /// </summary>
        public IGUIPropertyValue CurrentGUIValue
        {
            get
            {
                try
                {
                    return Value.CurrentGUIValue;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return CurrentGUIValue;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public virtual Type PropertyTypeType
        {
            get
            {
                // Caches the runtime class of MergedGUIPropertyType.Value. That property is read
                // fresh each time, but its class is stored only once it is found. When Value is
                // null, null is returned and nothing is stored.
                var result = (this["PropertyTypeType"] as Type);
                if (result != null) return result;
                var type = MergedGUIPropertyType.Value;
                if (type == null) return null;
                this["PropertyTypeType"] = result = type.GetType();
                return result;
            }
        }

        public virtual IGUIPropertyType MergedGUIPropertyType
        {
            get
            {
                try
                {
                    return Value.MergedGUIPropertyType;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return MergedGUIPropertyType;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public object CurrentOutputValue
        {
            get
            {
                try
                {
                    return Value.CurrentOutputValue;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return CurrentOutputValue;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Interface view that copies the cached facades into a new read-only list on each call,
        /// typed as the base sub-property interface.
        /// </summary>
        ReadOnlyCollection<IGUIDeviceSubProperty> IGUIDevicePropertyBase.GUISubProperties { get { return this.GUISubProperties.Cast<IGUIDeviceSubProperty>().ToList().AsReadOnly(); } }

        public ReadOnlyCollection<IDeviceSubPropertyFacade> GUISubProperties
        {
            get
            {
                var result = this["GUISubProperties"] as ReadOnlyCollection<IDeviceSubPropertyFacade>;
                if (result != null) return result;
                try
                {
                    // Makes one DeviceSubPropertyFacade for each sub-property, with this facade as
                    // its parent and the same device group. Once cached, the same facade instances
                    // are returned on every later read.
                    List<IDeviceSubPropertyFacade> subs = new List<IDeviceSubPropertyFacade>();
                    foreach (IGUIDeviceSubProperty property in Value.GUISubProperties)
                    {
                        DeviceSubPropertyFacade f = new DeviceSubPropertyFacade(property, this, DeviceGroup);
                        subs.Add(f);
                    }
                    this["GUISubProperties"] = result = subs.AsReadOnly();
                    return result;
                }
                catch (Exception e)
                {
                    if (!reload(e)) throw;
                    return GUISubProperties;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Depth-first search: this facade first, then each sub-facade in order, and the first
        /// non-null match wins. A null or empty id returns null without searching.
        /// </summary>
        public virtual IGUIDevicePropertyBase FindDeviceProperty(string id)
        {
            if (String.IsNullOrEmpty(id)) return null;
            if (ID.Equals(id)) return this;
            return GUISubProperties.Select(sub => sub.FindDeviceProperty(id)).FirstOrDefault(prop => prop != null);
        }

        public virtual IGUIPropertyValue ProgrammerPropValue
        {
            get
            {
                // The session's value object for this group and property. A null result is written
                // to the cache, but the null test treats it as missing, so the session is asked
                // again on each read while no programmer value exists. A null session returns null
                // without caching.
                var result = this["ProgrammerPropValue"] as IGUIPropertyValue;
                if (result != null) return result;
                var session = ConnectionManager.getInstance().ProgrammerSession;
                if (session == null) return null;
                result = session.getProgrammerValue(DeviceGroup.ID, ID);
                this["ProgrammerPropValue"] = result;
                return result;
            }
        }

        public virtual Object ProgrammerValue
        {
            get
            {
                // Null is never kept, so with no programmer value every read calls
                // ProgrammerPropValue again.
                object result = this["ProgrammerValue"];
                if (result != null) return result;
                var poco = ProgrammerPropValue;
                if (poco == null) return null;
                this["ProgrammerValue"] = result = poco.GUIValue;
                return result;
            }
            set
            {
                // When the new value and the current programmer value are both ILumosValue, the
                // current value is cloned and the new one is set as the clone's base value. The
                // clone is sent in its place, so the cached object is never changed in place. In
                // any other case the value is sent as given.
                var subValue = value as ILumosValue;
                if (subValue != null)
                {
                    var mainValue = ProgrammerValue as ILumosValue;
                    if (mainValue != null)
                    {
                        mainValue = mainValue.Clone();
                        mainValue.SetBaseValue(subValue);
                        value = mainValue;
                    }
                }
                SetProgrammerValue(value);
            }
        }

        /// <summary>
        /// Updates the cache before sending, so reads made during or after the send return the new
        /// value even when no session exists. The value is always sent as absolute (relative
        /// false).
        /// </summary>
        public void SetProgrammerValue(Object value)
        {
            this["ProgrammerValue"] = value;
            if (!_sendingProgrammerValue) sendProgrammerValue(value, false);
        }

        public EPropertyValueGroupHandling ProgrammerGroupHandling
        {
            get
            {
                object cached = this["ProgrammerGroupHandling"];
                if (cached is EPropertyValueGroupHandling) return (EPropertyValueGroupHandling)cached;
                var poco = ProgrammerPropValue;
                // With no programmer value the enum's default is returned and not cached.
                if (poco == null) return default(EPropertyValueGroupHandling);
                EPropertyValueGroupHandling result = poco.GUIGroupHandling;
                this["ProgrammerGroupHandling"] = result;
                return result;
            }
            set
            {
                this["ProgrammerGroupHandling"] = value;
                if (!_sendingGroupHandling) sendProgrammerGroupHandling(value);
            }
        }

        public int ProgrammerGroupSize
        {
            get
            {
                object cached = this["ProgrammerGroupSize"];
                if (cached is int) return (int)cached;
                var poco = ProgrammerPropValue;
                // With no programmer value the group size reads as 1 and is not cached, so a later
                // read asks the session again.
                if (poco == null) return 1;
                int result = poco.GUIFanningGroupSize;
                this["ProgrammerGroupSize"] = result;
                return result;
            }
            set
            {
                this["ProgrammerGroupSize"] = value;
                if (!_sendingGroupSize) sendProgrammerGroupSize(value);
            }
        }

        public NumericFannedValue ProgrammerFade
        {
            get
            {
                var fade = this["ProgrammerFade"];
                if(fade is NumericFannedValue)
                {
                    return (NumericFannedValue)fade;
                }
                else
                {
                    var session = ConnectionManager.getInstance().ProgrammerSession;
                    // Like ProgrammerPropValue, this getter checks the session for null
                    // before calling it.
                    if (session == null) return null;
                    var value = session.getProgrammerFade(DeviceGroup.ID, ID);
                    // A null result from the session is not stored, so each read tries the session
                    // again. The assignment stores the value and passes it on for the cast in one
                    // expression.
                    return (value == null) ? null : (NumericFannedValue)(this["ProgrammerFade"] = value);
                }
            }
            set
            {
                // Null is ignored here: neither the cache nor the session changes.
                if (value != null)
                {
                    this["ProgrammerFade"] = value;
                    if(!_sendingFade) sendProgrammerFade(value);
                }
            }
        }

        public NumericFannedValue ProgrammerDelay
        {
            get
            {
                var delay = this["ProgrammerDelay"];
                if(delay is NumericFannedValue)
                {
                    return (NumericFannedValue)delay;
                }
                else
                {
                    var session = ConnectionManager.getInstance().ProgrammerSession;
                    if (session == null) return null;
                    var value = session.getProgrammerDelay(DeviceGroup.ID, ID);
                    // Same handling as ProgrammerFade: a null session or a null result returns
                    // null and stores nothing.
                    return (value == null) ? null : (NumericFannedValue)(this["ProgrammerDelay"] = value);
                }
            }
            set
            {
                // As with ProgrammerFade, null leaves both the cache and the session unchanged.
                if (value != null)
                {
                    this["ProgrammerDelay"] = value;
                    if(!_sendingDelay) sendProgrammerDelay(value);
                }
            }
        }

        /// <summary>
        /// Returns a list of all IGUIPropertyAttachable attached to the value 
        /// without a subproperty (the whole property is manipulated).
        /// </summary>
        public ReadOnlyCollection<IGUIPropertyAttachable> AttachedAttachables
        {
            get
            {
                // Returns null, not an empty list, when no programmer value exists. An entry whose
                // AttachedToSubProperty is null, empty or only whitespace counts as attached to
                // the whole property.
                var value = this.ProgrammerPropValue;
                if (value == null) return null;
                var attachables = value.GUIValueAttachables;
                return attachables
                    .Where(c => string.IsNullOrWhiteSpace(c.AttachedToSubProperty))
                    .Select(c => c.Attachable).ToList().AsReadOnly();
            }
        }
        #endregion

        public IDeviceGroupFacade DeviceGroup { get { return deviceGroup; } }

        public virtual void clearBuffer()
        {
            // Clears every programmer cache entry, including ProgrammerPropValue, so the next
            // reads go back to the session. The event is raised after the clearing, so handlers
            // that read ProgrammerValue get the session's current value.
            clearCache("ProgrammerValue");
            clearCache("RelativeProgrammerValue");
            clearCache("ProgrammerGroupHandling");
            clearCache("ProgrammerGroupSize");
            clearCache("ProgrammerFade");
            clearCache("ProgrammerDelay");
            clearCache("ProgrammerPropValue");
            OnProgrammerValueChanged();
        }

        #region Send Programmer Values

        /// <summary>
        /// Only NotSupportedException is caught and logged; any other exception reaches the caller.
        /// The setter has already written the cache by then, so a failed send leaves the new value
        /// cached.
        /// </summary>
        protected void sendProgrammerValue(Object value, bool relative)
        {
            try
            {
                _sendingProgrammerValue = true;
                var session = ConnectionManager.getInstance().ProgrammerSession;
                // Returning inside try still runs finally, so the flag is reset even when no
                // programmer session exists.
                if (session == null) return;
                session.setProgrammerValue(DeviceGroup.ID, ID, value, relative);
            }
            catch (NotSupportedException e)
            {
                log.Error(string.Format("(FS#2244) Can't send Programmer Value: {0}", value.ToString()), e);
            }
            finally
            {
                _sendingProgrammerValue = false;
            }
        }

        /// <summary>
        /// Same guard and logging as sendProgrammerValue, for the group handling mode.
        /// </summary>
        private void sendProgrammerGroupHandling(EPropertyValueGroupHandling value)
        {
            try
            {
                _sendingGroupHandling = true;
                var session = ConnectionManager.getInstance().ProgrammerSession;
                if (session == null) return;
                session.setProgrammerGroupHandling(DeviceGroup.ID, ID, value);
            }
            catch (NotSupportedException e)
            {
                log.Error(string.Format("(FS#2244) Can't send Programmer Value: {0}", value.ToString()), e);
            }
            finally
            {
                _sendingGroupHandling = false;
            }
        }

        /// <summary>
        /// Unlike the two senders above, the group size, fade and delay senders catch nothing.
        /// Exceptions from the session reach the setter, and the flag is still reset in finally.
        /// </summary>
        private void sendProgrammerGroupSize(int value)
        {
            try
            {
                _sendingGroupSize = true;
                var session = ConnectionManager.getInstance().ProgrammerSession;
                if (session == null) return;
                session.setProgrammerGroupSize(DeviceGroup.ID, ID, value);
            }
            finally
            {
                _sendingGroupSize = false;
            }
        }

        /// <summary>
        /// The setter has already rejected null, so only non-null fades arrive here.
        /// </summary>
        private void sendProgrammerFade(NumericFannedValue fade)
        {
            try
            {
                _sendingFade = true;
                var session = ConnectionManager.getInstance().ProgrammerSession;
                if (session == null) return;
                session.setProgrammerFade(DeviceGroup.ID, ID, fade);
            }
            finally
            {
                _sendingFade = false;
            }
        }

        /// <summary>
        /// Only non-null delays arrive here, because the setter rejects null before calling.
        /// </summary>
        private void sendProgrammerDelay(NumericFannedValue delay)
        {
            try
            {
                _sendingDelay = true;
                var session = ConnectionManager.getInstance().ProgrammerSession;
                if (session == null) return;
                session.setProgrammerDelay(DeviceGroup.ID, ID, delay);
            }
            finally
            {
                _sendingDelay = false;
            }
        }
        #endregion

        #region Event handling

        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            // The base class handles the message first. Only the ParameterChangedMessage subtype
            // is also passed on to this facade's ParameterChanged subscribers.
            base.OnPropertyChangedMessage(m);
            if (m is ParameterChangedMessage)
            {
                var pcm = (ParameterChangedMessage)m;
                OnParameterChanged(pcm.ParameterName, pcm.NewValue);
            }
        }

        protected virtual void OnParameterChanged(string parameterName, object newValue)
        {
            // Sends this facade as the sender, together with the parameter name and its new value.
            if (ParameterChanged != null) ParameterChanged(this, parameterName, newValue);
        }

        protected virtual void OnProgrammerValueChanged()
        {
            // ProgrammerValue is read only when someone is subscribed, which avoids a session
            // query nobody would use. The event is tested again just before it is raised, because
            // reading the value can run other code first.
            if (ProgrammerValueChanged != null)
            {
                try
                {
                    // After clearBuffer this read fetches the value again from the session. An
                    // ObjectDisposedException from that read is swallowed, so no event is raised
                    // for a deleted object.
                    object v = ProgrammerValue;
                    if (ProgrammerValueChanged != null) ProgrammerValueChanged(this, v);
                }
                catch (ObjectDisposedException)
                {
                    //object has been deleted, so cannot update programmer output value, ignore call!
                }
            }
        } 
        #endregion

        #region Base overrides

        /// <summary>
        /// Raises the event with the value the caller supplies, without reading ProgrammerValue or
        /// touching the session.
        /// </summary>
        protected virtual void OnProgrammerValueChanged(object newValue)
        {
            if (ProgrammerValueChanged != null) ProgrammerValueChanged(this, newValue);
        }

        public override string ToString()
        {
            // Prefixes the cached Name, so this usually costs no call to the wrapped property.
            return "DPF: " + this.Name;
        }

        #endregion

        public override void reloadParameters()
        {
            // Reloads this property's own parameters and then those of each cached sub-property
            // facade.
            base.reloadParameters();
            GUISubProperties.ForEach(c => c.reloadParameters(), false);
        }

        #region IPropertyGridElement Members

        string IPropertyGridElement.Description
        {
            get
            {
                // Built from the cached Name, so showing it in the grid costs no extra session
                // read.
                return "Property " + this.Name;
            }
        }

        bool IPropertyGridElement.HasFanning
        {
            get
            {
                // True when the current GUI value's class passes inherritsType for
                // IFannedValueContainer. Null means no fanning.
                var val = this.CurrentGUIValue.GUIValue;
                if (val != null && val.GetType().inherritsType(typeof(IFannedValueContainer))) return true;
                return false;
            }
        }

        object IPropertyGridElement.UpperBound
        {
            get
            {
                // UpperBound, LowerBound, AllowZero, CanBeEmpty, EnumValues and FixedEnumValues
                // all come from the merged type's descriptor (called with false). When no
                // descriptor exists they return null, so the grid can tell 'unknown' apart from
                // false or zero.
                var pld = this.MergedGUIPropertyType.getTypeDescriptor(false);
                if (pld != null)
                    return pld.UpperBound;
                return null;
            }
        }

        object IPropertyGridElement.LowerBound
        {
            get
            {
                var pld = this.MergedGUIPropertyType.getTypeDescriptor(false);
                if (pld != null)
                    return pld.LowerBound;
                return null;
            }
        }

        object[] IPropertyGridElement.ValueExamples
        {
            get
            {
                // The current output value serves as the only example; when it is null an empty
                // array is returned, never null.
                object value = this.CurrentOutputValue;
                if (value != null)
                    return new object[] { value };
                return new object[0];
            }
        }

        int? IPropertyGridElement.DeviceCount
        {
            get
            {
                // Counts the devices in the group that have at least one property or nested
                // sub-property of this PropertyType. For example, three devices where two have a
                // matching property anywhere in their tree give 2.
                return DeviceGroup.GUIDevices
                    .Count(c => LumosTools.Traverse<IDevicePropertyFacade>(c.GUIProperties, p => p.GUISubProperties)
                        .Any(p => p.PropertyType == this.PropertyType));
            }
        }

        bool? IPropertyGridElement.AllowZero
        {
            get
            {
                var pld = this.MergedGUIPropertyType.getTypeDescriptor(false);
                if (pld != null)
                    return pld.AllowZero;
                return null;
            }
        }

        bool? IPropertyGridElement.CanBeEmpty
        {
            get
            {
                var pld = this.MergedGUIPropertyType.getTypeDescriptor(false);
                if (pld != null)
                    return pld.CanBeEmpty;
                return null;
            }
        }

        IEnumerable<IEnumObject> IPropertyGridElement.EnumValues
        {
            get
            {
                var pld = this.MergedGUIPropertyType.getTypeDescriptor(false);
                if (pld != null)
                    return pld.EnumValues;
                return null;
            }
        }

        bool? IPropertyGridElement.FixedEnumValues
        {
            get
            {
                var pld = this.MergedGUIPropertyType.getTypeDescriptor(false);
                if (pld != null)
                    return pld.FixedEnumValues;
                return null;
            }
        }

        EUiValueType IPropertyGridElement.ValueType
        {
            // Goes through the shared default mapper, so every property type maps the same way in
            // all grids.
            get { return _mapper.GetMapping(this.PropertyType); }
        }

        #endregion IPropertyGridElement Members
    }
}
