using System;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Naming;
using LumosLIB.GUI.Facade;

namespace Lumos.GUI.Facade.Executor
{
    /// <summary>
    /// A page of executors.
    /// </summary>
    public interface IExecutorPageFacade: IGUIExecutorPage, IExecutorPageDefaultableParameter, ILookupable, IGUIFacade, IConfigurable
    {
        event FacadeChangedEvent<uint> PageNumberChanged;
        event FacadeChangedEvent<ReadOnlyCollection<IExecutorFacade>> ExecutorListChanged;
        event FacadeChangedEvent<string> NameChanged;
        event FacadeParameterChangedEvent<Object> ParameterChanged;

        /// <summary>
        /// This sets the display order of the page, apart from its page number.
        /// </summary>
        Int32 UIOrderIndex { get; set; }

        ReadOnlyCollection<IExecutorFacade> GUIExecutors { get; }
    }
}
