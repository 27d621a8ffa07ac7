namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    /// <summary>
    /// Kontrol für den Knopf auf Kanalebene
    /// </summary>
    public class ToggleButton : Control
    {
        /// <summary>
        /// Gibt es den Knopf als an/aus
        /// </summary>
        private bool activated;

        /// <summary>
        /// Ist der Knopf gedrückt
        /// </summary>
        private bool pressed;

        /// <summary>
        /// Die Texturemanager-Referenz
        /// </summary>
        private string textureKey;

        /// <summary>
        /// Die Texturemanager-Referenz für den aktivierten Zustand
        /// </summary>
        private string textureActivatedKey;

        public event System.EventHandler OnActivatedChanged;

        /// <summary>
        /// Gets or sets a value indicating whether gibt es den Knopf als an/aus
        /// </summary>
        public virtual bool Activated
        {
            get
            {
                return this.activated;
            }

            set
            {
                this.activated = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gibt es den Knopf als Gedrückt/Oben
        /// </summary>
        public bool Pressed
        {
            get
            {
                return this.pressed;
            }

            set
            {
                this.pressed = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether die Maus über dem Knopf ist
        /// </summary>
        public bool Hovered
        {
            get
            {
                return this.MouseOver;
            }
        }

        /// <summary>
        /// Gets die Texture des Buttons
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(this.Parent.GraphicsDevice, this.textureKey);
            }
        }

        /// <summary>
        /// Gets die Texture des aktivierten Buttons
        /// </summary>
        public Texture2D TextureActivated
        {
            get
            {
                return TextureManager.getInstance().GetTexture(this.Parent.GraphicsDevice, this.textureActivatedKey);
            }
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ToggleButton"/> Klasse.
        /// </summary>
        /// <param name="size">die Größe des Buttons</param>
        /// <param name="location">der Offset des Buttons</param>
        /// <param name="texture"> die Textur des Buttons</param>
        public ToggleButton(Vector2 size, Vector2 location, string texture)
            : this(size, location, texture, null)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ToggleButton"/> Klasse.
        /// </summary>
        /// <param name="size">die Größe des Buttons</param>
        /// <param name="location">der Offset des Buttons</param>
        /// <param name="texture"> die Textur des Buttons</param>
        /// <param name="textureActivated"> die Textur des Buttons im aktiven Zustand</param>

        public ToggleButton(Vector2 size, Vector2 location, string texture, string textureActivated)
            : base(size, location, true, true)
        {
            this.CanInteract = true;
            this.textureKey = texture;
            this.textureActivatedKey = textureActivated;
        }

        internal void SetTextureKey(string key)
        {
            this.textureKey = key;
        }

        internal void SetTextureActivatedKey(string key)
        {
            this.textureActivatedKey = key;
        }


        /// <summary>
        /// Zeichenmehtode wird aufgerufen wenn erneuert werden muss
        /// </summary>
        /// <param name="GraphicsDevice"> das Zeichenobjekt mit dem gearbeitet werden soll</param>
        /// <param name="spriteBatch"> der Spritebatch</param>
        protected sealed override void OnDraw(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch)
        {
            Texture2D t1 = this.Texture;
            Texture2D t2 = string.IsNullOrEmpty(this.textureActivatedKey) ? this.Texture : this.TextureActivated;

            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, SamplerState.AnisotropicClamp, null, null);

            // draw active indicator
            if (this.Pressed || this.Hovered)
            {
                spriteBatch.Draw(
                    this.Parent.SimpleTexture,
                    Vector2.Zero,
                    null,
                    new Color(1f, 1f, 1f, this.Pressed ? 0.125f : 0.09f),
                    0f,
                    Vector2.Zero,
                    this.Size / new Vector2(this.Parent.SimpleTexture.Width, this.Parent.SimpleTexture.Height),
                    SpriteEffects.None,
                    0f);
            }

            spriteBatch.Draw(
                this.Activated ? t2 : t1,
                Vector2.Zero,
                null,
                this.Parent.XnaForegroundColor,
                0f,
                Vector2.Zero,
                this.Size / new Vector2(t1.Width, t1.Height),
                SpriteEffects.None,
                0f);

            spriteBatch.End();

            OnDrawAddOn(GraphicsDevice, spriteBatch);
        }

        protected virtual void OnDrawAddOn(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Wird aufgerufen wenn der Benutzer im Drl-Button klickt
        /// </summary>
        /// <param name="point"> die Mauskoordinaten des Events</param>
        protected override void OnMouseClick(Point point)
        {
            this.Activated = !this.Activated;

            this.Pressed = false;
            ActivatedChanged(point);

            base.OnMouseClick(point);
        }

        /// <summary>
        /// Wird aufgerufen wenn der Benutzer im Drl-Button doppelt klickt
        /// </summary>
        /// <param name="point"> die Mauskoordinaten des Events</param>
        protected override void OnMouseDoubleClick(Point point)
        {
            this.Activated = !this.Activated;

            this.Pressed = false;
            ActivatedChanged(point);
            base.OnMouseClick(point);
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maustaste über dem Drl-Button nach oben kommt
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void OnMouseUp(Point point)
        {
            this.Pressed = false;
            base.OnMouseUp(point);
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maustaste über dem Drl-Button nach unten kommt
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void OnMouseDown(Point point)
        {
            if (new System.Drawing.RectangleF(point.X, point.Y, 1, 1).IntersectsWith(this.Bounds))
            {
                this.Pressed = true;
            }

            base.OnMouseDown(point);
        }

        protected virtual void ActivatedChanged(Point point)
        {
            if (this.OnActivatedChanged != null)
            {
                this.OnActivatedChanged(this, new EventArgs());
            }
        }
    }
}
