/*
 * Holds one shared registry that maps value types to UITypeEditor types and to TypeConverter
 * types. The getAttributes methods turn that registry into attribute lists for property grid
 * entries. They start from the editor and converter registered for a type. Then they add
 * validators, enum converters and bool display texts taken from type descriptors, device
 * properties or parameters. The overloads for attachable parameters merge the device attributes
 * in, keeping the parameter's attribute where both supply the same attribute type. They add a
 * min/max validator from the parameter's bounds only when none is present yet. IManager.initialize
 * fills the registry with the built-in mappings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing.Design;
using System.ComponentModel;
using Lumos.GUI.Controls.PropertyGrid.Converter;
using Lumos.GUI.Controls.PropertyGrid.Validator;
using log4net;
using VisualHint.SmartPropertyGrid;
using Lumos.GUI.Run;
using org.symefen.lumos.Kernel.Audio;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.Run;
using static org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter;
using org.symefen.lumos.Kernel.Sound;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.GUI.Windows.PropertyGrid;
using DMXLIB.ValueTypes;
namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public sealed class UIEditorManager : AbstractManagerAndService, IGuiManager
    {
        /// <summary>
        /// Created eagerly, and the constructor is private, so getInstance returns the only
        /// instance.
        /// </summary>
        private static readonly UIEditorManager instance = new UIEditorManager();

        /// <summary>
        /// Both maps are keyed by the exact Type. getAttributesForType does no base-type matching,
        /// apart from the IFannedValueContainer fallback for converters.
        /// </summary>
        private readonly Dictionary<Type, Type> uiEditors = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, Type> converters = new Dictionary<Type, Type>();

        private UIEditorManager()
        {
        }

        public static UIEditorManager getInstance()
        {
            return instance;
        }

        public void registerUIEditor<T>(Type propertyType) where T : UITypeEditor
        {
            this.registerUIEditor(propertyType, typeof (T));
        }

        /// <summary>
        /// A second registration for the same property type throws AlreadyRegisteredException
        /// rather than replacing the first. Because the maps are never cleared, calling initialize
        /// twice would fail on its first registration.
        /// </summary>
        public void registerUIEditor(Type propertyType, Type uiEditorType)
        {
            if (propertyType == null)
                throw new ArgumentNullException("propertyType", "PropertyType can't be null!");

            if (uiEditorType == null)
                throw new ArgumentNullException("uiEditorType", "UiEditorType can't be null!");

            if (this.uiEditors.ContainsKey(propertyType))
                throw new AlreadyRegisteredException("A UIEditor is already registered for this Type: " + propertyType);

            if (!ReflectionTools.isClassOrSubclass(uiEditorType, typeof (UITypeEditor)))
                throw new ArgumentException("uiEditorType doesn't extend UITypeEditor", "uiEditorType");

            this.uiEditors[propertyType] = uiEditorType;
        }

        public void registerConverter<T>(Type propertyType) where T : TypeConverter
        {
            this.registerConverter(propertyType, typeof (T));
        }

        /// <summary>
        /// Kept in a separate map from the editors, so one type can have both an editor and a
        /// converter, as NameNumberIDValue does in initialize.
        /// </summary>
        public void registerConverter(Type propertyType, Type converterType)
        {
            if (propertyType == null)
                throw new ArgumentNullException("propertyType", "PropertyType can't be null!");

            if (converterType == null)
                throw new ArgumentNullException("converterType", "ConverterType can't be null!");

            if (this.converters.ContainsKey(propertyType))
                throw new AlreadyRegisteredException("A Converter is already registered for this Type: " + propertyType);

            if (!ReflectionTools.isClassOrSubclass(converterType, typeof (TypeConverter)))
                throw new ArgumentException("converterType doesnt extend TypeConverter", "converterType");

            this.converters[propertyType] = converterType;
        }

        public List<Attribute> getAttributesForValue(object propertyValue, IGUIPropertyType type)
        {
            // propertyValue must not be null, since GetType is called on it. The runtime type is
            // looked up, so a value of a subclass gets no editor or converter unless that subclass
            // is registered itself.
            Type valueType = propertyValue.GetType();

            List<Attribute> attributes = getAttributesForType(valueType);

            PropertyTypeDescriptor pt = type.getTypeDescriptor(false);
            // Bounds are validated only when the descriptor asks for it. AllowZero is passed on
            // only when it has a value.
            if (pt.CheckBounds)
            {
                if(pt.AllowZero != null)
                    attributes.Add(new PropertyValidatorAttribute(typeof(LumosValidatorMinMax), pt.LowerBound, pt.UpperBound, pt.AllowZero.Value));
                else
                    attributes.Add(new PropertyValidatorAttribute(typeof(LumosValidatorMinMax), pt.LowerBound, pt.UpperBound));
            }

            if (pt.IsEnumType)
            {
                attributes.Add(new TypeConverterAttribute(typeof(EnumValueConverter)));
            }

            if (pt.IsBoolType)
            {
                attributes.Add(new PropertyValueDisplayedAsAttribute(pt.TrueText, pt.FalseText));
            }

            return attributes;
        }

        /// <summary>
        /// Here the bounds validator needs both IsBoundedType and CheckBounds. CanBeEmpty and
        /// AllowZero are treated as false when unset.
        /// </summary>
        public List<Attribute> getAttributesForValue(DevicePropertyDescriptor prop)
        {
            List<Attribute> attributes;

            if (prop.CurrentUIValue != null)
            {
                Type valueType = prop.CurrentUIValue.GetType();
                attributes = this.getAttributesForType(valueType);
            }
            else
            {
                // A missing UI value only logs a warning. The type-based attributes are skipped,
                // but validators and enum and bool attributes are still added from prop.Type.
                log.Warn("CurrentUIValue is null for Property: {0}", prop);
                attributes = new List<Attribute>();
            }

            if (prop.Type.IsBoundedType && prop.Type.CheckBounds)
            {
                attributes.Add(new PropertyValidatorAttribute(typeof(LumosValidatorMinMax), prop.Type.LowerBound, prop.Type.UpperBound, prop.Type.CanBeEmpty ?? false, prop.Type.AllowZero ?? false));
            }

            if (prop.Type.IsEnumType)
                attributes.Add(new TypeConverterAttribute(typeof(EnumValueConverter)));

            if (prop.Type.IsBoolType)
                attributes.Add(new PropertyValueDisplayedAsAttribute(prop.Type.TrueText, prop.Type.FalseText));

            return attributes;
        }

        public List<Attribute> getAttributesForAttachableParameter(AttachableParameter para)
        {
            // With no value and no type, the device-property merge is skipped. Only the
            // parameter's own bounds decide whether a min/max validator is added.
            return this.getAttributesForAttachableParameter(para, null, null);
        }

        public List<Attribute> getAttributesForAttachableParameter(AttachableParameter para, object propValue, IGUIPropertyType propType)
        {
            List<Attribute> attributes = this.getAttributesForParameterBase(para);

            if (para.IsDevicePropertyType && propType != null && propValue != null)
            {
                List<Attribute> propAttributes = this.getAttributesForValue(propValue, propType);
                // Only attributes whose runtime type is not already in the list are taken. For
                // example, a TypeConverterAttribute added for the parameter's EnumValues keeps the
                // value's EnumValueConverter attribute out.
                attributes.AddRange(propAttributes.Where(c => !attributes.Any(d => d.GetType() == c.GetType())));
            }

            PropertyTypeDescriptor pt = propType != null ? propType.getTypeDescriptor(false) : null;

            // Adds the parameter's bounds when at least one bound is set and no
            // LumosValidatorMinMax came from the merge. A descriptor that is bounded but has
            // CheckBounds off suppresses this validator; a missing or unbounded descriptor does
            // not.
            if ((para.UpperBound != null || para.LowerBound != null) && attributes.OfType<PropertyValidatorAttribute>().Where(c => c.Validator is LumosValidatorMinMax).Empty() && (pt == null || !pt.IsBoundedType || pt.CheckBounds))
            {
                attributes.Add(new PropertyValidatorAttribute(typeof(LumosValidatorMinMax), para.LowerBound, para.UpperBound));
            }

            return attributes;
        }

        public List<Attribute> getAttributesForAttachableParameter(AttachableParameter para, DevicePropertyDescriptor prop)
        {
            List<Attribute> attributes = this.getAttributesForParameterBase(para);

            if (para.IsDevicePropertyType && prop != null)
            {
                List<Attribute> propAttributes = this.getAttributesForValue(prop);
                attributes.AddRange(propAttributes.Where(c => !attributes.Any(d => d.GetType() == c.GetType())));
            }

            // Unlike the overload above, CheckBounds alone decides here, whether or not the device
            // type is bounded.
            if ((para.UpperBound != null || para.LowerBound != null) && attributes.OfType<PropertyValidatorAttribute>().Where(c => c.Validator is LumosValidatorMinMax).Empty() && (prop == null || prop.Type.CheckBounds))
            {
                attributes.Add(new PropertyValidatorAttribute(typeof(LumosValidatorMinMax), para.LowerBound, para.UpperBound));
            }
            
            return attributes;
        }

        /// <summary>
        /// Collects all attributes that are common for all parameters
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public List<Attribute> getAttributesForParameterBase(ParameterBase para)
        {
            List<Attribute> attributes = this.getAttributesForType(para.ParameterType);

            // Only an IsNullable that equals false adds the not-null validator.
            if (para.IsNullable == false)
                attributes.Add(new PropertyValidatorAttribute(typeof(LumosNotNullValidator)));

            if (LumosTools.NotEmpty(para.EnumValues))
                attributes.Add(new TypeConverterAttribute(typeof(ParameterEnumValueConverter)));

            return attributes;
        }

        public List<Attribute> getAttributesForType(Type valueType)
        {
            List<Attribute> attributes = new List<Attribute>();

            // The editor and the converter are looked up independently, so a type may receive
            // neither, one or both.
            if (this.uiEditors.ContainsKey(valueType))
                attributes.Add(new EditorAttribute(this.uiEditors[valueType], typeof (UITypeEditor)));

            // A registered converter takes precedence. Otherwise a type that inherritsType reports
            // as IFannedValueContainer gets FannedValueConverter.
            if (this.converters.ContainsKey(valueType))
                attributes.Add(new TypeConverterAttribute(this.converters[valueType]));
            else if (valueType.inherritsType(typeof(IFannedValueContainer)))
                attributes.Add(new TypeConverterAttribute(typeof(FannedValueConverter)));

            return attributes;
        }

        #region ManagerBase Implementation

        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            // No manager dependencies. A new empty read-only list is returned on each call.
            get
            {
                List<Type> ret;

                ret = new List<Type>();

                return ret.AsReadOnly();
            }
        }

        void IManager.initialize()
        {
            this.registerUIEditor<NumericControlEditor>(typeof(NumericFannedValue));
            this.registerUIEditor<NumericControlEditor>(typeof(LumosDoubleFannedValue));
            this.registerUIEditor<ColorTempControlEditor>(typeof(ColorTempNumericFannedValue));
            this.registerUIEditor<ColorControlEditor>(typeof(ColorFannedValue));
            this.registerUIEditor<PositionControlEditor>(typeof(PositionFannedValue));
            this.registerUIEditor<ScaleControlEditor>(typeof(ScaleFannedValue));
            this.registerUIEditor<BladesControlEditor>(typeof(BladesFannedValue));
            this.registerUIEditor<StrobeControlEditor>(typeof(StrobeFannedValue));
            this.registerUIEditor<RawControlEditor>(typeof(RawFannedValue));

            this.registerUIEditor<StringFormatEditor>(typeof(SerializableStringFormat));
            this.registerUIEditor<FontEditor>(typeof(SerializableFont));
            this.registerUIEditor<SerializableBitmapEditor>(typeof(SerializableBitmap));
            this.registerUIEditor<SoundEditor<AudioFile>>(typeof(AudioFile));
            this.registerUIEditor<DeviceImageEditor>(typeof(DeviceImage));
            this.registerUIEditor<DeviceColorEditor>(typeof(DeviceColor));
            this.registerUIEditor<SoundEditor<org.symefen.lumos.Kernel.Sound.Sound>>(typeof(org.symefen.lumos.Kernel.Sound.Sound));
            this.registerUIEditor<BackgroundImageEditor>(typeof(BackgroundImage));
            this.registerUIEditor<MatrixPatchEditor>(typeof(MatrixPatching));
            this.registerUIEditor<DevicePatchEditor>(typeof(DevicePatching));
            this.registerUIEditor<PathEditor>(typeof(PathValue));

            this.registerUIEditor<MatrixEditor>(typeof(Matrix));
            this.registerUIEditor<RadixEditor>(typeof(Radix));
            this.registerUIEditor<NameNumberIDEditor>(typeof(NameNumberIDValue));
            this.registerConverter<NameNumberIDConverter>(typeof(NameNumberIDValue));
            this.registerUIEditor<ScenelistGroupIntelligentSettingsEditor>(typeof(ScenelistGroupIntelligentSettings));
            this.registerConverter<ScenelistGroupIntelligentSettingsConverter>(typeof(ScenelistGroupIntelligentSettings));
            this.registerConverter<DMXAddressConverter>(typeof(DMXAddress));
            this.registerConverter<MultiTypeValueConverter>(typeof(MultiTypeValue));

            // These keys are Nullable types. GetType on a boxed nullable returns the underlying
            // type, so they are matched through a ParameterType passed to getAttributesForType
            // rather than through a value's runtime type.
            this.registerConverter<NullableByteConverter>(typeof(byte?));
            this.registerConverter<NullableDoubleConverter>(typeof(double?));
            this.registerConverter<NullableIntConverter>(typeof(int?));
            this.registerConverter<NullableUIntConverter>(typeof(uint?));
            this.registerConverter<NullableLongConverter>(typeof(long?));
            this.registerConverter<NullableULongConverter>(typeof(ulong?));           
            // Called only after all registrations have succeeded. Any duplicate registration above
            // throws before this line is reached.
            this.initializeManager();
        }

        void IManager.shutdown()
        {
            // The registrations stay in the maps after shutdown.
            this.shutdownManager();
        }

        bool IManager.IsInitialized
        {
            get { return base.IsInitialized; }
        }
        #endregion
    }
}
