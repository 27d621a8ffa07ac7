using System;

namespace org.symefen.lumos.Kernel.Naming
{
    /// <summary>A parameter of an item inside an object (e.g. of a node in a graph) changed.</summary>
    [Serializable]
    public class ItemParameterChangedEventArgs : PropertyChangedEventArgs
    {
        public ItemParameterChangedEventArgs(string propertyName, string itemID, string parameterName, object newValue)
            : base(propertyName, newValue)
        {
            ItemID = itemID;
            ParameterName = parameterName;
        }

        public string ItemID { get; private set; }

        public string ParameterName { get; private set; }
    }
}
