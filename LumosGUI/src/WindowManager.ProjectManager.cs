/*
 * Manages the GUI side of a project's lifecycle. It saves the kernel's project into a local file
 * through an async copy behind a wait screen. It keeps a five-entry recently-used list and decides
 * whether to load the last dock layout. It forwards connection and project events to each window,
 * marshalled onto that window's thread by InvokeSave, and stores dock and user layouts as
 * resources. It also rebuilds windows from dock persist strings. The methods share
 * _recentlyUsedFiles, layoutBranch (created in IManager.initialize), the ProjectIO flag and Dirty,
 * and most event handlers finish by refreshing the main menu and strip action containers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Lumos.GUI.BaseWindow;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Run;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Resource;
using LumosLIB.Kernel.Project;
using org.symefen.lumos.Kernel.Project;
using Lumos.GUI.Connection;
using Lumos.GUI.Project;
using Lumos.GUI.Settings;
using LumosLIB.Tools;
using System.IO;
using Lumos.GUI.Resource;
using org.symefen.lumos.Kernel.Settings;
using System.Drawing.Drawing2D;
using System.Reflection;
using org.symefen.lumos.Kernel.GUISession;
using Lumos.GUI.Exceptions;
using WeifenLuo.WinFormsUI.Docking;
using LumosLIB.GUI.Windows.ProjectExplorer;
using System.Runtime.Remoting;
using org.symefen.lumos.Kernel.Command;
using Lumos.GUI.Actions;
using Lumos.GUI.GuiActions;
using Lumos.GUI.WindowManagement;
using Lumos.GUI.WindowManagement.PE;
using Lumos.GUI.Themes;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.Project;
using Lumos.GUI.Run;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Lumos.GUI
{
	public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager
    {
		#region Methods

		/// <summary>
		/// Requires a connection and a loaded project, and falls back to Save As when the session
		/// has no local filename. It then runs the async save behind a modal wait screen. Returns
		/// true only when a project resource was received and written; any failure is shown in a
		/// message box and yields false.
		/// </summary>
		private bool saveProjectInKernel_Click()
        {
            if (!ConnectionManager.getInstance().Connected)
            {
                MessageBox.Show(T._("You have to be connected to save a project."), T._("Not connected"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (!ProjectManager.getInstance().IsProjectLoaded)
            {
                MessageBox.Show(T._("No project loaded."), T._("No project loaded."), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
			string fileName = session.LocalProjectFilename;

            // With no remembered path, the Save As flow picks the target, and its result is
            // returned as this method's result.
            if (string.IsNullOrEmpty(fileName)) return saveProjectAsInKernel_Click();

			ProjectIOContext context = new ProjectIOContext(fileName);
            context.Message = "";
			// The task starts before the wait screen is created so the screen can be handed the
			// running task to watch.
			Task<bool> task = saveProjectInKernel_Async(context);
			using (WaitScreen ws = new WaitScreen(T._("Saving project, please wait..."), task, 200, true))
			{
				ws.Picture = "Compress.gif";
				// No numeric progress is reported (v stays null); only the latest status text is
				// passed on, and saveProjectInKernel_Async rewrites it while copying.
				ws.Wait("ProjectManager", "ProjectSaveStatus", delegate(out int? v, out string h)
				{
					v = null;
					h = context.Message;
				});
			}
			try
			{
				// Result rethrows a task fault wrapped in an AggregateException, which is why
				// MapExceptionToErrorString flattens aggregates.
				bool retVal = task.Result;
				if (retVal)
					session.WriteMessageToConsole($"Saved Project to GUI {session.Name}, Path {context.Filename}");
				else
				{
					var message = $"Failed to save Project to GUI {session.Name}, Path {context.Filename}";
					session.WriteMessageToConsole(message);

					// A false result is turned into a plain exception so the catch below shows it;
					// a plain Exception maps to the generic error text.
					throw new Exception(message);
				}
				return retVal;
			}
			catch (Exception e)
			{
				MessageBox.Show(MapExceptionToErrorString(e), T._("Save error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

        /// <summary>
        /// Walks the exception, or all flattened inner exceptions of an AggregateException, and
        /// returns the text for the first UnauthorizedAccessException or IOException found. For
        /// example, an aggregate wrapping an IOException gives the "Unable to write" text. Anything
        /// else gives the generic message.
        /// </summary>
        private static string MapExceptionToErrorString(Exception ex)
        {
            IEnumerable<Exception> exceptions;

            var aggregateException = ex as AggregateException;

            if (aggregateException != null) exceptions = aggregateException.Flatten().InnerExceptions;
            else exceptions = ex.ToEnumerable();

            foreach (var exception in exceptions)
            {
                if (exception is UnauthorizedAccessException)
                    return T._("You don't have permission to write to the save location");

                if (exception is IOException)
                    return T._("Unable to write project to save location");
            }

            return T._("Unfortunately there was an Error when saving the project.");
        }

		/// <summary>
		/// Runs the kernel's saveProject command on the thread pool to get a resource name, then
		/// streams that PROJECT resource into context.Filename. It writes the copied byte count
		/// into context.Message as it goes. Returns false for a non-string command result or a
		/// NotConnectedException; other exceptions are logged and rethrown. ProjectIO is true for
		/// the whole run and reset in finally.
		/// </summary>
		private async Task<bool> saveProjectInKernel_Async(ProjectIOContext context)
		{
			// This guard returns before ProjectIO is set, so the flag is left untouched for a null
			// context or filename.
			if (context == null || context.Filename == null) return false;
            ProjectIO = true;

			try
			{
				try
				{
					var session = ConnectionManager.getInstance().GuiSession;
					var command = session.getCommandInstance("Kernel","saveProject");

					// command.execute is synchronous; Task.Run keeps it off the calling thread
					// while the wait screen is up.
					var res = await Task.Run(() => command.execute(session.Name));
					string resourceName = res as string;
					if (resourceName != null)
					{
						using (Stream stream = new ResourceHandleStream(ResourceManager.getInstance(), new LumosResourceMetadata(resourceName,ELumosResourceType.PROJECT), EResourceType.PROJECT, EResourceAccess.Read))
						using (FileStream fs = File.Create(context.Filename))
						{
                            // The progress callback only replaces the status string; the wait
                            // screen's poll delegate reads whichever value is current.
                            await stream.CopyStreamAsync(fs, ResourceManager.getInstance().FileHandleBlocksize, (pos) => context.Message = "Saving Project in GUI: " + pos.FormatBytes());
                        }
                        return true;
					}
				}
				catch (NotConnectedException)
				{

				}
				catch (Exception e)
				{
					log.Error("Error when saving Project: {0}", e, e.Message);
					throw;
				}

				// Reached when the kernel returned no resource name or the connection was lost;
				// the caller reports this as a failed save.
				return false;
			}
			finally
			{
				ProjectIO = false;
			}
		}

        /// <summary>
        /// Moves filename to the front, inserting it if new, trims the list to five, renumbers,
        /// refreshes the main menu and persists. Example: adding c to [a,b,c] gives [c,a,b]; adding
        /// a new f to a full list drops the former fifth entry. Filenames are compared with exact,
        /// case-sensitive Equals.
        /// </summary>
        private void addRecentlyUsed(string filename)
        {
            var index = _recentlyUsedFiles.IndexOf(c => c.Filename.Equals(filename));
            if (index < 0) _recentlyUsedFiles.Insert(0, new RecentlyUsedFile(filename));
            else if (index > 0)
            {
                var item = _recentlyUsedFiles[index];
                _recentlyUsedFiles.RemoveAt(index);
                _recentlyUsedFiles.Insert(0, item);
            }
            // Repeatedly removing index 5 trims the tail until exactly five entries remain.
            while (_recentlyUsedFiles.Count > 5)
                _recentlyUsedFiles.RemoveAt(5);
            
            // Each RecentlyUsedFile carries its own Index, so indices are rewritten after every
            // reorder to match list positions.
            ReassignRecentlyUsedIndex();
            OnActionsChanged();
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
			saveWindowManagerConfig();
        }

        /// <summary>
        /// Acts only when a default layout resource exists. A setting of "No" skips it, "Yes" loads
        /// without asking, and any other value asks the user. Returns whether a layout was loaded.
        /// </summary>
        private bool askLoadProjectLayout()
        {
            if (ResourceManager.getInstance().existsResource(EResourceType.LAYOUT, DockDefaultFilename))
            {
                var load = SettingsManager.getInstance().getGuiSetting<string>(LOAD_LAST_LAYOUT_SETTING, true);
                if (load.Equals("No"))
                    return false;

                // The layout data is read once here and used by both the "Yes" path and the dialog
                // path.
                var layout = ResourceManager.getInstance().loadResource(EResourceAccess.Read, EResourceType.LAYOUT, DockDefaultFilename).RawData;
                if (load.Equals("Yes"))
                {
                    loadLayout(layout, true);
                    return true;
                }

                // Invoke runs the dialog and loadLayout on the main form's thread and hands back
                // the bool answer synchronously.
                return (bool)MainFormWindow.Invoke(new Func<bool>(
                    delegate
                    {
                        var res = MessageBox.Show(MainFormWindow, T._("Do you want to load the last used project window layout?"), T._("Load last used window layout"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (res == DialogResult.Yes)
                        {
                            loadLayout(layout, true);
                            return true;
                        }
                        return false;
                    }));
            }
            return false;
        }
            

		/// <summary>
		/// Cleared by loadProject and saveProject only when the context sets ResetDirty.
		/// </summary>
		public bool Dirty
		{
			get;
			private set;
		}

		/// <summary>
		/// Records a window failure as a WARNING IOError on the context instead of throwing, so
		/// later windows are still processed. The text names the invoked method and the window.
		/// </summary>
		private void HandleException(LumosGUIIOContext context, MethodInvoker invoker, string name, Exception e)
		{
			IOError err = new IOError(EErrorType.WARNING, Translatable.CreateTranslated(T._("Unable to {0} in Window {1}", invoker.Method.Name, name)), ManagerName, e);
			context.PushIOError(err);
		}

		/// <summary>
		/// Runs a window callback on that window's thread when required, reading its Name there
		/// too. Exceptions inside the marshalled callback become IO warnings. In the direct branch,
		/// and from Invoke itself, InvalidOperationException and NullReferenceException are
		/// rethrown to the caller; all other exceptions are recorded as warnings.
		/// </summary>
		private void InvokeSave(LumosGUIIOContext context, BaseWindow.BaseWindow w, MethodInvoker invoker)
		{
			// The name stays "Unknown" if reading Name fails before the callback runs.
			string name = "Unknown";
			try
			{
				if (w.InvokeRequired)
				{
					name = (string)w.Invoke(new Func<string>(() => w.Name));
					w.Invoke(new Action(() =>
					{
						try
						{
							invoker();
						}
						catch (Exception e)
						{
							HandleException(context, invoker, name, e);
						}
					}));
				}
				else
				{
					name = w.Name;
					invoker();
				}
			}
			catch (Exception e)
			{
				if (e is InvalidOperationException || e is NullReferenceException)
					throw e;
				HandleException(context, invoker, name, e);
			}
		}
		#endregion

		#region IGUIProjectManager Members

		/// <summary>
		/// After connecting, updates the project name, user layouts and optionally the last layout,
		/// then notifies each default GUI window. Exceptions rethrown by InvokeSave are only logged
		/// so the remaining windows are still notified.
		/// </summary>
		void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
		{
			assignProjectName();
			loadUserLayouts();
            askLoadProjectLayout();

			foreach (BaseWindow.BaseWindow window in GuiWindows)
			{
				try
				{
					InvokeSave(context, window, window.connectionEstablished);
				}
				catch (Exception e)
				{
					log.Error("Exception in ConnectionEstablished in Window {0}: {1}", e, window.GetType(), e.Message);
				}
			}
			OnActionsChanged();
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
		}

		/// <summary>
		/// Clears the project name and user layouts, then notifies default and open windows; Union
		/// drops duplicate entries so a window found in both sets is notified once.
		/// </summary>
		void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
		{
			MainFormWindow.ProjectName = null;
            layoutBranch.ClearLayouts();

            var windows = GuiWindows.Union(OpenGuiWindows);
			foreach (var window in windows)
			{
				try
				{
					InvokeSave(context, window, window.connectionClosing);
				}
				catch (Exception e)
				{
					log.Error("Exception in ConnectionClosing in Window {0}: {1}", e, window.GetType(), e.Message);
				}
			}

			OnActionsChanged();
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
		}

		/// <summary>
		/// Unlike connectionEstablished there is no try/catch around InvokeSave, so a rethrown
		/// InvalidOperationException or NullReferenceException ends the loop and propagates. Dirty
		/// is reset only after all windows have loaded.
		/// </summary>
		void IGuiProjectManager.loadProject(LumosGUIIOContext context)
		{
			assignProjectName();
			loadUserLayouts();

			foreach (BaseWindow.BaseWindow window in GuiWindows)
			{
				InvokeSave(context, window, window.loadProject);
			}

			OnActionsChanged();
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
			if (context.ResetDirty)
				Dirty = false;
		}

		/// <summary>
		/// Clears name, filename and user layouts, notifies default windows, then closes every open
		/// window whose WindowID is not among the default windows.
		/// </summary>
		void IGuiProjectManager.closeProject(LumosGUIIOContext context)
		{
			assignProjectName();
			assignFileName(null);
            layoutBranch.ClearLayouts();

			foreach (BaseWindow.BaseWindow window in GuiWindows)
			{
				InvokeSave(context, window, window.closeProject);
			}

			BaseWindow.BaseWindow wi = null;
            HashSet<string> closed = new HashSet<string>();
			// The query is re-evaluated after each Close because closing can change
			// OpenGuiWindows. The closed set stops a window that stays in the list, for example
			// after a failed Close, from being picked again forever.
			while ((wi = OpenGuiWindows.Where(c => !GuiWindows.Any(d => d.WindowID.Equals(c.WindowID))).Where(c => !closed.Contains(c.WindowID)).FirstOrDefault()) != null)
			{
				InvokeSave(context, wi, wi.Close);
                closed.Add(wi.WindowID);
			}

			OnActionsChanged();
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
			GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
		}

		/// <summary>
		/// Lets each default window save, then stores the current dock layout under the default
		/// name. Each user layout is saved as a numbered resource, followed by an index tree that
		/// maps layout names to those resource names.
		/// </summary>
		void IGuiProjectManager.saveProject(LumosGUIIOContext context)
		{
			foreach (BaseWindow.BaseWindow window in GuiWindows)
			{
				InvokeSave(context, window, window.saveProject);
			}

			LumosResource currLayout = new LumosResource(DockDefaultFilename.Name, getCurrentLayoutStream());
			ResourceManager.getInstance().saveResource(EResourceType.LAYOUT, currLayout);

			var rootUserLayouts = new ManagedTreeItem("UserDefinedLayouts");
			foreach (WindowLayout layout in layoutBranch.AllLayouts) 
			{
				// The child count is read before AddChild, so files are numbered 0, 1, 2, … in the
				// order of AllLayouts.
				LumosResource res = new LumosResource(string.Format(USER_PROJECT_DOCK_FILE_NAME, rootUserLayouts.Children.Count), layout.LayoutStream);

				ManagedTreeItem mti = new ManagedTreeItem("UserDefinedLayout");
				mti.setValue("Name", layout.Name);
				mti.setValue("File", res.Name);
				rootUserLayouts.AddChild(mti);

				ResourceManager.getInstance().saveResource(EResourceType.LAYOUT, res);
			}

			// The index tree is written after all the layout resources it refers to.
			ResourceManager.getInstance().saveResource(EResourceType.LAYOUT, new LumosResource(ProjectDockPanelConfig.Name, rootUserLayouts));

			if (context.ResetDirty)
				Dirty = false;
		}




		/// <summary>
		/// A name is shown only when connected, a project is loaded and its state is Opened or
		/// Saved; otherwise it is cleared. If ProjectData is null in the valid case, the shown name
		/// is left unchanged.
		/// </summary>
		private void assignProjectName()
		{
			if (ConnectionManager.getInstance().Connected && ProjectManager.getInstance().IsProjectLoaded &&
				(((IGUIProject)ProjectManager.getInstance().CurrentProject).State == EProjectState.Opened || ((IGUIProject)ProjectManager.getInstance().CurrentProject).State == EProjectState.Saved))
			{
				ProjectMetadata data = ProjectManager.getInstance().ProjectData;
				if (data != null) assignProjectName(data.ProjectName);
			}
			else
				assignProjectName(null);
		}

		private void assignProjectName(string newName)
		{
			MainFormWindow.ProjectName = newName;
		}

		private void assignFileName(string filename)
		{
			MainFormWindow.FileName = filename;
		}

        /// <summary>
        /// Does nothing when disconnected; after the dialog is confirmed, only the enabled state of
        /// the DDF differences action is refreshed.
        /// </summary>
        private void setProjectDDFsClick()
        {
            if (!ConnectionManager.getInstance().Connected) return;

            using (ProjectDDFDifferences frm = new ProjectDDFDifferences())
            if (frm.ShowDialog(MainFormWindow) == DialogResult.OK)
            {
				GuiActionManager.getInstance().tryRefreshAction(MainForm.MAIN_MENU_CONTAINER_ID, ID, "ActProjectDDFDifferences", ERefreshFlags.ENABLED);
			}
        }

		/// <summary>
		/// The dialog edits data in place; on OK the title is updated and the same metadata object
		/// is assigned back to the current project.
		/// </summary>
		private void setProjectPropertiesClick()
		{
			if (!ConnectionManager.getInstance().Connected) return;
			ProjectMetadata data = ProjectManager.getInstance().ProjectData;
			if (data != null)
			{
				using (ProjectProperties frm = new ProjectProperties(data))
				if (frm.ShowDialog(MainFormWindow) == DialogResult.OK)
				{
                    assignProjectName(data.ProjectName);
					((IGUIProject)ProjectManager.getInstance().CurrentProject).ProjectData = data;
				}
			}
		}

		#endregion

		

		private void exitProgrammClick()
		{
			MainFormWindow.Close();
		}

		/// <summary>
		/// Maps a dock persist string to a window: an existing default or open window with that
		/// WindowID wins. Otherwise the first '#'-separated part is taken as a type name and the
		/// remaining parts, rejoined with '#', go to its string constructor. Because empty parts
		/// are removed, "T##a#b" yields type T with "a#b". Returns null if nothing can be created.
		/// </summary>
		private IDockContent GetContentFromPersistString(string persistString)
		{
			lock (registeredWindows)
			{
				BaseWindow.BaseWindow res = GuiWindows.FirstOrDefault(c => c.WindowID.Equals(persistString));
				if (res != null) return res;

				res = OpenGuiWindows.FirstOrDefault(c => c.WindowID.Equals(persistString));
				if (res != null) return res;

				var split = persistString.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

				// Type.GetType with false returns null for an unknown name instead of throwing,
				// which makes the whole lookup return null.
				Type windowTypeName = Type.GetType(split[0], false);

				if (windowTypeName != null && windowTypeName.isClassOrSubclass(typeof(BaseWindow.BaseWindow)) && windowTypeName.hasPublicConstructorWithTypes(typeof(string)))
				{
					bool allow = true;
					if (windowTypeName.hasAttributeAttached<AllowOpenAttribute>())
					{
						var aao = windowTypeName.getAttribute<AllowOpenAttribute>();
						// Without ON_LAYOUT_CHANGE the type is never created from a layout;
						// without WHEN_NOT_CONNECTED it is skipped only while disconnected. Types
						// with no AllowOpenAttribute are always allowed.
						if ((aao.AllowOpen & EAllowOpen.ON_LAYOUT_CHANGE) == 0) allow = false;
						if ((aao.AllowOpen & EAllowOpen.WHEN_NOT_CONNECTED) == 0 && !ConnectionManager.getInstance().Connected) allow = false;
					}

					if (allow)
					{
						try
						{
							string param = split.Skip(1).Implode("#");
							BaseWindow.BaseWindow window = (BaseWindow.BaseWindow)Activator.CreateInstance(windowTypeName, new object[] { param });
							// The new window's ID must reproduce the persist string exactly;
							// otherwise the instance is discarded with a log entry and null is
							// returned.
							if (window.WindowID.Equals(persistString)) return window;
							log.Error("Instantiated Window doesn't match persistString: {0} --> {1}", window.WindowID, persistString);
						}
						catch (IgnoreWindowOpenException)
						{
							log.Debug("Window with persistString was not opened: {0}", persistString);
						}
						catch (Exception e)
						{
							log.Error("Error when instantiating Object from persistString: {0}", e, persistString);
						}
					}
				}
			}
			return null;
		}

        #region IManager Members

        /// <summary>
        /// Creates and registers the layout branch, hooks theme changes and registers as action
        /// provider. Reloads the recently-used list from the config resource, then builds the main
        /// form's actions and default windows. Finally it enables desk lamp and fog support, whose
        /// availability events refresh the strip actions, translates the form and watches GUI
        /// setting changes.
        /// </summary>
        void IManager.initialize()
        {
            layoutBranch = new LayoutBranch();
            layoutBranch.NodeRemoved += layoutBranch_NodeRemoved;
            PEManager.getInstance().registerProjectExplorerBranch(layoutBranch);

			// Layout is suspended while every control and the docking theme are restyled, so it
			// runs once on ResumeLayout.
			ThemeManager.getInstance().ThemeChanged += delegate(object o, AbstractGUITheme theme) 
			{
				MainFormWindow.SuspendLayout();
				ThemeManager.SetThemeInAllControlsMain(MainFormWindow, theme);
				LoadWinFormUITheme(theme.WinFormUITheme);
				MainFormWindow.ResumeLayout();
			};

            GuiActionManager.getInstance().registerActionProvider(this);

            if (ResourceManager.getInstance().existsResource(EResourceType.CONFIG, WindowManagerConfig))
            {
                LumosResource settingsRes = ResourceManager.getInstance().loadResource(EResourceAccess.Read, EResourceType.CONFIG, WindowManagerConfig);
                // Entries lacking a Filename value are skipped; the stored order becomes the list
                // order.
                foreach (var item in settingsRes.ManagedData.GetChildren("RecentlyUsed"))
                {
                    if (item.hasValue<string>("Filename"))
                    {
                        _recentlyUsedFiles.Add(new RecentlyUsedFile(item.getValue<string>("Filename")));
                    }
                }
                ReassignRecentlyUsedIndex();
            }

			MainFormWindow.initializeActionContainer();

            loadDefaultGuiWindows();
            GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);

			initializeManager();

			_deskLampSupport.Init();
			_deskLampSupport.Enabled = true;
			_deskLampSupport.DeskLampAvailableChanged += (s, a) =>
			{
				OnActionsChanged();
				GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
			};

			_fogSupport.Enabled = true;
			_fogSupport.FogAvailableChanged += (s, a) =>
			{	
				OnActionsChanged();
				GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ALL);
			};


			// A false return only logs an error; initialization continues with whatever
			// translations exist.
			if (!TranslateMenuTypeEnum())
            {
                log.Error("Some MenuType Translations are missing!");
            }

            _MainForm.TranslateForm();

            SettingsManager.getInstance().GUISettingChanged += WindowManager_GUISettingChanged;
        }

        /// <summary>
        /// Only the UI locale setting is handled, and only by telling the user a restart is needed.
        /// </summary>
        private void WindowManager_GUISettingChanged(object sender, SettingChangedEventArgs args)
        {
            if (args.SettingsPath == SettingsManager.UI_LOCALE_SETTING)
            {
                MessageBox.Show(T._("BrisaBex 3 GUI needs to be restarted for new Language Setting."), T._("Restart required"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The layout of a removed LayoutNode is disposed here, so it must not be used after
        /// removal; other node types are ignored.
        /// </summary>
        private void layoutBranch_NodeRemoved(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            if (node is LayoutNode)
            {
                (node as LayoutNode).Layout.Dispose();

                OnActionsChanged();
				GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
            }
        }

        /// <summary>
        /// Keeps each entry's Index equal to its list position, starting at 0.
        /// </summary>
        private void ReassignRecentlyUsedIndex()
        {
            for (int i = 0; i < _recentlyUsedFiles.Count; i++)
            {
                _recentlyUsedFiles[i].Index = i;
            }
        }

        /// <summary>
        /// Rewrites the whole config resource with one RecentlyUsed child per entry in list order,
        /// the shape IManager.initialize reads back.
        /// </summary>
        private void saveWindowManagerConfig()
        {
            ManagedTreeItem root = new ManagedTreeItem("WindowManagerConfig");

            foreach (RecentlyUsedFile recFile in _recentlyUsedFiles)
            {
                ManagedTreeItem recItem = new ManagedTreeItem("RecentlyUsed");
                recItem.setValue("Filename", recFile.Filename);
                root.AddChild(recItem);
            }

            LumosResource res = new LumosResource(WindowManagerConfig.Name, root);
            ResourceManager.getInstance().saveResource(EResourceType.CONFIG, res);
        }



        #endregion
    }
}
