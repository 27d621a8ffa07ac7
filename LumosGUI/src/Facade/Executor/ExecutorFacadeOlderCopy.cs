/*
 * Presents a remote executor to the GUI. Its ID, Name and Brightness are cached through the base
 * class indexer and loaded lazily from the wrapped executor, retrying whenever reload accepts a
 * failure. The playback and editing commands hold no state of their own: each one wraps this
 * facade in a one-element array and forwards it, with any arguments, to the ISessionFacade it is
 * given, so commands affect the session that is passed in rather than one stored here.
 * Property-change messages arriving through the base class raise NameChanged, BrightnessChanged
 * and ParameterChanged.
 */
using System;
using System.Linq;
using log4net;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using org.symefen.lumos.Kernel.Executor;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Messaging;

namespace Lumos.GUI.Facade.Executor
{
	public class ExecutorFacade : AbstractParameterableFacade<IGUIExecutor, ExecutorParameter>, IExecutorFacade
	{
		/// <summary>
		/// Declared with new, this logger hides the base class member, so log entries here are
		/// tagged with ExecutorFacade.
		/// </summary>
		new static readonly ILumosLog log = LumosLogger.getInstance(typeof(ExecutorFacade));

		public event FacadeChangedEvent<string> NameChanged;
		public event FacadeParameterChangedEvent<object> ParameterChanged;
		public event FacadeChangedEvent<byte> BrightnessChanged;

		/// <summary>
		/// Reading Name and Brightness during construction fills their cache entries up front.
		/// </summary>
		public ExecutorFacade(IGUIExecutor exec)
			: base(exec)
		{
			// Load the Name and the brightness
			string name = Name;
			byte brightness = Brightness;
		}

		#region Implementation of AbstractFacade

		protected override string GUIFacadeID
		{
			get
			{
				return ID;
			}
		}

		/// <summary>
		/// Each event is set to null so that subscribers are no longer referenced after disposal.
		/// </summary>
		protected override void DisposeHook()
		{
			base.DisposeHook();
			NameChanged = null;
			ParameterChanged = null;
			BrightnessChanged = null;
		}

		#endregion

		#region Implementation of IExecutorFacade

