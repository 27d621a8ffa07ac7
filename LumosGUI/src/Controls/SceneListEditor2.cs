/*
 * Shows a scene list as an editable grid, one row per scene, and keeps it in step with the list's
 * events. Assigning SceneList unhooks the previous list, subscribes six handlers and rebuilds
 * every row. Add, remove and move events are marshalled to the UI thread with Invoke. Fade and
 * scene-change events are only recorded, in a concurrent queue and a nullable index; a 50 ms
 * WinForms timer applies them later while the grid is suspended. The nested grid adds undo and
 * redo stacks of cell values, row reordering by dragging the row header, and a suspend flag that
 * skips painting. Most grid access is wrapped in lock (_grid).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.Scene.Fanning;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Facade.Scene.Trigger;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Theme;
using LumosControls.Controls.ToolStrip;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;
using Skybound.VisualTips;

namespace Lumos.GUI.Controls {
    /// <summary>
    /// Signature shared by SceneDoubleClicked and SceneSelected; the args carry a grid row index,
    /// which is -1 from SelectedSceneIndex when not exactly one row is selected.
    /// </summary>
    public delegate void SceneSelectionEventHandler(object sender, SceneEventArgs e);


    /// <summary>
    /// Grid editor for one ISceneListFacade at a time; the list reference lives in _sceneList and
    /// is swapped only through the SceneList property.
    /// </summary>
    public class SceneListEditor2 : UserControl {

        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(SceneListEditor2));

        /// <summary>
        /// Raised by OnSceneDoubleClicked when a double click lands on the row header or column 0
        /// (the progress column) of a valid row.
        /// </summary>
        public event SceneSelectionEventHandler SceneDoubleClicked;

        /// <summary>
        /// Raised on every grid selection change, with SelectedSceneIndex as the row index, so it
        /// carries -1 for multi-row or cell selections.
        /// </summary>
        public event SceneSelectionEventHandler SceneSelected;

        /// <summary>
        /// Is Raised,when StrgZ or StrgY is pressed
        /// </summary>
        public event EventHandler<UndoRedoEventArgs> UndoRedoChanged;

        /// <summary>
        /// Index last applied by sceneChanged; a repeat of the same index is skipped unless forced.
        /// It is set back to -1 when the list stops or is closed, so the next change is never
        /// mistaken for a repeat.
        /// </summary>
        private int _lastSceneIndex = -1;

        /// <summary>
        /// Written only by loadSceneList and cleared by closeSceneList; null means no list is shown
        /// and no handlers are attached.
        /// </summary>
        private ISceneListFacade _sceneList;

        /// <summary>
        /// Tooltip wurde durch Fehler gesetzt
        /// </summary>
        private bool toolTipSetByError = false;

        /// <summary>
        /// Instance counter; each constructor takes the current value for its own id and then
        /// increments it, so the first editor reports 0 in ToString.
        /// </summary>
        private static int editorId = 0;
        private readonly int id;

        /// <summary>
        /// Holds the cell type and value captured by Ctrl+C; Ctrl+V pastes only into cells whose
        /// runtime type equals that captured type.
        /// </summary>
        private DataGridCopyBuffer _copyBuffer;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Columns must exist before TranslateForm sets their texts, which is why
        /// InitializeComponent runs first; the handlers wired below depend on the same columns.
        /// </summary>
        public SceneListEditor2() {
            id = editorId++;
            InitializeComponent();
            TranslateForm();

            // Fill replaces the None mode set in InitializeComponent; header height stays fixed
            // here and is switched to AutoSize only in OnLoad.
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            // Hands the grid the same detail builder the validation tooltips use, so normal cell
            // tooltips show the same trigger examples and fanning hints.
            _grid.GetTooltipDetails = GetTooltipDetails;

            // 50 ms means queued progress and scene changes reach the grid at most about 20 times
            // a second, however fast the list raises fade events.
            sceneStatusUpdateTimer.Interval = 50;
            sceneStatusUpdateTimer.Tick += sceneStatusUpdateTimer_Tick;
            sceneStatusUpdateTimer.Enabled = true;

            // The Disposed handler unhooks the list events so the list no longer calls into a dead
            // control.
            Disposed += SceneListEditor2_Disposed;

            // Grid lines drawn in the background colour become invisible; selected cells keep
            // black text on white instead of the default highlight colours.
            _grid.GridColor = _grid.BackgroundColor;
            _grid.DefaultCellStyle.SelectionBackColor = Color.White;
            _grid.DefaultCellStyle.SelectionForeColor = Color.Black;

            _grid.SelectionChanged += OnSelectionChanged;
            _grid.CellValidating += OnCellValidation;
            _grid.CellValueChanged += OnCellValueChanged;
            _grid.CellMouseLeave += OnCellMouseLeave;
            _grid.SceneMoved += OnSceneMoved;
            _grid.ColumnHeaderMouseClick += _grid_ColumnHeaderMouseClick;
            _grid.RowHeaderMouseClick += _grid_RowHeaderMouseClick;
            _grid.KeyUp += grid_KeyUp;
            _grid.UndoRedoChanged += OnGridUndoRedoChanged;

            // Pumps pending messages and then creates the control at once, rather than on first
            // display.
            Application.DoEvents();
            CreateControl();
        }

        /// <summary>
        /// Header height can only auto-size once the control is loaded; until then the constructor
        /// keeps it fixed.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            _grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        /// <summary>
        /// A right click on any column header opens the column menu at the mouse position, if a
        /// menu was assigned.
        /// </summary>
        private void _grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button == MouseButtons.Right && _columnHeaderContextMenuStrip != null)
                _columnHeaderContextMenuStrip.Show(_grid, _grid.PointToClient(MousePosition));
        }

        private void _grid_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            // The row menu opens only when at most one row is selected; with several rows selected
            // a right click on the header does nothing here.
            if (e.Button == MouseButtons.Right && _rowHeaderContextMenuStrip != null && !(_grid.SelectedRows.Count > 1))
                _rowHeaderContextMenuStrip.Show(_grid, _grid.PointToClient(MousePosition));
        }

        private ContextMenuStrip _columnHeaderContextMenuStrip;

        /// <summary>
        /// Menu used by FillColumnHeaderContextMenuStrip and the column visibility wrappers; it
        /// must be assigned before those run, or they return early.
        /// </summary>
        public ContextMenuStrip ColumnHeaderContextMenuStrip {
            get { return _columnHeaderContextMenuStrip; }
            set {
                _columnHeaderContextMenuStrip = value;
            }
        }

        /// <summary>
        /// Appends one item per grid column, so calling it twice adds every column again. Call it
        /// before a scene list is assigned, because LoadColumnHeaderContextMenu binds only items
        /// that already exist.
        /// </summary>
        public void FillColumnHeaderContextMenuStrip()
        {
            if (ColumnHeaderContextMenuStrip == null)
                return;

            foreach (DataGridViewColumn column in _grid.Columns.OfType<DataGridViewColumn>()) {
                LumosToolStripMenuItem lumosmenu = new LumosToolStripMenuItem(column.HeaderText);
                // Drops the leading character of the column name, e.g. "cFade" becomes "Fade";
                // that name later builds the visibility parameter ID and finds the column again
                // with EndsWith.
                lumosmenu.Name = column.Name.Remove(0, 1);
                ColumnHeaderContextMenuStrip.Items.Add(lumosmenu);
            }
        }


        private ContextMenuStrip _rowHeaderContextMenuStrip;

        /// <summary>
        /// Menu shown for right clicks on a row header, subject to the single-row check in
        /// _grid_RowHeaderMouseClick.
        /// </summary>
        public ContextMenuStrip RowHeaderContextMenuStrip {
            get { return _rowHeaderContextMenuStrip; }
            set {
                _rowHeaderContextMenuStrip = value;
            }
        }


        /// <summary>
        /// Baut direkt die angepassten DataGridViewColumns und SceneRow für die gewählte SceneList.
        /// </summary>		
        public ISceneListFacade SceneList {
            // Returns the list set last, or null after closeSceneList.
            get {
                return _sceneList;
            }
            // Every assignment rebuilds the whole grid, even for the same instance; assigning null
            // leaves an empty grid with no subscriptions.
            set {
                loadSceneList(value);
            }
        }

        /// <summary>
        /// Called from Dispose: unhooks the list and stops the status timer for good.
        /// </summary>
        private void DisposeScenelist() {
            closeSceneList();
            sceneStatusUpdateTimer.Dispose();
        }

        /// <summary>
        /// Rows in the grid, which can differ from the list's scene count while change events are
        /// still pending.
        /// </summary>
        private int RowCount {
            get { return _grid.Rows.Count; }
        }


        /// <summary>
        /// Die selektierten Szenen
        /// </summary>
        public ReadOnlyCollection<ISceneFacade> SelectedScenes {
            get {
                // Holds the grid lock so rows cannot be added or removed by list events while the
                // selection is read.
                lock (_grid) {
                    IList<ISceneFacade> selection = SelectedScenesByRow;
                    if (selection.Count == 0 && _grid.SelectedCells.Count == 1) {
                        int rowindex = _grid.SelectedCells[0].RowIndex;
                        DataGridViewRow selectedSceneRow = _grid.Rows[rowindex];
                        if (selectedSceneRow.Tag is ISceneFacade)
                            selection.Add((ISceneFacade)selectedSceneRow.Tag);
                    }

                    return new ReadOnlyCollection<ISceneFacade>(selection);
                }
            }
        }

        /// <summary>
        /// Only rows tagged with a scene count, and they are ordered by the scene's SceneIndex, not
        /// by grid position, so callers get scenes in list order.
        /// </summary>
        private IList<ISceneFacade> SelectedScenesByRow {
            get {
                return _grid.Rows
                    .Cast<DataGridViewRow>()
                    .Where(c => c.Selected && c.Tag is ISceneFacade)
                    .Select(c => (ISceneFacade)c.Tag)
                    .OrderBy(c => c.SceneIndex).ToList();
            }
        }

        /// <summary>
        /// Null, wenn mehrere Cells/Spalten selektiert sind.
        /// </summary>
        public object SelectedContent {
            get {
                lock (_grid) {
                    if (_grid.SelectedCells.Count == 1 && _grid.SelectedCells[0].ColumnIndex > 0)
                        return _grid.SelectedCells[0].Value;
                    else
                        return null;
                }
            }
            // Writes the same value into every selected cell except those in column 0; each write
            // raises CellValueChanged and so reaches the row.
            set {
                lock (_grid) {
                    for (int i = 0; i < _grid.SelectedCells.Count; i++)
                        if (_grid.SelectedCells[i].ColumnIndex > 0)
                            _grid.SelectedCells[i].Value = value;
                }
            }
        }

        /// <summary>
        /// -1 wenn mehrere Spalten selektiert sind. Sonst Index der Content
        /// Spalte der Szene
        /// </summary>
        public int SelectedContentIndex {
            get {
                lock (_grid) {
                    if (_grid.SelectedCells.Count > 0) {
                        IEnumerable<int> cols = _grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.ColumnIndex);
                        if (cols.Same()) {
                            int colIndex = cols.First();
                            if (colIndex > 0)
                                return colIndex;
                        }
                    }

                    return -1;
                }
            }
        }

        /// <summary>
        /// -1 wenn mehrere Szenen selektiert sind.
        /// </summary>
        public int SelectedSceneIndex {
            get {
                lock (_grid) {
                    if (_grid.SelectedRows.Count == 1) {
                        int rIndex = _grid.SelectedRows[0].Index;
                        if (rIndex < RowCount)
                            return rIndex;
                    }
                    return -1;
                }
            }
        }

        /// <summary>
        /// Scene passt sich nichtmehr an, und Fahrt geht jetzt weiter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SceneList_SceneListStarted(object sender, EventArgs e) {
            ISceneListFacade sl = (ISceneListFacade)sender;
            if (IsDisposed)
                sl.SceneListStarted -= SceneList_SceneListStarted;
            else if (InvokeRequired)
                BeginInvoke(new Action<object, EventArgs>(SceneList_SceneListStarted), (object)sender, (object)e);
            else {

            }
        }

        /// <summary>
        /// When the list stops, forgets the last scene index and clears all progress, including
        /// updates still waiting in the queue.
        /// </summary>
        void SceneList_SceneListStopped(object sender, SceneListStoppedEventArgs e) {
            ISceneListFacade sl = (ISceneListFacade)sender;
            if (IsDisposed)
                sl.SceneListStopped -= SceneList_SceneListStopped;
            else if (InvokeRequired)
                BeginInvoke(new Action<object, SceneListStoppedEventArgs>(SceneList_SceneListStopped), (object)sender, (object)e);
            else {
                _lastSceneIndex = -1;
                ResetView();
            }
        }



        /// <summary>
        /// Neue Szene ist aktuell geworden. Finger weg von Szenendatenbank! (ActiveFlag von nextScene ist schon gesetzt)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SceneList_SceneChanged(object sender, SceneChangedEventArgs e)
        {
            // Runs on the caller's thread without marshalling; it only stores the index for the
            // status timer, so rapid changes collapse to the last one. E.g. 3 then 4 within one
            // tick applies only 4.
            ISceneListFacade sl = (ISceneListFacade)sender;
            if (IsDisposed)
                sl.SceneChanged -= SceneList_SceneChanged;
            else if (e.CurrentIndex >= 0)
                lock (_sceneProgressCache) {
                    _sceneChangedCache = e.CurrentIndex;
                }
        }

        /// <summary>
        /// Pending scene index for the timer; null means nothing to apply, and negative indexes
        /// never get stored.
        /// </summary>
        private int? _sceneChangedCache = null;

        /// <summary>
        /// Turns a fade event into a progress state, a number and a text, and queues it for the
        /// timer instead of touching the grid from this thread.
        /// </summary>
        void SceneList_FadeChanged(object sender, SceneFadeEventArgs e) {
            ISceneListFacade sl = (ISceneListFacade)sender;
            if (IsDisposed)
                sl.FadeChanged -= SceneList_FadeChanged;
            else {
                // Types not matched below leave the default state, value 0 and text "??".
                ESceneState state = default(ESceneState);
                double value = 0;
                String stateString = "??";


                // Load fades give a positive fraction, e.g. FadePercent 65 becomes 0.65; a missing
                // percent counts as 0.
                if (e.Type == EFadeChangeType.LOAD_FADE_065 || e.Type == EFadeChangeType.LOAD_FADE_100) {

                    state |= ESceneState.loadFade | ESceneState.loading;

                    value = (e.FadePercent ?? 0) / 100.0;
                    stateString = e.ToString();
                    // An empty or blank text turns the state into plain loadFade at 0, and the
                    // blank text is kept.
                    if (string.IsNullOrWhiteSpace(stateString)) {
                        state = ESceneState.loadFade;
                        value = 0;
                    }

                } else if (e.Type == EFadeChangeType.LOAD_FADE_100_END) {
                    state = ESceneState.loaded;
                    stateString = string.Empty;

                } else if (e.Type == EFadeChangeType.SCENE_DELAY) {
                    state = ESceneState.waitingToFade | ESceneState.delayed;
                    // The delay value is negated but not divided by 100, so PercentToWait 40 gives
                    // -40, unlike the fade fractions.
                    value = -(e.PercentToWait ?? 0);
                    stateString = e.ToString();

                } else if (e.Type == EFadeChangeType.SCENE_FADE_065) {
                    state = ESceneState.fading | ESceneState.loading;

                    // Scene fades are negative fractions, e.g. FadePercent 65 gives -0.65, which
                    // keeps them apart from load fades in the same cell.
                    value = -((e.FadePercent ?? 0) / 100.0);
                    stateString = e.ToString();
                    // A blank text falls back to waitingToFade at 0 with "??" as text.
                    if (string.IsNullOrWhiteSpace(stateString)) {
                        state = ESceneState.waitingToFade;
                        value = 0;
                        stateString = "??";
                    }
                }

                // A negative scene index means the state applies to every scene, so one entry per
                // GUIScenes index is queued.
                if (e.SceneIndex >= 0)
                    _sceneProgressCache.Enqueue(Pair.Create(e.SceneIndex, new DataGridViewSceneProgressCell.SceneProcessState(state, value, stateString)));
                else {
                    for (int i = 0; i < sl.GUIScenes.Count; i++)
                        _sceneProgressCache.Enqueue(Pair.Create(i, new DataGridViewSceneProgressCell.SceneProcessState(state, value, stateString)));
                }
            }
        }

        /// <summary>
        /// Redraws only the bypassed scene's row; indexes outside the grid are ignored.
        /// </summary>
        private void SceneList_SceneBypassed(object sender, SceneBypassedEventArgs e) {
            ISceneListFacade sl = (ISceneListFacade)sender;
            if (IsDisposed)
                sl.SceneBypassed -= SceneList_SceneBypassed;
            else if (InvokeRequired)
                BeginInvoke(new Action<object, SceneBypassedEventArgs>(SceneList_SceneBypassed), sender, e);
            else {
                lock (_grid) {
                    if (e.SceneIndex >= 0 && e.SceneIndex < RowCount)
                        ((SceneRow)_grid.Rows[e.SceneIndex]).ResetView();
                }
            }
        }

        /// <summary>
        /// Ausgelöst, wenn eine Szene hinzugefügt oder entfernt wird.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SceneList_SceneListChanged(object sender, ScenelistChangedEventArgs e) {
            ISceneListFacade sl = (ISceneListFacade)sender;
            if (IsDisposed)
                sl.SceneListChanged -= SceneList_SceneListChanged;
            else {
                switch (e.Type) {
                    case ScenelistChangedMessage.EChangeType.ADDED:
                        if (InvokeRequired)
                            Invoke(new Action<int, string>(OnSceneAdded), e.SceneIndex, e.SceneID);
                        else
                            OnSceneAdded(e.SceneIndex, e.SceneID);
                        break;
                    case ScenelistChangedMessage.EChangeType.REMOVED:
                        if (InvokeRequired)
                            Invoke(new Action<string>(OnSceneRemoved), e.SceneID);
                        else
                            OnSceneRemoved(e.SceneID);
                        break;
                    case ScenelistChangedMessage.EChangeType.MOVE:
                        if (InvokeRequired)
                            Invoke(new Action<string, int, int>(OnSceneMoved), e.SceneID, e.SourceSceneIndex, e.SceneIndex);
                        else
                            OnSceneMoved(e.SceneID, e.SourceSceneIndex ?? -1, e.SceneIndex);
                        break;
                    default:
                        log.Warn("Unhandled onScenelistChanged Event in SceneListEditor2: {0}.", e.Type);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies a new current scene, skipped when it equals the last one unless force is set.
        /// Pass suspendResume false when the caller has already suspended the grid, as the timer
        /// and loadSceneList do.
        /// </summary>
        private void sceneChanged(int index, bool force, bool suspendResume = true) {
            if (InvokeRequired)
                Invoke(new Action<int, bool, bool>(sceneChanged), index, force, suspendResume);
            else if (_lastSceneIndex != index || force) {
                lock (_grid) {
                    _lastSceneIndex = index;
                    if (suspendResume)
                        _grid.SuspendGrid();

                    if (SceneList != null) {
                        // Autoscroll runs only if the list's parameter is a boxed bool that is
                        // true; any other value, or null, leaves the scroll position alone.
                        object o = SceneList.getFacadeParameter(SceneListFacade.PARA_AUTOSCROLL);
                        if (o is bool && (bool)o) {
                            // Centres the current scene: with 10 visible rows, index 12 scrolls to
                            // row 7 and index 3 gives max(-2, 0) = 0, so near the top it never
                            // scrolls past row 0.
                            int visibleRows = _grid.DisplayedRowCount(false);
                            int offset = Math.Max(index - visibleRows / 2, 0);
                            _grid.FirstDisplayedScrollingRowIndex = offset;
                        }
                    }

                    if (suspendResume)
                        _grid.ResumeGrid();
                }
            }
        }

        /// <summary>
        /// Cache für die Szenen-Fade-Aktionen. Evtl. etwas essig - muss man mal prüfen. Es war dass
        /// Problem, dass Grid in diesen Zuständen zu viele Events bekommen hatte. Lösung war dann
        /// erstmal, die Queue einzuführen.
        /// </summary>
        private readonly ConcurrentQueue<Pair<int, DataGridViewSceneProgressCell.SceneProcessState>> _sceneProgressCache = new ConcurrentQueue<Pair<int, DataGridViewSceneProgressCell.SceneProcessState>>();

        /// <summary>
        /// A WinForms timer ticks on the UI thread, so the tick can write to the grid without
        /// Invoke.
        /// </summary>
        private readonly System.Windows.Forms.Timer sceneStatusUpdateTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Counts failed ticks and is never reset; from the fifth failure on the timer is left
        /// disabled for good.
        /// </summary>
        private int sceneStatusUpdateTimerExCounter;

        /// <summary>
        /// Applies everything the background handlers recorded since the last tick: first the
        /// pending current scene, then all queued progress states, with the grid suspended at most
        /// once.
        /// </summary>
        private void sceneStatusUpdateTimer_Tick(object sender, EventArgs args) {
            bool gridSuspended = false;
            try {
                // Turned off while working so no second tick starts before this one ends; the
                // finally block turns it back on.
                sceneStatusUpdateTimer.Enabled = false;

                int? pendingSceneIndex;
                // Takes and clears the pending index in one step under the same lock the handler
                // uses, so an index written meanwhile is kept for the next tick.
                lock (_sceneProgressCache) {
                    pendingSceneIndex = _sceneChangedCache;
                    _sceneChangedCache = null;
                }
                if (pendingSceneIndex.HasValue) {
                    gridSuspended = true;
                    _grid.SuspendGrid();
                    // Passes suspendResume false because this method owns the suspend and resumes
                    // in finally.
                    sceneChanged(pendingSceneIndex.Value, false, false);
                }

                lock (_grid) {
                    Pair<int, DataGridViewSceneProgressCell.SceneProcessState> sceneProcessState;
                    while (_sceneProgressCache.TryDequeue(out sceneProcessState)) {
                        if (!gridSuspended) {
                            gridSuspended = true;
                            _grid.SuspendGrid();
                        }

                        // Entries for rows that do not exist, e.g. after rows were removed, are
                        // dropped; the value goes into the progress column of that row.
                        if (sceneProcessState.Left < RowCount) {
                            _grid[cProgress.Index, sceneProcessState.Left].Value =
                                sceneProcessState.Right;
                        }
                    }
                }

            } catch (Exception ex) {
                log.Error("Exception in sceneStatusUpdateTimer_Tick: {0}", ex, ex.Message);
                if (++sceneStatusUpdateTimerExCounter >= 5)
                    log.Error("Already {0} Exception. Timer won't be enabled!", sceneStatusUpdateTimerExCounter.FormatOrdinal());
            } finally {
                // Resumes even after an exception, so the grid is never left suspended and
                // unpainted.
                if (sceneStatusUpdateTimerExCounter < 5)
                    sceneStatusUpdateTimer.Enabled = true;

                if (gridSuspended)
                    _grid.ResumeGrid();
            }
        }

        /// <summary>
        /// Looks the scene up by ID, inserts its row, starts editing the name cell made current by
        /// addSceneToView, and forces sceneChanged so autoscroll runs even if the list's index did
        /// not change.
        /// </summary>
        private void OnSceneAdded(int sceneIndex, String sceneId) {
            ISceneFacade scene = SceneList.GetSceneByID(sceneId);
            if (scene != null) {
                addSceneToView(scene, sceneIndex);
                _grid.BeginEdit(true);
                sceneChanged(SceneList.Index, true);
            } else {
                log.Error("Unable to Add Scene with ID {0} because SceneList returns null!",
                    sceneId);
            }
        }

        /// <summary>
        /// Removes the first row whose scene ID matches; an unknown ID changes nothing. Any row
        /// removal also clears the undo and redo stacks in MyGrid.
        /// </summary>
        private void OnSceneRemoved(String sceneId) {
            lock (_grid) {
                for (int i = 0; i < RowCount; i++) {
                    if (_grid.Rows[i].Tag is ISceneFacade) {
                        ISceneFacade scene = (ISceneFacade)_grid.Rows[i].Tag;
                        if (scene.ID.Equals(sceneId)) {
                            _grid.Rows.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a row only if the row at sourceIndex holds the scene with the given ID, so an
        /// event whose source row holds a different scene is ignored.
        /// </summary>
        private void OnSceneMoved(String sceneId, int sourceIndex, int destIndex) {
            lock (_grid) {
                // Both indexes are checked against the row count before the row is taken out, so
                // destIndex can be at most the last current row.
                if (sourceIndex >= 0 && destIndex >= 0
                        && destIndex < RowCount && sourceIndex < RowCount) {
                    //check if both are the same
                    if (_grid.Rows[sourceIndex].Tag is ISceneFacade) {

                        ISceneFacade scene = (ISceneFacade)_grid.Rows[sourceIndex].Tag;
                        if (scene.ID.Equals(sceneId)) {
                            var row = _grid.Rows[sourceIndex];
                            // The selection flag is saved because removing and reinserting the row
                            // would otherwise drop it.
                            var selected = row.Selected;
                            _grid.Rows.Remove(row);
                            _grid.Rows.Insert(destIndex, row);
                            row.Selected = selected;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Unhooks all six handlers from the current list and forgets it; rows stay until the next
        /// loadSceneList clears them. A second call does nothing.
        /// </summary>
        private void closeSceneList() {
            if (SceneList != null) {
                _lastSceneIndex = -1;

                SceneList.SceneListStarted -= SceneList_SceneListStarted;
                SceneList.SceneListStopped -= SceneList_SceneListStopped;
                SceneList.SceneChanged -= SceneList_SceneChanged;
                SceneList.SceneListChanged -= SceneList_SceneListChanged;
                SceneList.FadeChanged -= SceneList_FadeChanged;
                SceneList.SceneBypassed -= SceneList_SceneBypassed;
                _sceneList = null;
            }
        }

        /// <summary>
        /// Disposes the wrapper stored in each item's Tag, which ends its link to the old list, and
        /// clears the Tag.
        /// </summary>
        private void ClearColumnHeaderContextMenu()
        {
            if (ColumnHeaderContextMenuStrip == null)
                return;

            foreach (var item in ColumnHeaderContextMenuStrip.Items.OfType<ToolStripMenuItem>()) {
                IDisposable d = item.Tag as IDisposable;
                if (d != null)
                    d.Dispose();
                item.Tag = null;
            }
        }

        /// <summary>
        /// For each menu item, looks up the list parameter whose flag ID is built from
        /// "ColumnsVisible" and the item name; items without such a parameter stay unbound.
        /// </summary>
        private void LoadColumnHeaderContextMenu()
        {
            if (ColumnHeaderContextMenuStrip == null)
                return;

            foreach (var item in ColumnHeaderContextMenuStrip.Items.OfType<ToolStripMenuItem>()) {
                var param = SceneList.WithName(ParameterTools.GetFlagsID("ColumnsVisible", item.Name));
                if (param == null)
                    continue;

                // The callback shows or hides the first column whose name ends with the item name,
                // e.g. item "Fade" matches "cFade" but not "cFadeDown"; it changes Visible only
                // when it differs from Checked.
                item.Tag = new ToolStripItemWrapper<ToolStripMenuItem, SceneListParameter>(item, SceneList, param, (paramx, ts) => {
                    lock (_grid) {
                        var col = _grid.Columns.OfType<DataGridViewColumn>().FirstOrDefault(c => c.Name.EndsWith(ts.Name));
                        if (col != null && col.Visible != ts.Checked)
                            col.Visible = ts.Checked;
                    }
                });
            }
        }

        /// <summary>
        /// Swaps the shown list under the grid lock: unhook the old list, clear rows and menu
        /// bindings, subscribe to the new one, add one row per scene in order, bind the menu, then
        /// apply the current index.
        /// </summary>
        private void loadSceneList(ISceneListFacade SceneList) {
            //Damit der Hintergrung Thread kommt

            lock (_grid) {
                closeSceneList();

                _sceneList = SceneList;
                _grid.SuspendGrid();
                // Clearing rows also empties the undo and redo stacks through OnRowsRemoved, since
                // their cell positions belong to the old list.
                _grid.Rows.Clear();
                ClearColumnHeaderContextMenu();

                if (this.SceneList != null) {
                    this.SceneList.SceneListStarted += SceneList_SceneListStarted;
                    this.SceneList.SceneListStopped += SceneList_SceneListStopped;
                    this.SceneList.SceneChanged += SceneList_SceneChanged;
                    this.SceneList.SceneListChanged += SceneList_SceneListChanged;
                    this.SceneList.FadeChanged += SceneList_FadeChanged;
                    this.SceneList.SceneBypassed += SceneList_SceneBypassed;

                    //Vorsicht wegen Tranzierenden Trigger Eigenschaften!
                    foreach (ISceneFacade curScene in this.SceneList.GUIScenes) {
                        // Each scene is appended at the current end, so rows follow GUIScenes
                        // order.
                        addSceneToView(curScene, RowCount);
                    }

                    LoadColumnHeaderContextMenu();
                    // Not forced: _lastSceneIndex is -1 after closeSceneList, so any index of 0 or
                    // more is applied.
                    sceneChanged(this.SceneList.Index, false, false);
                }
                _grid.ResumeGrid();
            }
        }

        /// <summary>
        /// Inserts one row for a scene; the index is passed through Limit(0, RowCount) first, so an
        /// index past the end appends the row.
        /// </summary>
        private void addSceneToView(ISceneFacade scene, int index) {
            index = index.Limit(0, RowCount);
            lock (_grid) {
                SceneRow gridRow = new SceneRow(scene);
                gridRow.DefaultCellStyle.Padding = new Padding(0);
                // The Tag holds the scene itself; the selection, delete and remove code all read
                // scenes back from here.
                gridRow.Tag = scene;
                gridRow.MinimumHeight = gridRow.Height = 22;

                _grid.Rows.Insert(index, gridRow);
                gridRow.FormatView();
                gridRow.ResetView();
                // Making the name cell current also moves the selection and scrolls to the new
                // row.
                _grid.CurrentCell = gridRow.Cells[cName.Name];
            }
        }

        /// <summary>
        /// Fires for every selection change, including changes made from code such as setting
        /// CurrentCell.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e) {
            if (SceneSelected != null)
                SceneSelected(this, new SceneEventArgs(SelectedSceneIndex));
        }

        private void OnCellMouseLeave(object sender, DataGridViewCellEventArgs e) {
            //Hotfix für Tooltip in HEADER

            if (e.ColumnIndex < 0)
                return;
            if (e.RowIndex < 0)
                return;

            if (!e.ColumnIndex.Between(0, _grid.ColumnCount - 1) ||
                    !e.RowIndex.Between(0, _grid.RowCount - 1))
                return;
        }

        /// <summary>
        /// Builds the error tooltip for a rejected edit; the title uses the column's tooltip text,
        /// or its header text if that is empty.
        /// </summary>
        private void SetTooltipText(DataGridViewCell cell, SceneRow sr) {
            DataGridViewColumn column = _grid.Columns[cell.ColumnIndex];
            string header = string.IsNullOrEmpty(column.ToolTipText) ? column.HeaderText : column.ToolTipText;
            StringBuilder tooltipText = new StringBuilder()
                .AppendLine(header + " not valid. Please enter a valid value.")
                .AppendLine("Cancel edit and restore old value with ESC.")
                .Append(GetTooltipDetails(cell, sr));

            VisualTipProvider toolTipProvider = cell.GetToolTipProvider();
            if (toolTipProvider != null)
                toolTipProvider.DisplayMode = VisualTipDisplayMode.ManualHide;

            cell.SetVisualToolTip(header + " not valid!", tooltipText.ToString(), null, this.ParentForm);
        }

        /// <summary>
        /// Zusätzliches Info für manche Zellen.
        /// </summary>
        private string GetTooltipDetails(DataGridViewCell cell, SceneRow sr) {
            StringBuilder tt = new StringBuilder();
            if (cell.ColumnIndex == cTriggerValue.Index) {
                ReadOnlyCollection<string> examples = SceneTriggerManager.getInstance().getTriggerExamplesFor(sr.TriggerName);

                if (examples.Count > 0) {
                    tt.AppendLine();
                    // One example fits on a single "Example:" line; several are listed one per
                    // line under a heading.
                    if (examples.Count == 1)
                        tt.Append("Example: ").AppendLine(examples[0]);
                    else {
                        tt.AppendLine("Examples:");
                        tt.Append(examples.Implode(Environment.NewLine));
                        tt.AppendLine();
                    }
                }

            } else if (cell is FannedValueCell) {
                tt.AppendLine().AppendLine("Example: 2000");
                IEnumerable<string> opers = FannedValueManager.getInstance().ValidOperators.NotNullOrEmpty();
                if (opers.NotEmpty()) {
                    tt.AppendLine().AppendLine("Fannings:");
                    foreach (var s in opers)
                        tt.Append("0 ").Append(s).AppendLine(" 2000");
                }
            }

            return tt.ToString();
        }

        /// <summary>
        /// Hier werden Input eingaben validiert, um die Gültigkeit zu überprüfen.
        /// </summary>
        private void OnCellValidation(Object sender, DataGridViewCellValidatingEventArgs e) {
            lock (_grid) {
                DataGridViewCell cell = _grid[e.ColumnIndex, e.RowIndex];
                SceneRow sr = _grid.Rows[e.RowIndex] as SceneRow;
                string inputValue = e.FormattedValue != null ? e.FormattedValue.ToString() : "";

                if (sr != null && cell.ColumnIndex == cTriggerValue.Index) {
                    // Trigger values are checked against the trigger chosen in the same row, so
                    // the same text can be valid in one row and rejected in another.
                    e.Cancel = !SceneTriggerManager.getInstance().isValidInput(sr.TriggerName, inputValue);
                    if (e.Cancel)
                        SetTooltipText(cell, sr);
                }

                if (cell is FannedValueCell) {
                    // An empty fanned value is rejected unless that cell allows null.
                    if (string.IsNullOrEmpty(inputValue) && !((FannedValueCell)cell).AllowNull) {
                        e.Cancel = true;
                        SetTooltipText(cell, sr);
                    }
                }

                if (e.Cancel) {
                    //Tooltip muss sofort nach dem Codeabschnitt aktiv gesetzt werden.
                    VisualTipProvider tipProvider = cell.GetToolTipProvider();
                    // The tooltip is placed at the cell's screen rectangle; a tip already showing
                    // is hidden first so it reopens with the new text.
                    Rectangle cellrect = _grid.RectangleToScreen(_grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true));

                    if (tipProvider != null) {
                        if (tipProvider.IsTipDisplayed)
                            cell.HideToolTip();
                        tipProvider.DisplayMode = VisualTipDisplayMode.ManualHide;
                        cell.ShowToolTip(cellrect, true);
                        toolTipSetByError = true;
                    }
                } else {
                    // A valid value hides any tooltip still open on the cell.
                    cell.HideToolTip();
                    toolTipSetByError = false;
                }
            }
        }

        /// <summary>
        /// Handles MyGrid's drag event: asks the list to move the scene only if its index really
        /// changes. Rows are not moved here; OnSceneMoved with the scene ID moves them when the
        /// list reports MOVE.
        /// </summary>
        private void OnSceneMoved(int sourceIndex, int destIndex)
        {
            ISceneFacade scene = SceneList.GUIScenes[sourceIndex];
            if (scene.SceneIndex != destIndex)
                SceneList.moveScene(scene.ID, destIndex);
        }

        /// <summary>
        /// Does nothing while a cell is being edited, so the key that called this can edit text
        /// instead. Returns the IDs it asked the list to delete; rows go away later through
        /// OnSceneRemoved.
        /// </summary>
        public IEnumerable<String> DeleteSelected() {
            List<String> ret = new List<string>();

            if (!_grid.IsCurrentCellInEditMode)
                foreach (ISceneFacade scene in SelectedScenes) {
                    ret.Add(scene.ID);
                    SceneList.deleteScene(scene.ID);
                }

            return ret;
        }

        /// <summary>
        /// Clears the single selected cell and opens it for typing. WriteUndo runs first so Ctrl+Z
        /// can restore the old value. E.g. "5": WriteUndo pushes "5", BeginEdit pushes null, and if
        /// the edit ends still empty that null entry is popped, leaving "5" on top.
        /// </summary>
        public void DeleteSelectedContentEnterEditMode() {
            if (_grid.SelectedCells.Count != 1)
                return;
            if (!_grid.IsCurrentCellInEditMode) {
                DataGridViewCell c = _grid.CurrentCell;
                _grid.WriteUndo(c);
                c.Value = null;
                _grid.BeginEdit(false);
            }
        }

        /// <summary>
        /// Cell Value is Changed. Check if it is a trigger cell - and than
        /// adjust the field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCellValueChanged(Object sender, DataGridViewCellEventArgs e)
        {
            lock (_grid) {
                if (e.RowIndex >= 0 && e.RowIndex < RowCount) {

                    SceneRow sr = _grid.Rows[e.RowIndex] as SceneRow;
                    if (sr != null) {
                        sr.CellValueChanged(e.ColumnIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Command Edit triggered by Doubleclick or F2
        /// </summary>
        private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            lock (_grid) {
                if (e.RowIndex >= 0 && e.RowIndex < RowCount) {
                    if (e.ColumnIndex <= 0) {
                        OnSceneDoubleClicked(new SceneEventArgs(e.RowIndex));
                        return;
                    }

                    Keys meta = ModifierKeys;
                    switch (meta) {
                        case Keys.Alt: {
                                DataGridViewCell cell = _grid[e.ColumnIndex, e.RowIndex];
                                _grid.CurrentCell = cell;
                                if (!cell.ReadOnly)
                                    _grid.BeginEdit(true);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Ctrl shortcuts; any key not handled here is passed to OnKeyUp so this
        /// control's own KeyUp subscribers still see it.
        /// </summary>
        private void grid_KeyUp(object sender, KeyEventArgs e) {

            bool handled = false;
            if (e.Control) {
                switch (e.KeyCode) {
                    case Keys.Z:
                        //Undo
                        handled = true;
                        Undo();
                        break;
                    case Keys.Y:
                        //Redo
                        handled = true;
                        Redo();
                        break;
                    case Keys.U:
                        handled = true;
                        // Ctrl+U copies the value of the topmost selected cell down into the
                        // others, but only when all selected cells are in one column; e.g. Fade
                        // cells in rows 2, 3 and 4 all get row 2's value.
                        lock (_grid) {
                            List<DataGridViewCell> selectedCells = _grid.SelectedCells
                                        .Cast<DataGridViewCell>()
                                        .OrderBy(c => c.RowIndex)
                                        .ToList();
                            //Die Spaltenbereich muss gleich
                            if (selectedCells.Count > 1 &&
                                selectedCells.Select(c => c.ColumnIndex).Same()) {
                                object v = selectedCells.First().Value;

                                foreach (DataGridViewCell cell in selectedCells.Skip(1)) {
                                    object prevValue = cell.Value;
                                    try {
                                        // If a cell refuses the value, its previous value is put
                                        // back and the loop goes on.
                                        cell.Value = v;
                                    } catch {
                                        cell.Value = prevValue;
                                    }
                                }
                            }
                        }

                        break;
                    case Keys.C:
                        lock (_grid) {
                            // Copying needs a plain cell selection of exactly one cell outside the
                            // progress column; otherwise Ctrl+C falls through to OnKeyUp.
                            if (_grid.SelectedRows.Count == 0 &&
                                _grid.SelectedCells.Count == 1 &&
                                _grid.SelectedCells[0].ColumnIndex > 0) {
                                handled = true;
                                _copyBuffer = new DataGridCopyBuffer(_grid.SelectedCells[0].GetType(),
                                    _grid.SelectedCells[0].Value);
                            }
                        }

                        break;
                    case Keys.V:
                        if (_copyBuffer != null)
                            lock (_copyBuffer) {
                                lock (_grid) {
                                    if (_grid.SelectedRows.Count == 0 && _grid.SelectedCells.Count > 0) {
                                        handled = true;
                                        IEnumerable<DataGridViewCell> csel = _grid.SelectedCells
                                            .Cast<DataGridViewCell>().ToList();
                                        // A selection that touches the progress column pastes
                                        // nothing; otherwise only cells of the copied cell type
                                        // receive the value.
                                        if (csel.Any() && !csel.Any(c => c.ColumnIndex == 0)) {
                                            foreach (DataGridViewCell cell in csel
                                                .Where(c => _copyBuffer.CellType.Equals(c.GetType()))) {
                                                object prevValue = cell.Value;
                                                try {
                                                    cell.Value = _copyBuffer.Value;
                                                } catch {
                                                    cell.Value = prevValue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        break;
                    default:
                        break;
                }
            }

            if (!handled)
                OnKeyUp(e);
        }

        /// <summary>
        /// Smallest selected row index, from full rows first and otherwise from selected cells;
        /// e.g. rows 5, 2 and 7 give 2, and no selection gives -1.
        /// </summary>
        public int PasteSceneIndex {
            get {
                lock (_grid) {
                    if (_grid.SelectedRows.Count >= 1) {
                        return _grid.SelectedRows.Cast<DataGridViewRow>().Min(c => c.Index);
                    }
                    if (_grid.SelectedCells.Count >= 1) {
                        return _grid.SelectedCells.Cast<DataGridViewCell>().Min(c => c.RowIndex);
                    }
                    return -1;
                }
            }
        }

        /// <summary>
        /// Behandle Drag and Drop
        /// </summary>
        private void grid_DragEnter(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(PresetMetadata))) {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Inserts the dropped preset at the row under the mouse; HitTest gives -1 below the last
        /// row and that -1 is passed to the list unchanged.
        /// </summary>
        private void grid_DragDrop(object sender, DragEventArgs e)
        {
            lock (_grid) {
                if (e.Data.GetDataPresent(typeof(PresetMetadata))) {
                    PresetMetadata metaData = e.Data.GetData(typeof(PresetMetadata).ToString()) as PresetMetadata;
                    if (metaData != null && SceneList != null) {
                        Point clientPoint = _grid.PointToClient(new Point(e.X, e.Y));
                        int rowIndex = _grid.HitTest(clientPoint.X, clientPoint.Y).RowIndex;
                        SceneList.insertPresetSceneAt(metaData.PresetID, rowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Errors while unhooking are logged so disposal can go on.
        /// </summary>
        void SceneListEditor2_Disposed(object sender, EventArgs args) {
            try {
                closeSceneList();
            } catch (Exception e) {
                log.Error("Error when Disposing SceneListEditor2: {0}",
                    e, e.Message);
            }
        }

        /// <summary>
        /// The id makes several editors distinguishable in log output.
        /// </summary>
        public override string ToString()
        {
            return "SceneListEditor2 " + id;
        }

        /// <summary>
        /// Also empties the progress queue, so states recorded before the reset are not painted on
        /// the next tick.
        /// </summary>
        private void ResetView()
        {
            lock (_grid) {
                _sceneProgressCache.Clear();
                foreach (SceneRow row in _grid.Rows.OfType<SceneRow>())
                    row.ResetView();

            }
        }

        protected virtual void OnSceneDoubleClicked(SceneEventArgs e)
        {
            if (SceneDoubleClicked != null)
                SceneDoubleClicked(this, e);
        }

        /// <summary>
        /// Matches rows by their scene's SceneIndex, not by grid position; rows not in the set are
        /// unmarked, and a null argument unmarks every row.
        /// </summary>
        public void MarkRowsAsCutted(IEnumerable<int> markedRows)
        {
            HashSet<int> marked = markedRows.NullToEmpty().ToHashSet();
            foreach (SceneRow row in _grid.Rows.OfType<SceneRow>())
                row.Cutted = marked.Contains(row.Scene.SceneIndex);
        }

        /// <summary>
        /// Undo and Redo take the grid lock because they write cell values, which list events may
        /// be touching at the same time.
        /// </summary>
        internal void Undo()
        {
            lock (_grid) {
                _grid.Undo();
            }
        }

        internal void Redo()
        {
            lock (_grid) {
                _grid.Redo();
            }
        }

        /// <summary>
        /// Unhooks the list and disposes the timer; the Disposed event raised later by base.Dispose
        /// calls closeSceneList again, which then finds no list and does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            DisposeScenelist();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of AddRange fixes the column indexes: cProgress is 0, which is why the
        /// selection, copy and paste code treats column 0 as non-editable content.
        /// </summary>
        private void InitializeComponent()
        {
            this._grid = new MyGrid();
            this.cProgress = new DataGridViewSceneProgressColumn();
            this.cNumber = new DataGridViewLumosTextBoxColumn();
            this.cTrigger = new DataGridViewComboBoxColumn();
            this.cTriggerValue = new DataGridViewLumosTextBoxColumn();
            this.cName = new DataGridViewLumosTextBoxColumn();
            this.cFade = new DataGridViewLumosTextBoxColumn();
            this.cDelay = new DataGridViewLumosTextBoxColumn();
            this.cFadeDown = new DataGridViewLumosTextBoxColumn();
            this.cDelayDown = new DataGridViewLumosTextBoxColumn();
            this.cActive = new DataGridViewCheckBoxColumn();
            this.cAutoprepare = new DataGridViewCheckBoxColumn();
            this.cTakeFades = new DataGridViewCheckBoxColumn();
            this.cComment = new DataGridViewLumosTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this._grid)).BeginInit();
            this.SuspendLayout();

            this._grid.AllowDrop = true;
            this._grid.AllowUserToAddRows = false;
            this._grid.AllowUserToDeleteRows = false;
            this._grid.AllowUserToResizeRows = false;
            this._grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            this._grid.Columns.AddRange(new DataGridViewColumn[] {
                this.cProgress,
                this.cNumber,
                this.cTrigger,
                this.cTriggerValue,
                this.cName,
                this.cFade,
                this.cDelay,
                this.cFadeDown,
                this.cDelayDown,
                this.cActive,
                this.cAutoprepare,
                this.cTakeFades,
                this.cComment});
            this._grid.Dock = DockStyle.Fill;
            this._grid.Location = new Point(0, 0);
            this._grid.Name = "_grid";
            this._grid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this._grid.RowHeadersWidth = 20;
            this._grid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._grid.RowTemplate.DefaultCellStyle.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this._grid.RowTemplate.Height = 12;
            this._grid.RowTemplate.Resizable = DataGridViewTriState.False;
            this._grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this._grid.ShowEditingIcon = false;
            this._grid.Size = new Size(792, 166);
            this._grid.TabIndex = 3;
            this._grid.CellDoubleClick += new DataGridViewCellEventHandler(this.grid_CellDoubleClick);
            this._grid.DragEnter += new DragEventHandler(this.grid_DragEnter);
            this._grid.DragDrop += new DragEventHandler(this.grid_DragDrop);
            this._grid.ScrollBars = ScrollBars.Both;
            this._grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this._grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            this.cProgress.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.cProgress.HeaderText = "Progress";
            this.cProgress.Name = "cProgress";
            this.cProgress.ReadOnly = true;
            this.cProgress.Resizable = DataGridViewTriState.False;
            this.cProgress.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cProgress.Width = 70;

            this.cNumber.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cNumber.HeaderText = "Number";
            this.cNumber.Name = "cNumber";
            this.cNumber.Resizable = DataGridViewTriState.False;
            this.cNumber.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cNumber.Width = 50;

            this.cTrigger.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cTrigger.HeaderText = "Trigger";
            this.cTrigger.Name = "cTrigger";
            this.cTrigger.Resizable = DataGridViewTriState.True;
            this.cTrigger.Width = 80;

            this.cTriggerValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cTriggerValue.HeaderText = "Trigger Value";
            this.cTriggerValue.Name = "cTriggerValue";
            this.cTriggerValue.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cTriggerValue.Width = 80;
            this.cTriggerValue.Resizable = DataGridViewTriState.False;

            this.cName.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.cName.HeaderText = "Name";
            this.cName.Name = "cName";
            this.cName.MinimumWidth = 150;
            this.cName.Width = 250;
            this.cName.SortMode = DataGridViewColumnSortMode.NotSortable;

            this.cFade.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cFade.HeaderText = "Fade";
            this.cFade.Name = "cFade";
            this.cFade.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cFade.ToolTipText = "Fade";
            this.cFade.Width = 80;
            this.cFade.Resizable = DataGridViewTriState.False;

            this.cDelay.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cDelay.HeaderText = "Delay";
            this.cDelay.Name = "cDelay";
            this.cDelay.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cDelay.ToolTipText = "Delay";
            this.cDelay.Width = 80;
            this.cDelay.Resizable = DataGridViewTriState.False;

            this.cFadeDown.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cFadeDown.HeaderText = "Fade down";
            this.cFadeDown.Name = "cFadeDown";
            this.cFadeDown.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cFadeDown.ToolTipText = "Fade down";
            this.cFadeDown.Resizable = DataGridViewTriState.False;

            this.cDelayDown.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cDelayDown.HeaderText = "Delay down";
            this.cDelayDown.Name = "cDelayDown";
            this.cDelayDown.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cDelayDown.Resizable = DataGridViewTriState.False;
            this.cDelayDown.ToolTipText = "Delay down";

            this.cActive.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.cActive.HeaderText = "Ac";
            this.cActive.Name = "cActive";
            this.cActive.Resizable = DataGridViewTriState.False;
            this.cActive.ToolTipText = "Active";
            this.cActive.Width = 22;

            this.cAutoprepare.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.cAutoprepare.HeaderText = "Ap";
            this.cAutoprepare.Name = "cAutoprepare";
            this.cAutoprepare.Resizable = DataGridViewTriState.False;
            this.cAutoprepare.ToolTipText = "Autoprepare";
            this.cAutoprepare.Width = 22;

            this.cTakeFades.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.cTakeFades.HeaderText = "Tf";
            this.cTakeFades.Name = "cTakeFades";
            this.cTakeFades.Resizable = DataGridViewTriState.False;
            this.cTakeFades.ToolTipText = "Take fades";
            this.cTakeFades.Width = 22;

            this.cComment.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.cComment.HeaderText = "Comment";
            this.cComment.Name = "cComment";
            this.cComment.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.cTakeFades.Resizable = DataGridViewTriState.False;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this._grid);
            this.Name = "SceneListEditor2";
            this.Size = new Size(792, 166);
            ((System.ComponentModel.ISupportInitialize)(this._grid)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// True only if every translated text was set without an exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces the header and tooltip texts set in InitializeComponent with the results of
        /// T._p; if one call throws, texts already set stay and the rest keep their defaults.
        /// </summary>
        private void TranslateForm()
        {
            try {
                cProgress.HeaderText = T._p("SceneListEditor2.cProgress.HeaderText", "Progress");
                cNumber.HeaderText = T._p("SceneListEditor2.cNumber.HeaderText", "Number");
                cTrigger.HeaderText = T._p("SceneListEditor2.cTrigger.HeaderText", "Trigger");
                cTriggerValue.HeaderText = T._p("SceneListEditor2.cTriggerValue.HeaderText", "Trigger Value");
                cName.HeaderText = T._p("SceneListEditor2.cName.HeaderText", "Name");
                cFade.HeaderText = T._p("SceneListEditor2.cFade.HeaderText", "Fade");
                cDelay.HeaderText = T._p("SceneListEditor2.cDelay.HeaderText", "Delay");
                cFadeDown.HeaderText = T._p("SceneListEditor2.cFadeDown.HeaderText", "Fade down");
                cDelayDown.HeaderText = T._p("SceneListEditor2.cDelayDown.HeaderText", "Delay down");
                cActive.HeaderText = T._p("SceneListEditor2.cActive.HeaderText", "Ac");
                cAutoprepare.HeaderText = T._p("SceneListEditor2.cAutoprepare.HeaderText", "Ap");
                cTakeFades.HeaderText = T._p("SceneListEditor2.cTakeFades.HeaderText", "Tf");
                cComment.HeaderText = T._p("SceneListEditor2.cComment.HeaderText", "Comment");
                cFade.ToolTipText = T._p("SceneListEditor2.cFade.ToolTipText", "Fade");
                cDelay.ToolTipText = T._p("SceneListEditor2.cDelay.ToolTipText", "Delay");
                cFadeDown.ToolTipText = T._p("SceneListEditor2.cFadeDown.ToolTipText", "Fade down");
                cDelayDown.ToolTipText = T._p("SceneListEditor2.cDelayDown.ToolTipText", "Delay down");
                cActive.ToolTipText = T._p("SceneListEditor2.cActive.ToolTipText", "Active");
                cAutoprepare.ToolTipText = T._p("SceneListEditor2.cAutoprepare.ToolTipText", "Autoprepare");
                cTakeFades.ToolTipText = T._p("SceneListEditor2.cTakeFades.ToolTipText", "Take fades");
                IsInitTranslated = true;
            } catch (Exception ex) {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// Created in InitializeComponent and used as the lock object for almost all grid access in
        /// this class.
        /// </summary>
        private MyGrid _grid;
        private DataGridViewSceneProgressColumn cProgress = null;
        private DataGridViewLumosTextBoxColumn cNumber = null;
        private DataGridViewComboBoxColumn cTrigger = null;
        private DataGridViewLumosTextBoxColumn cTriggerValue = null;
        private DataGridViewLumosTextBoxColumn cName = null;
        private DataGridViewLumosTextBoxColumn cFade = null;
        private DataGridViewLumosTextBoxColumn cDelay = null;
        private DataGridViewLumosTextBoxColumn cFadeDown = null;
        private DataGridViewLumosTextBoxColumn cDelayDown = null;
        private DataGridViewCheckBoxColumn cActive = null;
        private DataGridViewCheckBoxColumn cAutoprepare = null;
        private DataGridViewCheckBoxColumn cTakeFades = null;
        private DataGridViewLumosTextBoxColumn cComment = null;

        /// <summary>
        /// DataGridView with undo and redo of single cell values, row reordering by dragging a
        /// selected row header, and a suspend switch that stops painting.
        /// </summary>
        private class MyGrid : LumosDataGridView {
            /// <summary>
            /// Drag state: a small rectangle around the mouse-down point, the source row, and the
            /// hovered row that gets the red insert line (-1 for none).
            /// </summary>
            private Rectangle _dragDropRectangle = Rectangle.Empty;
            private int _dragDropCurrentIndex = -1;
            private int _dragDropSourceIndex = -1;

            /// <summary>
            /// Each entry stores a value and its cell position (X is the column, Y the row); both
            /// stacks are cleared whenever rows are added or removed.
            /// </summary>
            private readonly Stack<Tuple<object, Point>> _undoBuffer = new Stack<Tuple<object, Point>>();
            private readonly Stack<Tuple<object, Point>> _redoBuffer = new Stack<Tuple<object, Point>>();

            /// <summary>
            /// Makes suspend non-nesting: one ResumeGrid undoes any number of SuspendGrid calls,
            /// and OnPaint does nothing while it is set.
            /// </summary>
            private bool _suspended = false;

            internal delegate String GetTooltipDetailsDelegate(DataGridViewCell cell, SceneRow sr);

            /// <summary>
            /// Set by the editor's constructor and called when a cell tooltip text is built.
            /// </summary>
            internal GetTooltipDetailsDelegate GetTooltipDetails = null;

            public delegate void SceneMovedEvent(int sourceIndex, int destIndex);

            /// <summary>
            /// Raised on a row drop with the source row and the adjusted target row.
            /// </summary>
            public event SceneMovedEvent SceneMoved;

            public event EventHandler<EventArgs> UndoRedoChanged;

            /// <summary>
            /// A second call while suspended returns at once, so callers such as sceneChanged
            /// inside the timer tick add no extra SuspendLayout.
            /// </summary>
            public void SuspendGrid() {
                if (_suspended) {
                    return;
                }
                this.SuspendLayout();
                _suspended = true;
            }

            public void ResumeGrid() {
                if (!_suspended) {
                    return;
                }
                _suspended = false;
                this.ResumeLayout();
            }

            /// <summary>
            /// Unterdrückt die DataError Meldungen.
            /// </summary>
            protected override void OnDataError(bool displayErrorDialogIfNoHandler,
                    DataGridViewDataErrorEventArgs e) {
                //Programmabsturz durch falsche Eingabe verhindern.
            }

            /// <summary>
            /// Saves the value before the edit starts, so any edit can be undone.
            /// </summary>
            protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e) {
                WriteUndo(CurrentCell);
                base.OnCellBeginEdit(e);
            }

            protected override void OnCellEnter(DataGridViewCellEventArgs e) {
                base.OnCellEnter(e);
            }

            /// <summary>
            /// If the edit ends with the same value it started with, the entry pushed at begin is
            /// popped again, so just opening and leaving a cell adds no undo step.
            /// </summary>
            protected override void OnCellEndEdit(DataGridViewCellEventArgs e) {
                try {
                    if (_undoBuffer.Count > 0) {
                        object currentValue = CurrentCell.Value;
                        Tuple<object, Point> previousValue = _undoBuffer.Peek();
                        if (Object.Equals(currentValue, previousValue.Item1))
                            _undoBuffer.Pop();
                    }
                } catch (Exception ex) {
                    log.Warn(string.Empty, ex);
                }

                base.OnCellEndEdit(e);
            }

            /// <summary>
            /// Row changes move cells, so the stored positions would no longer match; both stacks
            /// are dropped and listeners are told.
            /// </summary>
            protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e) {
                base.OnRowsAdded(e);
                _undoBuffer.Clear();
                _redoBuffer.Clear();
                OnUndoRedoChanged();
            }

            protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e) {
                base.OnRowsRemoved(e);
                _undoBuffer.Clear();
                _redoBuffer.Clear();
                OnUndoRedoChanged();
            }

            /// <summary>
            /// Lets the editor refresh its undo and redo state after every push or clear.
            /// </summary>
            protected virtual void OnUndoRedoChanged() {
                if (UndoRedoChanged != null)
                    UndoRedoChanged(this, EventArgs.Empty);
            }

            public Boolean HasUndo {
                get { return _undoBuffer.Count > 0; }
            }

            public Boolean HasRedo {
                get { return _redoBuffer.Count > 0; }
            }

            /// <summary>
            /// Pushes the cell's current value and position and notifies listeners.
            /// </summary>
            public void WriteUndo(DataGridViewCell cell) {
                object currentValue = cell.Value;
                _undoBuffer.Push(Tuple.Create(currentValue,
                    new Point(cell.ColumnIndex, cell.RowIndex)));
                OnUndoRedoChanged();
            }

            /// <summary>
            /// Pops the last entry, pushes the cell's present value to the redo stack and writes
            /// the old value back, which raises CellValueChanged like a user edit. An empty stack,
            /// or an entry outside the grid, returns false and the entry is gone.
            /// </summary>
            public Boolean Undo() {
                if (_undoBuffer.Empty())
                    return false;

                Tuple<object, Point> old = _undoBuffer.Pop();
                if (old.Item2.X > this.ColumnCount || old.Item2.Y > this.RowCount) {
                    return false;
                }
                DataGridViewCell cell = this[old.Item2.X, old.Item2.Y];
                WriteRedo(cell);
                cell.Value = old.Item1;
                return true;
            }

            private void WriteRedo(DataGridViewCell cell) {
                object currentValue = cell.Value;
                _redoBuffer.Push(Tuple.Create(currentValue,
                    new Point(cell.ColumnIndex, cell.RowIndex)));
                OnUndoRedoChanged();
            }

            /// <summary>
            /// Mirror of Undo: the present value goes to the undo stack through WriteUndo before
            /// the redone value is written.
            /// </summary>
            public Boolean Redo() {
                if (_redoBuffer.Empty())
                    return false;

                Tuple<object, Point> old = _redoBuffer.Pop();
                if (old.Item2.X > this.ColumnCount || old.Item2.Y > this.RowCount) {
                    return false;
                }
                DataGridViewCell cell = this[old.Item2.X, old.Item2.Y];

                WriteUndo(cell);
                cell.Value = old.Item1;
                return true;
            }

            /// <summary>
            /// Header clicks switch to whole-row selection. A left click that changes the mode also
            /// selects the row and moves the current cell to column 0; a right click keeps a
            /// multi-row selection and otherwise selects just the clicked row.
            /// </summary>
            protected override void OnRowHeaderMouseClick(DataGridViewCellMouseEventArgs e) {
                if (e.RowIndex > -1) {
                    if (e.Button == MouseButtons.Left) {
                        if (SelectionMode != DataGridViewSelectionMode.RowHeaderSelect) {
                            SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                            Rows[e.RowIndex].Selected = true;
                            CurrentCell = this[0, e.RowIndex];
                        }
                    } else if (e.Button == MouseButtons.Right) {
                        if (SelectionMode != DataGridViewSelectionMode.RowHeaderSelect) {
                            SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        }
                        if (SelectedRows.Count <= 1) {
                            ClearSelection();
                            Rows[e.RowIndex].Selected = true;
                            CurrentCell = this[0, e.RowIndex];
                        }
                    }
                }
                base.OnRowHeaderMouseClick(e);
            }

            /// <summary>
            /// Cell clicks switch back to cell selection; a right click selects only the clicked
            /// cell unless several cells are already selected.
            /// </summary>
            protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e) {
                if (e.RowIndex > -1 && e.ColumnIndex > -1) {
                    if (e.Button == MouseButtons.Left) {
                        if (SelectionMode != DataGridViewSelectionMode.CellSelect) {
                            SelectionMode = DataGridViewSelectionMode.CellSelect;
                        }
                    } else if (e.Button == MouseButtons.Right) {
                        if (SelectionMode != DataGridViewSelectionMode.CellSelect) {
                            SelectionMode = DataGridViewSelectionMode.CellSelect;
                        }
                        if (SelectedCells.Count <= 1) {
                            ClearSelection();
                            this[e.ColumnIndex, e.RowIndex].Selected = true;
                            CurrentCell = this[e.ColumnIndex, e.RowIndex];
                        }
                    }
                }
                base.OnCellMouseClick(e);
            }

            /// <summary>
            /// Override: MouseDown
            /// </summary>        
            protected override void OnMouseDown(MouseEventArgs e) {
                if (AllowDrop) {
                    DataGridView.HitTestInfo ht = HitTest(e.X, e.Y);

                    if (ht.ColumnIndex == -1 && ht.RowIndex > -1 && ht.RowIndex < Rows.Count) {
                        if (Rows[ht.RowIndex].Selected) {
                            Size dragSize = SystemInformation.DragSize;
                            _dragDropRectangle = new Rectangle(new Point(e.X - (dragSize.Width / 2),
                                e.Y - (dragSize.Height / 2)), dragSize);
                            _dragDropSourceIndex = ht.RowIndex;
                        } else
                            _dragDropRectangle = Rectangle.Empty;
                    } else
                        _dragDropRectangle = Rectangle.Empty;
                } else
                    _dragDropRectangle = Rectangle.Empty;
                base.OnMouseDown(e);
            }

            /// <summary>
            /// Starts the drag once the left button leaves the armed rectangle; DoDragDrop blocks
            /// until the drop ends, and the data is the source row stored under the type name of
            /// DataGridViewRow.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e) {
                if (AllowDrop) {
                    if ((e.Button & MouseButtons.Left) == MouseButtons.Left) {
                        if (_dragDropRectangle != Rectangle.Empty &&
                            !_dragDropRectangle.Contains(e.X, e.Y)) {
                            DataObject data = new DataObject(
                                typeof(DataGridViewRow).ToString(), Rows[_dragDropSourceIndex]);

                            DragDropEffects dde = DoDragDrop(data, DragDropEffects.Move);
                        }
                    }
                }
                base.OnMouseMove(e);
            }

            /// <summary>
            /// Gives Move only to row drags, and repaints only when the hovered row changes, so the
            /// red line follows the mouse without a repaint on every move.
            /// </summary>
            protected override void OnDragOver(DragEventArgs e) {
                if (AllowDrop) {
                    if (e.Data.GetDataPresent(typeof(DataGridViewRow).ToString()))
                        e.Effect = DragDropEffects.Move;

                    int index = HitTest(this.PointToClient(new Point(e.X, e.Y)).X,
                        this.PointToClient(new Point(e.X, e.Y)).Y).RowIndex;
                    if (_dragDropCurrentIndex != index) {
                        _dragDropCurrentIndex = index;
                        Invalidate();
                    }
                }

                base.OnDragOver(e);
            }

            /// <summary>
            /// Handles only row drags with a Move effect, dropped onto an existing row; the marker
            /// is cleared before SceneMoved is raised.
            /// </summary>
            protected override void OnDragDrop(DragEventArgs drgevent) {
                if (AllowDrop) {
                    if (drgevent.Data.GetDataPresent(typeof(DataGridViewRow).ToString()) &&
                        drgevent.Effect == DragDropEffects.Move) {
                        Point p = this.PointToClient(new Point(drgevent.X, drgevent.Y));

                        int destIndex = HitTest(p.X, p.Y).RowIndex;

                        if (destIndex > -1 && destIndex < Rows.Count &&
                            _dragDropCurrentIndex < RowCount) {
                            //delete marker   
                            _dragDropCurrentIndex = -1;
                            // The source row is removed before being inserted, so a target below
                            // it shifts up by one: dragging row 2 onto row 5 gives destIndex 4,
                            // which still lands above the old row 5.
                            if (destIndex > _dragDropSourceIndex)
                                destIndex--; //Dazwischenschiebung?

                            if (SceneMoved != null)
                                SceneMoved(_dragDropSourceIndex, destIndex);
                        }
                    }
                }
                base.OnDragDrop(drgevent);
            }

            /// <summary>
            /// Skipping paint while suspended avoids drawing the half-updated state during batched
            /// changes.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e) {
                if (_suspended)
                    return;

                base.OnPaint(e);
            }

            /// <summary>
            /// Draws a 1-pixel red line just above each cell of the hovered row to show where the
            /// dragged row will go.
            /// </summary>
            protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
                if (_dragDropCurrentIndex > -1) {
                    if (e.RowIndex == _dragDropCurrentIndex && _dragDropCurrentIndex < RowCount) {
                        using (Pen p = new Pen(Color.Red, 1)) {
                            e.Graphics.DrawLine(p, e.CellBounds.Left, e.CellBounds.Top - 1,
                                e.CellBounds.Right, e.CellBounds.Top - 1);
                        }
                    }
                }

                base.OnCellPainting(e);
            }

            /// <summary>
            /// Same title rule as the error tooltip: the column tooltip text, or the header text if
            /// that is empty.
            /// </summary>
            public override String GetCellToolTipTitle(DataGridViewCell cell) {
                DataGridViewColumn column = cell.OwningColumn;
                return string.IsNullOrEmpty(column.ToolTipText) ? column.HeaderText : column.ToolTipText;
            }

            /// <summary>
            /// Scene rows get an ESC hint plus the editor's detail text; other rows use the base
            /// text.
            /// </summary>
            public override String GetCellToolTipText(DataGridViewCell cell) {
                SceneRow sr = cell.OwningRow as SceneRow;
                if (sr != null) {
                    StringBuilder tooltipText = new StringBuilder()
                                .AppendLine("Press ESC to hide this ToolTip.")
                                .Append(GetTooltipDetails(cell, sr));
                    return tooltipText.ToString();
                }
                return base.GetCellToolTipText(cell);
            }
        }

        /// <summary>
        /// Converts the grid's plain notification into UndoRedoEventArgs with the current HasUndo
        /// and HasRedo values.
        /// </summary>
        private void OnGridUndoRedoChanged(object sender, EventArgs args) {
            if (UndoRedoChanged != null)
                UndoRedoChanged(this, new UndoRedoEventArgs(_grid.HasUndo, _grid.HasRedo));
        }

        /// <summary>
        /// Snapshot of whether undo and redo are available when the event is raised.
        /// </summary>
        public class UndoRedoEventArgs : EventArgs {
            public readonly bool HasUndo;
            public readonly bool HasRedo;

            /// <summary>
            /// Arguments are in undo, redo order.
            /// </summary>
            public UndoRedoEventArgs(Boolean hu, Boolean hr) {

                HasRedo = hr;
                HasUndo = hu;
            }
        }
    }
}
