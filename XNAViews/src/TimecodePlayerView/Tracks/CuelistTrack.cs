/*
 * Keeps a timeline track's cues and lets the user place, draw, select and drag them with the
 * mouse. Cues live in a private list, and readers get a copy sorted by start. Gaps between
 * unselected cues (reachableTimeAreas) limit where a new or moved cue may go. The Add drop-down
 * sets addType and the mode, loadTMPAddNewObject prepares a preview cue, mouse moves snap that
 * preview into the nearest fitting gap, and a click commits it through AddNewCue. Mouse events are
 * tested against cues first and fall back to the base track when no cue is hit; mouse down and up
 * open and close a drag.
 */
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tools;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Cuelist;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    public class CuelistTrack : AbstracktTrackBase
    {
        private string name;
        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }


        private string childName;
        public override string ChildName
        {
            get
            {
                return childName;
            }
            set
            {
                childName = value;
            }
        }

        private readonly string id;
        public override string ID
        {
            get
            {
                return id;
            }
        }
        private int index;
        public override int Index { get => index; }
        protected override int height => 112;
        /// <summary>
        /// Each read sorts and copies the cues into a new read-only list, so callers get a snapshot
        /// ordered by Start that later adds do not change.
        /// </summary>
        public ICollection<Cue> Cues => cues.OrderBy(c => c.Start).ToList().AsReadOnly();
        public override ICollection<TrackChild> Childs => Cues.ToList<TrackChild>();
        /// <summary>
        /// Uses the End of the cue with the latest Start, not the largest End over all cues; an
        /// empty track gives zero.
        /// </summary>
        public override TimeSpan TotalLength =>
            cues.Count == 0 ?
            TimeSpan.Zero :
            new TimeSpan(Cues.Last().End);

        /// <summary>
        /// Free gaps, as start and length, that a cue may occupy. They are built only from
        /// unselected cues in Start order, so selected cues being dragged do not block themselves.
        /// Example: unselected cues 10–20 and 30–50 give (0,10), (20,10) and (50, long.MaxValue).
        /// With no unselected cues the whole timeline is one open area.
        /// </summary>
        private TimeArea[] reachableTimeAreas
        {
            get
            {
                List<TimeArea> areas = new List<TimeArea>();
                List<Cue> cs = Cues.ToList();
                cs.RemoveAll(s => s.Selected);
                for (int j = 0; j < cs.Count; j++)
                {
                    Cue c = cs[j];
                    Cue c1 = j + 1 < cs.Count ? cs[j + 1] : null;
                    // A leading gap is added only when the first cue starts after zero.
                    if (j == 0 && c.Start > 0)
                    {
                        areas.Add(new TimeArea(0, c.Start));
                    }
                    // After the last cue the gap has no end, which is marked by long.MaxValue as
                    // its length.
                    areas.Add(new TimeArea(c.End, c1 != null ? c1.Start - c.End : long.MaxValue));
                }
                if (areas.Count == 0)
                {
                    areas.Add(new TimeArea(0, long.MaxValue));
                }
                return areas.ToArray();
            }
        }
        private readonly IList<Cue> cues = new List<Cue>();

        public CuelistTrack(string id, string name, int index)
        {
            this.id = id;
            this.name = name;
            this.index = index;
        }
        public CuelistTrack(string id, string name) : this(id, name, 0)
        {
        }
        protected override void Inittilaize()
        {

        }

        /// <summary>
        /// Needs a control named ADD to exist already, because First throws when none matches.
        /// AddNewCue later finds the count label by its CUES_COUNT name.
        /// </summary>
        protected override void OnAddControls(int TBSize = ToggleButtonSize)
        {
            if (Controls.First(c => string.Equals(c.Name, "ADD")) is DropDownButton ddb)
                ddb.SetDropDownChildren("Cue");

            Label l = new Label(new Microsoft.Xna.Framework.Vector2(0, TBSize), new Microsoft.Xna.Framework.Vector2(0, TBSize * 2), FontManager.getInstance().LabelFont, true)
            {
                Name = "CUES_COUNT"
            };
            l.Text = string.Format("Cues: {0}", cues.Count);
            AddNewControl(l);
        }

        protected override void DrawHeader(Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, int negY)
        {

        }

        protected override void DrawLandscape(Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Matrix matrix, long ElapsedTicks, int negY)
        {
            // Maps this track's on-screen viewport back through the inverted view matrix, giving
            // the area each cue uses to decide whether it is visible.
            RectangleF visibleScreen = GraphicsDeviceControl.CalculateBoundingRectangle(new RectangleF(0, 0, GraphicsDevice.Viewport.Width, Height), Microsoft.Xna.Framework.Matrix.Invert(matrix));

            // Draws from a copy so the preview cue can be added without touching the stored list.
            List<Cue> cs = cues.ToList();

            if (tmpAddNewObject is Cue c)
            {
                // The preview cue shows only while adding and while the mouse is over the
                // landscape.
                if (Mode.HasFlag(EMode.Add) && MouseOverLandscape)
                {
                    cs.Add(c);
                }
            }

            if (cs.Count != 0)
            {

                int i = 0;
                foreach (Cue cue in cs.OrderBy(s => s.Start))
                {
                    if (cue.DrawInternal(GraphicsDevice, spriteBatch, matrix, visibleScreen, negY))
                    {
                        i++;
                    };
                }
            }
        }
        private enum EAdd
        {
            None, //Just for the chance to remove the tmp object (show nothing)
            Cue
        }
        private EAdd addType;
        protected override void OnAddClicked(object sender, EventArgs e)
        {
            DropDownButton ddb = (DropDownButton)sender;
            string v = ddb.DropDownValue;
            // A non-empty value with the drop-down open picks an add type and enters Add mode;
            // anything else cancels adding and returns to Edit mode. An unknown value leaves the
            // previous addType in place.
            if (!string.IsNullOrEmpty(v) && ddb.DropDownVisible)
            {
                switch (v)
                {
                    case "Cue":
                        addType = EAdd.Cue;
                        break;
                    default:
                        break;
                }
                SetModeToAdd();
            }
            else
            {
                addType = EAdd.None;
                SetModeToEdit();
            }
            // Runs in both branches so the preview object always matches addType, which includes
            // clearing it for None.
            loadTMPAddNewObject();
        }

        private void loadTMPAddNewObject()
        {
            switch (addType)
            {

                case EAdd.Cue:
                    tmpAddNewObject = Cue.EMPTY;
                    (tmpAddNewObject as Cue).Parent = this;
                    break;
                case EAdd.None:
                    tmpAddNewObject = null;
                    break;
            }
        }

        protected void RemoveAllCues()
        {
            lock (cues)
            {
                cues.Clear();
            }
        }

        /// <summary>
        /// Sets the parent, stores the cue, then refreshes the count and length labels if they
        /// exist.
        /// </summary>
        protected void AddNewCue(Cue cue)
        {
            cue.Parent = this;
            AddCue(cue);

            if (Controls.Count != 0)
            {
                Label lbl = (Label)Controls.FirstOrDefault(c => string.Equals("CUES_COUNT", c.Name));

                if (lbl != null)
                    lbl.Text = string.Format("Cues: {0}", cues.Count);

                Label dur = (Label)Controls.FirstOrDefault(c => string.Equals("TOTAL_LENGTH", c.Name));

                if (dur != null)
                    dur.Text = string.Format("Length: {0}", TotalLength.ToString(@"hh\:mm\:ss\.fff"));
            }
        }
        private void AddCue(Cue cue)
        {
            lock (cues)
            {
                // A cue the list already contains is not added a second time.
                if (!cues.Contains(cue))
                {
                    cues.Add(cue);
                }
            }
        }
        public override string ToString()
        {
            return string.Format("CuelistTrack Name: {0} | Duration: {1} | Cues: {2}", Name, TotalLength, cues.Count);
        }


        #region Mouse events

        /// <summary>
        /// Finds the first cue, in Start order, under a screen point and returns the point with
        /// that cue, or Point.Zero and null when there is no hit. Points with x of 168 or less are
        /// never tested.
        /// </summary>
        private KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive> ScreenToInteractive(Microsoft.Xna.Framework.Point point)
        {
            if (point.X > 168)
            {
                Microsoft.Xna.Framework.Point _point = new Microsoft.Xna.Framework.Point(point.X, point.Y);
                float x = TimecodePlayerView.ScreenToTicks(ParentView, _point.X);

                foreach (Cue i in Cues)
                {
                    float i_x = i.Start / 100000f * ParentView.Zoom;
                    float i_width = i.Duration / 100000f * ParentView.Zoom;
                    // The point becomes a 1-by-1 rectangle at its tick position and screen Y. It
                    // is tested against the cue using the track height and the cue's zoomed width.
                    if (((IMouseInteractive)i).IntersectsWith(new RectangleF(x, _point.Y, 1, 1), Height, i_width))
                    {
                        return new KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive>(_point, i);
                    }
                }
            }
            return new KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive>(Microsoft.Xna.Framework.Point.Zero, null);
        }
        protected override void OnMouseMove(Microsoft.Xna.Framework.Point point)
        {
            long ticks = TimecodePlayerView.ScreenToTicks(ParentView, point.X);

            if (Mode.HasFlag(EMode.Add))
            {
                if (addType == EAdd.Cue)
                {
                    if (tmpAddNewObject is Cue cue)
                    {
                        // Keeps only the gaps where the cue fits when placed at the gap start,
                        // nearest to the mouse first.
                        List<TimeArea> canBePlacedAreas = reachableTimeAreas.OrderBy(s => s.GetDistenceToTime(ticks)).Where(s => s.IsTimeInArea(s.Ticks + cue.Duration)).ToList();
                        if (canBePlacedAreas.Count > 0)
                        {
                            // Clamps the mouse tick so the cue stays inside the chosen gap.
                            // Example: gap (20,10), duration 4, mouse at 28 gives min(26,28)=26,
                            // then max(20,26)=26.
                            long resultTicks = Math.Max(canBePlacedAreas[0].Ticks, Math.Min(canBePlacedAreas[0].Ticks + canBePlacedAreas[0].Area - cue.Duration, ticks));
                            cue.Ticks = resultTicks;
                        }
                    }
                }
            }
            // Runs on every move; the drag state from OnMouseDown tells it which cue moves and
            // from where.
            MovingChilds(ticks, movingCue, mouseDownPoint, mouseDownCueStartTick, reachableTimeAreas);
            KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive> kvp = ScreenToInteractive(point);
            // A move over a cue goes to that cue; otherwise the base track handles it.
            if (kvp.Value != null)
            {
                kvp.Value.RaiseMouseMove(kvp.Key);
            }
            else
                base.OnMouseMove(point);

        }

        /// <summary>
        /// Drag state, set in OnMouseDown and cleared by OnMouseUp and OnMouseClick.
        /// </summary>
        private Microsoft.Xna.Framework.Point mouseDownPoint;
        private long mouseDownCueStartTick;
        private Cue movingCue;

        protected override void OnMouseDown(Microsoft.Xna.Framework.Point point)
        {
            mouseDownPoint = point;
            KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive> kvp = ScreenToInteractive(point);
            if (kvp.Value is Cue c)
            {
                kvp.Value.RaiseMouseDown(kvp.Key);
                // A drag starts only from a cue that is selected after the mouse down. The drag
                // origin is the first selected child, which need not be the cue that was hit.
                if (c.Selected)
                {
                    mouseDownCueStartTick = Selection[0].Ticks;
                    movingCue = Selection[0] as Cue;
                    Microsoft.Xna.Framework.Point p = ParentView.TrackToScreen(this);
                    // Confines the system cursor, for the drag, to this track's landscape on
                    // screen, starting one pixel right of the 168-pixel column.
                    System.Windows.Forms.Cursor.Clip = new Rectangle(p.X + 168 + 1, p.Y, Width - 168 - 1, Height);
                }
            }
            else
                base.OnMouseDown(point);
        }

        protected override void OnMouseUp(Microsoft.Xna.Framework.Point point)
        {
            mouseDownPoint = Microsoft.Xna.Framework.Point.Zero;
            movingCue = null;
            KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive> kvp = ScreenToInteractive(point);
            if (kvp.Value != null)
            {
                kvp.Value.RaiseMouseUp(kvp.Key);
            }
            else
            {
                // When the mouse is released away from every cue, a cue still in action gets the
                // mouse up with the raw point so it can end its action.
                Cue c = cues.FirstOrDefault(c1 => c1.InAction);
                if (c != null)
                    ((IMouseInteractive)c).RaiseMouseUp(point);
                base.OnMouseUp(point);
            }
        }
        protected override void OnMouseClick(Microsoft.Xna.Framework.Point point)
        {
            mouseDownPoint = Microsoft.Xna.Framework.Point.Zero;
            movingCue = null;
            // In Add mode a click commits the preview cue and loads a new preview for the next
            // placement.
            if (Mode.HasFlag(EMode.Add))
            {
                if (tmpAddNewObject is Cue cue)
                {
                    AddNewCue(cue);
                    loadTMPAddNewObject();
                }
            }
            KeyValuePair<Microsoft.Xna.Framework.Point, IMouseInteractive> kvp = ScreenToInteractive(point);
            if (kvp.Value != null)
            {
                // Selects the clicked child, passing the click X, before the cue gets its own
                // click event.
                Select(((TrackChild)kvp.Value), point.X);
                kvp.Value.RaiseMouseClick(kvp.Key);
            }
            else
                base.OnMouseClick(point);
        }
        #endregion
    }
}