		public string ID
		{
			get
			{
				string value = this[@"ID"] as string;
				if (null != value)
				{
					return value;
				}

				// A cache miss reads the ID from Value. A failure that reload accepts makes the
				// getter call itself again; any other failure is rethrown.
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
			// The cache is written before the remote executor, and the whole setter is run again
			// if reload accepts a failure.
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
		#endregion

		#region Implementation of ISessionGUIExecutorsFacade

		/// <summary>
		/// The session methods take arrays so they can act on several executors. Here the executor
		/// array and the changes array each hold one element, matched by index.
		/// </summary>
		public void Goto(ISessionFacade session, int index, int origin, ExecutorChangesParameter changes)
		{
			session.Goto(new IGUIExecutor[] { this }, index, origin, new ExecutorChangesParameter[] { changes });
		}

		public void Top(ISessionFacade session, ExecutorChangesParameter changes)
		{
			session.Top(new IGUIExecutor[] { this }, new ExecutorChangesParameter[] { changes });
		}

		/// <summary>
		/// Without changes, null is passed in place of the changes array.
		/// </summary>
		public void Top(ISessionFacade session)
		{
			session.Top(new IGUIExecutor[] { this }, null);
		}

		public void Bottom(ISessionFacade session, ExecutorChangesParameter changes)
		{
			session.Bottom(new IGUIExecutor[] { this }, new ExecutorChangesParameter[] { changes });
		}

		public void Bottom(ISessionFacade session)
		{
			session.Bottom(new IGUIExecutor[] { this }, null);
		}

		public void Release(ISessionFacade session)
		{
			session.Release(new IGUIExecutor[] { this });
		}

		public void Start(ISessionFacade session)
		{
			session.Start(new IGUIExecutor[] { this });
		}

		public void Stop(ISessionFacade session)
		{
			session.Stop(new IGUIExecutor[] { this });
		}

		public void Pause(ISessionFacade session)
		{
			session.Pause(new IGUIExecutor[] { this });
		}

		public void Resume(ISessionFacade session)
		{
			session.Resume(new IGUIExecutor[] { this });
		}

		public void Locate(ISessionFacade session)
		{
			session.Locate(new IGUIExecutor[] { this });
		}

		public byte Brightness
		{
			get
			{
				object value = this[@"Brightness"];
				// A cached byte is returned as is. Anything else, including a missing entry,
				// causes a remote read.
				if (value is byte)
				{
					return (byte)value;
				}

				try
				{
					return (byte)(this[@"Brightness"] = value = Value.Brightness);
				}
				catch (Exception e)
				{
					// The error is logged only when reload accepts the failure, just before the
					// retry. Failures that reload rejects are rethrown without a log entry.
					if (!reload(e)) throw;
					log.Error("Couldn't load brightness of executor: " + Name, e);
					return Brightness;
				}
				finally
				{
					reloadSuccess();
				}
			}

			// This property will not be written from UI.
			// So no setter here.
		}

		/// <summary>
		/// The parameter name is resolved to an ExecutorParameter through ParameterProvider.
		/// Executors, parameters and values are passed as parallel one-element arrays.
		/// </summary>
		public void setParameter(ISessionFacade session, string name, object value)
		{
			session.setParameters(new IGUIExecutor[] { this }, new ExecutorParameter[] { ParameterProvider.getParameter(name) }, new object[] { value });
		}

		/// <summary>
		/// The six editProperties variants differ only in which timing, curve, attribute and value
		/// arguments they pass. Each maps onto the matching session.editProperties overload with
		/// this executor as the sole target.
		/// </summary>
		public void editProperties1(ISessionFacade session, org.symefen.lumos.Kernel.Executor.ExecutorChangesParameter changes, string name, uint duration, org.symefen.lumos.Kernel.Executor.EExecutorPropertyCurve curve, org.symefen.lumos.Kernel.Executor.EExecutorPropertyAttributes attributes)
		{
			session.editProperties(new IGUIExecutor[] { this }, changes, name, duration, curve, attributes);
		}

		public void editProperties2(ISessionFacade session, org.symefen.lumos.Kernel.Executor.ExecutorChangesParameter changes, string name, uint startTime, uint duration, org.symefen.lumos.Kernel.Executor.EExecutorPropertyCurve curve, org.symefen.lumos.Kernel.Executor.EExecutorPropertyAttributes attributes)
		{
			session.editProperties(new IGUIExecutor[] { this }, changes, name, startTime, duration, curve, attributes);
		}

		/// <summary>
		/// Unlike editProperties2, this variant passes a stop time in place of a duration and
		/// carries no attributes.
		/// </summary>
		public void editProperties3(ISessionFacade session, org.symefen.lumos.Kernel.Executor.ExecutorChangesParameter changes, string name, uint startTime, uint stopTime, org.symefen.lumos.Kernel.Executor.EExecutorPropertyCurve curve)
		{
			session.editProperties(new IGUIExecutor[] { this }, changes, name, startTime, stopTime, curve);
		}

		public void editProperties4(ISessionFacade session, org.symefen.lumos.Kernel.Executor.ExecutorChangesParameter changes, string name, uint startTime, uint duration)
		{
			session.editProperties(new IGUIExecutor[] { this }, changes, name, startTime, duration);
		}

		/// <summary>
		/// properties and parameterIndexes are passed on unchanged together with the stop-time form
		/// of the call.
		/// </summary>
		public void editProperties5(ISessionFacade session, org.symefen.lumos.Kernel.Executor.ExecutorChangesParameter changes, string name, uint startTime, uint stopTime, org.symefen.lumos.Kernel.Executor.EExecutorPropertyCurve curve, org.symefen.lumos.Kernel.Executor.EExecutorPropertyAttributes attributes, org.symefen.lumos.Kernel.Executor.IExecutorPropertyValue[] properties, byte[] parameterIndexes)
		{
			session.editProperties(new IGUIExecutor[] { this }, changes, name, startTime, stopTime, curve, attributes, properties, parameterIndexes);
		}

		public void editProperties6(ISessionFacade session, org.symefen.lumos.Kernel.Executor.ExecutorChangesParameter changes, string name, uint startTime, uint duration, org.symefen.lumos.Kernel.Executor.EExecutorPropertyCurve curve, org.symefen.lumos.Kernel.Executor.EExecutorPropertyAttributes attributes, org.symefen.lumos.Kernel.Executor.IExecutorPropertyValue[] properties, byte[] parameterIndexes)
		{
			session.editProperties(new IGUIExecutor[] { this }, changes, name, startTime, duration, curve, attributes, properties, parameterIndexes);
		}
		
		/// <summary>
		/// Executors and new names go out as parallel arrays, so index 0 of one belongs to index 0
		/// of the other.
		/// </summary>
		public void Rename(ISessionFacade session, string name)
		{
			IGUIExecutor[] execs = new IGUIExecutor[] { this };
			session.Rename(execs, new string[] { name });
		}

		#endregion

		#region Override default facade methods

		/// <summary>
		/// Two executor facades are equal when their IDs match, and GetHashCode hashes the same ID,
		/// so the two stay consistent in hashed collections.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ExecutorFacade)
			{
				ExecutorFacade fac = (ExecutorFacade)obj;

				return fac.ID.Equals(ID);
			}
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		/// <summary>
		/// The base handler runs first, and each event then carries the value read back through its
		/// getter. A ParameterChangedMessage also raises ParameterChanged, apart from any name
		/// check.
		/// </summary>
		protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
		{
			base.OnPropertyChangedMessage(m);

			if (m.Name.Equals(@"Name"))
				OnNameChanged(Name);

			if (m.Name.Equals(@"Brightness"))
				OnBrightnessChanged(Brightness);

			ParameterChangedMessage msg = m as ParameterChangedMessage;
			if (null != msg)
			{
				OnParameterChanged(msg.ParameterName, msg.NewValue);
			}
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

		protected virtual void OnBrightnessChanged(byte brightness)
		{
			if (null != BrightnessChanged)
				BrightnessChanged(this, brightness);
		}

		#endregion

	}
}
