/*
 * Holds an action container context with no members and the event args that report a container's
 * visibility change.
 */
namespace Lumos.GUI.GuiActions {

    public class ActionContainerContext {

        public ActionContainerContext() {}

    }

    public class VisibleChangedEventArgs : System.EventArgs {

        public readonly string ContainerID;
        public readonly bool Visible;

        /// <summary>
        /// Both fields are set only here and are readonly, so the args do not change after they are
        /// created.
        /// </summary>
        public VisibleChangedEventArgs(string containerId, bool visible) {
            ContainerID = containerId;
            Visible = visible;
        }
    }
}
