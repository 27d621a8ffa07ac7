/*
 * Runs the project lifecycle from the GUI side: creating, loading, closing and saving projects on
 * a connected kernel session, plus restoring user-defined dock layouts and switching the docking
 * theme. Loading copies the chosen ZIP into a temporary resource while a wait screen polls a
 * shared ProjectIOContext for progress, then runs the kernel's loadProject command with that
 * temporary name. A successful load records the filename, may reload a layout and can offer the
 * migration task list. Creating and loading first offer to connect and to save a dirty project;
 * closing and saving refuse to run when not connected. The LayoutLoadActive and ProjectIO flags
 * mark layout reloads and project transfers while they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Resource;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Connection;
using Lumos.GUI.Actions;
using Lumos.GUI.Windows.Error;
using Lumos.GUI.Windows;
using org.symefen.lumos.Kernel.Exceptions;
using Lumos.GUI.Windows.Project;
using Lumos.GUI.Windows.Settings;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Properties;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.Project;
using Lumos.GUI.Run;
using Lumos.GUI.Resource;
using Lumos.GUI.Settings;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Exceptions;
using Application = System.Windows.Forms.Application;

namespace Lumos.GUI
{
    public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager
    {

        /// <summary>
        /// Rebuilds the user layout list from the ProjectDockPanelConfig resource; each
        /// UserDefinedLayout child is registered with its Name and the raw data of the resource
        /// named by File.
        /// </summary>
        private void loadUserLayouts()
        {
            // Clearing first stops repeated calls from duplicating entries, and leaves the list
            // empty when the config resource does not exist.
            layoutBranch.ClearLayouts();
            if (ResourceManager.getInstance().existsResource(EResourceType.INTERNAL, ProjectDockPanelConfig))
            {
                LumosResource resLayout = ResourceManager.getInstance().loadResource(EResourceAccess.MEMORY, EResourceType.INTERNAL, ProjectDockPanelConfig);
                foreach (var el in resLayout.ManagedData.GetChildren("UserDefinedLayout"))
                {
                    // Entries lacking a Name or File string, or pointing at a resource that does
                    // not exist, are skipped without any log message.
                    if (el.hasValue<string>("Name") && el.hasValue<string>("File") &&
                        ResourceManager.getInstance().existsResource(EResourceType.INTERNAL, new LumosResourceMetadata(el.getValue<string>("File"), ELumosResourceType.AUTO)))
                    {
                        var resData = ResourceManager.getInstance().loadResource(EResourceAccess.MEMORY, EResourceType.INTERNAL, new LumosResourceMetadata(el.getValue<string>("File"), ELumosResourceType.AUTO));

                        AddUserDefinedLayout(el.getValue<string>("Name"), resData.RawData);
                    }
                }
            }
        }


        /// <summary>
        /// Swaps the docking theme by snapshotting the current layout, detaching and emptying the
        /// dock panel, loading an empty layout, setting the theme and then reloading the snapshot.
        /// </summary>
        public void LoadWinFormUITheme(ThemeBase winFormUITheme)
        {
            try
            {
                // ProjectLoadSuccessful polls this flag to wait for a layout reload; the finally
                // block clears it even when the reload throws.
                LayoutLoadActive = true;

                // Taken before teardown so the same window arrangement can be restored under the
                // new theme.
                var cur = getCurrentLayoutStream();
                  // The teardown only runs when the panel still holds contents, float windows or
                  // panes; an already empty panel goes straight to setting the theme.
                  if (MainFormWindow.DockPanel.Contents.Count != 0 || MainFormWindow.DockPanel.FloatWindows.Count != 0 ||
                     MainFormWindow.DockPanel.Panes.Count != 0)
                {
                    foreach (BaseWindow.BaseWindow baseWindow in GuiWindows.Where(c => c.DockPanel != null))
                        baseWindow.DockPanel = null;
                    foreach (BaseWindow.BaseWindow baseWindow in OpenGuiWindows.Where(c => c.DockPanel != null))
                        baseWindow.DockPanel = null;
                    List<FloatWindow> flw;
                    // The collection is copied and re-read after each pass, and the loop ends only
                    // when it reports no float windows.
                    while ((flw = MainFormWindow.DockPanel.FloatWindows.Cast<FloatWindow>().ToList()).Count > 0)
                    {
                        foreach (FloatWindow floatWindow in flw)
                            floatWindow.Dispose();
                    }
                    List<DockContent> dcc;
                    // Contents are detached by clearing their DockPanel rather than disposed, so
                    // the same window objects can be found again when the snapshot is reloaded.
                    while ((dcc = MainFormWindow.DockPanel.Contents.Cast<DockContent>().ToList()).Count > 0)
                    {
                        foreach (DockContent dc in dcc)
                            dc.DockPanel = null;
                    }
                    // Loading the empty layout resets any panes left behind after detaching, so
                    // the panel is bare when the theme is set.
                    using (var layoutStream = layoutEmpty.ToMS())
                    {
                        MainFormWindow.DockPanel.LoadFromXml(layoutStream, GetContentFromPersistString);
                    }
                }

                // A failing theme change is logged here so the snapshot below is still reloaded
                // and the windows come back under the previous theme.
                try
                {
                    MainFormWindow.DockPanel.Theme = winFormUITheme;
                } catch (Exception e) { log.Error(string.Empty, e); }

                // GetContentFromPersistString maps each persisted entry back to a window instance
                // while the snapshot is reapplied.
                using (var layoutStream = cur.ToMS())
                {
                    MainFormWindow.DockPanel.LoadFromXml(layoutStream, GetContentFromPersistString);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Empty, ex);
            }
            finally
            {
                LayoutLoadActive = false;
            }
        }

        /// <summary>
        /// Menu handler for a new project: makes sure a connection exists, offers to save a dirty
        /// project, then runs the kernel command behind a wait screen.
        /// </summary>
        private void newProjectInKernel_Click()
        {
            if (!ConnectionManager.getInstance().Connected)
            {
                var res = MessageBox.Show(
                    T._("You have to be connected to create a new project. Do you want to connect now?"),
                    T._("Not connected"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (res != DialogResult.Yes)
                    return;

                // Stops when the connect action could not be invoked or the session is still
                // disconnected after it ran.
                if (!GuiActionManager.getInstance()
                    .InvokeAliasClick("ActConnect", MainForm.MAIN_MENU_CONTAINER_ID) ||
                    !ConnectionManager.getInstance().Connected)
                    return;
            }


            if (ProjectManager.getInstance().IsProjectLoaded && ProjectManager.getInstance().CurrentProject.Dirty)
            {
                var res = askSaveProject(
                    T._("You are about to create a new project. The current project will be closed. Do you want to save it?"));
                if (res == DialogResult.Cancel)
                    return;
                // Choosing Yes but cancelling or failing the save aborts, so unsaved changes are
                // not thrown away.
                if (res == DialogResult.Yes && !saveProjectAsInKernel_Click())
                    return;
            }

            // The kernel call runs on the thread pool so the UI thread stays free to show the wait
            // screen.
            var task = Task.Run(() => newProjectInKernel(null));
            using (var wtsp = new WaitScreen(T._("Creating new project, please wait..."), task, 200))
            {
                wtsp.Wait();
            }
            try
            {
                // Reading Result rethrows a failed task as an exception caught below; a false
                // result (not connected) is only logged and shows no message.
                bool erg = task.Result;
                log.Debug("Loaded new Project. Erg: {0}.", erg);
            }
            catch (Exception e)
            {
                MessageBox.Show(T._("Error while creating new project."), T._("New project error"), MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Executes the kernel's newProject command for this session; NotConnectedException becomes
        /// false, and any other exception propagates to the caller's Result.
        /// </summary>
        private bool newProjectInKernel(String path)
        {
            try
            {
                ISessionFacade sess = ConnectionManager.getInstance().GuiSession;

                var cnp = sess.getCommandInstance("Kernel", "newProject");

                cnp.execute(sess.Name);
                return true;
            }
            catch (NotConnectedException)
            {
                return false;
            }
        }


        /// <summary>
        /// Handles a click on a recent-files entry, acting only on release of the left button and
        /// only when the entry's Tag is a RecentlyUsedFile.
        /// </summary>
        private void loadRecentlyUsed_Click(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
        {
            if (!down && buttons == EMouseButtons.Left)
            {
                if (meta.Tag is RecentlyUsedFile recfile)
                {
                    var erg = DialogResult.None;
                    if (File.Exists(recfile.Filename))
                    {
                        var fl = loadProjectInKernel(recfile.Filename, true);
                        // Comparing the bool? with false means a null result (user cancelled, or
                        // the error was already shown) does not offer removal.
                        if (fl == false)
                        {
                            erg = MessageBox.Show(
                                T._("The File {0} could not be loaded (corrupt, invalid,...)! Do you want to remove it from the recently used list?", recfile.Filename),
                                T._("Unable to load project!"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        erg = MessageBox.Show(
                            T._("The file {0} does not exist! Do you want to remove it from the recently used list?", recfile.Filename),
                            T._("File does not exist!"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    }
                    // After removal the indices are reassigned and the main menu refreshed so the
                    // stale entry disappears.
                    if (erg == DialogResult.Yes)
                    {
                        _recentlyUsedFiles.Remove(recfile);
                        ReassignRecentlyUsedIndex();
                        OnActionsChanged();
                        GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
                    }
                }
            }
        }

        /// <summary>
        /// Only false is reported; null means the user cancelled or an error dialog was already
        /// shown.
        /// </summary>
        private void loadProjectInKernel_Click()
        {
            var fx = loadProjectInKernel(null, true);
            if (fx == false)
                MessageBox.Show(T._("Project could not be loaded. Either the file is corrupt or not a valid project file."),
                    T._("Error opening project!"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns true when a project was loaded (including with ignored warnings), false when the
        /// file is missing or the kernel reported failure, and null on cancel or an error already
        /// shown. askSave false skips the dirty-project prompt.
        /// </summary>
        public bool? loadProjectInKernel(string filename, bool askSave)
        {
            if (!ConnectionManager.getInstance().Connected)
            {
                var res = MessageBox.Show(
                    T._("You have to be connected to load a project. Do you want to connect now?"),
                    T._("Not connected"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (res != DialogResult.Yes)
                    return null;

                if (!GuiActionManager.getInstance()
                    .InvokeAliasClick("ActConnect", MainForm.MAIN_MENU_CONTAINER_ID) ||
                    !ConnectionManager.getInstance().Connected)
                    return null;
            }


            if (askSave && ProjectManager.getInstance().IsProjectLoaded && ProjectManager.getInstance().CurrentProject.Dirty)
            {
                var res = askSaveProject(
                    T._("You are about to load a project. The current project will be closed. Do you want to save it?"));
                if (res == DialogResult.Cancel)
                    return null;
                if (res == DialogResult.Yes && !saveProjectAsInKernel_Click())
                    return null;
            }

            // A null filename opens a file dialog; although several files can be selected, only
            // FileName, the first selection, is loaded.
            if (filename == null)
            {
                var dlgg = new OpenFileDialog();
                dlgg.RestoreDirectory = true;
                dlgg.Multiselect = true;
                dlgg.Filter = T._("Project ZIP files (*.zip)|*.zip");
                dlgg.Title = T._("Load project");
                var dlg = dlgg;
                if (dlg.ShowDialog() == DialogResult.OK)
                    filename = dlg.FileName;
                else
                    return null;
            }


            if (!File.Exists(filename))
                return false;

            // The file size is the denominator for the progress percentage: with a 50,000,000 byte
            // file and 25,000,000 bytes copied, the callback reports 100 * 25,000,000 / 50,000,000
            // = 50.
            var filesize = new FileInfo(filename).Length;
            var context = new ProjectIOContext(filename);
            var task = loadProjectInKernel_Async(context);

            using (var wt = new WaitScreen(T._("Loading project, please wait..."), task, 200, true) { Picture = "FileCopy.gif" })
            {
                // The callback reads BytesWritten and Message, which the async copy writes into
                // the same context while it runs.
                wt.Wait("ProjectManager", "ProjectLoadStatus", (out int? v, out string h) => { v = (int)((100 * context.BytesWritten) / filesize); h = context.Message; });
            }
            try
            {
                // The ProjectLoadException catch below relies on this call surfacing that
                // exception type rather than a wrapped task exception.
                bool erg = task.ResultUnwrapException<ProjectLoadException, bool>();
                var sess = ConnectionManager.getInstance().GuiSession;

                if (erg)
                {
                    ProjectLoadSuccessful(context);
                    sess.WriteMessageToConsole(string.Format("Loaded Project from GUI {0}, Path {1}", sess.Name, context.Filename));
                }
                else
                    sess.WriteMessageToConsole(string.Format("Failed to load Project from GUI {0}, Path {1}", sess.Name, context.Filename));

                return erg;
            }
            catch (ProjectLoadException ple)
            {
                log.Warn("There were errors or warnings loading project {0}: {1}", ple, filename, ple.Message);
                var ess = new ProjectLoadErrorScreen(ple);
                var erg2 = ess.ShowDialog(MainFormWindow);
                // A corrupt file, or any answer other than Ignore in the error screen, closes the
                // half-loaded project and returns null; only Ignore on a non-corrupt file
                // continues as a success.
                if (ple.Error == EErrorType.FILE_CORRUPT || erg2 != DialogResult.Ignore)
                {
                    // Not awaited; tryCloseProjectInKernel_Async catches its own exceptions, so
                    // the close finishes in the background.
                    tryCloseProjectInKernel_Async();
                    return null;
                }
                var sess = ConnectionManager.getInstance().GuiSession;
                ProjectLoadSuccessful(context);
                sess.WriteMessageToConsole(string.Format("Loaded Project with errors / warnings from GUI {0}, Path {1}", sess.Name, context.Filename));
                return true;
            }
            catch (Exception e)
            {
                // Any other failure also closes the project in the kernel before the generic error
                // message is shown.
                log.Warn("There were errors or warnings loading project {0}", e, filename);
                tryCloseProjectInKernel_Async();
                MessageBox.Show(T._("Error while loading project"), T._("Load error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        private void ProjectLoadSuccessful(ProjectIOContext context)
        {
            try
            {
                // A lost connection here is ignored so the local bookkeeping below still runs.
                ConnectionManager.getInstance().GuiSession.LocalProjectFilename = context.Filename;
            } catch (NotConnectedException) {}
            SettingsManager.getInstance().setUnregisteredGuiSetting("Project.LAST_PROJECT_FILENAME", context.Filename);
            assignFileName(context.Filename);
            addRecentlyUsed(context.Filename);
            bool loaded = askLoadProjectLayout();
            if (loaded)
            {
                // Twenty passes of 100 ms give roughly two seconds for the layout reload to start
                // and set LayoutLoadActive before the second loop checks it.
                int c = 0;
                while (c++ < 20)
                {
                    Thread.Sleep(100);
                    // DoEvents pumps the message queue so layout work queued on the UI thread can
                    // run while this method waits.
                    Application.DoEvents();
                }
                while (LayoutLoadActive)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
            }
            var todos = ProjectManager.getInstance().CurrentProject.ToDos;
            if (todos?.NotEmpty() == true)
            {
                // The prompt only appears when at least one task in the migration category is not
                // done.
                if (todos.Any(c => c.Category == ProjectToDo.MIGRATION_CATEGORY && !c.Done))
                {
                    DialogResult? erg = null;
                    // The message box is created through Invoke on the main form, and erg is then
                    // polled until the result has been stored.
                    MainFormWindow.Invoke(new Action(() => erg = MessageBox.Show(MainFormWindow, T._("This Project has been migrated from a previous version. There are open Tasks to do. Do you want to open the Project ToDo's Window to see the Tasks?"), T._("Open Tasks?"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)));
                    while (erg == null)
                        Thread.Sleep(10);
                    if (erg == DialogResult.Yes)
                    {
                        // Only the first registered ProjectToDos window is shown; if none exists,
                        // answering Yes does nothing.
                        var w = GuiWindows.OfType<ProjectToDos>().FirstOrDefault();
                        if (w != null)
                            ShowWindow(w);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the local file into a temporary resource in blocks of FileHandleBlocksize,
        /// reporting the byte count through the context, then runs loadProject with the temporary
        /// name on the thread pool.
        /// </summary>
        private async Task<bool> loadProjectInKernel_Async(ProjectIOContext context)
        {
            if (context == null || context.Filename == null)
                return false;
            var filename = context.Filename;
            if (File.Exists(filename))
            {
                ProjectIO = true;
                // The kernel receives this temporary resource name, not the local path.
                string tmpFile = ResourceManager.getInstance().getTempResourceFilename();
                context.Message = T._("Sending project to Kernel...");
                using (var fs = File.OpenRead(filename))
                {
                    using (Stream os = new ResourceHandleStream(
                        ResourceManager.getInstance(),
                        new LumosResourceMetadata(tmpFile, ELumosResourceType.AUTO), EResourceType.TEMP, EResourceAccess.CREATE))
                        await fs.CopyStreamAsync(os, ResourceManager.getInstance().FileHandleBlocksize, (read) => context.BytesWritten = read);
                }
                // Clearing the message and setting BytesWritten to -1 marks the end of the
                // transfer phase for the progress callback.
                context.Message = null;
                context.BytesWritten = -1;
                try
                {
                    ISessionFacade sess = ConnectionManager.getInstance().GuiSession;
                    var cnp = sess.getCommandInstance("Kernel", "loadProject");

                    // NotConnectedException is swallowed so execution falls through to return
                    // false, while a ProjectLoadException is rethrown unchanged for the caller's
                    // error screen.
                    return await Task.Run(() => (bool)(cnp.execute(sess.Name, tmpFile)));


                }
                catch (NotConnectedException)
                {
                }
                catch (ProjectLoadException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Error when loading Project: {0}", e, e.Message);
                    throw;
                }
                finally
                {
                    // ProjectIO is reset here whether the kernel command succeeds or throws.
                    ProjectIO = false;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike creating or loading, closing asks about saving whenever a project is loaded,
        /// dirty or not, and returns silently when none is loaded.
        /// </summary>
        private async void closeProjectInKernel_Click()
        {
            if (!ConnectionManager.getInstance().Connected)
            {
                MessageBox.Show(T._("You have to be connected to close a project."), T._("Not connected"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (ProjectManager.getInstance().IsProjectLoaded)
            {
                var res = askSaveProject(T._("Do you want to save the project before closing?"));
                if (res == DialogResult.Cancel)
                    return;
                if (res == DialogResult.Yes && !saveProjectAsInKernel_Click())
                    return;
            }
            else
                return;
            // The method is async void, so failures are caught here and shown to the user.
            try
            {
                var erg = await closeProjectInKernel_Async();
                log.Debug("Closed Project. Erg: {0}.", erg);
            }
            catch (Exception e)
            {
                log.Warn("Couldn't close project in kernel: {0}", e, e.Message);
                MessageBox.Show(T._("Error while closing project."), T._("Close error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Wraps the close so it never throws and returns false on any failure, which lets callers
        /// start it without awaiting.
        /// </summary>
        private async Task<bool> tryCloseProjectInKernel_Async()
        {
            try
            {
                return await closeProjectInKernel_Async();
            }
            catch (Exception e)
            {
                log.Warn("Couldn't close project in kernel: {0}", e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The session's local filename is cleared before the command runs, so it stays cleared
        /// even when closeProject fails; a missing connection returns false.
        /// </summary>
        private async Task<bool> closeProjectInKernel_Async()
        {
            try
            {
                ISessionFacade sess = ConnectionManager.getInstance().GuiSession;
                sess.LocalProjectFilename = null;
                var cnp = sess.getCommandInstance("Kernel", "closeProject");
                await Task.Run(() => cnp.execute(sess.Name));
                return true;
            }
            catch (NotConnectedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the save succeeded; callers treat false as a reason to abort
        /// closing or replacing the current project.
        /// </summary>
        private bool saveProjectAsInKernel_Click()
        {
            if (!ConnectionManager.getInstance().Connected)
            {
                MessageBox.Show(T._("You have to be connected to save a project."), T._("Not connected"), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return false;
            }
            if (!ProjectManager.getInstance().IsProjectLoaded)
            {
                MessageBox.Show(T._("No project loaded."), T._("No project loaded."), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return false;
            }

            var sess = ConnectionManager.getInstance().GuiSession;

            var dlgg = new SaveFileDialog();
            dlgg.RestoreDirectory = true;
            dlgg.AddExtension = true;
            dlgg.Filter = T._("Project ZIP files (*.zip)|*.zip");
            dlgg.Title = T._("Save project");
            dlgg.DefaultExt = ".zip";
            dlgg.OverwritePrompt = true;
            var dlg = dlgg;
            // The dialog starts in the folder of the last known project file when the session has
            // one.
            if (!String.IsNullOrWhiteSpace(sess.LocalProjectFilename))
                dlg.InitialDirectory = Path.GetDirectoryName(sess.LocalProjectFilename);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                var context = new ProjectIOContext(dlg.FileName);
                context.Message = "";
                var task = saveProjectInKernel_Async(context);


                using (var wt = new WaitScreen(T._("Saving project, please wait..."), task, 200, true) { Picture = "Compress.gif" })
                {
                    // The save reports only a message (bytes saved so far), so the bar stays a marquee.
                    wt.Wait("ProjectManager", "ProjectSaveStatus", (out int? v, out string h) => { v = null; h = context.Message; });
                }
                try
                {
                    // A false result is turned into an exception below so a single catch reports
                    // both failures and faults through MapExceptionToErrorString.
                    bool erg = task.Result;
                    if (erg)
                    {
                        // On success the new path replaces the session's filename, the
                        // last-project setting, the recent list entry and the window title.
                        sess.LocalProjectFilename = context.Filename;
                        SettingsManager.getInstance().setUnregisteredGuiSetting("Project.LAST_PROJECT_FILENAME", context.Filename);
                        addRecentlyUsed(context.Filename);
                        assignFileName(context.Filename);
                        sess.WriteMessageToConsole(string.Format("Saved Project to GUI {0}, Path {1}", sess.Name, context.Filename));
                    }
                    else
                    {
                        var msg = string.Format("Failed to save Project to GUI {0}, Path {1}", sess.Name, context.Filename);
                        sess.WriteMessageToConsole(msg);
                        // Thrown so that the catch below shows the same error dialog as for a
                        // faulted task.
                        throw  new Exception(msg);
                    }
                    return erg;
                }
                catch (Exception e)
                {
                    MessageBox.Show(MapExceptionToErrorString(e), T._("Save error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return false;
        }

    }
}
