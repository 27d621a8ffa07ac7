using System;
using System.Collections.Generic;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Scene.Preset;

namespace Lumos.GUI.Facade.Scene.Entry
{
	/// <summary>
	/// Every member follows one pattern: read the cached value by key, otherwise ask the wrapped
	/// entry. On failure reload(e) decides whether to rethrow or retry the same member, and
	/// reloadSuccess runs in every case.
	/// </summary>
	public class SceneEntryFacade : AbstractFacade<IGUISceneEntry>, ISceneEntryFacade
	{
		private static readonly ILumosLog log = LumosLogger.getInstance<SceneEntryFacade>();
		#region constructor

		public SceneEntryFacade(IGUISceneEntry entry)
			: base(entry)
		{ }

		#endregion

		#region IGUISceneEntry-members

		protected override string GUIFacadeID
		{
			get { return ID; }
		}

		/// <summary>
		/// get id for identification.
		/// </summary>
		public string ID
		{
			get
			{
				// A null cached value counts as missing, so a null ID is fetched again on each
				// read.
				var id = this["ID"] as string;
				if (id != null)
					return id;
				try
				{
					this["ID"] = id = Value.ID;
					return id;
				}
				catch (Exception e)
				{
					// The retry recurses into the getter itself; it stops only when the retry
					// succeeds or reload returns false.
					if (!reload(e))
						throw;
					return ID;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// get the type of the entry
		/// </summary>
		public ESceneEntryType Type
		{
			get
			{
				var type = this["Type"];
				// Checked by type, not by null, because an enum value cannot be tested with "as".
				if (type is ESceneEntryType)
					return (ESceneEntryType)type;
				try
				{
					this["Type"] = type = Value.Type;
					return (ESceneEntryType)type;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return Type;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// gets the <see cref="IGUIDeviceGroup"/> of this entry, if there is one assigned.
		/// This is always the case for type <see cref="ESceneEntryType.Device"/> and Type <see cref="ESceneEntryType.Attribute"/>.
		/// </summary>
		public IGUIDeviceGroup GUIDeviceGroup
		{
			get
			{
				var group = this["GUIDeviceGroup"] as IGUIDeviceGroup;
				
				if (group != null)
					return group;

				try
				{
					// The group is resolved through the session by ID rather than taken straight
					// from the entry, so the cached group is the session's instance.
					var id = ((IGUIDeviceOrGroup)Value.GUIDeviceGroup).ID;
					group = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(id);

					this["GUIDeviceGroup"] = group;
					return group;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIDeviceGroup;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Gets the Property this Entry is assigned to. This property is in the <see cref="GUIDeviceGroup"/> this Entry is assigned to.
		/// This is always the case for type <see cref="ESceneEntryType.Attribute"/>
		/// </summary>
		public IGUIDeviceProperty GUIDeviceProperty
		{
			get
			{
				var prop = this["GUIDeviceProperty"] as IGUIDeviceProperty;
				if (prop != null)
					return prop;

				try
				{
					var id = Value.GUIDeviceProperty.ID;
					// Depends on GUIDeviceGroup, so a missing group fails here and goes through
					// the reload path.
					prop = GUIDeviceGroup.GUIProperties.FirstOrDefault(c => c.ID.Equals(id));
					if (prop == null)
						throw new ArgumentNullException("prop", string.Format("There is no Property with the ID: {0} in this DeviceGroup", id));

					this["GUIDeviceProperty"] = prop;
					return prop;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIDeviceProperty;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Gets the Value assigned to this Entry.
		/// This is always the case for type <see cref="ESceneEntryType.Attribute"/>
		/// </summary>
		public IGUIPropertyValue GUIPropertyValue
		{
			get
			{
				// Never cached; every read asks the entry.
				try
				{
					return Value.GUIPropertyValue;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIPropertyValue;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Gets the PresetType of this <see cref="ESceneEntryType"/>.
		/// Only valid for type <see cref="ESceneEntryType.Preset"/>
		/// </summary>
		public EPresetType? GUIPresetType
		{
			get
			{
				var type = this["GUIPresetType"];
				// Only a non-null result gets cached, because a null nullable stored by key does
				// not pass the "is" test.
				if (type is EPresetType)
					return (EPresetType)type;
				try
				{
					var pType = Value.GUIPresetType;
					this["GUIPresetType"] = pType;
					return pType;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIPresetType;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Gets/Sets the Delay of this <see cref="IGUISceneEntry"/> that is applied to Preset and Attribute entries
		/// </summary>
		public NumericFannedValue GUIDelay
		{
			get
			{
				var delay = this["GUIDelay"] as NumericFannedValue;
				if (delay != null)
					return delay;
				try
				{
					this["GUIDelay"] = delay = Value.GUIDelay;
					return delay;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIDelay;
				}
				finally
				{
					reloadSuccess();
				}
			}

			set
			{
				try
				{
					// The setter refreshes the cached "GUIDelay" from the entry after assigning it.
					Value.GUIDelay = value;
					this["GUIDelay"] = Value.GUIDelay;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					GUIDelay = value;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Gets the Delay per device of this <see cref="IGUISceneEntry"/> that is applied to Preset and Attribute entries, if they are part of a <see cref="IDeviceGroupFacade"/>
		/// </summary>
		public IReadOnlyDictionary<string, long> GUIDeviceDelay
		{
			get
			{
				var delay = this["GUIDeviceDelay"] as IReadOnlyDictionary<string, long>;
				if (delay != null)
					return delay;

				try
				{
					this["GUIDeviceDelay"] = delay = Value.GUIDeviceDelay;
					return delay;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIDeviceDelay;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Sets the delay for an character in this GUIEntry
		/// </summary>
		/// <param name="deviceID">The ID of the Device that is structure change.</param>
		/// <param name="delay">The new delay value. If  <code>null</code> the character's delay value is removed from the entry. Negative values will be set to 0.</param>
		/// <returns><code>true</code> if the value has changed, <code>false</code> else.</returns>
		public bool SetDeviceDelay(string deviceID, long? delay)
		{
			try
			{
				// Passed through unchanged; clamping and removal happen in the entry. Not retried
				// when reload returns false.
				return Value.SetDeviceDelay(deviceID, delay);
			}
			catch (Exception e)
			{
				if (!reload(e))
					throw;
				return SetDeviceDelay(deviceID, delay);
			}
			finally
			{
				reloadSuccess();
			}
		}

		/// <summary>
		/// Gets/Sets the Fade of this <see cref="IGUISceneEntry"/> that is applied to Preset and Attribute
		/// </summary>
		public NumericFannedValue GUIFade
		{
			get
			{
				var fade = this["GUIFade"] as NumericFannedValue;
				if (fade != null)
					return fade;
				try
				{
					this["GUIFade"] = fade = Value.GUIFade;
					return fade;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIFade;
				}
				finally
				{
					reloadSuccess();
				}
			}

			set
			{
				try
				{
					// As with GUIDelay, the cached "GUIFade" is refreshed from the entry here.
					Value.GUIFade = value;
					this["GUIFade"] = Value.GUIFade;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					GUIFade = value;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Gets the Fade per device of this <see cref="IGUISceneEntry"/> that is applied to Preset and Attribute, if they are part of a <see cref="IDeviceGroupFacade"/>
		/// </summary>
		public IReadOnlyDictionary<string, long> GUIDeviceFade
		{
			get
			{
				var fade = this["GUIDeviceFade"] as IReadOnlyDictionary<string, long>;
				if (fade != null)
					return fade;

				try
				{
					this["GUIDeviceFade"] = fade = Value.GUIDeviceFade;
					return fade;
				}
				catch (Exception e)
				{
					if (!reload(e))
						throw;
					return GUIDeviceFade;
				}
				finally
				{
					reloadSuccess();
				}
			}
		}

		/// <summary>
		/// Sets the fade for an character in this GUIEntry
		/// </summary>
		/// <param name="deviceID">The ID of the Device that is structure change.</param>
		/// <param name="fade">The new fade value. If  <code>null</code> the character's fade value is removed from the entry. Negative values will be set to 0.</param>
		/// <returns><code>true</code> if the value has changed, <code>false</code> else.</returns>
		public bool SetDeviceFade(string deviceID, long? fade)
		{
			try
			{
				return Value.SetDeviceFade(deviceID, fade);
			}
			catch (Exception e)
			{
				if (!reload(e))
					throw;
				return SetDeviceFade(deviceID, fade);
			}
			finally
			{
				reloadSuccess();
			}
		}

		#endregion
	}
}
