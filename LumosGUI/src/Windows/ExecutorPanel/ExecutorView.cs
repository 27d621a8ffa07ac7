/*
 * Shows the executor pages of the connected GUI session in a dockable tool window: a list box of
 * pages on the left and, on the right, one Executor control per executor of the selected page,
 * laid out in a grid. On connect or project load, cleanUp detaches everything and load subscribes
 * to session and page events, keeping pages in a dictionary keyed by page ID. Picking a list entry
 * sends a selection command to the kernel; the session's selection event syncs the list back, and
 * SelectedValueChanged sets _currentPage and rebuilds the grid. Handlers may run off the UI
 * thread, so the UI helpers marshal through Invoke or BeginInvoke.
 */
using LumosControls.Controls;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using log4net;
using Lumos.GUI.BaseWindow;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Executor;
using log4net.Layout;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.GUISession;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Controls.ExecutorCtrl;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Command;
using Lumos.GUI.Properties;
using org.symefen.lumos.Kernel.Messaging.Message;


namespace Lumos.GUI.Windows.ExecutorPanel
{
    public partial class ExecutorView : ToolWindow, IDisposable
    {
        #region Constructor
        const string LISTENER_METADATA_ROOT_ID = "{3e4addd0-ad96-4c58-963e-73f83ffe28d1}";
        /// <summary>
        /// Shared instance returned by getInstance; the constructor is public as well, so further
        /// instances can still be created.
        /// </summary>
        private static readonly ExecutorView _instance = new ExecutorView();

        /// <summary>
        /// Five 16x16 bullet images added in the constructor, looked up by their string keys.
        /// </summary>
        public readonly ImageList ExecutorImageList = new ImageList();

        private System.Windows.Forms.Timer tmrLedFlash;
        private System.Windows.Forms.SplitContainer sc;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private LumosControls.Controls.LumosListBox lstPages;
        private LumosControls.Controls.LumosButton cmdUp;
        private LumosControls.Controls.LumosButton cmdDown;
        private LumosControls.Controls.LumosGroupBox groupBox2;

