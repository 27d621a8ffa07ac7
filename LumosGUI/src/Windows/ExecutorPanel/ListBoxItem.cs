namespace Lumos.GUI.Windows.ExecutorPanel
{
    /// <summary>
    /// An entry of the executor page list: the page's ID, shown by its name.
    /// </summary>
    public class ListBoxItem
    {
        public ListBoxItem(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
