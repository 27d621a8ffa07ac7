using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Lumos.GUI.GuiActions
{
    /// <summary>
    /// A plain click on an action (no button or press/release information).
    /// </summary>
    public delegate void ActionItemClick();

    /// <summary>
    /// Called on press (down = true) and on release (down = false) of an action.
    /// </summary>
    public delegate void ActionItemCallback(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down);

    /// <summary>
    /// An action (menu item, tool strip button ...) offered by a provider. Kept in LumosLIB because the project
    /// explorer contract (LumosLIB.GUI.Windows.ProjectExplorer) hands these out; the GUI's action framework builds
    /// its menus and strips from it. The sort order (IComparable) is: group, then sort number; a group that starts
    /// with a number ("-3_Edit", "40_SpecialFunctions", "2147483647_Info") is compared by that number first.
    /// </summary>
    public class ActionItemMetadata : IComparable<ActionItemMetadata>, IComparable
    {
        private readonly string displayName;
        private readonly string iconKey;
        private readonly ActionItemClick click;
        private readonly ActionItemCallback callback;
        private readonly List<ActionItemMetadata> subActions = new List<ActionItemMetadata>();
        private readonly List<string> defaultContainers = new List<string>();

        public ActionItemMetadata(string actionId, string providerId, string displayName, string iconKey = null,
            EActionItemDisplayType displayType = EActionItemDisplayType.MENU, int sortOrder = 0, string group = null,
            ActionItemMetadata actionParent = null, ActionItemClick defaultClick = null, string toolTipText = null, string toolTipHelpURL = null)
            : this(actionId, providerId, displayName, iconKey, 0, displayType, sortOrder, group, actionParent, defaultClick, null)
        {
            ToolTipText = toolTipText;
            ToolTipHelpURL = toolTipHelpURL;
        }

        public ActionItemMetadata(string actionId, string providerId, string displayName, string iconKey,
            EActionItemDisplayType displayType, int actionSortNumber, string group, ActionItemMetadata actionParent, ActionItemCallback defaultClick)
            : this(actionId, providerId, displayName, iconKey, 0, displayType, actionSortNumber, group, actionParent, null, defaultClick)
        {
        }

        public ActionItemMetadata(string actionId, string providerId, string displayName, string iconKey,
            EActionItemDisplayType displayType, int actionSortNumber, string group, ActionItemMetadata actionParent, ActionItemCallback defaultClick,
            string toolTipText, string toolTipHelpURL)
            : this(actionId, providerId, displayName, iconKey, 0, displayType, actionSortNumber, group, actionParent, null, defaultClick)
        {
            ToolTipText = toolTipText;
            ToolTipHelpURL = toolTipHelpURL;
        }

        /// <summary>
        /// Without an icon (named arguments only).
        /// </summary>
        public ActionItemMetadata(string actionId, string providerId, string displayName,
            EActionItemDisplayType displayType, int actionSortNumber, string group, ActionItemMetadata actionParent, ActionItemCallback defaultClick)
            : this(actionId, providerId, displayName, null, 0, displayType, actionSortNumber, group, actionParent, null, defaultClick)
        {
        }

        /// <summary>
        /// Named arguments display/groupName/parent/click.
        /// </summary>
        public ActionItemMetadata(string actionId, string providerId, string displayName = null,
            EActionItemDisplayType display = EActionItemDisplayType.MENU, int sortOrder = 0, string groupName = null,
            ActionItemMetadata parent = null, ActionItemClick click = null)
            : this(actionId, providerId, displayName, null, 0, display, sortOrder, groupName, parent, click, null)
        {
        }

        /// <summary>
        /// With shortcut keys (the int value of System.Windows.Forms.Keys).
        /// </summary>
        public ActionItemMetadata(string actionId, string providerId, string displayName, string iconKey, int shortcutKeys,
            EActionItemDisplayType displayType, int sortOrder, string group, ActionItemMetadata actionParent, ActionItemClick defaultClick)
            : this(actionId, providerId, displayName, iconKey, shortcutKeys, displayType, sortOrder, group, actionParent, defaultClick, null)
        {
        }

        public ActionItemMetadata(string actionId, string providerId, string displayName, string iconKey, int shortcutKeys,
            EActionItemDisplayType displayType, int actionSortNumber, string group, ActionItemMetadata actionParent, ActionItemCallback defaultClick)
            : this(actionId, providerId, displayName, iconKey, shortcutKeys, displayType, actionSortNumber, group, actionParent, null, defaultClick)
        {
        }

        private ActionItemMetadata(string actionId, string providerId, string displayName, string iconKey, int shortcutKeys,
            EActionItemDisplayType displayType, int sortNumber, string group, ActionItemMetadata parent, ActionItemClick click, ActionItemCallback callback)
        {
            if (actionId == null)
                throw new ArgumentNullException("actionId");
            ActionID = actionId;
            ProviderID = providerId;
            this.displayName = displayName;
            this.iconKey = iconKey;
            ShortcutKeys = shortcutKeys;
            DisplayType = displayType;
            ActionSortNumber = sortNumber;
            ActionGroup = group ?? string.Empty;
            Parent = parent;
            this.click = click;
            this.callback = callback;
        }

        public string ActionID { get; private set; }
        public string ProviderID { get; private set; }
        public EActionItemDisplayType DisplayType { get; private set; }
        public int ActionSortNumber { get; private set; }
        public string ActionGroup { get; private set; }
        public ActionItemMetadata Parent { get; private set; }

        public object Tag { get; set; }
        /// <summary>
        /// The int value of a System.Windows.Forms.Keys combination; 0 = none.
        /// </summary>
        public int ShortcutKeys { get; set; }
        public string ToolTipText { get; set; }
        public string ToolTipHelpURL { get; set; }
        /// <summary>
        /// What the GUI's refresh timer updates on this item's control every tick.
        /// </summary>
        public ERefreshFlags AutoRefresh { get; set; }

        /// <summary>
        /// (context, container ID, container type) -> enabled. Null = always enabled.
        /// </summary>
        public Func<object, string, EActionContainerType, bool> CheckEnabledFunction { get; set; }
        /// <summary>
        /// (context, container ID, container type) -> shown. Null = always shown.
        /// </summary>
        public Func<object, string, EActionContainerType, bool> CheckDisplayFunction { get; set; }
        /// <summary>
        /// (context, container ID, container type) -> checked. Null = the item has no check state.
        /// </summary>
        public Func<object, string, EActionContainerType, bool> ItemCheckedFunction { get; set; }
        public Func<string> DisplayNameFunction { get; set; }
        public Func<string> IconKeyFunction { get; set; }
        public Func<int> DisplayValueFunction { get; set; }

        /// <summary>
        /// The text shown: DisplayNameFunction's result when it is set, else the name given at construction.
        /// </summary>
        public string Name
        {
            get { return DisplayNameFunction != null ? DisplayNameFunction() : displayName; }
        }

        public string IconKey
        {
            get { return IconKeyFunction != null ? IconKeyFunction() : iconKey; }
        }

        public bool IsClickSet
        {
            get { return click != null; }
        }

        public bool IsCallbackSet
        {
            get { return callback != null; }
        }

        /// <summary>
        /// The sub actions in sort order.
        /// </summary>
        public ReadOnlyCollection<ActionItemMetadata> SubActions
        {
            get { lock (subActions) return subActions.ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<string> DefaultActionContainers
        {
            get { lock (defaultContainers) return defaultContainers.ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Adds a sub action at its place in the sort order (after equal ones). An action without a parent gets this one.
        /// </summary>
        public void AddSubAction(ActionItemMetadata action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (action.Parent == null)
                action.Parent = this;
            lock (subActions)
            {
                int index = subActions.Count;
                while (index > 0 && subActions[index - 1].CompareTo(action) > 0)
                    index--;
                subActions.Insert(index, action);
            }
        }

        /// <summary>
        /// The containers (by ID) this action is shown in when it is a top level action.
        /// </summary>
        public void AddDefaultContainers(params string[] containerIds)
        {
            lock (defaultContainers)
            {
                foreach (string id in containerIds)
                {
                    if (id != null && !defaultContainers.Contains(id))
                        defaultContainers.Add(id);
                }
            }
        }

        public bool IsFlagSet(EActionItemDisplayType flag)
        {
            return flag != 0 && (DisplayType & flag) == flag;
        }

        public bool IsVisible(object context, string containerId, EActionContainerType type)
        {
            return CheckDisplayFunction == null || CheckDisplayFunction(context, containerId, type);
        }

        public bool IsEnabled(object context, string containerId, EActionContainerType type)
        {
            return CheckEnabledFunction == null || CheckEnabledFunction(context, containerId, type);
        }

        public bool? IsChecked(object context, string containerId, EActionContainerType type)
        {
            if (ItemCheckedFunction == null)
                return null;
            return ItemCheckedFunction(context, containerId, type);
        }

        /// <summary>
        /// Runs the click handler. Returns false when there is none.
        /// </summary>
        public bool Invoke()
        {
            if (click == null)
                return false;
            click();
            return true;
        }

        /// <summary>
        /// Passes a press or release to the callback. Returns false when there is none.
        /// </summary>
        public bool Invoke(object sender, EMouseButtons buttons, bool down)
        {
            if (callback == null)
                return false;
            callback(sender, this, buttons, down);
            return true;
        }

        public int CompareTo(ActionItemMetadata other)
        {
            if (other == null)
                return 1;
            int result = CompareGroups(ActionGroup, other.ActionGroup);
            if (result == 0)
                result = ActionSortNumber.CompareTo(other.ActionSortNumber);
            if (result == 0)
                result = string.CompareOrdinal(ActionID, other.ActionID);
            return result;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as ActionItemMetadata);
        }

        private static int CompareGroups(string a, string b)
        {
            long na, nb;
            bool hasA = TryGetNumberPrefix(a, out na);
            bool hasB = TryGetNumberPrefix(b, out nb);
            if (hasA && hasB && na != nb)
                return na.CompareTo(nb);
            return string.CompareOrdinal(a, b);
        }

        private static bool TryGetNumberPrefix(string s, out long number)
        {
            int end = 0;
            if (end < s.Length && s[end] == '-')
                end++;
            while (end < s.Length && char.IsDigit(s[end]))
                end++;
            return long.TryParse(s.Substring(0, end), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number);
        }

        public override string ToString()
        {
            return ActionID;
        }
    }

    /// <summary>
    /// Mouse buttons of an action press; the values are those of System.Windows.Forms.MouseButtons, so the GUI
    /// converts by casting.
    /// </summary>
    public enum EMouseButtons
    {
        NONE = 0,
        Left = 0x100000,
        Right = 0x200000,
        Middle = 0x400000
    }
}
