namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Drawing;
    using Color = Microsoft.Xna.Framework.Color;
    using Point = Microsoft.Xna.Framework.Point;

    /// <summary>
    /// Implements a button acting like a combobox
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        /// <summary>
        /// Flag ob der Knopf ein Dropdown besitzt
        /// </summary>
        private bool hasDropDown;

        /// <summary>
        /// Das Dropdown des Knopfes
        /// </summary>
        private DropDown dropDown;

        /// <summary>
        /// Gets or sets a value indicating whether der Knopf ein Dropdown besitzt
        /// </summary>
        public bool HasDropDown
        {
            get
            {
                return this.hasDropDown;
            }

            set
            {
                if (this.hasDropDown != value)
                {
                    this.hasDropDown = value;
                    if (this.hasDropDown)
                    {
                        this.dropDown = new DropDown(this);
                    }
                    else
                    {
                        this.dropDown = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether das Dropdown angezeigt wird
        /// </summary>
        public bool DropDownVisible
        {
            get
            {
                return this.hasDropDown && this.dropDown.Visible;
            }
        }

        /// <summary>
        /// Gets den aktiven Eintrag des Dropdowns
        /// </summary>
        public string DropDownValue
        {
            get
            {
                if (this.HasDropDown && this.dropDown.ActivIndex.HasValue)
                {
                    return this.dropDown.Children[this.dropDown.ActivIndex.Value];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether der Knopf aktiviert ist; ein DropDownButton ist nie aktiviert
        /// </summary>
        public override bool Activated
        {
            get
            {
                return false;
            }

            set
            {
                base.Activated = false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownButton"/> class.
        /// </summary>
        /// <param name="size">die Größe des Buttons</param>
        /// <param name="location">der Offset des Buttons</param>
        /// <param name="texture"> die Textur des Buttons</param>
        public DropDownButton(Vector2 size, Vector2 location, string texture)
            : base(size, location, texture)
        {
        }

        /// <summary>
        /// Setzt die Einträge des Dropdowns
        /// </summary>
        /// <param name="children">die Einträge</param>
        public void SetDropDownChildren(params string[] children)
        {
            this.HasDropDown = true;
            this.dropDown.Children = children;
            if (this.dropDown.ActivIndex.HasValue && (children == null || this.dropDown.ActivIndex.Value >= children.Length))
            {
                this.dropDown.ActivIndex = null;
            }
        }

        /// <summary>
        /// Öffnet bzw. schließt das Dropdown oder wählt einen Eintrag aus
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void ActivatedChanged(Point point)
        {
            if (point.X < this.Size.X && point.Y < this.Size.Y)
            {
                if (this.HasDropDown)
                {
                    if (!this.dropDown.Visible)
                    {
                        this.dropDown.Show();
                    }
                    else
                    {
                        this.dropDown.Hide();
                    }
                }
            }
            else if (this.IntersectsWithAddOn(new RectangleF(point.X, point.Y, 1, 1)))
            {
                int y = point.Y - (int)this.Height;
                this.dropDown.ActivIndex = y / (this.dropDown.Height / this.dropDown.Children.Length);
            }

            base.ActivatedChanged(point);
        }

        /// <summary>
        /// Zeichnet das Dropdown unterhalb des Knopfes
        /// </summary>
        /// <param name="GraphicsDevice"> das Zeichenobjekt mit dem gearbeitet werden soll</param>
        /// <param name="spriteBatch"> der Spritebatch</param>
        protected override void OnDrawAddOn(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch)
        {
            if (this.hasDropDown && !this.Parent.Minimized)
            {
                if (this.dropDown.Visible)
                {
                    Viewport viewport = GraphicsDevice.Viewport;
                    try
                    {
                        int bottom = viewport.Y + viewport.Height;
                        if (bottom < GraphicsDevice.ScissorRectangle.Bottom && bottom >= 0)
                        {
                            GraphicsDevice.Viewport = new Viewport(viewport.X, bottom, (int)(this.dropDown.Width - this.Width), Math.Min(this.dropDown.Height, GraphicsDevice.ScissorRectangle.Bottom - bottom));
                            this.dropDown.Draw(GraphicsDevice, spriteBatch, this.Parent.ParentView.XnaTrackBackgroundColorHeader);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex);
                    }
                    finally
                    {
                        GraphicsDevice.Viewport = viewport;
                    }
                }
            }
        }

        /// <summary>
        /// Prüft ob das Rechteck das sichtbare Dropdown schneidet
        /// </summary>
        /// <param name="rectangle"> Der gegebene Punkt</param>
        /// <returns> true wenn eine Übereinstimmung gefunden wurde</returns>
        protected override bool IntersectsWithAddOn(RectangleF rectangle)
        {
            if (this.hasDropDown && this.dropDown.Visible)
            {
                return rectangle.IntersectsWith(this.dropDown.Bounds);
            }

            return base.IntersectsWithAddOn(rectangle);
        }

        /// <summary>
        /// Merkt sich den Eintrag des Dropdowns, über dem die Maus ist
        /// </summary>
        /// <param name="point"> die Koordinate im MouseEvent</param>
        protected override void OnMouseMove(Point point)
        {
            if (this.hasDropDown)
            {
                if (this.IntersectsWithAddOn(new RectangleF(point.X, point.Y, 1, 1)))
                {
                    int y = point.Y - (int)this.Height;
                    this.dropDown.HoverIndex = y / (this.dropDown.Height / this.dropDown.Children.Length);
                }
                else
                {
                    this.dropDown.HoverIndex = null;
                }
            }

            base.OnMouseMove(point);
        }

        /// <summary>
        /// Utility class to handle the dropdown
        /// </summary>
        private class DropDown
        {
            /// <summary>
            /// Gets die Höhe eines Kindes im Dropdrown
            /// </summary>
            private static int CHILD_HEIGHT
            {
                get
                {
                    return font.LineSpacing;
                }
            }

            /// <summary>
            /// Gets a value indicating whether die Sichtbarkeit des Dropdowns
            /// </summary>
            public bool Visible { get; private set; }

            /// <summary>
            /// Gets die Breite des Dropdowns
            /// </summary>
            public int Width
            {
                get
                {
                    return 130 + 30 + 8;
                }
            }

            /// <summary>
            /// Gets die Höhe des Dropdwons
            /// </summary>
            public int Height
            {
                get
                {
                    return this.Children.Length * CHILD_HEIGHT;
                }
            }

            /// <summary>
            /// Gets die Bounding Box
            /// </summary>
            public RectangleF Bounds
            {
                get
                {
                    return new RectangleF(this.Parent.X, this.Parent.Y + this.Parent.Height, this.Width, this.Height);
                }
            }

            /// <summary>
            /// Gets das übergeordnete Element
            /// </summary>
            public DropDownButton Parent { get; private set; }

            /// <summary>
            /// Gets or sets die Kinder des Dropdowns
            /// </summary>
            public string[] Children { get; set; }

            /// <summary>
            /// Das Kind über dem aktuell die Maus ist
            /// </summary>
            public int? HoverIndex = null;

            /// <summary>
            /// Das aktive Child im Dropdown
            /// </summary>
            public int? ActivIndex = null;

            /// <summary>
            /// Initializes a new instance of the <see cref="DropDown"/> class.
            /// </summary>
            /// <param name="parent">das übergeordnete Objekt</param>
            public DropDown(DropDownButton parent)
            {
                this.Parent = parent;
                this.Children = new string[0];
            }

            /// <summary>
            /// Startet die Anzeige des Dropdowns
            /// </summary>
            internal void Show()
            {
                this.Visible = true;
            }

            /// <summary>
            /// Beendet die Anzeige des Dropdowns
            /// </summary>
            internal void Hide()
            {
                this.Visible = false;
            }

            /// <summary>
            /// Zeichnet das Dropdown
            /// </summary>
            /// <param name="GraphicsDevice">das Zeichenobjekt</param>
            /// <param name="spriteBatch">das Spritebatch</param>
            /// <param name="color"> Hintergrundfarbe des Dropdowns</param>
            internal void Draw(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Color color)
            {
                // draw the background
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.AnisotropicWrap, null, null);
                try
                {
                    spriteBatch.Draw(this.Parent.Parent.SimpleTexture, Vector2.Zero, null, color, 0f, Vector2.Zero, new Vector2(Width, Height), SpriteEffects.None, 0);

                    if (this.Children != null)
                    {
                        int y = 0;
                        int i = 0;
                        foreach (string c in this.Children)
                        {
                            Color? highlight = null;
                            if (this.HoverIndex.HasValue && this.HoverIndex.Value == i)
                            {
                                highlight = new Color(1f, 1f, 1f, 0.09f);
                            }

                            if (this.ActivIndex.HasValue && this.ActivIndex.Value == i)
                            {
                                highlight = new Color(1f, 1f, 1f, 0.125f);
                            }

                            if (highlight.HasValue)
                            {
                                spriteBatch.Draw(this.Parent.Parent.SimpleTexture, new Vector2(0, i * CHILD_HEIGHT), null, highlight.Value, 0f, Vector2.Zero, new Vector2(Width, CHILD_HEIGHT), SpriteEffects.None, 0);
                            }

                            spriteBatch.DrawString(font, c, new Vector2(0, y), Color.White);
                            y += CHILD_HEIGHT;
                            i++;
                        }
                    }
                }
                finally
                {
                    spriteBatch.End();
                }
            }

            /// <summary>
            /// Die XNA-Schriftart für das Dropdown
            /// spritefont.Height and spritefont.LineSpacing are different!
            /// </summary>
            private static SpriteFont font = FontManager.getInstance().LabelFont;
        }
    }
}
