using System;

namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// A command-line command of an IActionProvider: lines starting with Prefix go to Command(sender, line),
    /// which returns whether it handled the line.
    /// </summary>
    public class CommandLineActionMetadata
    {
        public CommandLineActionMetadata(string id, string providerId, string prefix, Func<object, string, bool> command)
        {
            if (prefix == null)
                throw new ArgumentNullException("prefix");
            ID = id;
            ProviderID = providerId;
            Prefix = prefix;
            Command = command;
        }

        public string ID { get; private set; }
        public string ProviderID { get; private set; }
        public string Prefix { get; private set; }
        public Func<object, string, bool> Command { get; private set; }
    }
}
