/*
 * Provides the editing window for a softdesk: a WinForms tool window that hosts the WPF softdesk
 * element in an ElementHost, with a toolbar for layout commands and a property grid beside it.
 * Construction takes the element away from whatever form hosted it before, and the Load handler
 * switches it into edit mode. Changes to the design manager's ActivatedDesigns collection decide
 * which multi-control buttons are enabled. FilterProperties fills the grid through adapters kept
 * in config, and GetParameter, SetParameter and TestParameter act on every adapter at once.
 * Closing the form calls HarddeleteControls, leaves edit mode and releases the host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using LumosControls.Controls.ToolStrip;
using LumosLIB.Tools;

using Lumos.GUI.BaseWindow;
using Lumos.GUI.Controls;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using Lumos.GUI.Controls.PropertyGrid.UIEditor;
using Lumos.GUI.Settings;
using LumosLIB.GUI.Facade;
using VisualHint.SmartPropertyGrid;
using System.ComponentModel;
using System.Xml.Serialization;
using org.symefen.lumos.Kernel.Resource;
using System.Windows.Forms;
using LumosLIB.Tools.I18n;


namespace Lumos.GUI.Windows.Softdesk.Designer {

    using global::Lumos.GUI.Windows.Softdesk.Controls;
    using Kernel = global::LumosLIB.Kernel;

    public class SoftdeskDesigner : ToolWindow {
        /// <summary>
        /// Design manager of the edited model; its ActivatedDesigns list is the current selection
        /// that every layout command in this class reads and changes.
        /// </summary>
        public DesignManager Manager;
        /// <summary>
        /// The WPF softdesk element being edited; its HostingForm points back to this designer once
        /// the constructor finishes.
        /// </summary>
        public Softdesk EditingSoftdesk;
        SoftdeskModel model;

        private System.Windows.Forms.Panel pnl_desk;
        private System.Windows.Forms.ContextMenuStrip menuStrip1;
        private LumosToolStripMenuItem controlsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private LumosToolStripMenuItem copyToolStripMenuItem;
        private LumosToolStripMenuItem cutToolStripMenuItem;
        private LumosToolStripMenuItem pasteToolStripMenuItem;
        private LumosToolStripMenuItem deleteToolStripMenuItem;
        /// <summary>
        /// Hosts EditingSoftdesk inside the WinForms layout; it is public because a later designer
        /// for the same softdesk clears this Child before taking the element over.
        /// </summary>
        public System.Windows.Forms.Integration.ElementHost softdeskHost;
        private LumosToolStrip toolStrip1;
        private LumosToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private LumosToolStripButton tsb_align_h;
        private LumosToolStripButton tsb_align_v;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSplitButton tsb_match_height;
        private LumosToolStripMenuItem tsm_match_height_average;
        private LumosToolStripMenuItem tsm_match_height_longest;
        private LumosToolStripMenuItem tsm_match_height_shortest;
        private System.Windows.Forms.ToolStripSplitButton tsm_match_width;
        private LumosToolStripMenuItem tsm_match_width_average;
        private LumosToolStripMenuItem tsm_match_width_widest;
        private LumosToolStripMenuItem tsm_match_width_smallest;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private LumosToolStripButton toolStripButton1;
        private LumosToolStripButton createElemenTool;
        private LumosToolStripComboBox control_dropdown;
        private LumosToolStripButton tsm_spaceHorizontal;
        private LumosToolStripButton tsm_spacevertical;
        private LumosToolStripTextBox tsm_space_value;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private LumosPropertyGrid lumosPropertyGrid1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripMenuItem editSoftdeskOptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem sendToBackToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetTranslateScaleToolStripMenuItem;
        private System.Windows.Forms.Panel pnl_previewMode;
        private System.Windows.Forms.Label lbl_previewmode;
        private System.Windows.Forms.ToolStripMenuItem bringToFrontToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem resetLayoutToolStripMenuItem;

        /// <summary>
        /// Remembered match mode that ApplyHeightMode uses; it starts as AVERAGE to agree with the
        /// Average item that InitializeComponent checks.
        /// </summary>
        EHeightMode heightmode = EHeightMode.AVERAGE;
        EWidthMode widthmode = EWidthMode.AVERAGE;

        int splitContainerOldWidth = 100;
        /// <summary>
        /// Adapters for the objects currently shown in the property grid; FilterProperties refills
        /// it and the Get/Set/TestParameter callbacks read it, so it must always describe what the
        /// grid shows.
        /// </summary>
        List<IConfigurable> config = new List<IConfigurable>();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Looks up the model by ID and runs the main constructor, then records the split position
        /// that InitializeComponent set up.
        /// </summary>
        public SoftdeskDesigner(string id) : this(SoftdeskWindow.getSoftdeskModelFromID(id)) {
            splitContainerOldWidth = splitContainer1.SplitterDistance;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null model; everything else assumes desk and its
        /// SoftdeskElement and DesignTool are present.
        /// </summary>
        public SoftdeskDesigner(SoftdeskModel desk) {
            if (desk == null)
                throw new ArgumentNullException("desk");
            
            model = desk;
            // Registers this window with the design tool before any controls exist.
            model.DesignTool.DesignWindow = this;

            InitializeComponent();
            base.HideOnClose = false;

            // A WPF element can belong to only one host, so the element is detached from a
            // previous SoftdeskWindow before it is placed in softdeskHost here.
            var window = desk.SoftdeskElement.HostingForm as SoftdeskWindow;
            if (window != null) {
                try {
                    // Each detach step is wrapped separately, so a failure is only logged at debug
                    // level and does not stop the old window from being disposed.
                    if (window.elementHost1?.Child != null)
                        window.elementHost1.Child = null;
                } catch (Exception e) {
                    log.Debug("Error setting window.elementHost1.Child", e);
                }
                try {
                    if (desk.SoftdeskElement?.HostingForm != null)
                        desk.SoftdeskElement.HostingForm = null;
                } catch (Exception e) {
                    log.Debug("Error setting desk.SoftdeskElement.HostingForm", e);
                }
                
                window.Dispose();
            }

            // Same detachment when another designer hosted the element; because the first branch
            // already sets HostingForm to null, at most one of these two branches runs.
            var designer = desk.SoftdeskElement.HostingForm as SoftdeskDesigner;
            if (designer != null) {
                try {
                    if (designer.softdeskHost?.Child != null)
                        designer.softdeskHost.Child = null;
                } catch (Exception e) {
                    log.Debug("Error setting designer.softdeskHost.Child", e);
                }
                try {
                    if (desk.SoftdeskElement?.HostingForm != null)
                        desk.SoftdeskElement.HostingForm = null;
                } catch (Exception e) {
                    log.Debug("Error setting desk.SoftdeskElement.HostingForm", e);
                }

                designer.Dispose();
            }
            Manager = desk.DesignTool;
            EditingSoftdesk = desk.SoftdeskElement;
            // Claims ownership of the element after the old host is disposed, so a later designer
            // or window can find and detach this one in turn.
            EditingSoftdesk.HostingForm = this;

            softdeskHost.Child = EditingSoftdesk;

            TabText = T._("Edit: {0}", desk.SoftdeskName);

            // Subscribed here and removed in Dispose, so the manager does not keep calling into a
            // closed designer.
            Manager.ActivatedDesigns.CollectionChanged += ActivatedDesigns_CollectionChanged;
        }

        /// <summary>
        /// Keeps the align, match and space tools enabled only while two or more controls are
        /// selected; e.g. a selection of 1 disables all six, a selection of 2 enables them.
        /// </summary>
        void ActivatedDesigns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            bool en = Manager.ActivatedDesigns.Count > 1;
            if (en) {
                tsb_align_h.Enabled = tsb_align_v.Enabled = tsb_match_height.Enabled = tsm_match_width.Enabled = tsm_spaceHorizontal.Enabled = tsm_spacevertical.Enabled =  true;
            } else {
                tsb_align_h.Enabled = tsb_align_v.Enabled = tsb_match_height.Enabled = tsm_match_width.Enabled = tsm_spaceHorizontal.Enabled = tsm_spacevertical.Enabled =  false;
            }
        }

        /// <summary>
        /// Identifies the window's content by the softdesk's ID.
        /// </summary>
        protected override string WindowContentID {
            get { return model.SoftdeskID; }
        }

        /// <summary>
        /// Fills the type dropdown from ControlFactory.SupportedControls and selects the first
        /// entry, so SelectedItem is not null when the create tool reads it; setting SelectedIndex
        /// also raises SelectedControlChanged, which does nothing unless the create tool is
        /// checked.
        /// </summary>
        private void SoftdeskDesigner_Load(object sender, EventArgs e) {
            ControlFactory.SupportedControls.ToList().ForEach(n => control_dropdown.Items.Add(n));
            if (control_dropdown.Items.Count > 0)
                control_dropdown.SelectedIndex = 0;
            if (model != null) {
                model.SoftdeskElement.EnableEditMode();
            }
        }

        #region Property Grid

        /// <summary>
        /// Write-only entry point: assigning a selection rebuilds the property grid for it.
        /// </summary>
        public IEnumerable<ISDControl> SelectedObjects {
            set { FilterProperties(value); }
        }

        /// <summary>
        /// Rebuilds the grid for one or more controls. An empty selection clears config and the
        /// grid's object and returns early. Otherwise the root category is named after the single
        /// control's ConfigName, or e.g. "3 Controls" for three.
        /// </summary>
        public void FilterProperties(IEnumerable<ISDControl> controls) {
            config.Clear();
            // ToListIfRequired avoids enumerating the incoming sequence more than once.
            var cons = controls.ToListIfRequired();
            if (cons.Empty()) {
                lumosPropertyGrid1.SelectedObject = null;
                return;
            } else {
                config.AddRange(cons.Select(c => new ParameterableConfigurableAdapter<Kernel.GenericParameter>(c,  c.Type)));
            }
            var name = config.Count == 1 ? (config[0]).ConfigName : T._("{0} Controls", config.Count);

            lumosPropertyGrid1.Clear();
            var root = lumosPropertyGrid1.AppendRootCategory(0, name);
            try {
                Dictionary<string, PropertyEnumerator> cats = new Dictionary<string, PropertyEnumerator>();
                // Parameters are grouped by their combined root and sub category, so each group
                // ends up under one leaf node of the category tree.
                foreach (var group in
                    config.ParametersMerged().GroupBy(c => Kernel.ParameterCategory.Combine(c.RootCategory, c.Category, true)).Where(c => c.Any())) {
                    var lastcat = root;
                    // Walks the category chain from top to leaf. The cats dictionary is keyed by
                    // category ID, so shared prefixes reuse one grid node; e.g. groups A>B and A>C
                    // create A once with B and C below it. lastcat ends on the leaf, where the
                    // group's properties are added.
                    for (var category = group.Key; category != null; category = category.SubCategory) {
                        if (!cats.ContainsKey(category.ID)) {
                            cats[category.ID] = lastcat = lumosPropertyGrid1.AppendSubCategory(lastcat, category.ID.GetHashCode(), category.Name);
                            lastcat.Property.Tag = category;
                        } else
                            lastcat = cats[category.ID];

                    }
                    foreach (var p in group) {
                        // The wrapper sends grid reads, writes and validation to GetParameter,
                        // SetParameter and TestParameter, so every edit goes through config rather
                        // than to one object directly.
                        var wrapper = new PropertyToMethodWrapper<Kernel.GenericParameter>(p, GetParameter, SetParameter, SetParameter, TestParameter, p);
                        // Read-only parameters cannot be edited; the others are written as soon as
                        // the grid changes them.
                        wrapper.Mode = p.IsReadonly ? PropertyToMethodWrapper<Kernel.GenericParameter>.EWrapperMode.READONLY : PropertyToMethodWrapper<Kernel.GenericParameter>.EWrapperMode.INSTANT;
                        var attributes = UIEditorManager.getInstance().getAttributesForParameterBase(p);
                        var name2 = p.DisplayName;
                        // A unit is shown in the label, e.g. "Width" with unit "px" becomes "Width
                        // (px)"; the label's hash also serves as the property ID.
                        if (!String.IsNullOrWhiteSpace(p.Unit))
                            name2 += " (" + p.Unit + ")";
                        var prop = lumosPropertyGrid1.AppendProperty(lastcat, name2.GetHashCode(), name2, wrapper, "Value", "", attributes.ToArray());
                        prop.Property.Value.ReadOnly = p.IsReadonly;
                        prop.Property.Comment = p.Description;
                    }
                }
            } catch (Exception exc) {
                // Any failure while building is logged and the grid keeps whatever was appended up
                // to that point.
                log.Error(String.Empty, exc);
            }
        }

        /// <summary>
        /// Same grid construction as the control overload, but for the softdesk's own settings;
        /// config holds exactly one adapter named after the desk's type name, so the root category
        /// takes that adapter's ConfigName.
        /// </summary>
        public void FilterProperties(Softdesk desk) {
            config.Clear();
            if (desk == null) {
                lumosPropertyGrid1.SelectedObject = null;
                return;
            } else {
                config.Add(new ParameterableConfigurableAdapter<Kernel.GenericParameter>(desk, desk.GetType().Name));
            }
            var name = config.Count == 1 ? (config[0]).ConfigName : T._("{0} Controls", config.Count);

            lumosPropertyGrid1.Clear();
            var root = lumosPropertyGrid1.AppendRootCategory(0, name);
            try {
                Dictionary<string, PropertyEnumerator> cats = new Dictionary<string, PropertyEnumerator>();
                foreach (var group in
                    config.ParametersMerged().GroupBy(c => Kernel.ParameterCategory.Combine(c.RootCategory, c.Category, true)).Where(c => c.Any())) {
                    var lastcat = root;
                    for (var category = group.Key; category != null; category = category.SubCategory) {
                        if (!cats.ContainsKey(category.ID)) {
                            cats[category.ID] = lastcat = lumosPropertyGrid1.AppendSubCategory(lastcat, category.ID.GetHashCode(), category.Name);
                            lastcat.Property.Tag = category;
                        } else
                            lastcat = cats[category.ID];

                    }
                    foreach (var p in group) {
                        var wrapper = new PropertyToMethodWrapper<Kernel.GenericParameter>(p, GetParameter, SetParameter, SetParameter, TestParameter, p);
                        wrapper.Mode = p.IsReadonly ? PropertyToMethodWrapper<Kernel.GenericParameter>.EWrapperMode.READONLY : PropertyToMethodWrapper<Kernel.GenericParameter>.EWrapperMode.INSTANT;
                        var attributes = UIEditorManager.getInstance().getAttributesForParameterBase(p);
                        var name2 = p.DisplayName;
                        if (!String.IsNullOrWhiteSpace(p.Unit))
                            name2 += " (" + p.Unit + ")";
                        var prop = lumosPropertyGrid1.AppendProperty(lastcat, name2.GetHashCode(), name2, wrapper, "Value", "", attributes.ToArray());
                        prop.Property.Value.ReadOnly = p.IsReadonly;
                        prop.Property.Comment = p.Description;
                    }
                }
            } catch (Exception exc) {
                log.Error(String.Empty, exc);
            }
        }

        /// <summary>
        /// With several adapters, each one looks up its own parameter equal to para, and Single
        /// throws unless exactly one matches. An empty config writes nothing; the result is true in
        /// every case.
        /// </summary>
        private bool SetParameter(Kernel.GenericParameter para, object value) {
            if (config.Count > 1) {
                config.ForEach(c => c.setConfigParameter(c.ConfigParameters.Single(d => d.Equals(para)), value));
            } else if (config.Count == 1)
                config[0].setConfigParameter(para, value);
            return true;
        }

        /// <summary>
        /// A value is accepted only if every selected adapter accepts it; with nothing selected
        /// every value passes.
        /// </summary>
        private bool TestParameter(Kernel.GenericParameter para, object value) {
            if (config.Count > 1) {
                return config.All(c => c.testConfigParameter(c.ConfigParameters.Single(d => d.Equals(para)), value));
            } else if (config.Count == 1)
                return config[0].testConfigParameter(para, value);
            else return true;
        }

        /// <summary>
        /// With several adapters the value is returned only when Same() reports all of them agree;
        /// otherwise null, so differing values show as empty in the grid. A single adapter is read
        /// directly, and an empty config gives null.
        /// </summary>
        private object GetParameter(Kernel.GenericParameter para) {
            if (config.Count > 1) {
                var values = config.Select(c => c.getConfigParameter(c.ConfigParameters.Single(d => d.Equals(para)))).ToList();
                if (values.Same())
                    return values.First();
            } else if (config.Count == 1)
                return config[0].getConfigParameter(para);
            return null;
        }

        #endregion

        #region HorizontalFlayout

        /// <summary>
        /// Needs at least two selected controls. Sorts them by left margin, keeps the first one's
        /// left edge, and places each following control right after the previous one's width plus
        /// spacing; e.g. lefts 10 and 100, first width 50, spacing 10 move the second to 70.
        /// </summary>
        public void SpaceSelectedControlsHorizontal(double spacing) {
            if (Manager.ActivatedDesigns == null || Manager.ActivatedDesigns.Count <= 1)
                return;
            var lastPoint = 0.0;
            var designToBeSpaced = Manager.ActivatedDesigns.OrderBy(n => n.Margin.Left).ToList();
            if (designToBeSpaced.Count > 0)
                lastPoint = designToBeSpaced[0].Margin.Left;
            designToBeSpaced.ForEach(n => {
                // The right and bottom margins are set to 0 while the top is kept.
                n.Margin = new Thickness(lastPoint, n.Margin.Top, 0, 0);
                lastPoint += n.Width + spacing;
            });

        }
        #endregion
        #region VerticalFlayout

        /// <summary>
        /// Vertical counterpart: sorts by top margin and stacks each control below the previous
        /// one's height plus spacing; e.g. tops 0 and 80, first height 30, spacing 10 move the
        /// second to 40.
        /// </summary>
        public void SpaceSelectedControlsVertical(double spacing) {
            if (Manager.ActivatedDesigns == null || Manager.ActivatedDesigns.Count <= 1)
                return;
            var lastPoint = 0.0;
            var designToBeSpaced = Manager.ActivatedDesigns.OrderBy(n => n.Margin.Top).ToList();
            if (designToBeSpaced.Count > 0)
                lastPoint = designToBeSpaced[0].Margin.Top;
            designToBeSpaced.ForEach(n => {
                n.Margin = new Thickness(n.Margin.Left, lastPoint, 0, 0);
                lastPoint += n.Height + spacing;
            });

        }
        #endregion

        #region Align Horizontal

        /// <summary>
        /// Gives every selected control the top margin of the first entry in ActivatedDesigns (its
        /// position in the list, not its position on screen), clamping a negative value to 0; e.g.
        /// a first top of -5 puts every control at top 0. Left margins stay unchanged.
        /// </summary>
        public void AlignSelectedControlsHorizontal() {
            if (Manager.ActivatedDesigns == null || Manager.ActivatedDesigns.Count <= 1)
                return;
            var minVal = 0.0;

            if (Manager.ActivatedDesigns.Count > 0)
                minVal = Manager.ActivatedDesigns[0].Margin.Top;
            if (minVal < 0)
                minVal = 0;
            Manager.ActivatedDesigns.ForEach(n => n.Margin = new Thickness(n.Margin.Left, minVal, 0, 0));
        }

        /// <summary>
        /// Same as above using the first entry's left margin, so the controls line up in one column
        /// while their tops stay unchanged.
        /// </summary>
        public void AlignSelectedControlsVertical() {
            if (Manager.ActivatedDesigns == null || Manager.ActivatedDesigns.Count <= 1)
                return;
            var minVal = 0.0;
            if (Manager.ActivatedDesigns.Count > 0)
                minVal = Manager.ActivatedDesigns[0].Margin.Left;
            if (minVal < 0)
                minVal = 0;
            Manager.ActivatedDesigns.ForEach(n => n.Margin = new Thickness(minVal, n.Margin.Top, 0, 0));
        }
        #endregion


        /// <summary>
        /// Toggles preview mode. Leaving edit mode hides the property grid panel, shows the green
        /// banner and disables the layout and create tools.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e) {
            if (EditingSoftdesk.IsEditMode) {
                EditingSoftdesk.DisableEditMode();

                splitContainer1.Panel2.Visible = false;
                pnl_previewMode.Visible = true;
                pnl_previewMode.BackColor = System.Drawing.Color.LimeGreen;
                lbl_previewmode.ForeColor = System.Drawing.Color.White;
                lbl_previewmode.BackColor = System.Drawing.Color.LimeGreen;


                tsb_align_h.Enabled = tsb_align_v.Enabled = tsb_match_height.Enabled = tsm_match_width.Enabled = tsm_spaceHorizontal.Enabled = tsm_spacevertical.Enabled = control_dropdown.Enabled = createElemenTool.Enabled = false;

            } else {
                EditingSoftdesk.EnableEditMode();
                splitContainer1.Panel2.Visible = true;
                pnl_previewMode.Visible = false;


                // Coming back re-enables all of them at once; the multi-selection tools are set by
                // selection count again on the next ActivatedDesigns change.
                tsb_align_h.Enabled = tsb_align_v.Enabled = tsb_match_height.Enabled = tsm_match_width.Enabled = tsm_spaceHorizontal.Enabled = tsm_spacevertical.Enabled = control_dropdown.Enabled = createElemenTool.Enabled = true;
            }
        }

        /// <summary>
        /// The element is detached from softdeskHost before the host is disposed, so it is no
        /// longer parented by a disposed host.
        /// </summary>
        private void DesignerClosing(object sender, FormClosingEventArgs e) {
            EditingSoftdesk.HarddeleteControls();
            EditingSoftdesk.DisableEditMode();
            softdeskHost.Child = null;
            softdeskHost.Dispose();
        }

        /// <summary>
        /// createElemenTool uses CheckOnClick, so Checked already holds the new state when Click
        /// runs: checked shows a preview of the chosen type, unchecked removes it.
        /// </summary>
        private void tsb_CreateElement_Click(object sender, EventArgs e) {
            if (createElemenTool.Checked)
                SetDesigningControl(control_dropdown.SelectedItem.ToString());
            else
                ClearDesigningControl();
        }


        /// <summary>
        /// Ignores type names that ControlFactory does not list. Any previous preview is taken off
        /// the canvas first, so only one preview exists at a time.
        /// </summary>
        public void SetDesigningControl(string typename) {
            if (ControlFactory.SupportedControls.Contains(typename)) {
                if (EditingSoftdesk.PreviewControl != null)
                    if (EditingSoftdesk.MainCanvas.Children.Contains(EditingSoftdesk.PreviewControl))
                        EditingSoftdesk.MainCanvas.Children.Remove(EditingSoftdesk.PreviewControl);
                EditingSoftdesk.PreviewControl = ControlFactory.CreateControlFromType(typename, null, "PreviewElement", 0, 0, null, null);
                var preview = EditingSoftdesk.PreviewControl;
                if (preview!=null) {
                    // The preview is drawn half transparent and disabled, so it shows placement
                    // without reacting to input.
                    preview.IsEnabled = false;
                    preview.Opacity = 0.5;

                    // Removing before adding keeps the element from being added twice and makes it
                    // the canvas's last child.
                    EditingSoftdesk.MainCanvas.Children.Remove(EditingSoftdesk.PreviewControl);
                    EditingSoftdesk.MainCanvas.Children.Add(EditingSoftdesk.PreviewControl);
                }
            }
        }

        /// <summary>
        /// Also unchecks the create tool, but only when a preview existed.
        /// </summary>
        public void ClearDesigningControl() {
            if (EditingSoftdesk.PreviewControl != null) {
                if (EditingSoftdesk.MainCanvas.Children.Contains(EditingSoftdesk.PreviewControl))
                    EditingSoftdesk.MainCanvas.Children.Remove(EditingSoftdesk.PreviewControl);
                EditingSoftdesk.PreviewControl = null;
                createElemenTool.Checked = false;
            }
        }

        /// <summary>
        /// Swaps the preview to the new type when the dropdown changes while the create tool is
        /// active.
        /// </summary>
        private void SelectedControlChanged(object sender, EventArgs e) {
            if (createElemenTool.Checked)
                SetDesigningControl(control_dropdown.SelectedItem.ToString());
        }

        private void tsm_match_height_average_Click(object sender, EventArgs e) {
            SetMatchHeightMode(EHeightMode.AVERAGE);
        }

        private void tsm_match_height_longest_Click(object sender, EventArgs e) {
            SetMatchHeightMode(EHeightMode.LONGEST);
        }

        private void tsm_match_height_shortest_Click(object sender, EventArgs e) {
            SetMatchHeightMode(EHeightMode.SHORTEST);
        }

        /// <summary>
        /// Only records the mode and shows it: one item is checked like a radio group and the split
        /// button takes that item's image. Nothing is resized until ApplyHeightMode runs.
        /// </summary>
        private void SetMatchHeightMode(EHeightMode mode) {
            tsm_match_height_average.Checked = false;
            tsm_match_height_longest.Checked = false;
            tsm_match_height_shortest.Checked = false;
            heightmode = mode;

            if (mode == EHeightMode.AVERAGE) {
                tsm_match_height_average.Checked = true;
                tsb_match_height.Image = tsm_match_height_average.Image;
            } else if (mode == EHeightMode.SHORTEST) {
                tsm_match_height_shortest.Checked = true;
                tsb_match_height.Image = tsm_match_height_shortest.Image;
            } else if (mode == EHeightMode.LONGEST) {
                tsm_match_height_longest.Checked = true;
                tsb_match_height.Image = tsm_match_height_longest.Image;
            }

        }

        /// <summary>
        /// Sets every selected control to one height; e.g. heights 20, 40, 60 give 40 for AVERAGE,
        /// 20 for SHORTEST and 60 for LONGEST. The 50.0 start value is used only if no mode
        /// matches. A single selected control is also processed.
        /// </summary>
        private void ApplyHeightMode() {
            if (Manager.ActivatedDesigns != null && Manager.ActivatedDesigns.Count > 0) {
                double newHeight = 50.0;
                if (heightmode == EHeightMode.AVERAGE)
                    newHeight = Manager.ActivatedDesigns.Average(n => n.Height);
                else if (heightmode == EHeightMode.SHORTEST)
                    newHeight = Manager.ActivatedDesigns.Min(n => n.Height);
                else if (heightmode == EHeightMode.LONGEST)
                    newHeight = Manager.ActivatedDesigns.Max(n => n.Height);
                Manager.ActivatedDesigns.ForEach(n => n.Height = newHeight);
            }
        }

        /// <summary>
        /// Width counterpart of SetMatchHeightMode; the "widest" item stands for LONGEST and the
        /// "smallest" item for SHORTEST.
        /// </summary>
        private void SetMatchWidthMode(EWidthMode mode) {
            tsm_match_width_average.Checked = false;
            tsm_match_width_smallest.Checked = false;
            tsm_match_width_widest.Checked = false;
            widthmode = mode;

            if (mode == EWidthMode.AVERAGE) {
                tsm_match_width_average.Checked = true;
                tsm_match_width.Image = tsm_match_width_average.Image;
            } else if (mode == EWidthMode.LONGEST) {
                tsm_match_width_widest.Checked = true;
                tsm_match_width.Image = tsm_match_width_widest.Image;
            } else if (mode == EWidthMode.SHORTEST) {
                tsm_match_width_smallest.Checked = true;
                tsm_match_width.Image = tsm_match_width_smallest.Image;
            }
        }

        /// <summary>
        /// Sets every selected control to one width chosen the same way as in ApplyHeightMode, e.g.
        /// widths 30 and 50 give 40 for AVERAGE.
        /// </summary>
        private void ApplyWidthMode() {
            if (Manager.ActivatedDesigns != null && Manager.ActivatedDesigns.Count > 0) {
                double newWidth = 50.0;
                if (widthmode == EWidthMode.AVERAGE)
                    newWidth = Manager.ActivatedDesigns.Average(n => n.Width);
                else if (widthmode == EWidthMode.SHORTEST)
                    newWidth = Manager.ActivatedDesigns.Min(n => n.Width);
                else if (widthmode == EWidthMode.LONGEST)
                    newWidth = Manager.ActivatedDesigns.Max(n => n.Width);
                Manager.ActivatedDesigns.ForEach(n => n.Width = newWidth);
            }
        }

        /// <summary>
        /// Clicking the button part of the split button applies the stored mode; the dropdown items
        /// only change the mode.
        /// </summary>
        private void tsb_match_height_ButtonClick(object sender, EventArgs e) {
            ApplyHeightMode();
        }

        private void tsm_match_width_average_Click(object sender, EventArgs e) {
            SetMatchWidthMode(EWidthMode.AVERAGE);
        }

        private void tsm_match_width_widest_Click(object sender, EventArgs e) {
            SetMatchWidthMode(EWidthMode.LONGEST);
        }

        private void tsm_match_width_smallest_Click(object sender, EventArgs e) {
            SetMatchWidthMode(EWidthMode.SHORTEST);
        }

        private void tsm_match_width_ButtonClick(object sender, EventArgs e) {
            ApplyWidthMode();
        }

        private void SpaceValueKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.D0)
                e.Handled = true;
        }

        private void tsb_align_h_Click(object sender, EventArgs e) {
            AlignSelectedControlsHorizontal();
        }

        /// <summary>
        /// The spacing comes from the toolbar text box as a whole number (10 by default); text that
        /// does not parse leaves the layout unchanged.
        /// </summary>
        private void tsm_spaceHorizontal_Click(object sender, EventArgs e) {
            int val = 0;
            if (int.TryParse(tsm_space_value.Text, out val)) {
                SpaceSelectedControlsHorizontal(val);
            }
        }

        private void tsm_spacevertical_Click(object sender, EventArgs e) {
            int val = 0;
            if (int.TryParse(tsm_space_value.Text, out val)) {
                SpaceSelectedControlsVertical(val);
            }
        }

        private void tsb_align_v_Click(object sender, EventArgs e) {
            AlignSelectedControlsVertical();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
            EditingSoftdesk.CopySelectionToClipboard();
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
            EditingSoftdesk.PasteClipboard();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e) {
            // Iterates a copy, so the loop is unaffected if Delete changes ActivatedDesigns.
            foreach (var item in Manager.ActivatedDesigns.ToArray()) {
                item.Delete();
            }
        }

        /// <summary>
        /// Shows the softdesk's own settings in the grid instead of the selected controls.
        /// </summary>
        private void editSoftdeskOptionsToolStripMenuItem_Click(object sender, EventArgs e) {
            FilterProperties(EditingSoftdesk);
        }

        /// <summary>
        /// Only controls whose parent is a Grid are moved: each goes to child index 0 and records 0
        /// in ControlIndex.
        /// </summary>
        private void sendToBackToolStripMenuItem_Click(object sender, EventArgs e) {
            Manager.ActivatedDesigns.ForEach(n => {
                var temp = n.Parent as Grid;
                if (temp != null) {
                    n.ControlIndex = 0;
                    temp.Children.Remove(n);
                    temp.Children.Insert(0, n);
                }
            });
        }

        /// <summary>
        /// Serializes the softdesk's ManagedTreeItem to an XML string and writes it to the console;
        /// an error is written too and then rethrown. The menu item is created hidden.
        /// </summary>
        private void exportToolStripMenuItem_Click(object sender, EventArgs e) {
            ManagedTreeItem saveToManagedTreeItem = EditingSoftdesk.SaveToManagedTreeItem();
            try {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ManagedTreeItem));
                String result = "";
                using (StringWriter sw = new StringWriter()) {
                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sw)) {
                        xmlSerializer.Serialize(writer, saveToManagedTreeItem);
                        result = sw.ToString();
                        Console.WriteLine(result);
                    }
                }

            } catch (Exception e2) {
                Console.WriteLine(e2);
                throw;
            }

        }

        private void resetTranslateScaleToolStripMenuItem_Click(object sender, EventArgs e) {
            model.SoftdeskElement.ResetTranslateScale();
        }

        /// <summary>
        /// ControlIndex is taken from the child count before the Remove, so the Insert puts the
        /// control last; e.g. with 5 children it gets index 4, and after removal 4 remain, so index
        /// 4 is the end.
        /// </summary>
        private void bringToFrontToolStripMenuItem_Click(object sender, EventArgs e) {
            Manager.ActivatedDesigns.ForEach(n => {
                var grid = n.Parent as Grid;
                if (grid != null) {
                    n.ControlIndex = grid.Children.Count - 1;
                    grid.Children.Remove(n);
                    grid.Children.Insert(n.ControlIndex, n);
                }
            });
        }

        /// <summary>
        /// Resets the element's translation and scale like the Desk menu entry; the null checks
        /// make it do nothing without a model or element.
        /// </summary>
        private void resetLayoutToolStripMenuItem_Click(object sender, EventArgs e) {
            model?.SoftdeskElement?.ResetTranslateScale();
        }

        /// <summary>
        /// Also unsubscribes from ActivatedDesigns when disposing, so manager events no longer
        /// reach this window's controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            if (disposing && Manager != null)
                Manager.ActivatedDesigns.CollectionChanged -= ActivatedDesigns_CollectionChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: toolbar on top; a split container with the softdesk host and the
        /// hidden preview banner on the left and the property grid on the right; the context menu
        /// for copy, paste, delete and ordering; and the Load and FormClosing handlers.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftdeskDesigner));
            this.lumosPropertyGrid1 = new Lumos.GUI.Controls.LumosPropertyGrid();
            this.menuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.controlsToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.cutToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.pasteToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.deleteToolStripMenuItem = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.sendToBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bringToFrontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.resetLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pnl_desk = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.softdeskHost = new System.Windows.Forms.Integration.ElementHost();
            this.pnl_previewMode = new System.Windows.Forms.Panel();
            this.lbl_previewmode = new System.Windows.Forms.Label();
            this.toolStrip1 = new LumosControls.Controls.ToolStrip.LumosToolStrip();
            this.toolStripDropDownButton1 = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
            this.editSoftdeskOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetTranslateScaleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsb_align_h = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsb_align_v = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsb_match_height = new System.Windows.Forms.ToolStripSplitButton();
            this.tsm_match_height_average = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.tsm_match_height_longest = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.tsm_match_height_shortest = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.tsm_match_width = new System.Windows.Forms.ToolStripSplitButton();
            this.tsm_match_width_average = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.tsm_match_width_widest = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.tsm_match_width_smallest = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
            this.toolStripButton1 = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsm_spaceHorizontal = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsm_spacevertical = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.tsm_space_value = new LumosControls.Controls.ToolStrip.LumosToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.createElemenTool = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
            this.control_dropdown = new LumosControls.Controls.ToolStrip.LumosToolStripComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.lumosPropertyGrid1)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.pnl_desk.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pnl_previewMode.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lumosPropertyGrid1
            // 
            this.lumosPropertyGrid1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lumosPropertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lumosPropertyGrid1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lumosPropertyGrid1.HandlerFactory = null;
            this.lumosPropertyGrid1.LazyLoading = true;
            this.lumosPropertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.lumosPropertyGrid1.Name = "lumosPropertyGrid1";
            this.lumosPropertyGrid1.PropertyVerticalMargin = 10;
            this.lumosPropertyGrid1.Size = new System.Drawing.Size(374, 909);
            this.lumosPropertyGrid1.TabIndex = 4;
            this.lumosPropertyGrid1.Text = "lumosPropertyGrid1";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.controlsToolStripMenuItem,
            this.toolStripSeparator,
            this.copyToolStripMenuItem,
            this.cutToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator5,
            this.sendToBackToolStripMenuItem,
            this.bringToFrontToolStripMenuItem,
            this.toolStripSeparator7,
            this.resetLayoutToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(181, 220);
            this.menuStrip1.Text = "menuStrip1";
            // 
            // controlsToolStripMenuItem
            // 
            this.controlsToolStripMenuItem.Name = "controlsToolStripMenuItem";
            this.controlsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.controlsToolStripMenuItem.Text = "All Controls";
            this.controlsToolStripMenuItem.Visible = false;
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(177, 6);
            this.toolStripSeparator.Visible = false;
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.cutToolStripMenuItem.Text = "Cut";
            this.cutToolStripMenuItem.Visible = false;
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.pasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.deleteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(177, 6);
            // 
            // sendToBackToolStripMenuItem
            // 
            this.sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
            this.sendToBackToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.sendToBackToolStripMenuItem.Text = "Send to Back";
            this.sendToBackToolStripMenuItem.Click += new System.EventHandler(this.sendToBackToolStripMenuItem_Click);
            // 
            // bringToFrontToolStripMenuItem
            // 
            this.bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
            this.bringToFrontToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.bringToFrontToolStripMenuItem.Text = "Bring to front";
            this.bringToFrontToolStripMenuItem.Click += new System.EventHandler(this.bringToFrontToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(177, 6);
            // 
            // resetLayoutToolStripMenuItem
            // 
            this.resetLayoutToolStripMenuItem.Name = "resetLayoutToolStripMenuItem";
            this.resetLayoutToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.resetLayoutToolStripMenuItem.Text = "Reset Layout";
            this.resetLayoutToolStripMenuItem.Click += new System.EventHandler(this.resetLayoutToolStripMenuItem_Click);
            // 
            // pnl_desk
            // 
            this.pnl_desk.Controls.Add(this.splitContainer1);
            this.pnl_desk.Controls.Add(this.toolStrip1);
            this.pnl_desk.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_desk.Location = new System.Drawing.Point(0, 0);
            this.pnl_desk.Name = "pnl_desk";
            this.pnl_desk.Size = new System.Drawing.Size(1905, 948);
            this.pnl_desk.TabIndex = 2;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 39);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.softdeskHost);
            this.splitContainer1.Panel1.Controls.Add(this.pnl_previewMode);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lumosPropertyGrid1);
            this.splitContainer1.Size = new System.Drawing.Size(1905, 909);
            this.splitContainer1.SplitterDistance = 1527;
            this.splitContainer1.TabIndex = 14;
            // 
            // softdeskHost
            // 
            this.softdeskHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.softdeskHost.Location = new System.Drawing.Point(0, 41);
            this.softdeskHost.Name = "softdeskHost";
            this.softdeskHost.Size = new System.Drawing.Size(1527, 868);
            this.softdeskHost.TabIndex = 0;
            this.softdeskHost.Text = "elementHost1";
            this.softdeskHost.Child = null;
            // 
            // pnl_previewMode
            // 
            this.pnl_previewMode.BackColor = System.Drawing.Color.LimeGreen;
            this.pnl_previewMode.Controls.Add(this.lbl_previewmode);
            this.pnl_previewMode.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_previewMode.Location = new System.Drawing.Point(0, 0);
            this.pnl_previewMode.Name = "pnl_previewMode";
            this.pnl_previewMode.Size = new System.Drawing.Size(1527, 41);
            this.pnl_previewMode.TabIndex = 1;
            this.pnl_previewMode.Visible = false;
            // 
            // lbl_previewmode
            // 
            this.lbl_previewmode.BackColor = System.Drawing.Color.LimeGreen;
            this.lbl_previewmode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_previewmode.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_previewmode.ForeColor = System.Drawing.Color.White;
            this.lbl_previewmode.Location = new System.Drawing.Point(0, 0);
            this.lbl_previewmode.Name = "lbl_previewmode";
            this.lbl_previewmode.Size = new System.Drawing.Size(1527, 41);
            this.lbl_previewmode.TabIndex = 0;
            this.lbl_previewmode.Text = "PREVIEW MODE";
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.BackColor = System.Drawing.Color.Gray;
            this.toolStrip1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButton1,
            this.toolStripSeparator1,
            this.tsb_align_h,
            this.tsb_align_v,
            this.toolStripSeparator2,
            this.tsb_match_height,
            this.tsm_match_width,
            this.toolStripButton1,
            this.toolStripSeparator3,
            this.tsm_spaceHorizontal,
            this.tsm_spacevertical,
            this.tsm_space_value,
            this.toolStripSeparator4,
            this.createElemenTool,
            this.control_dropdown});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1905, 39);
            this.toolStrip1.TabIndex = 13;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editSoftdeskOptionsToolStripMenuItem,
            this.toolStripSeparator6,
            this.exportToolStripMenuItem,
            this.resetTranslateScaleToolStripMenuItem});
            this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(53, 36);
            this.toolStripDropDownButton1.Text = "Desk";
            this.toolStripDropDownButton1.ToolTipText = "File";
            // 
            // editSoftdeskOptionsToolStripMenuItem
            // 
            this.editSoftdeskOptionsToolStripMenuItem.Name = "editSoftdeskOptionsToolStripMenuItem";
            this.editSoftdeskOptionsToolStripMenuItem.Size = new System.Drawing.Size(211, 22);
            this.editSoftdeskOptionsToolStripMenuItem.Text = "Edit Softdesk Options";
            this.editSoftdeskOptionsToolStripMenuItem.Click += new System.EventHandler(this.editSoftdeskOptionsToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(208, 6);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(211, 22);
            this.exportToolStripMenuItem.Text = "Export";
            this.exportToolStripMenuItem.Visible = false;
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // resetTranslateScaleToolStripMenuItem
            // 
            this.resetTranslateScaleToolStripMenuItem.Name = "resetTranslateScaleToolStripMenuItem";
            this.resetTranslateScaleToolStripMenuItem.Size = new System.Drawing.Size(211, 22);
            this.resetTranslateScaleToolStripMenuItem.Text = "Reset Translate/Scale";
            this.resetTranslateScaleToolStripMenuItem.Click += new System.EventHandler(this.resetTranslateScaleToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
            // 
            // tsb_align_h
            // 
            this.tsb_align_h.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsb_align_h.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_align_h_32;
            this.tsb_align_h.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsb_align_h.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsb_align_h.Name = "tsb_align_h";
            this.tsb_align_h.Size = new System.Drawing.Size(36, 36);
            this.tsb_align_h.Text = "Align Horizontal";
            this.tsb_align_h.ToolTipText = "Align Horizontal";
            this.tsb_align_h.Click += new System.EventHandler(this.tsb_align_h_Click);
            // 
            // tsb_align_v
            // 
            this.tsb_align_v.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsb_align_v.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_align_v_32;
            this.tsb_align_v.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsb_align_v.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsb_align_v.Name = "tsb_align_v";
            this.tsb_align_v.Size = new System.Drawing.Size(36, 36);
            this.tsb_align_v.Text = "Align Vertical";
            this.tsb_align_v.ToolTipText = "Align Vertical";
            this.tsb_align_v.Click += new System.EventHandler(this.tsb_align_v_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 39);
            // 
            // tsb_match_height
            // 
            this.tsb_match_height.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsb_match_height.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_match_height_average,
            this.tsm_match_height_longest,
            this.tsm_match_height_shortest});
            this.tsb_match_height.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_height_average32;
            this.tsb_match_height.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsb_match_height.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsb_match_height.Name = "tsb_match_height";
            this.tsb_match_height.Size = new System.Drawing.Size(48, 36);
            this.tsb_match_height.Text = "Match Height";
            this.tsb_match_height.ButtonClick += new System.EventHandler(this.tsb_match_height_ButtonClick);
            // 
            // tsm_match_height_average
            // 
            this.tsm_match_height_average.Checked = true;
            this.tsm_match_height_average.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsm_match_height_average.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_height_average32;
            this.tsm_match_height_average.Name = "tsm_match_height_average";
            this.tsm_match_height_average.Size = new System.Drawing.Size(128, 22);
            this.tsm_match_height_average.Text = "Average";
            this.tsm_match_height_average.Click += new System.EventHandler(this.tsm_match_height_average_Click);
            // 
            // tsm_match_height_longest
            // 
            this.tsm_match_height_longest.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_height_max32;
            this.tsm_match_height_longest.Name = "tsm_match_height_longest";
            this.tsm_match_height_longest.Size = new System.Drawing.Size(128, 22);
            this.tsm_match_height_longest.Text = "longest";
            this.tsm_match_height_longest.Click += new System.EventHandler(this.tsm_match_height_longest_Click);
            // 
            // tsm_match_height_shortest
            // 
            this.tsm_match_height_shortest.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_height_min32;
            this.tsm_match_height_shortest.Name = "tsm_match_height_shortest";
            this.tsm_match_height_shortest.Size = new System.Drawing.Size(128, 22);
            this.tsm_match_height_shortest.Text = "shortest";
            this.tsm_match_height_shortest.Click += new System.EventHandler(this.tsm_match_height_shortest_Click);
            // 
            // tsm_match_width
            // 
            this.tsm_match_width.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsm_match_width.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_match_width_average,
            this.tsm_match_width_widest,
            this.tsm_match_width_smallest});
            this.tsm_match_width.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_width_average32;
            this.tsm_match_width.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsm_match_width.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsm_match_width.Name = "tsm_match_width";
            this.tsm_match_width.Size = new System.Drawing.Size(48, 36);
            this.tsm_match_width.Text = "Match WIdth";
            this.tsm_match_width.ButtonClick += new System.EventHandler(this.tsm_match_width_ButtonClick);
            // 
            // tsm_match_width_average
            // 
            this.tsm_match_width_average.Checked = true;
            this.tsm_match_width_average.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsm_match_width_average.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_width_average32;
            this.tsm_match_width_average.Name = "tsm_match_width_average";
            this.tsm_match_width_average.Size = new System.Drawing.Size(128, 22);
            this.tsm_match_width_average.Text = "Average";
            this.tsm_match_width_average.Click += new System.EventHandler(this.tsm_match_width_average_Click);
            // 
            // tsm_match_width_widest
            // 
            this.tsm_match_width_widest.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_width_max32;
            this.tsm_match_width_widest.Name = "tsm_match_width_widest";
            this.tsm_match_width_widest.Size = new System.Drawing.Size(128, 22);
            this.tsm_match_width_widest.Text = "widest";
            this.tsm_match_width_widest.Click += new System.EventHandler(this.tsm_match_width_widest_Click);
            // 
            // tsm_match_width_smallest
            // 
            this.tsm_match_width_smallest.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_match_width_min32;
            this.tsm_match_width_smallest.Name = "tsm_match_width_smallest";
            this.tsm_match_width_smallest.Size = new System.Drawing.Size(128, 22);
            this.tsm_match_width_smallest.Text = "smallest";
            this.tsm_match_width_smallest.Click += new System.EventHandler(this.tsm_match_width_smallest_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_preview_32;
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton1.Text = "Toggle Preview";
            this.toolStripButton1.ToolTipText = "Switch to a Preview Mode to test Controls.";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 39);
            // 
            // tsm_spaceHorizontal
            // 
            this.tsm_spaceHorizontal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsm_spaceHorizontal.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_space_horizontal;
            this.tsm_spaceHorizontal.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsm_spaceHorizontal.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsm_spaceHorizontal.Name = "tsm_spaceHorizontal";
            this.tsm_spaceHorizontal.Size = new System.Drawing.Size(36, 36);
            this.tsm_spaceHorizontal.Text = "Space Horizontal";
            this.tsm_spaceHorizontal.ToolTipText = "Space Horizontal";
            this.tsm_spaceHorizontal.Click += new System.EventHandler(this.tsm_spaceHorizontal_Click);
            // 
            // tsm_spacevertical
            // 
            this.tsm_spacevertical.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsm_spacevertical.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_space_vertical;
            this.tsm_spacevertical.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsm_spacevertical.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsm_spacevertical.Name = "tsm_spacevertical";
            this.tsm_spacevertical.Size = new System.Drawing.Size(36, 36);
            this.tsm_spacevertical.Text = "Space Vertical";
            this.tsm_spacevertical.ToolTipText = "Space Vertical";
            this.tsm_spacevertical.Click += new System.EventHandler(this.tsm_spacevertical_Click);
            // 
            // tsm_space_value
            // 
            this.tsm_space_value.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.tsm_space_value.Name = "tsm_space_value";
            this.tsm_space_value.Size = new System.Drawing.Size(100, 39);
            this.tsm_space_value.Text = "10";
            this.tsm_space_value.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SpaceValueKeyDown);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 39);
            // 
            // createElemenTool
            // 
            this.createElemenTool.CheckOnClick = true;
            this.createElemenTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.createElemenTool.Image = global::Lumos.GUI.Properties.ResourceImages32.sd_add_control;
            this.createElemenTool.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.createElemenTool.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.createElemenTool.Name = "createElemenTool";
            this.createElemenTool.Size = new System.Drawing.Size(36, 36);
            this.createElemenTool.Text = "Create Control";
            this.createElemenTool.ToolTipText = "Create Control";
            this.createElemenTool.Click += new System.EventHandler(this.tsb_CreateElement_Click);
            // 
            // control_dropdown
            // 
            this.control_dropdown.DropDownHeight = 1;
            this.control_dropdown.DropDownWidth = 200;
            this.control_dropdown.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.control_dropdown.MaxDropDownItems = 13;
            this.control_dropdown.Name = "control_dropdown";
            this.control_dropdown.Size = new System.Drawing.Size(200, 36);
            this.control_dropdown.SelectedIndexChanged += new System.EventHandler(this.SelectedControlChanged);
            // 
            // SoftdeskDesigner
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1905, 948);
            this.ContextMenuStrip = this.menuStrip1;
            this.Controls.Add(this.pnl_desk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "SoftdeskDesigner";
            this.Text = "Softdesk Designer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DesignerClosing);
            this.Load += new System.EventHandler(this.SoftdeskDesigner_Load);
            ((System.ComponentModel.ISupportInitialize)(this.lumosPropertyGrid1)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.pnl_desk.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.pnl_previewMode.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Set to true once TranslateForm has finished without an exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces the toolbar and menu texts with localized strings looked up by key, each with
        /// the English text as fallback; if one lookup throws, a warning is logged and the
        /// remaining texts keep their designer values.
        /// </summary>
        private void TranslateForm() {
            try {
                controlsToolStripMenuItem.Text = T._p("SoftdeskDesigner.controlsToolStripMenuItem.Text", "All Controls");
                toolStripDropDownButton1.Text = T._p("SoftdeskDesigner.toolStripDropDownButton1.Text", "File");
                tsb_align_h.Text = T._p("SoftdeskDesigner.tsb_align_h.Text", "Align Horizontal");
                tsb_align_v.Text = T._p("SoftdeskDesigner.tsb_align_v.Text", "Align Vertical");
                tsb_match_height.Text = T._p("SoftdeskDesigner.tsb_match_height.Text", "Match Height");
                tsm_match_height_average.Text = T._p("SoftdeskDesigner.tsm_match_height_average.Text", "Average");
                tsm_match_height_longest.Text = T._p("SoftdeskDesigner.tsm_match_height_longest.Text", "longest");
                tsm_match_height_shortest.Text = T._p("SoftdeskDesigner.tsm_match_height_shortest.Text", "shortest");
                tsm_match_width.Text = T._p("SoftdeskDesigner.tsm_match_width.Text", "Match WIdth");
                tsm_match_width_average.Text = T._p("SoftdeskDesigner.tsm_match_width_average.Text", "Average");
                tsm_match_width_widest.Text = T._p("SoftdeskDesigner.tsm_match_width_widest.Text", "widest");
                tsm_match_width_smallest.Text = T._p("SoftdeskDesigner.tsm_match_width_smallest.Text", "smallest");
                toolStripButton1.Text = T._p("SoftdeskDesigner.toolStripButton1.Text", "Toggle Preview");
                toolStripButton1.ToolTipText = T._p("SoftdeskDesigner.toolStripButton1.ToolTipText", "Switch to a Preview Mode to test Controls.");
                tsm_spaceHorizontal.Text = T._p("SoftdeskDesigner.tsm_spaceHorizontal.Text", "Space Horizontal");
                tsm_spacevertical.Text = T._p("SoftdeskDesigner.tsm_spacevertical.Text", "Space Vertical");
                createElemenTool.Text = T._p("SoftdeskDesigner.createElemenTool.Text", "Create Control");
                this.Text = T._p("SoftdeskDesigner.Text", "Softdesk Designer");
                IsInitTranslated = true;
            } catch (Exception exc) {
                log.Warn("Unable to Translate Form: {0}", exc, exc.Message);
            }
        }

        /// <summary>
        /// Selects how ApplyHeightMode picks the common height: mean, minimum or maximum of the
        /// selected controls.
        /// </summary>
        private enum EHeightMode {
            AVERAGE = 0,
            SHORTEST = 1,
            LONGEST = 2,
        }

        /// <summary>
        /// Selects the common width in ApplyWidthMode; LONGEST is the widest and SHORTEST the
        /// narrowest control.
        /// </summary>
        private enum EWidthMode {
            AVERAGE = 0,
            SHORTEST = 1,
            LONGEST = 2,
        }

    }
}
