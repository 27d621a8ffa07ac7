/*
 * Builds the tree of action metadata that makes up the main window's menu bar, and exposes it
 * through IActionProvider. Reading Actions concatenates the menu, strip and status actions into a
 * fresh read-only list on every call. GetMenuActions creates one root entry per MenuType, hangs
 * window, layout, project, log and help entries under those roots, and prepends a battery item.
 * Enabled and visible states are lambdas that are evaluated later, so they read the live state of
 * the connection, the project, layoutUndoBuffer and _recentlyUsedFiles instead of copying it.
 * layoutBranch must be set before Actions is read, because the layout submenu enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Resource;
using Lumos.GUI.Connection;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Windows;
using Lumos.GUI.WindowManagement;
using LumosControls.Controls.ToolStrip;

namespace Lumos.GUI
{
	public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager
	{
		private LumosToolStripSplitButton _storeButton = null;

		#region Interface to kernel


		public event EventHandler StoreClicked;

		/// <returns>false if the menu types are weird</returns>
		private bool TranslateMenuTypeEnum()
		{
			var notTranslatedTypes = new List<MenuType>();

			foreach (MenuType type in Enum.GetValues(typeof(MenuType))) {
				switch (type) {
					case MenuType.Connection: {
							I18n.T._("Connection");
						}
						break;
					case MenuType.ContentManagement: {
							I18n.T._("Controls");
						}
						break;
					case MenuType.File: {
							I18n.T._("File");
						}
						break;
					case MenuType.Help: {
							I18n.T._("Help");
						}
						break;
					case MenuType.None: {
							// Inside the switch, continue moves on to the next enum value of the
							// foreach, so None is neither translated nor counted as missing.
							continue;
						}
					case MenuType.Settings: {
							I18n.T._("Settings");
						}
						break;
					case MenuType.Windows: {
							I18n.T._("Windows");
						}
						break;
					default:
						notTranslatedTypes.Add(type);
						break;

				}
			}

			if (notTranslatedTypes.Count > 0) {
				// Implode joins the missing values with commas into a single log line.
				log.Error("Translation for MenuTypes {0} not found!", notTranslatedTypes.Implode(","));
			}

			return notTranslatedTypes.Count == 0;
		}



		public string ID
		{
			// Every action built below uses this string as its provider ID, through
			// ((IActionProvider)this).ID.
			get { return "WindowManager"; }
		}
		public event EventHandler<EventArgs> ActionsChanged;

		ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions
		{
			// Builds new metadata objects on each get, so enabled predicates, recently used files
			// and layouts reflect the state at the time of the read.
			get {
				var result = new List<ActionItemMetadata>();
				result.AddRange(GetMenuActions());
				result.AddRange(GetStripActions());
				result.AddRange(GetStatusActions());
				return result.AsReadOnly();
			}
		}

		private IEnumerable<ActionItemMetadata> GetMenuActions()
		{
			// Each MenuType except None gets one root. Later code indexes this dictionary directly
			// by File, Settings, Windows, Help and Connection, so all of those roots must exist.
			var rootMenus = new Dictionary<MenuType, ActionItemMetadata>();
			foreach (MenuType menuType in Enum.GetValues(typeof(MenuType))) {
				if (menuType == MenuType.None) continue;

				// The root's sort order is the numeric value of the enum, and its label is the
				// translated enum name. For example, File becomes the ID "ActMainMenu/File".
				var root = new ActionItemMetadata("ActMainMenu/" + menuType.ToString(), ((IActionProvider)this).ID, I18n.T._(menuType.ToString()), displayType: EActionItemDisplayType.MENU, sortOrder: (int)menuType, group: "Menu");

				// The Connection menu is hidden while the run manager reports NoNetwork.
				if (menuType == MenuType.Connection) root.CheckDisplayFunction = (o, s, t) => !GuiRunManager.getInstance().NoNetwork;

				root.AddDefaultContainers(new string[] { MainForm.MAIN_MENU_CONTAINER_ID });

				rootMenus.Add(menuType, root);
			}

			//Menus from Windows
			int menuSortNumber = 0;
			var windowByMenuSortNumber = new Dictionary<Type, int>();
			// Windows are taken in alphabetical order of Text, and each one gets a sort number 50
			// higher than the one before. With two windows, they get 50 and 100.
			foreach (var window in GuiWindows.Where(c => c.MainFormMenu != MenuType.None).OrderBy(c => c.Text)) {
				var menuType = window.MainFormMenu;
				// A MainFormMenu value outside the enum falls back to Settings, so the rootMenus
				// lookup below cannot miss.
				if (!Enum.IsDefined(typeof(MenuType), menuType)) menuType = MenuType.Settings;
				menuSortNumber += 50;
				var menu = this.GetMenuAction(rootMenus[menuType], window, menuSortNumber, ((int)(window.MenuGroup)).ToString("d"));
				windowByMenuSortNumber[window.GetType()] = menuSortNumber;
				rootMenus[menuType].AddSubAction(menu);
			}

			//fixed actions
			{
				var settings = new ActionItemMetadata("ActShowSettings", ((IActionProvider)this).ID, I18n.T._("Settings"), "control_panel", EActionItemDisplayType.MENU, sortOrder: 0, group: int.MaxValue.ToString(), actionParent: rootMenus[MenuType.Settings], defaultClick: ApplicationSettingsOpen_Click);
				rootMenus[MenuType.Settings].AddSubAction(settings);
			}

			// Moves past the last window number before the display entries are numbered. With two
			// windows, 100 becomes 101, and live view, scene list and softdesk get 101, 102 and
			// 103. A helper that returns null adds nothing, but its number is still used up.
			menuSortNumber++;
			{
				var display = this.GetLiveViewActions(rootMenus[MenuType.Windows], menuSortNumber++, ((int)(EMenuGroups.Display)).ToString("d"));
				if (display != null) rootMenus[MenuType.Windows].AddSubAction(display);
			}
			{
				var display = this.GetSceneListActions(rootMenus[MenuType.Windows], menuSortNumber++, ((int)(EMenuGroups.Display)).ToString("d"));
				if (display != null) rootMenus[MenuType.Windows].AddSubAction(display);
			}
			// The softdesk is WPF, which Mono doesn't have.
			if (!OSTools.IsRunningOnMono)
			{
				var display = this.GetSoftdeskActions(rootMenus[MenuType.Windows], menuSortNumber++, ((int)(EMenuGroups.Display)).ToString("d"));
				if (display != null) rootMenus[MenuType.Windows].AddSubAction(display);
			}

			//layout actions
			var layoutAction = new ActionItemMetadata("ActLayout", ((IActionProvider)this).ID, I18n.T._("Layout"), displayType: EActionItemDisplayType.MENU, sortOrder: 0, group: ((int)(EMenuGroups.Configuration)).ToString("d"), actionParent: rootMenus[MenuType.Settings]);
			// The whole Layout submenu is disabled until a project is loaded.
			layoutAction.CheckEnabledFunction = (o, s, t) => ProjectManager.getInstance().IsProjectLoaded;

			rootMenus[MenuType.Settings].AddSubAction(layoutAction);
			{
				layoutAction.AddSubAction(new ActionItemMetadata("ActUndoLayout", ((IActionProvider)this).ID, I18n.T._("Restore last Layout"), sortOrder: 1, group: "02_MenuDefault", actionParent: layoutAction, defaultClick: undoWindowLayout) {
					// Restore is only enabled while an undo buffer exists.
					CheckEnabledFunction = (o, s, t) => this.layoutUndoBuffer != null
				});
			}
			layoutAction.AddSubAction(new ActionItemMetadata("ActDefaultLayout", ((IActionProvider)this).ID, I18n.T._("Reset Window Layout"), sortOrder: 2, group: "02_MenuDefault", actionParent: layoutAction, defaultClick: resetWindowLayout));

			layoutAction.AddSubAction(new ActionItemMetadata("ActReposLayout", ((IActionProvider)this).ID, I18n.T._("Move floating Windows to primary Screen"), sortOrder: 2, group: "02_MenuDefault", actionParent: layoutAction, defaultClick: repositionFloatingWindows));

			{
				layoutAction.AddSubAction(new ActionItemMetadata("ActSaveLayout", ((IActionProvider)this).ID, I18n.T._("Save Current Layout"), sortOrder: 3, group: "02_MenuDefault", actionParent: layoutAction, defaultClick: saveCurrentLayout));
			}

			{
				// Starting at 3 puts the user layouts at sort numbers 3, 4, and so on, in the
				// separate group "01_MenuUser". Layouts are ordered by name with
				// CompareTools.StringComparer.
				int count = 3;
				foreach (var layout in layoutBranch.AllLayouts.OrderBy(c => c.Name, CompareTools.StringComparer)) {
					var loadLayout = new ActionItemMetadata("ActLoad/" + layout.Name, ((IActionProvider)this).ID, I18n.T._("Load {0}", layout.Name), displayType: EActionItemDisplayType.MENU, actionSortNumber: count++, group: "01_MenuUser", actionParent: layoutAction, defaultClick: this.loadLayout);
					// The foreach variable is fresh on each iteration, so each closure and Tag
					// keep their own layout, and loadLayout reads the layout back from Tag.
					loadLayout.DisplayNameFunction = () => I18n.T._("Load {0}", layout.Name);
					loadLayout.Tag = layout;
					layoutAction.AddSubAction(loadLayout);
				}
			}

			//project actions
			rootMenus[MenuType.File].AddSubAction(new ActionItemMetadata("ActNewProject", ((IActionProvider)this).ID, I18n.T._("New Project"), "document_new_16", displayType: EActionItemDisplayType.MENU, sortOrder: 1, group: "01_Menu_NewLoad", actionParent: rootMenus[MenuType.File], defaultClick: this.newProjectInKernel_Click));
			rootMenus[MenuType.File].AddSubAction(new ActionItemMetadata("ActLoadProject", ((IActionProvider)this).ID, I18n.T._("Load Project"), "folder_out_16", displayType: EActionItemDisplayType.MENU, sortOrder: 2, group: "01_Menu_NewLoad", actionParent: rootMenus[MenuType.File], defaultClick: this.loadProjectInKernel_Click));
			{
				var action = new ActionItemMetadata("ActCloseProject", ((IActionProvider)this).ID, I18n.T._("Close Project"), displayType: EActionItemDisplayType.MENU, sortOrder: 3, group: "03_Menu_Close", actionParent: rootMenus[MenuType.File], defaultClick: this.closeProjectInKernel_Click);
				// Closing needs a CONNECTED state and a loaded project that is not in the middle
				// of closing.
				action.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().ConnectionState == EConnectionState.CONNECTED && ProjectManager.getInstance().IsProjectLoadedNonClosing;
				rootMenus[MenuType.File].AddSubAction(action);
			}

			rootMenus[MenuType.File].AddSubAction(this.GetSaveAction(rootMenus[MenuType.File]));

			{
				var action = new ActionItemMetadata("ActSaveProjectAs", ((IActionProvider)this).ID, I18n.T._("Save Project As..."), "save_as_16", displayType: EActionItemDisplayType.MENU, sortOrder: 5, group: "02_Menu_Save", actionParent: rootMenus[MenuType.File], defaultClick: () => { this.saveProjectAsInKernel_Click(); });
				action.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().ConnectionState == EConnectionState.CONNECTED && ProjectManager.getInstance().IsProjectLoadedNonClosing;
				rootMenus[MenuType.File].AddSubAction(action);
			}

			{
				var recentlyUsedDefault = new ActionItemMetadata("ActRecentlyUsed", ((IActionProvider)this).ID, I18n.T._("Recently Used..."), displayType: EActionItemDisplayType.MENU, sortOrder: 0, group: "04_RecentlyUsed", actionParent: rootMenus[MenuType.File]);
				// The Recently Used parent stays disabled while the list is empty, but it is still
				// added to the menu.
				recentlyUsedDefault.CheckEnabledFunction = (o, s, t) => _recentlyUsedFiles.Count > 0;

				var recentlyUsed = recentlyUsedDefault;

				rootMenus[MenuType.File].AddSubAction(recentlyUsed);

				int i = 0;
				foreach (var f in _recentlyUsedFiles) {
					// Each file item takes its sort number from its position in _recentlyUsedFiles
					// (0, 1, 2, and so on), and its label from ToString. The Tag holds the entry
					// that loadRecentlyUsed_Click will load.
					var fileItem = new ActionItemMetadata("ActLoadRecentlyUsed/" + f.Filename, ((IActionProvider)this).ID, f.ToString(), displayType: EActionItemDisplayType.MENU, actionSortNumber: i++, group: "RecentlyUsed", actionParent: recentlyUsed, defaultClick: this.loadRecentlyUsed_Click);
					fileItem.Tag = f;
					recentlyUsed.AddSubAction(fileItem);
				}
			}

			{
				// The group string is built from int.MaxValue - 1, which gives
				// "2147483646_Menu_Prop". The Exit entry below uses "2147483647_Menu_Exit".
				var action = new ActionItemMetadata("ActProjectDDFDifferences", ((IActionProvider)this).ID, I18n.T._("Project DDFs"), displayType: EActionItemDisplayType.MENU, sortOrder: 6, group: "" + (int.MaxValue - 1) + "_Menu_Prop", actionParent: rootMenus[MenuType.File], defaultClick: this.setProjectDDFsClick);
				// Besides needing a connection and an open, non-closing project, this entry is
				// enabled only while diffResources reports at least one DDF difference.
				action.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected && ProjectManager.getInstance().IsProjectLoadedNonClosing && ResourceManager.getInstance().diffResources(EResourceDataType.DDF, true).NotEmpty();
				rootMenus[MenuType.File].AddSubAction(action);
			}

			{
				var action = new ActionItemMetadata("ActProjectProperties", ((IActionProvider)this).ID, I18n.T._("Properties"), "preferences_16", displayType: EActionItemDisplayType.MENU, sortOrder: 7, group: "" + (int.MaxValue - 1) + "_Menu_Prop", actionParent: rootMenus[MenuType.File], defaultClick: this.setProjectPropertiesClick);
				action.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected;
				rootMenus[MenuType.File].AddSubAction(action);
			}

			rootMenus[MenuType.File].AddSubAction(new ActionItemMetadata("ActExitProgramm", ((IActionProvider)this).ID, I18n.T._("Exit Programm"), displayType: EActionItemDisplayType.MENU, sortOrder: 8, group: "" + (int.MaxValue) + "_Menu_Exit", actionParent: rootMenus[MenuType.File], defaultClick: this.exitProgrammClick));


			//Connection
			ConnectionManager.getInstance().GetConnectionActions(rootMenus[MenuType.Connection]);


			// Help entries are ordered by sortOrder: Logfiles at 100, Show Kernel at 200, Toggle
			// Fullscreen at 400, and Info at int.MaxValue.
			rootMenus[MenuType.Help].AddSubAction(new ActionItemMetadata("ActToggleFullscreen", ((IActionProvider)this).ID, I18n.T._("Toggle Fullscreen"), null, 122, displayType: EActionItemDisplayType.MENU, sortOrder: 400, group: "" + int.MaxValue + "_Info", actionParent: rootMenus[MenuType.Help], defaultClick: this.ToggleFullscreen_Click));

			rootMenus[MenuType.Help].AddSubAction(new ActionItemMetadata("ActShowInfo", ((IActionProvider)this).ID, I18n.T._("Info"), "information_16", displayType: EActionItemDisplayType.MENU, sortOrder: int.MaxValue, group: "" + int.MaxValue + "_Info", actionParent: rootMenus[MenuType.Help], defaultClick: this.Info_Click));

			{
				var action = new ActionItemMetadata("ActShowKernel", ((IActionProvider)this).ID, I18n.T._("Show Kernel"), displayType: EActionItemDisplayType.MENU, sortOrder: 200, group: "" + int.MaxValue + "_Info", actionParent: rootMenus[MenuType.Help], defaultClick: this.ShowServer_Click);
				action.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected;
				rootMenus[MenuType.Help].AddSubAction(action);
			}


			// Logfiles has no click handler of its own and only groups the three log entries added
			// below.
			var logs = new ActionItemMetadata("MenuLogs", ((IActionProvider)this).ID, I18n.T._("Logfiles"), null, displayType: EActionItemDisplayType.MENU, sortOrder: 100, group: "" + int.MaxValue + "_Info", actionParent: rootMenus[MenuType.Help]);
			rootMenus[MenuType.Help].AddSubAction(logs);

			{
				logs.AddSubAction(new ActionItemMetadata("ActOpenKernelLog", ((IActionProvider)this).ID, I18n.T._("Open Kernel Logfile"), displayType: EActionItemDisplayType.MENU, sortOrder: 0, group: "Logs", actionParent: logs, defaultClick: this.OpenKernelLog_Click) {
					CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected
				});
			}
			logs.AddSubAction(new ActionItemMetadata("ActOpenGUILog", ((IActionProvider)this).ID, I18n.T._("Open GUI Logfile"), displayType: EActionItemDisplayType.MENU, sortOrder: 5, group: "Logs", actionParent: logs, defaultClick: this.OpenGUILog_Click));

			logs.AddSubAction(new ActionItemMetadata("ActExportLogs", ((IActionProvider)this).ID, I18n.T._("Export Logfiles"), displayType: EActionItemDisplayType.MENU, sortOrder: 10, group: "Logs", actionParent: logs, defaultClick: this.ExportLogs_Click));

			//Screenshot
			if (GuiRunManager.getInstance().IsDebug)
				rootMenus[MenuType.Help].AddSubAction(new ActionItemMetadata("ActPrintScreenshots", ((IActionProvider)this).ID, "Save Screenshots", displayType: EActionItemDisplayType.MENU, sortOrder: int.MaxValue - 1, group: "17_Screenshots", actionParent: rootMenus[MenuType.Help], defaultClick: this.PrintScreenshots_Click));

			// Reuses menuSortNumber for the battery item, which then sorts one place after the
			// highest ActionSortNumber among the root menus.
			menuSortNumber = rootMenus.Values.Max(c => c.ActionSortNumber);
			// The name is null here because DisplayNameFunction supplies the text. The item is
			// shown both as a menu strip entry and as a combobox.
			var powerState = new ActionItemMetadata("ActPowerState", ((IActionProvider)this).ID, null, null, EActionItemDisplayType.MENU_STRIP | EActionItemDisplayType.COMBOBOX, sortOrder: menuSortNumber + 1, group: "Menu");
			powerState.DisplayNameFunction = GetBatteryState_Text;
			powerState.IconKeyFunction = GetBatteryState_Icon;
			powerState.CheckDisplayFunction = (a, s, t) => GetBatteryState_Visible();
			// The refresh timer re-reads the battery item's text and icon every tick, so they
			// track the power state.
			powerState.AutoRefresh = ERefreshFlags.UPDATE_NAME | ERefreshFlags.UPDATE_IMAGE;
			powerState.AddDefaultContainers(new string[] { MainForm.MAIN_MENU_CONTAINER_ID });

			// Only the roots and the battery item are returned at top level, with the battery item
			// first. All other entries are reached through the sub-actions of the roots.
			return rootMenus.Values.Prepend(powerState);
		}

		private ActionItemMetadata GetMenuAction(ActionItemMetadata root, BaseWindow.BaseWindow window, int sort, string group)
		{
			// The ID is unique per WindowID, and Tag carries that WindowID so that
			// WindowOpen_Click knows which window to show.
			var result = new ActionItemMetadata("ActShowWindow/" + window.WindowID, ((IActionProvider)this).ID, window.Text, window.MenuIconKey, group: group, actionSortNumber: sort, displayType: EActionItemDisplayType.MENU, actionParent: root, defaultClick: WindowOpen_Click);
			result.Tag = window.WindowID;
			return result;
		}

		private ActionItemMetadata GetSaveAction(ActionItemMetadata root)
		{
			// Save shares its enabled rule with Save As: the connection must be CONNECTED and the
			// project must be loaded and not closing.
			var result = new ActionItemMetadata("ActSaveProject", ((IActionProvider)this).ID, I18n.T._("Save Project"), "floppy_disk_16", displayType: EActionItemDisplayType.MENU, sortOrder: 4, group: "02_Menu_Save", actionParent: root, defaultClick: () => { saveProjectInKernel_Click(); });
			result.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().ConnectionState == EConnectionState.CONNECTED && ProjectManager.getInstance().IsProjectLoadedNonClosing;
			return result;
		}

		#endregion

		#region Layouting

		/// <summary>
		/// {0} is a placeholder that is filled in with string.Format-style formatting.
		/// </summary>
		const string USER_PROJECT_DOCK_FILE_NAME = "DockPanel_USER_{0}.xml";
		private readonly MainForm _MainForm;
		readonly byte[] layoutEmpty = null;
		/// <summary>
		/// Supplies AllLayouts for the layout submenu. It is dereferenced while menu actions are
		/// built, so it must not be null when Actions is read.
		/// </summary>
		WindowManagement.PE.LayoutBranch layoutBranch = null;

		#endregion
	}
}
