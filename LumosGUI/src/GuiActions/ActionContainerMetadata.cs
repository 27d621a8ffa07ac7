using System;
using System.ComponentModel;

namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// One action container (menu strip, tool strip, context menu, status strip) of an IActionContainerProvider.
    /// </summary>
    public class ActionContainerMetadata
    {
        public ActionContainerMetadata(string containerId, EActionContainerType containerType)
        {
            if (containerId == null)
                throw new ArgumentNullException("containerId");
            ContainerID = containerId;
            ContainerType = containerType;
        }

        public string ContainerID { get; private set; }
        public EActionContainerType ContainerType { get; private set; }

        /// <summary>
        /// Called with the container ID before an action of this container runs; setting Cancel stops it.
        /// </summary>
        public Action<string, ActionCancelEventArgs> BeforeActionPerformed { get; set; }
        /// <summary>
        /// Called with the container ID after an action of this container ran.
        /// </summary>
        public Action<string, ActionItemMetadata> AfterActionPerformed { get; set; }
    }

    public class ActionCancelEventArgs : CancelEventArgs
    {
        public ActionCancelEventArgs(ActionItemMetadata action)
        {
            Action = action;
        }

        public ActionItemMetadata Action { get; private set; }
    }
}
