/*
 * A marker drawn in red that never reacts to the mouse; everything else comes from the base
 * marker.
 */
using static org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode;
using System.Drawing;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Marker
{
    public class CursorMarker : Marker
    {
        #region Properties

        protected override System.Drawing.Color DefaultColor
        {
            get
            {
                return Color.Red;
            }
        }

        #endregion Properties

        #region Constructor

        public CursorMarker()
        {
            // This runs after the base constructor has set CanInteract to true, so it overrides
            // that value.
            this.CanInteract = false;
        }

        #endregion Constructor


    }
}
