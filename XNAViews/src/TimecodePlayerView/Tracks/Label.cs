namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using LumosLIB.Kernel.Log;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    /// <summary>
    /// Ein Textlabel
    /// </summary>
    public class Label : Control
    {
        /// <summary>
        /// Die Schriftart des Labels
        /// </summary>
        private SpriteFont font;

        /// <summary>
        /// Größe an den Inhalt anpassen
        /// </summary>
        private bool autosize;

        /// <summary>
        /// Der Inhalt des Labels
        /// </summary>
        private string text;

        /// <summary>
        /// Wird ausgelöst wenn das Label geklickt wird
        /// </summary>
        public event EventHandler OnMouseClicked;

        /// <summary>
        /// Gets or sets a value indicating whether die Größe soll automatisch angepasst werden
        /// </summary>
        public bool Autosize
        {
            get
            {
                return this.autosize;
            }

            set
            {
                this.autosize = value;
            }
        }

        /// <summary>
        /// Gets or sets der Text des Labels
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
                if (this.autosize)
                {
                    this.Size = new Vector2(this.font.MeasureString(this.text).X, this.Height);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        /// <param name="size">die Größe des Labels</param>
        /// <param name="location">der Offset des Labels</param>
        /// <param name="font">die Schriftart</param>
        /// <param name="autosize"> Flag ob die Größe bestimmt werden soll</param>
        public Label(Vector2 size, Vector2 location, SpriteFont font, bool autosize = true)
            : base(size, location, true, true)
        {
            this.font = font;
            this.autosize = autosize;
        }

        /// <summary>
        /// Zeichenmehtode wird aufgerufen wenn erneuert werden muss
        /// </summary>
        /// <param name="GraphicsDevice"> das Zeichenobjekt mit dem gearbeitet werden soll</param>
        /// <param name="spriteBatch"> der Spritebatch</param>
        protected override void OnDraw(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, null, null);

            spriteBatch.Draw(this.Parent.SimpleTexture, Vector2.Zero, null, Color, 0f, Vector2.Zero, this.Size, SpriteEffects.None, 0f);
            spriteBatch.End();

            if (this.font != null)
            {
                spriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
                spriteBatch.DrawString(this.font, this.Text, new Vector2(0, this.Height / 2f), new Color(new Vector4(this.Parent.XnaForegroundColor.ToVector3(), 0.9f)), 0f, new Vector2(0, font.MeasureString(this.Text).Y / 2), Vector2.One, SpriteEffects.None, 1f);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether flag ob das Control mit der Maus agieren kann
        /// </summary>
        public override bool CanInteract
        {
            get
            {
                return this.OnMouseClicked != null || base.CanInteract;
            }

            protected set
            {
                base.CanInteract = value;
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn der Benutzer im Label klickt
        /// </summary>
        /// <param name="point"> die Mauskoordinaten des Events</param>
        protected override void OnMouseClick(Point point)
        {
            if (this.OnMouseClicked != null)
            {
                this.OnMouseClicked(this, new EventArgs());
            }

            base.OnMouseClick(point);
        }

        /// <summary>
        /// Wird aufgerufen wenn der Benutzer im Label doppet klickt
        /// </summary>
        /// <param name="point"> die Mauskoordinaten des Events</param>
        protected override void OnMouseDoubleClick(Point point)
        {
            if (this.OnMouseClicked != null)
            {
                this.OnMouseClicked(this, new EventArgs());
            }

            base.OnMouseClick(point);
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maustaste über dem Label nach oben kommt
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void OnMouseUp(Point point)
        {
            base.OnMouseUp(point);
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maustaste über dem Label nach unten kommt
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void OnMouseDown(Point point)
        {
            base.OnMouseDown(point);
        }
    }
}
