/*
 * Keeps a table of columns, top-level device rows and group rows in step with a snapshot of kernel
 * group states, and raises add and remove events as the table changes. UpdateModel holds a lock on
 * the model for the whole pass. It drops columns and rows that are absent from the snapshot and
 * opens an update cycle on the rows that survive. It then creates missing columns and rows, writes
 * fresh cell values, and closes the cycle so that cells not rewritten are cleared. Creation must
 * come before filling, because the fill methods look up columns and rows without null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.GUI.UICustomization;

namespace Lumos.GUI.Windows.Programmer {
	internal sealed class ProgrammerModel {
		/// <summary>
		/// These events are raised synchronously from inside UpdateModel while the model's lock is
		/// held, and handlers receive the affected column or row plus this model.
		/// </summary>
		public event ColumnEventHandler ColumnAdded;
		public event ColumnEventHandler ColumnRemoved;
		public event RowEventHandler GroupRowAdded;
		public event RowEventHandler GroupRowRemoved;
		public event RowEventHandler DeviceRowAdded;
		public event RowEventHandler DeviceRowRemoved;
		private const bool ENABLE_EVENTS = true;
		/// <summary>
		/// kernelModel is enumerated several times, so a lazy sequence must yield the same states
		/// on each pass.
		/// </summary>
		public void UpdateModel(IEnumerable<GroupState> kernelModel) {
			lock (this) {
				// The loops run backwards because the Remove methods take items out of the list
				// being indexed. A column survives only if some state in the snapshot, temporary
				// or not, has that property name.
				for (int i = this.columns.Count - 1; i >= 0; i--) {
					ProgrammerModelColumn col = this.columns[i];
					if (!kernelModel.Any(d => d.PropertyName.Equals(col.Name))) {
						this.RemoveColumn(col);
					}
				}
				for (int j = this.deviceRows.Count - 1; j >= 0; j--) {
					ProgrammerModelDeviceRow deviceRow = this.deviceRows[j];
					// A top-level device row survives only if a temporary group holds a device
					// state with its ID. Setting UpdateCycle records the row's current cell keys
					// so that unrewritten ones can be swept later.
					if (kernelModel.Where(c => c.Temporary).SelectMany(c => c.DeviceStates).Any(c => c.ID.Equals(deviceRow.ID))) {
						deviceRow.UpdateCycle = true;
					} else {
						this.RemoveDeviceRow(deviceRow);
					}
				}
				for (int k = this.groupRows.Count - 1; k >= 0; k--) {
					ProgrammerModelGroupRow groupRow = this.groupRows[k];
					// Group rows match against every state ID, temporary ones included, and the
					// override also opens the cycle on the group's child rows.
					if (kernelModel.Any(c => c.ID.Equals(groupRow.ID))) {
						groupRow.UpdateCycle = true;
					} else {
						this.RemoveGroupRow(groupRow);
					}
				}
				// Device states are grouped by device ID across all temporary groups, so two
				// states with ID "d1" in different groups give one row whose entry IDs come from
				// both.
				foreach (IGrouping<string, DeviceState> deviceStates in (from c in kernelModel.Where(c => c.Temporary).SelectMany(c => c.DeviceStates) group c by c.ID)) {
					this.CreateDeviceModel(deviceStates);
				}
				foreach (IGrouping<string, GroupState> groupStates in (from c in kernelModel where !c.Temporary group c by c.ID)) {
					this.CreateGroupModel(groupStates);
				}
				// Device fills run before group fills, so a cell written by both ends up holding
				// the value written by FillGroupModel.
				foreach (DeviceState deviceState in kernelModel.Where(c => c.Temporary).SelectMany(c => c.DeviceStates)) {
					this.FillDeviceModel(deviceState);
				}
				foreach (GroupState groupState in kernelModel.Where(c => !c.Temporary)) {
					this.FillGroupModel(groupState);
				}
				// Closing the cycle deletes every cell not written since it opened. Rows created
				// in this pass never opened a cycle, so nothing is removed from them.
				foreach (ProgrammerModelRow deviceRow2 in this.deviceRows) {
					deviceRow2.UpdateCycle = false;
				}
				foreach (ProgrammerModelRow groupRow2 in this.groupRows) {
					groupRow2.UpdateCycle = false;
				}
			}
		}
		/// <summary>
		/// Adds a column for each property seen, then adds a row for the device ID if none exists.
		/// The new row is named after the first state and carries every state's entry ID. An
		/// existing row keeps its name and entry IDs.
		/// </summary>
		private void CreateDeviceModel(IGrouping<string, DeviceState> states) {
			foreach (DeviceState state in states) {
				ProgrammerModelColumn column = this.GetColumn(state.PropertyName);
				if (column == null) {
					column = new ProgrammerModelColumn(state.PropertyName);
					this.AddColumn(column);
				}
			}
			ProgrammerModelDeviceRow deviceRow = this.GetDeviceRow(states.Key);
			if (deviceRow == null) {
				deviceRow = new ProgrammerModelDeviceRow(states.Key, states.First().Name, from e in states
				select e.EntryID);
				this.AddDeviceRow(deviceRow);
			}
		}
		/// <summary>
		/// Child device rows are built from all device states of the grouped states, grouped by
		/// device ID. They belong only to the group row, are not in the model's device list, and
		/// raise no DeviceRowAdded. They are built only when the group row is new.
		/// </summary>
		private void CreateGroupModel(IGrouping<string, GroupState> states) {
			foreach (GroupState state in states) {
				ProgrammerModelColumn column = this.GetColumn(state.PropertyName);
				if (column == null) {
					column = new ProgrammerModelColumn(state.PropertyName);
					this.AddColumn(column);
				}
			}
			ProgrammerModelGroupRow groupRow = this.GetGroupRow(states.Key);
			if (groupRow == null) {
				List<ProgrammerModelDeviceRow> deviceRows = new List<ProgrammerModelDeviceRow>();
				foreach (IGrouping<string, DeviceState> deviceStates in from c in states.SelectMany(e => e.DeviceStates) group c by c.ID) {
					ProgrammerModelDeviceRow deviceRow = new ProgrammerModelDeviceRow(deviceStates.Key, deviceStates.First().Name, from c in deviceStates
					select c.EntryID);
					deviceRows.Add(deviceRow);
				}
				groupRow = new ProgrammerModelGroupRow(states.Key, states.First().Name, from e in states
				select e.EntryID, deviceRows);
				this.AddGroupRow(groupRow);
			}
		}
		/// <summary>
		/// Writes the group's own cell as NORMAL, with the group ID in both ID positions. Each
		/// owned child's state then goes into the child row as GROUP_OWNED, and it is copied as
		/// FOREIGN_GROUP_OWNED into any top-level row with the same device ID.
		/// </summary>
		private void FillGroupModel(GroupState state) {
			ProgrammerModelColumn column = this.GetColumn(state.PropertyName);
			ProgrammerModelGroupRow groupRow = this.GetGroupRow(state.ID);
			ProgrammerModelValue value = new ProgrammerModelValue(state.Value, state.ID, state.ID, state.Name, state.EntryID, ProgrammerModelValue.EValueType.NORMAL, state.Saved, _mapper.GetMapping(state.PropertyType));
			value.FromPreset = state.FromPreset;
			groupRow[column.Name] = value;
			foreach (ProgrammerModelDeviceRow deviceRow in groupRow.Devices) {
				DeviceState deviceState = state[deviceRow.ID];
				// The type test skips children for which the group has no state, and the name
				// check keeps only states whose GroupName is this group's name.
				if (deviceState is DeviceState && object.Equals(deviceState.GroupName, state.Name)) {
					value = new ProgrammerModelValue(deviceState.Value, deviceState.ID, deviceState.GroupID, deviceState.GroupName, deviceState.EntryID, ProgrammerModelValue.EValueType.GROUP_OWNED, deviceState.Saved, _mapper.GetMapping(deviceState.PropertyType));
					value.FromPreset = deviceState.FromPreset;
					deviceRow[column.Name] = value;
					foreach (ProgrammerModelDeviceRow _deviceRow in this.DeviceRows) {
						if (_deviceRow.ID.Equals(deviceRow.ID)) {
							value = new ProgrammerModelValue(deviceState.Value, deviceState.ID, deviceState.GroupID, deviceState.GroupName, deviceState.EntryID, ProgrammerModelValue.EValueType.FOREIGN_GROUP_OWNED, deviceState.Saved, _mapper.GetMapping(deviceState.PropertyType));
							value.FromPreset = deviceState.FromPreset;
							_deviceRow[column.Name] = value;
						}
					}
				}
			}
		}
		/// <summary>
		/// Writes the state as NORMAL into its top-level row, then mirrors it as
		/// FOREIGN_GROUP_OWNED into every group's child row with the same device ID.
		/// </summary>
		private void FillDeviceModel(DeviceState state) {
			ProgrammerModelColumn column = this.GetColumn(state.PropertyName);
			ProgrammerModelDeviceRow deviceRow = this.GetDeviceRow(state.ID);
			ProgrammerModelValue value = new ProgrammerModelValue(state.Value, state.ID, state.GroupID, state.GroupName, state.EntryID, ProgrammerModelValue.EValueType.NORMAL, state.Saved, _mapper.GetMapping(state.PropertyType));
			value.FromPreset = state.FromPreset;
			deviceRow[column.Name] = value;
			foreach (ProgrammerModelGroupRow groupRow in this.GroupRows) {
				foreach (ProgrammerModelDeviceRow _deviceRow in groupRow.Devices) {
					if (_deviceRow.ID.Equals(state.ID)) {
						value = new ProgrammerModelValue(state.Value, state.ID, state.GroupID, state.GroupName, state.EntryID, ProgrammerModelValue.EValueType.FOREIGN_GROUP_OWNED, state.Saved, _mapper.GetMapping(state.PropertyType));
						value.FromPreset = state.FromPreset;
						_deviceRow[column.Name] = value;
					}
				}
			}
		}
		/// <summary>
		/// The lock covers only the getter; the returned wrapper still reflects later changes to
		/// the underlying list.
		/// </summary>
		public ReadOnlyCollection<ProgrammerModelColumn> Columns {
			get {
				lock (this) {
					return this.columns.AsReadOnly();
				}
			}
		}
		public ReadOnlyCollection<ProgrammerModelDeviceRow> DeviceRows {
			get {
				lock (this) {
					return this.deviceRows.AsReadOnly();
				}
			}
		}
		public ReadOnlyCollection<ProgrammerModelGroupRow> GroupRows {
			get {
				lock (this) {
					return this.groupRows.AsReadOnly();
				}
			}
		}
		private readonly List<ProgrammerModelColumn> columns = new List<ProgrammerModelColumn>();
		private readonly List<ProgrammerModelDeviceRow> deviceRows = new List<ProgrammerModelDeviceRow>();
		private readonly List<ProgrammerModelGroupRow> groupRows = new List<ProgrammerModelGroupRow>();
		/// <summary>
		/// Names must be unique, and a duplicate throws ArgumentException; UpdateModel avoids this
		/// by calling GetColumn first.
		/// </summary>
		private void AddColumn(ProgrammerModelColumn column) {
			if (this.GetColumn(column.Name) != null) {
				throw new ArgumentException("A Column with the same name already exists in the Model", "column");
			}
			this.columns.Add(column);
			this.OnColumnAdded(column);
		}
		/// <summary>
		/// Acts only if the column was present. It clears the column's cells in all rows, including
		/// group children through the override, without raising ColumnValueChanged.
		/// </summary>
		private void RemoveColumn(ProgrammerModelColumn column) {
			if (this.columns.Remove(column)) {
				foreach (ProgrammerModelDeviceRow deviceRow in this.DeviceRows) deviceRow.RemoveAllColumnValues(column.Name);
				foreach (ProgrammerModelGroupRow groupRow in this.GroupRows) groupRow.RemoveAllColumnValues(column.Name);
				this.OnColumnRemoved(column);
			}
		}
		private void AddDeviceRow(ProgrammerModelDeviceRow deviceRow) {
			if (this.GetDeviceRow(deviceRow.ID) != null) {
				throw new ArgumentException("A DeviceRow with the same ID already exists in the Model", "deviceRow");
			}
			this.deviceRows.Add(deviceRow);
			this.OnDeviceRowAdded(deviceRow);
		}
		/// <summary>
		/// Strips any cell whose value's GroupOrDeviceID equals the removed row's ID from the
		/// remaining rows and group children. RemoveGroupRow does the same with the group ID.
		/// </summary>
		private void RemoveDeviceRow(ProgrammerModelDeviceRow deviceRow) {
			if (this.deviceRows.Remove(deviceRow)) {
				foreach (ProgrammerModelDeviceRow _deviceRow in this.DeviceRows)
					_deviceRow.RemoveAllGroupOrDeviceValues(deviceRow.ID);
				foreach (ProgrammerModelGroupRow groupRow in this.GroupRows) groupRow.RemoveAllGroupOrDeviceValues(deviceRow.ID);
				this.OnDeviceRowRemoved(deviceRow);
			}
		}
		private void AddGroupRow(ProgrammerModelGroupRow groupRow) {
			if (this.GetGroupRow(groupRow.ID) != null) {
				throw new ArgumentException("A GroupRow with the same ID already exists in the Model", "groupRow");
			}
			this.groupRows.Add(groupRow);
			this.OnGroupRowAdded(groupRow);
		}
		private void RemoveGroupRow(ProgrammerModelGroupRow groupRow) {
			if (this.groupRows.Remove(groupRow)) {
				foreach (ProgrammerModelDeviceRow deviceRow in this.DeviceRows) deviceRow.RemoveAllGroupOrDeviceValues(groupRow.ID);
				foreach (ProgrammerModelGroupRow _groupRow in this.GroupRows) _groupRow.RemoveAllGroupOrDeviceValues(groupRow.ID);
				this.OnGroupRowRemoved(groupRow);
			}
		}
		private void OnColumnAdded(ProgrammerModelColumn column) {
			if (this.ColumnAdded != null) this.ColumnAdded(column, this);
		}
		private void OnColumnRemoved(ProgrammerModelColumn column) {
			if (this.ColumnRemoved != null) this.ColumnRemoved(column, this);
		}
		private void OnDeviceRowAdded(ProgrammerModelDeviceRow deviceRow) {
			if (this.DeviceRowAdded != null) this.DeviceRowAdded(deviceRow, this);
		}
		private void OnDeviceRowRemoved(ProgrammerModelDeviceRow deviceRow) {
			if (this.DeviceRowRemoved != null) this.DeviceRowRemoved(deviceRow, this);
		}
		private void OnGroupRowAdded(ProgrammerModelGroupRow groupRow) {
			if (this.GroupRowAdded != null) this.GroupRowAdded(groupRow, this);
		}
		private void OnGroupRowRemoved(ProgrammerModelGroupRow groupRow) {
			if (this.GroupRowRemoved != null) this.GroupRowRemoved(groupRow, this);
		}
		/// <summary>
		/// These lookups are linear scans with ordinal, case-sensitive matching, and they return
		/// null when nothing matches.
		/// </summary>
		private ProgrammerModelColumn GetColumn(string name) {
			return this.Columns.FirstOrDefault(c => c.Name.Equals(name));
		}
		private ProgrammerModelDeviceRow GetDeviceRow(string deviceId) {
			return this.DeviceRows.FirstOrDefault(r => r.ID.Equals(deviceId));
		}
		private ProgrammerModelGroupRow GetGroupRow(string groupId) {
			return this.GroupRows.FirstOrDefault(g => g.ID.Equals(groupId));
		}
		/// <summary>
		/// A single default mapper, shared by all models, supplies the mapping passed with every
		/// value written here.
		/// </summary>
		private static readonly PropertyTypeMapper _mapper = PropertyTypeMapper.CreateDefault();
	}
}
