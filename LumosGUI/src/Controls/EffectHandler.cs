/*
 * Fills the "Effects" view of the property grid with the attachable effect states that the kernel
 * reports for the programmer session. It groups those states by device group and then by root
 * property, and creates a PropertyEffectDrawHandler for each property. Each handler's rows go
 * under a group category and a "Beam N" subcategory. The resulting PropertyBags are cached by
 * device property ID, and the refresh and lookup methods work only from that cache. While
 * fillPropertyGrid runs, the refreshing flag makes both refresh methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.PropertyGrid;
using Lumos.GUI.Controls.PropertyGrid.DrawHandler;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.Devices;
using LumosLIB.Tools;
using log4net;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;

namespace Lumos.GUI.Controls {
	public class EffectHandler : AbstractGridContentDrawHandler, IPropertyGridHandler, IDisposable {
		private readonly IDeviceGroupFacade deviceGroup;
		/// <summary>
		/// Keyed by device property ID, sub-properties included; rebuilt on every fill.
		/// </summary>
		private readonly Dictionary<string, PropertyBag> properties = new Dictionary<string, PropertyBag>();
		/// <summary>
		/// Group categories keyed by group ID and beam subcategories keyed by beam ID, so each
		/// category is appended only once per fill.
		/// </summary>
		private readonly Dictionary<string, VisualHint.SmartPropertyGrid.PropertyEnumerator> groupRoot = new Dictionary<string, VisualHint.SmartPropertyGrid.PropertyEnumerator>();
		private readonly Dictionary<string, VisualHint.SmartPropertyGrid.PropertyEnumerator> beamRoot = new Dictionary<string, VisualHint.SmartPropertyGrid.PropertyEnumerator>();

		public EffectHandler(LumosPropertyGrid grid, IDeviceGroupFacade deviceGroup) : base(grid) {
			this.deviceGroup = deviceGroup;
			this.ViewMode = "Effects";
		}

		#region Properties

		public IDeviceGroupFacade DeviceGroup {
			get { return deviceGroup; }
		}
		#endregion Properties

		/// <summary>
		/// This handler offers no alternative view modes, and setViewMode always refuses a change.
		/// </summary>
		public IEnumerable<string> ViewModes {
			get {
				return Enumerable.Empty<string>();
			}
		}

		public bool setViewMode(string mode) {
			return false;
		}

		VisualHint.SmartPropertyGrid.PropertyEnumerator _root;

		bool refreshing = false;

		/// <summary>
		/// Each read runs a remote kernel command; when no device group is set it passes null as
		/// the device ID list, and when disconnected it returns an empty list.
		/// </summary>
		private IList<org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachableState> State {
			get {
				if (ConnectionManager.getInstance().Connected) {
					var session = ConnectionManager.getInstance().GuiSession;
					var sessionCommand = session.getCommandInstance("Kernel", "getAttachableState");
					return (IList<org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachableState>)sessionCommand.execute(ConnectionManager.getInstance().ProgrammerSession.Name, deviceGroup != null ? deviceGroup.GUIDevices.Select(c => c.ID).ToArray() : null);
				} else {
					return new List<org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachableState>();
				}
			}
		}

		public void fillPropertyGrid(CancellationToken token, VisualHint.SmartPropertyGrid.PropertyEnumerator root) {
			try {
				// Set inside the try so the finally clears it even after an early return or
				// cancellation.
				refreshing = true;
				_root = root;
				root.Property.DisplayName = "Effects";

				if (!ConnectionManager.getInstance().Connected) return;
				var session = ConnectionManager.getInstance().GuiSession;
				var groupDescriptorCommand = session.getCommandInstance("Kernel", "getGroupDescriptor");
				var beamCache = new Dictionary<string, DeviceGroupDescriptor>();
				// Caches are cleared before rebuilding so that entries from a previous fill cannot
				// survive.
				properties.Clear();
				beamRoot.Clear();
				groupRoot.Clear();

				ClearHandlers();

				var state = State;

				if (state.Count == 0) return;

				// States whose group ID does not resolve to a device group are dropped, and the
				// remaining groups are shown sorted by name.
				var groups = state.GroupBy(c => c.DeviceGroup).Select(c => new {
					Group = session.GetDeviceGroupByID(c.Key),
					Props = c
				}).Where(c => c.Group != null).OrderBy(c => c.Group.Name);
				foreach (var g in groups) {
					if (token.IsCancellationRequested) return;
					// caches properties
					Dictionary<string, IGrouping<string, org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachableState>> styles = g.Props.GroupBy(c => c.RootDeviceProperty).ToDictionary(c => c.Key);

					// Maps each root property ID to the group's GUI property facade; IDs without a
					// facade are filtered out by NotNull.
					var props = LumosTools.NotNull(styles.Select(c => g.Group.GUIProperties.FirstOrDefault(d => d.ID.Equals(c.Key)))).OrderBy(c => c.Name);

					foreach (var propFacade in props) {
						if (token.IsCancellationRequested) return;
						DeviceGroupDescriptor p;
						// The descriptor is fetched once per group per fill and not once per
						// property.
						if (!beamCache.TryGetValue(g.Group.ID, out p)) {
							p = (DeviceGroupDescriptor)groupDescriptorCommand.execute(g.Group.ID, false);
							beamCache[p.ID] = p;
						}
						var descr = p.Properties.FirstOrDefault(c => c.ID.Equals(propFacade.ID));
						
						var handler = getDrawHandler(descr, propFacade) as PropertyEffectDrawHandler;
						// getDrawHandler always builds a PropertyEffectDrawHandler, so this check
						// only guards the cast.
						if (handler == null) continue;
						// The handler receives every device property ID from all states under this
						// root property.
						handler.DevicePropertyIDs = styles[descr.ID].SelectMany(c => c.DeviceProperties).ToHashSet();
						AddHandler(handler);
						// The group category is created only when its first beam subcategory is
						// needed.
						if (!beamRoot.ContainsKey(descr.ParentBeam.ID)) {
							if (!groupRoot.ContainsKey(g.Group.ID)) groupRoot[g.Group.ID] = grid.AppendRootCategory(GridIDGenerator.generateID(g.Group.ID), g.Group.Name);
							beamRoot[descr.ParentBeam.ID] = grid.AppendSubCategory(groupRoot[g.Group.ID], GridIDGenerator.generateID(descr.ParentBeam.ID), "Beam " + descr.ParentBeam.BeamNumber);
						}
						List<PropertyBag> subprops;
						// drawProperty appends rows under the beam category and returns the new
						// grid ID, along with bags for any sub-properties.
						var property = new PropertyBag(handler, descr, propFacade, handler.drawProperty(beamRoot[descr.ParentBeam.ID], out subprops));
						var found = grid.FindProperty(property.Property);
						// cache properties
						properties[descr.ID] = property;
						// Sub-property bags are cached under their own IDs so refreshes for them
						// are found; a repeated ID overwrites the earlier bag.
						foreach (var p2 in subprops)
							properties[p2.Deviceproperty.ID] = p2;
					}
				}
			} finally {
				refreshing = false;
			}
		}

		public void refreshPropertyGrid(CancellationToken token, params string[] reasons) {
			// Every cached property is refreshed, and each one calls grid.Refresh.
			if (refreshing) return;
			foreach (var p in properties.Keys) {
				if (token.IsCancellationRequested) return;
				refreshDeviceProperty(p);
			}
		}

		/// <summary>
		/// A cached ID is refreshed in place; an uncached ID that appears in the current state
		/// returns RefreshRebuild because the grid has no row for it; cancellation yields Rebuild;
		/// everything else yields Ok.
		/// </summary>
		public ERefresh refreshProperty(CancellationToken token, string propertyId) {
			if (!refreshing) {
				if (properties.ContainsKey(propertyId)) {
					refreshDeviceProperty(propertyId);
				} else {
					var state = State;
					if (state.SelectMany(c => c.DeviceProperties).Contains(propertyId) && !token.IsCancellationRequested) {
						return ERefresh.RefreshRebuild;
					}
				}
			}
			return token.IsCancellationRequested ? ERefresh.Rebuild : ERefresh.Ok;
		}

		public void refreshInputContextMenu(PropertyGridContextMenu menu, CancelEventArgs args) {
			//Do nothing
		}

		private IPropertyDrawHandler getDrawHandler(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade) {
			return new PropertyEffectDrawHandler(prop, propFacade, grid);
		}

		public IDevicePropertyFacade getDeviceProperty(int propEnumID) {
			// SingleOrDefault throws if two cached bags share one grid ID.
			var bag = properties.Values.SingleOrDefault(c => c.Property == propEnumID);
			if (bag != null) return bag.DevicepropertyFacade;
			return null;
		}

		public Lumos.GUI.Facade.PropertyValue.IPropertyAttachableFacade getDevicePropertyEffect(IDevicePropertyFacade facade, int propEnumID) {
			if (facade == null) {
				throw new NullReferenceException();
			}
			// Interface-typed == compares references, so only the exact facade instance stored in
			// a bag matches.
			var bag = properties.Values.SingleOrDefault(c => c.DevicepropertyFacade == facade);
			if (bag != null) return (bag.Handler as AbstractPropertyDrawHandler).GetAttachableByGridID(propEnumID);
			return null;
		}

		// Refresh funcs

		private void refreshDeviceProperty(string propID) {
			// While the grid has focus the refresh is skipped entirely, leaving the row unchanged.
			if (grid.Focused) return;
			if (!properties.ContainsKey(propID)) return;
			var bag = properties[propID];
			var prop = grid.FindProperty(bag.Property);
			if (prop != null) {
				if (bag.Handler != null) bag.Handler.propertyChanged(prop);
			}
			// Repaints even when the grid no longer contains the cached row.
			grid.Refresh();
		}

		public override void Dispose() {
			base.Dispose();
			// Caches are emptied after base disposal so that no grid enumerators remain
			// referenced.
			properties.Clear();
			beamRoot.Clear();
			groupRoot.Clear();
		}
	}
}
