/*
 * Presents a remote executor page to the GUI. It caches the page's ID, number, name, column count
 * and executor list, loading each lazily with the same retry-on-reload pattern. The executor list
 * holds the session's shared executor facades, looked up by ID, rather than new wrappers.
 * Collection-change messages patch that cached list in place, while property-change messages raise
 * page events. A companion provider defines the GUI-only UIOrderIndex facade parameter, and two
 * small EventArgs types carry an ID together with a change type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Facade.Executor
{
	public class ExecutorPageFacade : AbstractParameterableFacade<IGUIExecutorPage, ExecutorPageParameter>, IExecutorPageFacade
	{
		/// <summary>
		/// This logger hides the base class member with new, so messages here are tagged with
		/// ExecutorPageFacade.
		/// </summary>
		new static readonly ILumosLog log = LumosLogger.getInstance(typeof(ExecutorPageFacade));

		public event FacadeChangedEvent<uint> PageNumberChanged;
		public event FacadeChangedEvent<ReadOnlyCollection<IExecutorFacade>> ExecutorListChanged;
		public event FacadeChangedEvent<string> NameChanged;
		public event FacadeParameterChangedEvent<object> ParameterChanged;

		public ExecutorPageFacade(IGUIExecutorPage executorPage) : base(executorPage)
		{
		}

		#region Lumos.GUI.Facade.AbstractFacade methods

		protected override string GUIFacadeID
		{
			get { return ID; }
		}

		/// <summary>
		/// The four page events are cleared so that disposed pages hold no references to their
		/// subscribers.
		/// </summary>
		protected override void DisposeHook()
		{
			base.DisposeHook();
			PageNumberChanged = null;
			ExecutorListChanged = null;
			NameChanged = null;
			ParameterChanged = null;
		}

		#endregion

		#region Lumos.GUI.Facade.IExecutorPageFacade methods

		/// <summary>
		/// The value is kept as a facade parameter rather than on the remote page;
		/// ExecutorPageFacadeParameterProvider supplies it with an int default of 0.
		/// </summary>
		public int UIOrderIndex
		{
			get
			{
				return (int) getFacadeParameter(ExecutorPageFacadeParameterProvider._EXECUTOR_VIEW_ORDER_INDEX);
			}
			set { setFacadeParameter(ExecutorPageFacadeParameterProvider._EXECUTOR_VIEW_ORDER_INDEX, value); }
		}

		#endregion

		#region Lumos.GUI.Facade.Executor.IExecutorPageFacade methods

		public string ID
		{
			get
			{
				string value = this[@"ID"] as string;
				if (null != value)
				{
					return value;
				}

				// A cache miss reads the ID from Value, and the getter repeats itself whenever
				// reload accepts the exception.
				try
				{
					this[@"ID"] = value = Value.ID;
					return value;
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return ID;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		public uint PageNumber
		{
			get
			{
				object value = this[@"PageNumber"];
				// A cached uint ends the lookup; any other stored value leads to a remote read.
				if (value is uint)
				{
					return (uint) value;
				}

				try
				{
					return (uint) (this[@"PageNumber"] = value = Value.PageNumber);
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return PageNumber;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// The result is a fresh snapshot list of the same executor facades, cast to IGUIExecutor.
		/// </summary>
		ReadOnlyCollection<IGUIExecutor> IGUIExecutorPage.GUIExecutors
		{
			get { return GUIExecutors.Cast<IGUIExecutor>().ToList().AsReadOnly(); }
		}

		public ReadOnlyCollection<IExecutorFacade> GUIExecutors
		{
			get
			{
				List<IExecutorFacade> list = this[@"Executors"] as List<IExecutorFacade>;
				if (null != list)
				{
					return list.AsReadOnly();
				}

				try
				{
					// Each remote executor is replaced by the session's facade with the same ID.
					// If any lookup returns null, that executor is left out and the partial list
					// is returned without being cached, so the next read tries again. Example:
					// three executors with two known to the session give a two-item list that is
					// not cached.
					ISessionFacade session = ConnectionManager.getInstance().GuiSession;
					list = new List<IExecutorFacade>();
					bool cacheValue = true;
					foreach (IGUIExecutor exec in Value.GUIExecutors)
					{
						IExecutorFacade f = session.GetExecutorByID(exec.ID);
						if (null != f)
						{
							list.Add(f);
						}
						else
						{
							cacheValue = false;
						}
					}

					if (cacheValue)
					{
						this[@"Executors"] = list;
					}

					return list.AsReadOnly();
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return GUIExecutors;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		public string Name
		{
			get
			{
				string name = this[@"Name"] as string;
				if (null != name)
				{
					return name;
				}

				try
				{
					this[@"Name"] = name = Value.Name;
					return name;
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return Name;
				}
				finally
				{
					reloadSuccess();
				}
			}
			// The cache takes the new name first, then the remote page, and the setter is rerun
			// after a failure that reload accepts.
			set
			{
				try
				{
					try
					{
						this[@"Name"] = value;
						Value.Name = value;
					}
					catch (Exception e)
					{
						if (!reload(e)) throw;
						Name = value;
					}
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Cached under the key "ColCount", which differs from the property name.
		/// </summary>
		public int ColumnCount
		{
			get
			{
				object value = this[@"ColCount"];
				if (value is int)
				{
					return (int) value;
				}

				try
				{
					return (int) (this[@"ColCount"] = value = Value.ColumnCount);
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return ColumnCount;
				}
				finally
				{
					reloadSuccess();
				}
			}
			// As with Name, the cached value is updated before the remote page, and a failure that
			// reload accepts reruns the setter.
			set
			{
				try
				{
					try
					{
						this[@"ColCount"] = value;
						Value.ColumnCount = value;
					}
					catch (Exception e)
					{
						if (!reload(e)) throw;
						ColumnCount = value;
					}
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		#endregion

		#region Implementation of LumosLIB.GUI.Facade.IConfigurable

		string IConfigurable.ConfigName
		{
			get { return Name; }
		}

		IEnumerable<GenericParameter> IConfigurable.ConfigParameters
		{
			get { return ConfigParameters; }
		}

		/// <summary>
		/// ExecutorPageParameter values belong to the kernel parameter set; every other
		/// GenericParameter is handled as a facade parameter. The setter and the test method below
		/// use the same split.
		/// </summary>
		object IConfigurable.getConfigParameter(GenericParameter para)
		{
			if (para is ExecutorPageParameter)
				return getParameter((ExecutorPageParameter) para);
			return getFacadeParameter(para);
		}

		void IConfigurable.setConfigParameter(GenericParameter para, object value)
		{
			if (para is ExecutorPageParameter)
				setParameter((ExecutorPageParameter) para, value);
			else
				setFacadeParameter(para, value);
		}

		bool IConfigurable.testConfigParameter(GenericParameter para, object value)
		{
			if (para is ExecutorPageParameter)
				return testParameter((ExecutorPageParameter) para, value);
			return testFacadeParameter(para, value);
		}

		#endregion

		/// <summary>
		/// Only messages for "Executors" are handled. RefreshFacadeList edits the cached list
		/// itself, keyed by executor ID and resolving new IDs through the session. If it throws,
		/// the cache entry is dropped and GUIExecutors rebuilds it, and subscribers receive that
		/// rebuilt list.
		/// </summary>
		protected override void OnCollectionPropertyChangedMessage(CollectionPropertyChangedMessage m)
		{
			if (m.Name.Equals(@"Executors"))
			{
				List<IExecutorFacade> list = this[@"Executors"] as List<IExecutorFacade>;
				ISessionFacade session = ConnectionManager.getInstance().GuiSession;

				bool edited = false;
				try
				{
					edited = RefreshFacadeList(list, m, f => f.ID, id => session.GetExecutorByID(id));
				}
				catch (Exception e)
				{
					edited = false;
					log.Error("Error in processing CollectionPropertyChanged Message: {0}", e, e.Message);
					this.clearCache(@"Executors");
					OnExecutorListChanged(GUIExecutors);
				}

				// The event is raised only when RefreshFacadeList reports a change, and it carries
				// a read-only view of the cached list.
				if (edited)
				{
					OnExecutorListChanged(list.AsReadOnly());
				}
			}
		}

		protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
		{
			base.OnPropertyChangedMessage(m);

			// ParameterChanged fires before any PageNumber or Name event for the same message. The
			// values passed come from the getters after the base handler has run.
			if (m is ParameterChangedMessage)
				OnParameterChanged(((ParameterChangedMessage)m).ParameterName, m.NewValue);

			switch (m.Name)
			{
				case @"PageNumber":
					OnPageNumberChanged(PageNumber);
					break;
				case @"Name":
					OnNameChanged(Name);
					break;
			}
		}

		protected virtual void OnPageNumberChanged(uint pageNumber)
		{
			if (null != PageNumberChanged)
				PageNumberChanged(this, pageNumber);
		}

		protected virtual void OnExecutorListChanged(ReadOnlyCollection<IExecutorFacade> list)
		{
			if (null != ExecutorListChanged)
				ExecutorListChanged(this, list);
		}

		protected virtual void OnNameChanged(string name)
		{
			if (null != NameChanged)
				NameChanged(this, name);
		}

		protected virtual void OnParameterChanged(string parameterName, object newValue)
		{
			if (null != ParameterChanged)
				ParameterChanged(this, parameterName, newValue);
		}

	}

	class ExecutorPageFacadeParameterProvider : IFacadeParameterProvider
	{
		public const string _EXECUTOR_VIEW_ORDER_INDEX = @"UIOrderIndex";
		public const string EXECUTOR_VIEW_ORDER_INDEX = @"UI Order Index";

		public string ProviderID
		{
			get { return @"ExecutorPageFacadeParameterProvider"; }
		}

		/// <summary>
		/// Only page facades get the parameter; for any other facade the sequence is empty. The key
		/// "UIOrderIndex" identifies the parameter, and "UI Order Index" is the text shown for it.
		/// </summary>
		public IEnumerable<FacadeParameter> getProvidedParameters(IGUIFacade facade)
		{
			if (facade is IExecutorPageFacade)
			{
				FacadeParameter ui_order_index = new FacadeParameter(_EXECUTOR_VIEW_ORDER_INDEX, null, null, typeof(int))
					{
						DisplayName = EXECUTOR_VIEW_ORDER_INDEX,
						DefaultValue = 0,
					};
				yield return ui_order_index;
			}
		}

		/// <summary>
		/// Both hooks are empty, so reading or changing the parameter triggers no further work
		/// here.
		/// </summary>
		public void getParameterValueHook(IGUIFacade facade, FacadeParameter parameter)
		{
		}

		public void providedParameterChanged(IGUIFacade facade, FacadeParameter parameter, object newValue)
		{
		}
	}

	/// <summary>
	/// Carries the ID of the changed executor and the kind of change; both fields are set only by
	/// the constructor.
	/// </summary>
	public class ExecutorChangedEventArgs : EventArgs
	{
		public readonly string ExecutorID;
		public readonly AbstractChangedMessage.EChangeType Type;

		public ExecutorChangedEventArgs(string executorId, AbstractChangedMessage.EChangeType type)
		{
			ExecutorID = executorId;
			Type = type;
		}
	}

	/// <summary>
	/// Carries the ID of the changed page and the kind of change, both fixed at construction.
	/// </summary>
	public class ExecutorPageChangedEventArgs : EventArgs
	{
		public readonly string ExecutorPageID;
		public readonly AbstractChangedMessage.EChangeType Type;

		public ExecutorPageChangedEventArgs(string executorPageId, AbstractChangedMessage.EChangeType type)
		{
			ExecutorPageID = executorPageId;
			Type = type;
		}
	}
}
