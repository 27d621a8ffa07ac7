using Lumos.GUI.Controls.DataGrid;
using Skybound.VisualTips;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static LumosLIB.Tools.LumosTools;

namespace Lumos.GUI.Theme
{
    public static class VisualToolTipManagerExtentions
    {
        /// <summary>
        /// Set this object's visual tooltip. Please ensure the ownership of the object, otherwise the tooltip may not be displayed properly.
        /// </summary>
        /// <param name="title">Title of tooltip.</param>
        /// <param name="text">Content of tooltip. Set null to clear the object's tooltip.</param>
        /// <param name="image">Image of tooltip.</param>
        /// <param name="parent">Ownership of the object, the tooltip is only displayed when parent control is in focus.</param>
        public static void SetVisualToolTip(this object component, string title = null, string text = null, Image image = null, Control parent = null)
            => VisualToolTipManager.getInstance().SetVisualToolTip(component, title, text, image, parent, false);

        /// <summary>
        /// Set visual tooltips to specified objects, including ToolStrip, DataGridView, MatrixPatchingGrid and general controls.
        /// </summary>
        public static void SetVisualToolTipRecursive(this object component)
        {
            try
            {
                if (component is ToolStrip)
                {
                    ToolStrip object_cast = (ToolStrip)component;
                    // The built-in item tooltips are turned off so they do not show alongside the
                    // visual tip.
                    object_cast.ShowItemToolTips = false;
                    // Items added later are wired the same way; calling this twice on the same
                    // strip subscribes twice.
                    object_cast.ItemAdded += (o, e) => { e.Item.SetVisualToolTipRecursive(); };
                    foreach (ToolStripItem item in object_cast.Items)
                        item.SetVisualToolTipRecursive();
                }
                else if (component is ToolStripItem)
                {
                    ToolStripItem object_cast = (ToolStripItem)component;
                    // AutoToolTip is cleared so the item's text is not used as a built-in tooltip.
                    object_cast.AutoToolTip = false;
                    // The owning strip becomes the parent, so the tip is tied to the strip's focus
                    // rather than the item's.
                    object_cast.SetVisualToolTip(parent: object_cast.Owner);
                }
                else if (component is DataGridView)
                {
                    DataGridView dgv = (DataGridView)component;
                    // The handlers stay attached for the grid's lifetime, so rows and columns
                    // added later also get tips; calling this twice on the same grid attaches
                    // duplicate handlers.
                    dgv.RowsAdded += (o, e) => { setDataGridViewToolTips(dgv, null, e); };
                    dgv.ColumnAdded += (o, e) => { setDataGridViewToolTips(dgv, e); };
                    setDataGridViewToolTips(dgv);
                }
                else if (component is LumosControls.Controls.MatrixPatchingGrid)
                {
                    LumosControls.Controls.MatrixPatchingGrid object_cast = (LumosControls.Controls.MatrixPatchingGrid)component;
                    // The grid's own parent control is passed as owner, so focus is checked on the
                    // container.
                    object_cast.SetVisualToolTip(parent: ((Control)object_cast).Parent);
                }
                else component.SetVisualToolTip();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a control that cannot take a tip leaves
                // the rest of the setup running.
                VisualToolTipManager.log.Error(string.Empty, ex);
            }
        }

        private static void setDataGridViewToolTips(DataGridView dgv, DataGridViewColumnEventArgs cargs = null, DataGridViewRowsAddedEventArgs rargs = null)
        {
            try
            {
                Form frm = dgv.GetParentForm();
                IEnumerable<DataGridViewRow> rows = dgv.Rows.Cast<DataGridViewRow>();
                // RowsAdded reports a contiguous block, so only indexes
                // RowIndex..RowIndex+RowCount-1 are updated; e.g. RowIndex 4, RowCount 3 touches
                // rows 4, 5 and 6.
                if (rargs != null) rows = rows.Where(c => c.Index.Between(rargs.RowIndex, rargs.RowIndex + rargs.RowCount - 1));
                foreach (DataGridViewRow row in rows)
                {
                    IEnumerable<DataGridViewCell> cells = row.Cells.Cast<DataGridViewCell>();
                    // On ColumnAdded only the new column's cell in each row gets a tip, leaving
                    // existing cells untouched.
                    if (cargs != null) cells = cells.Where(c => c.ColumnIndex == cargs.Column.Index);
                    foreach (DataGridViewCell cell in cells)
                    {
                        if (dgv is LumosDataGridView)
                        {
                            LumosDataGridView dgv_casted = dgv as LumosDataGridView;
                            // Title, text and image come from the grid per cell; other grids
                            // register each cell with only the grid as owner.
                            cell.SetVisualToolTip(dgv_casted.GetCellToolTipTitle(cell), dgv_casted.GetCellToolTipText(cell), dgv_casted.GetCellToolTipImage(cell), dgv);
                        }
                        else cell.SetVisualToolTip(parent: dgv);
                    }
                }
            }
            catch (Exception ex)
            {
                VisualToolTipManager.log.Error(string.Empty, ex);
            }
        }

