/*
 * Grid cell that shows a scene's state and progress: its value is a SceneProcessState, and Paint
 * draws a state-colored background, a progress bar in a sub-state color, the state text and a
 * frame. Colors come from the selected theme; the private color fields serve only as fallbacks
 * while no theme can be obtained. Storing a different state object invalidates the cell so the
 * grid repaints it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.Scene;

namespace Lumos.GUI.Controls.DataGrid
{
    public class DataGridViewSceneProgressCell : DataGridViewCell
    {
        private Themes.AbstractGUITheme theme
        {
            get
            {
                // Any failure to reach the theme manager yields null, which makes every color
                // property fall back to its field.
                try { return Themes.ThemeManager.getInstance()?.SelectedTheme; }
                catch { return null; }
            }
        }

        private Color backColorPast = Color.Red;
        public Color BackColorPast
        {
            get
            {
                if (theme == null) return backColorPast;
                return theme.DataGridViewSceneProgressCellBackColorPast;
            }
        }

        private Color backColorActive = Color.Orange;
        public Color BackColorActive
        {
            get
            {
                if (theme == null) return backColorActive;
                return theme.DataGridViewSceneProgressCellBackColorActive;
            }
        }

        private Color backColorFade = Color.Blue;
        public Color BackColorFade
        {
            get
            {
                if (theme == null) return backColorFade;
                return theme.DataGridViewSceneProgressCellBackColorFade;
            }
        }

        private Color backColorPrepare = Color.GreenYellow;
        public Color BackColorPrepare
        {
            get
            {
                if (theme == null) return backColorPrepare;
                return theme.DataGridViewSceneProgressCellBackColorPrepare;
            }
        }

        private Color backColorWait = Color.Green;
        public Color BackColorWait
        {
            get
            {
                if (theme == null) return backColorWait;
                return theme.DataGridViewSceneProgressCellBackColorWait;
            }
        }

        private Color backColorProspective = Color.BlueViolet;
        public Color BackColorProspective
        {
            get
            {
                if (theme == null) return backColorProspective;
                return theme.DataGridViewSceneProgressCellBackColorProspective;
            }
        }

        private Color foreColor = Color.NavajoWhite;
        public Color ForeColor
        {
            get
            {
                if (theme == null) return foreColor;
                return theme.ForeColor;
            }
        }

        public SceneProcessState _SceneProcessState
        {
            get { return _sceneProcessState; }
            set
            {
                // SceneProcessState does not override Equals, so this is a reference check:
                // setting the same instance does nothing, while a new instance with equal contents
                // still repaints. The cell must belong to a DataGridView here.
                if (_sceneProcessState == value) return;
                _sceneProcessState = value;
                DataGridView.InvalidateCell(this);
            }
        }
        private SceneProcessState _sceneProcessState = null;

        /// <summary>
        /// Immutable snapshot of a scene state, its progress fraction and display text; the sign of
        /// Process selects the bar's direction.
        /// </summary>
        public class SceneProcessState
        {
            public readonly ESceneState State;
            public readonly double Process;
            public readonly string Text;

            public SceneProcessState(ESceneState state, double process, string text)
            {
                State = state;
                Process = process;
                Text = text;
            }
        }

        public DataGridViewSceneProgressCell() : base()
        { }

        protected override bool SetValue(int rowIndex, object value)
        {
            // Only null or a SceneProcessState is accepted; any other value returns false and
            // leaves the state unchanged.
            if (value == null)
            {
                _SceneProcessState = null;
                return true;
            }
            var v = value as SceneProcessState;
            if (v != null)
            {
                _SceneProcessState = v;
                return true;
            }
            return false;
        }

        protected override object GetValue(int rowIndex)
        {
            // The state is held in the cell itself, so rowIndex is not used.
            return _sceneProcessState;
        }

        protected override void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            var sps = _sceneProcessState;
            // A missing state paints as UNKNOWN with no bar and the text "??".
            ESceneState sceneState = sps?.State ?? ESceneState.UNKNOWN;
            double process = sps?.Process ?? 0;
            var text = sps?.Text ?? "??";

            var textBounds = cellBounds;
            textBounds.Height--;
            textBounds.Width--;

            var beforeBounds = textBounds;
            var bounds = textBounds;
            // Negative progress fills from the right: width 99 and process -0.25 give a 24-pixel
            // bar starting 75 pixels in; positive 0.5 gives a 49-pixel bar from the left.
            if (Math.Sign(process) < 0)
            {
                var width = bounds.Width;
                var displayWidth = (int)(width * (-process));
                bounds.X += width - displayWidth;
                bounds.Width = displayWidth;
            }
            else
            {
                bounds.Width = (int)(bounds.Width * process);
            }

            // Aqua remains the background only when none of the checked states apply;
            // DarkSlateBlue is always replaced below.
            Color color = Color.Aqua;
            Color actual = Color.DarkSlateBlue;

            // Background color follows the overall state, checked in order: unknown, none or
            // prospective, then prepare, active, past.
            if (sceneState == ESceneState.UNKNOWN || sceneState.HasFlag(ESceneState.NONE) || sceneState.HasFlag(ESceneState.PROSPECTIVE))
                color = BackColorProspective;
            else if (sceneState.HasFlag(ESceneState.PREPARE))
                color = BackColorPrepare;
            else if (sceneState.HasFlag(ESceneState.ACTIVE))
                color = BackColorActive;
            else if (sceneState.HasFlag(ESceneState.PAST))
                color = BackColorPast;

            // The bar color follows the sub-state prepare, wait, fade or prospective, and
            // otherwise matches the background, so the bar then blends in.
            if (sceneState.HasFlag(ESceneState.PREPARE))
                actual = BackColorPrepare;
            else if (sceneState.HasFlag(ESceneState.WAIT))
                actual = BackColorWait;
            else if (sceneState.HasFlag(ESceneState.FADE))
                actual = BackColorFade;
            else if (sceneState.HasFlag(ESceneState.PROSPECTIVE))  // actually no process can have that state, but must already been catched by above IF
                actual = BackColorProspective;
            else
                actual = color;

            // draw background
            using (var brush = new SolidBrush(color))
            { graphics.FillRectangle(brush, beforeBounds); }
            // Painting order is background, bar, text, so the text stays readable over the bar.
            using (var brush = new SolidBrush(actual))
            { graphics.FillRectangle(brush, bounds); }
            // draw foreground text
            using (var brush = new SolidBrush(ForeColor))
            { graphics.DrawString(text, DataGridView.Font, brush, textBounds); }
            // draw frame @ last since default painting does the same when collumn/row is selected
            textBounds = cellBounds;
            // The frame keeps the full cell size but starts one pixel up and left; DrawRectangle
            // covers width plus one pixels, so it spans from X-1 to X+Width-1.
            textBounds.X--;
            textBounds.Y--;
            // Uses the theme's border color, or the grid's line color when no theme is available.
            using (var pen = new Pen(theme?.DataGridViewBorderColor ?? DataGridView.GridColor))
            { graphics.DrawRectangle(pen, textBounds); }
        }

        public override string ToString()
        {
            // Reports the cell's own type name in place of the base name.
            return base.ToString().Replace("DataGridViewCell", "DataGridViewSceneProgressCell");
        }
    }
}
