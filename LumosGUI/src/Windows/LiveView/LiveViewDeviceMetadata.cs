using System;
using System.Collections.Generic;

namespace Lumos.GUI.Windows.LiveView
{
	/// <summary>
	/// EventArgs for AliasAdded and AliasRemoved.
	/// </summary>
	public class LiveViewMetadataEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the alias ID string that was added or removed, typed as object.
		/// </summary>
		public readonly object Data;
		public LiveViewMetadataEventArgs(object data)
		{
			Data = data;
		}
	}

	/// <summary>
	/// Tracks the alias IDs attached to one device and raises events when that set changes.
	/// </summary>
	public class LiveViewDeviceMetadata
	{
		/// <summary>
		/// Represents the ID of the device this metadata is associated with.
		/// </summary>
		public readonly string DeviceID;

		/// <summary>
		/// Fires when an alias is added to this device.
		/// </summary>
		public event EventHandler<LiveViewMetadataEventArgs> AliasAdded;
		/// <summary>
		/// Fires when an alias is removed from this device.
		/// </summary>
		public event EventHandler<LiveViewMetadataEventArgs> AliasRemoved;

		/// <summary>
		/// List of alias IDs. 
		/// </summary>
		private readonly List<string> _aliases = new List<string>();

		/// <summary>
		/// Creates a new LiveViewDeviceMetadata with the passed ID.
		/// </summary>
		/// <param name="deviceId"></param>
		public LiveViewDeviceMetadata(string deviceId)
		{
			DeviceID = deviceId;
		}

		/// <summary>
		/// Gets a read-only collection of all alias IDs.
		/// </summary>
		public System.Collections.Generic.ICollection<string> Aliases
		{
			// Each call wraps the live list, so the view reflects later adds and removes but
			// cannot change them.
			get { return _aliases.AsReadOnly(); }
		}

		/// <summary>
		/// Adds an alias to this device.
		/// </summary>
		/// <param name="id">ID of the alias to add.</param>
		public void AddAlias(string id)
		{
			// Empty IDs are rejected the same way as null, both as ArgumentNullException.
			if (String.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			// Adding an existing alias is a silent no-op, so no duplicate entry and no AliasAdded
			// event.
			if (_aliases.Contains(id)) return;

			_aliases.Add(id);
			// The event fires only after the list already contains the new ID, so handlers see the
			// updated Aliases.
			if (AliasAdded != null) AliasAdded(this, new LiveViewMetadataEventArgs(id));
		}
		/// <summary>
		/// Removes an alias from this device.
		/// </summary>
		/// <param name="id">ID of the alias to remove.</param>
		public void RemoveAlias(string id)
		{
			if (String.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			
			// The event is raised only when something was actually removed; removing an unknown ID
			// does nothing.
			if (_aliases.Remove(id))
			{
				if (AliasRemoved != null) AliasRemoved(this, new LiveViewMetadataEventArgs(id));
			}
		}
	}

	/// <summary>
	/// Only carries the group ID; unlike devices it has no aliases or change events.
	/// </summary>
	public class LiveViewDeviceGroupMetadata
	{
		/// <summary>
		/// Represents the ID of the device group this metadata is associated with.
		/// </summary>
		public readonly string DeviceGroupID;

		/// <summary>
		/// Creates a new LiveViewDeviceGroupMetadata with the passed ID.
		/// </summary>
		/// <param name="deviceGroupId"></param>
		public LiveViewDeviceGroupMetadata(string deviceGroupId)
		{
			DeviceGroupID = deviceGroupId;
		}
	}
}
