/*
 * Helpers for fade curves on the timeline. DrawFades draws each visible fade point as a rotated
 * sprite and joins the visible points with a line strip. The strip is extended to the nearest
 * hidden point on each side so the line reaches the edges. ScreenTickToFade finds the fade of a
 * track lying near a position given in ticks and a vertical coordinate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Interfaces;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Color = Microsoft.Xna.Framework.Color;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tools
{
    public class Tools
    {
        private const float nodeSize = 10f;
        /// <summary>
        /// A quarter of pi radians, i.e. 45 degrees, applied to each node sprite.
        /// </summary>
        private const float rotation = 0.7853982f;

        /// <summary>
        /// The origin passed to SpriteBatch.Draw for rotating and scaling the nodes.
        /// </summary>
        private static Vector2 center = new Vector2(0.5f, 0.5f);

        public Tools()
        {

        }

        public static void DrawFades(ICollection<Fade> fades, TimecodePlayerView parent, Matrix matrix, Texture2D SimpleTexture, float height, float origin, Color colorFade, SpriteBatch spriteBatch, System.Drawing.RectangleF bounds, int negY = 0, Fade tmpAddNewFade = null)
        {
            if (tmpAddNewFade != null)
            {
                // Copies into a new list, so the preview fade is never added to the caller's
                // collection.
                fades = fades.ToList();
                fades.Add(tmpAddNewFade);
            }

            int length = 0;

            List<VertexPositionColor> list = new List<VertexPositionColor>();

            List<Fade> notVisibleFadesLeft = new List<Fade>();
            List<Fade> notVisibleFadesRight = new List<Fade>();

            Color tmpColorFade = colorFade;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, matrix);

            foreach (Fade fade in fades.OrderBy(f => f.Ticks))
            {
                // x is in unscrolled pixels. y maps a Value equal to origin to the top and 0 to
                // height; for example, height 100, origin 200 and Value 50 give 75.
                float x = fade.Ticks / 100000 * parent.Zoom;
                float y = height - (height / origin * (float)fade.Value);


                if (fade == tmpAddNewFade)
                {
                    // The preview fade is drawn with alpha 0.75.
                    tmpColorFade = new Color(new Vector4(colorFade.ToVector3(), 0.75f));
                }
                else
                {
                    tmpColorFade = colorFade;
                }
                // A 10 by 10 box around the node; negY is not applied for this test.
                RectangleF screenbounds = new RectangleF(x - 5, y - 5, 10, 10);
                if (bounds.IntersectsWith(screenbounds))
                {
                    //zu Liste hinzufügen.
                    list.Add(new VertexPositionColor(new Vector3(x, y + negY, 0), tmpColorFade));
                    spriteBatch.Draw(SimpleTexture, new Vector2(x, y + negY), null, tmpColorFade, rotation, Tools.center, new Vector2(nodeSize, nodeSize), SpriteEffects.None, 0f);
                    length++;
                }
                else
                {
                    //außerhalb gefunden -> ermitteln von welcher seite her es kommt
                    float deltaLeft = Math.Abs(bounds.Left - screenbounds.Right);
                    // A hidden fade goes to the side whose edge is nearer; a tie puts it in
                    // neither list.
                    float deltaRight = Math.Abs(bounds.Right - screenbounds.Left);
                    if (deltaLeft < deltaRight) notVisibleFadesLeft.Add(fade);
                    else if (deltaLeft > deltaRight) notVisibleFadesRight.Add(fade);
                }
            }
            // The nodes are flushed before the line strip is drawn, so the lines appear above
            // them.
            spriteBatch.End();

            if (notVisibleFadesLeft.Count > 0)
            {
                // The nearest hidden fade on the left is the one with the largest Ticks; it goes
                // first so the strip starts there.
                Fade pnt = notVisibleFadesLeft.OrderBy(f => f.Ticks).Last();
                float x = pnt.Ticks / 100000 * parent.Zoom;
                float y = height - (height / origin * (float)pnt.Value);
                list.Insert(0, new VertexPositionColor(new Vector3(x, y + negY, 0), colorFade));
            }

            if (notVisibleFadesRight.Count > 0)
            {
                // The nearest hidden fade on the right has the smallest Ticks and closes the
                // strip.
                Fade pnt = notVisibleFadesRight.OrderBy(f => f.Ticks).First();
                float x = pnt.Ticks / 100000 * parent.Zoom;
                float y = height - (height / origin * (float)pnt.Value);
                list.Add(new VertexPositionColor(new Vector3(x, y + negY, 0), colorFade));
            }

            // A strip needs at least two vertices, and its primitive count is one less than the
            // vertex count.
            if (list.Count > 1)
            {
                parent.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                parent.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                parent.BasicEffect.TextureEnabled = false;
                parent.BasicEffect.FogEnabled = false;
                parent.BasicEffect.LightingEnabled = false;
                parent.BasicEffect.VertexColorEnabled = true;

                parent.BasicEffect.Projection = matrix * Matrix.CreateOrthographicOffCenter(0, parent.GraphicsDevice.Viewport.Width, parent.GraphicsDevice.Viewport.Height, 0, 0, 1);

                parent.BasicEffect.CurrentTechnique.Passes[0].Apply();
                parent.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, list.ToArray(), 0, list.Count - 1);
            }
            list.Clear();
            list = null;
        }

        public static Fade ScreenTickToFade(AbstracktTrackBase track, long x, double y)
        {
            if (track is IFades)
            {
                // The tick tolerance shrinks as zoom grows. For example, zoom 50 gives 26000, and
                // the float result is truncated to whole ticks.
                double distance = (long)(1.3E06f / (float)track.ParentView.Zoom);
                // 13 pixels as a fraction of the track height; for example, 0.1 for a height of
                // 130.
                double distanceY = 1d / (double)track.Height * 13d;
                foreach (Fade f in ((IFades)track).Fades)
                {
                    var distanceYOfTrack = track.Height / ((IFades)track).FadeTopOffset / track.Height;

                    // y is turned into a value counted up from the track bottom and divided by the
                    // ratio above. The first fade that reports a hit is returned; otherwise the
                    // method falls through to null.
                    if (f.IntersectsWith(x, (1 - y / track.Height) / distanceYOfTrack, distance, distanceY))
                    {
                        return f;
                    }
                }
            }

            return null;
        }
    }
}
