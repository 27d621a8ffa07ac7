/*
 * Holds the event arguments that carry a desk, and the model that ties a non-empty ID to a name, a
 * Softdesk element and a DesignManager.
 */
using System;
using LumosLIB.Tools;
using Lumos.GUI.Resource;
using Lumos.GUI.Windows.Softdesk.Designer;
using Lumos.GUI.Windows.Softdesk.PE;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.Windows.Softdesk.Controls;

namespace Lumos.GUI.Windows.Softdesk
{
    public class SoftdeskEventArgs : EventArgs
    {
        public readonly SoftdeskModel Softdesk;
        public SoftdeskEventArgs(SoftdeskModel args)
        {
            this.Softdesk = args;
        }
    }
    public class SoftdeskModel
    {
        private String _softdeskName;
        public event EventHandler SoftdeskNameChanged;

        public String SoftdeskName
        {
            get
            {
                return this._softdeskName;
            }
            set
            {
                // Setting the same name again raises no SoftdeskNameChanged event.
                if (Object.Equals(value, this._softdeskName))
                    return;
                this._softdeskName = value;
                if (SoftdeskNameChanged != null)
                    SoftdeskNameChanged(this, EventArgs.Empty);
            }
        }
        public String SoftdeskID { get; }
        public DesignManager DesignTool { get; }
        public Softdesk SoftdeskElement { get; }

        /// <summary>
        /// True while the element has no controls. The manager uses this to open new desks in the
        /// designer.
        /// </summary>
        public Boolean IsNew { get { return SoftdeskElement.GetControls().Empty(); } }

        /// <summary>
        /// An empty or null ID throws. The element is created before DesignTool, and both receive
        /// this model.
        /// </summary>
        public SoftdeskModel(String id)
        {
            if (String.IsNullOrEmpty(id))
                throw new ArgumentException("ID can't be null or empty");
            this.SoftdeskID = id;
            this.SoftdeskElement = new Softdesk(this);
            this.DesignTool = new DesignManager(this);
        }
    }
}
