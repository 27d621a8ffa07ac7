/*
 * Carries zoom, rotation, scroll and cursor values in event arguments, and keeps a rubber-band
 * selection rectangle for a graphics-device control. The rectangle is built from two points.
 * Whenever a point changes, setBounds recomputes the bounds and an eight-vertex outline and
 * invalidates the area that changed. A left mouse-up on the parent ends the selection.
 * DrawSelectionGrid paints a translucent fill with the sprite batch, then the outline as lines
 * through the parent's basic effect.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LumosLIB.Tools;
using LumosLIB.XNA;
using System.Drawing;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = System.Drawing.Rectangle;

namespace org.symefen.lumos.XNAViews.Modules
{
  public class ZoomEventArgs : EventArgs
  {
    public readonly float Zoom;
    public readonly float LogZoom;

    public ZoomEventArgs(float zoom, float logZoom)
    {
      this.Zoom = zoom;
      this.LogZoom = logZoom;
    }
  }

  public class RotationEventArgs : EventArgs
  {
    public readonly float Rotation;

    public RotationEventArgs(float rotation)
    {
      this.Rotation = rotation;
    }
  }

  public class ScrollEventArgs : EventArgs
  {
    public readonly Vector2 Scroll;

    public ScrollEventArgs(Vector2 scroll)
    {
      this.Scroll = scroll;
    }
  }

  public class CursorEventArgs : EventArgs
  {
    public readonly Vector2 Cursor;

    public CursorEventArgs(Vector2 cursor)
    {
      this.Cursor = cursor;
    }
  }

  public class SelectionGrid
  {
    public GraphicsDeviceControl Parent { get; private set; }

    /// <summary>
    /// Follows the parent's theme selection colour, falling back to red. It is read each time the
    /// outline is rebuilt, so a theme change appears on the next rebuild.
    /// </summary>
    public Color Color
    {
      get
      {
        if (Parent?.Theme != null)
          return Parent.Theme.XNASelectionRectangleColor.ToXnaColor();
        else
          return Color.Red;
      }
    }

    /// <summary>
    /// Must be true before StartPoint and EndPoint are assigned. setBounds collapses the bounds to
    /// (-1,-1,0,0) whenever it is false.
    /// </summary>
    public bool Selecting { get; set; }

    private Vector2 startPoint;
    public Vector2 StartPoint {
      get
      {
        return this.startPoint;
      }
      set
      {
        // setBounds runs only when the value actually changes, so assigning the same point again
        // causes no invalidation.
        if (startPoint != value)
        {
          this.startPoint = value;
          this.setBounds();
        }
      }
    }

    private Vector2 endPoint;
    public Vector2 EndPoint {
      get
      {
        return this.endPoint;
      }
      set
      {
        if (endPoint != value)
        {
          this.endPoint = value;
          this.setBounds();
        }
      }
    }

    public RectangleF Bounds { get; private set; }
    public VertexPositionColor[] Grid { get; private set; }

    public float Distance
    {
      get
      {
        return Vector2.Distance(this.StartPoint, this.EndPoint);
      }
    }

    //---------------------------------------------

    public SelectionGrid(GraphicsDeviceControl parent)
    {
      this.Parent = parent;

      //-------------------------------------------
      // Selection
      //-------------------------------------------

      this.Parent.MouseUp -= new MouseEventHandler(Parent_MouseUp);
      // Removing the handler before adding it keeps at most one subscription of this instance's
      // handler.
      this.Parent.MouseUp += new MouseEventHandler(Parent_MouseUp);
    }

    private void Parent_MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left)
        return;

      this.Selecting = false;
      // The fields are written directly so both points reset with a single setBounds call instead
      // of two.
      this.startPoint = this.endPoint = Vector2.Zero;
      this.setBounds();
    }

    //---------------------------------------------

    private void setBounds()
    {
      Rectangle oldBounds = this.Bounds.ToRectangle();

      // Each point becomes a 0.001-sized rectangle, and their union spans both points in either
      // drag direction. Start (10,20) with end (50,5) gives X 10, Y 5, width 40.001 and height
      // 15.001.
      if (this.Selecting)
        this.Bounds = RectangleF.Union(
          new RectangleF(this.StartPoint.X, this.StartPoint.Y, 0.001f, 0.001f),
          new RectangleF(this.EndPoint.X, this.EndPoint.Y, 0.001f, 0.001f));
      else
        this.Bounds = new RectangleF(-1, -1, 0, 0);

      // Four segments in line-list order, one vertex pair per edge: top, right, bottom, left.
      this.Grid = new VertexPositionColor[]
      {
        new VertexPositionColor(new Vector3(this.Bounds.Left, this.Bounds.Top, 0), Color),
        new VertexPositionColor(new Vector3(this.Bounds.Right, this.Bounds.Top, 0), Color),

        new VertexPositionColor(new Vector3(this.Bounds.Right, this.Bounds.Top, 0), Color),
        new VertexPositionColor(new Vector3(this.Bounds.Right, this.Bounds.Bottom, 0), Color),

        new VertexPositionColor(new Vector3(this.Bounds.Right, this.Bounds.Bottom, 0), Color),
        new VertexPositionColor(new Vector3(this.Bounds.Left, this.Bounds.Bottom, 0), Color),

        new VertexPositionColor(new Vector3(this.Bounds.Left, this.Bounds.Bottom, 0), Color),
        new VertexPositionColor(new Vector3(this.Bounds.Left, this.Bounds.Top, 0), Color)
      };

      //-------------------------------------------

      RectangleF newBoundsF = new RectangleF(
        this.Bounds.X - 5,
        this.Bounds.Y - 5,
        this.Bounds.Width + 10,
        this.Bounds.Height + 10);

      // Both old and new bounds are padded by 5 px on every side, so the outline's line width is
      // repainted too.
      RectangleF oldBoundsF = new RectangleF(
        oldBounds.X - 5,
        oldBounds.Y - 5,
        oldBounds.Width + 10,
        oldBounds.Height + 10);

      if (oldBoundsF.Equals(newBoundsF))
        return;

      // Repaints the union of old and new areas, which clears the previous outline and shows the
      // new one.
      this.Parent.InvalidateTransform(Rectangle.Union(
        oldBoundsF.ToRectangle(),
        newBoundsF.ToRectangle()));
    }

    //---------------------------------------------

    public void DrawSelectionGrid()
    {
      // Nothing is drawn for a point left at zero, an empty rectangle, or when no selection is
      // active.
      if (
        this.StartPoint != Vector2.Zero &&
        this.EndPoint != Vector2.Zero &&
        this.Bounds.Width > 0 &&
        this.Bounds.Height > 0 &&
        this.Selecting)
      {
        this.Parent.SpriteBatch.Begin(
          SpriteSortMode.Deferred, BlendState.AlphaBlend,
          SamplerState.LinearClamp,
          null, null, null, this.Parent.TransformMatrix);

        // All four colour components are scaled by 0.1, alpha included, so the fill is a faint
        // version of the selection colour. The scale is the bounds size, so the texture is
        // stretched across the selection.
        this.Parent.SpriteBatch.Draw(this.Parent.SimpleTexture,
          new Vector2(this.Bounds.Left, this.Bounds.Top), null,
          new Color(this.Color.ToVector4() * 0.1f), 0,
          Vector2.Zero, new Vector2(Bounds.Width, Bounds.Height),
          SpriteEffects.None, 0);

        this.Parent.SpriteBatch.End();

        // Resets the states the sprite batch changed before drawing the untextured outline.
        this.Parent.GraphicsDevice.BlendState = BlendState.Opaque;
        this.Parent.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        this.Parent.BasicEffect.Texture = this.Parent.SimpleTexture;
        this.Parent.BasicEffect.TextureEnabled = false;

        this.Parent.BasicEffect.FogEnabled = false;
        this.Parent.BasicEffect.LightingEnabled = false;
        this.Parent.BasicEffect.VertexColorEnabled = true;

        // Applies the parent's TransformMatrix ahead of the pixel projection, so the outline uses
        // the same coordinates as the sprite-batch fill.
        this.Parent.BasicEffect.Projection = 
          this.Parent.TransformMatrix *
          Matrix.CreateOrthographicOffCenter(
          0.0f,
          Parent.GraphicsDevice.Viewport.Width,
          Parent.GraphicsDevice.Viewport.Height,
          0.0f, 0.0f, 1.0f);

        this.Parent.BasicEffect.CurrentTechnique.Passes[0].Apply();
        // Draws the eight Grid vertices as four separate line segments.
        this.Parent.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, this.Grid, 0, 4);
      }
    }
  }
}
