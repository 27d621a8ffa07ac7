using System;
using System.Diagnostics.CodeAnalysis;

namespace DMXLIB
{
    /// <summary>
    /// Short description of a given/reported Parameter for an Given interface.
    /// Plugin Interfaces have to help the User with that, formats shall be added
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    public sealed class DMXInterfaceParameter
    {
        /// <summary>
        /// The Technical Name of the Parameter. Cannot contain "_".
        /// The Name becomes nicer by adding categories to the parameter
        /// </summary>
        public readonly string        Name;

        /// <summary>
        /// Extra Informations about Readonly and different behaviour
        /// </summary>
        public readonly EDMXInterfaceParameterType Options;
        /// <summary>
        /// The Type of the Parameter
        /// </summary>
        public readonly Type          ParameterType;

        /// <summary>
        /// Values-Annotated for enum DMXInterfaceParameters
        /// </summary>
        public readonly object[]      EnumValues;

        /// <summary>
        /// The Description of the Parameter
        /// </summary>
        public string Description{ get; set; }

        /// <summary>
        /// The Unit of the Parameter.
        /// m, s, rad, C, A, V, g
        /// </summary>
        public string Unit{ get; set; }

        
        /// <summary>
        /// Adds Categories to the Parameters, CatName_...
        /// Subcat names are converted for ordering purpose
        /// </summary>
        public DMXInterfaceParameterCategory RootCategory { get; set; }

        public bool IsReadonly
        {
            // Options is a flag set; each property tests one bit and ignores the others.
            get { return (Options & EDMXInterfaceParameterType.READONLY) == EDMXInterfaceParameterType.READONLY; }
        }

        public bool IsPersistent
        {
            get { return (Options & EDMXInterfaceParameterType.PERSISTENT) == EDMXInterfaceParameterType.PERSISTENT; }
        }

        public bool IsStatic
        {
            get { return (Options & EDMXInterfaceParameterType.STATIC) == EDMXInterfaceParameterType.STATIC; }
        }

        public bool IsHidden
        {
            get { return (Options & EDMXInterfaceParameterType.HIDDEN) == EDMXInterfaceParameterType.HIDDEN; }
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameterType"></param>
        /// <param name="options"></param>
        public DMXInterfaceParameter(string name, Type parameterType, EDMXInterfaceParameterType options)
        {
            // Name is checked before any field is set, so a rejected name leaves no object.
            if(string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name is null or whitspace.", "name");
            // Underscore is kept out of names because it separates category names from the
            // parameter name.
            if(name.Contains("_"))
                throw new ArgumentException("Name contains \"_\". Thats not allowed!", "name");

            Name = name;
            Options = options;
            ParameterType = parameterType;
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameterType"></param>
        /// <param name="options"></param>
        /// <param name="enumValues"></param>
        public DMXInterfaceParameter(string name, Type parameterType, EDMXInterfaceParameterType options, object[] enumValues)
            :this(name, parameterType, options)
        {
            // Left null when the shorter constructor is used.
            EnumValues = enumValues;
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameterType"></param>
        /// <param name="options"></param>
        /// <param name="enumValues"></param>
        /// <param name="rootCategory"></param>
        public DMXInterfaceParameter(string name, Type parameterType, EDMXInterfaceParameterType options, object[] enumValues, DMXInterfaceParameterCategory rootCategory)
            : this(name, parameterType, options, enumValues)
        {
            RootCategory = rootCategory;
        }
    }
}
