/*
 * Keeps a timeline track of execute markers and fade points, draws them, and lets the user add and
 * drag them with the mouse. Executes and fades live in private lists, and the public views return
 * copies sorted by ticks. Choosing an entry in the add dropdown sets addType, and
 * loadTMPAddNewObject turns that into a preview object in tmpAddNewObject. Mouse moves reposition
 * the preview, and a click commits it through AddNewExecute or AddNewFade and then creates a fresh
 * preview. The other mouse handlers hit-test executes through ScreenToInteractive and fall back to
 * the base track when nothing is hit, while refreshLabels keeps the header labels in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Interfaces;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tools;
using RectangleF = System.Drawing.RectangleF;
using System.Collections.ObjectModel;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    public class ExecutorTrack : AbstracktTrackBase, IFades
    {
        public override string Name { get { return name; } set { name = value; } }
        public override string ChildName { get { return childName; } set { childName = value; } }
        public override string ID { get { return id; } }
        public override int Index { get { return index; } }

        /// <summary>
        /// The track's height is fixed at 136, and the drawing and hit-testing code derives the
        /// execute row (Height / 4) and the fade value scale from it.
        /// </summary>
        protected override int height { get { return 136; } }

        /// <summary>
        /// Gibt den maximalen Wert der Executional und fade Lenght zurück.
        /// </summary>
        public override TimeSpan TotalLength
        {
            get
            {
                long executedLength = 0;
                long fadeLength = 0;
                if (executes.Count != 0)
                {
                    Execute e = Executes.Last();
                    executedLength = e.Ticks;
                }
                if (fades.Count != 0)
                {
                    Fade f = Fades.Last();
                    fadeLength = f.Ticks;
                }
                // Both sources are read from the sorted views, so Last gives the largest ticks.
                // For example, a last execute at 5,000,000 and a last fade at 8,000,000 give
                // 8,000,000 ticks, which is 0.8 s; if both lists are empty the result is zero.
                return TimeSpan.FromTicks(Math.Max(executedLength, fadeLength));
            }
        }

        private string name, childName;
        private readonly string id;
        private int index;
        private readonly IList<Execute> executes = new List<Execute>();
        /// <summary>
        /// Each call sorts a new snapshot and wraps it as read-only, so callers cannot change the
        /// track through it. The private list itself stays in insertion order, and DrawLandscape
        /// iterates that unsorted list.
        /// </summary>
        public ICollection<Execute> Executes { get { return new ReadOnlyCollection<Execute>(executes.OrderBy(e => e.Ticks).ToList()); } }
        /// <summary>
        /// Only executes are exposed as children, so fades take no part in selection through
        /// Childs.
        /// </summary>
        public override ICollection<TrackChild> Childs { get { return Executes.ToList<TrackChild>(); } }

        public bool ShowFade { get; set; }

        /// <summary>
        /// Chooses which fades DrawLandscape shows and which type new fades receive.
        /// </summary>
        private Fade.EFadeType showFadeType;
        public Fade.EFadeType ShowFadeType { get { return showFadeType; } set { showFadeType = value; } }

        private readonly IList<Fade> fades = new List<Fade>();
        public ICollection<Fade> Fades { get { return new ReadOnlyCollection<Fade>(fades.OrderBy(f => f.Ticks).ToList()); } }

        /// <summary>
        /// Used in OnMouseMove as the divisor that scales mouse height to a fade value.
        /// </summary>
        public float FadeTopOffset { get { return 2; } }
        public Fade MovingFade { get; set; }
        public long MovingFadeMinTicks { get; set; }
        public long MovingFadeMaxTicks { get; set; }

        /// <summary>
        /// Records which kind of object the add mode creates; None means no preview exists.
        /// </summary>
        private enum EAdd
        {
            None,
            Execute,
            Fade
        }
        private EAdd addType;

        /// <summary>
        /// New tracks start with fades shown and the MASTER fade type selected.
        /// </summary>
        public ExecutorTrack(string id, string name, int index)
        {
            this.id = id;
            this.name = name;
            this.index = index;
            ShowFade = true;
            ShowFadeType = Fade.EFadeType.MASTER;
        }

        public ExecutorTrack (string id, string name) : this(id, name, 0)
        {
        }

        protected override void Inittilaize()
        {
        }

        /// <summary>
        /// First throws if no control named ADD exists, so the base class must have created it
        /// before this runs. The two labels are stacked on rows TBSize*2 and TBSize*3, and clicking
        /// the fade-type label cycles ShowFadeType.
        /// </summary>
        protected override void OnAddControls(int TBSize = ToggleButtonSize)
        {
            DropDownButton ddb = Controls.First(c => string.Equals(c.Name, "ADD")) as DropDownButton;
            if (ddb != null) ddb.SetDropDownChildren(new string[] { "Execute", "Fade" });

            Label lExecutesFadesCount = new Label(new Vector2(0, TBSize), new Vector2(0, TBSize * 2), FontManager.getInstance().LabelFont, true) { Name = "EXECUTES_FADES_COUNT" };
            lExecutesFadesCount.Text = string.Format("Executes: {0} Fades: {1}", executes.Count, fades.Count);
            AddNewControl(lExecutesFadesCount);

            Label lFadeType = new Label(new Vector2(0, TBSize), new Vector2(0, TBSize * 3), FontManager.getInstance().LabelFont, true) { Name = "FADE_TYPE" };
            lFadeType.Text = string.Format("FadeType: {0}", ShowFadeType.ToString());
            lFadeType.OnMouseClicked += fadeType_OnMouseClicked;
            AddNewControl(lFadeType);
        }

        protected override void DrawHeader(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, int negY)
        {
        }

        protected override void DrawLandscape(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Matrix matrix, long ElapsedTicks, int negY)
        {
            // Inverting the view matrix maps the viewport-wide strip back into landscape
            // coordinates, so items can be culled before drawing.
            var boundingRectangle = GraphicsDeviceControl.CalculateBoundingRectangle(new RectangleF(0, 0, GraphicsDevice.Viewport.Width, Height), Matrix.Invert(matrix));

            int executeCount = 0;

            // Rotating the square sprite by a quarter of pi draws each execute as a diamond.
            const float XNA_PI = MathHelper.Pi / 4;
            var origin = new Vector2(0.5f);

            var executeColor = XnaBackgroundColorLandscape;
            var fadesColor = XnaBackgroundColorLandscape;

            const int iSize = 17;

            float y = (Height / 4) + negY;

            foreach (Execute e in executes)
            {
                // Landscape x is ticks / 100000 * Zoom. For example, 10,000,000 ticks (1 s) at
                // Zoom 1 gives x = 100.
                float x = e.Ticks / 100000f * ParentView.Zoom;

                if (boundingRectangle.IntersectsWith(new RectangleF(x, y, iSize, iSize)))
                {
                    drawExecute(GraphicsDevice, spriteBatch, matrix, executeColor, XNA_PI, origin, iSize, x, y);

                    executeCount++;
                }
            }

            Fade fadeOfTMP = null;
            // The preview is drawn only in add mode while the mouse is over the landscape. An
            // execute preview uses the same colour at 75% alpha, and a fade preview is handed to
            // DrawFades.
            if (Mode.HasFlag(EMode.Add) && MouseOverLandscape)
            {
                Execute executeOfTMP = tmpAddNewObject as Execute;
                if (executeOfTMP != null)
                {
                    float x = executeOfTMP.Ticks / 100000f * ParentView.Zoom;
                    drawExecute(GraphicsDevice, spriteBatch, matrix, new Color(new Vector4(executeColor.ToVector3(), 0.75f)), XNA_PI, new Vector2(0.5f), iSize, x, y);
                }
                Fade fadeTMP = tmpAddNewObject as Fade;
                if (fadeTMP != null)
                {
                    fadeOfTMP = fadeTMP;
                }
            }
            
            // Only fades whose type matches ShowFadeType are drawn; the rest stay stored but
            // hidden.
            Tools.Tools.DrawFades(fades.Where(f => f.FadeType == ShowFadeType).ToList(), ParentView, matrix, SimpleTexture, Height, FadeTopOffset, fadesColor, spriteBatch, boundingRectangle, negY, fadeOfTMP);
        }

        /// <summary>
        /// Each icon opens and closes its own batch with the view matrix. NonPremultiplied blending
        /// lets the preview's 0.75 alpha apply directly to the colour.
        /// </summary>
        private void drawExecute(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Matrix matrix, Color colorExecute, float rotation, Vector2 center, float iconSize, float x, float y)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, matrix);
            spriteBatch.Draw(SimpleTexture, new Vector2(x, y), null, colorExecute, rotation, center, new Vector2(iconSize), SpriteEffects.None, 0f);
            spriteBatch.End();
        }

        protected override void OnAddClicked(object sender, EventArgs e)
        {
            DropDownButton ddb = (DropDownButton)sender;

            string val = ddb.DropDownValue;
            // A non-empty value counts only while the dropdown is visible; otherwise the click
            // leaves add mode and clears addType. A value other than the two listed keeps the
            // previous addType but still switches to add mode.
            if (!string.IsNullOrEmpty(val) && ddb.DropDownVisible) 
            {
                switch (val)
                {
                    case "Execute":
                        addType = EAdd.Execute;
                        break;
                    case "Fade":
                        addType = EAdd.Fade;
                        break;
                }
                SetModeToAdd();
            }
            else
            {
                addType = EAdd.None;
                SetModeToEdit();
            }

            // This rebuilds the preview so it always matches the current addType.
            loadTMPAddNewObject();
        }

        /// <summary>
        /// Previews start at tick 0, and a fade preview starts at value 0 with the currently shown
        /// fade type.
        /// </summary>
        private void loadTMPAddNewObject()
        {
            switch (addType)
            {
                case EAdd.Execute:
                    tmpAddNewObject = new Execute(0, Execute.EExecutionType.GO);
                    break;
                case EAdd.Fade:
                    tmpAddNewObject = new Fade(0, 0, ShowFadeType);
                    break;
                case EAdd.None:
                    tmpAddNewObject = null;
                    break;
            }
        }

        public void AddNewExecute(Execute execute)
        {
            AddExecute(execute);

            // Labels exist only after OnAddControls has run, so refreshing before that is skipped.
            if (Controls.Count != 0)
            {
                refreshLabels();
            }
        }

        private void AddExecute(Execute execute)
        {
            lock (executes)
            {
                // Contains ignores duplicate additions, so an execute is never listed twice.
                // Setting Parent ties the execute to this track; AddFade sets no such link for
                // fades.
                if (!executes.Contains(execute))
                {
                    executes.Add(execute);
                    execute.Parent = this;
                }
            }
        }

        public void AddNewFade(Fade fade)
        {
            AddFade(fade);

            if (Controls.Count != 0)
            {
                refreshLabels();
            }
        }

        private void AddFade(Fade fade)
        {
            lock (fades)
            {
                if (!fades.Contains(fade))
                {
                    fades.Add(fade);
                }
            }
        }

        /// <summary>
        /// Aktuallisiert die Labels für: ShowFadeType, Executes&Fades und Length.
        /// </summary>
        private void refreshLabels()
        {
            Label lFadeType = (Label)Controls.FirstOrDefault(c => string.Equals("FADE_TYPE", c.Name));
            lFadeType.Text = string.Format("FadeType: {0}", ShowFadeType.ToString());

            Label lExecutesFades = (Label)Controls.FirstOrDefault(c => string.Equals("EXECUTES_FADES_COUNT", c.Name));
            if (lExecutesFades != null) lExecutesFades.Text = string.Format("Executes: {0} Fades: {1}", executes.Count, fades.Count);

            Label lTrackLength = (Label)Controls.First(c => string.Equals("TOTAL_LENGTH", c.Name));
            // The length is shown as hours:minutes:seconds.milliseconds. For example, 8,000,000
            // ticks becomes "00:00:00.800".
            if (lTrackLength != null) lTrackLength.Text = string.Format("Length: {0}", TotalLength.ToString(@"hh\:mm\:ss\.fff"));
        }

        private void fadeType_OnMouseClicked(object sender, EventArgs e)
        {
            // This steps to the next enum value by its integer and wraps with the modulo, which
            // assumes the values run 0..n-1. With three values, 2 wraps to 0.
            ShowFadeType = (Fade.EFadeType)(((int)ShowFadeType + 1) % Enum.GetValues(typeof(Fade.EFadeType)).Length);

            refreshLabels();
        }


        public override string ToString()
        {
            return string.Format("ExecutorTrack Name: {0} | Duration: {1} | Executions: {2} | Fades: {3}", Name, TotalLength, executes.Count, fades.Count);
        }

        #region MouseInteractive
        private KeyValuePair<Point, IMouseInteractive> ScreenToInteractive(Point point)
        {
            // Points at x 168 or less fall in the track header and never hit an execute; they
            // return Point.Zero with a null value.
            if (point.X > 168)
            {
                Point p = new Point(point.X, point.Y);

                float ticks = TimecodePlayerView.ScreenToTicks(ParentView, p.X);

                foreach (IMouseInteractive mi in Executes)
                {
                    float x = ((Execute)mi).Ticks / 100000f * ParentView.Zoom;

                    float y = Height / 4;

                    // The hit tolerance is 1,700,000 / Zoom ticks, which is 17 landscape pixels at
                    // any zoom and equals the icon size iSize. Executes are tested in tick order,
                    // and the first hit wins.
                    if (mi.IntersectsWith(new RectangleF(ticks, p.Y, 1, 1), y, 1700000f / ParentView.Zoom))
                    {
                        return new KeyValuePair<Point, IMouseInteractive>(p, mi);
                    }
                }
            }



            return new KeyValuePair<Point, IMouseInteractive>(Point.Zero, null);
        }

        protected override void OnMouseMove(Point point)
        {
            long ticks = TimecodePlayerView.ScreenToTicks(ParentView, point.X);

            if (Mode.HasFlag(EMode.Add))
            {
                if (addType == EAdd.Execute)
                {
                    Execute executeTMP = tmpAddNewObject as Execute;
                    if (executeTMP != null) executeTMP.Ticks = ticks;
                }
                if (addType == EAdd.Fade)
                {
                    IFades track = (IFades)this;
                    Fade fadeTMP = tmpAddNewObject as Fade;
                    if (fadeTMP != null)
                    {
                        fadeTMP.SetTicks(ticks);
                        // Here overall is 1 / FadeTopOffset = 0.5, so the value is 2 * (1 -
                        // Y/Height), clamped to 0..1. With Height 136, Y = 102 gives 0.5, and any
                        // Y in the upper half clamps to 1.
                        double overall = (double)Height / track.FadeTopOffset / Height;
                        double fadeValue = (1 - (double)point.Y / (double)Height) / overall;
                        fadeTMP.SetValue(Math.Min(Math.Max(0, fadeValue), 1));
                    }
                }
            }

            // An execute flagged InAction is being dragged, so its time follows the mouse.
            Execute mouseDownExecute = Executes.FirstOrDefault(c => c.InAction);
            if (mouseDownExecute != null)
            {
                mouseDownExecute.Ticks = ticks;
            }

            KeyValuePair<Point, IMouseInteractive> pair = ScreenToInteractive(point);

            if (pair.Value != null)
            {
                pair.Value.RaiseMouseMove(pair.Key);
            }
            else
                base.OnMouseMove(point);
        }

        protected override void OnMouseDown(Point point)
        {
            KeyValuePair<Point, IMouseInteractive> pair = ScreenToInteractive(point);

            if (pair.Value != null)
            {
                ControlInAction = pair.Value;
                pair.Value.RaiseMouseDown(pair.Key);

                // For an execute, the cursor is clipped to a one-pixel-high line at the execute
                // row, right of the 168-pixel header. This keeps a drag changing only the time.
                Point p = ParentView.TrackToScreen(this);

                if (pair.Value is Execute)
                {
                    System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(p.X + 168 + 1, (p.Y + Height / 4), Width - 168 - 1, 1);
                }
            }
            else
                base.OnMouseDown(point);
        }

        protected override void OnMouseUp(Point point)
        {
            KeyValuePair<Point, IMouseInteractive> pair = ScreenToInteractive(point);

            if (pair.Value != null)
            {
                pair.Value.RaiseMouseUp(pair.Key);
            }
            else
            {
                // When the pointer has left every execute's tolerance, the execute still in action
                // gets its mouse-up anyway, so the drag ends.
                Execute onMouseDownExecute = executes.FirstOrDefault(c => c.InAction);
                if (onMouseDownExecute != null) ((IMouseInteractive)onMouseDownExecute).RaiseMouseUp(point);
                base.OnMouseUp(point);
            }
        }

        protected override void OnMouseClick(Point point)
        {
            if (Mode.HasFlag(EMode.Add))
            {
                Execute executeTMP = tmpAddNewObject as Execute;
                if (executeTMP != null)
                {
                    AddNewExecute(executeTMP);
                    loadTMPAddNewObject();
                }
                Fade fadeTMP = tmpAddNewObject as Fade;
                if (fadeTMP != null)
                {
                    // The fade type is set again at commit because ShowFadeType may have changed
                    // since the preview was created. Loading a new preview afterwards means the
                    // next click adds a separate object instead of the same instance.
                    fadeTMP.SetFadeType(ShowFadeType);
                    AddNewFade(fadeTMP);
                    loadTMPAddNewObject();
                }
            }

            KeyValuePair<Point, IMouseInteractive> pair = ScreenToInteractive(point);

            if (pair.Value != null)
            {
                // A hit execute is selected at the click's x before the click is forwarded to it.
                Select((TrackChild)pair.Value, point.X);
                pair.Value.RaiseMouseClick(pair.Key);
            }
            else
                base.OnMouseClick(point);
        }
        #endregion MouseInteractive
    }
}
