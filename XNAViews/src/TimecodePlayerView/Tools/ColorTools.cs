/*
 * Linearly mixes two XNA colours per RGB channel and returns a fully opaque result.
 */
using Microsoft.Xna.Framework;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tools
{
    public static class ColorTools
    {
        public static Color Blend(Color color, Color backColor, double amount)
        {
            // Amount 1 gives color and 0 gives backColor; for example, R 200 over 100 at 0.25
            // gives 125.
            byte r = (byte)(color.R * amount + backColor.R * (1 - amount));
            byte g = (byte)(color.G * amount + backColor.G * (1 - amount));
            byte b = (byte)(color.B * amount + backColor.B * (1 - amount));
            return new Color(r, g, b,255);
        }
    }
}
