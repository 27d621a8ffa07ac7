using System;

namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>What can be done with a node.</summary>
    [Flags]
    public enum ENodeOptions
    {
        None = 0,
        Cut = 1,
        Copy = 2,
        Move = 4,
        Properties = 8,
        DOUBLE_CLICKABLE = 16,
        CAN_DROP = 32,
        AllowsSubItems = 64,
        CacheSubItems = 128,
        AllowPreview = 256
    }

    /// <summary>How the properties of an item are shown.</summary>
    public enum EPropertiesMode
    {
        None,
        Self,
        Single,
        Properties,
        Normal,
        ALWAYS,
        MENU,
        CUSTOM,
        Form,
        SeparateForms,
        FromOuter,
        LIVE_CONFIG_COLLECTION,
        ModeEntityProperties,
        mbComplete
    }

    /// <summary>Which property of a node changed (see ExplorerNodePropertyChangedEvent).</summary>
    public enum ENodeChangedProperty
    {
        DisplayName,
        Name,
        ImageKey,
        Picture,
        Content,
        DETAILS,
        SubItems,
        SubnodeUIDetails,
        NodeInvalidateRequest,
        CAN_VIEW,
        eNCP_VALUE
    }

    /// <summary>The sortings a branch allows.</summary>
    [Flags]
    public enum ENodeSorting
    {
        None = 0,
        Name = 1,
        ALPHA = 2,
        SortByID = 4,
        Type = 8,
        Time = 16,
        Custom = 32,
        NS_Availablility = 64,
        BRANCHES_BEFORE_LEAFS = 128,
        Unlimited = 256,
        Numeric = 512,
        Shuffle = 1024
    }

    public enum ESortOrder
    {
        Ascending,
        Descending
    }

    /// <summary>In which settings views a settings node is shown.</summary>
    [Flags]
    public enum EDisplayCategory
    {
        None = 0,
        ProjectConfiguration = 1,
        ApplicationSettings = 2,
        NewProjectSettings = 4,
        CurrentProjectSettings = 8,
        Output = 16,
        ApplicationConfiguration = 32,
        SimulationMode = 64,
        PEMaster = 128,
        LiveMode = 256
    }

    /// <summary>Whether and how a node may be deleted.</summary>
    public enum EDeleteMode
    {
        None,
        NotAllowed,
        Delete,
        DESTROY,
        RemoveFromParent,
        Normal,
        NO_ASK,
        NEED_DELETE_METHOD,
        ALLOWED,
        Force,
        Element,
        AllowedConfirmationDependenceCheck,
        AllowedNoConfirmationNoDependenceCheck,
        edDeleteable,
        edRemoveable
    }

    /// <summary>Which sub nodes of an item are shown.</summary>
    public enum EDisplayMode
    {
        None,
        ALWAYS,
        All,
        Directories,
        ShowSpecified,
        Filtered,
        Forced,
        Expanded,
        DisplayAlwaysOpened,
        sdDetail,
        DM_Tiles
    }

    /// <summary>A piece of a description text; a link calls linkClicked with its text.</summary>
    public class TextBlock
    {
        public string Text { get; set; }
        public bool IsLink { get; set; }
        /// <summary>A space follows the text.</summary>
        public bool AppendSpace { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
