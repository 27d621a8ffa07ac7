/*
 * Manages the scene list windows as one process-wide instance: a main window whose scene list can
 * be swapped, plus extra windows each bound to one scene list. All tracked windows live in
 * _created, a set most methods lock before changing it. Registering or creating a window sets
 * Dirty, and project load and save clear it when their context asks. A close request on a visible
 * window is cancelled and turned into a hide, so real disposal only happens when a window is
 * replaced, its scene list is deleted, or the project closes. UI work is marshalled with Invoke,
 * and the menu actions list the session's scene lists so they can be opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Tools;
using I18n = LumosLIB.Tools.I18n;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.SceneList;
using Point = System.Drawing.Point;
using Keys = System.Windows.Forms.Keys;

namespace Lumos.GUI.Windows.SceneList
{
  public class SceneListWindowManager : AbstractManagerAndService, IGuiProjectManager, IActionProvider
  {
    #region Static Property

    /// <summary>
    /// Created eagerly; with the constructor private, getInstance is the only way to reach it.
    /// </summary>
    private static readonly SceneListWindowManager _instance = new SceneListWindowManager();

    public static SceneListWindowManager getInstance()
    {
      return _instance;
    }

    #endregion Static Property

    /// <summary>
    /// The main window, set by registerView and loadProject and cleared by closeProject; it may be
    /// null between those calls.
    /// </summary>
    private SceneListView2 _main;
    /// <summary>
    /// Holds every tracked window including the main one; findView skips the main one.
    /// </summary>
    private readonly HashSet<SceneListView2> _created = new HashSet<SceneListView2>();
    /// <summary>
    /// Kept as fields so the very same delegate instances can be unsubscribed in
    /// _sceneListWindowDisposed.
    /// </summary>
    private readonly FormClosingEventHandler _closing;
    private readonly EventHandler _disposed;

    private SceneListWindowManager()
    {
      _closing = _sceneListWindowClosing;
      _disposed = _sceneListWindowDisposed;
    }

    private void _sceneListWindowClosing(object sender, FormClosingEventArgs e)
    {
      var v = sender as SceneListView2;
      // Only a window that is not hidden and has a handle is kept alive; in any other case the
      // close goes ahead.
      if (v != null && !v.IsHidden && v.IsHandleCreated)
      {
        e.Cancel = true;
        hideView(v);
      }
    }

    private void _sceneListWindowDisposed(object sender, EventArgs e)
    {
      var v = sender as SceneListView2;
      if (v == null)
        return;
      lock (_created)
      {
        // Dirty is only set if the window was still tracked, so a window that removeView already
        // dropped does not mark the project dirty again.
        if (_created.Remove(v))
          Dirty = true;
      }
      // Unhooks both handlers so the manager keeps no subscriptions on a disposed view.
      v.Disposed -= _disposed;
      v.FormClosing -= _closing;
    }

    public void registerView(SceneListView2 view)
    {
      // A non-main view must name its scene list; only the main view may have a null ID.
      if (view.SceneListID == null && !view.IsMain)
        throw new ArgumentException("view");

      view.FormClosing += _closing;
      view.Disposed += _disposed;
      if (ConnectionManager.getInstance().Connected)
      {
        var session = ConnectionManager.getInstance().GuiSession;
        view.SceneList = session.GetSceneListByID(view.SceneListID);
      }

      lock (_created)
      {
        if (view.IsMain)
          _main = view;

        // An older window in the same role is detached, untracked and disposed so the new view
        // replaces it. That role is the main window for a main view, or the non-main window of the
        // same scene list otherwise.
        SceneListView2 v = null;
        if (view.IsMain)
          v = _created.FirstOrDefault(c => c.IsMain);
        else
          v = findView(view.SceneListID);

        if (v != null)
        {
          assignSceneList(v, null);
          removeView(v);
          disposeView(v);
        }

        // Added after any older window for the same role has been replaced.
        _created.Add(view);
      }
      Dirty = true;
    }

    private void removeView(SceneListView2 view)
    {
      if (view == null)
        return;
      lock (_created)
      {
        _created.Remove(view);
      }
    }

    private void hideView(SceneListView2 view)
    {
      // Returns early for null, handle-less or already hidden views, so repeated calls do nothing.
      if (!(view != null && view.IsHandleCreated) || view.IsHidden)
        return;
      Action action = () =>
        {
          try
          {
            view.Hide();
          }
          catch (Exception ex)
          {
            log.Warn("Exception when hiding View in Dispose: {0}", ex, ex.Message);
          }
        };
      // Controls must be used on their own UI thread, so from another thread the hide runs through
      // Invoke.
      if (view.InvokeRequired)
        view.Invoke(action);
      else
        action();
    }

    private void closeView(SceneListView2 view)
    {
      if (view == null)
        return;
      assignSceneList(view, null);
      // The main window is only hidden and stays tracked for reuse; any other window is untracked
      // and disposed.
      if (view.IsMain)
      {
        hideView(view);
      }
      else
      {
        removeView(view);
        disposeView(view);
      }
    }

    private void disposeView(SceneListView2 view)
    {
      if (view == null)
        return;
      hideView(view);
      // Close and Dispose are wrapped separately, so a failing Close still lets Dispose run;
      // failures are only logged.
      Action action = () =>
        {
          try
          {
            view.Close();
          }
          catch (Exception ex)
          {
            log.Warn("Exception when closing View in Dispose: {0}", ex, ex.Message);
          }
          try
          {
            view.Dispose();
          }
          catch (Exception ex)
          {
            log.Warn("Exception when disposing View in Dispose: {0}", ex, ex.Message);
          }
        };
      if (view.InvokeRequired)
        view.Invoke(action);
      else
        action();
    }

    private SceneListView2 getViewOrCreateNew(ISceneListFacade sceneList)
    {
      if (sceneList == null)
        return null;

      lock (_created)
      {
        // Reuses the tracked non-main window for this scene list if there is one; otherwise
        // creates one with a random GUID as window ID.
        var v = findView(sceneList.ID);
        if (v != null)
        {
          return v;
        }

        var view = createNewView(Guid.NewGuid().ToString(), sceneList.ID, false);
        assignSceneList(view, sceneList);
        return view;
      }
    }

    private SceneListView2 findView(string sceneListId)
    {
      return _created.Where(c => Equals(c.SceneListID, sceneListId)).FirstOrDefault(c => !c.IsMain);
    }

    private SceneListView2 createNewView(string windowId, string sceneListId, bool isMain)
    {
      // Re-enters itself on the main form's thread, so the view is built and added to _created
      // there while the caller waits for the result.
      if (WindowManager.getInstance().MainFormWindow.InvokeRequired)
        return (SceneListView2)WindowManager.getInstance().MainFormWindow.Invoke(new Func<string, string, bool, SceneListView2>(createNewView),
          windowId, sceneListId, isMain);

      var v = new SceneListView2(windowId, sceneListId, isMain);
      v.FormClosing += _closing;
      v.Disposed += _disposed;
      _created.Add(v);
      Dirty = true;
      return v;
    }

    private void openWindow(BaseWindow.BaseWindow w)
    {
      if (w == null)
        return;
      var mgr = WindowManager.getInstance();
      if (mgr.MainFormWindow.InvokeRequired)
        mgr.MainFormWindow.Invoke(
          new Action<BaseWindow.BaseWindow>(mgr.ShowWindow),
          w);
      else
        WindowManager.getInstance().ShowWindow(w);
    }

    private void openInMain(ISceneListFacade sceneList)
    {
      // If _main is null, assignSceneList does nothing and openWindow ignores the null window, so
      // nothing opens.
      assignSceneList(_main, sceneList);
      openWindow(_main);
    }

    private SceneListView2 openInNew(ISceneListFacade sceneList)
    {
      var v = getViewOrCreateNew(sceneList);
      if (v != null)
        openWindow(v);
      return v;
    }

    private void assignSceneList(SceneListView2 view, ISceneListFacade sceneList)
    {
      if (view == null)
        return;
      // Invoke re-runs this method on the view's thread with the same arguments.
      if (view.InvokeRequired)
        view.Invoke(new Action<SceneListView2, ISceneListFacade>(assignSceneList), view, sceneList);
      else
        view.SceneList = sceneList;
    }

    public event EventHandler<EventArgs> ActionsChanged;

    #region IManager

    void IManager.initialize()
    {
      GuiActionManager.getInstance().registerActionProvider(this);
      initializeManager();
    }

    void IManager.shutdown()
    {
      shutdownManager();
    }

    ReadOnlyCollection<Type> IManager.ManagerDependencies
    {
      get
      {
        List<Type> deps = new List<Type>();
        deps.Add(typeof(SettingsManager));
        deps.Add(typeof(ResourceManager));
        deps.Add(typeof(GuiActionManager));
        return deps.AsReadOnly();
      }
    }

    bool IManager.IsInitialized
    {
      get { return base.IsInitialized; }
    }

    #endregion IManager

    private void _sessionSceneListChanged(object sender, ScenelistChangedEventArgs e)
    {
      // Only Create and Delete are handled; other change types are ignored.
      switch (e.Type)
      {
        case ScenelistChangedMessage.EChangeType.Create:
          RefreshMenuOnSceneListCreatedOrDeleted();
          break;

        case ScenelistChangedMessage.EChangeType.Delete:
          // The deleted list's own window is disposed, while the main window keeps running with no
          // scene list.
          closeView(findView(e.ID));
          if (_main != null && Equals(e.ID, _main.SceneListID))
          {
            assignSceneList(_main, null);
          }
          RefreshMenuOnSceneListCreatedOrDeleted();
          break;
      }
    }

    /// <summary>
    /// Set when a window is registered or created, or when a tracked window is disposed; cleared
    /// only by loadProject and saveProject when context.ResetDirty is true.
    /// </summary>
    public bool Dirty { get; private set; }

    #region IGuiProjectManager

    void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
    {
      var session = ConnectionManager.getInstance().GuiSession;
      session.SceneListChanged += _sessionSceneListChanged;
      // A project that is already loaded is set up at once, so the main window exists without
      // waiting for a later load.
      if (ProjectManager.getInstance().IsProjectLoaded)
        ((IGuiProjectManager)this).loadProject(context);
    }

    void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
    {
      var session = ConnectionManager.getInstance().GuiSession;
      // The session may already be gone while the connection closes, so unsubscribing is guarded.
      if (session != null)
        session.SceneListChanged -= _sessionSceneListChanged;
      ((IGuiProjectManager)this).closeProject(context);
    }

    void IGuiProjectManager.loadProject(LumosGUIIOContext context)
    {
      ((IGuiProjectManager)this).closeProject(context);

      lock (_created)
      {
        // closeProject has just emptied _created, so this normally creates a fresh main window
        // with a null scene list ID.
        var v = _created.SingleOrDefault(c => c.IsMain);
        if (v == null)
          v = createNewView(Guid.NewGuid().ToString(), null, true);
        _main = v;
      }

      if (context.ResetDirty)
        Dirty = false;
    }

    void IGuiProjectManager.closeProject(LumosGUIIOContext context)
    {
      _main = null;
      // Loops over a copy because removeView and disposal change _created during the loop; Clear
      // then drops anything left.
      foreach (var v in _created.ToList())
      {
        assignSceneList(v, null);
        removeView(v);
        disposeView(v);
      }
      _created.Clear();
    }
    void IGuiProjectManager.saveProject(LumosGUIIOContext context)
    {
      if (context.ResetDirty)
        Dirty = false;
    }

    #endregion IGuiProjectManager

    /// <summary>
    /// The menus list every scene list, so a creation or deletion refreshes both the main menu and
    /// the strip container.
    /// </summary>
    private void RefreshMenuOnSceneListCreatedOrDeleted()
    {
      OnActionsChanged();
      GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.UPDATE_DISPLAY);
      GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.UPDATE_DISPLAY);
    }

    public string CreateScenelist()
    {
      try
      {
        var session = ConnectionManager.getInstance().GuiSession;
        var cmd = session.getCommandInstance("Kernel", "createScenelist");
        // Returns the command result as a string; a NotConnectedException is swallowed and gives
        // null.
        return (string)cmd.execute();
      }
      catch (NotConnectedException)
      {
      }
      return null;
    }

    public ISceneListFacade GetMainSceneList()
    {
      return _main != null ? _main.SceneList : null;
    }

    public void openSceneList(ISceneListFacade sceneList)
    {
      openSceneList(sceneList, false);
    }

    public void openSceneList(string sceneListId)
    {
      openSceneList(sceneListId, false);
    }

    public void openSceneList(string sceneListId, bool newWindow)
    {
      // A null or empty ID, a missing connection or an unknown ID all return quietly without
      // opening anything.
      if (string.IsNullOrEmpty(sceneListId))
        return;
      if (!ConnectionManager.getInstance().Connected)
        return;
      try
      {
        var session = ConnectionManager.getInstance().GuiSession;
        var sceneList = session.GetSceneListByID(sceneListId);
        if (sceneList == null)
          return;
        openSceneList(sceneList, newWindow);
      }
      catch (NotConnectedException)
      {
      }
    }

    public void openSceneList(ISceneListFacade sceneList, bool newWindow)
    {
      if (sceneList == null)
        return;
      if (newWindow)
        openInNew(sceneList);
      else
        openInMain(sceneList);
    }

    #region MenuActions

    string IActionProvider.ID
    {
      get { return "SceneListWindowManager"; }
    }

    ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions
    {
      get { return null; }
    }

    ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions
    {
      get { return null; }
    }

    public bool GetMenuActions(ActionItemMetadata parent)
    {
      if (ConnectionManager.getInstance().Connected)
      {
        int i = 0;
        // Sorted by name with CompareTools.StringComparer; i gives each entry its display order.
        foreach (var sceneList in ConnectionManager.getInstance().GuiSession.SceneLists.OrderBy(c => c.Name, CompareTools.StringComparer))
        {
          // A per-iteration copy gives each DisplayNameFunction lambda its own scene list, whose
          // Name is read whenever the entry is displayed.
          var tmpsl = sceneList;
          var norm = new ActionItemMetadata("ActShowSceneList/" + sceneList.ID,
                                            ((IActionProvider)this).ID,
                                            null,
                                            KnownIcons.SCENELIST,
                                            EActionItemDisplayType.MENU,
                                            i++,
                                            "01_SceneLists",
                                            parent,
                                            ShowSceneList_Action);
          norm.Tag = sceneList.ID;
          norm.DisplayNameFunction = () => tmpsl.Name;
          parent.AddSubAction(norm);
        }

        var add = new ActionItemMetadata("ActAddSceneList", ((IActionProvider)this).ID, I18n.T._("Add Cuelist"),
                                         KnownIcons.ADD,
                                         EActionItemDisplayType.MENU,
                                         i++,
                                         "02_Management",
                                         parent,
                                         CreateScenelist_Click);
        parent.AddSubAction(add);

        // i counts the scene list entries plus the Add entry, so this is true whenever connected;
        // with two scene lists i ends at 3.
        return i > 0;
      }
      return false;
    }

    private void ShowSceneList_Action(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
    {
      // Acts only on left-button release; when Shift alone is held, the scene list opens in its
      // own window instead of the main one.
      if (!down && buttons == EMouseButtons.Left)
      {
        if (meta.Tag is string)
        {
          if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift)
          {
            getInstance().openSceneList((string)meta.Tag, true);
          }
          else
          {
            getInstance().openSceneList((string)meta.Tag);
          }
        }
      }
    }

    private void CreateScenelist_Click()
    {
      CreateScenelist();
    }

    void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
    {
    }

    #endregion MenuActions

    private void OnActionsChanged()
    {
      if (ActionsChanged != null)
        ActionsChanged(this, EventArgs.Empty);
    }
  }
}
