/*
 * Wraps a remote device beam for the GUI and caches its ID, Name, BeamNumber and property list
 * through the base class indexer, so that each value is fetched from the wrapped beam only on the
 * first read. Each getter follows the same path: a cache hit returns at once; otherwise the value
 * is read from Value and stored. If that read throws, reload(e) decides between rethrowing and
 * retrying the getter. updatePropertiesCache brings the cached property list in line with the
 * beam's current properties. Incoming property-change messages become NameChanged and
 * ParameterChanged events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Facade.Devices
{
	public class DeviceBeamFacade : AbstractFacade<IGUIDeviceBeam>, IDeviceBeamFacade, IGUIDeviceBeam
	{

		public event FacadeChangedEvent<string> NameChanged;

		/// <summary>
		/// Is called when a parameter has been changed.
		/// </summary>
		public event FacadeParameterChangedEvent<object> ParameterChanged;

		/// <summary>
		/// Reading Name and BeamNumber here fills their cache entries, so later reads need no
		/// remote call.
		/// </summary>
		public DeviceBeamFacade(IGUIDeviceBeam beam)
			: base(beam)
		{
			// Load the Name and the beam number
			string name = Name;
			uint startDMXAddress = BeamNumber;
		}

		#region Implementation of AbstractFacade

		protected override string GUIFacadeID
		{
			get { return ID; }
		}

		/// <summary>
		/// Clearing both events drops every subscriber reference once the facade is disposed.
		/// </summary>
		protected override void DisposeHook()
		{
			base.DisposeHook();
			NameChanged = null;
			ParameterChanged = null;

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

				// On a cache miss the ID comes from the wrapped beam. If reload returns true the
				// getter calls itself again; if it returns false the exception is rethrown.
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
			// The cache is written before the remote call, so a read made during the call already
			// sees the new name. After a failure that reload accepts, the whole setter runs again.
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

		public uint BeamNumber
		{
			get
			{
				object value = this[@"BeamNumber"];
				// Only a stored uint counts as a cache hit; an entry of any other type falls
				// through to a remote read.
				if (null != value && value is uint)
				{
					return (uint) value;
				}

				try
				{
					return (uint) (this[@"BeamNumber"] = value = Value.BeamNumber);
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return BeamNumber;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Each facade is cast to IGUIDeviceProperty and copied into a new list, so the result is a
		/// snapshot that later cache updates do not change.
		/// </summary>
		ReadOnlyCollection<IGUIDeviceProperty> IGUIDeviceBeam.GUIProperties
		{
			get { return GUIProperties.Cast<IGUIDeviceProperty>().ToList().AsReadOnly(); }
		}

		public ReadOnlyCollection<IDevicePropertyFacade> GUIProperties
		{
			get
			{
				List<IDevicePropertyFacade> list = this[@"GUIProperties"] as List<IDevicePropertyFacade>;
				if (null != list)
				{
					return list.AsReadOnly();
				}

				// Each remote property is wrapped in a new DevicePropertyFacade. The mutable list
				// is what gets cached, while callers receive a read-only view over that same list.
				try
				{
					list = new List<IDevicePropertyFacade>();
					foreach (IGUIDeviceProperty property in Value.GUIProperties)
					{
						list.Add(new DevicePropertyFacade(property, null));
					}

					this[@"GUIProperties"] = list;
					return list.AsReadOnly();
				}
				catch (Exception e)
				{
					if (!reload(e)) throw;
					return GUIProperties;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}
		
		#endregion

		public override bool Equals(object obj)
		{
			if (obj is DeviceBeamFacade)
			{
				DeviceBeamFacade fac = (DeviceBeamFacade)obj;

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
		/// Does nothing until GUIProperties has filled the cache. New IDs are appended first, and
		/// then the list is walked backwards so RemoveAt never shifts an index not yet visited.
		/// Example: cached {A,B} and remote {B,C} give {A,B,C}, then {B,C}.
		/// </summary>
		public void updatePropertiesCache()
		{
			List<IDevicePropertyFacade> cachedProperties = this[@"GUIProperties"] as List<IDevicePropertyFacade>;
			if(null == cachedProperties) return;
			HashSet<string> refreshedProps = new HashSet<string>();
			foreach (IGUIDeviceProperty refreshedProp in Value.GUIProperties)
			{
				refreshedProps.Add(refreshedProp.ID);
				if (cachedProperties.All(c => ((IGUIDeviceProperty) c).ID != refreshedProp.ID))
					cachedProperties.Add(new DevicePropertyFacade(refreshedProp, null));
			}
			for (int i = cachedProperties.Count - 1; i >= 0; i--)
			{
				if (!refreshedProps.Contains(((IGUIDeviceProperty) cachedProperties[i]).ID))
					cachedProperties.RemoveAt(i);
			}
		}

		protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
		{
			base.OnPropertyChangedMessage(m);
			// Name is read through its getter after the base handler has run, and the event
			// carries that value.
			if (m.Name.Equals(@"Name"))
				OnNameChanged(Name);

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

		/// <summary>
		/// Example: Name "Spot" with beam number 3 gives "DBF: Spot-3", and an empty Name gives
		/// "DBF: 3".
		/// </summary>
		public override string ToString()
		{
			string str = @"DBF: ";
			if (string.IsNullOrEmpty(Name))
				str += BeamNumber;
			else
				str += Name + @"-" + BeamNumber;

			return str;
		}
	}
}
