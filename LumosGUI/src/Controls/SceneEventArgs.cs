using System;
using System.Linq;

namespace Lumos.GUI.Controls
{
    /// <summary>
    /// The Event arguments, what is given from the SceneListe. Contains the index, where the scene can be found in the SceneList.
    /// </summary>
    public class SceneEventArgs : EventArgs
    {
        /// <summary>
        /// Index of the scene in the scene list; it is fixed once the event data is built.
        /// </summary>
        public readonly int SceneIndex;

        /// <summary>
        /// Constructor of the EventArgs. 
        /// </summary>
        /// <param name="SceneIndex">The index of the scene, that is referenced to the Event arguments</param>
        public SceneEventArgs(int SceneIndex)
        {
            // The parameter has the same name as the field, so "this." is needed to write the
            // field rather than the parameter.
            this.SceneIndex = SceneIndex;
        }
    }
}
