/*
 * A row for a group that owns its child device rows and forwards update-cycle, column-removal and
 * ID-removal calls to each child, so a group and its devices are maintained together. The children
 * are copied into its own list when it is constructed, and no member changes that list afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lumos.GUI.Windows.Programmer {

	internal sealed class ProgrammerModelGroupRow : ProgrammerModelRow {
		
		private readonly List<ProgrammerModelDeviceRow> _devices;
		
		public ProgrammerModelGroupRow(string id, string name, IEnumerable<string> entryIds, IEnumerable<ProgrammerModelDeviceRow> devices) : base(id, name, entryIds) {
			this._devices = devices.ToList();
		}
		
		public ReadOnlyCollection<ProgrammerModelDeviceRow> Devices {
			get {
				return this._devices.AsReadOnly();
			}
		}
		
		/// <summary>
		/// Only the setter is overridden, so opening or closing a cycle on the group does the same
		/// on every child.
		/// </summary>
		public override bool UpdateCycle {
			set {
				base.UpdateCycle = value;
				foreach (ProgrammerModelDeviceRow deviceRow in this.Devices) deviceRow.UpdateCycle = value;
			}
		}
		
		public override void RemoveAllColumnValues(string columnName) {
			base.RemoveAllColumnValues(columnName);
			foreach (ProgrammerModelDeviceRow deviceRow in this.Devices) deviceRow.RemoveAllColumnValues(columnName);
		}

		public override void RemoveAllGroupOrDeviceValues(string groupOrDeviceID) {
			base.RemoveAllGroupOrDeviceValues(groupOrDeviceID);
			foreach (ProgrammerModelDeviceRow deviceRow in this.Devices) deviceRow.RemoveAllGroupOrDeviceValues(groupOrDeviceID);
		}
	}
}
