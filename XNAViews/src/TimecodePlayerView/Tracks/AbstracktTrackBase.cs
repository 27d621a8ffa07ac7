/*
 * Provides the shared base for timeline tracks: a 168-pixel header column on the left and a
 * landscape area to its right, with the header's top 40 pixels holding the top-level buttons and
 * the rows below holding the other controls. Init registers textures, builds the header buttons,
 * lets subclasses add theirs and then calls Inittilaize. The draw entry points paint backgrounds
 * and text before handing off to the subclass DrawHeader and DrawLandscape hooks. Mouse input is
 * split by x: header points go through ScreenToControl to the control that was hit, and landscape
 * points go to the OnMouse hooks. For IFades tracks, a fade drag starts in RaiseMouseDown, is
 * updated by RaiseMouseMove and ends in RaiseMouseUp.
 */
namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using org.symefen.lumos.XNAViews.TimecodePlayerView.Interfaces;
    using org.symefen.lumos.XNAViews.TimecodePlayerView.Tools;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using org.symefen.lumos.XNAViews.CustomCursor;
    using RectangleF = System.Drawing.RectangleF;

	public abstract class AbstracktTrackBase : Timecode.ITimecodeChild, IMouseInteractive
	{
        public const int ToggleButtonSize = 24;
        /// <summary>
        /// Text offsets inside the header row; the second line (ChildName) sits 14 pixels below the
        /// first (Name).
        /// </summary>
        private static Vector2 HEADER_STRING_VECTOR = new Vector2(5, 1);
        private static Vector2 HEADER_2ND_STRING_VECTOR = HEADER_STRING_VECTOR + new Vector2(0, 14);

        /// <summary>
        /// Fade type whose fades can be grabbed and dragged; RaiseMouseDown filters the IFades list
        /// by it to find the dragged fade's neighbours.
        /// </summary>
        protected Fade.EFadeType showFadeType;
        protected object tmpAddNewObject;

        #region Timearea
        /// <summary>
        /// TimeArea
        /// </summary>
        public struct TimeArea
        {
            /// <summary>
            /// Ticks is the start of the span and Area is its length, so the span ends at Ticks +
            /// Area.
            /// </summary>
            public long Ticks, Area;

            public TimeArea(long ticks, long area)
            {
                this.Ticks = ticks;
                // An area of long.MaxValue means "open to the end" and is shortened to MaxValue -
                // ticks so that Ticks + Area cannot overflow; e.g. ticks 100 gives an end of
                // exactly long.MaxValue.
                this.Area = area == long.MaxValue ? area - ticks : area;
            }

            public bool IsTimeInArea(long ticks)
            {
                // The span is open at the start and closed at the end, (Ticks, Ticks + Area]; e.g.
                // Ticks 10 and Area 5 accept 11 to 15 but not 10 or 16.
                return ticks > Ticks && !(ticks > Ticks + Area);
            }

            public long GetDistenceToTime(long ticks)
            {
                // Negative times are measured as 0.
                ticks = Math.Max(0, ticks);
                if (IsTimeInArea(ticks))
                    return 0;
                else
                {
                    // Distance to the nearer edge; e.g. Ticks 10, Area 5 and ticks 20 give min(10,
                    // 5) = 5. The excluded start itself yields 0 here.
                    return Math.Min(Math.Abs(Ticks - ticks), Math.Abs(Ticks + Area - ticks));
                }
            }
        }
        #endregion

        #region TrackChild

        /// <summary>
        /// Track Child.
        /// </summary>
        public abstract class TrackChild : IDisposable
        {
            /// <summary>
            /// Start tick; Selection sorts children by it and MovingChilds shifts it.
            /// </summary>
            public abstract long Ticks { get; set; }

            /// <summary>
            /// End tick; MovingChilds uses the last selected child's end to size the moved block.
            /// </summary>
            public abstract long TicksEnd { get; set; }

            /// <summary>
            /// Selected
            /// </summary>
            public bool Selected { get; private set; }

            /// <summary>
            /// Select this instance.
            /// </summary>
            public void Select()
            {
                this.Selected = true;
            }

            /// <summary>
            /// Used by Select when the parent is in ESelectionMode.Select.
            /// </summary>
            public void ToggleSelect()
            {
                this.Selected = !this.Selected;
            }

            /// <summary>
            /// Deselect this instance.
            /// </summary>
            public void Deselect()
            {
                this.Selected = false;
            }

            /// <summary>
            /// Dispose this instance.
            /// </summary>
            public void Dispose()
            {
                // Only forwards to OnDispose, so subclasses put their cleanup there.
                this.OnDispose();
            }

            /// <summary>
            /// On dispose.
            /// </summary>
            protected virtual void OnDispose() { }
        }
        #endregion

        #region Abstract Properties

        public abstract string Name { get; set; }

        /// <summary>
        /// Gets the ID.
        /// </summary>
		public abstract string ID { get; }

        /// <summary>
        /// Gets the index.
        /// </summary>
		public abstract int Index { get; }

        /// <summary>
        /// Childs
        /// </summary>
		public abstract ICollection<TrackChild> Childs { get; }

        /// <summary>
        /// Calculates the total length.
        /// </summary>
        /// <value>The total length.</value>
		public abstract TimeSpan TotalLength { get; }
        #endregion

        #region Abstracts
        /// <summary>
        /// Called by Init after the base header controls exist.
        /// </summary>
        protected abstract void Inittilaize();
        /// <summary>
        /// Called after the header background and names are drawn and before the controls, so the
        /// controls stay on top.
        /// </summary>
        protected abstract void DrawHeader(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, int negY);
        /// <summary>
        /// Called after the landscape background has been filled.
        /// </summary>
        protected abstract void DrawLandscape(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Matrix matrix, long ElapsedTicks, int negY);
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the child.
        /// </summary>
        /// <value>The name of the child.</value>
        public virtual string ChildName { get; set; }

        /// <summary>
        /// Stored editing mode; SetModeToAdd and SetModeToEdit change it, and the Mode getter can
        /// override it.
        /// </summary>
        private EMode mode = EMode.Edit;
		/// <summary>
		/// Gets the mode
		/// </summary>
		public EMode Mode
		{
			// Lock wins over everything else, then Minimized or a parent in Play mode forces Play,
			// and only otherwise is the stored mode returned; e.g. a locked, minimized track
			// reports Lock.
			get
			{
                if (Lock)
                    return EMode.Lock;
                else if (Minimized || Parent.Mode == EMode.Play)
                    return EMode.Play;
				else
				{
                    return this.mode;
				}
			}
		}

		/// <summary>
		/// Header and landscape colours fall back to black, and the foreground to white, while no
		/// ParentView is set.
		/// </summary>
		internal Color XnaBackgroundColorHeader
		{
			get
			{
                if (ParentView == null)
                    return Color.Black;
                else
                    return ParentView.XnaTrackBackgroundColorHeader;
			}
		}

		internal Color XnaBackgroundColorHeaderName
		{
			get
			{
                if (ParentView == null)
                    return Color.Black;
				else
					return ParentView.XnaTrackBackgroundColorHeaderName;
			}
		}

		internal Color XnaBackgroundColorLandscape
		{
			get
			{
                if (ParentView == null)
                    return Color.Black;
				else
					return ParentView.XnaTrackBackgroundColorLandscape;
			}
		}

		internal Color XnaForegroundColor
		{
			get
			{
                if (ParentView == null)
                    return Color.White;
				else
					return ParentView.XnaTrackForegroundColor;
			}
		}

        /// <summary>
        /// Controls drawn and hit-tested below the 40-pixel header row; their coordinates are
        /// relative to that row's bottom edge.
        /// </summary>
        private readonly IList<Control> controls = new List<Control>();

		/// <summary>
		/// Each call wraps the live list in a new read-only view, so callers can read the list but
		/// must use AddNewControl to add to it.
		/// </summary>
		public ICollection<Control> Controls
		{
			get
			{
				return new ReadOnlyCollection<Control>(this.controls);
			}
		}

        /// <summary>
        /// Controls drawn in the top 40-pixel row, using coordinates relative to the track's top
        /// edge.
        /// </summary>
        private readonly IList<Control> topLevelControls = new List<Control>();

        public ICollection<Control> TopLevelControls
        {
            get
            {
                return new ReadOnlyCollection<Control>(this.topLevelControls);
            }
        }

		public bool Minimized 
		{ 
			get; 
			set; 
		}

		public bool Lock 
		{ 
			get; 
			set; 
		}

        /// <summary>
        /// Subclasses override this to ask for a taller track.
        /// </summary>
        protected virtual int height
        {
            get { return 40; }
        }
		/// <summary>
		/// Never less than 40, and exactly 40 when minimized; e.g. height 30 gives 40, while 120
		/// gives 120, or 40 if minimized.
		/// </summary>
		public int Height
		{
			get
			{
                if (Minimized)
                    return 40;
                else
                    return Math.Max(this.height, 40);
			}
		}        

		public int Width
		{
			get
			{
                // Without a ParentView the width is just the header column.
                return ParentView != null ? ParentView.Width : 168;
			}
		}  

		/// <summary>
		/// Track-local rectangle at the origin; IMouseInteractive.IntersectsWith tests against it.
		/// </summary>
		public RectangleF Bounds
		{
			get
			{
				return new RectangleF(0, 0, Width, Height);
			}
		}

		public bool Off
		{
			get;
			set;
		}

		public bool Solo
		{
			get;
			set;
		}

        public bool CanInteract
		{
			get
			{
                // Always false in Lock mode; otherwise true while a fade drag has set canInteract
                // or while any control reports it can interact.
                return this.Mode != EMode.Lock && (this.canInteract || this.Controls.Any(c => c.CanInteract));
			}
		}

		public bool InAction
		{
			get
			{
                // A control being busy counts only while the pointer is over this track.
                return this.Controls.Any(c => c.InAction) && MouseOver;
			}
		}

        
        bool mouseOver = false;

        public bool MouseOver
		{
			get
			{
                return this.mouseOver;
			}
			// Raises MouseEnter only on a false-to-true change; nothing is raised when it becomes
			// false, because RaiseMouseLeave handles leaving.
			private set
			{
                if (this.mouseOver != value)
				{
                    this.mouseOver = value;
                    if (this.mouseOver)
					{
                        ((IMouseInteractive)this).RaiseMouseEnter();
					}
				}
			}
		}

        bool mouseOverLandscape = false;

        public bool MouseOverLandscape
		{
			get
			{
                // Reported only while MouseOver is also true, so a stale landscape flag is hidden
                // once the pointer has left.
                return this.mouseOverLandscape && MouseOver;
			}
			private set
			{
                this.mouseOverLandscape = value;
			}
		}

        /// <summary>
        /// Set true when a fade drag begins in RaiseMouseDown and false when it ends in
        /// RaiseMouseUp, keeping CanInteract true in between.
        /// </summary>
        protected bool canInteract { get; set; }

        /// <summary>
        /// Controls-Control in action.
        /// </summary>
		internal IMouseInteractive ControlInAction { get; set; }

        public List<TrackChild> Selection
        {
            get
            {
                // Rebuilt on each read and sorted by start tick, so First() is the earliest
                // selected child; MovingChilds and Select rely on that.
                return this.Childs.Where(c => c.Selected).OrderBy(c=> c.Ticks).ToList();
            }
        }

        public void ClearSelection()
        {
            this.Selection.ForEach(c => c.Deselect());
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Fades of the MASTER type are the draggable ones until a subclass changes showFadeType.
        /// </summary>
        public AbstracktTrackBase() : base()
        {
            this.showFadeType = Fade.EFadeType.MASTER;
        }
        #endregion

        #region Methodes

        /// <summary>
        /// Base controls are added first (with OnAddControls inside), and only then does the
        /// subclass initialize, so subclasses can rely on the header buttons existing.
        /// </summary>
        protected sealed override void Init()
        {
            this.AddControls(AbstracktTrackBase.ToggleButtonSize);
            this.Inittilaize();
        }

        private void AddControls(int TBSize = ToggleButtonSize)
        {
            // Each instance registers the same texture keys in the shared TextureManager; the keys
            // below must match these names.
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_MAXIMIZE", ContentManager.Load<Texture2D>("maximize_18px"));
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_MINIIMIZE", ContentManager.Load<Texture2D>("minimize_18px"));
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_LOCK", ContentManager.Load<Texture2D>("lock_18px"));
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_UNLOCK", ContentManager.Load<Texture2D>("unlock_18px"));
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_ADD", ContentManager.Load<Texture2D>("add"));
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_OFF", ContentManager.Load<Texture2D>("on_off"));
            TextureManager.getInstance().AddTexture(GraphicsDevice, "TIMECODEPLAYER_SOLO", ContentManager.Load<Texture2D>("solo"));

            // Top-row buttons are 75% of the given size, e.g. 24 gives 18. That puts Maximize at x
            // = 168 - 18 = 150 and Lock at x = 168 - 36 = 132.
            var bts = (int)(TBSize * 0.75);

            // Maximize
            var maximize = new ToggleButton(new Vector2(bts, bts), new Vector2(168 - bts, 0), "TIMECODEPLAYER_MAXIMIZE")
            {
                Name = "MAXIMIZE"
            };
            maximize.SetTextureActivatedKey("TIMECODEPLAYER_MINIIMIZE");
            // The button shows "maximized" when not minimized; its handler sets Minimized to the
            // opposite of Activated.
            maximize.Activated = !this.Minimized;
            maximize.OnActivatedChanged += maximize_OnActivatedChanged;
            AddNewTopLevelControl(maximize);

            // Lock / Unlock Control
            var lockControl = new ToggleButton(new Vector2(bts, bts), new Vector2(168 - (bts * 2), 0), "TIMECODEPLAYER_LOCK")
            {
                Name = "LOCK"
            };
            lockControl.SetTextureActivatedKey("TIMECODEPLAYER_UNLOCK");
            lockControl.Activated = this.Lock;
            lockControl.OnActivatedChanged += lock_OnActivatedChanged;
            AddNewTopLevelControl(lockControl);

			// Add-Button
			var addButton = new DropDownButton(new Vector2(TBSize, TBSize), Vector2.Zero, "TIMECODEPLAYER_ADD")
			{
                Name = "ADD"
			};
            addButton.OnActivatedChanged += OnAddClicked;
            AddNewControl(addButton);

			// The Add, Off and Solo buttons sit side by side at x = 0, 24 and 48 (with the default
			// size) in the controls row.
			var offButton = new ToggleButton(new Vector2(TBSize, TBSize), new Vector2(TBSize * 1, 0), "TIMECODEPLAYER_OFF")
			{
                Name = "OFF"
			};
			offButton.Activated = this.Off;
			offButton.OnActivatedChanged += off_OnActivatedChanged;
			AddNewControl(offButton);

			var soloButton = new ToggleButton(new Vector2(TBSize, TBSize), new Vector2(TBSize * 2, 0), "TIMECODEPLAYER_SOLO")
			{
                Name = "SOLO"
			};
			soloButton.Activated = this.Solo;
			soloButton.OnActivatedChanged += solo_OnActivatedChanged;
			AddNewControl(soloButton);

			var totalLabel = new Label(new Vector2(0, TBSize), new Vector2(0, TBSize), FontManager.getInstance().LabelFont, true)
			{
                Name = "TOTAL_LENGTH"
			};
			// Text is built once from TotalLength when the label is made, as
			// hours:minutes:seconds.milliseconds, e.g. "Length: 00:01:05.250".
			totalLabel.Text = string.Format("Length: {0}", this.TotalLength.ToString(@"hh\:mm\:ss\.fff"));
			AddNewControl(totalLabel);

            // Runs before the Parent loops below, so controls added by subclasses also get this
            // track as Parent.
            this.OnAddControls(TBSize);

            foreach (var c in topLevelControls){
                c.Parent = this;
            }

            foreach (var c in controls){
                c.Parent = this;
            }
		}

        protected virtual void OnAddControls(int TBSize = ToggleButtonSize)
        {
            // Override
        }

        /// <summary>
        /// Regular controls take the header background colour and top-level ones the name-strip
        /// colour.
        /// </summary>
        public void AddNewControl(Control control){
            control.Color = XnaBackgroundColorHeader;
            AddControl(control);
        }

        private void AddControl(Control control){
            lock (this.controls){
                // A control whose Name is already in use is silently dropped, so the first control
                // with a given name wins; the Contains check also stops the same instance from
                // being added twice.
                if (this.controls.Any(c => c.Name == control.Name))
                    return;

                if (!this.controls.Contains(control))
                {
                    this.controls.Add(control);
                }
            }
        }

        public void AddNewTopLevelControl(Control topLevelControl)
        {
            topLevelControl.Color = this.XnaBackgroundColorHeaderName;
            AddTopLevelControl(topLevelControl);
        }

        private void AddTopLevelControl(Control topLevelControl)
        {
            lock (this.topLevelControls)
            {
                if (this.topLevelControls.Any(c => c.Name == topLevelControl.Name))
                    return;

                if (!this.topLevelControls.Contains(topLevelControl))
                {
                    this.topLevelControls.Add(topLevelControl);
                }
			}
        }

        /// <summary>
        /// Sets the mode to add.
        /// </summary>
        protected void SetModeToAdd()
        {
            // EMode is combined as flags here, so Add mode still carries Edit.
            this.mode = EMode.Edit | EMode.Add;
        }

        /// <summary>
        /// Sets the mode to edit.
        /// </summary>
        protected void SetModeToEdit()
        {
            this.mode = EMode.Edit;
        }

        internal void DrawHeaderInternal(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, int negY)
		{
            // Fills in parameters on the shared header shader from ShaderManager.
            var eff = ShaderManager.getInstance().HeaderShader;
			eff.Parameters["WIDTH"].SetValue(168);
			eff.Parameters["HEIGHT"].SetValue(GraphicsDevice.Viewport.Height);
            eff.Parameters["MINHEIGHT"].SetValue(40);
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, null);
            // Header --> 0 - 40
            spriteBatch.Draw(SimpleTexture, new Vector2(0, negY), null, this.XnaBackgroundColorHeader, 0, Vector2.Zero, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height- negY), SpriteEffects.None, 0);

            // Both fills start at y = negY and stretch a SimpleTexture by a scale vector. This
            // second one is 40 - negY tall, so the name strip always ends at y = 40; e.g. negY 10
            // fills 10 to 40.
            spriteBatch.Draw(SimpleTexture, new Vector2(0, negY), null, this.XnaBackgroundColorHeaderName, 0, Vector2.Zero, new Vector2(GraphicsDevice.Viewport.Width, 40 - negY), SpriteEffects.None, 0);
            
            spriteBatch.End();
            // A second batch with alpha blending draws the text over the opaque-style backgrounds.
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
            
            spriteBatch.DrawString(FontManager.getInstance().StandartHeaderFont, this.Name, HEADER_STRING_VECTOR + new Vector2(0, negY), this.XnaForegroundColor);
            if (!string.IsNullOrEmpty(this.ChildName))
            {
                spriteBatch.DrawString(FontManager.getInstance().StandartHeaderFont, this.ChildName, HEADER_2ND_STRING_VECTOR + new Vector2(0, negY), this.XnaForegroundColor);
            }

			spriteBatch.End();

			// The subclass draws between the base background and the controls.
			this.DrawHeader(GraphicsDevice, spriteBatch, negY);

			this.drawControls(GraphicsDevice, spriteBatch, negY);
		}

		private void drawControls(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, int negY)
		{
			// The original viewport is saved before the loop overwrites it, so the top-level row
			// can be drawn at the original origin.
			var vpx = GraphicsDevice.Viewport.X;
			var vpy = GraphicsDevice.Viewport.Y;
			var vpw = GraphicsDevice.Viewport.Width;

            // Controls below the header row are drawn only when they have room (viewport taller
            // than 40) and the track is not minimized.
            if (this.controls.Count > 0 && GraphicsDevice.Viewport.Height > 40 && !Minimized)
			{
				var xx = GraphicsDevice.Viewport.X;
				var yy = GraphicsDevice.Viewport.Y + 40;
				var ww = GraphicsDevice.Viewport.Width;
				var hh = GraphicsDevice.Viewport.Height - 40 - negY;

				// Ersten Draw durchlaufen
				for (int i = this.controls.Count - 1; i >= 0; i--) 
				{
                    Control control = this.controls[i];

					// The viewport is reset before every control so each one draws in the same
					// region below the header row, whatever the previous one did.
					ParentView.SetViewport(xx, yy, ww, hh);
					control.Draw(GraphicsDevice, spriteBatch, negY);
				}
			}

            if (this.topLevelControls.Count > 0)
            {
                foreach (var c in this.topLevelControls)
                {
                    // The top-level row uses a 40-tall viewport at the saved origin and negY 0, so
                    // it does not scroll with negY.
                    ParentView.SetViewport(vpx, vpy, vpw, 40);
                    c.Draw(GraphicsDevice, spriteBatch, 0);
                }
            }
        }

		internal void DrawLandscapeInternal(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Matrix matrix, long ElapsedTicks, int negY)
		{
			// Opaque background at layer depth 1 through the landscape shader, drawn before the
			// subclass content.
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, SamplerState.LinearClamp, null, null, ShaderManager.getInstance().LandscapeShader);
			spriteBatch.Draw(SimpleTexture, new Vector2(0, negY), null, this.XnaBackgroundColorLandscape, 0, Vector2.Zero, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height - negY), SpriteEffects.None, 1);
			spriteBatch.End();

			this.DrawLandscape(GraphicsDevice, spriteBatch, matrix, ElapsedTicks, negY);
		}
        #endregion

        #region MouseEvents (INTERNAL)
        /// <summary>
        /// In the header column, a non-interactive (e.g. locked) track still passes clicks in the
        /// top 40 rows, so the Lock and Maximize buttons keep working. In the landscape, the
        /// selection is cleared first when the parent's selection mode is None, and then
        /// OnMouseClick runs.
        /// </summary>
        void IMouseInteractive.RaiseMouseClick(Point point)
        {
            if (point.X < 168)
            {
                if (!this.CanInteract && point.Y > 40)
                    return;

                var o = this.ScreenToControl(point);
                if (o.Value != null)
                {
                    o.Value.RaiseMouseClick(o.Key);
                }
            }
            else
            {
                if (this.CanInteract)
                {
                    if (Mode != EMode.Lock)
                    {
                        if (this.Parent.SelectionMode == ESelectionMode.None)
                        {
                            this.ClearSelection();
                        }
                        this.OnMouseClick(point);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike a click, double-clicks are ignored entirely while CanInteract is false.
        /// </summary>
        void IMouseInteractive.RaiseMouseDoubleClick(Point point)
        {
            if (!this.CanInteract)
                return;

            if (point.X < 168)
            {
                var o = this.ScreenToControl(point);
                if (o.Value != null)
                {
                    o.Value.RaiseMouseDoubleClick(o.Key);
                }
            }
            else
            {
                if (Mode != EMode.Lock)
                    this.OnMouseDoubleClick(point);
            }
        }

        void IMouseInteractive.RaiseMouseUp(Point point)
        {
            if (!this.CanInteract)
                return;

            if (point.X < 168)
            {
                var o = this.ScreenToControl(point);
                if (o.Value != null)
                {
                    o.Value.RaiseMouseUp(o.Key);
                }
            }
            else
            {

                // A control that captured the press gets the release even though the pointer is
                // now in the landscape.
                if (this.ControlInAction != null)
                {
                    this.ControlInAction.RaiseMouseUp(point);
                    this.ControlInAction = null;
                }

                if (Mode != EMode.Lock){

                    this.OnMouseUp(point);

                    // Ends a fade drag: tick and value are placed as in RaiseMouseMove, then
                    // MovingFade and canInteract are cleared so later moves no longer drag it.
                    if (this is IFades)
                    {
                        var fts = (IFades)this;
                        if (fts.ShowFade && fts.MovingFade != null)
                        {   
                            var t = TimecodePlayerView.ScreenToTicks(ParentView, point.X);
                            var fa = Height / fts.FadeTopOffset / Height;
                            // The value rises toward the top of the track: v = (1 - y / Height) /
                            // fa, clamped to 0..1; e.g. with fa 0.5, y at Height / 2 gives 1.
                            var v = (1 - ((double)point.Y / Height)) / fa;

                            fts.MovingFade.SetTicks(Math.Min(Math.Max(fts.MovingFadeMinTicks, t), fts.MovingFadeMaxTicks));
                            fts.MovingFade.SetValue(Math.Min(Math.Max(0, v), 1));

                            fts.MovingFade = null;
                            this.canInteract = false;


                        }
                    }
                }
            }
        }

        /// <summary>
        /// The subclass sees the press first, and then a fade under the pointer may start a drag.
        /// </summary>
        void IMouseInteractive.RaiseMouseDown(Point point)
        {
            if (!this.CanInteract)
                return;

            if (point.X < 168)
            {
                var o = this.ScreenToControl(point);
                if (o.Value != null)
                {
                    o.Value.RaiseMouseDown(o.Key);
                }
            }
            else
            {
                if (Mode != EMode.Lock){

                    this.OnMouseDown(point);

                    if (this is IFades)
                    {
                        if (((IFades)this).ShowFade)
                        {
                            // Looks up a fade at the pointer's tick and height; null means the
                            // press starts no drag.
                            var selectedFade = Tools.ScreenTickToFade(this, TimecodePlayerView.ScreenToTicks(ParentView, point.X), point.Y);
                            if (selectedFade != null)
                            {
                                var fts = (IFades)this;
                                var d = ParentView.TrackToScreen(this);

                                // Clips the system cursor to the landscape part of the track and
                                // to its lower band of Height / FadeTopOffset pixels in screen
                                // space; e.g. Height 120 and FadeTopOffset 2 give a 60-pixel band
                                // starting 60 below the track top.
                                var xLeft = d.X + 168 + 1;
                                var yTop = d.Y + (int)(Height * (1f - 1f / fts.FadeTopOffset));
                                var wWidth = Width - 168 - 1;
                                var hHeight = (int)(Height / fts.FadeTopOffset);
                                
                                System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(xLeft, yTop, wWidth, hHeight);

                                fts.MovingFade = selectedFade;

                                // The drag is bounded by the neighbouring fades of the shown type,
                                // with 0 and TotalLength at the ends; e.g. with fades at 100, 200
                                // and 300, grabbing 200 allows 100 to 300.
                                var el = fts.Fades.Where(f => f.FadeType == this.showFadeType).ToList();
                                var idx = el.IndexOf(selectedFade);

                                fts.MovingFadeMinTicks = 0;
                                fts.MovingFadeMaxTicks = this.TotalLength.Ticks;

                                if (selectedFade != el.First())
                                {
                                    fts.MovingFadeMinTicks = el[idx - 1].Ticks;
                                }

                                if (selectedFade != el.Last())
                                {
                                    fts.MovingFadeMaxTicks = el[idx + 1].Ticks;
                                }

                                // Keeps CanInteract true until RaiseMouseUp ends the drag.
                                this.canInteract = true;
                            }
                    	}
                    }
                }
            }
        }

        void IMouseInteractive.RaiseMouseMove(Point point)
        {
            if (!this.CanInteract)
                return;

            // The first move over the track raises MouseEnter through the setter.
            this.MouseOver = true;

            // All controls in both lists that currently think the pointer is over them.
            var children = this.Controls
                .OfType<IMouseInteractive>().Where(t => t.MouseOver)
                .Concat(this.TopLevelControls.OfType<IMouseInteractive>().Where(t => t.MouseOver)).ToList();
             
            // part of track
            if (point.X < 168)
            {
                // In the header column, every hovered control except the hit one gets MouseLeave
                // before the hit one gets the move.
                this.mouseOverLandscape = false;
                var o = this.ScreenToControl(point);
                if (o.Value != null)
                {
                    // found
                    children.Remove(o.Value);
                    children.ForEach(t => t.RaiseMouseLeave());

                    o.Value.RaiseMouseMove(o.Key);
                }
                else
                { 
                    // not found
                    var tt = this.Controls.FirstOrDefault(c => c.InAction);
                    // With no control under the pointer, only the first busy control is told to
                    // leave; other hovered controls keep their state.
                    if (tt != null)
                    {
                        ((IMouseInteractive)tt).RaiseMouseLeave();
                    }
                }
            }
            else
            {
                // Moving into the landscape makes every hovered header control leave.
                children.ForEach(t => t.RaiseMouseLeave());

                this.mouseOverLandscape = true;
                if (this.Mode != EMode.Lock)
                {

                    this.OnMouseMove(point);

                    if (this is IFades)
                    {
                        var fts = (IFades)this;
                        if (fts.ShowFade && fts.MovingFade != null)
                        {
                            // While dragging a fade, shows the "Move" cursor from
                            // CustomCursorManager and updates the fade live with the same clamping
                            // as the release.
                            System.Windows.Forms.Cursor.Current = CustomCursorManager.getInstance()
                                .Cursors.Find(k => String.Equals(k.Key, "Move")).Value;

                            var t = TimecodePlayerView.ScreenToTicks(ParentView, point.X);
                            var fa = Height / fts.FadeTopOffset / Height;
                            var v = (1 - ((double)point.Y / Height)) / fa;

                            fts.MovingFade.SetTicks(Math.Min(Math.Max(fts.MovingFadeMinTicks, t), fts.MovingFadeMaxTicks));
                            fts.MovingFade.SetValue(Math.Min(Math.Max(0, v), 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the leave on to hovered controls, then resets both hover flags before the
        /// subclass hook runs.
        /// </summary>
        void IMouseInteractive.RaiseMouseLeave()
        {
            if (!this.CanInteract)
                return;

            var children = this.Controls
                .OfType<IMouseInteractive>().Where(t => t.MouseOver)
                .Concat(this.TopLevelControls.OfType<IMouseInteractive>().Where(t => t.MouseOver)).ToList();

            children.ForEach(c => c.RaiseMouseLeave());

            this.MouseOver = false;

            this.mouseOverLandscape = false;

            this.OnMouseLeave();
        }

        void IMouseInteractive.RaiseMouseEnter()
        {
            if (!this.CanInteract)
                return;

            this.OnMouseEnter();
        }

        /// <summary>
        /// Empty hooks for subclasses; the Raise methods call them only for landscape points and
        /// never in Lock mode.
        /// </summary>
        protected virtual void OnMouseClick(Point point)
        {
        }

        protected virtual void OnMouseDoubleClick(Point point)
        {
        }

        protected virtual void OnMouseUp(Point point)
        {

        }

        protected virtual void OnMouseDown(Point point)
        {
        }

        protected virtual void OnMouseMove(Point point)
        {
        }

        protected virtual void OnMouseLeave()
        {
        }

        protected virtual void OnMouseEnter()
        {
        }

        /// <summary>
        /// Moves the whole selection as one block so that its first child follows the drag and
        /// snaps into a reachable time area; the others keep their offsets. Nothing happens without
        /// a selection, a moving child or a non-zero mouse-down point.
        /// </summary>
        protected void MovingChilds(long screenTicks, TrackChild firstMovingChild, Point mouseDownPoint, long mouseDownChildStartTick, TimeArea[] reachableTimeAreas)
        {
            var selChilds = this.Selection;
            if (firstMovingChild != null && selChilds != null && mouseDownPoint != Point.Zero)
            {
                if (selChilds.Count == 0)
                    return;

                var fromTicks = selChilds.First().Ticks;
                var toTicks = selChilds.Last().TicksEnd;
                var durationAll = toTicks - fromTicks;

                // tickDif is the tick under the mouse-down point minus the current tick, so
                // startTicks is the original start plus the drag; e.g. mouse-down tick 1000, now
                // 1300 and original start 500 give 800.
                var tickDif = TimecodePlayerView.ScreenToTicks(this.ParentView, mouseDownPoint.X) - screenTicks;
                var startTicks = mouseDownChildStartTick - tickDif;

                // Areas are ranked by distance to the wanted start, keeping those long enough for
                // the block, i.e. 0 < durationAll <= Area; a zero-length block fits nowhere and is
                // not moved.
                var possibleTAreas = reachableTimeAreas.OrderBy(s => s.GetDistenceToTime(startTicks)).Where(s => s.IsTimeInArea(s.Ticks + durationAll)).ToList();

                if (possibleTAreas.Count == 0)
                    return;

                // Clamps the start so the block lies within the nearest fitting area; e.g. area 0
                // with length 1000, block 300 and wanted 800 give min(700, 800) = 700.
                var nextGoodStart = Math.Max(possibleTAreas[0].Ticks, Math.Min(possibleTAreas[0].Ticks + possibleTAreas[0].Area - durationAll, startTicks));                
                    
                // betw is the old start minus the new one; the other selected children are shifted
                // by the same amount, e.g. 500 to 700 gives betw -200, moving each of them +200.
                var betw = firstMovingChild.Ticks;
                firstMovingChild.Ticks = nextGoodStart;
                betw -= nextGoodStart;

                foreach (var c in selChilds)
                {
                    if (c != firstMovingChild)
                    {
                        c.Ticks = c.Ticks - betw;
                    }
                }
            }
        }
        #endregion

        #region MouseEvents and more controls

        /// <summary>
        /// Hit test in track-local coordinates. Controls are tried first at y - 40, then top-level
        /// controls at the raw point, and the first hit in list order wins. The key is the point in
        /// the hit control's space. Landscape points and misses return (Point.Zero, null).
        /// </summary>
        private KeyValuePair<Point, IMouseInteractive> ScreenToControl(Point point)
        {
            // Point ist relativ zum Track
            if (point.X < 168)
            {
                var realPoint = new Point(point.X, point.Y - 40);

                foreach (IMouseInteractive c in this.controls)
                {
                    if (c.IntersectsWith(new RectangleF(realPoint.X, realPoint.Y, 1, 1)))
                    {
                        return new KeyValuePair<Point, IMouseInteractive>(realPoint, c);
                    }
                }

                foreach (IMouseInteractive c in this.topLevelControls)
                {
                    if (c.IntersectsWith(new RectangleF(point.X, point.Y, 1, 1)))
                    {
                        return new KeyValuePair<Point, IMouseInteractive>(point, c);
                    }
                }
            }

            return new KeyValuePair<Point, IMouseInteractive>(Point.Zero, null);
        }


        /// <summary>
        /// Inverse of ScreenToControl's offset: controls below the header row are 40 pixels further
        /// down than top-level ones.
        /// </summary>
        internal Point ControlToScreen(Control control)
        {
            var pos = this.ParentView.TrackToScreen(this);
            if (this.controls.Contains(control))
                return new Point((int)(pos.X + control.X), (int)(pos.Y + 40 + control.Y));
            else
                return new Point((int)(pos.X + control.X), (int)(pos.Y + control.Y));
        }

        /// <summary>
        /// The extra arguments are ignored; only the track's own Bounds are tested.
        /// </summary>
        bool IMouseInteractive.IntersectsWith(RectangleF rectangle, params float[] x)
        {
            return rectangle.IntersectsWith(this.Bounds);
        }

		/// <summary>
		/// Each toggle handler copies its button's Activated state into the matching property;
		/// maximize stores the inverse as Minimized.
		/// </summary>
		private void maximize_OnActivatedChanged(object sender, EventArgs e)
		{
            var status = ((ToggleButton)sender).Activated;
            this.Minimized = !status;
		}

		private void lock_OnActivatedChanged(object sender, EventArgs e)
		{
            var status = ((ToggleButton)sender).Activated;
            this.Lock = status;
		}

        protected virtual void OnAddClicked(object sender, EventArgs e)
        {
            // Override
        }

		private void off_OnActivatedChanged(object sender, EventArgs e)
		{
            var status = ((ToggleButton)sender).Activated;
            this.Off = status;
		}

		private void solo_OnActivatedChanged(object sender, EventArgs e)
		{
            var status = ((ToggleButton)sender).Activated;
            this.Solo = status;
		}
        #endregion



        /// <summary>
        /// The parent's selection mode picks the behaviour. None adds the child (RaiseMouseClick
        /// has cleared the rest), and Select toggles it. Any other mode selects a range: the
        /// earliest child in ParentView.Selection is the anchor, this track's other children are
        /// deselected, and those starting in (anchor, tick at x] or (tick at x, anchor] are
        /// selected. E.g. anchor 100 and x at 500 select starts 101 to 500, and an equal tick
        /// selects nothing more.
        /// </summary>
        protected void Select(TrackChild child, int x)
        {
            if (this.Parent.SelectionMode == ESelectionMode.None)
            {
                child.Select();
            }
            else if (this.Parent.SelectionMode == ESelectionMode.Select)
                child.ToggleSelect();
            else
            {
                var selChilds = this.ParentView.Selection;
                if (selChilds.Count > 0)
                {
                    var fromTicks = this.ParentView.Selection.First().Ticks;
                    var toTicks = TimecodePlayerView.ScreenToTicks(this.ParentView, x);

                    this.Childs.Where(c => c != selChilds.First()).ToList().ForEach(c => c.Deselect());

                    if (fromTicks < toTicks)
                        this.Childs.Where(c => fromTicks < c.Ticks && !(toTicks < c.Ticks)).ToList().ForEach(c => c.Select());
                    else
                        if (fromTicks > toTicks)
                            this.Childs.Where(c => (fromTicks >= c.Ticks && toTicks < c.Ticks)).ToList().ForEach(c => c.Select());
                }
            }
        }
	}
}
