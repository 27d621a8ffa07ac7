/*
 * A dialog that shows the DMX interfaces passed in as a tree, with a vendor node, then a model
 * node, then one leaf per interface ordered by serial number. Containers marked unusable, or
 * without metadata, become top-level message nodes instead. The AfterSelect handler copies the
 * selected leaf's container into selectedInterface and enables OK only for a usable interface;
 * double-clicking such a leaf closes with OK. When the input is empty, a single placeholder
 * message node is shown.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosControls.Controls;
using org.symefen.lumos.Kernel.Plugin;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.DMXInterface
{
    /// <summary>
    /// Chooses a DMX interface to add: the interfaces offered are listed by vendor and model
    /// (each by its serial number); OK takes the selected one.
    /// </summary>
    public class NewDMXInterfaceForm : LumosForm
    {
        private readonly TreeView tvInterfaces;
        private readonly Label lDescription;
        private readonly LumosButton bOK;
        private readonly LumosButton bCancel;

        public NewDMXInterfaceForm(IEnumerable<DMXInterfaceMetadataContainer> interfaces)
        {
            tvInterfaces = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            lDescription = new Label { Dock = DockStyle.Bottom, Height = 48, Padding = new Padding(3) };
            // OK starts disabled and only AfterSelect enables it.
            bOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75, Enabled = false };
            bCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(bCancel);
            buttons.Controls.Add(bOK);
            Controls.Add(tvInterfaces);
            Controls.Add(lDescription);
            Controls.Add(buttons);
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(420, 400);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = T._("Add DMX Interface");
            bOK.Text = T._("OK");
            bCancel.Text = T._("Cancel");

            tvInterfaces.AfterSelect += (s, e) =>
            {
                // Kept here: Mono's TreeView forgets its selected node when the dialog closes.
                NewDMXInterfaceNode node = e.Node as NewDMXInterfaceNode;
                // Vendor and model nodes are plain TreeNodes, so the cast gives null and clears
                // the selection. A message node sets selectedInterface to its unusable container,
                // but OK stays disabled.
                DMXInterfaceMetadataContainer selected = selectedInterface = node == null ? null : node.MetaData;
                bOK.Enabled = selected != null && !selected.UnusableInterface;
                // A description is shown only for a usable interface that has metadata.
                lDescription.Text = selected == null || selected.UnusableInterface || selected.Metadata == null ? string.Empty : selected.Metadata.Description;
            };
            tvInterfaces.NodeMouseDoubleClick += (s, e) =>
            {
                // This relies on AfterSelect having already set bOK for the node that was clicked.
                if (bOK.Enabled)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };

            // A null list is treated as empty, which ends with the placeholder node.
            FillTree(interfaces == null ? new List<DMXInterfaceMetadataContainer>() : interfaces.ToList());
        }

        /// <summary>The interface chosen; null if a vendor or model is selected.</summary>
        public DMXInterfaceMetadataContainer SelectedInterface
        {
            get { return selectedInterface; }
        }

        /// <summary>
        /// Only the AfterSelect handler writes this field.
        /// </summary>
        private DMXInterfaceMetadataContainer selectedInterface;

        private void FillTree(List<DMXInterfaceMetadataContainer> interfaces)
        {
            tvInterfaces.BeginUpdate();
            // Each unusable or metadata-less container gets its own top-level node, all with the
            // same message text.
            foreach (var unusable in interfaces.Where(c => c.UnusableInterface || c.Metadata == null))
                tvInterfaces.Nodes.Add(new NewDMXInterfaceNode(unusable, T._("No (more) compatible interfaces found!")));
            // Groups are ordered by vendor; a null vendor gets an empty node text.
            foreach (var vendor in interfaces.Where(c => !c.UnusableInterface && c.Metadata != null).GroupBy(c => c.Metadata.Vendor).OrderBy(g => g.Key))
            {
                TreeNode vendorNode = tvInterfaces.Nodes.Add(vendor.Key ?? string.Empty);
                foreach (var model in vendor.GroupBy(c => c.Metadata.Model).OrderBy(g => g.Key))
                {
                    TreeNode modelNode = vendorNode.Nodes.Add(model.Key ?? string.Empty);
                    // For example, one vendor with two models and three interfaces gives one
                    // vendor node, two model nodes and three leaves.
                    foreach (var container in model.OrderBy(c => c.Metadata.SerialNr))
                        modelNode.Nodes.Add(new NewDMXInterfaceNode(container));
                }
            }
            // Expanding every node makes the leaves visible without clicking.
            tvInterfaces.ExpandAll();
            tvInterfaces.EndUpdate();
            // This runs only when nothing was added, that is, for an empty input. The new
            // container is marked unusable, so selecting it leaves OK disabled.
            if (tvInterfaces.Nodes.Count == 0)
                tvInterfaces.Nodes.Add(new NewDMXInterfaceNode(new DMXInterfaceMetadataContainer { UnusableInterface = true }, T._("No (more) compatible interfaces found!")));
        }
    }
}
