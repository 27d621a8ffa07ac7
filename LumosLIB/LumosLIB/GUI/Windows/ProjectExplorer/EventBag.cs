/*
 * Holds one project explorer event so it can be handled later: the event's name, the item and node
 * it concerns and, for a property change, the property and its new value.
 */
namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>A project explorer event kept to be processed later (on the UI thread): its name and data.</summary>
    public class EventBag
    {
        public EventBag(string eventName, IProjectExplorerItem parent, IProjectExplorerNode node = null)
        {
            Event = eventName;
            Parent = parent;
            Node = node;
        }

        /// <summary>
        /// For a property change, Parent is the changed node itself. The first constructor leaves
        /// ChangedProperty and Value at their defaults.
        /// </summary>
        public EventBag(string eventName, IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value)
        {
            Event = eventName;
            Node = node;
            Parent = node;
            ChangedProperty = changedProperty;
            Value = value;
        }

        public string Event { get; private set; }
        public IProjectExplorerItem Parent { get; private set; }
        public IProjectExplorerNode Node { get; private set; }
        public ENodeChangedProperty ChangedProperty { get; private set; }
        public object Value { get; private set; }
    }
}
