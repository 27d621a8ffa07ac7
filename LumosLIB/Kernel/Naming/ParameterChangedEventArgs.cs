/*
 * Event data for a change of a named parameter: adds the parameter's name to
 * PropertyChangedEventArgs, to which it passes the property name and new value.
 */
using System;

namespace org.symefen.lumos.Kernel.Naming
{
    /// <summary>A parameter of an object changed.</summary>
    [Serializable]
    public class ParameterChangedEventArgs : PropertyChangedEventArgs
    {
        public ParameterChangedEventArgs(string propertyName, string parameterName, object newValue)
            : base(propertyName, newValue)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
