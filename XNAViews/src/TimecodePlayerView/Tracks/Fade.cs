/*
 * Holds a fade point, a value at a tick tagged as a master or crossfade fade, with a hit test
 * around that point.
 */
namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks {
    public class Fade {

        public long Ticks { get; private set; }
        public double Value { get; private set; }

        public enum EFadeType { MASTER, XFADE }

        public EFadeType FadeType { get; private set; }

        public Fade(long ticks, double value, EFadeType fadeType) {
            SetTicks(ticks);
            SetValue(value);
            SetFadeType(fadeType);
        }

        public void SetTicks(long ticks) {
            Ticks = ticks;
        }

        public void SetValue(double value) {
            Value = value;
        }

        public void SetFadeType(EFadeType executionType) {
            FadeType = executionType;
        }

        /// <summary>
        /// Inclusive box centred on (Ticks, Value): with Ticks=100 and widthDelta=10, any x from 95
        /// to 105 matches, and y must likewise lie within heightDelta/2 of Value.
        /// </summary>
        public bool IntersectsWith(long x, double y, double widthDelta, double heightDelta) {
            if(x >= Ticks - widthDelta / 2 && x <= Ticks + widthDelta / 2) {
                if(y <= Value + heightDelta / 2 && y >= Value - heightDelta / 2) return true;
            }
            return false;
        }

        public override string ToString() {
            return string.Format("Fade | Ticks: {0} | Value: {1} | FadeType: {2}", Ticks, Value, FadeType);
        }
    }
}
