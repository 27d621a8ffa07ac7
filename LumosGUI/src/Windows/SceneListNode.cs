using System;
using System.Linq;
using System.Windows.Forms;

using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.GUI.Facade;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;

using Lumos.GUI.Connection;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using Lumos.GUI.Windows.SceneList;

using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.SceneList;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// Class to represent a Scenelist node in the GUI's Project Explorer. A scenelist node contains a ScenelistFacade for interacting with the scenelist on the server.
    /// </summary>
    class SceneListNode : AbstractGuiExplorerNode
    {
        //member variables
        private readonly ISceneListFacade _sceneList;
        private readonly string _otherParentId;

        #region Pulic interface

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="sceneList">The scenelist represented by this node.</param>
        public SceneListNode(ISceneListFacade sceneList)
            : this(sceneList, null)
        { }
        public SceneListNode(ISceneListFacade sceneList, string opid)
            : base(KnownIcons.SCENELIST)
        {
            this._sceneList = sceneList;
            this._otherParentId = opid;

            string debug = this.DisplayName;
            debug = this.ID;
        }

        /// <summary>
        /// The scenelist this node represents.
        /// </summary>
        public ISceneListFacade Scenelist { get { return this._sceneList; } }

        /// <summary>
        /// The unique ID of this node (unique within the Project Explorer). This will return the ID of the scenelist this node represents, with the otherParentId (if available), i.e. its parent node ID, prepended, followed by a hash. Since a scenelist might occur multiple times within the project, but scenelist nodes have to be unique, a node like this ensures that there are no conflicts in the tree.
        /// </summary>
        public override string ID
        {
            get
            {
                // A scenelist can appear under several parents, so a parent ID makes the node ID
                // unique in the tree. Without one, the bare scenelist ID is used, which is only
                // unique if the list occurs once.
                if (this._otherParentId != null)
                    return CreateID(this.Scenelist.ID, this._otherParentId);
                else
                    return this.Scenelist.ID;
            }
        }

        /// <summary>
        /// The FQN (full qualified name) of the scenelist this node represents.
        /// </summary>
        public override string ContentFQN { get { return this.Scenelist.FQN; } }

        /// <summary>
        /// The node options of this node.
        /// </summary>
        public override ENodeOptions NodeOptions { get { return base.NodeOptions | ENodeOptions.DOUBLE_CLICKABLE; } }

        /// <summary>
        /// Is name setting allowed?
        /// </summary>
        public override bool SetNameAllowed { get { return true; } }

        /// <summary>
        /// The display name of this node in the Project Explorer; this is the display name of the scenelist.
        /// </summary>
        public override string DisplayName
        {
            get { return this.Scenelist.Name; }
            set
            {
                //hopefully the server accepts the new name...
                if (this.SetNameAllowed)
                {
                    // The name is sent through the facade; the displayed name updates when
                    // NameChanged fires, not from this assignment.
                    this.Scenelist.Name = value;
                }
            }
        }

        /// <summary>
        /// The properties mode of this node.
        /// </summary>
        public override EPropertiesMode PropertiesMode { get { return EPropertiesMode.CUSTOM; } }

        /// <summary>
        /// The faceded element that this nodes properties should be synched with.
        /// </summary>
        public override IConfigurable PropertiesElement { get { return this.Scenelist; } }

        /// <summary>
        /// Returns the delete mode of this node. <see cref="EDeleteMode"/>
        /// </summary>
        public override LumosLIB.GUI.Windows.ProjectExplorer.EDeleteMode DeleteMode
        {
            get
            {
                // Under a player or a group, deleting only detaches the list from that parent, yet
                // both are reported as the same delete mode as destroying it.
                if (this.ParentBranch is ExecutorBranch)
                    return EDeleteMode.DESTROY;
                else if (this.ParentBranch is SceneListGroupBranch)
                    return EDeleteMode.DESTROY;
                else
                    return base.DeleteMode;
            }
        }

        /// <summary>
        /// Copy the scenelist represented by this node.
        /// </summary>
        public override void copy()
        {
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand cmd;
                string newSceneListId;

                //fire a command to copy the scenelist
                cmd = session.getCommandInstance("Kernel", "copyScenelist");
                newSceneListId = (string)cmd.execute(this.Scenelist.ID);

                //rename the scenelist
                if (newSceneListId != null)
                {
                    ISceneListFacade scenelist = session.GetSceneListByID(newSceneListId);

                    // The new name is made unique against the names of all scenelists in the
                    // session, with the source list's localized "Copy of" text as the base.
                    scenelist.Name = LumosTools.NextName(session.SceneLists.Select(n => n.Name), I18n.T._("Copy of {0}", this.Scenelist.Name));
                }
            }
            catch (Exceptions.NotConnectedException)
            {
            }
        }

        /// <summary>
        /// Delete the scenelist represented by this node.
        /// </summary>
        public override bool deleteItem()
        {
            //the behaviour depends on where the node is
            if (this.ParentBranch is SceneListBranch)
            {
                //destroy the scenelist on the server
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                    //fire a command to delete the scenelist
                    return (session.getCommandInstance("Kernel", "deleteScenelist").execute(this.Scenelist.ID) as Nullable<bool>) != true;
                }
                catch (Exceptions.NotConnectedException)
                {
                    // Without a connection, nothing is deleted and the node stays.
                    return false;
                }
            }
            else if (this.ParentBranch is ExecutorBranch)
            {
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                    //fire a command to remove the scenelist from the executor
                    return (session.getCommandInstance("Kernel", "removeSceneListExecutor").execute(this.ParentNode.ID, this.Scenelist.ID) as Nullable<bool>) != true;
                }
                catch (Exceptions.NotConnectedException)
                {
                    return false;
                }
            }
            else if (this.ParentBranch is SceneListGroupBranch)
            {
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                    //fire a command to remove the scenelist from the scenelist group
                    return (session.getCommandInstance("Kernel", "deleteScenelistFromScenelistGroup").execute(this.ParentNode.ID, new string[]{this.Scenelist.ID}) as Nullable<bool>) != true;
                }
                catch (Exceptions.NotConnectedException)
                {
                    return false;
                }
            }
            // Any other parent branch does not support deletion, so the node stays.
            return false;
        }

        /// <summary>
        /// Called when the node is double clicked, so that we can show the scenelist window.
        /// </summary>
        public override void nodeDoubleClick()
        {
            // Holding Shift opens the list in a separate window, as openInNew does; otherwise the
            // window manager decides where it opens.
            if (Control.ModifierKeys == Keys.Shift)
            {
                SceneListWindowManager.getInstance().openSceneList(this.Scenelist, true);
            }
            else
            {
                SceneListWindowManager.getInstance().openSceneList(this.Scenelist);
            }
        }

        /// <summary>
        /// Opens the scenelist in a new window.
        /// </summary>
        public void openInNew()
        {
            SceneListWindowManager.getInstance().openSceneList(this.Scenelist, true);
        }

        #endregion

        #region Local

        /// <summary>
        /// Handler for when the InTree property changes. Unregsiters or registers any events this object has.
        /// </summary>
        protected override void OnInTreeChanged()
        {
            base.OnInTreeChanged();
            // Events are attached only while the node is in the tree and detached when it leaves,
            // so a removed node stops reacting to facade changes.
            AssignEvents(this.InTree);
        }

        /// <summary>
        /// Register/unregister method for events that we are interested in.
        /// </summary>
        /// <param name="register">True to register events, false to unregister events.</param>
        private void AssignEvents(bool register)
        {
            //make sure we unregister first
            this.Scenelist.NameChanged -= new FacadeChangedEvent<string>(this.OnScenelistNameChanged);
            this.Scenelist.PropertyChanged -= new PropertyChangedEvent(SceneList_PropertyChanged);
            this.Scenelist.SceneListChanged -= this.SceneList_SceneListChanged;

            if (register)
            {
                this.Scenelist.NameChanged += new FacadeChangedEvent<string>(this.OnScenelistNameChanged);
                this.Scenelist.PropertyChanged += new PropertyChangedEvent(this.SceneList_PropertyChanged);
                this.Scenelist.SceneListChanged += this.SceneList_SceneListChanged;
            }
        }

        /// <summary>
        /// Handler for when the scenelist changes.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="args">Data about what changed about the scenelist.</param>
        void SceneList_SceneListChanged(object sender, ScenelistChangedEventArgs args)
        {
            // Only added or removed entries change what the node can show; other change types are
            // ignored.
            switch (args.Type)
            {
                case org.symefen.lumos.Kernel.Messaging.Message.ScenelistChangedMessage.EChangeType.ADDED:
                case org.symefen.lumos.Kernel.Messaging.Message.ScenelistChangedMessage.EChangeType.REMOVED:
                    //manually fire node property changed event, to comply with the interface
                    this.OnNodePropertyChanged(this, ENodeChangedProperty.CAN_VIEW, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Handler for when a property of the scenelist is changed.
        /// </summary>
        /// <param name="sender">who sent it.</param>
        /// <param name="args">The id of the property changed.</param>
        private void SceneList_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            //signal changes that influence the ui
            if ("PlayMode".Equals(args.PropertyName) || "Priority".Equals(args.PropertyName) || "MixerMode".Equals(args.PropertyName))
            {
                //manually fire node property changed event, to comply with the interface
                this.OnNodePropertyChanged(this, ENodeChangedProperty.CAN_VIEW, string.Empty);
            }
        }

        /// <summary>
        /// Called when the scenelist name changes.
        /// </summary>
        /// <param name="sender">Who fired the event?</param>
        /// <param name="newName">The new name of the scenelist.</param>
        private void OnScenelistNameChanged(object sender, string newName)
        {
            //manually fire node property changed event, to comply with the interface
            this.OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, newName);
        }

        /// <summary>
        /// Utility method to create an ID for a sceneList node that needs to be unique in the whole project explorer tree.
        /// </summary>
        /// <param name="sceneListID">The ID of the scenelist that should be encoded.</param>
        /// <param name="otherParentId">The ID of the parent node that the scenelist is currently child of.</param>
        /// <returns>The ID for a scenelist node to be unique in the project explorer tree.</returns>
        public static string CreateID(string sceneListID, string otherParentId)
        {
            // Example: parent "exec1" and scenelist "sl7" give "exec1#sl7". The parent ID comes
            // first, so nodes sharing a parent share a prefix.
            return otherParentId + "#" + sceneListID;
        }

        #endregion
    }
}
