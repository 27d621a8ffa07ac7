using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    [Serializable]
    public class AttachableParameter : GenericParameter
    {
        public AttachableParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }

        public object LowerBound { get; set; }
        public object UpperBound { get; set; }
        public bool IsDevicePropertyType { get; set; }
        public bool Readonly { get; set; }

        /// <summary>ID of the attachable the parameter belongs to: the session's get/setAttachableParameter are given the parameter alone.</summary>
        public string AttachableID { get; set; }
    }
}
