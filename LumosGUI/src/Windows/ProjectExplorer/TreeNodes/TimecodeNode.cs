/*
 * An explorer node that wraps a timecode facade. Its ID is the timecode ID, or
 * "otherParentId#timecodeID" when built with another parent's ID, so the same timecode can appear
 * under several parents with distinct IDs. Under a TimecodeBranch it offers properties and Element
 * deletion. Elsewhere it offers no options and Force deletion. Double-click opens the player, and
 * delete and copy run kernel commands through the GUI session. The display name reads and writes
 * the facade's name, and facade name changes are forwarded as DisplayName changes while the node
 * is in the tree.
 */
using System;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Timecode;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using Lumos.GUI.Windows.TimecodePlayer;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Command;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeNodes
{
    class TimecodeNode : AbstractGuiExplorerNode
    {
        private static readonly ILumosLog log = LumosLogger.getInstance (typeof (TimecodeNode));
        private readonly ITimecodeFacade _timecode;
        private readonly object _refreshLock = new object ();
        /// <summary>
        /// Null when the one-argument constructor is used, in which case ID equals TimecodeID.
        /// </summary>
        private readonly string otherParentId;

        public TimecodeNode (ITimecodeFacade timecode)
			: this (timecode, null)
        {
        }
		
		public TimecodeNode (ITimecodeFacade timecode, string opid)
			: base (KnownIcons.TIMECODE)
        {
            this._timecode = timecode;
			otherParentId = opid;
			
			var t = _timecode.Name;
			 
        	t = _timecode.ID;
        }

        /// <summary>
        /// The parent ID comes first. For example, CreateID("T1", "P") gives "P#T1".
        /// </summary>
        public static string CreateID(string groupId, string otherParentId)
        {
        	return otherParentId + "#" + groupId;
        }

		public override string ID
		{
            get { return (otherParentId != null) ? CreateID(this.TimecodeID, otherParentId) : this.TimecodeID; }
		}
        
        public string TimecodeID
        {
            get { return this._timecode.ID; }
        }

        public override string ContentFQN
        {
            get { return this._timecode.FQN; }
        }

        public override ENodeOptions NodeOptions
        {
            get
            {
				// The Properties option is added only when the node sits directly under a
				// TimecodeBranch. Anywhere else it has no options.
				if (this.ParentBranch is TimecodeBranch)
                    return base.NodeOptions | ENodeOptions.Properties;
                return ENodeOptions.None;
            }
        }

        public override EPropertiesMode PropertiesMode
        {
            get { return EPropertiesMode.Normal; }
        }

        public override IConfigurable PropertiesElement
        {
            get { return this._timecode; }
        }

        public override EDeleteMode DeleteMode
        {
            get
            {
				if (this.ParentBranch is TimecodeBranch)
                    return EDeleteMode.Element;
                return EDeleteMode.Force;
            }
        }

        public override void nodeDoubleClick()
        {
            try
            {
				// Passes the plain timecode ID, without any "parent#" prefix.
				TimecodePlayerWindow.ShowPlayer (TimecodeID);
            }
            catch (Exception ex)
            {
                // Any exception from opening the player is logged at debug level and swallowed.
                log.Debug("Exception when showing Player: {0}", ex, ex.Message);
            }
        }

        public override bool deleteItem()
        {
            try
            {
                ISessionFacade sess = ConnectionManager.getInstance().GuiSession;
                ICommand c = sess.getCommandInstance("Kernel", "deleteTimecode");
                // Sends the node ID, which includes any "parent#" prefix. The command is void, so a
                // null reply counts as a completed delete.
                return (bool?)c.execute(this.ID) != true;
            }
            catch (NotConnectedException)
            {
            }
            // Reached only when there is no connection, which reports the delete as not done.
            return false;
        }

        public override bool move(int pos)
        {
            return false;
        }

        public override bool SetNameAllowed
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return this._timecode.Name; }
            set
            {
                if (SetNameAllowed)
                    this._timecode.Name = value;
            }
        }

        public override void copy()
        {
            try
            {
                ISessionFacade sess = ConnectionManager.getInstance().GuiSession;
                ICommand c = sess.getCommandInstance("Kernel", "copyTimecode");
                // copyTimecode returns the new timecode's ID. A null reply means nothing was
                // copied, so no name is set.
                string newID = (string)c.execute(this._timecode.ID);
                if (newID != null)
                {
                    ITimecodeFacade createdTC = sess.GetTimecodeByID(newID);
                    // The new name is computed from the names of all timecodes in the session and
                    // the translated "Copy of {0}" text with this timecode's name.
                    createdTC.Name = LumosTools.NextName(
                        sess.Timecodes.Select(t => t.Name),
                        T._("Copy of {0}", this._timecode.Name)
                    );
                }
            }
            catch (NotConnectedException)
            {
            }
        }

        /// <summary>
        /// Null input gives false, and so does a node outside a TimecodeBranch. Otherwise every
        /// dropped node must pass the base check, so an empty array gives true.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            if (nodes == null)
                return false;

            bool result = this.ParentBranch is TimecodeBranch;
            for (int i = 0; i < nodes.Length && result; i++)
            {
                IProjectExplorerNode n = nodes[i];
                result &= base.CanDrop(n);
            }
            return result;
        }

        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
            if (!CanDrop(nodes))
                return;
        }
        /// <summary>
        /// The name subscription follows InTree. Each entry into the tree adds one handler, and
        /// leaving the tree removes it.
        /// </summary>
        protected override void OnInTreeChanged()
        {
            base.OnInTreeChanged();
            if (InTree)
                this._timecode.NameChanged += new FacadeChangedEvent<string>(this.OnPageNameChanged);
            else
                this._timecode.NameChanged -= new FacadeChangedEvent<string>(this.OnPageNameChanged);
        }

        /// <summary>
        /// Re-raises the facade's name change as a DisplayName property change. The explorer tree
        /// nodes and list items handle that by setting their text.
        /// </summary>
        private void OnPageNameChanged(object sender, string newName)
        {
            this.OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, newName);
        }
    }
}
