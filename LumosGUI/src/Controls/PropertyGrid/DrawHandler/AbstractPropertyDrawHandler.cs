/*
 * Draws one device property into a property grid and keeps its rows in step with user actions.
 * drawProperty asks the subclass to draw the property's own row, then recursively builds a handler
 * for each visible sub-property, grouping the sub-rows into named categories of which only one is
 * shown at a time. With the ATTACHABLES option, each attached attachable also gets a row under the
 * property row, with one child row per parameter. Grid mouse, key and drag events let the user
 * cycle categories, drag attachables out, drop attachables or presets in, and delete attachables
 * through kernel commands on the GUI session. The handlers look rows up through propEnum, which
 * drawProperty sets, and they guard the two shared maps with locks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.PropertyValue;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.DeviceProperties.SubProperties;
using Lumos.GUI.Facade.GUISession;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using VisualHint.SmartPropertyGrid;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.PropertyGrid.UIEditor;
using Lumos.GUI.Facade.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using LumosLIB.Tools.Collections;
using org.symefen.lumos.Kernel.Scene.Preset;
using Lumos.GUI.Facade.Scene.Preset;
using LumosLIB.Tools;
using System.Collections.ObjectModel;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using LumosLIB.Kernel;

namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler
{
    public abstract class AbstractPropertyDrawHandler : AbstractDrawHandler
    {
        /// <summary>
        /// Bit flags for draw options. ATTACHABLES turns on attachable rows when drawing and their
        /// reconciliation in parentPropertyChanged.
        /// </summary>
        [Flags]
        protected enum EDrawOptions
        {
            NONE = 0,
            ATTACHABLES = 1
        }

        /// <summary>
        /// Pairs an attachable facade with the grid ID of the row that shows it.
        /// </summary>
        private class AttachableBag
        {
            public readonly int GridID;
            public readonly IPropertyAttachableFacade Attachable;

            public AttachableBag(IPropertyAttachableFacade a, int gridID)
            {
                this.Attachable = a;
                this.GridID = gridID;
            }

            /// <summary>
            /// Placeholder with a null attachable and grid ID 0. It is stored under an attachable
            /// ID while that row is being built. RemoveAttachable then only drops the key, with no
            /// grid row to delete.
            /// </summary>
            public static readonly AttachableBag DUMMY = new AttachableBag(null, 0);
        }

        #region class attributes

        /// <summary>
        /// Maps attachable ID to its row bag. Every read and write of it in the event handlers
        /// takes a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, AttachableBag> _attachables = new Dictionary<string, AttachableBag>();

        private readonly DevicePropertyDescriptor prop;
        private readonly IDevicePropertyFacade propFacade;

        /// <summary>
        /// Maps category name to the grid IDs of its sub-property rows. Keys keep insertion order,
        /// which switchCategory relies on when it indexes by catPointer.
        /// </summary>
        private readonly OrderedDictionary<string, List<int>> _children = new OrderedDictionary<string, List<int>>();
        /// <summary>
        /// Grid IDs of sub-property rows with no category. Category switching never hides them.
        /// </summary>
        private readonly List<int> _emptyCatChildren = new List<int>();
        /// <summary>
        /// Index into _children of the visible category. It starts at 0, which matches
        /// drawProperty: the first non-empty category in sorted order is both the one left visible
        /// and the first key inserted.
        /// </summary>
        private int catPointer = 0;

        /// <summary>
        /// Area around the last mouse-down on an attachable row; a drag starts only once the
        /// pointer leaves it. Rectangle.Empty means no drag is armed.
        /// </summary>
        private Rectangle _dragDropRectangle;

        protected readonly EDrawOptions options;
        #endregion

        /// <summary>
        /// Every handler instance subscribes to the shared grid's events. Each handler therefore
        /// sees all events and must filter by its own row or its own attachables.
        /// </summary>
        protected AbstractPropertyDrawHandler(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, LumosPropertyGrid grid,EDrawOptions options) : base(grid)
        {
            this.prop = prop;
            this.propFacade = propFacade;
            this.options = options;

            this.grid.DragOver += new DragEventHandler(handleDragOverEvent);
            this.grid.DragDrop += new DragEventHandler(handleDragDropEvent);
            this.grid.MouseDown += new MouseEventHandler(handleMouseDownEvent);
            this.grid.MouseMove += new MouseEventHandler(handleMouseMoveEvent);
            this.grid.MouseUp += new MouseEventHandler(handleMouseUpEvent);
            this.grid.KeyUp += new KeyEventHandler(handleKeyUpEvent);

            this.grid.PropertyButtonClicked += handlePropertyButtonClicked;
            this.grid.InPlaceCtrlVisible += handleInPlaceCtrlVisible;
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate equality compares target and
        /// method. The same instance and method given at subscription are unsubscribed here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.grid.DragOver -= new DragEventHandler(handleDragOverEvent);
            this.grid.DragDrop -= new DragEventHandler(handleDragDropEvent);
            this.grid.KeyUp -= new KeyEventHandler(handleKeyUpEvent);
            this.grid.MouseDown -= new MouseEventHandler(handleMouseDownEvent);
            this.grid.MouseMove -= new MouseEventHandler(handleMouseMoveEvent);
            this.grid.MouseUp -= new MouseEventHandler(handleMouseUpEvent);


            this.grid.PropertyButtonClicked -= handlePropertyButtonClicked;
            this.grid.InPlaceCtrlVisible -= handleInPlaceCtrlVisible;
        }

        /// <summary>
        /// Draws this property, then each sub-property not Hidden and accepted by drawSubProperty,
        /// sorted by category, type and DisplaySortOrder. Each sub-property gets its own handler
        /// drawn under this row. subProperties receives a bag for each direct child followed by all
        /// of that child's descendants' bags, so the list is flattened depth-first.
        /// </summary>
        public sealed override int drawProperty(PropertyEnumerator root, out List<PropertyBag> subProperties)
        {
            lock (_children)
            {
                subProperties = new List<PropertyBag>();
                // Must be set before the private drawProperty, because attachable rows are
                // appended under grid.FindProperty(propEnum).
                propEnum = GridIDGenerator.generateID(prop.ID);
                drawProperty(this.prop, this.propFacade, root);
                PropertyEnumerator pe = grid.FindProperty(propEnum);
                string first = null;
                foreach (
                    DeviceSubPropertyDescriptor sub in
                        prop.SubProperties.Where(c => !c.Hidden && drawSubProperty(c)).
                            OrderBy(c => c.SubPropertyCategory).ThenBy(c => c.PropertyType).ThenBy(c => c.DisplaySortOrder))
                {
                    // subFacade is null when no GUI sub-property has a matching ID; it is passed
                    // on unchanged.
                    IDeviceSubPropertyFacade subFacade =
                        propFacade.GUISubProperties.FirstOrDefault(c => c.ID.Equals(sub.ID));
                    string subCat = sub.SubPropertyCategory;
                    // Sorting by category first means the first non-empty category met here is
                    // also the first key added to _children.
                    if (String.IsNullOrEmpty(first) && !String.IsNullOrEmpty(subCat))
                        first = subCat;
                    AbstractPropertyDrawHandler handler = createSubPropertyHandler(sub, subFacade);
                    List<PropertyBag> propertyBags;
                    // Recursion: the sub-handler repeats this whole process for its own
                    // sub-properties beneath pe.
                    int id = handler.drawProperty(pe, out propertyBags);
                    subProperties.Add(new PropertyBag(handler, sub, subFacade, id));
                    subProperties.AddRange(propertyBags);
                    // Uncategorized rows are kept aside and stay visible.
                    if (String.IsNullOrEmpty(subCat))
                        _emptyCatChildren.Add(id);
                    else
                    {
                        if (!_children.ContainsKey(subCat))
                            _children[subCat] = new List<int>();
                        _children[subCat].Add(id);
                        // Rows of every category except the first start hidden. With categories
                        // "A" and "B", A rows show and B rows are hidden until switchCategory
                        // runs.
                        if (!subCat.Equals(first))
                            grid.ShowProperty(grid.FindProperty(id), false);
                    }
                    this.AddSubHandler(handler);
                }
                return propEnum;
            }
        }

        public override void parentPropertyChanged()
        {
            base.parentPropertyChanged();

            // Reconciles attachable rows with the facade's current AttachedAttachables list.
            if ((options & EDrawOptions.ATTACHABLES) == EDrawOptions.ATTACHABLES)
            {
                IGUIPropertyValue value = propFacade.ProgrammerPropValue;
                ReadOnlyCollection<IGUIPropertyAttachable> att = propFacade.AttachedAttachables;
                lock (_attachables)
                {
                    // A null list counts as empty, so every shown attachable gets removed. ToList
                    // takes a snapshot first, because RemoveAttachable changes the dictionary
                    // whose Keys are being enumerated.
                    List<string> removeAttachableId =
                        _attachables.Keys.Except(LumosTools.NullToEmpty(att).Select(c => c.ID)).ToList();
                    foreach (string attId in removeAttachableId)
                    {
                        RemoveAttachable(attId);
                    }
                    // Only new IDs get rows, because createPropertyEnumFromAttachable skips IDs
                    // already in _attachables.
                    AddAttachables(value, att);
                }
            }
        }

        #region helper methods

        /// <summary>
        /// Filter hook for sub-properties; by default it accepts every one.
        /// </summary>
        protected virtual bool drawSubProperty(DeviceSubPropertyDescriptor sub)
        {
            return true;
        }

        /// <summary>
        /// The subclass draws the property row first, so the attachable rows have a parent to
        /// attach to.
        /// </summary>
        private void drawProperty(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, PropertyEnumerator root)
        {
            drawPropertyHook(prop, propFacade, root);
            if((options & EDrawOptions.ATTACHABLES) == EDrawOptions.ATTACHABLES){

                IGUIPropertyValue value = propFacade.ProgrammerPropValue;
                ReadOnlyCollection<IGUIPropertyAttachable> att = propFacade.AttachedAttachables;

                AddAttachables(value, att);
            }
        }

        /// <summary>
        /// The rest of this class finds the property row through grid.FindProperty(propEnum).
        /// </summary>
        protected abstract void drawPropertyHook(DevicePropertyDescriptor prop, IDevicePropertyFacade propFacade, PropertyEnumerator root);
        protected abstract AbstractPropertyDrawHandler createSubPropertyHandler(DeviceSubPropertyDescriptor sub, IDeviceSubPropertyFacade subFacade);

        /// <summary>
        /// Deletes this handler's row, found by the ID set in drawProperty.
        /// </summary>
        public sealed override void removeProperty()
        {
            PropertyEnumerator pe = grid.FindProperty(propEnum);
            grid.DeleteProperty(pe);
        }

        /// <summary>
        /// Does nothing unless connected and the list has entries. Each attachable is matched to
        /// the server's metadata by display name, group and type. Single requires exactly one match
        /// and throws otherwise.
        /// </summary>
        private void AddAttachables(IGUIPropertyValue f, IEnumerable<IGUIPropertyAttachable> listOfAttachables)
        {

            if (ConnectionManager.getInstance().Connected && listOfAttachables.NotEmpty())
            {
                ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
                var availableAttachables = (ReadOnlyCollection<AttachableMetadata>)guiSession.getLookupCommand("/AttachableManager/AvailableAttachables").execute();

                foreach (IGUIPropertyAttachable att in listOfAttachables)
                {
                    var pa = new PropertyAttachableFacade(att, propFacade);

                    // The row is read-only only when a programmer value exists and is read-only; a
                    // null value gives an editable row with the X button.
                    createPropertyEnumFromAttachable(f != null && f.IsReadOnly, pa, availableAttachables.Single(c => c.DisplayName.Equals(pa.Name) && c.GroupName.Equals(pa.AttachableGroup) && c.Type.Equals(pa.Type)));
                }
            }
        }


        /// <summary>
        /// Asks the kernel to attach data to this property in the programmer session. It returns
        /// false on a null result or when not connected; otherwise it adds an editable row for the
        /// returned attachable.
        /// </summary>
        private bool addAttachableProperty(AttachableMetadata data)
        {
            try
            {
                ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
                ISessionFacade progSession = ConnectionManager.getInstance().ProgrammerSession;

                var cmd = guiSession.getCommandInstance("Kernel", "setProgrammerAttachable");

                var result = cmd.execute(progSession.Name, propFacade.DeviceGroup.ID, propFacade.ID, data);
                if (result == null)
                    return false;

                var pa = new PropertyAttachableFacade((IGUIPropertyAttachable)result, propFacade);

                createPropertyEnumFromAttachable(false, pa, data);
                return true;
            }
            catch (Exceptions.NotConnectedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reacts to the X button only when the clicked row is one of this handler's attachable
        /// rows. The deletion itself then works from the grid's selected row, not from
        /// e.PropertyEnum.
        /// </summary>
        private void handlePropertyButtonClicked(object sender, PropertyButtonClickedEventArgs e)
        {
            lock (_attachables)
            {
                if (_attachables.Values.Any(c => c.GridID == e.PropertyEnum.Property.Id))
                    DeleteSelectedAttachable();
            }
        }

        private void handleInPlaceCtrlVisible(object sender, InPlaceCtrlVisibleEventArgs e)
        {
        }

        /// <summary>
        /// Arms a drag when the selected row is one of this handler's attachable rows. The
        /// rectangle has size SystemInformation.DragSize, centered on the click. For example, a 4x4
        /// drag size and a click at (100,50) give the rectangle (98,48,4,4).
        /// </summary>
        private void handleMouseDownEvent(object sender, MouseEventArgs e)
        {
            if (!grid.IsPropertyDisplayed(grid.FindProperty(propEnum)))
                return;
            lock (_attachables)
            {

                var pe = grid.SelectedPropertyEnumerator;
                if (pe.Property != null && _attachables.Values.Any(c => c.GridID == pe.Property.Id))
                {
                    // Remember the point where the mouse down occurred. 
                    // The DragSize indicates the size that the mouse can move 
                    // before a drag event should be started.                 
                    Size dragSize = SystemInformation.DragSize;

                    // Create a rectangle using the DragSize, with the mouse position being
                    // at the center of the rectangle.
                    _dragDropRectangle = new Rectangle(new Point(e.X - (dragSize.Width / 2),
                        e.Y - (dragSize.Height / 2)), dragSize);
                }
                else
                    // Reset the rectangle if no attachable is selected.
                    _dragDropRectangle = Rectangle.Empty;
            }
        }
        /// <summary>
        /// A middle-button release on this property's own row cycles to the next category.
        /// </summary>
        private void handleMouseUpEvent(object sender, MouseEventArgs e)
        {
            if (!grid.IsPropertyDisplayed(grid.FindProperty(propEnum)))
                return;
            lock (_children)
            {
                var selected = grid.SelectedPropertyEnumerator;
                if (e.Button == MouseButtons.Middle && selected.Property != null && selected.Property.Id == propEnum)
                {
                    this.switchCategory();
                }
            }
        }

        /// <summary>
        /// Counts only named categories; uncategorized rows are not included.
        /// </summary>
        public override int CategoryCount
        {
            get
            {
                return this._children.Count;
            }
        }

        /// <summary>
        /// Hides the current category's rows, advances catPointer modulo CategoryCount, and shows
        /// the next category's rows. With 3 categories and catPointer 2, category 2 is hidden and
        /// (2+1)%3 = 0 is shown. It does nothing with one category or none.
        /// </summary>
        public override void switchCategory()
        {
            if (CategoryCount > 1)
            {
                grid.BeginUpdate();
                // Bounds check, so an out-of-range pointer skips the hide step and only the modulo
                // step and the show step run.
                if (catPointer >= 0 && catPointer < this._children.Count)
                {
                    foreach (var i in _children[catPointer])
                    {
                        PropertyEnumerator pe = grid.FindProperty(i);
                        grid.ShowProperty(pe, false);
                    }
                }
                catPointer = (catPointer + 1) % CategoryCount;
                foreach (int i in _children[catPointer])
                {
                    PropertyEnumerator pe = grid.FindProperty(i);
                    grid.ShowProperty(pe, true);
                }
                grid.EndUpdate();
            }
        }

        /// <summary>
        /// While the left button is held, a drag starts once the pointer leaves the rectangle armed
        /// on mouse-down. The row must carry AttachableMetadata in its Tag, which
        /// createPropertyEnumFromAttachable sets.
        /// </summary>
        private void handleMouseMoveEvent(object sender, MouseEventArgs e)
        {
            if (!grid.IsPropertyDisplayed(grid.FindProperty(propEnum)))
                return;
            if (e.Button == MouseButtons.Left)
            {
                lock (_attachables)
                {

                    var pe = grid.SelectedPropertyEnumerator;
                    if (pe.Property != null && pe.Property.Tag is AttachableMetadata && _attachables.Values.Any(c => c.GridID == pe.Property.Id))
                    {
                        if (_dragDropRectangle != Rectangle.Empty &&
                            !_dragDropRectangle.Contains(e.X, e.Y))
                        {
                            // Proceed with the drag-and-drop, passing in the attachable's parameters.

                            var attachable = _attachables.Values.Single(c => c.GridID == pe.Property.Id).Attachable;
                            // Copies each current parameter value into a bag built from the row's
                            // metadata, so the drop target receives the configured values.
                            AttachableParameterBag bag = new AttachableParameterBag((AttachableMetadata)pe.Property.Tag);
                            foreach (var para in attachable.Parameters)
                                bag.SetParameter(para.Name, attachable.getParameter(para));

                            // The data format is the bag's type name string, offered only with a
                            // Link effect.
                            DataObject dndObj = new DataObject(typeof(AttachableParameterBag).ToString(), bag);
                            grid.DoDragDrop(dndObj, DragDropEffects.Link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the drag effect over three kinds of rows. Over nothing or a row without a value it
        /// sets None and selects grid.RightBound. Over this property's row it lets the kernel
        /// decide. Over a row nested under one of this handler's attachable rows it sets None. In
        /// any other case e.Effect is left as it is.
        /// </summary>
        protected virtual void handleDragOverEvent(object sender, DragEventArgs e)
        {
            if (!grid.IsPropertyDisplayed(grid.FindProperty(propEnum)))
                return;
            Rectangle r = new Rectangle();
            PropertyEnumerator pe = grid.PropertyItemFromPoint(grid.PointToClient(new Point(e.X, e.Y)), out r);
            if (pe.Property == null || pe.Property.Value == null)
            {
                e.Effect = DragDropEffects.None;
                grid.SelectProperty(grid.RightBound);
            }
            else if (pe.Property.Id == propEnum)
            {

                // Attachable metadata is accepted only when canAttachToProperty returns true, and
                // then shows a Link effect.
                if (e.Data.GetDataPresent(typeof(AttachableMetadata).ToString()))
                {
                    AttachableMetadata data = e.Data.GetData(typeof(AttachableMetadata).ToString()) as AttachableMetadata;
                    if (data != null)
                    {
                        bool okay = false; 
                        try
                        {
                            ICommand isValid = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "canAttachToProperty");
                            // When not connected the exception is swallowed and okay stays false,
                            // so the drop is refused.
                            okay = (bool)isValid.execute(data, propFacade.DeviceGroup.ID, propFacade.ID);
                        }
                        catch (Exceptions.NotConnectedException){}
                        if (okay)
                        {
                            e.Effect = DragDropEffects.Link;
                            grid.SelectProperty(pe);
                            return;
                        }
                    }
                }
                else if (e.Data.GetDataPresent(typeof(PresetMetadata).ToString()))
                {
                    PresetMetadata ppm = e.Data.GetData(typeof(PresetMetadata).ToString()) as PresetMetadata;
                    if (ppm != null)
                    {
                        bool okay = false;
                        // Holding Ctrl selects a TEMPORARY preset, shown as Link; otherwise
                        // PERMANENT, shown as Copy. The drop handler reads Ctrl again when the
                        // drop happens.
                        EPresetType type = EPresetType.PERMANENT;
                        if ((System.Windows.Forms.Control.ModifierKeys & Keys.Control) == Keys.Control)
                            type = EPresetType.TEMPORARY;

                        try
                        {
                            ICommand isValid = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "canAttachPresetToProperty");
                            okay = (bool)isValid.execute(ppm.PresetID, propFacade.DeviceGroup.ID, propFacade.ID, type);
                        }
                        catch (Exceptions.NotConnectedException) { }
                        if (okay)
                        {
                            e.Effect = type == EPresetType.TEMPORARY ? DragDropEffects.Link : DragDropEffects.Copy;
                            grid.SelectProperty(pe);
                            return;
                        }
                    }
                }
                // Reached when the data type is unknown, its payload is null, or the kernel
                // refused it.
                e.Effect = DragDropEffects.None;
            }
            else
            {
                //Sub attachables? y not?
                PropertyEnumerator dropTarget = pe;
                // Walks up through the parents but stops before depth 1, checking whether any
                // ancestor is one of this handler's attachable rows.
                while (dropTarget != null && dropTarget.Depth > 1)
                {
                    if (dropTarget.Property != null && _attachables.Values.Any(c => c.GridID == dropTarget.Property.Id))
                    {
                        e.Effect = DragDropEffects.None;
                        break;
                    }
                    dropTarget = dropTarget.Parent;
                }
            }
        }

        /// <summary>
        /// Acts only on drops onto this property's own row. canAttach checks are not repeated here;
        /// the attachable or preset command is sent directly.
        /// </summary>
        protected virtual void handleDragDropEvent(object sender, DragEventArgs e)
        {
            if (!grid.IsPropertyDisplayed(grid.FindProperty(propEnum)))
                return;
            Rectangle r = new Rectangle();
            PropertyEnumerator pe = grid.PropertyItemFromPoint(grid.PointToClient(new Point(e.X, e.Y)), out r);
            if (pe.Property.Id == propEnum)
            {
                if (e.Data.GetDataPresent(typeof(AttachableMetadata).ToString()))
                {
                    AttachableMetadata data = e.Data.GetData(typeof(AttachableMetadata).ToString()) as AttachableMetadata;
                    addAttachableProperty(data);
                }
                else if (e.Data.GetDataPresent(typeof(PresetMetadata).ToString()))
                {
                    PresetMetadata ppm = e.Data.GetData(typeof(PresetMetadata).ToString()) as PresetMetadata;
                    EPresetType type = EPresetType.PERMANENT;
                    if ((System.Windows.Forms.Control.ModifierKeys & Keys.Control) == Keys.Control)
                        type = EPresetType.TEMPORARY;

                    try
                    {
                        var session = ConnectionManager.getInstance().GuiSession;
                        var progSession = ConnectionManager.getInstance().ProgrammerSession;
                        // Applies the preset to this property in the programmer session; a failed
                        // connection is silently ignored.
                        var cmd = session.getCommandInstance("Kernel", "invokePresetEntry");

                        cmd.execute(progSession.Name,
                                    ppm.PresetID,
                                    propFacade.DeviceGroup.ID,
                                    propFacade.ID,
                                    type);
                    }catch(Exceptions.NotConnectedException){}
                }
            }
        }

        /// <summary>
        /// Any handler gets the Delete key, but only the one whose _attachables holds the selected
        /// row (or its parent) deletes anything.
        /// </summary>
        protected virtual void handleKeyUpEvent(object sender,KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Delete)
            {
                DeleteSelectedAttachable();
            }
        }

        /// <summary>
        /// Finds the attachable for the selected row itself or, when a parameter row is selected,
        /// for its parent. It then asks the kernel to delete that attachable from the programmer
        /// session.
        /// </summary>
        private void DeleteSelectedAttachable()
        {
            lock (_attachables)
            {
                PropertyEnumerator pe = grid.SelectedPropertyEnumerator;
                IPropertyAttachableFacade pa = null;
                int gridID = 0;
                if (pe.Property != null && _attachables.Values.Any(c => c.GridID == pe.Property.Id))
                {
                    pa = _attachables.Values.Single(c => c.GridID == pe.Property.Id).Attachable;
                    gridID = pe.Property.Id;
                }
                else if (pe.Parent != null && pe.Parent.Property != null && _attachables.Values.Any(c => c.GridID == pe.Parent.Property.Id))
                {
                    pa = _attachables.Values.Single(c => c.GridID == pe.Parent.Property.Id).Attachable;
                    gridID = pe.Parent.Property.Id;
                }

                if (pa != null)
                {
                    bool okay = false;
                    // A fanned clone is deleted through its parent's ID, so that ID is the one
                    // sent to the server; the local rows are keyed by the attachable's own ID.
                    var id = pa.IsFannedClone ? pa.ParentID : pa.ID;
                    try
                    {
                        ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
                        ISessionFacade progSession = ConnectionManager.getInstance().ProgrammerSession;

                        var cmd = guiSession.getCommandInstance("Kernel", "deleteProgrammerAttachable");

                        okay = (bool)cmd.execute(progSession.Name, id);
                    }
                    catch (Exceptions.NotConnectedException) { }

                    // On success the local row is removed. On failure or disconnection it is
                    // removed only if the facade no longer lists the attachable, so a
                    // still-attached one keeps its row.
                    if (okay)
                    {
                        RemoveAttachable(pa.ID);
                    }
                    else
                    {
                        var ids = propFacade.AttachedAttachables.NullToEmpty().Select(c => c.ID);
                        if (!ids.Contains(pa.ID))
                            RemoveAttachable(pa.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for an unknown ID. Re-entering the lock from callers that already hold it
        /// is allowed, since Monitor locks are reentrant.
        /// </summary>
        private void RemoveAttachable(string attId)
        {
            lock (_attachables)
            {
                if (_attachables.ContainsKey(attId))
                {
                    var att = _attachables[attId];
                    // A null attachable marks the DUMMY placeholder, which has no grid row to
                    // delete.
                    if (att.Attachable != null)
                    {
                        PropertyEnumerator tobeRemoved = grid.FindProperty(att.GridID);
                        grid.DeleteProperty(tobeRemoved);
                    }

                    _attachables.Remove(attId);
                }
            }
        }

        /// <summary>
        /// Adds one row per attachable ID under the property row and does nothing if the ID is
        /// already present. Editable rows get an "X" button, which raises PropertyButtonClicked.
        /// One child row is added per parameter.
        /// </summary>
        private void createPropertyEnumFromAttachable(bool is_readonly, IPropertyAttachableFacade e, AttachableMetadata meta)
        {
            lock (_attachables)
            {
                if (!_attachables.ContainsKey(e.ID))
                {
                    // Reserves the ID before any grid calls, so a second request for the same
                    // attachable is skipped while this one is in progress.
                    _attachables[e.ID] = AttachableBag.DUMMY;

                    var att_params = e.Parameters;
                    var parent = grid.FindProperty(this.propEnum);
                    PropertyEnumerator attachable;
                    if (is_readonly)
                    {
                        attachable = grid.AppendManagedProperty(parent, GridIDGenerator.generateID(e.ID),
                                                                     e.Name, typeof(string), "", "");
                        attachable.Property.Value.ReadOnly = true;
                    }
                    else
                    {
                        attachable = grid.AppendManagedProperty(parent, GridIDGenerator.generateID(e.ID),
                                                                     e.Name, typeof(string), "", "",
                                                                     new PropertyFeelAttribute("button"),
                                                                     new ButtonSettingsAttribute("X",false));
                    }

                    // Replaces the placeholder once the real grid ID is known.
                    var bag = new AttachableBag(e, attachable.Property.Id);
                    _attachables[e.ID] = bag;
                    // The drag code in handleMouseMoveEvent checks for and reads this metadata.
                    attachable.Property.Tag = meta;

                    foreach (var para in att_params)
                    {
                        // Parameter row IDs come from the attachable ID plus the parameter name,
                        // such as "abc#Speed", so names must be unique within one attachable.
                        String gridID = e.ID + "#" + para.Name;
                        var atts = UIEditorManager.getInstance().getAttributesForAttachableParameter(para, prop);

                        // The wrapper is appended with the property name "Value" and carries e's
                        // getter and setter for this parameter.
                        PropertyToMethodWrapper<AttachableParameter> p = new PropertyToMethodWrapper<AttachableParameter>(para, e.getAttachableParameter,
                                                                   e.setAttachableParameter, para);
                        string outputName = para.Name;
                        // A non-blank unit is appended to the label, so "Speed" with unit "Hz"
                        // becomes "Speed (Hz)"; a blank or whitespace unit leaves just the name.
                        if (!String.IsNullOrWhiteSpace(para.Unit))
                            outputName += " (" + para.Unit + ")";
                        PropertyEnumerator value = grid.AppendProperty(attachable,
                                                 GridIDGenerator.generateID(gridID), outputName
                                                 , p, "Value", "", atts.ToArray());
                        value.Property.Tag = para;

                        // A parameter row's ReadOnly comes only from the parameter itself, not
                        // from whether the attachable row is read-only.
                        value.Property.Value.ReadOnly = para.Readonly;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by grid ID. With no match, SingleOrDefault yields a default pair whose
        /// Value is null, so null is returned. More than one bag with the same grid ID makes
        /// SingleOrDefault throw.
        /// </summary>
        public IPropertyAttachableFacade GetAttachableByGridID(int ID)
        {
            var att = _attachables.SingleOrDefault(e => e.Value.GridID == ID).Value;
            if(att!=null)return att.Attachable;
            return null;
        }
        #endregion
    }
}
