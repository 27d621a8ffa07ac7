/*
 * Fills and refreshes a property grid for one device group. fillPropertyGrid asks the kernel,
 * through the connection session, for the group's descriptor. It picks a draw handler for each
 * property according to the current view mode and places the properties under one root category
 * per beam. Each drawn property, plus any embedded ones, is recorded in a dictionary keyed by
 * property ID. The refresh methods look entries up in that dictionary, reset conflict-coloured
 * backgrounds to white around the property, and then let its handler update. Lookups and refreshes
 * find nothing until fillPropertyGrid has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.ComponentModel;

using LumosLIB.Tools;
using VisualHint.SmartPropertyGrid;

using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Command;
using Lumos.GUI.Controls.PropertyGrid.DrawHandler;
using Lumos.GUI.Controls.PropertyGrid;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.PropertyValue;

namespace Lumos.GUI.Controls {
	public class DeviceGroupHandler : AbstractGridContentDrawHandler, IPropertyGridHandler, IDisposable {
		private readonly IDeviceGroupFacade deviceGroup;
		/// <summary>
		/// Set when the grid loses its selected object and cleared by a fill or refresh; while set,
		/// the context menu offers no category switch.
		/// </summary>
		private bool _deviceGroupInvalid = false;
		/// <summary>
		/// Keyed by device property ID; each bag holds the handler, descriptor, facade and the
		/// value drawProperty returned, which is later matched against grid property IDs.
		/// </summary>
		private readonly Dictionary<string, PropertyBag> properties = new Dictionary<string, PropertyBag>();
		/// <summary>
		/// One root category per beam number, created the first time a property of that beam is
		/// drawn.
		/// </summary>
		private readonly Dictionary<uint, PropertyEnumerator> beamRoot = new Dictionary<uint, PropertyEnumerator>();

		public DeviceGroupHandler(LumosPropertyGrid grid, IDeviceGroupFacade deviceGroup) : base(grid) {
			this.deviceGroup = deviceGroup;
			// Starts in the first entry of viewModes, "Values".
			this.ViewMode = ViewModes.First();
		}
		
		private bool DeviceGroupInvalid {
			get { return _deviceGroupInvalid; }
			set { _deviceGroupInvalid = value; }
		}

		public IDeviceGroupFacade DeviceGroup {
			get { return deviceGroup; }
		}

		#region Adaptions

		public static readonly String VIEW_MODE_VALUES = "Values";
		public static readonly String VIEW_MODE_RELATIVE = "Relative";
		public static readonly String VIEW_MODE_GROUP_HANDLING = "Group Handling";
		public static readonly Color ERROR_CONFLICT = Color.DarkRed;

		private static readonly String[] viewModes = new String[] {VIEW_MODE_VALUES, VIEW_MODE_RELATIVE, VIEW_MODE_GROUP_HANDLING};

		public IEnumerable<String> ViewModes {
			get { return viewModes; }
		}
		
		public override void InformSelectedObjectNull() {
			base.InformSelectedObjectNull();

			this.DeviceGroupInvalid = true;
		}

		public override bool AutoDetails {
			get {
				// Only the group handling view turns automatic details off.
				if (this.ViewMode.Equals(VIEW_MODE_GROUP_HANDLING)) {
					return false;
				} else {
					return true;
				}
			}
		}
		public override string getDetails(ValueValidationEventArgs args) {
			return "Group Handling and Group Size are only applied when a Value for the Property is in the Programmer.\n\nExamples: \n1\n3\n5\n";
		}

		#endregion Adaptions

		/// <summary>
		/// Returns true only when the mode actually changed. Handlers are chosen by mode only
		/// inside fillPropertyGrid, so the grid keeps its old handlers until it is refilled.
		/// </summary>
		public bool setViewMode(String mode) {
			if (!Object.Equals(ViewMode, mode)) {
				ViewMode = mode;
				return true;
			} else { return false; }
		}

		public override void Dispose() {
			base.Dispose();
			properties.Clear();
			beamRoot.Clear();
		}

		public void fillPropertyGrid(CancellationToken token, PropertyEnumerator root) {
			// Without a connection it returns at once and leaves the previous grid contents and
			// dictionaries untouched.
			if (!ConnectionManager.getInstance().Connected) { return; }

			DeviceGroupInvalid = false;

			// first get all descriptors
			var gui = ConnectionManager.getInstance().GuiSession;
			// The relative flag goes to the kernel, so the descriptor fetched matches the relative
			// view.
			var isRelative = Object.Equals(ViewMode, VIEW_MODE_RELATIVE);
			var command = gui.getCommandInstance("Kernel", "getGroupDescriptor");
			var dgDescriptor = (DeviceGroupDescriptor) command.execute(new object[] { deviceGroup.ID, isRelative });

			root.Property.DisplayName = dgDescriptor.Name + " (" + dgDescriptor.DeviceIDs.Count + " Devices)";

			// Cleared before rebuilding, so IDs from an earlier fill cannot point at stale grid
			// entries.
			properties.Clear();
			beamRoot.Clear();
			ClearHandlers();

			// Sorting by type, then by name, fixes the order in which properties appear inside
			// each beam category.
			foreach (DevicePropertyDescriptor prop in dgDescriptor.Properties.OrderBy(c => c.PropertyType).ThenBy(c => c.Name)) {
				// A cancelled fill stops part way and leaves a partly built grid.
				if (token.IsCancellationRequested) { return; }

				// May be null when the group facade has no GUI property with this ID; the handler
				// still receives it.
				var propFacade = deviceGroup.GUIProperties.FirstOrDefault(c => c.ID.Equals(prop.ID));

				var propHandler = getDrawHandler(prop, propFacade);

				if (propHandler == null) {
					continue; // relative handler could be null, if property is not supported
				}

				AddHandler(propHandler);

				List<PropertyBag> embbedProps;
				// For example, the first property of beam 2 creates its category using an ID
				// generated from "2" and the beam's name; later beam 2 properties reuse that
				// category.
				if (!beamRoot.ContainsKey(prop.ParentBeam.BeamNumber)) {
					beamRoot[prop.ParentBeam.BeamNumber] = grid.AppendRootCategory(GridIDGenerator.generateID(prop.ParentBeam.BeamNumber.ToString())
						, prop.ParentBeam.Name);
				}
				
				// Embedded properties are registered after their parent; an embedded ID equal to
				// an existing key overwrites that entry.
				properties[prop.ID] = new PropertyBag(propHandler, prop, propFacade, propHandler.drawProperty(beamRoot[prop.ParentBeam.BeamNumber], out embbedProps));

				foreach (PropertyBag embbedProp in embbedProps) {
					properties[embbedProp.Deviceproperty.ID] = embbedProp;
				}
			}
		}

		private IPropertyDrawHandler GetHandlerByID(String id) {
			if (properties.ContainsKey(id)) {
				return properties[id].Handler;
			} else { return null; }
		}

		private IPropertyDrawHandler GetHandlerByEnumID(int enumid) {
			// SingleOrDefault throws if more than one bag carries the same grid ID.
			PropertyBag bag = properties.Values.SingleOrDefault(c => c.Property == enumid);
			if (bag != null) {
				return bag.Handler;
			} else { return null; }
		}

		public void refreshPropertyGrid(CancellationToken token, params string[] reasons) {
			this.DeviceGroupInvalid = false;

			HashSet<string> cleared = new HashSet<string>();

			lock (properties) {
				// Iterates over a copy of the keys, so the dictionary can change inside the loop
				// without breaking the enumeration.
				foreach (string id in properties.Keys.ToArray()) {
					// Cancellation returns before grid.Refresh, so properties already processed
					// are not repainted.
					if (token.IsCancellationRequested) { return; }

					refreshDeviceProperty(id, cleared);
				}
			}

			grid.Refresh();
		}

		public ERefresh refreshProperty(CancellationToken token, string propertyId) {
			if (!token.IsCancellationRequested) { refreshDeviceProperty(propertyId, new HashSet<string>()); }
			
			if (!token.IsCancellationRequested) { grid.Refresh(); }

			// Reports Stopped if the token is cancelled at this point, even when the refresh
			// itself completed.
			return (token.IsCancellationRequested ? ERefresh.Stopped : ERefresh.OK);
		}

		public IDevicePropertyFacade getDeviceProperty(int propEnumID) {
			PropertyBag bag = properties.Values.SingleOrDefault(c => c.Property == propEnumID);

			if (bag != null) {
				return bag.DevicepropertyFacade;
			} else {
				return null;
			}
		}

		public IPropertyAttachableFacade getDevicePropertyEffect(IDevicePropertyFacade facade, int propEnumID) {
			if (facade == null) { throw new NullReferenceException(); }

			// The bag is matched by facade reference, not by ID; the grid ID then selects the
			// attachable from that handler.
			PropertyBag bag = properties.Values.SingleOrDefault(c => object.ReferenceEquals(c.DevicepropertyFacade, facade));

			if (bag != null) {
				return (bag.Handler as AbstractPropertyDrawHandler).GetAttachableByGridID(propEnumID);
			} else {
				return null;
			}
		}

		public void refreshInputContextMenu(PropertyGridContextMenu menu, CancelEventArgs args) {
			menu.SuspendRenderItems();

			// The switch action stays null when nothing is selected, the group has no devices, the
			// group is invalid, or the handler has only one category.
			if (grid.SelectedPropertyEnumerator == null || grid.SelectedPropertyEnumerator.Property == null) {
				menu.SwitchCategoryAction = null;
			} else if (deviceGroup.GUIDevices.Count == 0 || DeviceGroupInvalid) {
				menu.SwitchCategoryAction = null;
			} else {
				var propertyID = grid.SelectedPropertyEnumerator.Property.Id;
				var inputHandler = GetHandlerByEnumID(propertyID);
				if (inputHandler != null && inputHandler.CategoryCount > 1) {
					menu.SwitchCategoryAction = () => inputHandler.switchCategory();
				} else {
					menu.SwitchCategoryAction = null;
				}
			}
			menu.ResumeRenderItems();
		}

		private void refreshDeviceProperty(string propID, HashSet<string> cleared) {
			// IDs that are unknown, or have no matching grid entry, are ignored without error.
			if (!properties.ContainsKey(propID)) { return; }
			var bag = properties[propID];

			var prop = grid.FindProperty(bag.Property);

			if (prop != null) {
				handlePropertyChangedEvent(prop, cleared);

				if (bag.Handler != null) { bag.Handler.propertyChanged(prop); }
			}
		}

		private void handlePropertyChangedEvent(PropertyEnumerator e, HashSet<string> cleared) {
			// A conflict colour is reset only when the property actually holds a value, so empty
			// conflicting cells keep their marking.
			if (e.Property != null && e.Property.Value != null && e.Property.Value.GetValue() != null && ColorTools.ColorsEqual(e.Property.Value.BackColor, ERROR_CONFLICT)) { e.Property.Value.BackColor = Color.White; }

			// Walks up through ancestors whose value targets a device property facade; the walk
			// stops at the first ancestor that does not, such as a beam category.
			for (PropertyEnumerator current = e.Parent; current != null && current.Property != null && current.Property.Value != null && current.Property.Value.TargetInstance is IDevicePropertyFacade; current = current.Parent) {
				if (current.Property.Value.GetValue() != null && ColorTools.ColorsEqual(current.Property.Value.BackColor, ERROR_CONFLICT)) { current.Property.Value.BackColor = Color.White; }

				// Resets the siblings at each level, stepping with MoveNext until the enumerator
				// reaches its right bound, and skips the changed property itself.
				for (PropertyEnumerator child = current.Children; child != null && child != child.RightBound; child.MoveNext()) {
					if (child != e && child.Property != null && child.Property.Value != null) {
						if (child.Property.Value.GetValue() != null && ColorTools.ColorsEqual(child.Property.Value.BackColor, ERROR_CONFLICT)) { child.Property.Value.BackColor = Color.White; }
					}
				}
			}

			clearChildBuffers(e);
		}

		/// <summary>
		/// Recurses depth first through every descendant, resetting conflict colours on children
		/// that have values.
		/// </summary>
		private void clearChildBuffers(PropertyEnumerator p) {
			if (p.Property == null) { return; }

			for (PropertyEnumerator child = p.Children; child != null && child != child.RightBound; child.MoveNext()) {
				if (child.Property != null && child.Property.Value != null) {
					if (child.Property.Value.GetValue() != null && ColorTools.ColorsEqual(child.Property.Value.BackColor, ERROR_CONFLICT)) { child.Property.Value.BackColor = Color.White; }
				}
				clearChildBuffers(child);
			}
		}

		private IPropertyDrawHandler getDrawHandler(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade) {
			if (Object.Equals(this.ViewMode, VIEW_MODE_GROUP_HANDLING)) {
				return new PropertyGroupHandlingDrawHandler(prop, propFacade, this.grid);
			} else if (Object.Equals(this.ViewMode, VIEW_MODE_RELATIVE)) {
				// In relative mode, property types that cannot be relative get no handler, and
				// fillPropertyGrid skips them.
				if (prop.Type.RelativePossible) {
					PropertyValueDrawHandler relativeDrawHandler = new PropertyValueDrawHandler(prop, propFacade, this.grid);
					relativeDrawHandler.Relative = true;
					return relativeDrawHandler;
				} else {
					return null; // property types without a relative value are not shown
				}
			} else {
				return new PropertyValueDrawHandler(prop, propFacade, this.grid);
			}
		}
	}
}
