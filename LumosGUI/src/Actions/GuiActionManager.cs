/*
 * Builds the WinForms menu strips, tool strips, context menus and status strips of the GUI from
 * action metadata supplied by registered action providers, and places each action into the
 * containers offered by registered container providers. Providers register first. A container's
 * control is created lazily when it is requested, then filled by a complete refresh, which
 * rebuilds its items whenever the list of displayed actions differs from the list stored at the
 * previous rebuild. Every action item created here carries its ActionItemMetadata in Tag and is
 * indexed per container, so key shortcuts, alias invocations, targeted refreshes and click
 * handlers can find it again. Refresh requests made before the service starts, or while refreshing
 * is suspended, are queued by container ID and replayed later. A one-second UI timer re-evaluates
 * images, names, values and check states of the items that ask for auto refresh.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosControls.Controls.ToolStrip;
using LumosControls.Theme;
using LumosLIB.Tools;
using Lumos.GUI.Controls;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Themes;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Run;
using LumosControls;

#pragma warning disable 168

namespace Lumos.GUI.Actions
{
    /// <summary>
    /// This will help to setup all <see cref="ActionItemMetadata"/> and <see cref="ActionContainerMetadata"/> needed for the GUI
    /// </summary>
    public sealed class GuiActionManager : AbstractManagerAndService, IGuiProjectManager, IGuiManager, IManager, IGuiService, IService
    {
        #region Variables

        //----------------==========MAIN THINGS==========----------------

        /// <summary>
        /// The static instance of this Singleton Object (Singleton Pattern)
        /// </summary>
        private static readonly GuiActionManager _instance = new GuiActionManager();

        /// <summary>
        /// The ImageList for the GUI - never reinitialize it!
        /// </summary>
        private LazyImageList imageList;

        /// <summary>
        /// Registered action providers keyed by provider ID; registration rejects a duplicate ID.
        /// The dictionary is also the lock for command-line lookups and for the cache rebuild, and
        /// RefreshAllItemsCache takes it before _allItemsCache.
        /// </summary>
        private readonly Dictionary<string, IActionProvider> actionProviders = new Dictionary<string, IActionProvider>();
        /// <summary>
        /// Registered container providers keyed by provider ID, each wrapped in a bag that holds
        /// the controls and items built for its containers. Registration keeps container IDs unique
        /// across all bags, and GetContainerBag(string) relies on that to return the single owning
        /// bag.
        /// </summary>
        private readonly Dictionary<string, ContainerProviderBag> actionContainers = new Dictionary<string, ContainerProviderBag>();

        /// <summary>
        /// IDs of containers that actions of a newly registered provider want to appear in, for
        /// which no immediate refresh was done. getActionContainerProviderContainer removes an ID
        /// and runs one full refresh the first time that container's control is fetched.
        /// </summary>
        private readonly HashSet<string> actionContainersToCheck = new HashSet<string>();

        /// <summary>
        /// Container IDs whose refresh was asked for before the service started or while refreshing
        /// was suspended. It is a concurrent bag because such requests can come from any thread;
        /// duplicates are allowed and are collapsed when refreshCachedActionContainers drains it.
        /// </summary>
        private readonly ConcurrentBag<string> _actionContainersToRefresh = new ConcurrentBag<string>();

        /// <summary>
        /// Top-level actions of each provider, keyed by provider ID. provider_ActionsChanged drops
        /// entries and RefreshAllItemsCache rebuilds only the missing ones. The dictionary doubles
        /// as the lock for its own reads and writes.
        /// </summary>
        private readonly Dictionary<string, ReadOnlyCollection<ActionItemMetadata>> _allItemsCache = new Dictionary<string, ReadOnlyCollection<ActionItemMetadata>>();
        /// <summary>
        /// Starts true so that the first GetDisplayedItems call fills the cache. It is set again
        /// each time a provider reports changed actions.
        /// </summary>
        private bool _allItemsCacheNeedsRefresh = true;

        /// <summary>
        /// While true, refreshActionContainer and tryRefreshAction only queue the container ID.
        /// ResumeRefreshActionContainer clears it and drains the queue.
        /// </summary>
        private bool _refreshSuspended = false;

        /// <summary>
        /// Pairs an action's metadata with the item built for it in one container. A key shortcut
        /// can then test the metadata and still pass the concrete item to the action's callback.
        /// </summary>
        public class ActionBag
        {
            public readonly ActionItemMetadata Metadata;
            public readonly ToolStripItem Item;

            public ActionBag(ActionItemMetadata metadata, ToolStripItem item)
            {
                Metadata = metadata;
                Item = item;
            }

            public override int GetHashCode()
            {
                return Metadata.GetHashCode() + 17*Item.GetHashCode();
            }
        }

        /// <summary>
        /// State kept for one container provider: the Control created for each of its container
        /// IDs, the items built in each container keyed by action ID, and the displayed list
        /// recorded at the last complete refresh. menuControls and menuItems are guarded by locking
        /// those dictionaries themselves, not actionContainers.
        /// </summary>
        private class ContainerProviderBag
        {
            public readonly IActionContainerProvider Provider;

            private readonly Dictionary<string, Control> menuControls = new Dictionary<string, Control>();
            private readonly Dictionary<string, Dictionary<string, ActionBag>> menuItems = new Dictionary<string, Dictionary<string, ActionBag>>();
            private readonly Dictionary<string, ReadOnlyCollection<ActionItemMetadata>> lastRefreshLists = new Dictionary<string, ReadOnlyCollection<ActionItemMetadata>>();

            public ContainerProviderBag(IActionContainerProvider prov)
            {
                Provider = prov;
            }

            /// <summary>
            /// Gets the last refresh list for the given container. May be null if this container was not (yet) registered.
            /// </summary>
            /// <param name="containerId"></param>
            /// <returns></returns>
            public ReadOnlyCollection<ActionItemMetadata> GetLastRefreshList(string containerId)
            {
                ReadOnlyCollection<ActionItemMetadata> result;
                // TryGetValue leaves result null when the container has no recorded list.
                lastRefreshLists.TryGetValue(containerId, out result);
                return result;
            }

            public void SetLastRefreshList(string containerId, ReadOnlyCollection<ActionItemMetadata> val)
            {
                // Passing null forgets the recorded list, so the next comparison in
                // refreshActionContainerComplete has no previous list to compare against.
                if (val != null)
                    lastRefreshLists[containerId] = val;
                else
                    lastRefreshLists.Remove(containerId);
            }

            /// <summary>
            /// Finds an item in one container by action ID. EXACT needs the full ID. The other
            /// modes scan all entries and return the first key that contains, ends with or starts
            /// with actionId: ENDS_WITH "Save" would match both "File.Save" and "Project.Save", and
            /// which one is returned depends on the dictionary's enumeration order. An unknown
            /// container or no match gives null.
            /// </summary>
            public ToolStripItem GetControlItem(string containerId, string actionId, ESearchMode mode = ESearchMode.EXACT)
            {
                lock (menuItems)
                {
                    if (menuItems.ContainsKey(containerId))
                    {
                        switch (mode)
                        {
                            case ESearchMode.EXACT:
                            {
                                if (menuItems[containerId].ContainsKey(actionId))
                                    return menuItems[containerId][actionId].Item;
                                break;
                            }
                            case ESearchMode.CONTAINS:
                            {
                                return menuItems[containerId].Where(c => c.Key.Contains(actionId)).Select(c => c.Value.Item).FirstOrDefault();
                            }
                            case ESearchMode.ENDS_WITH:
                            {
                                return menuItems[containerId].Where(c => c.Key.EndsWith(actionId)).Select(c => c.Value.Item).FirstOrDefault();
                            }
                            case ESearchMode.STARTS_WITH:
                            {
                                return menuItems[containerId].Where(c => c.Key.StartsWith(actionId)).Select(c => c.Value.Item).FirstOrDefault();
                            }
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Adds or replaces the item for this action in the container, creating the container's
            /// index on first use. A later item for the same action ID overwrites the earlier one,
            /// which is how the item inserted by tryRefreshAction becomes the one found by later
            /// lookups.
            /// </summary>
            public void SetControlItem(ActionContainerMetadata container, ActionItemMetadata action, ToolStripItem item)
            {
                lock (menuItems)
                {
                    if (!menuItems.ContainsKey(container.ContainerID))
                        menuItems[container.ContainerID] = new Dictionary<string, ActionBag>();

                    menuItems[container.ContainerID][action.ActionID] = new ActionBag(action, item);
                }
            }

            /// <summary>
            /// Drops the item index of every container of this provider; the controls and their
            /// items stay as they are.
            /// </summary>
            public void ClearControlItems()
            {
                lock (menuItems)
                {
                    menuItems.Clear();
                }
            }

            /// <summary>
            /// Drops the item index of one container only. refreshActionContainerComplete calls it
            /// before a rebuild so items from the previous build are no longer found by lookups or
            /// shortcut handling.
            /// </summary>
            public void ClearControlItems(string containerId)
            {
                lock (menuItems)
                {
                    menuItems.Remove(containerId);
                }
            }

            /// <summary>
            /// Returns the control only if it was already created. Unlike GetOrCreateControl it
            /// neither creates a control nor checks for disposal.
            /// </summary>
            public Control GetControl(string containerId)
            {
                lock (menuControls)
                {
                    if (menuControls.ContainsKey(containerId))
                        return menuControls[containerId];
                    return null;
                }
            }

            /// <summary>
            /// Reverse lookup by reference, finding which of this provider's container IDs the
            /// control was created for. The drop-down that hosts a nested item is not one of these
            /// controls, so such an owner gives null.
            /// </summary>
            public string GetContainerID(Control control)
            {
                lock (menuControls)
                {
                    foreach (var item in menuControls)
                    {
                        if (item.Value == control)
                            return item.Key;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Returns the cached control for the container or creates one that matches its
            /// ContainerType. A disposed control is replaced, and its recorded refresh list is
            /// cleared first so the new, empty control gets filled instead of being treated as up
            /// to date. Throws NotRegisteredException for an ID this provider doesn't declare and
            /// InvalidOperationException for a type that has no control here, such as SUB_MENU.
            /// </summary>
            public Control GetOrCreateControl(string containerId)
            {
                lock (menuControls)
                {
                    // Check if old control is disposed
                    if (menuControls.ContainsKey(containerId))
                    {
                        Control oldControl = menuControls[containerId];
                        if (!oldControl.IsDisposed)
                        {
                            return oldControl;
                        }

                        // otherwise reset list to allow reinitialization of controls
                        SetLastRefreshList(containerId, null);
                    }

                    // SingleOrDefault returns null when no container has this ID. It still throws
                    // when more than one container has this ID.
                    ActionContainerMetadata meta = Provider.ActionContainers.SingleOrDefault(c => c.ContainerID.Equals(containerId));

                    if (meta != null)
                    {
                        Control result = null;

                        switch (meta.ContainerType)
                        {
                            case EActionContainerType.MENU_STRIP:
                            {
                                result = new LumosMenuStrip();
                                break;
                            }
                            case EActionContainerType.TOOL_STRIP:
                            {
                                var strip = new LumosToolStrip();
                                // Hides the grip, so the tool strip shows no drag handle.
                                strip.GripStyle = ToolStripGripStyle.Hidden;

                                result = strip;
                                break;
                            }
                            case EActionContainerType.CONTEXT_MENU:
                            {
                                var strip = new ContextMenuStrip();

                                result = strip;
                                break;
                            }
                            case EActionContainerType.STATUS_STRIP:
                            {
                                var toolStrip = new LumosStatusStrip();
                                // Items are laid out in a horizontal row and move into an overflow
                                // drop-down when they don't fit.
                                toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;

                                result = toolStrip;
                                break;
                            }
                        }

                        if (result != null)
                        {
                            // Cached, so later calls for this ID return the same control until it
                            // is disposed.
                            menuControls[containerId] = result;
                            return result;
                        }
                        throw new InvalidOperationException();
                    }
                    throw new NotRegisteredException("An ActionContainer with this ID doesn't exist: " + containerId);
                }
            }

            /// <summary>
            /// Returns a copy, so callers can enumerate the controls without holding the lock.
            /// </summary>
            public IEnumerable<Control> GetControls()
            {
                lock (menuControls)
                {
                    return menuControls.Values.ToList();
                }
            }

            /// <summary>
            /// An iterator: the lock is taken on the first MoveNext and held until the caller's
            /// loop ends or disposes the enumerator. While looping, the caller must not add or
            /// remove items of this container, because the dictionary is being enumerated.
            /// </summary>
            public IEnumerable<ToolStripItem> GetMenuItems(string containerId)
            {
                lock (menuItems)
                {
                    if (menuItems.ContainsKey(containerId))
                    {
                        foreach (var item in menuItems[containerId].Values.Select(c => c.Item))
                            yield return item;
                    }
                }
            }

            /// <summary>
            /// Runs the first item of the container whose ShortcutKeys equals keyData, cast to int
            /// with its modifier bits, and that is both visible and enabled in the given context. A
            /// Click handler is preferred; otherwise the callback gets a left-button down then up,
            /// imitating a click. It returns true after the first match, even when the matching
            /// action has neither a Click handler nor a callback.
            /// </summary>
            public bool handleKeyEvent(string containerId, object context, EActionContainerType type, Keys keyData)
            {
                lock (menuItems)
                {
                    if (!menuItems.ContainsKey(containerId))
                        return false;

                    foreach (var i in menuItems[containerId])
                    {
                        if (i.Value.Metadata.ShortcutKeys == ((int)keyData) && i.Value.Metadata.IsVisible(context, containerId, type) && i.Value.Metadata.IsEnabled(context, containerId, type))
                        {
                            if (i.Value.Metadata.IsClickSet)
                                i.Value.Metadata.Invoke();
                            else if (i.Value.Metadata.IsCallbackSet)
                            {
                                i.Value.Metadata.Invoke(i.Value.Item, EMouseButtons.Left, true);
                                i.Value.Metadata.Invoke(i.Value.Item, EMouseButtons.Left, false);
                            }
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Asks the container's BeforeActionPerformed handler whether the action may run; the
            /// handler cancels by setting Cancel on the args. With no matching container or no
            /// handler, the action proceeds.
            /// </summary>
            internal bool PerformBeforeAction(string containerId, ActionItemMetadata action)
            {
                ActionContainerMetadata meta = Provider.ActionContainers.SingleOrDefault(c => c.ContainerID.Equals(containerId));
                if (meta != null && meta.BeforeActionPerformed != null)
                {
                    var args = new ActionCancelEventArgs(action);
                    meta.BeforeActionPerformed(containerId, args);
                    return !args.Cancel;
                }
                return true;
            }

            /// <summary>
            /// Tells the container's AfterActionPerformed handler, if any, that the action has run.
            /// Callers invoke it only after PerformBeforeAction allowed the action.
            /// </summary>
            internal void PerformAfterAction(string containerId, ActionItemMetadata action)
            {
                ActionContainerMetadata meta = Provider.ActionContainers.SingleOrDefault(c => c.ContainerID.Equals(containerId));
                if (meta != null && meta.AfterActionPerformed != null)
                {
                    meta.AfterActionPerformed(containerId, action);
                }
            }
        }

        /// <summary>
        /// We are using a unique GUID to identify our own controls, so we don't loose all our own controls when some addon screws up
        /// </summary>
        private static readonly string GUI_ACTION_MANAGER_GUID = Guid.NewGuid().ToString();

        #endregion

        #region Construtor / Singelton

        /// <summary>
        /// Construct this singleton object (Singleton Pattern)
        /// </summary>
        private GuiActionManager()
        {
            // The timer field is initialized before this body runs. Enabling it here starts the
            // one-second ticks of timer_Tick on the UI message loop, and timer_Tick switches the
            // timer off while it works.
            timer.Enabled = true;
            timer.Interval = 1000;
            timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Returns the instance created during type initialization; nothing is created lazily here.
        /// </summary>
        public static GuiActionManager getInstance()
        {
            return _instance;
        }

        #endregion

        #region MenuManager

        /// <summary>
        /// Hands a typed line to the command-line actions whose prefix starts it (case ignored, longest
        /// prefix first, so "disconnect" is not taken for "d"); each gets the rest of the line. Returns
        /// whether one of them handled it.
        /// </summary>
        public bool processCommandLineCommand(string command)
        {
            // Empty or blank input is rejected before any provider is asked. Surrounding
            // whitespace is trimmed only here, so the remainder handed to an action keeps any
            // space after the prefix.
            if (string.IsNullOrWhiteSpace(command)) return false;
            command = command.Trim();
            List<CommandLineActionMetadata> actions;
            lock (actionProviders)
                actions = actionProviders.Values.SelectMany(c => c.CommandLineActions.NullToEmpty()).ToList();
            // Any stops at the first action whose Command returns true, so a longer prefix that
            // declines falls back to shorter ones. Example: for "Disconnect all" with prefixes "d"
            // and "disconnect", "disconnect" matches first ignoring case and gets " all"; if it
            // returns false, "d" gets "isconnect all". Actions without a Command are skipped.
            return actions.Where(c => command.StartsWith(c.Prefix, StringComparison.OrdinalIgnoreCase))
                          .OrderByDescending(c => c.Prefix.Length)
                          .Any(c => c.Command != null && c.Command(this, command.Substring(c.Prefix.Length)));
        }

        /// <summary>
        /// The distinct lower-case prefixes of all registered command-line actions. The same lock
        /// is taken again when this is read inside registerActionProvider, which works because
        /// Monitor locks are reentrant.
        /// </summary>
        public ReadOnlyCollection<string> AllowedPrefixes
        {
            get
            {
                lock (actionProviders)
                {
                    return actionProviders.Values.SelectMany(c => c.CommandLineActions.NullToEmpty()).Select(c => c.Prefix.ToLowerInvariant()).Distinct().ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Adds a provider under its unique ID, warns about prefix clashes, marks the containers
        /// its actions want to appear in, and subscribes to its changes. The closing
        /// provider_ActionsChanged call runs outside the lock and flags the cache, so the next
        /// GetDisplayedItems picks up the new provider.
        /// </summary>
        public void registerActionProvider(IActionProvider provider)
        {
            lock (actionProviders)
            {
                if (actionProviders.ContainsKey(provider.ID))
                    throw new AlreadyRegisteredException("An ActionProvider with this ID is already registered: " + provider.ID);

                foreach (var item in provider.CommandLineActions.NullToEmpty())
                {
                    // AllowedPrefixes is read before the provider is stored, so prefixes are
                    // compared only with providers registered earlier. A clash is only logged; the
                    // provider is registered anyway.
                    ReadOnlyCollection<string> prefixes = AllowedPrefixes;

                    if (prefixes.Contains(item.Prefix.ToLowerInvariant()))
                    {
                        log.Warn("There is already another ActionProvider with a matching Prefix: {0}", item.Prefix);
                    }
                }

                actionProviders[provider.ID] = provider;
                // Runs while actionProviders is held and before the cache is flagged, so
                // GetDisplayedItems inside it works on the cache as it was before this
                // registration.
                updateActionContainersToCheck(provider);
                provider.ActionsChanged += provider_ActionsChanged;
            }
            provider_ActionsChanged(provider, EventArgs.Empty);
        }

        /// <summary>
        /// Invalidates the cache for a provider whose actions changed: its own entry and every
        /// cached list whose actions or nested sub-actions carry its ProviderID are removed.
        /// Senders that aren't IActionProvider are ignored. Removed entries are rebuilt only when
        /// their provider is still registered.
        /// </summary>
        void provider_ActionsChanged(object sender, EventArgs e)
        {
            IActionProvider provider = sender as IActionProvider;
            if (provider == null)
                return;

            lock (_allItemsCache)
            {
                _allItemsCache.Remove(provider.ID);

                // Clear every cached action_container_id pair that contains an action of this provider
                List<string> keysToRemove = _allItemsCache.Where(c => c.Value.Traverse(z => z.SubActions).Any(x => x.ProviderID == provider.ID)).Select(c => c.Key).ToList();
                if (keysToRemove.Count > 0)
                    keysToRemove.ForEach(c => _allItemsCache.Remove(c));

                _allItemsCacheNeedsRefresh = true;
            }
        }

        /// <summary>
        /// Fills the cache for providers that have no entry yet, then clears the flag. The flag is
        /// checked again under the locks, so when two threads race only the first one rebuilds.
        /// </summary>
        private void RefreshAllItemsCache()
        {
            lock (actionProviders)
            {
                lock (_allItemsCache)
                {
                    if (!_allItemsCacheNeedsRefresh)
                        return;

                    // Only recalc items for new providers. The rest is set to null in the event callback
                    HashSet<string> existing = _allItemsCache.Keys.ToHashSet();
                    // ToList copies each new provider's top-level Actions into a read-only list.
                    // Later changes to the provider's own collection therefore show only after
                    // ActionsChanged drops this entry.
                    actionProviders.Values.Where(c => !existing.Contains(c.ID)).ForEach(c => _allItemsCache[c.ID] = c.Actions.NullToEmpty().ToList().AsReadOnly(), false);

                    _allItemsCacheNeedsRefresh = false;
                }
            }
        }

        #endregion

        #region Work With Containers

        /// <summary>
        /// A WinForms timer, so ticks run on the UI thread and timer_Tick may touch tool strip
        /// items directly. It is disposed in IManager.shutdown.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Items built with a non-NONE AutoRefresh, each paired with the flags to refresh on every
        /// tick. SetToolStripItemProperties appends to it, and timer_Tick prunes items that are
        /// disposed or no longer on a strip.
        /// </summary>
        private readonly List<Pair<ToolStripItem, ERefreshFlags>> itemsToRefresh = new List<Pair<ToolStripItem, ERefreshFlags>>();

        /// <summary>
        /// Refreshes every listed item in turn. The timer is off while this runs, so the awaits
        /// inside cannot start an overlapping tick, and the finally block turns it back on even
        /// when a step throws.
        /// </summary>
        private async void timer_Tick(object sender, EventArgs args)
        {
            try
            {
                timer.Enabled = false;
                // Walking backwards lets RemoveAt drop an entry without shifting the entries still
                // to be visited.
                for (int itemIndex = itemsToRefresh.Count - 1; itemIndex >= 0; itemIndex--)
                {
                    var item = itemsToRefresh[itemIndex];
                    ToolStripItem toolStripItem = item.Left;

                    // A replaced or removed item has no Owner any more, so items discarded by
                    // tryRefreshAction or a rebuild leave the list on the next tick.
                    if (toolStripItem.IsDisposed || toolStripItem.Owner == null)
                    {
                        // if the owner of this item is no longer related to a control, we can remove the item
                        // (as well as if the toolstripitem itself is disposed)
                        itemsToRefresh.RemoveAt(itemIndex);
                        continue;
                    }

                    try
                    {
                        // Flags are applied in a fixed order: image, name, value, checked. Name,
                        // value and checked are awaited one after another, each evaluated off the
                        // UI thread.
                        if (item.Right.HasFlag(ERefreshFlags.UPDATE_IMAGE))
                            UpdateImage(toolStripItem);

                        if (item.Right.HasFlag(ERefreshFlags.UPDATE_NAME))
                            await UpdateName(toolStripItem);

                        if (item.Right.HasFlag(ERefreshFlags.UPDATE_VALUE))
                            await UpdateValue(toolStripItem);

                        if (item.Right.HasFlag(ERefreshFlags.CHECKED))
                            await UpdateChecked(toolStripItem);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Error when updating RefreshItems: {0}", ex, ex.Message);
                        // A failing item is skipped for this tick. The remaining items are still
                        // refreshed.
                        continue;
                    }
                }
            }
            finally
            {
                timer.Enabled = true;
            }
        }

        /// <summary>
        /// For each container ID named in this provider's actions: if the container's control
        /// already exists, the actions it should display are compared with the ActionItemMetadata
        /// found in the Tags of the control's child Controls, and a full refresh runs at once when
        /// any are missing. Otherwise the ID is marked so the full refresh happens when the control
        /// is first fetched.
        /// </summary>
        private void updateActionContainersToCheck(IActionProvider provider)
        {
            foreach (var cont in provider.Actions.NullToEmpty().SelectMany(c => c.DefaultActionContainers).Distinct())
            {
                // Check if every action of this new provider is already contained in the container action list:

                ContainerProviderBag providerBag = GetContainerBag(cont);
                Control control = providerBag?.GetControl(cont);
                if (control != null)
                {
                    List<ActionItemMetadata> displayed_old = GetDisplayedItems(providerBag.Provider.ActionContainers.Single(d => d.ContainerID.Equals(cont)), providerBag.Provider.getContext(cont), false).ToList();
                    // Reads the Tag of each child in the control's Controls collection and keeps
                    // only those that hold ActionItemMetadata.
                    List<ActionItemMetadata> displayed_new = control.Controls.OfType<Control>().Select(e => e.Tag).OfType<ActionItemMetadata>().ToList();

                    displayed_old.RemoveAll(d => displayed_new.Contains(d));

                    if (displayed_old.Count > 0)
                    {
                        refreshActionContainer(cont, ERefreshFlags.ALL);
                        // Only this container is skipped. The containers after it are still
                        // checked.
                        continue;
                    }
                }

                actionContainersToCheck.Add(cont);
            }
        }

        /// <summary>
        /// Registers a container provider. It throws when the provider ID is taken or when any of
        /// its container IDs is already declared by another provider, so each container ID has
        /// exactly one owning bag.
        /// </summary>
        public void registerActionContainerProvider(IActionContainerProvider provider)
        {
            lock (actionContainers)
            {
                if (actionContainers.ContainsKey(provider.ID))
                    throw new AlreadyRegisteredException("An ActionContainerProvider with this ID is already registered: " + provider.ID);

                foreach (ActionContainerMetadata m in provider.ActionContainers)
                {
                    if (actionContainers.Values.Any(e => e.Provider.ActionContainers.Select(d => d.ContainerID).Contains(m.ContainerID)))
                        throw new AlreadyRegisteredException("An ActionContainer with this ID is already existing: " + m.ContainerID);
                }

                actionContainers[provider.ID] = new ContainerProviderBag(provider);
            }
        }

        /// <summary>
        /// Returns the provider's control for containerId, creating it if needed. The first fetch
        /// of a container that is marked for checking triggers one full refresh; Remove returns
        /// true only once per mark.
        /// </summary>
        public Control getActionContainerProviderContainer(IActionContainerProvider provider, string containerId)
        {
            lock (actionContainers)
            {
                if (!actionContainers.ContainsKey(provider.ID))
                    throw new NotRegisteredException("An ActionContainerProvider with this ID is not registered: " + provider.ID);

                Control control = actionContainers[provider.ID].GetOrCreateControl(containerId);

                if (control != null && actionContainersToCheck.Remove(containerId))
                {
                    refreshActionContainer(containerId, ERefreshFlags.ALL);
                }

                return control;
            }
        }

        /// <summary>
        /// Exact lookup of the item built for an action in a container. Gives null when no item was
        /// built yet, and throws when no provider declares the container.
        /// </summary>
        public ToolStripItem getActionToolStripItem(string containerId, string actionId)
        {
            ContainerProviderBag bag = GetContainerBag(containerId);
            if (bag == null)
                throw new NotRegisteredException("An ActionContainer with this ID is not found: " + containerId);
            return bag.GetControlItem(containerId, actionId);
        }

        #endregion

        #region ActionContainer specific Functions

        /// <summary>
        /// Offers a key press to every container that its provider reports as visible and stops at
        /// the first container that handles it. Containers are visited in the registration
        /// dictionaries' enumeration order.
        /// </summary>
        public bool handleKeyEvent(Keys keyData)
        {
            lock (actionContainers)
            {
                foreach (ContainerProviderBag ac in actionContainers.Values)
                {
                    foreach (ActionContainerMetadata meta in ac.Provider.ActionContainers.Where(c => ac.Provider.getVisible(c.ContainerID)))
                    {
                        if (ac.handleKeyEvent(meta.ContainerID, ac.Provider.getContext(meta.ContainerID), meta.ContainerType, keyData))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes one action's item in one container. VISIBLE or UPDATE_DISPLAY replaces the
        /// item with a newly built one at the same index; the other flags update the existing item
        /// in place. Before the service starts, or while suspended, the whole container is queued
        /// instead and later gets a full ALL refresh.
        /// </summary>
        public void tryRefreshAction(string containerID, string providerID, string actionID, ERefreshFlags flags)
        {
            if (flags == ERefreshFlags.NONE) return;

            if (!IsStarted || _refreshSuspended)
            {
                // Action Container Service hasn't been started yet
                _actionContainersToRefresh.Add(containerID);
            }
            else
            {
                try
                {
                    // Invoke is synchronous: the call re-enters this method on the main form's
                    // thread and waits for it. If the invoke fails, the error is logged and
                    // nothing is refreshed.
                    if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                    {
                        WindowManager.getInstance().MainFormWindow.Invoke(new Action<string, string, string, ERefreshFlags>(tryRefreshAction), new object[] { containerID, providerID, actionID, flags });
                        return; // this will be executed on the main thread, so we don't need this code to run here as well
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error doing invoke: {0}", e, e.Message);
                    return;
                }

                try
                {
                    // just for safety reason, because the following code MUST be executed on the Main GUI Thread
                    lock (actionContainers)
                    {
                        ContainerProviderBag bag = GetContainerBag(containerID);
                        if (bag == null)
                            throw new NotRegisteredException("An ActionContainer with this ID is not found: " + containerID);

                        // No item was ever built for this action in this container, so there is
                        // nothing to refresh.
                        ToolStripItem oldItem = bag.GetControlItem(containerID, actionID);
                        if (oldItem == null) return;

                        ActionContainerMetadata meta = bag.Provider.ActionContainers.Single(d => d.ContainerID.Equals(containerID));

                        object context = bag.Provider.getContext(containerID);

                        // search for new action:

                        IActionProvider provider = null;
                        lock (actionProviders)
                        {
                            actionProviders.TryGetValue(providerID, out provider);
                        }

                        if (provider == null)
                            return;

                        // The action is looked up fresh from its provider, searching the
                        // provider's actions together with their sub-actions through Traverse, so
                        // the replacement reflects the provider's current metadata. An unknown
                        // provider or action ends the refresh silently.
                        ActionItemMetadata action = provider.Actions.Traverse(c => c.SubActions).FirstOrDefault(c => c.ActionID == actionID);
                        if (action == null)
                            return;

                        bool refreshEnabled = (flags & ERefreshFlags.ENABLED) == ERefreshFlags.ENABLED;
                        bool refreshVisible = (flags & ERefreshFlags.VISIBLE) == ERefreshFlags.VISIBLE;
                        bool refreshDisplay = (flags & ERefreshFlags.UPDATE_DISPLAY) == ERefreshFlags.UPDATE_DISPLAY;
                        bool refreshChecked = (flags & ERefreshFlags.CHECKED) == ERefreshFlags.CHECKED;
                        bool refreshImage = (flags & ERefreshFlags.UPDATE_IMAGE) == ERefreshFlags.UPDATE_IMAGE;
                        bool refreshName = (flags & ERefreshFlags.UPDATE_NAME) == ERefreshFlags.UPDATE_NAME;

                        // Visibility and display changes need a new item because the create
                        // methods decide the item type and content from the metadata.
                        if (refreshDisplay || refreshVisible)
                        {
                            // Create new toolStripItem and replace old one (at the same position)
                            ToolStripItem newItem = null;
                            switch (meta.ContainerType)
                            {
                                case EActionContainerType.TOOL_STRIP:
                                case EActionContainerType.STATUS_STRIP:
                                    // Built at level 0, so the replacement gets top-level layout
                                    // and top-level item types. Building it also registers it in
                                    // the bag under the same action ID, replacing the old lookup
                                    // entry.
                                    newItem = createLumosToolStripButton(action, 0, meta, context);
                                    break;
                                case EActionContainerType.CONTEXT_MENU:
                                case EActionContainerType.MENU_STRIP:
                                    newItem = createMenuStripButton(action, 0, meta, context);
                                    break;
                            }
                            if (newItem == null)
                                return;

                            // Replace it
                            ToolStrip strip = oldItem.GetCurrentParent();
                            if (strip != null)
                            {
                                // Layout is suspended around the remove and insert so the strip
                                // relayouts once. The item at the found index is replaced, which
                                // keeps the order of its neighbours.
                                int index = strip.Items.IndexOf(oldItem);
                                if (index >= 0)
                                {
                                    strip.SuspendLayout();
                                    strip.Items.Remove(oldItem);
                                    strip.Items.Insert(index, newItem);
                                    strip.ResumeLayout();
                                }
                            }
                        }
                        else
                        {
                            // Without a rebuild, only the requested aspects of the existing item
                            // are updated. Only buttons and menu items have a check state to
                            // refresh.
                            if (refreshEnabled)
                                refreshActionEnabled(oldItem, context, meta);

                            if (refreshChecked)
                            {
                                // Refresh Checked state
                                if (oldItem is ToolStripButton)
                                    refreshActionChecked((ToolStripButton) oldItem, context, meta);

                                if (oldItem is ToolStripMenuItem)
                                    refreshActionChecked((ToolStripMenuItem) oldItem, context, meta);
                            }

                            if (refreshImage)
                                UpdateImage(oldItem);

                            if (refreshName)
                                UpdateName(oldItem);

                            // If the Provider changed, I don't care (I simply don't support since we don't need a single example atm. :D)
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Exception in tryRefreshAction: {0}", ex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Refresh requests made from now on are queued until ResumeRefreshActionContainer is
        /// called.
        /// </summary>
        public void SuspendRefreshActionContainer()
        {
            _refreshSuspended = true;
        }

        /// <summary>
        /// Clears the flag first, so requests made while the queue drains run directly. The queue
        /// is drained on a pool thread, and refreshActionContainer marshals each refresh back to
        /// the main form.
        /// </summary>
        public void ResumeRefreshActionContainer()
        {
            _refreshSuspended = false;

            ThreadPool.QueueUserWorkItem(o => refreshCachedActionContainers()); // Not sure if this needs to be parallelized
        }

        /// <summary>
        /// Wraps refreshActionContainer and reports success. An unknown container or a disposed
        /// control gives false silently; any other exception is logged and gives false.
        /// </summary>
        public bool tryRefreshActionContainer(string containerID, ERefreshFlags flags = ERefreshFlags.ALL)
        {
            try
            {
                refreshActionContainer(containerID, flags);
                return true;
            }
            catch (NotRegisteredException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (Exception e)
            {
                log.Warn("Exception in tryRefreshActionContainer: {0}", e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Refreshes a whole container. It queues the ID before the service starts or while
        /// suspended, does nothing during shutdown or once the main form is disposed, and re-enters
        /// itself on the main form's thread when called from another thread. A
        /// NotRegisteredException for an unknown container reaches the caller.
        /// </summary>
        private void refreshActionContainer(string containerID, ERefreshFlags flags)
        {
            if (flags == ERefreshFlags.NONE)
                return;

            if (!IsStarted || _refreshSuspended)
            {
                // Action Container Service hasn't been started yet
                _actionContainersToRefresh.Add(containerID);
            }
            else
            {
                // MainGUI not shutting down (its main form not yet closed)?
                if (GuiRunManager.getInstance().RunLevel == ERunLevel.SHUTDOWN || WindowManager.getInstance().MainFormWindow.IsDisposed)
                    return;

                // The disposed check is repeated on the fetched form right before Invoke. An
                // ObjectDisposedException from a form disposed during the call is swallowed; other
                // invoke errors are logged.
                if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
                {
                    // Prevent calling invoke on a disposed form:
                    Form mainWindow = WindowManager.getInstance().MainFormWindow;
                    if (mainWindow.IsDisposed)
                        return;

                    // ReSharper disable AccessToDisposedClosure
                    try
                    {
                        mainWindow.Invoke((Action<string, ERefreshFlags>) refreshActionContainer, containerID, flags);
                    }
                    catch (ObjectDisposedException)
                    {
                        // ignored, MainForm has been disposed
                    }
                    catch (Exception e)
                    {
                        log.Error("Error doing invoke: {0}", e, e.Message);
                    }
                    // ReSharper restore AccessToDisposedClosure
                    return; // this will be executed on the main thread, so we don't need this code
                }

                // only handle one GUI-Action at the same time
                lock (actionContainers)
                {
                    ContainerProviderBag bag = GetContainerBag(containerID);
                    if (bag == null)
                        throw new NotRegisteredException("An ActionContainer with this ID is not found: " + containerID);

                    ActionContainerMetadata meta = bag.Provider.ActionContainers.Single(d => d.ContainerID.Equals(containerID));
                    object context = bag.Provider.getContext(containerID);

                    bool refreshEnabled = (flags & ERefreshFlags.ENABLED) == ERefreshFlags.ENABLED;
                    bool refreshVisible = (flags & ERefreshFlags.VISIBLE) == ERefreshFlags.VISIBLE;
                    bool refreshDisplay = (flags & ERefreshFlags.UPDATE_DISPLAY) == ERefreshFlags.UPDATE_DISPLAY;
                    bool refreshChecked = (flags & ERefreshFlags.CHECKED) == ERefreshFlags.CHECKED;
                    bool refreshImage = (flags & ERefreshFlags.UPDATE_IMAGE) == ERefreshFlags.UPDATE_IMAGE;
                    bool refreshName = (flags & ERefreshFlags.UPDATE_NAME) == ERefreshFlags.UPDATE_NAME;

                    // Only containers whose control exists and is a ToolStrip get the renderer of
                    // the selected theme, so a theme change shows in each container at its next
                    // refresh.
                    ToolStrip strip = bag.GetControl(meta.ContainerID) as ToolStrip;
                    if (strip != null)
                    {
                        var renderer = ThemeManager.getInstance().SelectedTheme.GetRenderer();
                        if (strip.Renderer != renderer)
                            strip.Renderer = renderer;
                    }

                    // refreshActionContainerComplete returns true when it rebuilt the items.
                    // Rebuilt items already got their image, enabled and checked state in
                    // SetToolStripItemProperties, so the per-aspect updates below run only when no
                    // rebuild happened.
                    bool ranComplete = true;

                    if (refreshDisplay || refreshVisible)
                    {
                        // "Complete" Refresh
                        ranComplete = !refreshActionContainerComplete(bag, context, meta);
                    }

                    if (ranComplete)
                    {
                        if (refreshEnabled)
                        {
                            // Refresh Enabled state
                            foreach (ToolStripItem item in bag.GetMenuItems(meta.ContainerID))
                                refreshActionEnabled(item, context, meta);
                        }

                        if (refreshChecked)
                        {
                            // Refresh Checked state
                            foreach (ToolStripButton item in bag.GetMenuItems(meta.ContainerID).OfType<ToolStripButton>())
                                refreshActionChecked(item, context, meta);
                            foreach (ToolStripMenuItem item in bag.GetMenuItems(meta.ContainerID).OfType<ToolStripMenuItem>())
                                refreshActionChecked(item, context, meta);
                        }

                        if (refreshImage)
                        {
                            // Refresh Image
                            foreach (ToolStripItem item in bag.GetMenuItems(meta.ContainerID))
                                UpdateImage(item);
                        }

                        if (refreshName)
                        {
                            // Refresh Name
                            foreach (ToolStripItem item in bag.GetMenuItems(meta.ContainerID))
                                UpdateName(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets Enabled from the action's IsEnabled for this container. Items whose Tag isn't
        /// ActionItemMetadata, such as separators, are left alone.
        /// </summary>
        private void refreshActionEnabled(ToolStripItem item, object context, ActionContainerMetadata m)
        {
            ActionItemMetadata am = item.Tag as ActionItemMetadata;
            if (am != null)
            {
                item.Enabled = am.IsEnabled(context, m.ContainerID, m.ContainerType);
            }
        }

        /// <summary>
        /// A null from IsChecked leaves the button's current check state unchanged.
        /// </summary>
        private void refreshActionChecked(ToolStripButton item, object context, ActionContainerMetadata m)
        {
            ActionItemMetadata am = item.Tag as ActionItemMetadata;
            if (am != null)
            {
                bool? isChecked = am.IsChecked(context, m.ContainerID, m.ContainerType);
                if (isChecked.HasValue)
                    item.CheckState = isChecked.Value ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Same rule as the ToolStripButton overload: a null from IsChecked keeps the menu item's
        /// current check state.
        /// </summary>
        private void refreshActionChecked(ToolStripMenuItem item, object context, ActionContainerMetadata m)
        {
            ActionItemMetadata am = item.Tag as ActionItemMetadata;
            if (am != null)
            {
                bool? isChecked = am.IsChecked(context, m.ContainerID, m.ContainerType);
                if (isChecked.HasValue)
                    item.CheckState = isChecked.Value ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Drains the queued container IDs and refreshes each one once with ALL flags. Example: a
        /// queue holding "A", "B", "A" refreshes A and B once each; the order follows
        /// ConcurrentBag, which has no defined order.
        /// </summary>
        private void refreshCachedActionContainers()
        {
            var containersProcessed = new HashSet<string>();

            // (Only refresh containers once)
            string containerID;
            while (_actionContainersToRefresh.TryTake(out containerID))
            {
                if (containersProcessed.Add(containerID))
                    tryRefreshActionContainer(containerID, ERefreshFlags.ALL); // exception is caught internally
            }
        }

        /// <summary>
        /// Rebuilds the container's items when the displayed list has changed and returns true only
        /// then. Nothing is rebuilt when the control has not been created yet or when the sorted
        /// list matches the list recorded at the last rebuild.
        /// </summary>
        private bool refreshActionContainerComplete(ContainerProviderBag b, object context, ActionContainerMetadata m)
        {
            // This method does a complete refresh of an ActionContainer
            lock (actionContainers)
            {
                // Sorted, so comparisons with the recorded list are order-stable and the group
                // separators are placed on the sorted order.
                ReadOnlyCollection<ActionItemMetadata> newList = GetDisplayedItems(m, context, true).ToList().AsReadOnly();

                Control control = b.GetControl(m.ContainerID);
                if (control != null)
                {
                    ReadOnlyCollection<ActionItemMetadata> oldList = b.GetLastRefreshList(m.ContainerID);

                    if (!newList.EqualsContent(oldList))
                    {
                        // The old lookup entries are cleared before the items are rebuilt; the
                        // create methods register the new items again through SetControlItem.
                        b.ClearControlItems(m.ContainerID);
                        switch (m.ContainerType)
                        {
                            case EActionContainerType.TOOL_STRIP:
                                refreshToolStrip((ToolStrip) control, newList, m, context);
                                break;
                            case EActionContainerType.MENU_STRIP:
                                refreshMenuStrip((LumosMenuStrip) control, newList, m, context);
                                break;
                            case EActionContainerType.CONTEXT_MENU:
                                refreshContextMenu((ContextMenuStrip) control, newList, m, context);
                                break;
                            case EActionContainerType.STATUS_STRIP:
                                refreshStatusStrip((LumosStatusStrip) control, newList, m, context);
                                break;
                            case EActionContainerType.SUB_MENU:
                                // should not happen in real time, since this is already a child-child item
                                break;
                        }
                        // Recorded here even when the strip's rebuild was posted with BeginInvoke
                        // and has not run yet.
                        b.SetLastRefreshList(m.ContainerID, newList);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the manager's own items on a tool strip with items built from newList. Called
        /// from another thread, it posts itself to the strip's thread with BeginInvoke and returns
        /// at once.
        /// </summary>
        private void refreshToolStrip(ToolStrip strip, IEnumerable<ActionItemMetadata> newList, ActionContainerMetadata meta, object context)
        {
            if (strip.InvokeRequired)
            {
                strip.BeginInvoke(new Action<ToolStrip, IEnumerable<ActionItemMetadata>, ActionContainerMetadata, object>(refreshToolStrip), new object[] {strip, newList, meta, context});
            }
            else
            {
                strip.SuspendLayout();

                // Cleanup all old controls:
                CleanupStripItems(strip);

                // A separator goes between neighbours whose ActionGroup differs. Example: groups
                // A, A, B, A give A, A, separator, B, separator, A.
                string lastGroup = null;
                foreach (ActionItemMetadata m in newList)
                {
                    if (lastGroup == null)
                    {
                        lastGroup = m.ActionGroup;
                    }
                    else if (lastGroup != m.ActionGroup)
                    {
                        strip.Items.Add(GetSeparatorItem());
                        lastGroup = m.ActionGroup;
                    }

                    var item = createLumosToolStripButton(m, 0, meta, context);
                    strip.Items.Add(item);
                }

                strip.Invalidate();
                strip.ResumeLayout();
            }
        }

        /// <summary>
        /// Like refreshToolStrip but builds menu items and places no separators between top-level
        /// groups.
        /// </summary>
        private void refreshMenuStrip(LumosMenuStrip strip, IEnumerable<ActionItemMetadata> newList, ActionContainerMetadata meta, object context)
        {
            if (strip.InvokeRequired)
            {
                strip.BeginInvoke(new Action<LumosMenuStrip, IEnumerable<ActionItemMetadata>, ActionContainerMetadata, object>(refreshMenuStrip), new object[] {strip, newList, meta, context});
            }
            else
            {
                strip.SuspendLayout();

                // Cleanup all old controls:
                CleanupStripItems(strip);

                foreach (ActionItemMetadata m in newList)
                {
                    var item = createMenuStripButton(m, 0, meta, context);

                    strip.Items.Add(item);
                }

                strip.Invalidate();
                strip.ResumeLayout();
            }
        }

        /// <summary>
        /// Same rebuild for a context menu, with group separators between top-level items as in
        /// refreshToolStrip.
        /// </summary>
        private void refreshContextMenu(ContextMenuStrip menu, IEnumerable<ActionItemMetadata> newList, ActionContainerMetadata meta, object context)
        {
            if (menu.InvokeRequired)
            {
                menu.BeginInvoke(new Action<ContextMenuStrip, IEnumerable<ActionItemMetadata>, ActionContainerMetadata, object>(refreshContextMenu), new object[] {menu, newList, meta, context});
            }
            else
            {
                menu.SuspendLayout();

                // Cleanup all old controls:
                CleanupStripItems(menu);

                string lastGroup = null;
                foreach (ActionItemMetadata m in newList)
                {
                    if (lastGroup == null)
                    {
                        lastGroup = m.ActionGroup;
                    }
                    else if (lastGroup != m.ActionGroup)
                    {
                        menu.Items.Add(GetSeparatorItem());
                        lastGroup = m.ActionGroup;
                    }

                    var item = createMenuStripButton(m, 0, meta, context);

                    menu.Items.Add(item);
                }

                menu.Invalidate();
                menu.ResumeLayout();
            }
        }

        /// <summary>
        /// A status strip is rebuilt exactly like a tool strip.
        /// </summary>
        private void refreshStatusStrip(LumosStatusStrip status, IEnumerable<ActionItemMetadata> newList, ActionContainerMetadata meta, object context)
        {
            // Yay, no imagestrip:
            refreshToolStrip(status, newList, meta, context);
        }

        #endregion

        #region Menu Utility Functions

        /// <summary>
        /// Top-level separators carry the manager's name too, so CleanupStripItems removes them
        /// together with the action items.
        /// </summary>
        private ToolStripItem GetSeparatorItem()
        {
            return new ToolStripSeparator {Name = GUI_ACTION_MANAGER_GUID};
        }

        /// <summary>
        /// Removes only items named with GUI_ACTION_MANAGER_GUID, walking backwards so RemoveAt
        /// doesn't shift items still to be checked; items added to the strip by other code stay.
        /// </summary>
        private void CleanupStripItems(ToolStrip strip)
        {
            for (int j = strip.Items.Count - 1; j >= 0; j--)
            {
                if (Equals(strip.Items[j].Name, GUI_ACTION_MANAGER_GUID))
                    strip.Items.RemoveAt(j);
            }
        }

        /// <summary>
        /// Builds the item for an action in a menu strip or context menu, recursing into its
        /// visible sub-actions with level + 1. An action with sub-actions becomes a combo box when
        /// flagged COMBOBOX, otherwise a menu item with a drop-down; a leaf becomes a track bar,
        /// progress bar or plain menu item. Every branch ends in SetToolStripItemProperties.
        /// </summary>
        private ToolStripItem createMenuStripButton(ActionItemMetadata m, int level, ActionContainerMetadata meta, object context)
        {
            if (m.SubActions.Count > 0)
            {
                // The combo box lists the names of the sub-actions visible now. Its selection is
                // handled by MenuItem_SelectedIndexChanged on the parent action, and the
                // sub-actions get no items of their own.
                if (m.IsFlagSet(EActionItemDisplayType.COMBOBOX)) // DropDown selection
                {
                    var item = new LumosToolStripComboBox(m.Name);
                    item.ToolTipTitle = m.Name;
                    item.ToolTipText = m.ToolTipText;
                    item.ToolTipHelpURL = m.ToolTipHelpURL;
                    item.Size = new Size(225, 28);
                    item.DropDownStyle = ComboBoxStyle.DropDownList;
                    item.Items.AddRange(m.SubActions.Where(c => c.IsVisible(context, meta.ContainerID, meta.ContainerType)).Select(c => c.Name).ToArray());
                    // Index 0 is selected only when at least one sub-action is visible, because the
                    // combo box otherwise has no items.
                    if (item.Items.Count > 0)
                        item.SelectedIndex = 0;
                    item.SelectedIndexChanged += MenuItem_SelectedIndexChanged;
                    return SetToolStripItemProperties(m, item, level, meta, context);
                }
                else // Normal (flow or grid layout) Container
                {
                    ToolStripDropDownItem result;
                    if (level == 0)
                    {
                        LumosToolStripMenuItem item = new LumosToolStripMenuItem(m.Name);
                        item.ToolTipTitle = m.Name;
                        item.ToolTipText = m.ToolTipText;
                        item.ToolTipHelpURL = m.ToolTipHelpURL;
                        result = item;
                    }
                    else
                    {
                        LumosToolStripMenuItem item = new LumosToolStripMenuItem(m.Name);
                        item.ToolTipTitle = m.Name;
                        item.ToolTipText = m.ToolTipText;
                        item.ToolTipHelpURL = m.ToolTipHelpURL;
                        result = item;
                    }

                    // Only top-level drop-downs refresh names on opening; UpdateName recurses
                    // through the drop-down items, so the nested items are refreshed too.
                    if (level == 0)
                        result.DropDownOpening += MenuItem_DropDownOpening;

                    // Separators inside drop-downs are unnamed. They go when their parent item is
                    // removed, so CleanupStripItems doesn't need to find them.
                    string lastGroup = null;
                    foreach (ActionItemMetadata i in m.SubActions.Where(c => c.IsVisible(context, meta.ContainerID, meta.ContainerType)))
                    {
                        if (lastGroup == null)
                        {
                            lastGroup = i.ActionGroup;
                        }
                        else if (lastGroup != i.ActionGroup)
                        {
                            result.DropDownItems.Add(new ToolStripSeparator());
                            lastGroup = i.ActionGroup;
                        }

                        ToolStripItem item = createMenuStripButton(i, level + 1, meta, context);
                        result.DropDownItems.Add(item);
                    }
                    return SetToolStripItemProperties(m, result, level, meta, context);
                }
            }

            // Leaf actions. TRACK_BAR is checked before PROGRESS_BAR, so an action with both flags
            // becomes a track bar.
            ToolStripItem retVal = null;
            if (m.IsFlagSet(EActionItemDisplayType.TRACK_BAR))
            {
                var item = new LumosToolStripTrackBar(m.Name);
                item.ToolTipTitle = m.Name;
                item.ToolTipText = m.ToolTipText;
                item.ToolTipHelpURL = m.ToolTipHelpURL;
                item.Size = new Size(225, 28);
                retVal = item as ToolStripControlHost;
            }
            else if (m.IsFlagSet(EActionItemDisplayType.PROGRESS_BAR))
            {
                var item = new LumosToolStripProgressBar(m.Name);
                item.ToolTipTitle = m.Name;
                item.ToolTipText = m.ToolTipText;
                item.ToolTipHelpURL = m.ToolTipHelpURL;
                item.Width = 225;
                retVal = item as ToolStripControlHost;
            }
            else
                retVal = new LumosToolStripMenuItem(m.Name);
            return SetToolStripItemProperties(m, retVal, level, meta, context);
        }

        /// <summary>
        /// Builds the item for an action in a tool strip or status strip, recursing into visible
        /// sub-actions with level + 1. It follows createMenuStripButton, but top-level leaves
        /// become buttons and top-level parents become drop-down buttons; any parent that has its
        /// own click handler or callback becomes a split button, so it can run its own action and
        /// also open the drop-down.
        /// </summary>
        private ToolStripItem createLumosToolStripButton(ActionItemMetadata m, int level, ActionContainerMetadata meta, object context)
        {
            if (m.SubActions.Count > 0)
            {
                if (m.IsFlagSet(EActionItemDisplayType.COMBOBOX)) // DropDown selection
                {
                    var item = new LumosToolStripComboBox(m.Name);
                    item.ToolTipTitle = m.Name;
                    item.ToolTipText = m.ToolTipText;
                    item.ToolTipHelpURL = m.ToolTipHelpURL;
                    item.Size = new Size(225, 28);
                    item.DropDownStyle = ComboBoxStyle.DropDownList;
                    item.Items.AddRange(m.SubActions.Where(c => c.IsVisible(context, meta.ContainerID, meta.ContainerType)).Select(c => c.Name).ToArray());
                    if (item.Items.Count > 0)
                        item.SelectedIndex = 0;
                    item.SelectedIndexChanged += MenuItem_SelectedIndexChanged;
                    return SetToolStripItemProperties(m, item, level, meta, context);
                }
                else // Normal (flow or grid layout) Container
                {
                    ToolStripDropDownItem result = null;
                    if (m.IsCallbackSet || m.IsClickSet)
                    {
                        LumosToolStripSplitButton item = new LumosToolStripSplitButton(m.Name);
                        item.ToolTipTitle = m.Name;
                        item.ToolTipText = m.ToolTipText;
                        item.ToolTipHelpURL = m.ToolTipHelpURL;
                        result = item;
                    }
                    else if (level == 0)
                    {
                        LumosToolStripDropDownButton item = new LumosToolStripDropDownButton(m.Name);
                        item.ToolTipTitle = m.Name;
                        item.ToolTipText = m.ToolTipText;
                        item.ToolTipHelpURL = m.ToolTipHelpURL;
                        result = item;
                    }
                    else
                    {
                        LumosToolStripMenuItem item = new LumosToolStripMenuItem(m.Name);
                        item.ToolTipTitle = m.Name;
                        item.ToolTipText = m.ToolTipText;
                        item.ToolTipHelpURL = m.ToolTipHelpURL;
                        result = item;
                    }

                    if (level == 0)
                        result.DropDownOpening += DropDownItem_DropDownOpening;

                    string lastGroup = null;
                    foreach (ActionItemMetadata i in m.SubActions.Where(c => c.IsVisible(context, meta.ContainerID, meta.ContainerType)))
                    {
                        if (lastGroup == null)
                        {
                            lastGroup = i.ActionGroup;
                        }
                        else if (lastGroup != i.ActionGroup)
                        {
                            result.DropDownItems.Add(new ToolStripSeparator());
                            lastGroup = i.ActionGroup;
                        }

                        ToolStripItem item = createLumosToolStripButton(i, level + 1, meta, context);
                        // The nested item is built by this method too, so items below the top
                        // level become menu items or further split buttons.
                        result.DropDownItems.AddRange(new[] {item});
                    }
                    return SetToolStripItemProperties(m, result, level, meta, context);
                }
            }

            ToolStripItem retVal = null;
            if (m.IsFlagSet(EActionItemDisplayType.TRACK_BAR))
            {
                var item = new LumosToolStripTrackBar(m.Name);
                item.ToolTipTitle = m.Name;
                item.ToolTipText = m.ToolTipText;
                item.ToolTipHelpURL = m.ToolTipHelpURL;
                item.Size = new Size(225, 28);
                retVal = item as ToolStripControlHost;
            }
            else if (m.IsFlagSet(EActionItemDisplayType.PROGRESS_BAR))
            {
                var item = new LumosToolStripProgressBar(m.Name);
                item.ToolTipTitle = m.Name;
                item.ToolTipText = m.ToolTipText;
                item.ToolTipHelpURL = m.ToolTipHelpURL;
                item.Width = 225;
                retVal = item as ToolStripControlHost;
            }
            else if (level == 0)
            {
                LumosToolStripButton item = new LumosToolStripButton(m.Name);
                item.ToolTipTitle = m.Name;
                item.ToolTipText = m.ToolTipText;
                item.ToolTipHelpURL = m.ToolTipHelpURL;
                retVal = item;
            }
            else
            {
                LumosToolStripMenuItem item = new LumosToolStripMenuItem(m.Name);
                item.ToolTipTitle = m.Name;
                item.ToolTipText = m.ToolTipText;
                item.ToolTipHelpURL = m.ToolTipHelpURL;
                retVal = item;
            }
            return SetToolStripItemProperties(m, retVal, level, meta, context);
        }

        /// <summary>
        /// Finishes every item built by the create methods: Tag and Name mark it as the manager's,
        /// AutoRefresh registers it with the timer, and the container's bag indexes it by action
        /// ID. Then display style, alignment, image, enabled and checked state are applied and the
        /// mouse and click handlers are attached. The container must be registered, since the bag
        /// found for it is used without a null check.
        /// </summary>
        private ToolStripItem SetToolStripItemProperties(ActionItemMetadata m, ToolStripItem item, int level, ActionContainerMetadata cont, object context)
        {
            item.Tag = m;
            item.Name = GUI_ACTION_MANAGER_GUID;

            if (m.AutoRefresh != ERefreshFlags.NONE)
                itemsToRefresh.Add(Pair.Create(item, m.AutoRefresh));

            // Registering here is what lets key shortcuts, alias invocations and targeted
            // refreshes find the item later.
            ContainerProviderBag bag = GetContainerBag(cont.ContainerID);
            bag.SetControlItem(cont, m, item);

            // IMAGE_ONLY takes precedence over TEXT_ONLY when both are set. Otherwise top-level
            // items that are not HORIZONTAL show the image above the text, and every other item
            // shows it to the left.
            if (m.IsFlagSet(EActionItemDisplayType.IMAGE_ONLY))
                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            else if (m.IsFlagSet(EActionItemDisplayType.TEXT_ONLY))
                item.DisplayStyle = ToolStripItemDisplayStyle.Text;
            else
            {
                if (level == 0 && !m.IsFlagSet(EActionItemDisplayType.HORIZONTAL))
                {
                    item.ImageAlign = ContentAlignment.TopCenter;
                    item.TextAlign = ContentAlignment.BottomCenter;
                    item.TextImageRelation = TextImageRelation.ImageAboveText;
                }
                else
                {
                    item.ImageAlign = ContentAlignment.MiddleLeft;
                    item.TextImageRelation = TextImageRelation.ImageBeforeText;
                }
            }

            // Alignment
            if (m.IsFlagSet(EActionItemDisplayType.ALIGN_RIGHT))
                item.Alignment = ToolStripItemAlignment.Right;

            // Image:
            UpdateImage(item);

            // Enabled:
            item.Enabled = m.IsEnabled(context, cont.ContainerID, cont.ContainerType);

            // Checked:
            UpdateChecked(item, context, cont);

            // ClickListener
            item.Click += MenuItem_Click;
            // MouseDown, MouseUp and Click are all attached. The handlers pass raw mouse events to
            // the callback and Click to the click handler, so an action can react to either.
            item.MouseDown += MenuItem_MouseDown;
            item.MouseUp += MenuItem_MouseUp;

            return item;
        }

        /// <summary>
        /// Sets the item's image from the action's IconKey and returns true only when it changed.
        /// The key is stored in the image's Tag, so a later call with the same key skips the
        /// reload. Requires imageList, which is created in IManager.initialize.
        /// </summary>
        public bool UpdateImage(ToolStripItem item)
        {
            if (item.Tag is ActionItemMetadata)
            {
                var m = (ActionItemMetadata) item.Tag; //template
                var iconKey = m.IconKey;
                if (!string.IsNullOrEmpty(iconKey))
                {
                    // Also true when the item has no image yet, because a null Image gives a null
                    // Tag.
                    if (!Equals(item.Image?.Tag, iconKey))
                    {
                        imageList.loadImage(iconKey); // fast and lazy image load
                        var img = imageList[iconKey];
                        img.Tag = iconKey;

                        item.Image = img;

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluates the action's Name on a pool thread, then sets Text and, for items that show a
        /// visual tool tip, the tool tip title. It then recurses through drop-down items, so a
        /// single call refreshes a whole submenu.
        /// </summary>
        public async Task UpdateName(ToolStripItem i)
        {
            ActionItemMetadata m = i.Tag as ActionItemMetadata;
            if (m != null)
            {
                // String evaluation (replacing double ampersands with one ampersand, etc) can be very slow
                string text = await Task.Run(() => m.Name);

                i.Text = text; // eval string once
                if (i is IVisualToolTipComponent)
                {
                    ((IVisualToolTipComponent) i).ToolTipTitle = text;
                }
            }

            ToolStripMenuItem mi = i as ToolStripMenuItem;
            if (mi != null)
            {
                foreach (var c in mi.DropDownItems.OfType<ToolStripItem>())
                    await UpdateName(c);
            }

            ToolStripDropDownItem di = i as ToolStripDropDownItem;
            if (di != null)
            {
                foreach (var c in di.DropDownItems.OfType<ToolStripItem>())
                    await UpdateName(c);
            }
        }

        /// <summary>
        /// Only progress bars with a DisplayValueFunction are updated. The value is computed on a
        /// pool thread and passed through Limit with the bar's Minimum and Maximum before it is
        /// assigned.
        /// </summary>
        public async Task UpdateValue(ToolStripItem i)
        {
            LumosToolStripProgressBar prog = i as LumosToolStripProgressBar;
            ActionItemMetadata m = i.Tag as ActionItemMetadata;

            if (prog != null && m != null)
            {
                if (m.DisplayValueFunction != null)
                {
                    int val = await Task.Run(() => m.DisplayValueFunction());
                    prog.Value = val.Limit(prog.Minimum, prog.Maximum);
                }
            }
        }

        /// <summary>
        /// Evaluates IsChecked on a pool thread and applies it to buttons and menu items; other
        /// item types are ignored. Without a container, as from the timer, IsChecked gets a null
        /// container ID and ContainerType NONE. A null result keeps the current check state.
        /// </summary>
        public async Task UpdateChecked(ToolStripItem i, object context = null, ActionContainerMetadata cont = null)
        {
            ActionItemMetadata m = i.Tag as ActionItemMetadata;
            if (m == null) return;

            ToolStripButton b = i as ToolStripButton;
            ToolStripMenuItem mi = i as ToolStripMenuItem;
            if (b != null)
            {
                bool? val = await Task.Run(() => m.IsChecked(context, cont?.ContainerID, cont?.ContainerType ?? EActionContainerType.NONE));
                if (val.HasValue)
                    b.CheckState = val.Value ? CheckState.Checked : CheckState.Unchecked;
            }
            else if (mi != null)
            {
                bool? val = await Task.Run(() => m.IsChecked(context, cont?.ContainerID, cont?.ContainerType ?? EActionContainerType.NONE));
                if (val.HasValue)
                    mi.CheckState = val.Value ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Refreshes names of a top-level menu item's subtree just before its drop-down is shown.
        /// The task isn't awaited, so the names may change shortly after the drop-down opens.
        /// </summary>
        private void MenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
                UpdateName(item);
        }

        /// <summary>
        /// Same for drop-down, split and nested menu items built by createLumosToolStripButton.
        /// </summary>
        private void DropDownItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripDropDownItem item = sender as ToolStripDropDownItem;
            if (item != null)
                UpdateName(item);
        }

        /// <summary>
        /// Passes a mouse release to the action's callback. If Invoke returns false, the release
        /// goes to the provider's ActionInvoked instead, or a warning is logged when the provider
        /// isn't registered. Container hooks run around it when the owner is a registered
        /// container.
        /// </summary>
        private void MenuItem_MouseUp(object sender, MouseEventArgs e)
        {
            if (IsSplitButtonChildEvent(sender))
                return; // MouseDown or MouseUp event from the dropdownitem of a SplitButton - ignore this event

            ToolStripItem s = (ToolStripItem) sender;
            if (s.Tag is ActionItemMetadata)
            {
                var itemMeta = (ActionItemMetadata) s.Tag;

                EMouseButtons button = ConvertMouseButtons(e.Button);

                string containerId;
                // Items in nested drop-downs are owned by their drop-down, which isn't a
                // registered container, so bag is null and the action runs without
                // BeforeActionPerformed and AfterActionPerformed.
                ContainerProviderBag bag = GetContainerBag(s.Owner, out containerId);

                // no bag = no more shutdown
                if (bag == null || bag.PerformBeforeAction(containerId, itemMeta))
                {
                    if (!itemMeta.Invoke(sender, button, false))
                    {
                        if (actionProviders.ContainsKey(itemMeta.ProviderID))
                            actionProviders[itemMeta.ProviderID].ActionInvoked(sender, itemMeta, button, false);
                        else
                            log.Warn("Action Provider with ID {0} is not registered for Action {1}", itemMeta.ProviderID, itemMeta.Name);
                    }

                    if (bag != null)
                        bag.PerformAfterAction(containerId, itemMeta);
                }
            }
        }

        /// <summary>
        /// Mouse-press counterpart of MenuItem_MouseUp, passing true as the third argument to
        /// Invoke and to ActionInvoked.
        /// </summary>
        private void MenuItem_MouseDown(object sender, MouseEventArgs e)
        {
            if (IsSplitButtonChildEvent(sender))
                return; // MouseDown or MouseUp event from the dropdownitem of a SplitButton - ignore this event

            ToolStripItem s = (ToolStripItem) sender;
            if (s.Tag is ActionItemMetadata)
            {
                var itemMeta = (ActionItemMetadata) s.Tag;

                EMouseButtons button = ConvertMouseButtons(e.Button);

                string containerId;
                var bag = GetContainerBag(s.Owner, out containerId);

                // no bag = no more shutdown
                if (bag == null || bag.PerformBeforeAction(containerId, itemMeta))
                {
                    if (!itemMeta.Invoke(sender, button, true))
                    {
                        if (actionProviders.ContainsKey(itemMeta.ProviderID))
                            actionProviders[itemMeta.ProviderID].ActionInvoked(sender, itemMeta, button, true);
                        else
                            log.Warn("Action Provider with ID {0} is not registered for Action {1}", itemMeta.ProviderID, itemMeta.Name);
                    }

                    if (bag != null)
                        bag.PerformAfterAction(containerId, itemMeta);
                }
            }
        }

        /// <summary>
        /// Runs the action's click handler, wrapped in the container hooks when the owner is a
        /// registered container.
        /// </summary>
        private void MenuItem_Click(object sender, EventArgs e)
        {
            if (IsSplitButtonChildEvent(sender))
                return; // MouseDown or MouseUp event from the dropdownitem of a SplitButton - ignore this event

            ToolStripItem s = (ToolStripItem) sender;
            if (s.Tag is ActionItemMetadata)
            {
                var m = (ActionItemMetadata) s.Tag;

                string containerId;
                var bag = GetContainerBag(s.Owner, out containerId);

                // no bag = no more shutdown
                if (bag == null || bag.PerformBeforeAction(containerId, m))
                {
                    m.Invoke();

                    if (bag != null)
                        bag.PerformAfterAction(containerId, m);
                }
            }
        }

        /// <summary>
        /// Runs a combo box action when its selection changes. With a callback set it gets a
        /// release with no button; otherwise the click handler runs. The selected index itself is
        /// not passed on.
        /// </summary>
        private void MenuItem_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is ToolStripItem && ((ToolStripItem) sender).Tag is ActionItemMetadata)
            {
                var m = (ActionItemMetadata) ((ToolStripItem) sender).Tag;

                string containerId;
                var bag = GetContainerBag(((ToolStripItem) sender).Owner, out containerId);

                // no bag = no more shutdown
                if (bag == null || bag.PerformBeforeAction(containerId, m))
                {
                    if (m.IsCallbackSet)
                        m.Invoke(sender, EMouseButtons.NONE, false);
                    else
                        m.Invoke();

                    if (bag != null)
                        bag.PerformAfterAction(containerId, m);
                }
            }
        }

        /// <summary>
        /// True while the drop-down arrow part of a split button is pressed, so opening the
        /// drop-down doesn't also run the button's own action.
        /// </summary>
        private bool IsSplitButtonChildEvent(object sender)
        {
            LumosToolStripSplitButton b = sender as LumosToolStripSplitButton;
            return b != null && b.DropDownButtonPressed;
        }

        #endregion

        #region API Shortcuts to perform Actions

        /// <summary>
        /// Clicks an action's item in a container as if by the user, matching the action ID
        /// exactly.
        /// </summary>
        public bool InvokeAliasClick(string aliasActionId, string aliasContainerId)
        {
            return InvokeAliasClick(aliasActionId, aliasContainerId, ESearchMode.EXACT);
        }

        /// <summary>
        /// A click handler is preferred; otherwise the callback gets a left-button down then up.
        /// The result is true whenever the item was found, even when BeforeActionPerformed
        /// cancelled the action.
        /// </summary>
        public bool InvokeAliasClick(string aliasActionId, string aliasContainerId, ESearchMode mode)
        {
            ContainerProviderBag controlBag = GetContainerBag(aliasContainerId);
            ToolStripItem controlItem = controlBag?.GetControlItem(aliasContainerId, aliasActionId, mode);

            ActionItemMetadata actionBag = controlItem?.Tag as ActionItemMetadata;

            if (actionBag != null)
            {
                if (controlBag.PerformBeforeAction(aliasContainerId, actionBag))
                {
                    if (actionBag.IsClickSet)
                        actionBag.Invoke();
                    else if (actionBag.IsCallbackSet)
                    {
                        actionBag.Invoke(controlItem, EMouseButtons.Left, true);
                        actionBag.Invoke(controlItem, EMouseButtons.Left, false);
                    }

                    controlBag.PerformAfterAction(aliasContainerId, actionBag);
                }
                return true;
            }
            return false;
        }

        public bool InvokeAliasMouseDown(string aliasActionId, string aliasContainerId, EMouseButtons buttons)
        {
            return InvokeAliasMouseDown(aliasActionId, aliasContainerId, buttons, ESearchMode.EXACT);
        }

        /// <summary>
        /// Sends a mouse press to the item found by the given search mode. True means only that the
        /// item was found; a cancelled action still gives true.
        /// </summary>
        public bool InvokeAliasMouseDown(string aliasActionId, string aliasContainerId, EMouseButtons buttons, ESearchMode mode)
        {
            ContainerProviderBag b = GetContainerBag(aliasContainerId);
            if (b != null)
            {
                ToolStripItem s = b.GetControlItem(aliasContainerId, aliasActionId, mode);
                if (s != null && s.Tag is ActionItemMetadata)
                {
                    var m = (ActionItemMetadata) s.Tag;
                    if (b.PerformBeforeAction(aliasContainerId, m))
                    {
                        m.Invoke(s, buttons, true);
                        b.PerformAfterAction(aliasContainerId, m);
                    }

                    return true;
                }
            }
            return false;
        }

        public bool InvokeAliasMouseUp(string aliasActionId, string aliasContainerId, EMouseButtons buttons)
        {
            return InvokeAliasMouseUp(aliasActionId, aliasContainerId, buttons, ESearchMode.EXACT);
        }

        /// <summary>
        /// Mouse-release counterpart of InvokeAliasMouseDown, with the same meaning of the result.
        /// </summary>
        public bool InvokeAliasMouseUp(string aliasActionId, string aliasContainerId, EMouseButtons buttons, ESearchMode mode)
        {
            ContainerProviderBag b = GetContainerBag(aliasContainerId);
            if (b != null)
            {
                ToolStripItem s = b.GetControlItem(aliasContainerId, aliasActionId, mode);
                if (s != null && s.Tag is ActionItemMetadata)
                {
                    var m = (ActionItemMetadata) s.Tag;
                    if (b.PerformBeforeAction(aliasContainerId, m))
                    {
                        m.Invoke(s, buttons, false);
                        b.PerformAfterAction(aliasContainerId, m);
                    }

                    return true;
                }
            }
            return false;
        }

        #endregion

        #region ActionManager specific Functions

        /// <summary>
        /// Collects the cached top-level actions of all providers that belong in this container and
        /// are visible in the given context. Sorting uses the actions' own comparison, which
        /// decides both display order and separator placement.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetDisplayedItems(ActionContainerMetadata container, object context, bool sortResult = true)
        {
            List<ActionItemMetadata> actionList;

            // RefreshAllItemsCache is called before _allItemsCache is taken here, so the lock
            // order actionProviders, then _allItemsCache is kept.
            if (_allItemsCacheNeedsRefresh)
                RefreshAllItemsCache();

            lock (_allItemsCache)
            {
                actionList = _allItemsCache.Values.SelectMany(c => c).Where(c => IsDisplayedIn(container, c, context)).ToList();
            }

            if (sortResult)
                actionList.Sort();

            return actionList;
        }

        /// <summary>
        /// An action belongs in a container when its DisplayType shares at least one bit with the
        /// container's type and it lists the container in DefaultActionContainers. When no bit is
        /// shared, the action is skipped even if it lists the container.
        /// </summary>
        private bool IsDisplayedIn(ActionContainerMetadata container, ActionItemMetadata m, object context)
        {
            if (((int) m.DisplayType & (int) container.ContainerType) > 0)
                return m.DefaultActionContainers.Contains(container.ContainerID) && m.IsVisible(context, container.ContainerID, container.ContainerType);

            return false;
        }

        /// <summary>
        /// Finds the bag whose provider declares this container ID, or null. It relies on container
        /// IDs being unique across providers, which registerActionContainerProvider enforces.
        /// </summary>
        private ContainerProviderBag GetContainerBag(string containerId)
        {
            lock (actionContainers)
            {
                foreach (ContainerProviderBag bag in actionContainers.Values)
                {
                    foreach (ActionContainerMetadata meta in bag.Provider.ActionContainers)
                        if (meta.ContainerID.Equals(containerId))
                            return bag;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the bag that created the given control and reports its container ID through
        /// containerID, which is set to null when no bag matches. The event handlers pass an item's
        /// Owner here.
        /// </summary>
        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        private ContainerProviderBag GetContainerBag(Control control, out string containerID)
        {
            lock (actionContainers)
            {
                foreach (ContainerProviderBag bag in actionContainers.Values)
                {
                    containerID = bag.GetContainerID(control);
                    if (containerID != null)
                        return bag;
                }
            }

            containerID = null;
            return null;
        }

        #endregion

        #region Manager & Service & Action Provider Registebehaviours

        /// <summary>
        /// The image list is created here, so no item can be built before this runs, because
        /// UpdateImage loads icons from it. Images are 16×16 with 32-bit colour, and a failure to
        /// create the handle is only logged.
        /// </summary>
        void IManager.initialize()
        {
            initializeManager();

            imageList = new LazyImageList(ResourceManager.getInstance());
            imageList.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.ImageSize = new Size(16, 16);
            imageList.ImageList.TransparentColor = Color.Transparent;

            if (!imageList.CreateHandle()) // lazy-load handle
                log.Error("Unable to create ImageList Handle!");
        }

        /// <summary>
        /// Disposes the timer first so no auto-refresh tick runs while the manager shuts down.
        /// </summary>
        void IManager.shutdown()
        {
            timer.Dispose();
            shutdownManager();
        }

        /// <summary>
        /// ResourceManager supplies the icons for the image list, and ThemeManager supplies the
        /// strip renderer.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                List<Type> depend = new List<Type>();
                depend.Add(typeof (ResourceManager));
                depend.Add(typeof (ThemeManager));

                return depend.AsReadOnly();
            }
        }

        /// <summary>
        /// After the base start, drains the refreshes queued while the service was not started.
        /// </summary>
        void IService.startService()
        {
            base.startService();
            refreshCachedActionContainers();
        }

        void IService.stopService()
        {
            base.stopService();
        }

        /// <summary>
        /// The service depends on no other service.
        /// </summary>
        ReadOnlyCollection<Type> IService.ServiceDependencies
        {
            get
            {
                var depend = new List<Type>();

                return depend.AsReadOnly();
            }
        }

        #endregion

        #region IGuiProjectManager implementation

        /// <summary>
        /// The manager keeps no project data, so it never reports unsaved changes, and the project
        /// hooks below do nothing.
        /// </summary>
        bool IGuiProjectManager.Dirty => false;

        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            // no synchronisation needed in our case
        }

        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            // no synchronisation needed in our case
        }

        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
            // nothing to do here...
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
            // nothing to do here...
        }

        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
            // nothing to do here...
        }

        #endregion

        #region Type Converter

        /// <summary>
        /// Reinterprets the WinForms value as an EMouseButtons by its integer value; the conversion
        /// depends on the two enums using the same numbers.
        /// </summary>
        private EMouseButtons ConvertMouseButtons(MouseButtons b)
        {
            return (EMouseButtons) (int) b;
        }

        #endregion
    }
}
