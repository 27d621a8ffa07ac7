/*
 * Wraps one device sub-property for the GUI and presents it as a property-grid element whose
 * values, bounds and settings come from its parent device property. Descriptive members such as
 * ID, names, type and parents are read lazily from the wrapped object and kept in the base class's
 * keyed store. A failed read takes a reload-and-retry path. Value-related members keep no data of
 * their own: they look up this sub-property's entry by Name inside the parent's GUI, output or
 * programmer value, or inside the parent's merged type. Writes go the other way, rebuilding the
 * parent's programmer value with the changed sub-value, and nested sub-properties get new facades
 * that share the same parent and device group.
 */
using Lumos.GUI.Connection;
using log4net;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.DeviceProperties.SubProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.GUI.UICustomization;
using Lumos.GUI.UICustomization;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.GUI.Facade;

namespace Lumos.GUI.Facade.DeviceProperties.SubProperties
{
    public class DeviceSubPropertyFacade
        : AbstractParameterableFacade<IGUIDeviceSubProperty, DevicePropertyParameter>,
        IDeviceSubPropertyFacade
    {
        #region Static

        #region Mapping

        /// <summary>
        /// Created once and shared by every instance; IPropertyGridElement.ValueType uses it to map
        /// PropertyType to the grid's EUiValueType.
        /// </summary>
        private static readonly LumosLIB.GUI.UICustomization.PropertyTypeMapper _mapper = LumosLIB.GUI.UICustomization.PropertyTypeMapper.CreateDefault();

        #endregion Mapping

        #endregion Static

        #region Constructor

        /// <summary>
        /// parent is the top-level device property facade that owns the values. deviceGroup may be
        /// null, and then the parent and root lookups below search the parent beam instead of the
        /// group.
        /// </summary>
        public DeviceSubPropertyFacade(IGUIDeviceSubProperty subProperty, IDevicePropertyFacade parent, IDeviceGroupFacade deviceGroup)
            : base(subProperty)
        {
            this.deviceGroup = deviceGroup;
            this.parent = parent;
        }

        #endregion Constructor

        #region Properties

        protected readonly IDeviceGroupFacade deviceGroup;
        protected readonly IDevicePropertyFacade parent;
        public IDeviceGroupFacade DeviceGroup { get { return deviceGroup; } }

        protected override string GUIFacadeID { get { return ID; } }

        public string ID
        {
            get
            {
                // A stored value is returned at once. On a miss the value is read from the wrapped
                // object, stored and returned. If reading throws and reload(e) returns false, the
                // exception is rethrown; if it returns true, the getter calls itself to retry.
                // reloadSuccess runs after each attempt inside try, but not on a stored hit. The
                // other cached getters below repeat this pattern.
                string id = this["ID"] as string;
                if (id != null) return id;
                try
                {
                    this["ID"] = id = Value.ID;
                    return id;
                }
                catch (Exception e) { if (!reload(e)) throw; return ID; }
                finally { reloadSuccess(); }
            }
        }

        public string Name
        {
            get
            {
                string name = this["Name"] as string;
                if (name != null) return name;
                try
                {
                    this["Name"] = name = Value.Name;
                    return name;
                }
                catch (Exception e) { if (!reload(e)) throw; return Name; }
                finally { reloadSuccess(); }
            }
        }

        public string DisplayName
        {
            get
            {
                string displayName = this["DisplayName"] as string;
                if (displayName != null) return displayName;
                try
                {
                    this["DisplayName"] = displayName = Value.DisplayName;
                    return displayName;
                }
                catch (Exception e) { if (!reload(e)) throw; return DisplayName; }
                finally { reloadSuccess(); }
            }
        }


        /// <summary>
        /// The global flag and the HAL metadata belong to the parent property, so a sub-property
        /// reports the parent's.
        /// </summary>
        public bool IsGlobal { get { return this.parent.IsGlobal; } }


        public org.symefen.lumos.Kernel.HAL.HALDevicePropertyMetadata HALMetadata { get { return this.parent.HALMetadata; } }

        IGUIDeviceBeam IGUIDevicePropertyBase.ParentGUIBeam { get { return ParentGUIBeam; } }
        public IDeviceBeamFacade ParentGUIBeam
        {
            get
            {
                IDeviceBeamFacade parentBeam = this["ParentGUIBeam"] as IDeviceBeamFacade;
                if (parentBeam != null) return parentBeam;
                try
                {
                    // The beam is resolved by ID among the parent device facade's beams. Single
                    // throws when zero or several beams match, and that exception takes the reload
                    // path like any other.
                    string parentId = Value.ParentGUIBeam.ID;
                    this["ParentGUIBeam"] = parentBeam = ParentGUIDevice.GUIBeams.Single(c => c.ID.Equals(parentId));
                    return parentBeam;
                }
                catch (Exception e) { if (!reload(e)) throw; return ParentGUIBeam; }
                finally { reloadSuccess(); }
            }
        }

        IGUIDevice IGUIDevicePropertyBase.ParentGUIDevice { get { return ParentGUIDevice; } }
        public IDeviceFacade ParentGUIDevice
        {
            get
            {
                IDeviceFacade parentDevice = this["ParentGUIDevice"] as IDeviceFacade;
                if (parentDevice != null) return parentDevice;
                try
                {
                    // The device comes from the connection's GUI session by ID, so the session's
                    // facade object is returned rather than a new wrapper.
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    this["ParentGUIDevice"] = parentDevice = session.GetDeviceByID(Value.ParentGUIDevice.ID);
                    return parentDevice;
                }
                catch (Exception e) { if (!reload(e)) throw; return ParentGUIDevice; }
                finally { reloadSuccess(); }
            }
        }

        public EPropertyType PropertyType
        {
            get
            {
                object type = this["PropertyType"];
                // EPropertyType is a value type, so the stored entry is tested with is instead of
                // as; Hidden does the same with bool.
                if (type is EPropertyType) return (EPropertyType)type;
                try
                {
                    this["PropertyType"] = type = Value.PropertyType;
                    return (EPropertyType)type;
                }
                catch (Exception e) { if (!reload(e)) throw; return PropertyType; }
                finally { reloadSuccess(); }
            }
        }

        /// <summary>
        /// Casts and copies into a new list on each call; only the facade-typed collection below is
        /// stored.
        /// </summary>
        ReadOnlyCollection<IGUIDeviceSubProperty> IGUIDevicePropertyBase.GUISubProperties { get { return GUISubProperties.Cast<IGUIDeviceSubProperty>().ToList().AsReadOnly(); } }
        public ReadOnlyCollection<IDeviceSubPropertyFacade> GUISubProperties
        {
            get
            {
                ReadOnlyCollection<IDeviceSubPropertyFacade> subProperties = this["GUISubProperties"] as ReadOnlyCollection<IDeviceSubPropertyFacade>;
                if (subProperties != null) return subProperties;
                try
                {
                    List<IDeviceSubPropertyFacade> list = new List<IDeviceSubPropertyFacade>();
                    foreach (IGUIDeviceSubProperty subProp in Value.GUISubProperties)
                    {
                        // Each child gets this facade's parent and group, not this facade. Its
                        // values are therefore still extracted from the top-level property, by the
                        // child's own Name.
                        DeviceSubPropertyFacade parentProp = new DeviceSubPropertyFacade(subProp, parent, DeviceGroup);
                        list.Add(parentProp);
                    }
                    this["GUISubProperties"] = subProperties = list.AsReadOnly();
                    return subProperties;
                }
                catch (Exception e) { if (!reload(e)) throw; return GUISubProperties; }
                finally { reloadSuccess(); }
            }
        }

        public bool Hidden
        {
            get
            {
                object hidden = this["Hidden"];
                if (hidden is bool) return (bool)hidden;
                try { this["Hidden"] = hidden = Value.Hidden; return (bool)hidden; }
                catch (Exception e) { if (!reload(e)) throw; return Hidden; }
                finally { reloadSuccess(); }
            }
        }

        public IGUIDevicePropertyBase ParentGUIDeviceProperty
        {
            get
            {
                IGUIDevicePropertyBase parentProperty = this["ParentGUIDeviceProperty"] as IGUIDevicePropertyBase;
                if (parentProperty != null) return parentProperty;
                try
                {
                    string parentId = Value.ParentGUIDeviceProperty.ID;

                    // With a group, each group property's tree is searched with FindDeviceProperty
                    // and the first hit wins. Without one, the beam's top-level properties are
                    // checked by ID first, then the root property's tree.
                    if (DeviceGroup != null)
                        parentProperty = DeviceGroup.GUIProperties.Select(c => c.FindDeviceProperty(parentId)).Where(c => c != null).FirstOrDefault();
                    else
                    {
                        IGUIDevicePropertyBase beamProp = ParentGUIBeam.GUIProperties.FirstOrDefault(c => c.ID.Equals(parentId));
                        parentProperty = beamProp ?? RootGUIDeviceProperty.FindDeviceProperty(parentId);
                    }

                    // A null result is stored, but the as-cast above treats null as a miss, so an
                    // unresolved parent is looked up again on every read.
                    this["ParentGUIDeviceProperty"] = parentProperty;
                    return parentProperty;
                }
                catch (Exception e) { if (!reload(e)) throw; return ParentGUIDeviceProperty; }
                finally { reloadSuccess(); }
            }
        }

        IGUIDeviceProperty IGUIDeviceSubProperty.RootGUIDeviceProperty { get { return RootGUIDeviceProperty; } }
        public IDevicePropertyFacade RootGUIDeviceProperty
        {
            get
            {
                IDevicePropertyFacade rootProperty = this["RootGUIDeviceProperty"] as IDevicePropertyFacade;
                if (rootProperty != null) return rootProperty;
                try
                {
                    string rootId = Value.RootGUIDeviceProperty.ID;

                    // The root is matched by ID among top-level properties only, either the
                    // group's or the beam's. As with the parent lookup, a null root is searched
                    // for again next time.
                    if (DeviceGroup != null)
                        rootProperty = DeviceGroup.GUIProperties.FirstOrDefault(c => c.ID.Equals(rootId));
                    else
                        rootProperty = ParentGUIBeam.GUIProperties.FirstOrDefault(c => c.ID.Equals(rootId));

                    this["RootGUIDeviceProperty"] = rootProperty;
                    return rootProperty;
                }
                catch (Exception e) { if (!reload(e)) throw; return RootGUIDeviceProperty; }
                finally { reloadSuccess(); }
            }
        }

        public String SubPropertyCategory
        {
            get
            {
                string subCategory = this["SubPropertyCategory"] as string;
                if (subCategory != null) return subCategory;
                try
                {
                    this["SubPropertyCategory"] = subCategory = Value.SubPropertyCategory;
                    return subCategory;
                }
                catch (Exception e) { if (!reload(e)) throw; return SubPropertyCategory; }
                finally { reloadSuccess(); }
            }
        }

        #endregion Properties

        #region Methods

        public virtual IGUIDevicePropertyBase FindDeviceProperty(String id)
        {
            // Depth-first search. A null or empty id gives null, and a match on this ID returns
            // this. Otherwise the sub-properties are searched in order and the first non-null
            // result is returned, or null when none matches.
            if (String.IsNullOrEmpty(id)) return null; else if (ID.Equals(id)) return this;
            return GUISubProperties.Select(sub => sub.FindDeviceProperty(id)).Where(prop => prop != null).FirstOrDefault();
        }

        private enum EExtractType { GUI, OUTPUT, PROGRAMMER }

        /// <summary>
        /// Picks the parent's current GUI value, output value or programmer value. It returns that
        /// value's entry under this sub-property's Name. Any value that is not an ILumosValue,
        /// including null, gives null. For example, with PROGRAMMER and a parent programmer value v
        /// that is an ILumosValue, the result is v.GetSubValue(Name).
        /// </summary>
        private object ExtractSubValueFromParentValue(EExtractType type)
        {
            object value = null;
            switch (type)
            {
                case EExtractType.GUI:
                    value = ((IGUIDeviceProperty)parent).CurrentGUIValue.GUIValue;
                    break;
                case EExtractType.OUTPUT:
                    value = ((IGUIDeviceProperty)parent).CurrentOutputValue;
                    break;
                case EExtractType.PROGRAMMER:
                    value = parent.ProgrammerValue;
                    break;
            }
            if (value is ILumosValue)
            {
                ILumosValue fVal = (ILumosValue)value;
                return fVal.GetSubValue(Name);
            }
            else return null;
        }

        /// <summary>
        /// These six helpers look up the descriptor named by Name in the parent's merged type and
        /// return one field of it. When the parent type has no such descriptor, they return null,
        /// so the grid gets no bound, flag or enum list.
        /// </summary>
        private object ExtractLowerBoundFromParentPropertyType() { var d = ((IGUIDeviceProperty)parent).MergedGUIPropertyType.getSubTypeDescriptor(false, Name); if (d == null) return null; else return d.LowerBound; }
        private object ExtractUpperBoundFromParentPropertyType() { var d = ((IGUIDeviceProperty)parent).MergedGUIPropertyType.getSubTypeDescriptor(false, Name); if (d == null) return null; else return d.UpperBound; }
        private bool? ExtractAllowZeroFromParentPropertyType() { var d = ((IGUIDeviceProperty)parent).MergedGUIPropertyType.getSubTypeDescriptor(false, Name); if (d == null) return null; else return d.AllowZero; }
        private IEnumerable<IEnumObject> ExtractEnumValuesFromParentPropertyType() { var d = ((IGUIDeviceProperty)parent).MergedGUIPropertyType.getSubTypeDescriptor(false, Name); if (d == null) return null; else return d.EnumValues; }
        private bool? ExtractFixedEnumValuesFromParentPropertyType() { var d = ((IGUIDeviceProperty)parent).MergedGUIPropertyType.getSubTypeDescriptor(false, Name); if (d == null) return null; else return d.FixedEnumValues; }
        private bool? ExtractCanBeEmptyFromParentPropertyType() { var d = ((IGUIDeviceProperty)parent).MergedGUIPropertyType.getSubTypeDescriptor(false, Name); if (d == null) return null; else return d.CanBeEmpty; }

        string IPropertyGridElement.Description { get { return "Property " + Name; } }
        /// <summary>
        /// True only when the current GUI sub-value exists and its runtime type inherits
        /// IFannedValueContainer.
        /// </summary>
        bool IPropertyGridElement.HasFanning { get { object o = ExtractSubValueFromParentValue(EExtractType.GUI); if (o != null && o.GetType().inherritsType(typeof(IFannedValueContainer))) return true; return false; } }
        object IPropertyGridElement.UpperBound { get { return ExtractUpperBoundFromParentPropertyType(); } }
        object IPropertyGridElement.LowerBound { get { return ExtractLowerBoundFromParentPropertyType(); } }
        /// <summary>
        /// Gives at most one example, the current output sub-value, or an empty array when there is
        /// none.
        /// </summary>
        object[] IPropertyGridElement.ValueExamples { get { object o = ExtractSubValueFromParentValue(EExtractType.OUTPUT); if (o != null) return new object[] { o }; return new object[0]; } }
        /// <summary>
        /// Counts the group's devices whose property tree, walked through GUISubProperties, holds
        /// any property with this sub-property's PropertyType.
        /// </summary>
        int? IPropertyGridElement.DeviceCount { get { return DeviceGroup.GUIDevices.Count(c => c.GUIProperties.Traverse(p => p.GUISubProperties).Any(p => p.PropertyType == PropertyType)); } }
        bool? IPropertyGridElement.AllowZero { get { return ExtractAllowZeroFromParentPropertyType(); } }
        IEnumerable<IEnumObject> IPropertyGridElement.EnumValues { get { var v = ExtractEnumValuesFromParentPropertyType(); return v; } }
        bool? IPropertyGridElement.FixedEnumValues { get { return ExtractFixedEnumValuesFromParentPropertyType(); } }
        bool? IPropertyGridElement.CanBeEmpty { get { return ExtractCanBeEmptyFromParentPropertyType(); } }
        EUiValueType IPropertyGridElement.ValueType { get { return _mapper.GetMapping(PropertyType); } }

        public event FacadeParameterChangedEvent<object> ParameterChanged;

        public event FacadeChangedEvent<object> ProgrammerValueChanged;

        public IGUIPropertyValue ProgrammerPropValue { get { return null; } }

        public object ProgrammerValue
        {
            get { return ExtractSubValueFromParentValue(EExtractType.PROGRAMMER); }
            set
            {
                // Works only when the parent's programmer value is an ILumosValue; otherwise the
                // assignment has no effect. A sub-value equal under object.Equals also does
                // nothing, so the parent sees no update. Otherwise the new sub-value is set on the
                // result of Clone. The parent is updated through SetProgrammerValue only when
                // SetSubValue reports success.
                ILumosValue val = parent.ProgrammerValue as ILumosValue;
                if (val != null)
                {
                    if (!object.Equals(val.GetSubValue(Name), value))
                    {
                        val = val.Clone();
                        if (val.SetSubValue(Name, value)) parent.SetProgrammerValue(val);
                    }
                }
            }
        }

        public void SetProgrammerValue(object value)
        {
            // Always throws. A sub-property's programmer value is changed through the
            // ProgrammerValue setter, which writes a rebuilt value to the parent.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Grouping, fade and delay settings are the parent's: reads come from the parent and
        /// writes change the parent's settings.
        /// </summary>
        public EPropertyValueGroupHandling ProgrammerGroupHandling { get { return parent.ProgrammerGroupHandling; } set { parent.ProgrammerGroupHandling = value; } }
        public int ProgrammerGroupSize { get { return parent.ProgrammerGroupSize; } set { parent.ProgrammerGroupSize = value; } }

        public NumericFannedValue ProgrammerFade { get { return parent.ProgrammerFade; } set { parent.ProgrammerFade = value; } }
        public NumericFannedValue ProgrammerDelay { get { return parent.ProgrammerDelay; } set { parent.ProgrammerDelay = value; } }

        public ReadOnlyCollection<IGUIPropertyAttachable> AttachedAttachables
        {
            get
            {
                // Attachables are held on the parent's programmer value. Those whose
                // AttachedToSubProperty equals this Name are kept, and a new read-only list is
                // built on each call. With no parent programmer value the result is null, not an
                // empty list.
                IGUIPropertyValue value = this.parent.ProgrammerPropValue;
                if (value == null) return null;
                String name = this.Name;
                var vals = value.GUIValueAttachables;
                return vals.Where(c => Object.Equals(c.AttachedToSubProperty, name)).Select(c => c.Attachable).ToList().AsReadOnly();
            }
        }

        public Type PropertyTypeType { get { return null; } }

        public void clearBuffer()
        {
        }

        public override string ToString()
        {
            return "DSPF: " + Name;
        }

        /// <summary>
        /// Both throw for a sub-property. The GUI value and the merged type are read from the
        /// parent by the extraction helpers above.
        /// </summary>
        IGUIPropertyValue IGUIDeviceProperty.CurrentGUIValue { get { throw new InvalidOperationException(); } }
        IGUIPropertyType IGUIDeviceProperty.MergedGUIPropertyType { get { throw new InvalidOperationException(); } }

        /// <summary>
        /// The entry under this Name in the parent's current output value, or null when that value
        /// is not an ILumosValue.
        /// </summary>
        public object CurrentOutputValue { get { return ExtractSubValueFromParentValue(EExtractType.OUTPUT); } }

        #endregion Methods
    }
}
