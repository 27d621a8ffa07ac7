using System.Drawing;
using System.Windows.Forms;

namespace Lumos.GUI.Windows
{
    public partial class ProjectExplorerView
    {
        /// <summary>
        /// Scrolls the tree one node while a drag is within 20 pixels of its top or bottom edge.
        /// </summary>
        private static void DragScroll(object sender, DragEventArgs e)
        {
            TreeView tv = sender as TreeView;
            if (tv == null)
                return;
            Point p = tv.PointToClient(new Point(e.X, e.Y));
            TreeNode node = tv.GetNodeAt(p);
            if (node == null)
                return;
            if (p.Y + 20 > tv.ClientSize.Height && node.NextVisibleNode != null)
                node.NextVisibleNode.EnsureVisible();
            else if (p.Y < 20 && node.PrevVisibleNode != null)
                node.PrevVisibleNode.EnsureVisible();
        }
    }
}
