/*
 * Draws a horizontal and a vertical scroll bar over a GraphicsDeviceControl and scrolls that
 * control's content by multiplying translations into a transform matrix. The matrix is kept either
 * in a private field or by the caller, who provides a get/set callback pair. Every write goes
 * through TransformMatrix, whose setter stores the matrix, runs Update to rebuild all track,
 * button and thumb rectangles from the new translation and the MinScroll..MaxScroll range, and
 * then invalidates the owner. The mouse handlers hooked up in the constructor keep per-part hover
 * and pressed flags, and each flag invalidates only its own rectangle. Presses on buttons and
 * tracks start background loops that keep scrolling until the polled left button is released, and
 * Draw paints the current rectangles with a SpriteBatch.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.XNA;

using Point = System.Drawing.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace org.symefen.lumos.XNAViews.Modules
{
    public class ScrollBar
    {
        /// <summary>
        /// Control whose mouse events drive this bar and whose Invalidate repaints it. Its
        /// Width/Height set the visible area when TranslatebleArea is Empty, and its MouseState is
        /// polled to end the press loops.
        /// </summary>
        public readonly GraphicsDeviceControl Owner;

        /// <summary>
        /// Reads the caller-held content transform in external-matrix mode; called on every read of
        /// TransformMatrix, including inside each `*=`.
        /// </summary>
        public delegate Matrix GetMatrixCallback();

        /// <summary>
        /// Stores a new content transform in external-matrix mode; the caller's storage must make
        /// the next get return this value, because Update reads it straight back.
        /// </summary>
        public delegate void SetMatrixCallback(Matrix matrix);


        private readonly GetMatrixCallback getMatrixCallback;
        private readonly SetMatrixCallback setMatrixCallback;

        /// <summary>
        /// Receives the exceptions swallowed by the mouse-move and draw handlers, at debug level.
        /// </summary>
        private static readonly ILumosLog log = LumosLogger.getInstance<ScrollBar>();

        /// <summary>
        /// Fixed by the constructor: true only when both callbacks were supplied, and it picks the
        /// storage used by TransformMatrix and Update.
        /// </summary>
        public bool UseExternelMatrix { get; private set; }

        /// <summary>
        /// The single entry point for changing the scroll position. Callers write `TransformMatrix
        /// *= translation`, so the new translation is applied after the existing matrix.
        /// </summary>
        private Matrix TransformMatrix
        {
            get
            {
                if (UseExternelMatrix)
                return getMatrixCallback();
                return transformMatrix;
            }
            set
            {
                if (UseExternelMatrix)
                    setMatrixCallback(value);
                else
                    transformMatrix = value;
                // Must follow the store: Update decomposes the matrix it reads back, so calling it
                // first would lay the thumbs out for the old position.
                Update();
                Owner?.Invalidate();
            }
        }

        /// <summary>
        /// Visible region in owner pixels that the bars are laid out against. When Empty, Update
        /// uses (0, 0, Owner.Width, Owner.Height). It is a plain field, so assigning it does not
        /// re-layout until the next matrix write or Update call.
        /// </summary>
        public Rectangle TranslatebleArea = Rectangle.Empty;

        /// <summary>
        /// Used only when UseExternelMatrix is false; identity means no scroll and scale 1.
        /// </summary>
        private Matrix transformMatrix = Matrix.Identity;

        private Vector2 minScroll = Vector2.Zero;

        /// <summary>
        /// Lower bound of the content range. The setter invalidates the owner but does not call
        /// Update, so the rectangles keep their old layout until the next Update.
        /// </summary>
        public Vector2 MinScroll
        {
            get
            {
                return minScroll;
            }
            set
            {
                if (minScroll != value)
                {
                    minScroll = value;
                    Owner?.Invalidate();
                }
            }
        }

        /// <summary>
        /// Updated only by thumb dragging in Owner_MouseMove, where it is set to the negated drag
        /// offset; wheel, button and track scrolling leave it unchanged.
        /// </summary>
        private Vector2 scroll = Vector2.Zero;
        public Vector2 Scroll
        {
            get
            {
                return scroll;
            }
        }

        /// <summary>
        /// With this default the range is about 4.29e9 on each axis, so Update sees a ratio above 1
        /// for any normal area and shows both bars until MaxScroll is set.
        /// </summary>
        private Vector2 maxScroll = new Vector2(uint.MaxValue, uint.MaxValue);
        public Vector2 MaxScroll
        {
            get
            {
                return maxScroll;
            }
            // Invalidates the current track areas only and does not call Update, so the thumbs are
            // resized at the next Update.
            set
            {
                if (maxScroll != value)
                {
                    maxScroll = value;
                    Owner?.Invalidate(TrackH.ToRectangle());
                    Owner?.Invalidate(TrackV.ToRectangle());
                }
            }
        }

        /// <summary>
        /// Forces the horizontal bar to show even when the content fits. Only a real change re-runs
        /// Update, and no invalidate is issued here.
        /// </summary>
        private bool horizontalScrollBar = false;
        public bool HorizontalScrollBar
        {
            get
            {
                return horizontalScrollBar;
            }
            set
            {
                if (horizontalScrollBar == value)
                    return;
                horizontalScrollBar = value;
                Update();
            }
        }

        /// <summary>
        /// Forces the vertical bar to show even when the content fits. Only a real change re-runs
        /// Update, and no invalidate is issued here.
        /// </summary>
        private bool verticalScrollBar = false;
        public bool VerticalScrollBar
        {
            get
            {
                return verticalScrollBar;
            }
            set
            {
                if (verticalScrollBar == value)
                    return;
                verticalScrollBar = value;
                Update();
            }
        }

        /// <summary>
        /// Thumb colours are picked in Draw as hovered ? (pressed ? Pressed : Hovered) : normal, so
        /// the pressed colour appears only while the hover flag is also set.
        /// </summary>
        public Color TrackColor { get; set; }
        public Color ThumbColor { get; set; }
        public Color ThumbHoveredColor { get; set; }
        public Color ThumbPressedColor { get; set; }

        /// <summary>
        /// Fill colours of the four arrow buttons, chosen with the same hovered-then-pressed
        /// nesting as the thumbs.
        /// </summary>
        public Color ScrollBarButtonColor { get; set; }
        public Color ScrollBarButtonHoveredColor { get; set; }
        public Color ScrollBarButtonPressedColor { get; set; }

        /// <summary>
        /// Arrow glyph colours, used only when Draw receives an effect.
        /// </summary>
        public Color ScrollBarButtonForeColor { get; set; }
        public Color ScrollBarButtonHoveredForeColor { get; set; }
        public Color ScrollBarButtonPressedForeColor { get; set; }

        /// <summary>
        /// Colour of the corner square filled when both bars are visible.
        /// </summary>
        public Color ScrollBarGabFillerColor { get; set; }

        /// <summary>
        /// Thickness of both bars and side length of each square arrow button; a thumb is never
        /// shorter than three times this.
        /// </summary>
        public int ScrollBarButtonSize = 16;
        /// <summary>
        /// Pixels translated per step by the wheel, the arrow buttons and track paging; the
        /// constructor sets 8.
        /// </summary>
        public int ScrollBarTick { get; set; }
        /// <summary>
        /// Milliseconds awaited between steps while an arrow button or track is held; the
        /// constructor sets 3.
        /// </summary>
        public int ScrollBarTickDelay { get; set; }

        /// <summary>
        /// Vertical-bar geometry in owner pixels, rebuilt by Update and Empty while that bar is
        /// hidden. The top and bottom buttons sit just outside the track.
        /// </summary>
        public Rectangle TrackV { get; private set; }
        public Rectangle TrackVButtonTop { get; private set; }
        public Rectangle TrackVButtonBottom { get; private set; }
        public Rectangle TrackVThumb { get; private set; }

        /// <summary>
        /// Horizontal-bar geometry in owner pixels, rebuilt by Update and Empty while that bar is
        /// hidden. The left and right buttons sit just outside the track.
        /// </summary>
        public Rectangle TrackH { get; private set; }
        public Rectangle TrackHButtonLeft { get; private set; }
        public Rectangle TrackHButtonRight { get; private set; }
        public Rectangle TrackHThumb { get; private set; }
        /// <summary>
        /// Corner square where the two bars would overlap; non-Empty only while both bars are
        /// visible.
        /// </summary>
        public Rectangle TrackGabFiller { get; private set; }

        /// <summary>
        /// True while a thumb drag is in progress. Owner_MouseMove then maps the pointer to a
        /// scroll offset, and the vertical drag takes precedence if both are set.
        /// </summary>
        public bool HoldTrackV { get; private set; }
        public bool HoldTrackH { get; private set; }

        public double ScrollTrackVMin { get; private set; }
        public double ScrollTrackVMax { get; private set; }
        public double ScrollTrackHMin { get; private set; }
        public double ScrollTrackHMax { get; private set; }
        /// <summary>
        /// Pointer coordinate (Y for the vertical thumb, X for the horizontal thumb) where the
        /// current drag began; 0 when no drag is active.
        /// </summary>
        public double ScrollTrackStart { get; private set; }

        private bool thumbVPressed;
        /// <summary>
        /// Like every flag property below, the private setter invalidates only its own part's
        /// current rectangle, and only when the value actually changes, so repeated equal
        /// assignments cost no repaint.
        /// </summary>
        public bool ThumbVPressed
        {
            get
            {
                return thumbVPressed;
            }
            private set
            {
                if (thumbVPressed != value)
                {
                    thumbVPressed = value;
                    Owner?.Invalidate(TrackVThumb.ToRectangle());
                }
            }
        }

        private bool thumbVHovered;
        public bool ThumbVHovered
        {
            get
            {
                return thumbVHovered;
            }
            private set
            {
                if (thumbVHovered != value)
                {
                    thumbVHovered = value;
                    Owner?.Invalidate(TrackVThumb.ToRectangle());
                }
            }
        }

        private bool thumbHPressed;
        public bool ThumbHPressed
        {
            get
            {
                return thumbHPressed;
            }
            private set
            {
                if (thumbHPressed != value)
                {
                    thumbHPressed = value;
                    Owner?.Invalidate(TrackHThumb.ToRectangle());
                }
            }
        }

        private bool thumbHHovered;
        public bool ThumbHHovered
        {
            get
            {
                return thumbHHovered;
            }
            private set
            {
                if (thumbHHovered != value)
                {
                    thumbHHovered = value;
                    Owner?.Invalidate(TrackHThumb.ToRectangle());
                }
            }
        }

        /// <summary>
        /// The arrow-button flags follow the same pattern; hover is recomputed only on buttonless
        /// moves, and pressed is set and cleared by the press loops in Owner_MouseDown.
        /// </summary>
        private bool scrollButtonTopPressed;
        public bool ScrollButtonTopPressed
        {
            get
            {
                return scrollButtonTopPressed;
            }
            private set
            {
                if (scrollButtonTopPressed != value)
                {
                    scrollButtonTopPressed = value;
                    Owner?.Invalidate(TrackVButtonTop.ToRectangle());
                }
            }
        }

        private bool scrollButtonTopHovered;
        public bool ScrollButtonTopHovered
        {
            get
            {
                return scrollButtonTopHovered;
            }
            private set
            {
                if (scrollButtonTopHovered != value)
                {
                    scrollButtonTopHovered = value;
                    Owner?.Invalidate(TrackVButtonTop.ToRectangle());
                }
            }
        }

        private bool scrollButtonBottomPressed;
        public bool ScrollButtonBottomPressed
        {
            get
            {
                return scrollButtonBottomPressed;
            }
            private set
            {
                if (scrollButtonBottomPressed != value)
                {
                    scrollButtonBottomPressed = value;
                    Owner?.Invalidate(TrackVButtonBottom.ToRectangle());
                }
            }
        }

        private bool scrollButtonBottomHovered;
        public bool ScrollButtonBottomHovered
        {
            get
            {
                return scrollButtonBottomHovered;
            }
            private set
            {
                if (scrollButtonBottomHovered != value)
                {
                    scrollButtonBottomHovered = value;
                    Owner?.Invalidate(TrackVButtonBottom.ToRectangle());
                }
            }
        }

        private bool scrollButtonLeftPressed;
        public bool ScrollButtonLeftPressed
        {
            get
            {
                return scrollButtonLeftPressed;
            }
            private set
            {
                if (scrollButtonLeftPressed != value)
                {
                    scrollButtonLeftPressed = value;
                    Owner?.Invalidate(TrackHButtonLeft.ToRectangle());
                }
            }
        }

        private bool scrollButtonLeftHovered;
        public bool ScrollButtonLeftHovered
        {
            get
            {
                return scrollButtonLeftHovered;
            }
            private set
            {
                if (scrollButtonLeftHovered != value)
                {
                    scrollButtonLeftHovered = value;
                    Owner?.Invalidate(TrackHButtonLeft.ToRectangle());
                }
            }
        }

        private bool scrollButtonRightPressed;
        public bool ScrollButtonRightPressed
        {
            get
            {
                return scrollButtonRightPressed;
            }
            private set
            {
                if (scrollButtonRightPressed != value)
                {
                    scrollButtonRightPressed = value;
                    Owner?.Invalidate(TrackHButtonRight.ToRectangle());
                }
            }
        }

        private bool scrollButtonRightHovered;
        public bool ScrollButtonRightHovered
        {
            get
            {
                return scrollButtonRightHovered;
            }
            private set
            {
                if (scrollButtonRightHovered != value)
                {
                    scrollButtonRightHovered = value;
                    Owner?.Invalidate(TrackHButtonRight.ToRectangle());
                }
            }
        }

        /// <summary>
        /// Off by default (auto-property default false), so wheel events are ignored until a caller
        /// enables it.
        /// </summary>
        public bool ScrollOnMouseWheel { get; set; }

        public ScrollBar(GraphicsDeviceControl owner) : this(owner, null, null)
        {
        }

        /// <summary>
        /// Supplying exactly one callback throws NullReferenceException, as does a null owner.
        /// Supplying neither selects the internal matrix. The five mouse events are subscribed
        /// before the defaults are set.
        /// </summary>
        public ScrollBar(GraphicsDeviceControl owner, GetMatrixCallback getMatrixCallback, SetMatrixCallback setMatrixCallback)
        {
            if (owner == null)
                throw new NullReferenceException();

            // Both callbacks are tested together so that a matrix can only come from one source: a
            // getter without a setter, or a setter without a getter, is rejected below.
            if (getMatrixCallback == null && setMatrixCallback == null)
            {
                UseExternelMatrix = false;
            }
            else
            {
                UseExternelMatrix = true;
                if (getMatrixCallback == null)
                    throw new NullReferenceException();
                if (setMatrixCallback == null)
                    throw new NullReferenceException();
            }

            this.getMatrixCallback = getMatrixCallback;
            this.setMatrixCallback = setMatrixCallback;
            this.Owner = owner;
            this.Owner.MouseDown += Owner_MouseDown;
            this.Owner.MouseUp += Owner_MouseUp;
            this.Owner.MouseMove += Owner_MouseMove;
            this.Owner.MouseLeave += Owner_MouseLeave;
            this.Owner.MouseWheel += Owner_MouseWheel;

            // With these defaults, holding an arrow button moves 8 pixels per step, with at least
            // 3 ms between steps.
            this.ScrollBarTick = 8;
            this.ScrollBarTickDelay = 3;

            this.TrackColor = new Color(0.4f, 0.4f, 0.4f, 0.4f);

            this.ThumbColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);
            this.ThumbHoveredColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);
            this.ThumbPressedColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);

            this.ScrollBarButtonColor = new Color(0.4f, 0.4f, 0.4f, 0.4f);
            // Hovered and normal button fills are equal by default, so hovering shows only in the
            // arrow colour, which turns red.
            this.ScrollBarButtonHoveredColor = this.ScrollBarButtonColor;
            this.ScrollBarButtonPressedColor = new Color(0.5f, 0.5f, 0.5f, 0.4f);
            this.ScrollBarButtonForeColor = new Color(0.4f, 0.4f, 0.4f, 0.4f);
            this.ScrollBarButtonHoveredForeColor = new Color(1.0f, 0f, 0f, 0.4f);
            this.ScrollBarButtonPressedForeColor = new Color(1.0f, 0f, 0f, 0.6f);

            this.ScrollBarGabFillerColor = new Color(0.4f, 0.4f, 0.4f, 0.4f);
        }

        /// <summary>
        /// Scrolls vertically only. The amount uses integer arithmetic: with tick 8 and one notch
        /// of delta 120, 8*120/10 = 96 pixels. A positive delta moves the content down by that
        /// much, and the result is not clamped to MinScroll/MaxScroll.
        /// </summary>
        private void Owner_MouseWheel(object sender, MouseEventArgs e)
        {
            if (ScrollOnMouseWheel)
                TransformMatrix *= Matrix.CreateTranslation(0, ScrollBarTick * e.Delta / 10, 0);
        }

        /// <summary>
        /// Clears every hover flag when the pointer leaves; pressed and hold flags are left for
        /// MouseUp and the press loops.
        /// </summary>
        private void Owner_MouseLeave(object sender, EventArgs e)
        {
            ThumbVHovered = ThumbHHovered = ScrollButtonRightHovered = ScrollButtonLeftHovered = ScrollButtonBottomHovered = ScrollButtonTopHovered = false;
        }

        /// <summary>
        /// Offset already applied during the current thumb drag. Each move applies only y -
        /// lastScrollValue, so the incremental translations add up to y. MouseUp and clicks outside
        /// the bars reset it to 0.
        /// </summary>
        private float lastScrollValue = 0;
        private void Owner_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Hover is recomputed only while no button is held, so a drag or held button keeps
                // its part highlighted. The checks run buttons first, then thumbs, and the first
                // hit wins, leaving at most one hover flag set.
                if (e.Button == MouseButtons.None)
                {
                    // Hit-tests with the polled MouseState position rather than e.Location, as a
                    // 1x1 rectangle so Intersects acts as a point test.
                    Rectangle pos = new Rectangle(Owner.MouseState.X, Owner.MouseState.Y, 1, 1);
                    if (TrackVButtonTop.Intersects(pos))
                    {
                        ScrollButtonTopHovered = true;
                        ThumbVHovered = ThumbHHovered = ScrollButtonRightHovered = ScrollButtonLeftHovered = ScrollButtonBottomHovered = false;
                    }
                    else if (TrackVButtonBottom.Intersects(pos))
                    {
                        ScrollButtonBottomHovered = true;
                        ThumbVHovered = ThumbHHovered = ScrollButtonRightHovered = ScrollButtonLeftHovered = ScrollButtonTopHovered = false;
                    }
                    else if (TrackHButtonLeft.Intersects(pos))
                    {
                        ScrollButtonLeftHovered = true;
                        ThumbVHovered = ThumbHHovered = ScrollButtonRightHovered = ScrollButtonTopHovered = ScrollButtonBottomHovered = false;
                    }
                    else if (TrackHButtonRight.Intersects(pos))
                    {
                        ScrollButtonRightHovered = true;
                        ThumbVHovered = ThumbHHovered = ScrollButtonBottomHovered = ScrollButtonLeftHovered = ScrollButtonTopHovered = false;
                    }
                    else if (TrackVThumb.Intersects(pos))
                    {
                        ThumbVHovered = true;
                        ThumbHHovered = ScrollButtonRightHovered = ScrollButtonLeftHovered = ScrollButtonBottomHovered = ScrollButtonTopHovered = false;
                    }
                    else if (TrackHThumb.Intersects(pos))
                    {
                        ThumbHHovered = true;
                        ThumbVHovered = ScrollButtonRightHovered = ScrollButtonLeftHovered = ScrollButtonBottomHovered = ScrollButtonTopHovered = false;
                    }
                    else
                    {
                        ThumbVHovered = ThumbHHovered = ScrollButtonRightHovered = ScrollButtonLeftHovered = ScrollButtonBottomHovered = ScrollButtonTopHovered = false;
                    }
                }
                // Maps the pointer's travel since the drag began to a content offset; the mapping
                // is relative to ScrollTrackStart, not to the thumb's absolute position.
                if (HoldTrackV)
                {
                    // Insetting each end by half the thumb length plus 1 limits the usable range
                    // to where the thumb's centre can go. Example: track 16..468 with a 48-pixel
                    // thumb gives Top 41, Bottom 443 and Height 402.
                    int Top = TrackV.Top + TrackVThumb.Height / 2 + 1;
                    int Bottom = TrackV.Bottom - TrackVThumb.Height / 2 - 1;
                    int Height = Bottom - Top;
                    // Both the pointer and the start go through Limit with Top and Bottom.
                    // Continuing the example with values inside that range, a start at 100 and
                    // pointer at 301 give percent 201 and f = 201/402 = 0.5.
                    double percent = e.Location.Y.Limit(Top, Bottom) - ScrollTrackStart.Limit(Top, Bottom);
                    double f = percent / Height;

                    Vector2 scrollAxisSize = MaxScroll - MinScroll;

                    // With MinScroll.Y 0 and MaxScroll.Y 1000, f 0.5 gives y = -500 (content moved
                    // up), and scroll.Y becomes 500.
                    float y = (float)(MinScroll.Y + (scrollAxisSize.Y * -f));

                    scroll.Y = -y;

                    // Only the change since the last move is multiplied in; each assignment also
                    // runs Update and invalidates the owner.
                    TransformMatrix *= Matrix.CreateTranslation(0, y - lastScrollValue, 0);
                    lastScrollValue = y;
                }
                else if (HoldTrackH)
                {
                    // Same mapping as the vertical drag, on X, with the inset measured from the
                    // horizontal thumb's width.
                    int Left = TrackH.Left + TrackHThumb.Width / 2 + 1;
                    int Right = TrackH.Right - TrackHThumb.Width / 2 - 1;
                    int Width = Right - Left;
                    double percent = e.Location.X.Limit(Left, Right) - ScrollTrackStart.Limit(Left, Right);
                    double f = percent / Width;

                    Vector2 scrollAxisSize = MaxScroll - MinScroll;

                    // Same sign rule as the vertical drag: f 0.5 over a range of 1000 with
                    // MinScroll.X 0 gives amt -500, and scroll.X becomes 500.
                    float amt = (float)(MinScroll.X + (scrollAxisSize.X * -f));

                    scroll.X = -amt;

                    TransformMatrix *= Matrix.CreateTranslation(amt - lastScrollValue, 0, 0);
                    lastScrollValue = amt;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the move, including one from the external callbacks or
                // Update, is logged and swallowed, so the event handler returns normally.
                log.Debug("Exception in Owner_MouseMove: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// Ends a thumb drag: the clip is released, and the start, pressed, hold and drag-offset
        /// state is cleared so the next drag begins from 0. Hover flags stay as they were, and the
        /// button and track loops stop on their own when their polled button reads released.
        /// </summary>
        private void Owner_MouseUp(object sender, MouseEventArgs e)
        {
            Cursor.Clip = System.Drawing.Rectangle.Empty;
            ScrollTrackStart = 0;
            ThumbHPressed = ThumbVPressed = HoldTrackH = HoldTrackV = false;
            lastScrollValue = 0;
        }

        private void Owner_MouseDown(object sender, MouseEventArgs e)
        {
            // Cursor.Clip takes screen coordinates while all track rectangles are client
            // coordinates, so this origin offset is added to every clip below.
            Point screenOffset = Owner.PointToScreen(Point.Empty);

            // Only the left button acts. The order of tests matters: thumbs lie inside their
            // tracks and must be tested before them, and a press on no part counts as a click on
            // the content.
            if (e.Button == MouseButtons.Left)
            {
                if (TrackVThumb.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                {
                    // Runs on the thread pool. Every 50 ms it re-marks the vertical drag as
                    // active, using the original press Y as the start, and clips the cursor to the
                    // track inset by 1 pixel so the pointer stays where MouseMove's mapping is
                    // defined. The loop stops once the polled left button is up.
                    Task.Run(async () => {
                        do
                        {
                            // The delay comes before the first iteration, so HoldTrackV, and with
                            // it drag scrolling, begins at least 50 ms after the press.
                            await Task.Delay(50);
                            var point = e.Location;
                            ScrollTrackStart = point.Y;
                            ThumbVHovered = ThumbVPressed = HoldTrackV = true;
                            Cursor.Clip = new System.Drawing.Rectangle(TrackV.X + screenOffset.X + 1, TrackV.Y + screenOffset.Y + 1, TrackV.Width - 2, TrackV.Height - 2);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        // Clears the hold and the clip once the button is up; ThumbVPressed is
                        // left to Owner_MouseUp.
                        HoldTrackV = false;
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                }
                else if (TrackHThumb.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                {
                    // Same drag loop for the horizontal thumb, storing the press X as the start.
                    Task.Run(async () => {
                        do
                        {
                            await Task.Delay(50);
                            var point = e.Location;
                            ScrollTrackStart = point.X;
                            ThumbHHovered = ThumbHPressed = HoldTrackH = true;
                            Cursor.Clip = new System.Drawing.Rectangle(TrackH.X + screenOffset.X + 1, TrackH.Y + screenOffset.Y + 1, TrackH.Width - 2, TrackH.Height - 2);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        HoldTrackH = false;
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                }
                else if (TrackV.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                {
                    // Pages toward the press point: above the thumb gives +1, moving the content
                    // down and the thumb up, and below gives -1. The press location is fixed while
                    // the thumb moves, so stepping stops (direction 0) once the thumb covers the
                    // pressed point.
                    Task.Run(async () => {
                        Cursor.Clip = new System.Drawing.Rectangle(TrackV.X + screenOffset.X, TrackV.Y + screenOffset.Y, TrackV.Width, TrackV.Height);
                        do
                        {
                            int direction = 0;
                            if (e.Location.Y < TrackVThumb.Top)
                                direction = 1;
                            else if (e.Location.Y > TrackVThumb.Bottom)
                                direction = -1;

                            TransformMatrix *= Matrix.CreateTranslation(0, direction * ScrollBarTick, 0);
                            // Each pass moves ScrollBarTick pixels and then waits
                            // ScrollBarTickDelay ms, until the polled left button is released; the
                            // cursor stays clipped to the whole track meanwhile.
                            await Task.Delay(ScrollBarTickDelay);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                }
                else if (TrackH.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                {
                    // Same paging loop on the horizontal track: left of the thumb gives +1 on X,
                    // right gives -1.
                    Task.Run(async () => {
                        Cursor.Clip = new System.Drawing.Rectangle(TrackH.X + screenOffset.X, TrackH.Y + screenOffset.Y, TrackH.Width, TrackH.Height);
                        do
                        {
                            int direction = 0;
                            if (e.Location.X < TrackHThumb.Left)
                                direction = 1;
                            else if (e.Location.X > TrackHThumb.Right)
                                direction = -1;
                            
                            TransformMatrix *= Matrix.CreateTranslation(direction * ScrollBarTick, 0, 0);
                            await Task.Delay(ScrollBarTickDelay);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                }
                else if (TrackVButtonTop.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                    Task.Run(async () => {
                        // The four arrow-button loops share one shape: mark pressed, clip the
                        // cursor to the button, and step once before the first delay, so even a
                        // short click moves one tick. Top and left add +ScrollBarTick on their
                        // axis, bottom and right add -ScrollBarTick, and the pressed flag is
                        // cleared inside the task when the button is released.
                        ScrollButtonTopPressed = true;
                        Cursor.Clip = new System.Drawing.Rectangle(TrackVButtonTop.X + screenOffset.X, TrackVButtonTop.Y + screenOffset.Y, TrackVButtonTop.Width, TrackVButtonTop.Height);
                        do
                        {
                            TransformMatrix *= Matrix.CreateTranslation(0, ScrollBarTick, 0);
                            await Task.Delay(ScrollBarTickDelay);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        ScrollButtonTopPressed = false;
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                else if (TrackVButtonBottom.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                    Task.Run(async () => {
                        ScrollButtonBottomPressed = true;
                        Cursor.Clip = new System.Drawing.Rectangle(TrackVButtonBottom.X + screenOffset.X, TrackVButtonBottom.Y + screenOffset.Y, TrackVButtonBottom.Width, TrackVButtonBottom.Height);
                        do
                        {
                            TransformMatrix *= Matrix.CreateTranslation(0, -ScrollBarTick, 0);
                            await Task.Delay(ScrollBarTickDelay);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        ScrollButtonBottomPressed = false;
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                else if (TrackHButtonLeft.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                    Task.Run(async () => {
                        ScrollButtonLeftPressed = true;
                        Cursor.Clip = new System.Drawing.Rectangle(TrackHButtonLeft.X + screenOffset.X, TrackHButtonLeft.Y + screenOffset.Y, TrackHButtonLeft.Width, TrackHButtonLeft.Height);
                        do
                        {
                            TransformMatrix *= Matrix.CreateTranslation(ScrollBarTick, 0, 0);
                            await Task.Delay(ScrollBarTickDelay);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        ScrollButtonLeftPressed = false;
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                else if (TrackHButtonRight.Intersects(new Rectangle(e.Location.X, e.Location.Y, 1, 1)))
                    Task.Run(async () => {
                        ScrollButtonRightPressed = true;
                        Cursor.Clip = new System.Drawing.Rectangle(TrackHButtonRight.X + screenOffset.X, TrackHButtonRight.Y + screenOffset.Y, TrackHButtonRight.Width, TrackHButtonRight.Height);
                        do
                        {
                            TransformMatrix *= Matrix.CreateTranslation(-ScrollBarTick, 0, 0);
                            await Task.Delay(ScrollBarTickDelay);
                        } while (Owner.MouseState.LeftButton == ButtonState.Pressed);
                        ScrollButtonRightPressed = false;
                        Cursor.Clip = System.Drawing.Rectangle.Empty;
                    });
                else
                {
                    // A click on the content is mapped through the inverse transform into content
                    // coordinates, so it does not depend on the current scroll or scale, and any
                    // leftover drag state and clip are cleared.
                    Vector2 position = Vector2.Transform(new Vector2(e.X, e.Y), Matrix.Invert(TransformMatrix));
                    start = new Rectangle((int)position.X, (int)position.Y, 1, 1);
                    ScrollTrackStart = 0;
                    ThumbHPressed = ThumbVPressed = HoldTrackH = HoldTrackV = false;
                    Cursor.Clip = System.Drawing.Rectangle.Empty;
                    lastScrollValue = 0;
                }
            }
        }
        /// <summary>
        /// Content-space 1x1 rectangle of the last left click outside the bars; null until such a
        /// click happens.
        /// </summary>
        private Rectangle? start = null;

        /// <summary>
        /// Rebuilds all bar rectangles from the current matrix. It does not invalidate the owner,
        /// so when called directly the caller must arrange the repaint; the TransformMatrix setter
        /// does that itself.
        /// </summary>
        public void Update()
        {
            // The local shadows the field; the field is used as given only when it is not Empty.
            Rectangle TranslatebleArea = Rectangle.Empty;
            if (this.TranslatebleArea != Rectangle.Empty)
            {
                TranslatebleArea = this.TranslatebleArea;
            }
            else
            {
                TranslatebleArea = new Rectangle(0, 0, Owner.Width, Owner.Height);
            }
            Vector3 scale = Vector3.One;
            Quaternion rotate = Quaternion.Identity;
            Vector3 translate = Vector3.Zero;

            // Only scale and translation are used; any rotation in the matrix is ignored. External
            // mode reads the matrix through the get callback.
            if (UseExternelMatrix)
                TransformMatrix.Decompose(out scale, out rotate, out translate);
            else
            {
                transformMatrix.Decompose(out scale, out rotate, out translate);
            }
            Vector2 scrollAxisSize = MaxScroll - MinScroll;
            // Distance scrolled from MinScroll on each axis; the content translation is negative
            // when the view has moved right or down, hence the sign flip.
            Vector2 ts = new Vector2(-translate.X, -translate.Y) - MinScroll;
            // The rH and v ratios compare the scaled content range with the visible size, and a
            // value above 1 means the content overflows that axis. The hh and n fractions give how
            // far along the range the view is. Example: range 2000x1000, area 800x600, scale 1,
            // translate (-600,-200) gives rH 2.5, hh 0.3, v about 1.667 and n 0.2.
            float rH = scrollAxisSize.X / TranslatebleArea.Width * scale.X;
            float hh = ts.X / scrollAxisSize.X / scale.X;
            float v = scrollAxisSize.Y / TranslatebleArea.Height * scale.Y;
            float n = ts.Y / scrollAxisSize.Y / scale.Y;


            // A bar is shown when its axis overflows or it is forced on. When the range on an axis
            // is 0 its ratio is 0, so only the force flag shows that bar.
            bool scrollBarH = rH > 1 || HorizontalScrollBar;
            bool scrollBarV = v > 1 || VerticalScrollBar;

            // With both bars visible, each track loses one more button length so the bottom-right
            // square is free for the corner filler.
            bool scrollBarBoth = scrollBarH && scrollBarV;

            if (rH > 1 || HorizontalScrollBar)
            {
                // For the example (800x600 area, both bars) this gives track (16, 584, 752, 16), a
                // left button at x 0 and a right button at x 768, leaving 784..800 for the corner.
                TrackH = new Rectangle((int)(TranslatebleArea.Left * scale.X) + ScrollBarButtonSize, TranslatebleArea.Bottom - ScrollBarButtonSize, TranslatebleArea.Width - (ScrollBarButtonSize * (scrollBarBoth ? 3 : 2)), ScrollBarButtonSize);
                TrackHButtonLeft = new Rectangle(TrackH.Left - ScrollBarButtonSize, TrackH.Top, ScrollBarButtonSize, ScrollBarButtonSize);
                TrackHButtonRight = new Rectangle(TrackH.Right, TrackH.Top, ScrollBarButtonSize, ScrollBarButtonSize);
                // The thumb takes 1/(ratio+1) of the track, with a minimum of three button sizes:
                // 752 / 3.5 is about 214.9 pixels in the example.
                Vector2 thumbSize = new Vector2(Math.Max(ScrollBarButtonSize * 3, (float)TrackH.Width / (rH + 1)), ScrollBarButtonSize);
                // The thumb start is 1 + (750 - 214.9) * 0.3 past the track start, so x 177,
                // bounded with Limit to the track. The thumb is inset 1 pixel top and bottom.
                TrackHThumb = new Rectangle((TrackH.Left + 1 + (int)((TrackH.Width - 2 - thumbSize.X) * hh)).Limit(TrackH.Left, (int)(TrackH.Right - thumbSize.X)), TrackH.Top + 1, (int)thumbSize.X, TrackH.Height - 2);
            }
            else
            {
                TrackH = Rectangle.Empty;
                TrackHButtonLeft = Rectangle.Empty;
                TrackHButtonRight = Rectangle.Empty;
                TrackHThumb = Rectangle.Empty;
            }

            if (v > 1 || VerticalScrollBar)
            {
                // The top edge is scaled like the left edge of the horizontal track. In the
                // example the track is (784, 16, 16, 552), the top button at y 0 and the bottom
                // button at y 568.
                TrackV = new Rectangle(TranslatebleArea.Right - ScrollBarButtonSize, (int)(TranslatebleArea.Top * scale.Y) + ScrollBarButtonSize, ScrollBarButtonSize, TranslatebleArea.Bottom - (int)(TranslatebleArea.Top * scale.Y) - (ScrollBarButtonSize * (scrollBarBoth ? 3 : 2)));
                TrackVButtonTop = new Rectangle(TrackV.Left, TrackV.Top - ScrollBarButtonSize, ScrollBarButtonSize, ScrollBarButtonSize);
                TrackVButtonBottom = new Rectangle(TrackV.Left, TrackV.Bottom, ScrollBarButtonSize, ScrollBarButtonSize);
                // Thumb length in the example is max(48, 552 / 2.667) = 207 pixels.
                Vector2 thumbSize = new Vector2(ScrollBarButtonSize, Math.Max(ScrollBarButtonSize * 3, (float)TrackV.Height / (v + 1)));
                // The thumb's y is 17 + (int)((550 - 207) * 0.2) = 85, bounded with Limit to the
                // track. The thumb is inset 1 pixel on both sides.
                TrackVThumb = new Rectangle(TrackV.Left + 1, (TrackV.Top + 1 + (int)((TrackV.Height - 2 - thumbSize.Y) * n)).Limit(TrackV.Top, (int)(TrackV.Bottom - thumbSize.Y)), TrackV.Width - 2, (int)thumbSize.Y);
            }
            else
            {
                TrackV = Rectangle.Empty;
                TrackVButtonTop = Rectangle.Empty;
                TrackVButtonBottom = Rectangle.Empty;
                TrackVThumb = Rectangle.Empty;
            }

            // In the example the filler is (784, 584, 16, 16), the square left free between the
            // right and bottom buttons.
            if (scrollBarBoth)
                TrackGabFiller = new Rectangle(TranslatebleArea.Right - ScrollBarButtonSize, TranslatebleArea.Bottom - ScrollBarButtonSize, ScrollBarButtonSize, ScrollBarButtonSize);
            else
                TrackGabFiller = Rectangle.Empty;
        }

        /// <summary>
        /// Returns false without drawing when the effect belongs to another graphics device, or
        /// after logging any exception; it returns true once every visible part has been drawn.
        /// Each part is the stretched simpleTexture tinted with its state colour, so the texture is
        /// expected to be a plain fill.
        /// </summary>
        public bool Draw(SpriteBatch spriteBatch, Texture2D simpleTexture, Effect effect)
        {
            // The effect check runs before the try block, so a null spriteBatch throws here only
            // when an effect is passed.
            if (effect != null && effect.GraphicsDevice != spriteBatch.GraphicsDevice)
                return false;
            try
            {
                // Passes the full back-buffer size to Owner.SetViewport before drawing, because
                // the rectangles are laid out in whole-control pixels.
                Owner.SetViewport(0, 0, spriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth, spriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight);

                // track h
                if (TrackH != Rectangle.Empty)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    spriteBatch.Draw(simpleTexture, TrackH, TrackColor);
                    spriteBatch.Draw(simpleTexture, TrackHThumb, ThumbHHovered ? (ThumbHPressed ? ThumbPressedColor : ThumbHoveredColor) : ThumbColor);
                    spriteBatch.Draw(simpleTexture, TrackHButtonLeft, ScrollButtonLeftHovered ? ScrollButtonLeftPressed ? ScrollBarButtonPressedColor : ScrollBarButtonHoveredColor : ScrollBarButtonColor);
                    spriteBatch.Draw(simpleTexture, TrackHButtonRight, ScrollButtonRightHovered ? ScrollButtonRightPressed ? ScrollBarButtonPressedColor : ScrollBarButtonHoveredColor : ScrollBarButtonColor);
                    spriteBatch.End();

                    // Arrow glyphs are drawn only with an effect: the same button rectangles are
                    // drawn again using the technique named for that arrow, or the first technique
                    // when no technique has that name.
                    if (effect != null)
                    {
                        var tLeft = effect.Techniques.FirstOrDefault(t => string.Equals("ArrowLeft", t.Name));
                        var tRight = effect.Techniques.FirstOrDefault(t => string.Equals("ArrowRight", t.Name));

                        // Each arrow gets its own Begin/End because in Deferred mode the batch
                        // applies the effect when it flushes at End, so switching CurrentTechnique
                        // inside one batch would not give each arrow its own technique.
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
                        effect.CurrentTechnique = tLeft != null ? tLeft : effect.Techniques.First();
                        spriteBatch.Draw(simpleTexture, TrackHButtonLeft, ScrollButtonLeftHovered ? ScrollButtonLeftPressed ? ScrollBarButtonPressedForeColor : ScrollBarButtonHoveredForeColor : ScrollBarButtonForeColor);
                        spriteBatch.End();

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
                        effect.CurrentTechnique = tRight != null ? tRight : effect.Techniques.First();
                        spriteBatch.Draw(simpleTexture, TrackHButtonRight, ScrollButtonRightHovered ? ScrollButtonRightPressed ? ScrollBarButtonPressedForeColor : ScrollBarButtonHoveredForeColor : ScrollBarButtonForeColor);
                        spriteBatch.End();
                    }
                }

                // Same drawing sequence as the horizontal bar, using the ArrowUp and ArrowDown
                // techniques.
                if (TrackV != Rectangle.Empty)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    spriteBatch.Draw(simpleTexture, TrackV, TrackColor);
                    spriteBatch.Draw(simpleTexture, TrackVThumb, ThumbVHovered ? (ThumbVPressed ? ThumbPressedColor : ThumbHoveredColor) : ThumbColor);
                    spriteBatch.Draw(simpleTexture, TrackVButtonTop, ScrollButtonTopHovered ? ScrollButtonTopPressed ? ScrollBarButtonPressedColor : ScrollBarButtonHoveredColor : ScrollBarButtonColor);
                    spriteBatch.Draw(simpleTexture, TrackVButtonBottom, ScrollButtonBottomHovered ? ScrollButtonBottomPressed ? ScrollBarButtonPressedColor : ScrollBarButtonHoveredColor : ScrollBarButtonColor);
                    spriteBatch.End();

                    if (effect != null)
                    {
                        var tUp = effect.Techniques.FirstOrDefault(t => string.Equals("ArrowUp", t.Name));
                        var tDown = effect.Techniques.FirstOrDefault(t => string.Equals("ArrowDown", t.Name));

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
                        effect.CurrentTechnique = tUp != null ? tUp : effect.Techniques.First();
                        spriteBatch.Draw(simpleTexture, TrackVButtonTop, ScrollButtonTopHovered ? ScrollButtonTopPressed ? ScrollBarButtonPressedForeColor : ScrollBarButtonHoveredForeColor : ScrollBarButtonForeColor);
                        spriteBatch.End();

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
                        effect.CurrentTechnique = tDown != null ? tDown : effect.Techniques.First();
                        spriteBatch.Draw(simpleTexture, TrackVButtonBottom, ScrollButtonBottomHovered ? ScrollButtonBottomPressed ? ScrollBarButtonPressedForeColor : ScrollBarButtonHoveredForeColor : ScrollBarButtonForeColor);
                        spriteBatch.End();
                    }
                }

                // Drawn last, with AlphaBlend rather than the NonPremultiplied state used for the
                // bars.
                if (TrackGabFiller != Rectangle.Empty)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    spriteBatch.Draw(simpleTexture, TrackGabFiller, ScrollBarGabFillerColor);
                    spriteBatch.End();
                }

                return true;
            }
            catch (Exception e)
            {
                log.Debug("Exception in Draw: {0}", e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Goes through the TransformMatrix setter, so the identity matrix is stored (or passed to
        /// the callback), the layout is rebuilt and the owner is invalidated; the Scroll value is
        /// not reset.
        /// </summary>
        public void Reset()
        {
            TransformMatrix = Matrix.Identity;
        }
    }
}
