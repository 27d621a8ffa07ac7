using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DMXLIB
{
    /// <summary>
    /// Represents a distinct category of DMX interface parameters
    /// </summary>
    [Serializable]
    public sealed class DMXInterfaceParameterCategory
    {
        /// <summary>
        /// Creates a new DMXInterfaceParameterCategory instance
        /// </summary>
        /// <param name="name">The name of this category</param>
        public DMXInterfaceParameterCategory(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the category
        /// </summary>
        public string Name { get; private set; }
    }

    /// <summary>
    /// Represents a DMX interface
    /// </summary>
    [Serializable]
    public sealed class DMXInterfaceMetadata : ICloneable, IEquatable<DMXInterfaceMetadata>
    {
        /// <summary>
        /// The delimiter used to create IDs.
        /// </summary>
        public static readonly char INTERFACE_ID_DELIMITER = '#';

        /// <summary>
        /// Gets the ID of the vendor
        /// </summary>
        public readonly string VendorID;
        /// <summary>
        /// Gets the ID of the model
        /// </summary>
        public readonly string ModelID;
        /// <summary>
        /// Gets the name of the vendor 
        /// </summary>
        public readonly string Vendor;
        /// <summary>
        /// Gets the name of the model 
        /// </summary>
        public readonly string Model;
        /// <summary>
        /// Gets the description of the model 
        /// </summary>
        public readonly string Description;
        /// <summary>
        /// Gets the serial number of the model 
        /// </summary>
        public readonly string SerialNr;
        /// <summary>
        /// Gets the port metadata for this model 
        /// </summary>
        public readonly ReadOnlyCollection<DMXPortMetadata> PortMetadata;
        /// <summary>
        /// Gets the list of output port IDs 
        /// </summary>
        public readonly ReadOnlyCollection<int> OutputPorts;
        /// <summary>
        /// Gets the list of input port IDs 
        /// </summary>
        public readonly ReadOnlyCollection<int> InputPorts;
        /// <summary>
        /// True if this interface is generally configurable
        /// </summary>
        public readonly bool OpenConfiguration;
        /// <summary>
        /// Gets whether this interface is a generic interface 
        /// </summary>
        public readonly bool GenericInterface;

        private readonly WriteOnce<int?> _genericInstanceNr = new WriteOnce<int?>("GenericIntanceNr",false);

        /// <summary>
        /// Gets the name of the instance number in case this interface is generic. 
        /// Set this property if the interface is generic to distinguish between two different ports
        /// </summary>
        public int? GenericInstanceNumber {
            get { return _genericInstanceNr.Value; }
            set {
                if(!GenericInterface)
                    throw new InvalidOperationException("Can't set GenericInstanceNumber if interface is not a generic interface");
                if(value<0)
                    throw new ArgumentOutOfRangeException("GenericInstanceNumber");
                _genericInstanceNr.Value = value;
            } 
        }

        /// <summary>
        /// Gets an object to be used by the driver to store internal information about this object
        /// </summary>
        [NonSerialized]
        public readonly object Handle;

        /// <summary>
        /// Gets whether this device has any support for RDM communication
        /// </summary>
        public bool HasRDM { get; set; }

        /// <summary>
        /// Gets or sets an optional icon of the interface
        /// </summary>
        public string Icon;

        /// <summary>
        /// Creates a new DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="vendorId">The vendor ID</param>
        /// <param name="modelId">The model ID</param>
        /// <param name="serialNr">The serial number</param>
        /// <param name="vendor">The name of the vendor</param>
        /// <param name="model">The name of the model</param>
        /// <param name="description">The description of the model</param>
        /// <param name="portMetadata">The port metadata</param>
        /// <param name="openConfiguration">True if this device has any configuration parameters</param>
        public DMXInterfaceMetadata(string vendorId, string modelId, string serialNr, string vendor, string model, string description, ReadOnlyCollection<DMXPortMetadata> portMetadata, bool openConfiguration) 
            : this(vendorId, modelId, serialNr, vendor, model, description, portMetadata, openConfiguration,(object)null) {
        }

        /// <summary>
        /// Creates a new DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="vendorId">The vendor ID</param>
        /// <param name="modelId">The model ID</param>
        /// <param name="serialNr">The serial number</param>
        /// <param name="vendor">The name of the vendor</param>
        /// <param name="model">The name of the model</param>
        /// <param name="description">The description of the model</param>
        /// <param name="portMetadata">The port metadata</param>
        /// <param name="openConfiguration">True if this device has any configuration parameters</param>
        /// <param name="handle">A generic object that can be used by the driver to associate additional information to this interface instance. This object won't be serialized.</param>
        public DMXInterfaceMetadata(string vendorId, string modelId,string serialNr, string vendor, string model, string description, ReadOnlyCollection<DMXPortMetadata> portMetadata, bool openConfiguration, object handle)
            : this(vendorId, modelId, serialNr, vendor, model, description, portMetadata, openConfiguration, false,handle) {
        }

        /// <summary>
        /// Creates a new DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="vendorId">The vendor ID</param>
        /// <param name="modelId">The model ID</param>
        /// <param name="serialNr">The serial number</param>
        /// <param name="vendor">The name of the vendor</param>
        /// <param name="model">The name of the model</param>
        /// <param name="description">The description of the model</param>
        /// <param name="portMetadata">The port metadata</param>
        /// <param name="openConfiguration">True if this device has any configuration parameters</param>
        /// <param name="genericInterface">Set this parameter to true if this interface is a generic interface and does not represent a single DMX interface instance</param>
        public DMXInterfaceMetadata(string vendorId,string modelId,string serialNr,string vendor,string model,string description,ReadOnlyCollection<DMXPortMetadata> portMetadata,bool openConfiguration,bool genericInterface) 
            : this(vendorId, modelId, serialNr, vendor, model, description, portMetadata,openConfiguration,genericInterface,(object)null) {
        }

        /// <summary>
        /// Creates a new DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="vendorId">The vendor ID</param>
        /// <param name="modelId">The model ID</param>
        /// <param name="serialNr">The serial number</param>
        /// <param name="vendor">The name of the vendor</param>
        /// <param name="model">The name of the model</param>
        /// <param name="description">The description of the model</param>
        /// <param name="portMetadata">The port metadata</param>
        /// <param name="openConfiguration">True if this device has any configuration parameters</param>
        /// <param name="genericInterface">Set this parameter to true if this interface is a generic interface and does not represent a single DMX interface instance</param>
        /// <param name="handle">A generic object that can be used by the driver to associate additional information to this interface instance. This object won't be serialized.</param>
        public DMXInterfaceMetadata(string vendorId, string modelId, string serialNr, string vendor, string model, string description, ReadOnlyCollection<DMXPortMetadata> portMetadata, bool openConfiguration, bool genericInterface,object handle)
            : this(vendorId, modelId, serialNr, vendor, model, description, portMetadata, openConfiguration, genericInterface, handle, false) {
        }

        /// <summary>
        /// Creates a new DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="vendorId">The vendor ID</param>
        /// <param name="modelId">The model ID</param>
        /// <param name="serialNr">The serial number</param>
        /// <param name="vendor">The name of the vendor</param>
        /// <param name="model">The name of the model</param>
        /// <param name="description">The description of the model</param>
        /// <param name="portMetadata">The port metadata</param>
        /// <param name="openConfiguration">True if this device has any configuration parameters</param>
        /// <param name="genericInterface">Set this parameter to true if this interface is a generic interface and does not represent a single DMX interface instance</param>
        /// <param name="handle">A generic object that can be used by the driver to associate additional information to this interface instance. This object won't be serialized.</param>
        /// <param name="hasRDM">True if this interface has any support for RDM communication</param>
        public DMXInterfaceMetadata(string vendorId, string modelId, string serialNr, string vendor, string model, string description, ReadOnlyCollection<DMXPortMetadata> portMetadata, bool openConfiguration, bool genericInterface, object handle,bool hasRDM) {
            if(string.IsNullOrEmpty(vendorId))
                throw new ArgumentException("vendorId");
            if(string.IsNullOrEmpty(modelId))
                throw new ArgumentException("modelId");
            if(string.IsNullOrEmpty(serialNr))
                throw new ArgumentException("serialNr");
            if(portMetadata==null)
                throw new ArgumentNullException("portMetadata");
            if (portMetadata.GroupBy(c => c.Port).Any(c => c.Count() > 1))
                throw new ArgumentException("Contains ports with the same id","portMetadata");

            VendorID = vendorId;
            ModelID = modelId;
            Vendor = vendor;
            Model = model;
            Description= description;
            SerialNr= serialNr;
            PortMetadata = portMetadata;
            OutputPorts = PortMetadata.Where(c => c.IsOutput).Select(c => c.Port).OrderBy(c=>c).ToList().AsReadOnly();
            InputPorts =  PortMetadata.Where(c => c.IsInput).Select(c => c.Port).OrderBy(c=>c).ToList().AsReadOnly();
            OpenConfiguration = openConfiguration;
            GenericInterface = genericInterface;
            Handle = handle;
            HasRDM = hasRDM;
        }

        /// <summary>
        /// Gets the unique ID of this interface instance. This ID identifies this interface in the drivers and the configuration.
        /// </summary>
        public string InterfaceID {get {
            if(GenericInterface && GenericInstanceNumber.HasValue)
                return CreateID(VendorID, SerialNr,GenericInstanceNumber.Value);
            else
                return CreateID(VendorID, SerialNr);
        }}

        /// <summary>
        /// Compares the current instance with another DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="meta">The instance to compare with</param>
        /// <returns>true if the instances are equal</returns>
        public bool Equals(DMXInterfaceMetadata meta) {
            if (meta == null)
                return false;
            return meta.InterfaceID.Equals(this.InterfaceID) && meta.PortMetadata.SequenceEqual(this.PortMetadata);
        }

        /// <summary>
        /// Compares the current instance with another DMXInterfaceMetadata instance
        /// </summary>
        /// <param name="obj">The instance to compare with</param>
        /// <returns>true if the instances are equal</returns>
        public override bool Equals(object obj) {
            return Equals(obj as DMXInterfaceMetadata);
        }
        
        /// <summary>
        /// Get the hash code of the object
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode() {
            return CreateID(VendorID,SerialNr).GetHashCode();
        }

        /// <summary>
        /// Gets a string representation of the object
        /// </summary>
        /// <returns>A string representation of the object</returns>
        public override string ToString() {
            return "DMXIM: ID " + InterfaceID;
        }

        /// <summary>
        /// Gets a string containing useful information about this interface to be displayed to the user
        /// </summary>
        /// <returns></returns>
        public string ToDisplayString() {
            return string.Format("Serial: {0}, Model: {1}, Vendor: {2}", SerialNr, Model, Vendor);
        }
        
        /// <summary>
        /// Creates a valid interface ID out of the interface ID components
        /// </summary>
        /// <param name="vendorId">The vendor id</param>
        /// <param name="serialNr">The serial number</param>
        /// <returns>The interface ID</returns>
        public static string CreateID(string vendorId, string serialNr) {
            return vendorId + INTERFACE_ID_DELIMITER + serialNr;
        }

        /// <summary>
        /// Creates a valid interface ID out of the interface ID components
        /// </summary>
        /// <param name="vendorId">The vendor id</param>
        /// <param name="serialNr">The serial number</param>
        /// <param name="instanceNumber">The instance number</param>
        /// <returns>The interface ID</returns>
        public static string CreateID(string vendorId,string serialNr,int instanceNumber) {
            return CreateID(vendorId, serialNr) + INTERFACE_ID_DELIMITER.ToString() + instanceNumber;
        }

        /// <summary>
        /// Gets the vendor id from a given interface id
        /// </summary>
        /// <param name="interfaceId">The given interface ID</param>
        /// <returns>The vendor id or null if the ID is not correctly formatted</returns>
        public static string VendorIDFromInterfaceID(string interfaceId) {
            var split = interfaceId.Split(INTERFACE_ID_DELIMITER);
            if (split.Length > 1)
                return split[0];
            else
                return null;
        }

        /// <summary>
        /// Gets the serial number from a given interface id
        /// </summary>
        /// <param name="interfaceId">The given interface ID</param>
        /// <returns>The serial number id or null if the ID is not correctly formatted</returns>
        public static string SerialNrFromInterfaceID(string interfaceId)   {
            var split = interfaceId.Split(INTERFACE_ID_DELIMITER);
            if (split.Length > 1)
                return split[1];
            else
                return null;
        }

        /// <summary>
        /// Gets the instance number of a generic interface from a given interface ID
        /// </summary>
        /// <param name="interfaceId">The given interface ID</param>
        /// <returns>The instance number id or null if the ID is not correctly formatted or not generic</returns>
        public static string InstanceNumberFromInterfaceID(string interfaceId)
        {
            var split = interfaceId.Split(INTERFACE_ID_DELIMITER);
            if (split.Length == 3)
                return split[2];
            else
                return null;
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of the current object
        /// </summary>
        /// <returns>The copy of the object</returns>
        public object Clone()
        {
            return Clone(true);
        }

        /// <summary>
        /// Creates a copy of the current object
        /// </summary>
        /// <param name="cloneInstanceNumber">True if the value of the GenericInstanceNumber should get cloned, otherwise false</param>
        /// <returns>The copy of the object</returns>
        public DMXInterfaceMetadata Clone(bool cloneInstanceNumber)
        {
            var ret = new DMXInterfaceMetadata(VendorID, ModelID, SerialNr, Vendor, Model, Description, 
                PortMetadata.Select(c=>(DMXPortMetadata)c.Clone()).ToList().AsReadOnly(), OpenConfiguration, GenericInterface, Handle, HasRDM);
            if(cloneInstanceNumber && _genericInstanceNr.HasValue)
                ret.GenericInstanceNumber = GenericInstanceNumber;
            return ret;
        }

        #endregion
    }

    /// <summary>
    /// Represents the configuration of a single port
    /// </summary>
    [Serializable]
    public sealed class DMXPortMetadata : IEquatable<DMXPortMetadata>, ICloneable
    {
        /// <summary>
        /// The ID of the port
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// True if this port is able to send DMX data
        /// </summary>
        public readonly bool IsOutput;

        /// <summary>
        /// True if this port is able to receive DMX data
        /// </summary>
        public readonly bool IsInput;

        /// <summary>
        /// True if this port is bi-directional
        /// </summary>
        public readonly bool IsDuplex;

        private DMXPortMetadata(int port, bool isOutput, bool isInput, bool isDuplex) {
            if(isDuplex && !(isOutput && isInput))
                throw new ArgumentException("Port can't be bidirectional if it's not an output and an input", "isDuplex");
            if (port < 0)
                throw new ArgumentOutOfRangeException("port");
            if(!isInput && !isOutput)
                throw new ArgumentException("Port has to be either an input or output");
            this.Port = port;
            this.IsOutput = isOutput;
            this.IsInput = isInput;
            this.IsDuplex= isDuplex;
        }

        /// <summary>
        /// Compares the current instance with another DMXPortMetadata instance
        /// </summary>
        /// <param name="obj">The instance to compare to</param>
        /// <returns>true if the instances are equal</returns>
        public override bool Equals(object obj) {
            return Equals(obj as DMXPortMetadata);
        }

        /// <summary>
        /// Compares the current instance with another DMXPortMetadata instance
        /// </summary>
        /// <param name="other">The instance to compare to</param>
        /// <returns>true if the instances are equal</returns>
        public bool Equals(DMXPortMetadata other)
        {
            if (other == null)
                return false;
            return other.Port == Port && 
                other.IsOutput == IsOutput && 
                other.IsInput == IsInput && 
                other.IsDuplex == IsDuplex;
        }

        /// <summary>
        /// Get the hash code of the object
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            return Port.GetHashCode() + 17 * IsOutput.GetHashCode() + 31 * IsInput.GetHashCode() + 61 * IsDuplex.GetHashCode();
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of this object
        /// </summary>
        /// <returns>The copy of this object</returns>
        public object Clone()
        {
            return new DMXPortMetadata(Port, IsOutput, IsInput, IsDuplex);
        }

        #endregion

        /// <summary>
        /// Gets a string representation of the object
        /// </summary>
        /// <returns>A string representation of the object</returns>
        public override string ToString()
        {
            return "PM: " + Port;
        }

        /// <summary>
        /// Creates a new input port
        /// </summary>
        /// <param name="port">The port ID</param>
        /// <returns>A new port metadata instance</returns>
        public static DMXPortMetadata GetInputPort(int port)
        {
            return new DMXPortMetadata(port, false, true, false);
        }

        /// <summary>
        /// Creates a new output port
        /// </summary>
        /// <param name="port">The port ID</param>
        /// <returns>A new port metadata instance</returns>
        public static DMXPortMetadata GetOutputPort(int port)
        {
            return new DMXPortMetadata(port, true, false, false);
        }

        /// <summary>
        /// Creates a new bi-directional port
        /// </summary>
        /// <param name="port">The port ID</param>
        /// <returns>A new port metadata instance</returns>
        public static DMXPortMetadata GetDuplexPort(int port)
        {
            return new DMXPortMetadata(port, true, true, true);
        }

        /// <summary>
        /// Creates a simplex port (one port combining input/output but cannot communicate simultaneously)
        /// </summary>
        /// <param name="port">The port ID</param>
        /// <returns>A new port metadata instance</returns>
        public static DMXPortMetadata GetSimplexPort(int port) {
            return new DMXPortMetadata(port, true, true, false);
        }
    }
}
