/*
 * Describes a property type for editing: bounds and whether to check them, zero and empty
 * handling, boolean texts, enum entries and whether they are fixed, relative input, and image list
 * support. The bounds are typed object, so they can hold a value of any type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.PropertyType
{
    [Serializable]
    public class PropertyTypeDescriptor
    {
        public bool CheckBounds { get; set; }
        public bool? AllowZero { get; set; }
        public object LowerBound { get; set; }
        public object UpperBound { get; set; }
        public bool IsEnumType { get; set; }
        public bool IsBoolType { get; set; }
        public string TrueText { get; set; }
        public string FalseText { get; set; }
        public bool IsBoundedType { get; set; }
        public bool SupportsImageList { get; set; }
        public IEnumerable<IEnumObject> EnumValues { get; set; }
        public bool? CanBeEmpty { get; set; }
        public bool RelativePossible { get; set; }
        public bool FixedEnumValues { get; set; }
    }
}
