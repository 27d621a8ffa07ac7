using System;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Project;

namespace Lumos.GUI.Facade.Project
{
    /// <summary>
    /// facade for the project structure
    /// </summary>
    public interface IProjectFacade: IGUIProject, ILookupable
    {
        event EventHandler ToDosChanged;
        bool IsDisposed { get; }
    }
}
