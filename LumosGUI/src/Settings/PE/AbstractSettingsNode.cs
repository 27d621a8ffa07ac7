using System;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.GUI.Settings.PE
{
    /// <summary>
    /// Base class for all settings nodes in project explorer
    /// </summary>
    public abstract class AbstractSettingsNode : AbstractExplorerNode, IProjectExplorerSettingsNode
    {
        protected readonly string displayName;
        protected readonly string settingId;
        protected ESettingsType _settingsType;

        /// <summary>
        /// Constructor for new setting
        /// </summary>
        /// <param name="settingId">The category path of the setting</param>
        /// <param name="displayName">The name to be displayed in the project explorer</param>
        /// <param name="imageKey">The key name of the image to be displayed in the project explorer</param>
        protected AbstractSettingsNode(string settingId, string displayName, string imageKey)
            : base(imageKey)
        {
            // New nodes show only in simulation mode until a caller changes DisplayWhere;
            // SettingsBranch.GetSubNodes filters on this flag.
            DisplayWhere = EDisplayCategory.SimulationMode;
            this.displayName = displayName;
            this.settingId = settingId;
        }

        /// <summary>
        /// Setting nodes have no content object behind them, so the fully qualified content name is
        /// always null.
        /// </summary>
        public override string ContentFQN
        {
            get { return null; }
        }

        /// <summary>
        /// The setting id doubles as the explorer node id, so two nodes with the same setting id
        /// share an id.
        /// </summary>
        public override string ID
        {
            get { return settingId; }
        }

        public override bool SetNameAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// The name is fixed at construction; renaming throws, matching SetNameAllowed returning
        /// false.
        /// </summary>
        public override string DisplayName
        {
            get { return displayName; }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Sealed so no settings node ever accepts dropped nodes.
        /// </summary>
        public sealed override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            return false;
        }

        public override EDeleteMode DeleteMode
        {
            get { return EDeleteMode.NotAllowed; }
        }

        public override ENodeOptions NodeOptions
        {
            get { return ENodeOptions.None; }
        }

        public override void nodeDoubleClick()
        {
            showProperties();
        }
        /// <summary>
        /// The setter deliberately ignores its value; subclasses override only the getter to
        /// compute the answer.
        /// </summary>
        public virtual bool ContainsGUISettings { get { return false; } set { } }


        public EDisplayCategory DisplayWhere { get; set; }

        /// <summary>
        /// Opens the Settings dialog
        /// </summary>
        public virtual void showProperties(ESettingsType type)
        {
            showProperties();
        }

        /// <summary>
        /// Returns the one Configurable for the Property Element (or null if not available or type not allowed)
        /// </summary>
        /// <param name="type">The setting type</param>
        /// <returns>The matching IConfigurable element or null</returns>
        public virtual IConfigurable GetPropertiesElement(ESettingsType type)
        {
            return null;
        }

        public override IConfigurable PropertiesElement
        {
            get { return null; }
        }


    }
}
