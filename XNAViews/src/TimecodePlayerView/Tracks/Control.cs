namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using LumosLIB.Kernel.Log;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Color = Microsoft.Xna.Framework.Color;
    using Point = Microsoft.Xna.Framework.Point;
    using Rectangle = System.Drawing.Rectangle;

    /// <summary>
    /// Basisklasse für Kanalelemente, die verschiedene Darstellungsarten annehmen können
    /// </summary>
    public abstract class Control : IMouseInteractive
    {
        /// <summary>
        /// Größe des Controls in Pixeln
        /// </summary>
        private Vector2 size;

        /// <summary>
        /// Ort des Controls, bezogen auf Parent
        /// </summary>
        private Vector2 location;

        /// <summary>
        /// Das Bounds Objekt für Ort und Größe
        /// </summary>
        private RectangleF bounds;

        /// <summary>
        /// Mouse about control
        /// </summary>
        private bool mouseOver;

        /// <summary>
        /// Flag ob das Control aktiviert ist
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Zeichenmehtode wird aufgerufen wenn erneuert werden muss
        /// </summary>
        /// <param name="GraphicsDevice"> das Zeichenobjekt mit dem gearbeitet werden soll</param>
        /// <param name="spriteBatch"> der Spritebatch</param>
        protected abstract void OnDraw(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch);

        /// <summary>
        /// Der Name des Kontrols
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Größe des Controls in Pixeln
        /// </summary>
        public virtual Vector2 Size
        {
           get
            {
                return this.size;
            }

            set
            {
                this.size = value;
                this.bounds.Size = new SizeF(value.X, value.Y);
            }
        }

        /// <summary>
        /// Gets a value indicating whether die Höhe des Controls in Pixeln
        /// </summary>
        public float Height
        {
            get
            {
                return this.size.Y;
            }
        }

        /// <summary>
        /// Gets a value indicating whether die Breite des Controls in Pixeln
        /// </summary>
        public float Width
        {
            get
            {
                return this.size.X;
            }
        }

        /// <summary>
        /// Gets or sets ein Versatz bezogen auf das Parent Control
        /// </summary>
        public virtual Vector2 Location
        {
            get
            {
                return this.location;
            }

            set
            {
                this.location = value;
                this.bounds.Location = new PointF(value.X, value.Y);
            }
        }

        /// <summary>
        /// Gets die Y-Position des Controls in Pixeln
        /// </summary>
        public float Y { get { return this.location.Y; } }

        /// <summary>
        /// Gets die X-Position des Controls in Pixeln
        /// </summary>
        public float X { get { return this.location.X; } }

        /// <summary>
        /// Gets or sets die Bounds des Contorls 
        /// </summary>
        public RectangleF Bounds
        {
            get { return this.bounds; }
            set
            {
                this.Location = new Vector2(value.X, value.Y);
                this.Size = new Vector2(value.Width, value.Height);
            }
        }

        /// <summary>
        /// Gets Das übergeordnete Objekt auf dem das Control angezeigt wird
        /// </summary>
        public AbstracktTrackBase Parent { get; internal set; }

        /// <summary>
        /// Gets or sets Flag ob die Reagiert auf Mausevents
        /// </summary>
        public virtual bool CanInteract { get; protected set; }

        /// <summary>
        /// Gets ob das Control in action ist
        /// </summary>
        public bool InAction { get; protected set; }

        /// <summary>
        /// Gets ob die Maus über dem Control ist
        /// </summary>
        public bool MouseOver
        {
            get
            {
                return this.mouseOver;
            }

            private set
            {
                if (this.mouseOver != value)
                {
                    this.mouseOver = value;
                    if (this.mouseOver)
                    {
                        (this as IMouseInteractive).RaiseMouseEnter();
                    }
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether flag ob das Control sichtbar ist
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets flag ob das Control Events erhält
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return this.enabled && this.Visible;
            }
            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// Gets der Shader für die Controls
        /// </summary>
        protected Effect ControlEffects
        {
            get
            {
                return ShaderManager.getInstance().TimecodePlayerControlsShader;
            }
        }

        /// <summary>
        /// Gets or sets die Zeichenfarbe des Controls
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Initialisiert eine neue Klasse des <see cref="Control"/> 
        /// </summary>
        /// <param name="size"> die Größe in Pixeln</param>
        /// <param name="location"> der Offset zum Parenten des Controls</param>
        /// <param name="enabled"> beschreibt ob das Control Input empfängt</param>
        /// <param name="visible"> beschreibt ob das Control zu sehen ist</param>
        public Control(Vector2 size, Vector2 location, bool enabled = true, bool visible = true)
        {
            this.Size = size;
            this.Location = location;
            this.Enabled = enabled;
            this.Visible = visible;
        }

        /// <summary>
        /// Wird aufgerufen wenn das Control die MouseClick bekommen hat
        /// </summary>
        /// <param name="point">die Koordinate an der die Maus war</param>
        void IMouseInteractive.RaiseMouseClick(Point point)
        {
            if (this.Enabled)
            {
                this.OnMouseClick(point);
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn das Control DoubleClick bekommen hat
        /// </summary>
        /// <param name="point">die Koordinate an der die Maus war</param>
        void IMouseInteractive.RaiseMouseDoubleClick(Point point)
        {
            if (this.Enabled)
            {
                this.OnMouseDoubleClick(point);
            }
        }

        /// <summary>
        /// Bruach das Control wenn der Mausklick über dem Control nach oben kommt
        /// </summary>
        /// <param name="point">die Koordinate an der die Maus war</param>
        void IMouseInteractive.RaiseMouseUp(Point point)
        {
            if (this.Enabled)
            {
                this.InAction = false;
                this.OnMouseUp(point);
            }
        }

        /// <summary>
        /// Bruach das Control wenn der Mausklick über dem Control nach unten geht
        /// </summary>
        /// <param name="point">die Koordinate an der die Maus war</param>
        void IMouseInteractive.RaiseMouseDown(Point point)
        {
            if (this.Enabled && this.CanInteract)
            {
                Point SC = this.Parent.ControlToScreen(this);
                if (new RectangleF(point.X, point.Y, 1, 1).IntersectsWith(this.Bounds))
                {
                    Cursor.Clip = new Rectangle(SC.X, SC.Y, (int)this.Width, (int)this.Height);
                }

                this.InAction = true;
                Cursor.Current = Cursors.Hand;
                this.OnMouseDown(point);
            }
        }

        /// <summary>
        /// Benachrichtigt wenn sich die Maus im Control bewegt
        /// </summary>
        /// <param name="point">die Koordinate an der die Maus war</param>
        void IMouseInteractive.RaiseMouseMove(Point point)
        {
            this.MouseOver = true;
            if (this.Enabled && this.CanInteract)
            {
                Cursor.Current = Cursors.Hand;
                this.OnMouseMove(point);
            }
        }

        /// <summary>
        /// Benachritigt das Control das die Maus das Control verlassen hat
        /// </summary>
        void IMouseInteractive.RaiseMouseLeave()
        {
            this.MouseOver = false;
            if (this.Enabled && this.CanInteract)
            {
                this.InAction = false;
                Cursor.Current = Cursors.Default;
                this.OnMouseLeave();
            }
        }

        /// <summary>
        /// Benachrichtigt das Control das die maus das Control betreten hat
        /// </summary>
        void IMouseInteractive.RaiseMouseEnter()
        {
            if (this.Enabled && this.CanInteract)
            {
                this.OnMouseEnter();
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maus über dem Control geklickt wurde
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected virtual void OnMouseClick(Point point)
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maus zweimal über dem Control geklickt wurde
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected virtual void OnMouseDoubleClick(Point point)
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maustaste über dem Control nach oben gekommen ist
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected virtual void OnMouseUp(Point point)
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maustaste über dem Control nach unten gekommen ist
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected virtual void OnMouseDown(Point point)
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maus über dem Control bewegt wurde
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected virtual void OnMouseMove(Point point)
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maus das Control verlassen hat
        /// </summary>
        protected virtual void OnMouseLeave()
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maus das Control betreten hat
        /// </summary>
        protected virtual void OnMouseEnter()
        {
        }

        /// <summary>
        /// Liegt die gegebenen Koordinate im Control
        /// </summary>
        /// <param name="rectangle">
        /// Der Punkt der auf einen Schnitt überprüft werden soll
        /// </param>
        /// <param name="x"> zusätzliche Versatzwerte (werden nicht ausgewertet)</param>
        /// <returns> liegt die gegebene Koordinate im Control</returns>
        bool IMouseInteractive.IntersectsWith(RectangleF rectangle, params float[] x)
        {
            bool res = this.IntersectsWithAddOn(rectangle) || rectangle.IntersectsWith(this.Bounds);
            return res && this.Visible;
        }

        /// <summary>
        /// Methode um weitere Intersect-Top zu untersuchen. (Für Dropdowns zB)
        /// </summary>
        /// <param name="rectangle"> Der gegebene Punkt</param>
        /// <returns> true wenn eine Übereinstimmung gefunden wurde</returns>
        protected virtual bool IntersectsWithAddOn(RectangleF rectangle)
        {
            return false;
        }

        /// <summary>
        /// Zeichenmethode des Controls
        /// </summary>
        /// <param name="spriteBatch">das Zeichenobjekt</param>
        /// <param name="negY"> ein vertikaler Versatz des Viewports beim Zeichnen</param>
        public void Draw(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, int negY)
        {
            if (!this.Visible || this.Parent == null)
            {
                return;
            }

            RectangleF r = GraphicsDeviceControl.CalculateBoundingRectangle(new RectangleF(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Matrix.Identity);

            if (r.IntersectsWith(this.Bounds))
            {
                r.Intersect(this.Bounds);
                GraphicsDeviceControl.SetViewport(GraphicsDevice, GraphicsDevice.Viewport.X + (int)r.X, GraphicsDevice.Viewport.Y + (int)r.Y + negY, (int)r.Width, (int)r.Height - negY);

                try
                {
                    this.OnDraw(GraphicsDevice, spriteBatch);
                }
                catch (Exception e)
                {
                    Control.log.Debug("Exception in Draw: {0}", e, e.Message);
                }
            }
        }

        private static readonly ILumosLog log = LumosLogger.getInstance<Control>();
    }
}
