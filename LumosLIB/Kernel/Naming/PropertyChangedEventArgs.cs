/*
 * Serializable event data for a property change: the property's name and its new value, both fixed
 * at construction. ParameterChangedEventArgs and ItemParameterChangedEventArgs derive from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Naming
{
    [Serializable]
    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(string propertyName, object newValue)
        {
            PropertyName = propertyName;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }

        public object NewValue { get; private set; }
    }
}
