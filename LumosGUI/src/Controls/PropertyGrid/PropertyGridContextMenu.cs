/*
 * Extends the shared input context menu with grid items placed above the base items: an optional
 * Switch Category entry, then Expand All and Collapse All. Setting SwitchCategoryAction rebuilds
 * the items, so the switch entry appears or disappears with it. Expand and collapse act on the
 * grid the menu was opened from, on the selected property and its whole subtree, or on every
 * property when none is selected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Controls.Input;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid
{
    public class PropertyGridContextMenu : InputContextMenu
    {
        #region properties
        private Action _switchCategoryAction;
        #endregion

        #region constructor
        public PropertyGridContextMenu()
        {
        }
        #endregion

        #region getters and setters
        public Action SwitchCategoryAction
        {
            get { return _switchCategoryAction; }
            set
            {
                _switchCategoryAction = value;
                RenderItems();
            }
        }
		#endregion

		#region methods
		[SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
		protected override void RenderItemsHook()
        {
            base.RenderItemsHook();
            // i is the next insertion index, so these entries go in ahead of whatever the base
            // hook added and keep the order written here.
            int i = 0;

            var expandItem = new ToolStripMenuItem(T._("Expand All"));
            expandItem.Click += expand_Click;

            var collapseItem = new ToolStripMenuItem(T._("Collapse All"));
            collapseItem.Click += collapse_Click;

            if (SwitchCategoryAction != null)
            {
                var switchItem = new ToolStripMenuItem(T._("Switch Category"));
                switchItem.Click += switch_Click;
                Items.Insert(i++, switchItem);
                Items.Insert(i++, new ToolStripSeparator());
            }

            Items.Insert(i++, expandItem);
            Items.Insert(i++, collapseItem);

            // The separator is added only when base items follow; with no base items none is
            // added.
            if (Items.Count > i) Items.Insert(i++, new ToolStripSeparator());
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        void switch_Click(object sender, EventArgs e)
        {
            if (SwitchCategoryAction!=null)
                SwitchCategoryAction();
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        private void collapse_Click(object sender, EventArgs e)
        {
            DoExpandCollapse(false);
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        private void expand_Click(object sender, EventArgs e)
        {
            DoExpandCollapse(true);
        }

        private void DoExpandCollapse(bool expand)
        {
            // Menus opened on any other kind of control do nothing.
            var pg = SourceControl as LumosPropertyGrid;
            if (pg == null) return;

            if (pg.SelectedPropertyEnumerator!=null)
                RecursiveExpand(pg, pg.SelectedPropertyEnumerator, expand);
            else
                pg.ExpandAllProperties(expand);
        }

        private void RecursiveExpand(LumosPropertyGrid pg, PropertyEnumerator e, bool expand)
        {
            pg.ExpandProperty(e, expand);
            // Steps through the children until the RightBound sentinel and recurses into each one,
            // so every descendant is expanded or collapsed, not only the direct children.
            for (var child = e.Children; child != child.RightBound; child.MoveNext())
            {
                RecursiveExpand(pg, child, expand);
            }
        }
		#endregion
    }
}
