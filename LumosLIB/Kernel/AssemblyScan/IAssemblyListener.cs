using System;

namespace org.symefen.lumos.Kernel.AssemblyScan
{
    public enum EAssemblyType
    {
        /// <summary>Loaded with the program (already in the process, or from the program folder).</summary>
        INTERNAL,
        /// <summary>From the plug-in folder.</summary>
        PLUGIN,
        KERNEL_PLUGIN,
        KERNEL_PLUGIN_UI
    }

    /// <summary>
    /// Told about every type of a registered assembly that is, implements or derives from one of its <see cref="ListeningTypes"/>.
    /// </summary>
    public interface IAssemblyListener
    {
        Type[] ListeningTypes { get; }
        void scanNewType(Type t, EAssemblyType type);
        void typeRemoved(Type t, EAssemblyType type);
    }
}
