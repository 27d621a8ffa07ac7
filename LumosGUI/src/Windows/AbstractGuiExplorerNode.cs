/*
 * Base class for explorer nodes that open their own properties on double-click: in Self mode the
 * node alone is wrapped in a one-item list and passed to the properties view, and in any other
 * mode the base behaviour runs.
 */
using System.Collections.Generic;
using LumosLIB.GUI.Windows.ProjectExplorer;

namespace Lumos.GUI.Windows
{
    public abstract class AbstractGuiExplorerNode : AbstractExplorerNode
    {
        protected AbstractGuiExplorerNode(string imageKey, params string[] imageKeys)
            : base(imageKey, imageKeys){}

        public override void nodeDoubleClick()
        {
            if (PropertiesMode == EPropertiesMode.Self)
            {
                List<IProjectExplorerNode> t = new List<IProjectExplorerNode>();
                t.Add(this);
                ProjectExplorerView.ShowProperties(t);
            }
            else
            {
                base.nodeDoubleClick();
            }
        }
    }
}
