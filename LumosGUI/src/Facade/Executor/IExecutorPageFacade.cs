using System;
using System.Collections.ObjectModel;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Facade.Executor
{
	/// <summary>
	/// Provides GUI specific methods for accessing ExecutorPages
	/// </summary>
	public interface IExecutorPageFacade : IGUIExecutorPage, IExecutorPageDefaultableParameter, ILookupable, IGUIFacade, IConfigurable
	{
		/// <summary>
		/// Event which gets fired, after the page number of this page has changed.
		/// </summary>
		event FacadeChangedEvent<uint> PageNumberChanged;

		/// <summary>
		/// Event which gets fired, after the executor list of this page has changed.
		/// </summary>
		event FacadeChangedEvent<ReadOnlyCollection<IExecutorFacade>> ExecutorListChanged;

		event FacadeChangedEvent<string> NameChanged;
		event FacadeParameterChangedEvent<Object> ParameterChanged;

		/// <summary>
		/// Gets or sets the UI order index.
		/// This sets the display order of the page, apart from its page number.
		/// </summary>
		int UIOrderIndex { get; set; }

		/// <summary>
		/// Each entry is a session-wide executor facade, looked up by ID. Executors that cannot yet
		/// be resolved may be missing from the list.
		/// </summary>
		ReadOnlyCollection<IExecutorFacade> GUIExecutors { get; }
	}
}
