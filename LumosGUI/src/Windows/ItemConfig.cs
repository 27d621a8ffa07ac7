/*
 * Shows a dialog that edits the configuration parameters of one or more configurable items in a
 * property grid. The constructors load the items, optionally reload their parameters and create a
 * root category. OnShown rebuilds the grid through RefreshGrid, which groups the merged parameters
 * into nested subcategories and binds each one to a wrapper that routes reads, writes and tests
 * back to every item. Commit-mode edits are applied by OK through commitAll, while instant edits
 * apply at once and call the refresh delegate. A small flag state lets Escape close an in-place
 * editor without also cancelling the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using Lumos.GUI.Controls.PropertyGrid.UIEditor;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using VisualHint.SmartPropertyGrid;
using GenericParameter = LumosLIB.Kernel.GenericParameter;
using PropertyChangedEventArgs = VisualHint.SmartPropertyGrid.PropertyChangedEventArgs;

namespace Lumos.GUI.Windows
{
    public partial class ItemConfig : BaseWindow.LumosForm
    {
        #region Members

        /// <summary>
        /// Items being edited; every get, set and test call fans out to all of them.
        /// </summary>
        private readonly List<IConfigurable> config = new List<IConfigurable>();
        /// <summary>
        /// Expanded state per category ID, kept across RefreshGrid calls so a rebuild keeps what
        /// the user opened or closed; it is seeded from the category's own Expanded value the first
        /// time that ID appears.
        /// </summary>
        private readonly Dictionary<string, bool> _expanded = new Dictionary<string, bool>();

        /// <summary>
        /// Set to VALUE_CHANGED on any edit and to VALUE_RESET when an in-place editor is left
        /// without a change; KeyUp reads it and then puts it back to NONE.
        /// </summary>
        private EEscFlag _escFlag = EEscFlag.NONE;
        private enum EEscFlag
        {
            NONE,
            VALUE_CHANGED,
            VALUE_RESET
        }
        /// <summary>
        /// Wrappers for the properties now in the grid; cleared on each rebuild and committed one
        /// by one by commitAll.
        /// </summary>
        private readonly List<PropertyToMethodWrapper<GenericParameter>> _wrappers = new List<PropertyToMethodWrapper<GenericParameter>>();
        private readonly RefreshListD _refreshListD;
        /// <summary>
        /// Assigned only when the constructor receives at least one configurable; otherwise it
        /// stays null.
        /// </summary>
        private readonly PropertyEnumerator root;
        /// <summary>
        /// When true, RefreshGrid keeps the window open even if the connection manager reports no
        /// connection; only the single-configurable constructor sets it.
        /// </summary>
        private readonly bool _ignoreNotConnected;

        #region Events

        /// <summary>
        /// Raised on every grid property change, carrying the property's display name and its new
        /// value.
        /// </summary>
        public event EventHandler<ValueChanged> PropertyChanged;

        public class ValueChanged : EventArgs
        {
            public string Name { get; private set; }
            public object Value { get; private set; }

            public ValueChanged(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        #endregion

        #endregion

        #region ctor

        public ItemConfig()
        {
            InitializeComponent();
            TranslateForm();
        }

        public ItemConfig(IEnumerable<IConfigurable> configurables, RefreshListD refreshListD, bool reloadIParameterReloadable = true)
            : this(configurables, reloadIParameterReloadable)
        {
            // Called by SetConfigParameterInstant after an instant edit is applied.
            _refreshListD = refreshListD;
        }

        public ItemConfig(IConfigurable configurable, bool ignoreNotConnected = false, bool reloadIParameterReloadable = true)
            : this(configurable.ToEnumerable(), reloadIParameterReloadable)
        {
            _ignoreNotConnected = ignoreNotConnected;
        }
        public ItemConfig(IEnumerable<IConfigurable> configurables, bool reloadIParameterReloadable = true)
            : this()
        {
            lumosPropertyGrid.PropertyExpanded += lumosPropertyGrid_PropertyExpanded;
            lumosPropertyGrid.PropertyChanged += lumosPropertyGrid_PropertyChanged;
            lumosPropertyGrid.PropertySelected += lumosPropertyGrid_PropertySelected;
            lumosPropertyGrid.InPlaceControlLeave += lumosPropertyGrid_InPlaceControlLeave;

            config.Clear();
            // Null input becomes an empty list, which leaves the title unchanged and root null.
            config.AddRange(configurables.NullToEmpty());
            if (config.Count > 0)
            {
                var name = config.First().ConfigName;
                // Items A, B and C give the title "A - C"; a single item gives just its own name.
                if (config.Count > 1) name += " - " + config.Last().ConfigName;
                Text = name;
                root = lumosPropertyGrid.AppendRootCategory(0, name);

                if (reloadIParameterReloadable)
                    config.OfType<IParametersReloadable>().ForEach(c=>c.reloadParameters());
            }
        }

        void lumosPropertyGrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _escFlag = EEscFlag.VALUE_CHANGED;
            if (PropertyChanged != null) PropertyChanged.Invoke(this,new ValueChanged(e.PropertyEnum.Property.DisplayName,e.PropertyEnum.Property.Value.MetaValue.Value) );
        }

        void lumosPropertyGrid_PropertySelected(object sender, PropertySelectedEventArgs e)
        {
            // The comment pane is shown only for a property with a non-blank comment, and it is
            // given a height of at least 60.
            lumosPropertyGrid.CommentsVisibility = !string.IsNullOrWhiteSpace(e.PropertyEnum.Property.Comment);
            if (lumosPropertyGrid.CommentsHeight < 60) lumosPropertyGrid.CommentsHeight = 60;
        }

        void lumosPropertyGrid_PropertyExpanded(object sender, PropertyExpandedEventArgs e)
        {
            if(e.PropertyEnum != null && e.PropertyEnum.Property != null)
            {
                // Only rows whose Tag holds a ParameterCategory, as RefreshGrid sets on
                // subcategories, update the remembered state.
                var cat = e.PropertyEnum.Property.Tag as ParameterCategory;
                if (cat != null) _expanded[cat.ID] = e.Expanded;
            }
        }

        public void RefreshGrid(IConfigurable newConfigurable)
        {
            config.Clear();
            config.Add(newConfigurable);
            RefreshGrid();
        }

        public void RefreshGrid(IEnumerable<IConfigurable> newConfigurables)
        {
            config.Clear();
            config.AddRange(newConfigurables);
            RefreshGrid();
        }

        public void RefreshGrid()
        {
            lumosPropertyGrid.SuspendLayout();
            var tmpCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            // Everything below root is removed, so the grid is fully rebuilt from the current
            // items.
            lumosPropertyGrid.ClearUnderProperty(root);

            _wrappers.Clear();
            if (config == null || (!_ignoreNotConnected && !Lumos.GUI.Connection.ConnectionManager.getInstance().Connected))
            {
                // Unless _ignoreNotConnected is set, the dialog closes instead of building the
                // grid when there is no connection.
                Close();
            }
            else
            {
                var cats = new Dictionary<string, PropertyEnumerator>();

                // Parameters are grouped by their combined category path; each key is a chain of
                // categories linked through SubCategory.
                foreach (var c in from c in ConfigurableTools.ParametersMerged(config).GroupBy(c => ParameterCategory.Combine(c.RootCategory, c.Category, skipfirstsub: true)) where c.Any() select c)
                {
                    var item = root;
                    // Walks the chain from root, creating each subcategory once per ID and reusing
                    // it afterwards, so groups that share a parent path end up under the same grid
                    // node.
                    for (var sub = c.Key; sub != null; sub = sub.SubCategory)
                    {
                        if (!cats.ContainsKey(sub.ID))
                        {
                            cats[sub.ID] = item = lumosPropertyGrid.AppendSubCategory(item, sub.ID.GetHashCode(), sub.Name);
                            item.Property.Tag = sub;
                            if (!_expanded.ContainsKey(sub.ID)) _expanded[sub.ID] = sub.Expanded;
                            lumosPropertyGrid.ExpandProperty(item, _expanded[sub.ID]);
                        }
                        else item = cats[sub.ID];
                    }

                    foreach (var p in c)
                    {
                        // Each wrapper gets the parameter, the four accessors below, and the
                        // parameter again as the argument they receive.
                        var wrapper = 
                            new PropertyToMethodWrapper<GenericParameter>(p, GetConfigParameter, SetConfigParameter, SetConfigParameterInstant, TestConfigParameter, p);

                        _wrappers.Add(wrapper);
                        // Read-only wins over instant; everything else waits for commit.
                        wrapper.Mode = (p.IsReadonly)
                                           ? PropertyToMethodWrapper<GenericParameter>.EWrapperMode.
                                                 READONLY
                                           : (p.IsInstant)
                                                 ? PropertyToMethodWrapper<GenericParameter>.EWrapperMode.INSTANT
                                                 : PropertyToMethodWrapper<GenericParameter>.EWrapperMode.COMMIT;

                        var attributes = UIEditorManager.getInstance().getAttributesForParameterBase(p);

                        var name = p.DisplayName;
                        // A parameter named "Speed" with unit "ms" appears as "Speed (ms)"; the
                        // hash of that name is its grid id.
                        if (!string.IsNullOrWhiteSpace(p.Unit)) name += " (" + p.Unit + ")";
                        var sPropertyEnum = lumosPropertyGrid.AppendProperty(item, name.GetHashCode(), name, wrapper, "Value", "", attributes.ToArray());
                        sPropertyEnum.Property.Value.ReadOnly = p.IsReadonly;
                        sPropertyEnum.Property.Comment = p.Description;
                    }
                }

            }
            lumosPropertyGrid.ResumeLayout();
            Cursor = tmpCursor;
        }

        #endregion


        #region Form Calls

        protected override void OnShown(EventArgs args)
        {
            // The saved position is restored first and then moved relative to the mouse; the grid
            // is built only once the form is shown.
            RestoreWindowPosition(restoresize: true, restorelocation:true);
            SetWindowPositionByMouse();

            RefreshGrid();
            base.OnShown(args);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SaveWindowPosition(savesize: true, savelocation: true);
            base.OnClosing(e);
        }

        #endregion

        #region Events


        private void buttonOK_Click(object sender, EventArgs e)
        {
            commitAll();
            Close();
        }

        private void commitAll()
        {
            _wrappers.ForEach(w=>w.commit());
        }

        #region Property Grid

        private object GetConfigParameter(GenericParameter para)
        {
            // With several items, each item's own matching parameter is found by Equals, and
            // Single throws if an item has none or more than one. The common value is returned
            // only when all items agree; otherwise null is returned, as it is for no items.
            if (config.Count > 1)
            {
                var vals = config.Select(c => c.getConfigParameter(c.ConfigParameters.Single(d => d.Equals(para)))).ToList();
                if (vals.Same()) return vals.First();
            }
            else if (config.Count == 1)
                return config[0].getConfigParameter(para);
            return null;
        }

        private bool SetConfigParameterInstant(GenericParameter para, object value)
        {
            // Besides this value, every pending wrapper is committed before the refresh delegate
            // runs.
            SetConfigParameter(para, value);
            commitAll();
            if (_refreshListD != null) _refreshListD(this);
            return true;
        }

        /// <summary>
        /// Always returns true; with no items it does nothing.
        /// </summary>
        private bool SetConfigParameter(GenericParameter para, object value)
        {
            if (config.Count > 1)
            {
                config.ForEach(c => c.setConfigParameter(c.ConfigParameters.Single(d => d.Equals(para)), value));
            }
            else if (config.Count == 1)
                config[0].setConfigParameter(para, value);
            return true;
        }

        private bool TestConfigParameter(GenericParameter para, object value)
        {
            // Every item must accept the value; with no items the test passes.
            if (config.Count > 1)
            {
                return config.All(c => c.testConfigParameter(c.ConfigParameters.Single(d => d.Equals(para)), value));
            }
            if (config.Count == 1)
                return config[0].testConfigParameter(para, value);
            return true;
        }





        #endregion

        #endregion

        #region Helpers

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// If translation throws, the warning is logged and IsInitTranslated stays false.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                buttonOK.Text = T._p("ItemConfig.buttonOK.Text", "OK");
                buttonCancel.Text = T._p("ItemConfig.buttonCancel.Text", "Cancel");

                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Leaving the editor without an edit marks a reset, so the Escape that closed the editor
        /// does not also cancel the dialog.
        /// </summary>
        private void lumosPropertyGrid_InPlaceControlLeave(object sender, EventArgs e)
        {
            if (_escFlag != EEscFlag.VALUE_CHANGED)
                _escFlag = EEscFlag.VALUE_RESET;
        }

        private void ItemConfig_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape acts only when no in-place editor has focus; a pending reset is consumed
                // without cancelling.
                if (lumosPropertyGrid.InPlaceControl == null || !lumosPropertyGrid.InPlaceControl.Focused)
                {
                    if (_escFlag != EEscFlag.VALUE_RESET) buttonCancel.PerformClick();
                    _escFlag = EEscFlag.NONE;
                }
            }
        }
    }
}
