/*
 * Extension method that narrows an explorer item's children by its ShowSubNodesMode: no children,
 * only DirectoryNode children, the children the item's own ShowSubNode predicate accepts, or all
 * of them.
 */
using System.Collections.Generic;
using System.Linq;
using LumosLIB.GUI.Windows.ProjectExplorer;

namespace Lumos.GUI.Windows
{
    internal static class PETools
    {
        public static IEnumerable<IProjectExplorerNode> FilteredSubNodes(this IProjectExplorerItem item)
        {
            switch (item.ShowSubNodesMode)
            {
                case EDisplayMode.None:
                    return Enumerable.Empty<IProjectExplorerNode>();
                case EDisplayMode.Directories:
                    return item.SubNodes.Where(c => c is DirectoryNode);
                case EDisplayMode.Filtered:
                    return item.SubNodes.Where(item.ShowSubNode);
                case EDisplayMode.All:
                // Any mode not listed falls back to returning every child unfiltered.
                default:
                    return item.SubNodes;
            }
        }
    }
}
