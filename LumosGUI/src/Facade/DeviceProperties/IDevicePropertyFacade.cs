using System;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyValue;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Scene.Fanning;
using Lumos.GUI.Facade.Devices;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;

namespace Lumos.GUI.Facade.DeviceProperties
{
    /// <summary>
    /// The GUI view of one device channel, carrying its programmer value and its fade and delay
    /// timing.
    /// </summary>
    public interface IDevicePropertyFacade: IGUIDeviceProperty, IPropertyGridElement, IParametersReloadable
    {
        /// <summary>
        /// ParameterChanged covers the channel's settings, while ProgrammerValueChanged only
        /// reports edits to the programmer value.
        /// </summary>
        event FacadeParameterChangedEvent<Object> ParameterChanged;
        event FacadeChangedEvent<object> ProgrammerValueChanged;

        /// <summary>
        /// list of the sub properties of this device
        /// </summary>
        ReadOnlyCollection<IDeviceSubPropertyFacade> GUISubProperties { get; }

        /// <summary>
        /// this property or the first sub property (depth first) with the given ID, or null
        /// </summary>
        IGUIDevicePropertyBase FindDeviceProperty(string id);

        /// <summary>
        /// the property value for the programmer
        /// </summary>
        IGUIPropertyValue ProgrammerPropValue { get; }

        /// <summary>
        /// the value in the programmer
        /// </summary>
        object ProgrammerValue { get; set; }

        /// <summary>
        /// sets the programmers value and may convert it to another type
        /// </summary>
        /// <param name="value"></param>
        void SetProgrammerValue(object value);

        /// <summary>
        /// how to group the device output in the programmer
        /// </summary>
        EPropertyValueGroupHandling ProgrammerGroupHandling { get; set; }

        /// <summary>
        /// the size of the grouping when programmer handling is 'Groups'
        /// </summary>
        int ProgrammerGroupSize { get; set; }

        /// <summary>
        /// Fanned value for the fade time of the programmer
        /// </summary>
        NumericFannedValue ProgrammerFade { get; set; }

        /// <summary>
        /// Fanned value for the delay time of the programmer
        /// </summary>
        NumericFannedValue ProgrammerDelay { get; set; }

        /// <summary>
        /// the device group this device is currently in
        /// </summary>
        IDeviceGroupFacade DeviceGroup { get; }

        /// <summary>
        /// gets the type of property value type used for this property
        /// </summary>
        System.Type PropertyTypeType { get; }

        /// <summary>
        /// clears the programming buffer!
        /// </summary>
        void clearBuffer();

        /// <summary>
        /// the channel attachables for this channel
        /// </summary>
        ReadOnlyCollection<IGUIPropertyAttachable> AttachedAttachables { get; }
    }
}
