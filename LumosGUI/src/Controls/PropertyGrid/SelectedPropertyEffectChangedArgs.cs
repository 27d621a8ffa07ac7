using System;
using LumosLIB.GUI.Windows.PropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid
{
    /// <summary>
    /// Event argument for the property grid. Will be raised, if a new property and its corresponding effect was selected.
    /// </summary>
    public class SelectedPropertyEffectChangedArgs : System.EventArgs
    {
        /// <summary>
        /// ID of the newly selected property.
        /// </summary>
        public string PropertyID { get; private set; }
        /// <summary>
        /// ID of the effect belonging to that property.
        /// </summary>
        public string EffectID { get; private set; }

        public SelectedPropertyEffectChangedArgs(string propertyID, string effectID)
        {
            PropertyID = propertyID;
            EffectID = effectID;
        }
    }
}