        /// <summary>
        /// ID of the page whose executors are shown in Panel2; null means no page, and
        /// refreshExecutorContainer then empties the panel.
        /// </summary>
        private string _currentPage = null;
        /// <summary>
        /// Loaded page facades keyed by page ID. The dictionary also serves as the lock object for
        /// every access to it.
        /// </summary>
        private readonly Dictionary<string, IExecutorPageFacade> _pageFacade = new Dictionary<string, IExecutorPageFacade>();
        /// <summary>
        /// Executor controls in Panel2 in grid order; control i is bound to the i-th executor
        /// facade of the current page.
        /// </summary>
        private readonly List<Lumos.GUI.Controls.ExecutorCtrl.Executor> _executor = new List<Lumos.GUI.Controls.ExecutorCtrl.Executor>();
        private System.ComponentModel.IContainer components = null;

        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Sets captions through T._p with an English fallback. On any exception only a warning is
        /// logged and IsInitTranslated stays false, so a failed lookup leaves the designer texts in
        /// place.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.groupBox2.Text = T._p("ExecutorView.groupBox2.Text", "Executor Pages");
                this.cmdUp.Text = T._p("ExecutorView.cmdUp.Text", "previous");
                this.cmdDown.Text = T._p("ExecutorView.cmdDown.Text", "next");
                this.Text = T._p("ExecutorView.Text", "Executor");
                this.TabText = T._p("ExecutorView.TabText", "Executor");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, new object[] { ex.Message });
            }
        }

        public static ExecutorView getInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The designer layout and translation run first so the controls exist before the image
        /// list is filled.
        /// </summary>
        public ExecutorView()
        {
            this.InitializeComponent();
            this.TranslateForm();

            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            ExecutorImageList.ColorDepth = ColorDepth.Depth16Bit;
            ExecutorImageList.ImageSize = new Size(16, 16);
            ExecutorImageList.Images.Add("bullet_ball_blue", ResourceImages16.bullet_ball_blue);
            ExecutorImageList.Images.Add("bullet_ball_green", ResourceImages16.bullet_ball_green);
            ExecutorImageList.Images.Add("bullet_ball_grey", ResourceImages16.bullet_ball_grey);
            ExecutorImageList.Images.Add("bullet_ball_red", ResourceImages16.bullet_ball_red);
            ExecutorImageList.Images.Add("bullet_ball_yellow", ResourceImages16.bullet_ball_yellow);
        }

        public override EMenuGroups MenuGroup
        {
            get
            {
                return EMenuGroups.Control;
            }
        }

        /// <summary>
        /// cleanUp runs before load so session handlers are not added twice and pages from an
        /// earlier connection are dropped.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            this.cleanUp();
            this.load();
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            this.cleanUp();
        }

        /// <summary>
        /// Same reset-then-reload order as on connect, because the loaded project brings a
        /// different set of pages.
        /// </summary>
        public override void loadProject()
        {
            base.loadProject();
            this.cleanUp();
            this.load();
        }

        public override void saveProject()
        {


            base.saveProject();
        }

        public override void closeProject()
        {
            base.closeProject();
            this.cleanUp();
        }




        #endregion Constructor

        #region FacadesHandling

        /// <summary>
        /// Subscribes this view to the page's list, parameter and name events, then stores it under
        /// its ID; a page already stored under that ID is replaced in the map. A null page is
        /// ignored and a NotConnectedException is swallowed, leaving the page unloaded.
        /// </summary>
        private void loadExecutorPageFacade(IExecutorPageFacade p)
        {
            if (p == null)
                return;

            try
            {
                var session = ConnectionManager.getInstance().GuiSession;

                
                p.ExecutorListChanged += new FacadeChangedEvent<ReadOnlyCollection<IExecutorFacade>>(this._executorListChanged);
                p.ParameterChanged += new FacadeParameterChangedEvent<object>(this._pageParameterChanged);
                p.FacadeParameterChanged += new FacadeParameterChangedEvent<object>(this._pageParameterChanged);
                p.NameChanged += ExecutorPage_NameChanged;
                lock (_pageFacade)
                {
                    this._pageFacade[p.ID] = p;
                }
            }
            catch (Lumos.GUI.Exceptions.NotConnectedException ex)
            {
            }

        }

        /// <summary>
        /// Unsubscribing with freshly built delegates works because delegate equality compares
        /// target and method. An ID that is not in the map is ignored.
        /// </summary>
        private void closeExecutorPageFacade(string executorPageId)
        {
            lock (_pageFacade)
            {
                if (_pageFacade.ContainsKey(executorPageId))
                {
                    _pageFacade[executorPageId].ExecutorListChanged -= new FacadeChangedEvent<ReadOnlyCollection<IExecutorFacade>>(this._executorListChanged);
                    _pageFacade[executorPageId].ParameterChanged -= new FacadeParameterChangedEvent<object>(this._pageParameterChanged);
                    _pageFacade[executorPageId].FacadeParameterChanged -= new FacadeParameterChangedEvent<object>(this._pageParameterChanged);
                    _pageFacade[executorPageId].NameChanged -= ExecutorPage_NameChanged;
                    _pageFacade.Remove(executorPageId);
                }
            }
        }

        /**
         * Lädt die Executor-Pages der Session in dieses Panel.
         */
        private void load()
        {
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                session.ExecutorPageChanged += new EventHandler<ExecutorPageChangedEventArgs>(this._executorPageChanged);
                session.ExecutorChanged += new EventHandler<ExecutorChangedEventArgs>(this._executorChanged);
                session.SelectedExecutorPageChanged += new EventHandler<EventArgs>(this.onSelectedExecutorPageChanged);

                // Each page already present in the session is loaded here; pages added later
                // arrive through _executorPageChanged.
                foreach (IExecutorPageFacade p in session.ExecutorPages)
                {
                    this.loadExecutorPageFacade(p);
                }
            }
            catch (Lumos.GUI.Exceptions.NotConnectedException ex)
            {
            }
            // Runs outside the try so the list box is rebuilt, possibly empty, even when the
            // session is not connected.
            this.refreshListBox();
        }

        
        /**
         * bereinigt das Panel.
         */
        private void cleanUp()
        {
            try
            {
            // Session unsubscription may fail with NotConnectedException; that is swallowed so the
            // local state below is still reset.
            var session = ConnectionManager.getInstance().GuiSession;
                if (session != null)
                {
                    session.ExecutorPageChanged -= new EventHandler<ExecutorPageChangedEventArgs>(this._executorPageChanged);
                    session.ExecutorChanged -= new EventHandler<ExecutorChangedEventArgs>(this._executorChanged);
                    session.SelectedExecutorPageChanged -= new EventHandler<EventArgs>(this.onSelectedExecutorPageChanged);
                }
            }
            catch (Lumos.GUI.Exceptions.NotConnectedException ex)
            {
                
            }
            lock (_pageFacade)
            {
                // Keys are copied with ToList first because closeExecutorPageFacade removes
                // entries, and changing a dictionary while enumerating it throws. The nested lock
                // in that method is taken by the same thread, which Monitor allows.
                foreach (string c in
                _pageFacade.
                ToList().Select(c => c.
                Key))
                {
                this.closeExecutorPageFacade(c);
                }
                _pageFacade.Clear();
            }
            lock (_executor)
            {
                _executor.Clear();
            }
            // With _currentPage null, refreshExecutorContainer disposes every Executor control
            // still in Panel2, so the grid is emptied after the list.
            clearListBox();
            _currentPage = null;
            refreshExecutorContainer();
        }
        #endregion FacadesHandling

        #region EventHandling

        /**
         * Eventhandler, der bei änderung der Pageliste aufgerufen wird.
         */
        private void _executorPageChanged(object sender, ExecutorPageChangedEventArgs e)
        {
            // ADDED fetches the page from the session by ID and loads it; REMOVED detaches it. Any
            // other change type only refreshes the list.
            switch (e.Type)
            {
                case AbstractChangedMessage.EChangeType.ADDED:
                    var session = ConnectionManager.getInstance().GuiSession;
                    var p = session.GetExecutorPageByID(e.ExecutorPageID);
                    this.loadExecutorPageFacade(p);
                    break;
                case AbstractChangedMessage.EChangeType.REMOVED:
                    this.closeExecutorPageFacade(e.ExecutorPageID);
                    break;
            }
            this.refreshListBox();
            // When the page map reports empty, the current page is reset and the executor area
            // cleared, so no controls stay bound to a removed page.
            if (_pageFacade.Empty())
            {
                _currentPage = null;
                refreshExecutorContainer();
            }
        }



        private void _executorListChanged(object sender, ReadOnlyCollection<IExecutorFacade> e)
        {
            var session = ConnectionManager.getInstance().GuiSession;
            // The sender is the page facade raising the event; only a change on the displayed page
            // rebuilds the grid.
            var p = (IExecutorPageFacade)sender;

            if (object.Equals(_currentPage, p.ID))
                this.refreshExecutorContainer();
        }

        private void onSelectedExecutorPageChanged(object sender, EventArgs e)
        {
            // Invoke blocks the calling thread until the UI thread has run the same handler.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => { this.onSelectedExecutorPageChanged(sender, e); }));
            }
            else
            {
                var session = ConnectionManager.getInstance().GuiSession;
                string selid = session.SelectedExecutorPage.ID;
                // The list entry is matched by page ID, since list items are rebuilt on every
                // refresh and are not the same objects as before.
                var sel = lstPages.Items.OfType<ListBoxItem>().FirstOrDefault(i => i.ID == selid);
                if (sel != null)
                    if (!object.ReferenceEquals(this.lstPages.SelectedItem, sel))
                    {
                        // SelectedIndexChanged is detached while selecting so the kernel's own
                        // selection is not sent back as a new setSelectedExecutorPage command.
                        // SelectedValueChanged still fires and updates _currentPage and the grid.
                        this.lstPages.SelectedIndexChanged -= new EventHandler(this.lstPages_SelectedIndexChanged);
                        this.lstPages.SelectedItem = sel;
                        this.lstPages.SelectedIndexChanged += new EventHandler(this.lstPages_SelectedIndexChanged);
                    }
            }
        }

        /**
         * Wird aufgerufen wenn sich ein <see cref="Lumos.GUI.Facade.Executor.IExecutorPageFacade"/>-parameter ändert.<br>
         * ggf. wird die Ansicht aktualisiert
         * 
         * @param sender das objekt, bei dem ein parameter geändert wurde
         * @param name der namen des parameters
         * @param value der neue wert
         */
        private void _pageParameterChanged(object sender, string name, object value)
        {
            // Handles both ParameterChanged and FacadeParameterChanged. "ColCount" rebuilds the
            // grid layout, "UIOrderIndex" re-sorts the list; other parameter names are ignored.
            switch (name)
            {
                case "ColCount":
                    this.refreshExecutorContainer();
                    break;
                case "UIOrderIndex":
                    this.refreshListBox();
                    break;
            }
        }


        /**
         * Eventhandler für namensänderungen einer <see cref="Lumos.GUI.Facade.Executor.IExecutorPageFacade"/>
         */
        private void ExecutorPage_NameChanged(object sender, string value)
        {
            // BeginInvoke queues the call without waiting, unlike the Invoke used by the other
            // handlers.
            if (lstPages.InvokeRequired)
                lstPages.BeginInvoke(new Action<object, string>(ExecutorPage_NameChanged), sender, value);
            else
            {
                this.refreshListBox();
            }
        }


        private void _executorChanged(object sender, ExecutorChangedEventArgs e)
        {

        }
        #endregion EventHandling

        #region Helper

        /**
         * leert die UIElemente.
         */
        private void clearListBox()
        {
            // Invoke re-enters this method on the UI thread and waits until the list is empty.
            if (lstPages.InvokeRequired) lstPages.Invoke(new Action(this.clearListBox));
            else
            {
                lock (lstPages)
                {
                    lstPages.Items.Clear();
                }
            }
        }

        /**
         * Aktualisiert die ListBox.
         */
        private void refreshListBox()
        {
            // Rebuilds every list item from the page map and tries to keep the selection.
            if (lstPages.InvokeRequired) lstPages.Invoke(new Action(this.refreshListBox));
            else
            {
                lock (lstPages)
                {
                    // BeginUpdate stops redrawing until EndUpdate, so clearing and refilling do
                    // not flicker.
                    this.lstPages.BeginUpdate();
                    var selected = this.lstPages.SelectedItem as ListBoxItem;
                    int oldIndex = this.lstPages.SelectedIndex;

                    this.lstPages.Items.Clear();
                    lock (_pageFacade)
                    {
                        // Order is UIOrderIndex ascending, then Name for pages with equal index.
                        foreach (var p in _pageFacade.Values
                            .OrderBy(c => c.UIOrderIndex)
                            .ThenBy(c => c.Name)
                            )
                        {
                            this.lstPages.Items.Add(new ListBoxItem(p.ID, p.Name));
                        }
                    }

                    // Selection rule: a single page is always selected; otherwise the previously
                    // selected page ID is reselected if still present; with no previous item but a
                    // valid old index, that index is kept, clamped to the last item. Example: old
                    // index 3 with 2 items left selects index 1.
                    if (this.lstPages.Items.Count == 1)
                    {
                        this.lstPages.SelectedIndex = 0;
                    }
                    else
                    if (selected != null)
                    {
                        var it = this.lstPages.Items.Cast<ListBoxItem>().FirstOrDefault(c => c.ID.Equals(selected.ID));
                        if (it != null)
                            this.lstPages.SelectedItem = it;
                    }
                    else
                        if (oldIndex >= 0)
                    {
                        if (this.lstPages.Items.Count > oldIndex)
                            this.lstPages.SelectedIndex = oldIndex;
                        else
                            this.lstPages.SelectedIndex = this.lstPages.Items.Count - 1;
                    }


                    this.lstPages.EndUpdate();
                }
            }
        }

        private void refreshExecutorContainer()
        {
            // Rebuilds the executor grid for _currentPage on the UI thread, reusing existing
            // controls where possible.
            if (this.InvokeRequired) this.Invoke(new Action(refreshExecutorContainer));
            else
            {

                if (string.IsNullOrEmpty(_currentPage))
                {
                    // ToList takes a snapshot because the controls are disposed while iterating.
                    // The facade is detached before Dispose so each control lets go of its
                    // executor.
                    foreach (var c in this.sc.Panel2.Controls.OfType<Lumos.GUI.Controls.ExecutorCtrl.Executor>().ToList())
                    {
                        c.ExecutorFacade = null;
                        c.Dispose();
                    }
                    this.sc.Panel2.Controls.Clear();
                    _executor.Clear();
                }
                else
                {
                    this.sc.Panel2.SuspendLayout();
                    IExecutorPageFacade page = _pageFacade[_currentPage];
                    // exe is the page's executor facades; its count decides how many Executor
                    // controls the grid needs.
                    var exe = page.GUIExecutors;
                    int colCount = page.ColumnCount;
                    lock (_executor)
                    {
                        int xPos = 0;
                        int yPos = 0;

                        int i = 0;
                        // Lays existing controls out row by row with colCount per row: x grows by
                        // each control's width, and after every colCount-th control x returns to 0
                        // and y grows by that control's height. Example: colCount 2, all 100x50
                        // gives (0,0), (100,0), (0,50), (100,50).
                        _executor.ForEach(e =>
                        {
                            e.Left = xPos;
                            e.Top = yPos;
                            int w = e.Width;
                            int h = e.Height;

                            if (++i % colCount == 0)
                            {
                                xPos = 0;
                                yPos += h;
                            }
                            else xPos += w;
                        });



                        int curSize, delta;
                        // delta is the facade count minus the control count, e.g. 5 facades and 3
                        // controls gives delta 2, so two new controls are added.
                        if ((delta = exe.Count - (curSize = _executor.Count)) != 0)
                        {
                            if (delta > 0)
                                for (i = 0; i < delta; ++i)
                                {
                                    var e = new Lumos.GUI.Controls.ExecutorCtrl.Executor();

                                    // New controls continue the grid from the position the layout
                                    // loop ended at, using curSize as the running count.
                                    e.Left = xPos;
                                    e.Top = yPos;

                                    _executor.Add(e);
                                    this.sc.Panel2.Controls.Add(e);

                                    int w = e.Width;
                                    int h = e.Height;
                                    if (++curSize % colCount == 0)
                                    {
                                        xPos = 0;
                                        yPos += h;
                                    }
                                    else xPos += w;
                                }
                            else
                                for (i = _executor.Count - 1; i >= curSize + delta; --i)
                                {
                                    var exe1 = _executor[i];
                                    _executor.Remove(exe1);
                                    this.sc.Panel2.Controls.Remove(exe1);
                                    exe1.ExecutorFacade = null;
                                    exe1.Dispose();
                                }
                        }

                        i = 0;
                        lock (exe)
                        {
                            // Binds facade i to control i in order; the setter is called only when
                            // the bound facade differs, so unchanged controls are not rebound.
                            exe.ForEach(f =>
                            {
                                if (_executor[i].ExecutorFacade != f)
                                    _executor[i].ExecutorFacade = f;
                                ++i;
                            }, false);
                        }
                    }
                    this.sc.Panel2.ResumeLayout();
                }
            }
        }




        /// <summary>
        /// Selecting an entry only tells the kernel which page is selected for this session; the
        /// displayed page is set by lstPages_SelectedValueChanged.
        /// </summary>
        private void lstPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = this.lstPages.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance(
                "Kernel", "setSelectedExecutorPage");
            cmd.execute(ConnectionManager.getInstance().GuiSession.Name, item.ID);
        }

        /// <summary>
        /// A null selection sets _currentPage to null, so refreshExecutorContainer then empties the
        /// grid.
        /// </summary>
        private void lstPages_SelectedValueChanged(object sender, EventArgs e)
        {
            if (this.lstPages.SelectedItem == null)
            {
                _currentPage = null;
            }
            else
            {
                _currentPage = ((ListBoxItem)this.lstPages.SelectedItem).ID;
            }

            this.refreshExecutorContainer();
        }

        /// <summary>
        /// Moves the selection one entry down. With no selection (index -1) and at least one item,
        /// this selects the first entry.
        /// </summary>
        private void cmdDown_Click(object sender, EventArgs e)
        {
            if (lstPages.SelectedIndex < lstPages.Items.Count - 1)
            {
                lstPages.SelectedIndex++;
            }
        }

        /// <summary>
        /// Moves the selection one entry up; at index 0 or with no selection nothing happens.
        /// </summary>
        private void cmdUp_Click(object sender, EventArgs e)
        {
            if (lstPages.SelectedIndex > 0)
            {
                lstPages.SelectedIndex--;
            }
        }



        /// <summary>
        /// Returns the control at the given grid position, or null for an index outside the list.
        /// </summary>
        private Lumos.GUI.Controls.ExecutorCtrl.Executor getExecutor(int index)
        {
            lock (_executor)
            {
                if (index >= 0 && index < _executor.Count)
                    return _executor[index];
            }
            return null;
        }

        #endregion Helper

        #region Page switching

        /**
         * wechselt zur vorherigen Page, ohne aktuelle Page zur ersten vorhandenen Page
         */
        private void previousPage()
        {
            // Uses the dictionary's order, not the sorted list box order. Without a known current
            // page the first entry is chosen; on the first page page stays null and switchTo does
            // nothing.
            IExecutorPageFacade page = null;
            lock (_pageFacade)
            {
                if (_currentPage != null && _pageFacade.ContainsKey(_currentPage))
                {
                    var index = _pageFacade.IndexOf(_pageFacade.Where(c => object.Equals(c.Value.ID, _currentPage)).Single());
                    if (--index >= 0)
                        page = _pageFacade.ElementAt(index).Value;
                }
                else
                    if (_pageFacade.Count > 0)
                    page = _pageFacade.ElementAt(0).Value;
            }

            this.switchTo(page);
        }


        /**
         * wechselt zur nächsten Page, ohne aktuelle Page zur letzten vorhandenen Page
         */
        private void nextPage()
        {
            // Mirror of previousPage: without a known current page the last entry is chosen, and
            // on the last page nothing changes.
            IExecutorPageFacade page = null;
            lock (_pageFacade)
            {
                if (_currentPage != null && _pageFacade.ContainsKey(_currentPage))
                {
                    var index = _pageFacade.IndexOf(_pageFacade.Where(c => object.Equals(c.Value.ID, _currentPage)).Single());
                    if (++index < _pageFacade.Count)
                        page = _pageFacade.ElementAt(index).Value;
                }
                else
                    if (_pageFacade.Count > 0)
                    page = _pageFacade.ElementAt(_pageFacade.Count - 1).Value;
            }

            this.switchTo(page);
        }

        /// <summary>
        /// Sets the shown page and rebuilds the grid without changing the list box selection or
        /// informing the kernel. A null page leaves everything as it is.
        /// </summary>
        private void switchTo(IExecutorPageFacade p)
        {
            if (p != null)
            {
                _currentPage = p.ID;
                this.refreshExecutorContainer();
            }
        }
        #endregion Page switching

        /// <summary>
        /// components holds the LED timer created in InitializeComponent, so disposing it stops
        /// that timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a split container whose left panel holds a group box with the page
        /// list and the previous and next buttons, and whose right panel scrolls automatically to
        /// hold the executor grid. It also wires the list and button event handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecutorView));
            this.tmrLedFlash = new System.Windows.Forms.Timer(this.components);
            this.sc = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new LumosControls.Controls.LumosGroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lstPages = new LumosControls.Controls.LumosListBox();
            this.cmdUp = new LumosControls.Controls.LumosButton();
            this.cmdDown = new LumosControls.Controls.LumosButton();
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            this.sc.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc
            // 
            this.sc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sc.Location = new System.Drawing.Point(-1, 0);
            this.sc.Name = "sc";
            this.sc.Panel1.Controls.Add(this.groupBox2);
            this.sc.Panel2.AutoScroll = true;
            this.sc.Size = new System.Drawing.Size(474, 379);
            this.sc.SplitterDistance = 130;
            this.sc.SplitterWidth = 6;
            this.sc.TabIndex = 6;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.MinimumSize = new System.Drawing.Size(0, 166);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(126, 373);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Executor Pages";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.Controls.Add(this.lstPages, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cmdUp, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cmdDown, 0, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(114, 348);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lstPages
            // 
            this.lstPages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.lstPages, 4);
            this.lstPages.FormattingEnabled = true;
            this.lstPages.HorizontalScrollbar = true;
            this.lstPages.Location = new System.Drawing.Point(3, 3);
            this.lstPages.Name = "lstPages";
            this.lstPages.Size = new System.Drawing.Size(108, 277);
            this.lstPages.TabIndex = 25;
            this.lstPages.SelectedIndexChanged += new System.EventHandler(this.lstPages_SelectedIndexChanged);
            this.lstPages.SelectedValueChanged += new System.EventHandler(this.lstPages_SelectedValueChanged);
            // 
            // cmdUp
            // 
            this.cmdUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.cmdUp, 4);
            this.cmdUp.Image = ResourceImages16.arrow_up_blue;
            this.cmdUp.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cmdUp.Location = new System.Drawing.Point(3, 291);
            this.cmdUp.Name = "cmdUp";
            this.cmdUp.Size = new System.Drawing.Size(108, 23);
            this.cmdUp.TabIndex = 26;
            this.cmdUp.Text = "previous";
            this.cmdUp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdUp.Click += new System.EventHandler(this.cmdUp_Click);
            // 
            // cmdDown
            // 
            this.cmdDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.cmdDown, 4);
            this.cmdDown.Image = ResourceImages16.arrow_down_blue;
            this.cmdDown.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cmdDown.Location = new System.Drawing.Point(3, 321);
            this.cmdDown.Name = "cmdDown";
            this.cmdDown.Size = new System.Drawing.Size(108, 23);
            this.cmdDown.TabIndex = 27;
            this.cmdDown.Text = "next";
            this.cmdDown.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdDown.Click += new System.EventHandler(this.cmdDown_Click);
            // 
            // ExecutorView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(470, 377);
            this.Controls.Add(this.sc);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MenuIconKey = "cube_grey";
            this.Name = "ExecutorView";
            this.TabText = "Executor";
            this.Text = "Executor";
            this.sc.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
