using System;
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.Command
{
    /// <summary>A command of the kernel (remote object), run with <see cref="execute"/>.</summary>
    public interface ICommand
    {
        string Name { get; }
        CommandParameterList Parameters { get; }
        int SecurityLevel { get; }
        int TimeoutInMs { get; }
        /// <summary>True if the command can take back what <see cref="execute"/> did.</summary>
        bool CanUndo { get; }
        /// <summary>True if the command returns nothing (it may then run in the background).</summary>
        bool IsVoid { get; }
        /// <summary>True once <see cref="execute"/> has run.</summary>
        bool Executed { get; }
        object execute(params object[] parameters);
        /// <summary>Takes back the last <see cref="execute"/>; only if <see cref="CanUndo"/>.</summary>
        object undo();
    }

    /// <summary>Gives the command registered under a name by a provider (e.g. "Kernel").</summary>
    public interface ICommandManager
    {
        ICommand getCommandInstance(string providerID, string commandName);
    }

    /// <summary>Gives a command that reads what is found under a lookup path such as "/LogManager/Logs".</summary>
    public interface ILookupProvider
    {
        ICommand getLookupCommand(string path);
        /// <summary>A lookup command that takes the path as the parameter of execute.</summary>
        ICommand getLookupCommand();
    }

    /// <summary>Names and types of the parameters of a command.</summary>
    [Serializable]
    public class CommandParameterList : List<KeyValuePair<string, Type>>
    {
        public void Add(string name, Type type)
        {
            Add(new KeyValuePair<string, Type>(name, type));
        }
    }

    /// <summary>Marks an exception type that a command may throw as part of its normal answer.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ValidCommandExceptionAttribute : Attribute
    {
    }
}
