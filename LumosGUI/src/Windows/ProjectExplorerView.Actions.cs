/*
 * Builds the action metadata that the project explorer window offers to its tree context menu,
 * list view context menu and tool strip, and routes clicks on branch- and node-contributed actions
 * back to their source. Fixed actions (clipboard, delete, rename, properties, a Sort submenu,
 * create directory, up/down) are enabled by per-view flags chosen by the container ID being asked.
 * Actions declared by each registered branch and its nodes are copied into new metadata whose
 * action ID encodes the branch or node ID. The shared click handlers split that ID to find the
 * branch or node again, then call the original item or the owner's MenuItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows
{
    public partial class ProjectExplorerView : ToolWindow, IActionContainerProvider, IActionProvider
    {
        /// <summary>
        /// Each enabled check receives the container ID as its second argument and picks the tree
        /// flag or the list view flag from it. Any other container ID makes the action disabled.
        /// </summary>
        IEnumerable<ActionItemMetadata> GetContextActions()
        {
            List<ActionItemMetadata> actions = new List<ActionItemMetadata>
            {
                new ActionItemMetadata("ActCutContext", ID, T._("Cut"), KnownIcons.CUT, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 1, "1_CCP", null, cutButton_Click)
                {
                    // The container ID must not be null, since Equals is called on it directly.
                    // The same pattern repeats for every fixed context action below.
                    CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && CutEnabledTree)
                        || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && CutEnabledListView)
                },
                new ActionItemMetadata("ActCopyContext", ID, T._("Copy"), KnownIcons.COPY, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 2, "1_CCP", null, copyButton_Click)
                {
                    CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && CopyEnabledTree)
                        || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && CopyEnabledListView)
                },
                new ActionItemMetadata("ActPasteContext", ID, T._("Paste"), KnownIcons.PASTE, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 3, "1_CCP", null, pasteButton_Click)
                {
                    CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && PasteEnabledTree)
                        || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && PasteEnabledListView)
                },
                new ActionItemMetadata("ActDeleteContext", ID, T._("Delete"), KnownIcons.DELETE, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 1, "2_Delete", null, deleteButton_Click)
                {
                    CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && DeleteEnabledTree)
                        || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && DeleteEnabledListView)
                },
                new ActionItemMetadata("ActRenameContext", ID, T._("Rename"), null, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 2, "2_Delete", null, renameButton_Click)
                {
                    CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && RenameEnabledTree)
                        || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && RenameEnabledListView)
                },
                new ActionItemMetadata("ActPropertiesContext", ID, T._("Properties"), KnownIcons.PROPERTIES, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 1, $"{int.MaxValue}_Properties", null, propertiesButton_Click)
                {
                    CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && PropertiesEnabledTree)
                        || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && PropertiesEnabledListView)
                }
            };

            // The Sort entry has no click handler of its own and only serves as the parent of the
            // five sort choices. It shares the "-1_UpDown" group string with Up and Down from
            // GetGenericActions, with sort number 3 after their 1 and 2.
            ActionItemMetadata sortActionsM = new ActionItemMetadata
                        (
                            "ActSortContext", ID,
                            T._("Sort"),
                            KnownIcons.SORT,
                            EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU,
                            3, "-1_UpDown", null, null
                            )
            {
                CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && SortEnabledTree) || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && SortEnabledListView)
            };

            // Each sort choice names sortActionsM as its parent and uses group "Sort", with sort
            // numbers 1 to 5 giving name ascending, name descending, number ascending, number
            // descending, shuffle.
            ActionItemMetadata a1 = new ActionItemMetadata("ActSortNameAsc", ID, T._("Sort by Name Ascending"), KnownIcons.SORT_NAME_ASC, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 1, "Sort", sortActionsM, sortByNameAsc_Click)
            {
                CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && SortByNameEnabledTree)
                    || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && SortByNameEnabledListView)
            };
            // The sort choices are attached only through AddSubAction and are never added to the
            // returned list themselves.
            sortActionsM.AddSubAction(a1);

            ActionItemMetadata a2 = new ActionItemMetadata("ActSortNameDesc", ID, T._("Sort by Name Descending"), KnownIcons.SORT_NAME_DESC, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 2, "Sort", sortActionsM, sortByNameDesc_Click)
            {
                CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && SortByNameEnabledTree)
                    || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && SortByNameEnabledListView)
            };
            sortActionsM.AddSubAction(a2);

            ActionItemMetadata a3 = new ActionItemMetadata("ActSortNumberAsc", ID, T._("Sort by Number Ascending"), KnownIcons.SORT_ASC, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 3, "Sort", sortActionsM, sortByNumberAsc_Click)
            {
                CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && SortByNumberEnabledTree)
                    || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && SortByNumberEnabledListView)
            };
            sortActionsM.AddSubAction(a3);

            ActionItemMetadata a4 = new ActionItemMetadata("ActSortNumberDesc", ID, T._("Sort by Number Descending"), KnownIcons.SORT_DESC, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 4, "Sort", sortActionsM, sortByNumberDesc_Click)
            {
                CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && SortByNumberEnabledTree)
                    || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && SortByNumberEnabledListView)
            };
            sortActionsM.AddSubAction(a4);

            ActionItemMetadata a5 = new ActionItemMetadata("ActShuffle", ID, T._("Shuffle"), KnownIcons.SHUFFLE, EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 5, "Sort", sortActionsM, sortByShuffle_Click)
            {
                CheckEnabledFunction = (o, s, t) => (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && SortByShuffleEnabledTree)
                    || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && SortByShuffleEnabledListView)
            };
            sortActionsM.AddSubAction(a5);

            // Only the Sort parent joins the top-level list, so the container loop below reaches
            // the parent but not its sub-actions.
            actions.Add(sortActionsM);

            // Context actions get only the two context menu containers, not the tool strip
            // container that GetGenericActions adds.
            foreach (ActionItemMetadata a in actions)
                a.AddDefaultContainers(PE_TREE_CONTEXT_CONTAINER_ID, PE_LISTVIEW_CONTEXT_CONTAINER_ID);
            return actions;
        }

        /// <summary>
        /// These three actions also get PE_TOOLSTRIP_CONTAINER_ID as a default container, unlike
        /// the context actions above.
        /// </summary>
        IEnumerable<ActionItemMetadata> GetGenericActions()
        {
            List<ActionItemMetadata> actions = new List<ActionItemMetadata>
            {
                new ActionItemMetadata("ActCreateDirectory", ID, T._("Create Directory"), "folder_add_16", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 1, "-2_DIR", null, addDirButton_Click)
                {
                    CheckEnabledFunction = CheckDirectoryEnabledFunction
                },
                new ActionItemMetadata("ActUp", ID, T._("Up"), "arrow_up_blue", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 1, "-1_UpDown", null, upButton_Click)
                {
                    CheckEnabledFunction = CheckEnableUpDownButton
                },
                new ActionItemMetadata("ActDown", ID, T._("Down"), "arrow_down_blue", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, 2, "-1_UpDown", null, downButton_Click)
                {
                    CheckEnabledFunction = CheckEnableUpDownButton
                }
            };

            foreach (ActionItemMetadata a in actions)
                a.AddDefaultContainers(PE_TREE_CONTEXT_CONTAINER_ID, PE_LISTVIEW_CONTEXT_CONTAINER_ID, PE_TOOLSTRIP_CONTAINER_ID);
            return actions;
        }

        /// <summary>
        /// All three explorer containers, tree context, list view context and tool strip, return
        /// the same NewDirectoryEnabledTree flag. Any other container ID returns false.
        /// </summary>
        private bool CheckDirectoryEnabledFunction(object c, string s, EActionContainerType t)
        {
            return (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID) && NewDirectoryEnabledTree)
                || (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID) && NewDirectoryEnabledTree)
                || (s.Equals(PE_TOOLSTRIP_CONTAINER_ID) && NewDirectoryEnabledTree);
        }

        /// <summary>
        /// Walks every branch known to the PEManager singleton and, for each branch, appends the
        /// branch's own actions before the actions of its nodes. The result is fully built before
        /// it is returned.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetItemActions()
        {
            var actions = new List<ActionItemMetadata>();
            foreach (IProjectExplorerBranch b in PEManager.getInstance().ExplorerBranches)
            {
                actions.AddRange(GetBranchActions(b));
                actions.AddRange(GetBranchNodeActions(b));
            }
            return actions;
        }

        /// <summary>
        /// Lazy iterator. Context menu items are wrapped with the "0_" group prefix and display
        /// type MENU. Menu items get the "1_" prefix, tool strip plus context menu display, and the
        /// tool strip container.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetBranchActions(IProjectExplorerBranch b)
        {
            foreach (ActionItemMetadata mc in b.ContextMenuItems)
            {
                yield return GetBranchAction(b, mc, "0_", EActionItemDisplayType.MENU, true, false);
            }
            foreach (ActionItemMetadata mm in b.MenuItems)
            {
                yield return GetBranchAction(b, mm, "1_", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU, false, true);
            }
        }

        /// <summary>
        /// The copy keeps the source item in Tag and shares its enabled check, so MenuItem_Click
        /// can later call the source through Tag.
        /// </summary>
        private ActionItemMetadata GetBranchAction(IProjectExplorerBranch b, ActionItemMetadata me, string groupPrefix, EActionItemDisplayType type, bool isContextItem, bool isMenuItem)
        {
            // The ID has the form "ActBranchItem#<branch ID>#<action ID>". MenuItem_Click accepts
            // it only if splitting on '#' gives exactly three parts.
            ActionItemMetadata m = new ActionItemMetadata("ActBranchItem#" +
                b.ID + "#" + me.ActionID, this.ID,
                me.Name, me.IconKey, me.ShortcutKeys, type,
                me.ActionSortNumber, string.IsNullOrEmpty(groupPrefix) ? me.ActionGroup : groupPrefix + me.ActionGroup,
                me.Parent, MenuItem_Click)
            {
                Tag = me,
                CheckEnabledFunction = me.CheckEnabledFunction
            };

            // GetBranchActions passes only (true, false) or (false, true), so here the wrapper is
            // used when the source item has no display function of its own. Otherwise the source's
            // display function is reused unchanged.
            if ((isContextItem && isMenuItem) || me.CheckDisplayFunction == null)
            {
                // The branch ID and source item are copied into locals so the lambda captures
                // these values.
                var branchId = b.ID;
                var mee = me;
                m.CheckDisplayFunction = (c, s, t) =>
                {
                    var vis = mee.IsVisible(c, s, t);
                    if ((PE_TREE_CONTEXT_CONTAINER_ID.Equals(s) || PE_LISTVIEW_CONTEXT_CONTAINER_ID.Equals(s))
                        && t == EActionContainerType.CONTEXT_MENU)
                    {
                        // context menu mode

                        if (!(c is IList<IProjectExplorerItem> l)) return false;

                        // In a tree or list view context menu, the context must be a list of
                        // explorer items holding exactly one item, the branch itself. For example,
                        // a selection of [branch "X"] on branch "X" stays visible if IsVisible
                        // agrees, while two selected items hide it.
                        vis &= l.Count == 1 && l[0].ID.Equals(branchId);
                    }

                    return (vis);
                };
            }
            else
                m.CheckDisplayFunction = me.CheckDisplayFunction;

            // A branch's items go into the explorer's context menus (and the containers the branch names, e.g. the
            // stage view's icon context); its menu items also into its tool strip.
            m.AddDefaultContainers(PE_TREE_CONTEXT_CONTAINER_ID, PE_LISTVIEW_CONTEXT_CONTAINER_ID);
            m.AddDefaultContainers(me.DefaultActionContainers.ToArray());
            if (isMenuItem)
                m.AddDefaultContainers(PE_TOOLSTRIP_CONTAINER_ID);
            return m;
        }

        /// <summary>
        /// Traverse is given n.SubNodes as the child selector, so nested nodes contribute actions
        /// as well as direct sub-nodes.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetBranchNodeActions(IProjectExplorerBranch b)
        {
            var nodes = b.SubNodes.Traverse(n => n.SubNodes).ToList();
            // ToList materialises the actions once. GetNodeNodeActions builds new objects on every
            // enumeration, so without it the containers added in the loop would be set on objects
            // that the caller never sees.
            var actions = nodes.SelectMany(n => GetNodeNodeActions(n)).ToList();
            foreach (ActionItemMetadata am in actions)
            {
                am.AddDefaultContainers(PE_TREE_CONTEXT_CONTAINER_ID, PE_LISTVIEW_CONTEXT_CONTAINER_ID);
            }
            return actions;
        }

        /// <summary>
        /// Node actions keep the source display type and get the "0_" group prefix. Unlike branch
        /// actions, the visibility wrapper is always applied, replacing any display function on the
        /// source item.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetNodeNodeActions(IProjectExplorerNode n)
        {
            foreach (ActionItemMetadata me in n.MenuItems)
            {
                // The ID has the form "ActNodeItem#<node FullID>#<action ID>", while visibility
                // below compares against n.ID, not FullID.
                ActionItemMetadata m = new ActionItemMetadata(
                    "ActNodeItem#" + n.FullID + "#" + me.ActionID, ID,
                    me.Name, me.IconKey, me.ShortcutKeys, me.DisplayType,
                    me.ActionSortNumber, $"0_{me.ActionGroup}", me.Parent, ContextItem_Click)
                {
                    Tag = me,
                    CheckEnabledFunction = me.CheckEnabledFunction
                };


                var nodeId = n.ID;
                var mee = me;
                m.CheckDisplayFunction = (c, s, t) =>
                {
                    var vis = mee.IsVisible(c, s, t);
                    if ((PE_TREE_CONTEXT_CONTAINER_ID.Equals(s) || PE_LISTVIEW_CONTEXT_CONTAINER_ID.Equals(s))
                        && t == EActionContainerType.CONTEXT_MENU)
                    {
                        // context menu mode

                        if (!(c is IList<IProjectExplorerItem> l)) return false;

                        if (PE_TREE_CONTEXT_CONTAINER_ID.Equals(s))
                        {
                            // The tree context menu shows the action only when exactly one item is
                            // selected and it is this node.
                            vis &= l.Count == 1 && l[0].ID.Equals(nodeId);
                        }
                        else
                        {
                            // The list view context menu needs exactly two items in the context,
                            // one of them this node. For example, [A, node] shows the action,
                            // while [node] alone or three items hide it.
                            vis &= l.Count == 2 && l.Any(d => d.ID.Equals(nodeId));
                        }
                    }

                    return (vis);
                };

                m.AddDefaultContainers(me.DefaultActionContainers.ToArray());
                m.AddDefaultContainers(PE_TREE_CONTEXT_CONTAINER_ID, PE_LISTVIEW_CONTEXT_CONTAINER_ID);
                yield return m;
            }
        }

        /// <summary>
        /// Maps a list view mode to an icon key for the view mode selector.
        /// </summary>
        private string ListView_IconKey(View viewMode)
        {
            switch (viewMode)
            {
                case View.Details:
                    return "view_text_16";
                case View.LargeIcon:
                    return "view_icon_16";
                case View.List:
                    return "view_tree_16";
                case View.SmallIcon:
                    return "view_multicolumn_16";
                // Any other mode, such as View.Tile, falls back to "window_16".
                default:
                    return "window_16";
            }
        }

        /// <summary>
        /// After the list view switches mode and refreshes, the edit tool strip container is asked
        /// to refresh so its items are re-evaluated against the new mode.
        /// </summary>
        private void ListView_ViewModeChanged(View viewMode)
        {
            listView.View = viewMode;
            RefreshListView(true);
            GuiActionManager.getInstance().tryRefreshActionContainer(PE_EDIT_TOOLSTRIP_CONTAINER_ID);
        }

        /// <summary>
        /// Clicks on any action built by GetBranchAction arrive here. The branch is looked up again
        /// by the ID segment, and nothing happens if the ID has another shape, the branch is gone,
        /// or Tag holds no metadata.
        /// </summary>
        private void MenuItem_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            string[] a = m.ActionID.Split('#');
            if (a.Length == 3 && a[0].Equals("ActBranchItem"))
            {
                IProjectExplorerBranch b = PEManager.getInstance().GetBranchByID(a[1]);
                if (m.Tag is ActionItemMetadata mee && b != null)
                {
                    // When the branch asks to edit the label on add, ParentNodeKey is set to the
                    // branch ID before the handler runs.
                    if (b.getEditLableOnAdd(null))
                        ParentNodeKey = b.ID;
                    // A set callback receives every press and release. A plain click handler runs
                    // only on left button release. Any other event, including a press or a right
                    // click on a click-only item, goes to the branch's MenuItemClicked.
                    if (mee.IsCallbackSet)
                        mee.Invoke(Pair.Create(sender, this), buttons, down);
                    else if (mee.IsClickSet && down == false && buttons == EMouseButtons.Left)
                        mee.Invoke();
                    else
                        b.MenuItemClicked(Pair.Create(sender, this), mee, buttons, down);
                }
            }
        }

        /// <summary>
        /// Node actions built by GetNodeNodeActions arrive here and are dispatched like branch
        /// actions, without setting ParentNodeKey.
        /// </summary>
        private void ContextItem_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            string[] a = m.ActionID.Split('#');
            // At least four parts are required, so only FullIDs containing '#' pass. The node is
            // looked up by the segment just before the action ID. For example,
            // "ActNodeItem#A#B#act" looks up "B".
            if (a.Length >= 4 && a[0].Equals("ActNodeItem"))
            {
                string id = a[a.Length - 2];
                IProjectExplorerNode n = PEManager.getInstance().GetNodeByID(id);
                if (m.Tag is ActionItemMetadata mee && n != null)
                {
                    if (mee.IsCallbackSet)
                        mee.Invoke(Pair.Create(sender, this), buttons, down);
                    else if (mee.IsClickSet && down == false && buttons == EMouseButtons.Left)
                        mee.Invoke();
                    else
                        n.MenuItemClicked(Pair.Create(sender, this), mee, buttons, down);
                }
            }
        }
    }
}
