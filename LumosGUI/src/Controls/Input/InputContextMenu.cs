using System.Windows.Forms;

namespace Lumos.GUI.Controls.Input
{
    /// <summary>
    /// A context menu whose items are built by <see cref="RenderItemsHook"/>: RenderItems clears
    /// and rebuilds them. Between SuspendRenderItems and ResumeRenderItems a rebuild waits and is
    /// done once on resume.
    /// </summary>
    public class InputContextMenu : ContextMenuStrip
    {
        private int suspendCount;
        private bool renderPending;

        public InputContextMenu()
        {
            RenderItems();
        }

        /// <summary>Rebuilds the items (or marks a rebuild while suspended).</summary>
        public void RenderItems()
        {
            if (suspendCount > 0)
            {
                renderPending = true;
                return;
            }
            renderPending = false;
            SuspendLayout();
            try
            {
                Items.Clear();
                RenderItemsHook();
            }
            finally
            {
                ResumeLayout();
            }
        }

        public void SuspendRenderItems()
        {
            suspendCount++;
        }

        public void ResumeRenderItems()
        {
            if (suspendCount > 0)
                suspendCount--;
            if (suspendCount == 0 && renderPending)
                RenderItems();
        }

        /// <summary>Adds the items; called with an empty item list.</summary>
        protected virtual void RenderItemsHook()
        {
        }
    }
}
