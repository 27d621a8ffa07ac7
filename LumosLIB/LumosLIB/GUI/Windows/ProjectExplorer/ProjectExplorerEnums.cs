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

    /// <summary>
    /// Which property of a node changed (see ExplorerNodePropertyChangedEvent). The files spell the same change in
    /// several ways (the name, the image, the detail columns); each spelling is the change it means.
    /// </summary>
    public enum ENodeChangedProperty
    {
        DisplayName,
        Name = DisplayName,
        ImageKey,
        Picture = ImageKey,
        Content,
        DETAILS,
        SubItems = DETAILS,
        SubnodeUIDetails,
        NodeInvalidateRequest,
        CAN_VIEW,
        eNCP_VALUE = DETAILS
    }

    /// <summary>The sortings a branch allows. ALPHA is the sorting by name, SortByID the one by number.</summary>
    [Flags]
    public enum ENodeSorting
    {
        None = 0,
        Name = 1,
        ALPHA = Name,
        SortByID = Numeric,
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

    /// <summary>In which settings views a settings node is shown: the Settings window's application settings and
    /// new-project defaults (application store) and current project settings (project store, also the project
    /// explorer). The files name each view several ways.</summary>
    [Flags]
    public enum EDisplayCategory
    {
        None = 0,
        SimulationMode = 64,
        PEMaster = 128,
        LiveMode = 256,
        ApplicationSettings = SimulationMode,
        NewProjectSettings = LiveMode,
        CurrentProjectSettings = PEMaster,
        ApplicationConfiguration = ApplicationSettings,
        ProjectConfiguration = NewProjectSettings | CurrentProjectSettings,
        Output = CurrentProjectSettings
    }

    /// <summary>
    /// Whether and how a node may be deleted: not at all (None: no delete action; NotAllowed), after the user
    /// confirmed and the references were shown, or at once (removing it from its parent only, or NO_ASK).
    /// The files spell the same mode in several ways; each spelling is the mode it means.
    /// </summary>
    public enum EDeleteMode
    {
        None,
        NotAllowed,
        AllowedConfirmationDependenceCheck,
        AllowedNoConfirmationNoDependenceCheck,
        Delete = AllowedConfirmationDependenceCheck,
        DESTROY = AllowedConfirmationDependenceCheck,
        Normal = AllowedConfirmationDependenceCheck,
        ALLOWED = AllowedConfirmationDependenceCheck,
        NEED_DELETE_METHOD = AllowedConfirmationDependenceCheck,
        Element = AllowedConfirmationDependenceCheck,
        edDeleteable = AllowedConfirmationDependenceCheck,
        NO_ASK = AllowedNoConfirmationNoDependenceCheck,
        RemoveFromParent = AllowedNoConfirmationNoDependenceCheck,
        edRemoveable = AllowedNoConfirmationNoDependenceCheck,
        Force = AllowedNoConfirmationNoDependenceCheck
    }

    /// <summary>
    /// Which sub nodes of an item are shown: none, all, only the directories, or those the item accepts
    /// (ShowSubNode). The files spell the same mode in several ways; each spelling is the mode it means.
    /// </summary>
    public enum EDisplayMode
    {
        None,
        All,
        Directories,
        ShowSpecified,
        Filtered = ShowSpecified,
        ALWAYS = All,
        Forced = All,
        Expanded = All,
        DisplayAlwaysOpened = All,
        sdDetail = All,
        DM_Tiles = All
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
