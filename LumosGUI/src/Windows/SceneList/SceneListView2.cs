using System;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.Programmer;
using LumosLIB.GUI.Windows;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Tools.I18n;
using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI.Windows.SceneList
{
  /// <summary>
  /// The cue list window: a tool strip to run the list and to store the programmer into it, over
  /// the cue grid (SceneListEditor2). The SceneListWindowManager makes one main window, which
  /// shows whatever list is opened in it, and one window per list opened in a window of its own.
  /// </summary>
  public class SceneListView2 : ToolWindow
  {
    private readonly string _windowId;
    private readonly string _sceneListId;
    private readonly SceneListEditor2 _editor;
    private readonly ToolStrip _strip;
    private ISceneListFacade _sceneList;

    /// <summary>
    /// Rebuilds a window from a layout: the persist string holds the window ID and, for a
    /// window of its own, the list ID ("windowId" for the main window, "windowId#listId"
    /// otherwise). The window registers itself with the SceneListWindowManager.
    /// </summary>
    public SceneListView2(string param)
      : this(param.Split('#')[0], param.Contains("#") ? param.Substring(param.IndexOf('#') + 1) : null, !param.Contains("#"))
    {
      SceneListWindowManager.getInstance().registerView(this);
    }

    public SceneListView2(string windowId, string sceneListId, bool isMain)
    {
      _windowId = windowId;
      _sceneListId = sceneListId;
      IsMain = isMain;
      MenuIconKey = KnownIcons.SCENELIST;
      DockAreas = DockAreas.Document | DockAreas.Float | DockAreas.DockBottom | DockAreas.DockTop | DockAreas.DockLeft | DockAreas.DockRight;

      // The window has its handle from the start (BaseWindow): laid out at its first, narrow size,
      // the strip kept its items wrapped under Mono once widened (Store and the rest out of reach).
      SuspendLayout();
      _editor = new SceneListEditor2 { Dock = DockStyle.Fill };
      _editor.KeyUp += editor_KeyUp;
      _strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
      addButton(T._("Go"), (s, e) => SceneList.go());
      addButton(T._("Back"), (s, e) => SceneList.goBack());
      addButton(T._("Pause"), (s, e) => SceneList.pause());
      addButton(T._("Stop"), (s, e) => SceneList.stop());
      addButton(T._("Go to"), (s, e) => { if (_editor.PasteSceneIndex >= 0) SceneList.goTo(_editor.PasteSceneIndex); });
      addButton(T._("Load"), (s, e) => { if (_editor.PasteSceneIndex >= 0) SceneList.load(_editor.PasteSceneIndex); });
      _strip.Items.Add(new ToolStripSeparator());
      var store = new ToolStripDropDownButton(T._("Store"));
      addItem(store, T._("Insert from Programmer"), (i, p) => SceneList.insertProgrammerSceneAt(i, p));
      addItem(store, T._("Replace with Programmer"), (i, p) => SceneList.replaceWithProgrammerSceneAt(i, p));
      addItem(store, T._("Merge Programmer"), (i, p) => SceneList.mergeProgrammerSceneAt(i, p));
      addItem(store, T._("Append Programmer"), (i, p) => SceneList.appendProgrammerSceneAt(i, p));
      addItem(store, T._("Subtract Programmer"), (i, p) => SceneList.subtractProgrammerSceneAt(i, p));
      store.DropDownItems.Add(T._("Add Sum Scene"), null, (s, e) => { if (SceneList != null) SceneList.addSumScene(); });
      store.DropDownItems.Add(T._("Add PSum Scene"), null, (s, e) => { if (SceneList != null) SceneList.addPSumScene(); });
      _strip.Items.Add(store);
      addButton(T._("Delete"), (s, e) => _editor.DeleteSelected());
      addButton(T._("Renumber"), (s, e) => SceneList.reassignSceneNumbers());
      addButton(T._("Undo"), (s, e) => _editor.Undo());
      addButton(T._("Redo"), (s, e) => _editor.Redo());

      Controls.Add(_editor);
      Controls.Add(_strip);
      ResumeLayout(false);
      refreshTitle();
    }

    public bool IsMain { get; private set; }

    /// <summary>
    /// The ID of the list shown: for the main window the list it shows now (null if none),
    /// for any other window the list it was made for.
    /// </summary>
    public string SceneListID
    {
      get
      {
        if (IsMain)
          return _sceneList == null ? null : _sceneList.ID;
        return _sceneListId;
      }
    }

    public ISceneListFacade SceneList
    {
      get { return _sceneList; }
      set
      {
        if (_sceneList != null)
          _sceneList.NameChanged -= sceneList_NameChanged;
        _sceneList = value;
        if (_sceneList != null)
          _sceneList.NameChanged += sceneList_NameChanged;
        _editor.SceneList = value;
        _strip.Enabled = value != null;
        refreshTitle();
      }
    }

    protected override string WindowContentID
    {
      get { return IsMain ? _windowId : _windowId + "#" + _sceneListId; }
    }

    public override EMenuGroups MenuGroup
    {
      get { return EMenuGroups.Programming; }
    }

    public override void connectionClosing()
    {
      base.connectionClosing();
      SceneList = null;
    }

    private void sceneList_NameChanged(object sender, string name)
    {
      if (InvokeRequired)
        BeginInvoke(new Action(refreshTitle));
      else
        refreshTitle();
    }

    private void refreshTitle()
    {
      string title = _sceneList == null ? T._("Cuelist") : T._("Cuelist") + " - " + _sceneList.Name;
      Text = TabText = title;
    }

    private void addButton(string text, EventHandler click)
    {
      _strip.Items.Add(new ToolStripButton(text, null, (s, e) =>
      {
        if (SceneList != null && ConnectionManager.getInstance().Connected)
          click(s, e);
      }));
    }

    /// <summary>
    /// A store entry acts at the first selected cue (at the end of the list if none is
    /// selected), with the programmer filter chosen in the filter dialog (Shift skips it).
    /// </summary>
    private void addItem(ToolStripDropDownButton parent, string text, Action<int, ProgrammerFilterPredicate> store)
    {
      parent.DropDownItems.Add(text, null, (s, e) =>
      {
        if (SceneList == null || !ConnectionManager.getInstance().Connected)
          return;
        int index = _editor.PasteSceneIndex;
        if (index < 0)
          index = SceneList.GUIScenes.Count;
        ProgrammerFilterPredicate p = null;
        if ((ModifierKeys & Keys.Shift) == Keys.Shift || ProgrammerFilter.ShowFilter(out p))
          store(index, p);
      });
    }

    private void editor_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Delete && SceneList != null)
        _editor.DeleteSelected();
    }
  }
}
