/*
 * A top-level or child programmer row for one device, adding nothing to the shared row behaviour.
 */
using System.Collections.Generic;

namespace Lumos.GUI.Windows.Programmer {
	internal sealed class ProgrammerModelDeviceRow : ProgrammerModelRow {
		
		public ProgrammerModelDeviceRow(string id, string name, IEnumerable<string> entryIds) : base(id, name, entryIds) {}
	}
}
