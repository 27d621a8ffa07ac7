namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using LumosLIB.Kernel.Log;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Kontrol für Steuerungselemente auf Kanalebene
    /// </summary>
    public class Slider : Control
    {
        /// <summary>
        /// Die Schriftart
        /// </summary>
        private SpriteFont font;

        /// <summary>
        /// Gemeinsamer Padding
        /// </summary>
        private const int space = 25;

        /// <summary>
        /// Überschrift des Sliders
        /// </summary>
        private string caption;

        /// <summary>
        /// Größe on Basis des Captions anpassen
        /// </summary>
        private bool autosize;

        /// <summary>
        /// Minimum
        /// </summary>
        private float minValue;

        /// <summary>
        /// Maximum
        /// </summary>
        private float maxValue;

        /// <summary>
        /// Der aktuelle Wert
        /// </summary>
        private float value;

        /// <summary>
        /// Das Ausgabeformat des Wertes
        /// </summary>
        private string format;

        /// <summary>
        /// Wird ausgelöst wenn sich der Wert ändert
        /// </summary>
        public event System.EventHandler OnValueChanged;

        /// <summary>
        /// Gets or sets die Überschrift des Reglers
        /// </summary>
        public string Caption
        {
            get
            {
                return this.caption;
            }

            set
            {
                this.caption = value;
            }
        }

        /// <summary>
        /// Gets or sets ein Wert der angibt das die Größe automatisch angepasst werden soll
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
        /// Gets or sets der minimale Wert des Reglers
        /// </summary>
        public float MinValue
        {
            get
            {
                return this.minValue;
            }

            set
            {
                this.minValue = value;
            }
        }

        /// <summary>
        /// Gets or sets der maximale Wert des Reglers
        /// </summary>
        public float MaxValue
        {
            get
            {
                return this.maxValue;
            }

            set
            {
                this.maxValue = value;
            }
        }

        /// <summary>
        /// Gets or sets der aktuelle Wert des Reglers
        /// </summary>
        public float Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                if (this.OnValueChanged != null)
                {
                    this.OnValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets das Ausgabeformat des Wertes als Teil des Captions
        /// </summary>
        public string Format
        {
            get
            {
                return this.format;
            }

            set
            {
                this.format = value;
            }
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="Slider"/> Klasse.
        /// </summary>
        /// <param name="size">die Größe des Controls</param>
        /// <param name="location">der Versatz des Contorls</param>
        /// <param name="font">die Schriftart</param>
        /// <param name="autosize"> flag ob die Größe sich an den Inhalt automatisch anpassen soll</param>
        public Slider(Vector2 size, Vector2 location, SpriteFont font, bool autosize = true)
            : base(size, location, true, true)
        {
            this.CanInteract = true;
            this.format = "{0}";
            this.caption = string.Empty;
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
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null);
            spriteBatch.Draw(Parent.SimpleTexture, new Vector2(space / 2, Size.Y / 3), null, new Color(0f, 0f, 0f, 0.25f), 0f, Vector2.Zero, new Vector2(this.Width - space, Size.Y / 3), SpriteEffects.None, 0f);
            spriteBatch.End();

            if (this.font != null)
            {
                spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);

                string text = string.Format(Format, this.Value);
                float offset = this.Width - 50;
                float rel = 1 - ((this.MaxValue - this.Value) / (this.MaxValue - this.MinValue));

                spriteBatch.DrawString(this.font, text, new Vector2(25f + rel * offset, this.Height / 2f + 1f), this.Parent.XnaForegroundColor, 0f, new Vector2(font.MeasureString(text).X / 2, font.MeasureString(text).Y / 2), Vector2.One, SpriteEffects.None, 1f);
                spriteBatch.DrawString(this.font, this.Caption, new Vector2(1, -3), this.Parent.XnaForegroundColor, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 1f);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn die Maus über dem Control bewegt wurde
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void OnMouseMove(Point point)
        {
            if (this.InAction)
            {
                float range = this.MaxValue - this.minValue;
                float offset = this.Width - space * 2;
                float rel = MathHelper.Min(1, MathHelper.Max(0, 1 - ((point.X - space) / offset)));

                this.Value = (float)Math.Round(this.MaxValue - (range * rel), 2);

                base.OnMouseMove(point);
            }
        }

        /// <summary>
        /// Eine Aufzählung möglicher Darstellungsarten
        /// </summary>
        public enum ESliderStyle
        {
            /// <summary>
            /// Horizontale Darstellung
            /// </summary>
            Horizontal,
            
            /// <summary>
            /// Vertikale Darstellung
            /// </summary>
            Vertical
        }
    }
}
