using System;

namespace LumosLIB.Kernel
{
    /// <summary>
    /// Describes one parameter of a parameterable object: its name, value type and how it is shown.
    /// Parameters are sent by value between kernel and GUI.
    /// </summary>
    [Serializable]
    public abstract class ParameterBase
    {
        public static readonly string PARA_NAME = "Name";

        private string _displayName;

        protected ParameterBase(string name, Type parameterType)
        {
            Name = name;
            ParameterType = parameterType;
        }

        public string Name { get; private set; }

        public string DisplayName
        {
            get { return _displayName ?? Name; }
            set { _displayName = value; }
        }

        public Type ParameterType { get; protected set; }

        public ParameterCategory Category { get; set; }

        public ParameterCategory RootCategory { get; set; }

        public string Description { get; set; }

        public string Unit { get; set; }

        public bool IsTranslated { get; set; }

        public object[] EnumValues { get; set; }

        public bool IsNullable { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>Parameters are the same when their names and types are (owners make their lists anew on each read).</summary>
        public override bool Equals(object obj)
        {
            var other = obj as ParameterBase;
            return other != null && other.Name == Name && other.ParameterType == ParameterType;
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