        /// <summary>
        /// Search the parent form of this object.
        /// </summary>
        /// <returns>Parent form, or null if not found.</returns>
        public static Form GetParentForm(this Control parent) => (parent as Form) ?? parent?.Parent.GetParentForm();

        /// <summary>
        /// Get VisualTip bonded to this object.
        /// </summary>
        /// <returns>VisualTip instance for this object, or null if nonexist.</returns>
        public static VisualTip GetToolTip(this object component)
        {
            try
            {
                return VisualToolTipManager.getInstance().GetToolTip(component);
            }
            catch (Exception ex)
            {
                VisualToolTipManager.log.Error(string.Empty, ex);
            }
            return null;
        }

        /// <summary>
        /// Get VisualTipProvider bonded to this object.
        /// </summary>
        /// <returns>VisualTipProvider instance for this object, or null if nonexist.</returns>
        public static VisualTipProvider GetToolTipProvider(this object component)
        {
            VisualTipProvider provider = null;
            try
            {
                provider = VisualToolTipManager.getInstance().GetToolTipProvider(component);
                if (provider == null)
                {
                    // A provider is created on demand by registering the object with empty content
                    // and the final flag set, then looked up again; if that still fails, null is
                    // returned.
                    VisualToolTipManager.getInstance().SetVisualToolTip(component, null, null, null, null, true);
                    provider = VisualToolTipManager.getInstance().GetToolTipProvider(component);
                }
            }
            catch (Exception ex)
            {
                VisualToolTipManager.log.Error(string.Empty, ex);
            }
            return provider;
        }

        /// <summary>
        /// Show this object's visual tooltip, if the object is not in focus or is set to not have any visual tooltips, nothing will show.
        /// </summary>
        /// <param name="component">Object to show the tooltip.</param>
        /// <param name="exclude">The rectangle area to be excluded from showing the tooltip.</param>
        /// <param name="checkFocus">Whether to require if this object should be in focus, otherwise nothing will show.</param>
        /// <returns>true if succeeded to show a tooltip, false if nothing shows.</returns>
        public static bool ShowToolTip(this object component, Rectangle exclude, bool checkFocus = true)
        {
            try
            {
                // Thrown only to reach the catch, so a null component is logged and reported as
                // false.
                if (component == null) throw new NullReferenceException();
                // When the manager is disabled nothing shows, whatever the tip or focus state.
                if (!VisualToolTipManager.getInstance().Enabled) return false;
                VisualTip tip = VisualToolTipManager.getInstance().GetToolTip(component);
                if (tip == null) return false;
                VisualTipProvider provider = VisualToolTipManager.getInstance().GetToolTipProvider(component);
                if (provider == null) return false;
                // The owner is looked up first from the provider's registered parent, then from
                // the control the tip is stored under; a non-Control key yields null here.
                Control parent = VisualToolTipManager.getInstance().visualTipProviderWithParent.FirstOrDefault(pair => pair.Value == provider).Key
                    ?? VisualToolTipManager.getInstance().visualTipBag.FirstOrDefault(pair => pair.Value == tip).Key as Control;
                Form frm = parent?.FindForm();
                // All three checks pass when the owner is null, so a tip with no resolvable owner
                // always shows; focus is tested on the owner control, not on the form.
                if ((parent?.Visible ?? true) && (!checkFocus || (parent?.Focused ?? true)) && (frm?.Visible ?? true))
                {
                    provider.ShowTip(tip, exclude);
                    return true;
                }
            }
            catch (Exception ex)
            {
                VisualToolTipManager.log.Error(string.Empty, ex);
            }
            return false;
        }

        /// <summary>
        /// Hide visual tooltip for this object.
        /// </summary>
        public static void HideToolTip(this object component)
        {
            try
            {
                VisualTipProvider provider = VisualToolTipManager.getInstance().GetToolTipProvider(component);
                provider?.HideTip();
            }
            catch (Exception ex)
            {
                VisualToolTipManager.log.Error(string.Empty, ex);
            }
        }
    }
}
