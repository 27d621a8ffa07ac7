/*
 * An audio timeline track that holds audio snips and fades, builds its own toolbar, draws each
 * snip as a spectrogram or as a waveform, and lets the user place and drag snips with the mouse.
 * Snips and fades live in private lists. The Snippes and Fades views return fresh copies sorted by
 * start time or by ticks, and reachableTimeAreas derives the free gaps between unselected snips,
 * which mouse-move handling uses to snap a new snip into place. Inittilaize renders two 2048-pixel
 * colour ramps into the TextureManager cache, and the draw code later fetches them by key, so it
 * must run before any drawing. Mouse down records the press point and the dragged snip, mouse move
 * passes them to MovingChilds, and mouse up or click clears them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tools;
using System.Drawing;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Audio;
using System.Collections.ObjectModel;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Interfaces;
using LumosLIB;
using AudioTools = LumosLIB.Tools.AudioTools;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks
{
    using Point = Microsoft.Xna.Framework.Point;
    using Color = Microsoft.Xna.Framework.Color;
    using Rectangle = System.Drawing.Rectangle;

    /// <summary>
    /// A timeline track for audio. It keeps its snips and fades itself and feeds their textures and
    /// the track's analysis settings to shaders while drawing.
    /// </summary>
    public class AudioTrack : AbstracktTrackBase, IFades
    {
        #region Inner Classes

        /// <summary>
        /// Which kind of object the Add drop-down is placing. None means no preview object is shown
        /// while the mouse moves.
        /// </summary>
        private enum EAdd
        {
            None,
            Snip,
            Fade
        }

        #endregion

        #region Logger

        /// <summary>
        /// Shared by all instances. It only records exceptions that the draw code catches and
        /// swallows.
        /// </summary>
        private readonly static ILumosLog log = LumosLogger.getInstance<AudioTrack>();

        #endregion

        #region Members

        private string name;
        private readonly string id;

        /// <summary>
        /// Also reachable through the Weighting property. Writing this field directly skips the
        /// WEIGHTING label update that the property setter does.
        /// </summary>
        public AudioTools.dB weighting;

        /// <summary>
        /// True shows the spectrogram (FFT) view and false the waveform view. The FFT toolbar
        /// toggle writes the inverse of its Activated state here.
        /// </summary>
        private bool showFFT = true;

        private Color lowColor = new Color(255, 0, 0);
        private Color midColor = new Color(0, 255, 0);
        private Color highColor = new Color(0, 0, 255);

        /// <summary>
        /// Stored in insertion order and guarded by a lock in AddSnip. Readers that need time order
        /// go through Snippes, which sorts a copy.
        /// </summary>
        private readonly IList<AudioSnip> snippes = new List<AudioSnip>();
        private readonly IList<Fade> fades = new List<Fade>();

        /// <summary>
        /// Point.Zero means no button is held. It is reset on mouse up and on click.
        /// </summary>
        private Point mouseDownPoint = Point.Zero;
        /// <summary>
        /// The ticks of the selected snip at the moment of the press. MovingChilds uses it as the
        /// reference for the drag offset.
        /// </summary>
        private long mouseDownSnipStartTick = 0;

        /// <summary>
        /// The snip being dragged. It stays null unless the press landed on a selected snip.
        /// </summary>
        private AudioSnip movingSnip = null;

        /// <summary>
        /// Set by OnAddClicked and read by loadTMPAddNewObject and OnMouseMove.
        /// </summary>
        private EAdd addType;

        /// <summary>
        /// Created lazily on the first waveform draw, reused for every later frame, and disposed in
        /// OnDispose.
        /// </summary>
        private BlendState minBlendState = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the analysis settings and identity. Controls are not built here, so the
        /// weighting goes to the field rather than through the property, whose setter needs the
        /// label. The default weighting is the enum value 2.
        /// </summary>
        public AudioTrack(string id, string name, bool logarithmic = true, float maxFrequencie = 12000, float treshold = -50, float ratio = 0.5f, AudioTools.dB weighting = (AudioTools.dB)2)
        {
            this.Logarithic = logarithmic;
            this.MaxFrequencie = maxFrequencie;
            this.Treshold = treshold;
            this.Ratio = ratio;
            this.weighting = weighting;

            this.id = id;
            this.name = name;
        }

        #endregion

        #region Properties

        #region TrackBase implementation

        public override string Name
        {
            get { return name; }
            set
            {
                name = value;
            }
        }

        public override string ID
        {
            get { return id; }
        }

        /// <summary>
        /// Position of this track in the parent's track list. A track without a parent also reports
        /// 0, the same as the first track.
        /// </summary>
        public override int Index
        {
            get
            {
                if (Parent == null) return 0;
                return LumosTools.IndexOf<AbstracktTrackBase>(Parent.Tracks, this);
            }
        }

        #endregion

        #region Audio Properties

        /// <summary>
        /// True selects a log10 frequency axis in the scaling grid and sets the shader's LOGARITMIC
        /// parameter. The LINEAR_LOGARITHMIC toggle stores the inverse of its state here.
        /// </summary>
        public bool Logarithic
        {
            get;
            set;
        }

        /// <summary>
        /// Upper frequency bound in Hz, used by the grid layout and passed to the shader as
        /// MAXFREQ. Its slider ranges from 1000 to 24000.
        /// </summary>
        public float MaxFrequencie
        {
            get;
            set;
        }

        /// <summary>
        /// Level in dB. It is passed to both the header and the landscape shaders on every draw, so
        /// a change shows on the next frame.
        /// </summary>
        public float Treshold
        {
            get;
            set;
        }

        public float Ratio
        {
            get;
            set;
        }

        /// <summary>
        /// The setter also rewrites the WEIGHTING label. It looks that label up with First, which
        /// throws when no such control exists, so it can only be used after OnAddControls has run.
        /// </summary>
        public AudioTools.dB Weighting
        {
            get { return weighting; }
            set {
                this.weighting = value;
                Label lbl = (Label)Controls.First(c => "WEIGHTING".Equals(c.Name));
                if (lbl != null) lbl.Text = string.Format("Weighting: dB({0})", this.Weighting.ToString());
            }
        }

        /// <summary>
        /// The setter returns early when nothing changes. This matters because the button shift
        /// below is relative: a repeated call would move the buttons another 24 px. Before
        /// Initialized is set, only the flag is stored.
        /// </summary>
        public bool ShowFFT
        {
            get
            {
                return this.showFFT;
            }
            set
            {
                if (this.showFFT == value) return;
                this.showFFT = value;
                if (this.Initialized)
                {
                    //Set Visibility of controls
                    if (!ShowFFT)
                    {
                        Controls.First(c => c.Name.Equals("LINEAR_LOGARITHMIC")).Visible = false;
                        Controls.First(c => c.Name.Equals("WEIGHTING")).Visible = false;
                        Controls.First(c => c.Name.Equals("MIN_FREQENCIE")).Visible = false;
                        Controls.First(c => c.Name.Equals("TRESHOLD")).Visible = false;
                        Controls.First(c => c.Name.Equals("RATIO")).Visible = false;

                        var ctrl = Controls.First(c => c.Name.Equals("LEVEL"));
                        ctrl.Location = ctrl.Location - new Vector2(24, 0);
                        ctrl = Controls.First(c => c.Name.Equals("DETAIL"));
                        ctrl.Location = ctrl.Location - new Vector2(24, 0);
                        ctrl = Controls.First(c => c.Name.Equals("OFF"));
                        ctrl.Location = ctrl.Location - new Vector2(24, 0);
                        ctrl = Controls.First(c => c.Name.Equals("SOLO"));
                        ctrl.Location = ctrl.Location - new Vector2(24, 0);
                    }
                    else
                    {
                        Controls.First(c => c.Name.Equals("LINEAR_LOGARITHMIC")).Visible = true;
                        Controls.First(c => c.Name.Equals("WEIGHTING")).Visible = true;
                        Controls.First(c => c.Name.Equals("MIN_FREQENCIE")).Visible = true;
                        Controls.First(c => c.Name.Equals("TRESHOLD")).Visible = true;
                        Controls.First(c => c.Name.Equals("RATIO")).Visible = true;
                        var ctrl = Controls.First(c => c.Name.Equals("LEVEL"));
                        ctrl.Location = ctrl.Location + new Vector2(24, 0);
                        ctrl = Controls.First(c => c.Name.Equals("DETAIL"));
                        ctrl.Location = ctrl.Location + new Vector2(24, 0);
                        ctrl = Controls.First(c => c.Name.Equals("OFF"));
                        ctrl.Location = ctrl.Location + new Vector2(24, 0);
                        ctrl = Controls.First(c => c.Name.Equals("SOLO"));
                        ctrl.Location = ctrl.Location + new Vector2(24, 0);
                    }
                }
            }
        }

        /// <summary>
        /// When true, drawSnippes paints a translucent strip and the name and duration text over
        /// each visible snip.
        /// </summary>
        public bool ShowDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Alias for ShowFade. The LEVEL toggle writes through it, and OnMouseClick places fades
        /// only while it is true.
        /// </summary>
        public bool ShowLevel
        {
            get { return ShowFade; }
            set { ShowFade = value; }
        }

        public bool ShowFade
        {
            get;
            set;
        }

        /// <summary>
        /// Alias for the base Off flag.
        /// </summary>
        public bool Mute
        {
            get { return Off; }
            set { Off = value; }
        }

        /// <summary>
        /// End time of the snip with the latest start. With overlapping snips, for example one at 0
        /// s lasting 10 s and one at 5 s lasting 2 s, this gives 7 s. With no snips it is zero.
        /// </summary>
        public override TimeSpan TotalLength
        {
            get
            {
                TimeSpan ttl = TimeSpan.Zero;
                if (snippes.Count > 0)
                {
                    var last = Snippes.Last();
                    ttl = last.StartTime + last.Duration;
                }
                return ttl;
            }
        }

        #endregion

        /// <summary>
        /// Fixed pixel height of the track. The slider layout, the legend and the fade mapping all
        /// derive from it.
        /// </summary>
        protected override int height
        {
            get { return 240; }
        }

        /// <summary>
        /// Fetched from the texture cache on every access. It exists only after
        /// RenderSpectogrammBrush has stored it under this key.
        /// </summary>
        private Texture2D spectogrammBrush
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "SpectogrammBrush2048");
            }
        }

        private Texture2D waveBrush
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "WaveBrush2048");
            }
        }

        /// <summary>
        /// Each call builds a new read-only list sorted by StartTime. Changing the returned
        /// collection never affects the track, and the sort cost is paid on every access.
        /// </summary>
        public ICollection<AudioSnip> Snippes
        {
            get { return new ReadOnlyCollection<AudioSnip>(this.snippes.OrderBy(s => s.StartTime).ToList()); }
        }

        /// <summary>
        /// The same sorted snip list, exposed as base TrackChild objects.
        /// </summary>
        public override ICollection<TrackChild> Childs
        {
            get {
                return Snippes.ToList<TrackChild>();
            }
        }

        /// <summary>
        /// A sorted read-only copy ordered by Ticks, independent of the order in which fades were
        /// added.
        /// </summary>
        public ICollection<Fade> Fades
        {
            get { return new ReadOnlyCollection<Fade>(this.fades.OrderBy(f => f.Ticks).ToList()); }
        }

        /// <summary>
        /// Height over (Height - 20). With a height of 240 this is about 1.0909. OnMouseMove uses
        /// it so that the top 20 px map to full fade level.
        /// </summary>
        public float FadeTopOffset
        {
            get { return this.Height / (this.Height - 20f); }
        }

        public Fade MovingFade { get; set; }
        public long MovingFadeMinTicks { get; set; }
        public long MovingFadeMaxTicks { get; set; }

        /// <summary>
        /// Free time ranges for placing a snip, computed from the unselected snips in start order.
        /// There is a gap before the first snip when it starts after 0, then an area after each
        /// snip running to the next start, and the last one extends to long.MaxValue. For example,
        /// snips at 0–10 and 20–30 ticks give areas (10, length 10) and (30, MaxValue). With no
        /// snips the whole timeline from 0 is one area.
        /// </summary>
        private TimeArea[] reachableTimeAreas
        {
            get
            {
                var l = new List<TimeArea>();
                List<AudioSnip> sns = Snippes.ToList();
                sns.RemoveAll(s => s.Selected);
                for (int i = 0; i < sns.Count; i++)
                {
                    var sn = sns[i];
                    var next = (i + 1 < sns.Count) ? sns[i + 1] : null;
                    if (i == 0 && sn.StartTime.Ticks > 0)
                    {
                        l.Add(new TimeArea(0, sn.StartTime.Ticks));
                    }

                    l.Add(new TimeArea(sn.End.Ticks, (next != null) ? next.StartTime.Ticks - sn.End.Ticks : long.MaxValue));
                }

                if (l.Count == 0)
                {
                    l.Add(new TimeArea(0, long.MaxValue));
                }

                return l.ToArray();
            }
        }

        #endregion

        #region Unity Methodes 

        /// <summary>
        /// Both brush textures must be in the cache before DrawHeader or drawSnippes fetch them by
        /// key.
        /// </summary>
        protected override void Inittilaize()
        {
            this.RenderSpectogrammBrush();
            this.RenderWaveBrush();
        }

        /// <summary>
        /// Builds a 1×2048 colour ramp. Hue grows linearly from 0 to 300 degrees; the lowest 5% of
        /// values fade saturation toward white and the highest 10% fade brightness toward black.
        /// Rows are stored in reverse, so index 0 holds the darkest end. For example, x = 1024
        /// gives value 0.5, hue 150, and full saturation and brightness.
        /// </summary>
        private void RenderSpectogrammBrush()
        {
            Color[] data = new Color[2048];

            Texture2D txt = TextureManager.CreateTexture(GraphicsDevice, 1, data.Length);

            for (int x = 0; x < data.Length; x++)
            {
                double h = 0;
                double s = 1;
                double v = 1;

                //Linear festlegung von h
                double value = Math.Max(0, Math.Pow(x / (double)data.Length, 1));

                // Above 0.9 the brightness drops linearly, reaching 0 at value 1. For example,
                // value 0.95 gives brightness 0.5.
                double ta = value > 0.9 ? Math.Min(1, 1 - (Math.Abs(value - 0.9) / ((1 - 0.9)))) : 1.0;
                // Below 0.05 this rises toward 1 at value 0. Since saturation is 1 minus this, the
                // bottom end turns white.
                double tu = value < 0.05 ? Math.Max(0, Math.Abs(0.05 - value)) / 0.05 : 0;

                h = value * 360.0 * 5.0 / 6.0;
                s = 1 - tu;
                v = ta;


                RGB rgb = HSVConverter.HSVtoRGB(h % 360.0, s, v);

                // If the converter returns null, that row keeps the default all-zero colour.
                if (rgb != null)
                    data[data.Length - x - 1] = new Color((float)rgb.R, (float)rgb.G, (float)rgb.B);
            }

            txt.SetData(data);
            TextureManager.getInstance().AddTexture(GraphicsDevice, "SpectogrammBrush2048", txt);
        }

        /// <summary>
        /// A simpler 1×2048 ramp with hue from 0 to about 240 degrees at full saturation and
        /// brightness, stored in x order. For example, x = 1024 gives hue about 120.
        /// </summary>
        private void RenderWaveBrush()
        {
            Color[] data = new Color[2048];

            Texture2D txt = TextureManager.CreateTexture(GraphicsDevice, 1, data.Length);

            for (int x = 0; x < data.Length; x++)
            {
                double h = ((double)x / data.Length) * (0.666666 * 360);
                RGB rgb = HSVConverter.HSVtoRGB(h % 360.0, 1, 1);

                data[x] = new Color((float)rgb.R, (float)rgb.G, (float)rgb.B);
            }

            txt.SetData(data);
            TextureManager.getInstance().AddTexture(GraphicsDevice, "WaveBrush2048", txt);
        }

        #endregion

        #region Control Methodes

        /// <summary>
        /// Registers the icon textures, then builds the toolbar. Buttons sit at multiples of TBSize
        /// along the top row, labels sit below them, and sliders are stacked upward from 40 px
        /// above the bottom. The ADD, OFF and SOLO controls must already exist in Controls, because
        /// First throws otherwise.
        /// </summary>
        protected override void OnAddControls(int TBSize = ToggleButtonSize)
        {
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_LINEAR", this.ContentManager.Load<Texture2D>("lin"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_WAVE", this.ContentManager.Load<Texture2D>("wave_18px"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_FFT", this.ContentManager.Load<Texture2D>("fft_18px"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_LOGARITHMIC", this.ContentManager.Load<Texture2D>("log"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_LEVEL", this.ContentManager.Load<Texture2D>("fade"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_DETAIL", this.ContentManager.Load<Texture2D>("beschriftung"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_MUTE", this.ContentManager.Load<Texture2D>("mute"));
            TextureManager.getInstance().AddTexture(this.GraphicsDevice, "TIMECODEPLAYER_MUTE_OFF", this.ContentManager.Load<Texture2D>("unmute"));


            // For example, with TBSize 24, s is 18, so the FFT button is 18×18 at (150, 18),
            // right-aligned against the 168-px header column.
            int s = (int)(TBSize * 0.75);

            var fft = new ToggleButton(new Vector2(s, s), new Vector2(168 - s, s), "TIMECODEPLAYER_WAVE")
            {
                Name = "FFT"
            };

            fft.SetTextureActivatedKey("TIMECODEPLAYER_FFT");
            // Starts inactive, which shows the wave icon. The handler maps inactive to ShowFFT =
            // true, matching the initial showFFT.
            fft.Activated = false;
            fft.OnActivatedChanged += new EventHandler(fft_OnActivatedChanged);
            AddNewTopLevelControl(fft);

            // The cast through as yields null for a non-DropDownButton, but First itself still
            // throws if no ADD control exists.
            var addButton = Controls.First(c => c.Name.Equals("ADD")) as DropDownButton;
            if (addButton != null) addButton.SetDropDownChildren("Snip", "Fade");

            var lin = new ToggleButton(new Vector2(TBSize, TBSize), new Vector2(TBSize * 1, 0), null)
            {
                Name = "LINEAR_LOGARITHMIC"
            };

            // Activated means linear, so the initial state is the inverse of Logarithic, and the
            // handler inverts it back.
            lin.Activated = !Logarithic;
            lin.OnActivatedChanged += new EventHandler(lin_log_OnActivatedChanged);
            lin.SetTextureKey("TIMECODEPLAYER_LINEAR");
            lin.SetTextureActivatedKey("TIMECODEPLAYER_LOGARITHMIC");
            AddNewControl(lin);

            var fade = new ToggleButton(new Vector2(TBSize, TBSize), new Vector2(TBSize * 2, 0), "TIMECODEPLAYER_LEVEL")
            {
                Name = "LEVEL"
            };

            fade.Activated = ShowLevel;
            fade.OnActivatedChanged += new EventHandler(level_OnActivatedChanged);
            AddNewControl(fade);

            var details = new ToggleButton(new Vector2(TBSize, TBSize), new Vector2(TBSize * 3, 0), "TIMECODEPLAYER_DETAIL")
            {
                Name = "DETAIL"
            };

            details.Activated = ShowDetails;
            details.OnActivatedChanged += new EventHandler(detail_OnActivatedChanged);
            AddNewControl(details);

            // Reuses the base OFF and SOLO buttons, gives them new icons, and moves them into
            // slots 4 and 5 of the row.
            var mute = (ToggleButton)Controls.First(c => "OFF".Equals(c.Name));
            mute.OnActivatedChanged += new EventHandler(mute_OnActivatedChanged);
            mute.SetTextureKey("TIMECODEPLAYER_MUTE");
            mute.SetTextureActivatedKey("TIMECODEPLAYER_MUTE_OFF");
            mute.Location = new Vector2(TBSize * 4, mute.Y);

            var solo = (ToggleButton)Controls.First(c => "SOLO".Equals(c.Name));
            solo.OnActivatedChanged += new EventHandler(solo_OnActivatedChanged);
            solo.Location = new Vector2(TBSize * 5, solo.Y);

            Label snippesCount = new Label(new Vector2(0, TBSize), new Vector2(0, TBSize * 2), FontManager.getInstance().LabelFont, true);
            snippesCount.Name = "SNIPPES_COUNT";
            // Shows the count at creation time. AddNewSnip refreshes the text later.
            snippesCount.Text = string.Format("Snippes: {0}", this.snippes.Count);
            AddNewControl(snippesCount);

            Label weighting = new Label(new Vector2(0, TBSize), new Vector2(0, TBSize * 3), FontManager.getInstance().LabelFont, true);
            weighting.Name = "WEIGHTING";
            weighting.Text = string.Format("Weighting: dB({0})", this.Weighting.ToString());
            // Clicking the label cycles through the weighting values.
            weighting.OnMouseClicked += new EventHandler(wheighting_LB_OnMouseClicked);
            AddNewControl(weighting);

            // All three sliders are six buttons wide and stacked in rows at Height - 40 minus 3, 2
            // and 1 TBSize.
            float width = TBSize * 6;
            Slider tl = new Slider(new Vector2(width, TBSize), new Vector2(0, Height - 40 - TBSize * 3), FontManager.getInstance().SliderFont, true)
            {
                Name = "TRESHOLD"
            };

            // Threshold range is -120 dB up to 0.1 dB, shown with one decimal.
            tl.MaxValue = 0.1f;
            tl.MinValue = -120;
            tl.Value = this.Treshold;
            tl.Format = "{0:N1}dB";
            tl.Caption = "Treshold";
            tl.OnValueChanged += new EventHandler(treshold_SL_OnValueChanged);
            AddNewControl(tl);

            Slider ra = new Slider(new Vector2(width, TBSize), new Vector2(0, Height - 40 - TBSize * 2), FontManager.getInstance().SliderFont, true)
            {
                Name = "RATIO"
            };

            ra.MaxValue = float.Epsilon;
            ra.MinValue = 2;
            ra.Value = this.Ratio;
            ra.Format = "{0:N2}";
            ra.Caption = "Ratio";
            ra.OnValueChanged += new EventHandler(ratio_SL_OnValueChanged);
            AddNewControl(ra);

            Slider mf = new Slider(new Vector2(width, TBSize), new Vector2(0, Height - 40 - TBSize), FontManager.getInstance().SliderFont, true)
            {
                Name = "MIN_FREQENCIE"
            };

            // The "0,." format scales by one thousand, so 12000 is shown as "12kHz".
            mf.MaxValue = 24000;
            mf.MinValue = 1000;
            mf.Value = this.MaxFrequencie;
            mf.Format = "{0:0,.}kHz";
            mf.Caption = "Bandwidth";
            mf.OnValueChanged += new EventHandler(maxFreq_SL_OnValueChanged);
            AddNewControl(mf);
        }

        #endregion

        #region Draw Methodes

        /// <summary>
        /// Draws the 24-px colour legend at the right edge, below the 40-px header band, stretched
        /// to the rest of the track height. In FFT mode it goes through the brush shader with the
        /// current threshold and ratio; otherwise it shows the plain wave ramp. Text labels follow.
        /// Nothing is drawn while minimized or when the shader is unavailable.
        /// </summary>
        protected override void DrawHeader(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, int negY)
        {
            if (this.Minimized) return;

            Effect shader = ShaderManager.getInstance().AudioFFTBrushShader;
            if(shader == null) return;
            var spectogramm = ShowFFT ? spectogrammBrush : waveBrush;
            shader.Parameters["TEXTURESPECTOGRAMMBRUSH"].SetValue(spectogramm);
            shader.Parameters["TRESHOLD"].SetValue(this.Treshold);
            shader.Parameters["RATIO"].SetValue(this.Ratio);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, ShowFFT ? shader : null);
            // The vertical scale stretches the 2048 rows to Height - 40. With height 240 that is
            // 200/2048, about 0.098. The spectrogram brush height is used for both brushes because
            // both are 2048 rows.
            spriteBatch.Draw(spectogramm, new Vector2(GraphicsDevice.Viewport.Width - 24, 40 + negY), null, Color.White, 0.0f, Vector2.Zero, new Vector2(24, (Height - 40) / (float)this.spectogrammBrush.Height), SpriteEffects.FlipVertically, 0);
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // In FFT mode the legend reads -60 dB at the bottom, -30 dB in the middle and 0 dB at
            // the top. In wave mode it reads Low, Mid and High.
            string sMax = !ShowFFT ? "Low" : string.Format("{0:N0}dB", -60);
            string sMid = !ShowFFT ? "Mid" : string.Format("{0:N0}dB", -30);
            string sMin = !ShowFFT ? "High" : string.Format("{0:N0}dB", 0);

            // Each label is centred on x = Width - 12 through an origin of half its measured
            // width.
            spriteBatch.DrawString(FontManager.getInstance().SliderFont, sMax, new Vector2(GraphicsDevice.Viewport.Width - 12, Height - FontManager.getInstance().StandartLandscapeFont.MeasureString(sMax).Y + negY), Color.White, 0.0f, new Vector2((int)Math.Round(FontManager.getInstance().SliderFont.MeasureString(sMax).X / 2), 0), 1.0f, SpriteEffects.None, 0);
            spriteBatch.DrawString(FontManager.getInstance().SliderFont, sMid, new Vector2(GraphicsDevice.Viewport.Width - 12, (int)Math.Round((Height - 40) / 2d) + negY+40), Color.Gray, 0.0f, new Vector2((int)Math.Round(FontManager.getInstance().SliderFont.MeasureString(sMid).X / 2), (int)Math.Round(FontManager.getInstance().StandartLandscapeFont.MeasureString(sMid).Y / 2)), 1.0f, SpriteEffects.None, 0);
            spriteBatch.DrawString(FontManager.getInstance().SliderFont, sMin, new Vector2(GraphicsDevice.Viewport.Width - 12, 40 + negY), Color.Black, 0.0f, new Vector2((int)Math.Round(FontManager.getInstance().SliderFont.MeasureString(sMin).X / 2), 0), 1.0f, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        /// <summary>
        /// Snips are drawn first so that the frequency grid lands on top of them.
        /// </summary>
        protected override void DrawLandscape(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Matrix matrix, long ElapsedTicks, int negY)
        {
            this.drawSnippes(spriteBatch, matrix, negY);
            this.drawScalingGrid(spriteBatch, negY);
        }

        /// <summary>
        /// The viewport rectangle is mapped back through the inverted view matrix. This lets
        /// culling and clipping compare it with snip rectangles in the same unscaled landscape
        /// coordinates.
        /// </summary>
        private void drawSnippes(SpriteBatch spriteBatch, Matrix matrix, int negY)
        {
            //Calculate Bounding
            RectangleF bounding = GraphicsDeviceControl.CalculateBoundingRectangle(
                new RectangleF(0, 0, GraphicsDevice.Viewport.Width, Height),
                Matrix.Invert(matrix)
                );
            //Create List
            List<AudioSnip> toDract = this.snippes.ToList();
            // The add-mode preview snip is drawn like a real one, but only while the mouse is over
            // the landscape.
            var addSnip = this.tmpAddNewObject as AudioSnip;

            if (addSnip != null && Mode.HasFlag(EMode.Add) && MouseOverLandscape)
            {
                toDract.Add(addSnip);
            }


            if (toDract.Count != 0)
            {
                // A shader per weighting value. If it is missing, the whole snip pass is skipped
                // for this frame.
                Effect shader = ShaderManager.getInstance().AudioFFTLandscapeShader(Weighting);
                if(shader == null) return;

                shader.Parameters["TEXTURESPECTOGRAMMBRUSH"].SetValue(spectogrammBrush);
                shader.Parameters["TEXTUREWAVEBRUSH"].SetValue(waveBrush);
                shader.Parameters["RATIO"].SetValue(Ratio);
                shader.Parameters["LOGARITMIC"].SetValue(this.Logarithic);
                shader.Parameters["MAXFREQ"].SetValue(this.MaxFrequencie);
                shader.Parameters["MINFREQ"].SetValue(1f);
                shader.Parameters["TRESHOLD"].SetValue(this.Treshold);
                shader.Parameters["RATIO"].SetValue(this.Ratio);

                foreach (AudioSnip s in toDract)
                {
                    //Set Effect parameters
                    shader.Parameters["SAMPLERATE"].SetValue(s.SampleRate);
                    float maxPower = (float)Math.Log10(s.SampleRate / 2.0);
                    shader.Parameters["OFFSET"].SetValue(0);


                    //Calculate Rectangle of the snip
                    float dx = (s.StartTime.Ticks / 100000.0f) * ParentView.Zoom;
                    float length = (s.Duration.Ticks / 100000.0f) * ParentView.Zoom;



                    RectangleF snip =
                        new RectangleF(
                            dx,
                            0,
                            length,
                            Height
                            );

                    //skip snip if not visible to increase performance
                    if (!bounding.IntersectsWith(snip)) continue;
                    //Intersect Rectangles
                    snip.Intersect(bounding);



                    // A snip with no spectrogram textures is drawn as a plain black block in the
                    // else branch.
                    if (s.TextureSpectogrammCount != 0)
                    {
                        // FFT mode blends non-premultiplied through the shader. Wave mode draws
                        // opaquely without it and relies on the clear below.
                        spriteBatch.Begin(SpriteSortMode.Texture, ShowFFT ? BlendState.NonPremultiplied : BlendState.Opaque, SamplerState.AnisotropicWrap, null, null, ShowFFT ? shader : null, matrix);

                        // Spectrogram columns per screen pixel. For example, 1000 columns spread
                        // over 500 px gives 2.
                        float sFactor = s.TextureSpectogrammCount / length;
                        int px = 0;
                        Texture2D spectogramm = null;
                        int lastX = 0;
                        try
                        {
                            float spHeight = 1f / ((s.TextureWaveForme != null ? s.TextureWaveForme.Sum(t => t.Width) : 1) + 1);

                            // In wave mode the visible part of the snip is first filled with the
                            // empty texture. The waveform drawn later then blends over a known
                            // background.
                            if (!ShowFFT)
                            {
                                //Clear
                                spriteBatch.Draw(TextureManager.getInstance().GetEmpty(GraphicsDevice), 
                                new Vector2(snip.Left, snip.Top + negY), 
                                null, 
                                Color.White, 
                                0.0f, 
                                Vector2.Zero, 
                                new Vector2(snip.Width, snip.Height), 
                                SpriteEffects.None, 
                                1.0f);
                            }
                            // Walks each visible screen column. The column's offset from the snip
                            // start, times sFactor, picks a spectrogram column, clamped to
                            // 0..TextureSpectogrammCount. For example, with dx 100 and sFactor 2,
                            // x = 150 picks column 100.
                            for (int x = (int)snip.Left; x < Math.Round(snip.Right, 0); x++)
                            {
                                int pixel = Math.Min(s.TextureSpectogrammCount,Math.Max(0, (int)Math.Round(sFactor * (x - dx), 0)));

                                if (ShowFFT)
                                {
                                    spectogramm = s.GetTexture(pixel);
                                    // A disposed texture is swapped for SimpleTexture, so neither
                                    // the shader nor the batch receives it.
                                    if (spectogramm.IsDisposed) spectogramm = SimpleTexture;
                                    shader.Parameters["TEXTURESPECTOGRAMM"].SetValue(spectogramm);
                                    // Each column is drawn 1 px wide and stretched vertically to
                                    // the visible snip height.
                                    spriteBatch.Draw(
                                        spectogramm,
                                        new Vector2(x, snip.Top + negY),
                                            null,
                                            Color.Black,
                                            0.0f,
                                            Vector2.Zero,
                                            new Vector2(1, snip.Height / spectogramm.Height),
                                            SpriteEffects.None,
                                            0);

                                    ++px;
                                }

                                lastX = pixel;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are only logged. End runs after the try, so a Begin is always
                            // paired with an End even when drawing fails.
                            log.Debug("Exception in drawSnippes: {0}", ex, ex.Message);
                        }

                        spriteBatch.End();

                        //Second Try using Transformation Matrix to Scale
                        if(!ShowFFT){
                            try
                            {
                                // Fewer than three vertices cannot form a strip, so the vertex
                                // layer is skipped.
                                if (s.WaveFormeVertices != null && s.WaveFormeVertices.Length > 2)
                                {
                                    GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                                    GraphicsDevice.BlendState = BlendState.Additive;
                                    BasicEffect.Texture = SimpleTexture;
                                    BasicEffect.TextureEnabled = false;
                                    BasicEffect.FogEnabled = false;
                                    BasicEffect.LightingEnabled = false;
                                    BasicEffect.VertexColorEnabled = true;

                                    Vector3 sp1;
                                    Quaternion orient;
                                    Vector3 translation;
                                    // Only the horizontal translation of the view matrix is used,
                                    // to place the snip in the projection below.
                                    matrix.Decompose(out sp1, out orient, out translation);

                                    // Vertex x from 0 to 1 is mapped across the snip, and vertex y
                                    // runs from 10 at the bottom to 0 at the top. For example,
                                    // with a 1000-px viewport, length 500, dx 100 and no
                                    // translation, x 0..1 lands on pixels 100..600.
                                    BasicEffect.Projection =
                                        Matrix.CreateScale((float)length / GraphicsDevice.Viewport.Width, 1, 1) *
                                        Matrix.CreateTranslation((translation.X + dx) / GraphicsDevice.Viewport.Width, 0, 0) *
                                        Matrix.CreateOrthographicOffCenter(0, 1, 10, 0, 0, 1);
                                    VertexPositionColor[] verts = null;

                                    verts = s.WaveFormeVertices;
                                    // With more than 1.5 vertices per pixel, a line strip is drawn
                                    // instead of a filled triangle strip. For example, 3000
                                    // vertices over 1000 px gives 3, so a line strip.
                                    var dense = verts.Count() / (float)length> 1.5f;
                                    foreach (var pass in BasicEffect.CurrentTechnique.Passes)
                                    {
                                        pass.Apply();
                                        if (!dense) GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, verts, 0, verts.Length - 2);
                                        else GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, verts, 0, verts.Length - 1);
                                    }
                                }

                                // The Min function keeps the darker of source and destination in
                                // each channel, so the textures darken what is already there. The
                                // state is built once and kept for later frames.
                                if (this.minBlendState == null)
                                {
                                    var bs = new BlendState();
                                    bs.ColorSourceBlend = Blend.One;
                                    bs.ColorDestinationBlend = Blend.One; // Ein
                                    bs.ColorBlendFunction = BlendFunction.Min;

                                    bs.AlphaSourceBlend = Blend.One;
                                    bs.AlphaDestinationBlend = Blend.One;
                                    bs.AlphaBlendFunction = BlendFunction.Min;

                                    this.minBlendState = bs;
                                }

                                var blend = this.minBlendState;

                                if(s.TextureWaveForme != null){
                                
                                spriteBatch.Begin(SpriteSortMode.Deferred, blend, null, null, null, null, matrix);

                                uint textureIndex = 0;
                                foreach (var text in s.TextureWaveForme)
                                {
                                    // Pixels per spectrogram column. Each waveform texture is
                                    // placed at textureIndex × 2048 columns, so the chunks are
                                    // laid end to end. For example, length 500 and 4096 columns
                                    // give scale ≈ 0.122, and the second texture starts 250 px
                                    // after dx.
                                    var scale = (float)length / s.TextureSpectogrammCount;
                                    var sWidth = (float)scale * text.Width / s.TextureSpectogrammCount;
                                    spriteBatch.Draw(text, new Vector2(dx + (textureIndex * 2048 * scale), snip.Top + negY), null, Color.White, 0.0f, Vector2.Zero, new Vector2(scale, snip.Height*1.5f), SpriteEffects.None, 0);
                                     
                                    ++textureIndex;
                                }

                              
                                spriteBatch.End();
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Debug("Exception in drawSnippes: {0}", ex, ex.Message);
                            }
                        }

                        // Resets the shared BasicEffect view before the next snip or the grid pass
                        // uses it.
                        BasicEffect.View = Matrix.Identity;
                    }
                    else
                    {
                        spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, null, null, null, null, matrix);
                        spriteBatch.Draw(SimpleTexture, new Vector2(snip.X, snip.Y + negY), null, Color.Black, 0.0f, Vector2.Zero, new Vector2(snip.Width, snip.Height), SpriteEffects.None, 0);
                        spriteBatch.End();
                    }

                    //Before finish, check if we need to draw Detail Information over snip
                    if (ShowDetails)
                    {
                        #region Detail painting

                        #region Detail Strip

                        // Details mode: the shader darkens a strip 16 px high at alpha 0.3 over
                        // the snip before the text is drawn.
                        Effect headerShader = ShaderManager.getInstance().TransparentHeaderShader;

                        headerShader.Parameters["HEIGHT"].SetValue(this.Height);
                        headerShader.Parameters["TARGETHEIGHT"].SetValue(16f);
                        headerShader.Parameters["DETAILALPHA"].SetValue(0.3f);

                        dx = snip.X;

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, headerShader, matrix);
                        spriteBatch.Draw(this.SimpleTexture, new Vector2(snip.X, snip.Y + negY),
                            null, XnaBackgroundColorLandscape, 0, Vector2.Zero, new Vector2(snip.Width, snip.Height), SpriteEffects.None, 0f);
                        spriteBatch.End();

                        #endregion

                        #region Text

                        // For example, a duration of 1 minute 5.25 seconds is shown as "
                        // Duration: 01:05.250".
                        string s_duration = string.Format("  Duration: {0}", s.Duration.ToString("mm\\:ss\\.fff"));

                        var span1 = FontManager.getInstance().LabelFont.MeasureString(s.Name);
                        var span2 = FontManager.getInstance().LabelFont.MeasureString(s_duration);

                        // How far the name is wider than the visible snip. If it overflows, the
                        // spill to the right is covered with background and the duration is left
                        // out.
                        float diff1 = Math.Max(0, span1.X - snip.Width);

                        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, matrix);
                        spriteBatch.DrawString(FontManager.getInstance().LabelFont, s.Name, new Vector2(snip.X, snip.Y + negY), Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 1);
                        spriteBatch.End();

                        if (diff1 > 0)
                        {
                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, ShaderManager.getInstance().LandscapeShader, matrix);
                            spriteBatch.Draw(SimpleTexture, new Vector2(snip.Right, snip.Top + negY), null, XnaBackgroundColorLandscape, 0, Vector2.Zero, new Vector2(diff1, snip.Height), SpriteEffects.None, 0);
                            spriteBatch.End();
                        }
                        else
                        {
                            // Combined overflow of name and duration. The duration is
                            // right-aligned at the snip's right edge plus this amount, and the
                            // part beyond the edge is then painted over. For example, width 200,
                            // name 80 and duration 150 give 30.
                            float diff2 = Math.Max(0, span2.X + span1.X - snip.Width);
                            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, matrix);
                            spriteBatch.DrawString(FontManager.getInstance().LabelFont, s_duration, new Vector2(snip.X + snip.Width + diff2, snip.Y + negY), Color.White, 0, new Vector2(span2.X, 0), Vector2.One, SpriteEffects.None, 1);
                            spriteBatch.End();

                            if (diff2 > 0)
                            {
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, ShaderManager.getInstance().LandscapeShader, matrix);
                                spriteBatch.Draw(SimpleTexture, new Vector2(snip.Right, snip.Top + negY), null, XnaBackgroundColorLandscape, 0, Vector2.Zero, new Vector2(diff2, snip.Height), SpriteEffects.None, 0);
                                spriteBatch.End();
                            }
                        }

                        #endregion
                        #endregion
                    }
                }
            }
        }

        

        /// <summary>
        /// Frequency scale lines and labels, drawn only in FFT mode when the track is not
        /// minimized. Text goes through sprite batches, while tick marks are collected as vertex
        /// pairs and drawn afterwards as one line list.
        /// </summary>
        private void drawScalingGrid(SpriteBatch spriteBatch, int negY)
        {
            //Wenn minimiert abbrechen
            if (Minimized || !this.ShowFFT) return;

            Color grey = new Color(160, 160, 160, 220);
            List<VertexPositionColor> lilist = new List<VertexPositionColor>();



            if (Logarithic)
            {
                //Calculation
                double maxPower = Math.Round(Math.Log(MaxFrequencie, 10), 5) - 1;
                float heightPerPower = (float)(this.Height / maxPower);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                // The step grows tenfold at every exact power of ten, giving ticks at 10, 20 …
                // 100, 200 … 1000, 2000 and so on. Rounding the logarithm to five digits lets
                // power % 1 hit exactly 0 at those powers.
                for (int factor = 10, i = 10; i <= MaxFrequencie; i += factor)
                {
                    double power = Math.Round(Math.Log(i, 10), 5) - 1;
                    float y = negY + Height - heightPerPower * (float)power;

                    //Hz or kHz?
                    string strText = string.Empty;

                    if (i % 1000 == 0)
                    {
                        strText = string.Format("{0:0,.}kHz", i);
                    }
                    else
                    {
                        strText = string.Format("{0:N0}Hz", i);
                    }

                    var span = FontManager.getInstance().StandartLandscapeFont.MeasureString(strText);

                    //Großes Segment malen? 
                    if (power % 1 == 0 && i != 10)
                    {
                        #region BigText

                        spriteBatch.DrawString(FontManager.getInstance().StandartLandscapeFont, strText, new Vector2(2 , (int)y), grey, 0, new Vector2(0, (int)Math.Round(span.Y / 2)), 1.0f, SpriteEffects.None, 0);
                        spriteBatch.DrawString(FontManager.getInstance().StandartLandscapeFont, strText, new Vector2(GraphicsDevice.Viewport.Width - 2, (int)y), grey, 0, new Vector2(span.X, (int)Math.Round(span.Y / 2)), 1.0f, SpriteEffects.None, 0);
                        lilist.Add(new VertexPositionColor(new Vector3(span.X + 4, y, 0), grey));
                        lilist.Add(new VertexPositionColor(new Vector3(GraphicsDevice.Viewport.Width - span.X - 4, y, 0), grey));

                        factor *= 10;

                        #endregion
                    }
                    else if (i == 1)
                    {
                        //do nothing
                    }
                    else
                    {
                        #region SmallText
                        lilist.Add(new VertexPositionColor(new Vector3(4, y, 0), grey));
                        lilist.Add(new VertexPositionColor(new Vector3(9, y, 0), grey));
                        lilist.Add(new VertexPositionColor(new Vector3(GraphicsDevice.Viewport.Width - 9, y, 0), grey));
                        lilist.Add(new VertexPositionColor(new Vector3(GraphicsDevice.Viewport.Width - 4, y, 0), grey));
                        #endregion
                    }
                }
                spriteBatch.End();
            }
            else
            {
                // Picks the label step from the range: above 10000 Hz it is 10 kHz, up to 10000 it
                // is 2 kHz, up to 2000 it is 1 kHz, and up to 1000 it is 200 Hz. For example, 8000
                // Hz gives lines at 2, 4, 6 and 8 kHz, while 12000 Hz gives only 10 kHz.
                int factor = 10000;
                if (MaxFrequencie <= factor) factor = 2000;
                if (MaxFrequencie <= factor) factor = 1000;
                if (MaxFrequencie <= factor) factor = 200;

                int maxVal = (int)MaxFrequencie / factor;
                //Calculation

                float heightPerPower = (float)(this.Height / MaxFrequencie);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                for (int x = 1; x <= maxVal; x++)
                {
                    int i = x * factor;
                    float y = negY + Height - heightPerPower * i;

                    //Hz or kHz?
                    string strText = string.Empty;

                    if (i % 1000 == 0)
                    {
                        strText = string.Format("{0:0,.}kHz", i);
                    }
                    else
                    {
                        strText = string.Format("{0:N0}Hz", i);
                    }

                    var span = FontManager.getInstance().StandartLandscapeFont.MeasureString(strText);

                    spriteBatch.DrawString(FontManager.getInstance().StandartLandscapeFont, strText, new Vector2(2, (int)y), grey, 0, new Vector2(0, (int)Math.Round(span.Y / 2)), 1.0f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(FontManager.getInstance().StandartLandscapeFont, strText, new Vector2(GraphicsDevice.Viewport.Width - 2, (int)y), grey, 0, new Vector2(span.X, (int)Math.Round(span.Y / 2)), 1.0f, SpriteEffects.None, 0);
                    lilist.Add(new VertexPositionColor(new Vector3(span.X + 4, y, 0), grey));
                    lilist.Add(new VertexPositionColor(new Vector3(GraphicsDevice.Viewport.Width - span.X - 4, y, 0), grey));
                }
                spriteBatch.End();
            }


            //Wenn es Gridlines gibt, auch diese hinzufügen

            if (lilist.Count > 1)
            {
                GraphicsDevice.BlendState = BlendState.Additive;
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                //Gridlines hinzufügen
                BasicEffect.Texture = SimpleTexture;
                BasicEffect.TextureEnabled = false;
                BasicEffect.FogEnabled = false;
                BasicEffect.LightingEnabled = false;
                BasicEffect.VertexColorEnabled = true;
                BasicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, (float)GraphicsDevice.Viewport.Height, 0, 0, 1);
                BasicEffect.CurrentTechnique.Passes[0].Apply();

                var vertices = lilist.ToArray();
                GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
            }
            lilist.Clear();
            lilist = null;
        }

        #endregion

        #region Events

        #region Custom

        /// <summary>
        /// A chosen drop-down entry sets the add type and switches to Add mode. An empty choice or
        /// a closed drop-down resets to None and Edit mode. An unrecognised entry keeps the
        /// previous type but still enters Add mode. The preview object is reloaded either way.
        /// </summary>
        protected override void OnAddClicked(object sender, EventArgs e)
        {
            var dd = (DropDownButton)sender;
            string selected = dd.DropDownValue;
            if (!string.IsNullOrEmpty(selected) && dd.DropDownVisible)
            {
                switch (selected)
                {
                    case "Snip":
                        this.addType = EAdd.Snip;
                        break;
                    case "Fade":
                        this.addType = EAdd.Fade;
                        break;
                }

                SetModeToAdd();
            }
            else
            {
                this.addType = EAdd.None;
                SetModeToEdit();
            }
            this.loadTMPAddNewObject();
        }

        #region Drag & DropFromExplorer

        /// <summary>
        /// Sets the preview object that follows the mouse in Add mode. A fade starts at 0 ticks
        /// with value 0, and None clears the preview.
        /// </summary>
        private void loadTMPAddNewObject()
        {
            switch (this.addType)
            {
                case EAdd.Snip:
                    tmpAddNewObject = AudioSnip.EMPTY;
                    break;
                case EAdd.Fade:
                    tmpAddNewObject = new Fade(0, 0, Fade.EFadeType.MASTER);
                    break;
                case EAdd.None:
                    tmpAddNewObject = null;
                    break;
            }
        }


        /// <summary>
        /// Adds the snip, then refreshes the count and total-length labels when controls exist. A
        /// TOTAL_LENGTH label must be present then, because First throws otherwise.
        /// </summary>
        public void AddNewSnip(AudioSnip snip)
        {
            AddSnip(snip);
            if (Controls.Count > 0)
            {
                var snipCount = (Label)Controls.First(c => "SNIPPES_COUNT".Equals(c.Name));
                if (snipCount != null) snipCount.Text = string.Format("Snippes: {0}", snippes.Count);

                var total = (Label)Controls.First(c => "TOTAL_LENGTH".Equals(c.Name));
                if (total != null) total.Text = string.Format("Length: {0}", TotalLength.ToString("hh\\:mm\\:ss\\.fff"));
            }
        }

        /// <summary>
        /// A snip already in the list is ignored, so adding it twice keeps the count and Parent
        /// unchanged.
        /// </summary>
        private void AddSnip(AudioSnip snip)
        {
            lock (this.snippes)
            {
                if (!this.snippes.Contains(snip))
                {
                    snip.Parent = this;
                    this.snippes.Add(snip);
                }
            }
        }

        public void AddNewFade(Fade fade)
        {
            AddFade(fade);
        }

        /// <summary>
        /// A fade already in the list is ignored. Sorting is left to the Fades property.
        /// </summary>
        private void AddFade(Fade fade)
        {
            lock (this.fades)
            {
                if (!this.fades.Contains(fade))
                {
                    this.fades.Add(fade);
                    this.fades.OrderBy(f => f.Ticks);
                }
            }
        }
        #endregion
        #endregion
        #region Controles

        /// <summary>
        /// The inactive button means FFT, so the value is inverted.
        /// </summary>
        private void fft_OnActivatedChanged(object sender, EventArgs e)
        {
            var v = ((ToggleButton)sender).Activated;
            this.ShowFFT = !v;
        }

        /// <summary>
        /// An active button means linear, so Logarithic gets the inverse.
        /// </summary>
        private void lin_log_OnActivatedChanged(object sender, EventArgs e)
        {
            var v = ((ToggleButton)sender).Activated;
            this.Logarithic = !v;
        }

        private void level_OnActivatedChanged(object sender, EventArgs e)
        {
            var v = ((ToggleButton)sender).Activated;
            ShowLevel = v;
        }

        private void detail_OnActivatedChanged(object sender, EventArgs e)
        {
            var v = ((ToggleButton)sender).Activated;
            ShowDetails = v;
        }

        private void mute_OnActivatedChanged(object sender, EventArgs e)
        {
        }

        private void solo_OnActivatedChanged(object sender, EventArgs e)
        {
        }

        private void weighting_SL_OnValueChanged(object sender, EventArgs e)
        {
            this.Weighting = (AudioTools.dB)(int)((Slider)sender).Value;
        }

        private void treshold_SL_OnValueChanged(object sender, EventArgs e)
        {
            this.Treshold = ((Slider)sender).Value;
        }

        private void ratio_SL_OnValueChanged(object sender, EventArgs e)
        {
            this.Ratio = ((Slider)sender).Value;
        }

        private void maxFreq_SL_OnValueChanged(object sender, EventArgs e)
        {
            this.MaxFrequencie = ((Slider)sender).Value;
        }

        /// <summary>
        /// Cycles the weighting 0 → 1 → … → 4 → 0 and updates the label through the property.
        /// </summary>
        private void wheighting_LB_OnMouseClicked(object sender, EventArgs e)
        {
            int val = (int)this.Weighting;
            val = ++val;
            if (val > 4)
            {
                val = 0;
            }

            this.Weighting = (AudioTools.dB)val;
        }

        #endregion

        #region Additional Informations

        public override string ToString()
        {
            return string.Format("AudioTrack Name: {0} | Duration: {1} | Snippes: {2} | Fades: {3}", this.Name, this.TotalLength, this.snippes.Count, this.fades.Count);
        }

        #endregion


        #region Input

        #region Hit Test Methode

        /// <summary>
        /// Only points right of the 168-px header column are hit-tested. The X position is
        /// converted to ticks and the snips are tested in start order, so the first match wins. A
        /// miss returns Point.Zero with a null target.
        /// </summary>
        private KeyValuePair<Point, IMouseInteractive> ScreenToInteractive(Point point)
        {
            if (point.X > 168)
            {
                Point p = new Point(point.X, point.Y);
                float t = TimecodePlayerView.ScreenToTicks(ParentView, p.X);

                //Check Snips
                foreach (IMouseInteractive s in this.Snippes)
                {
                    float dx = (((AudioSnip)s).StartTime.Ticks / 100000.0f) * ParentView.Zoom;
                    float length = (((AudioSnip)s).Duration.Ticks / 100000.0f) * ParentView.Zoom;

                    if (s.IntersectsWith(new RectangleF(t, p.Y, 1, 1), this.Height, length))
                    {
                        return new KeyValuePair<Point, IMouseInteractive>(p, s);
                    }
                }
            }

            return new KeyValuePair<Point, IMouseInteractive>(Point.Zero, null);
        }

        #endregion

        #region Mouse Events

        /// <summary>
        /// Order matters: the add preview is positioned first, then any drag is advanced, and
        /// finally the move is routed to the snip under the cursor or to the base class.
        /// </summary>
        protected override void OnMouseMove(Point point)
        {
            var pos = TimecodePlayerView.ScreenToTicks(ParentView, point.X);

            #region Add new Object handling

            if (Mode.HasFlag(EMode.Add))
            {

                if (addType == EAdd.Snip)
                {
                    var snip = this.tmpAddNewObject as AudioSnip;
                    if (snip != null)
                    {
                        // Free areas are ordered by distance to the cursor, and only those where
                        // the snip would end inside the area are kept.
                        IEnumerable<TimeArea> reachable =
                            from s in this.reachableTimeAreas.OrderBy(s => s.GetDistenceToTime(pos))
                            where s.IsTimeInArea(s.Ticks + snip.Duration.Ticks)
                            select s;

                        //Snip will be moved to nearest Position
                        if (reachable.Count() > 0)
                        {
                            // Clamps the start so the snip fits in the nearest area. For example,
                            // an area starting at 10M ticks with length 20M, a 5M-tick snip and a
                            // cursor at 28M give 25M.
                            long t = Math.Max(reachable.First().Ticks, Math.Min(reachable.First().Ticks + reachable.First().Area - snip.Duration.Ticks, pos));

                            snip.Ticks = t;
                        }
                    }
                }

                if (addType == EAdd.Fade)
                {
                    IFades fades = this;
                    Fade f = this.tmpAddNewObject as Fade;
                    if (f != null)
                    {


                        // The fade takes its time from the cursor, and its value comes from Y so
                        // that the top 20 px read as 1 and the bottom as 0. For example, at height
                        // 240, y = 20 gives (1 - 20/240) / (220/240) = 1.
                        f.SetTicks(pos);
                        double fMax = this.Height / fades.FadeTopOffset;
                        double perc = fMax / this.Height;

                        double val = (1.0 - (point.Y / (double)this.Height)) / perc;


                        f.SetValue(Math.Min(Math.Max(0, val), 1));
                    }
                }
            }

            #endregion

            #region Object move handling
            // Advances a drag started in OnMouseDown. With no movingSnip set, MovingChilds
            // receives null along with the current free areas.
            this.MovingChilds(pos, this.movingSnip, this.mouseDownPoint, this.mouseDownSnipStartTick, this.reachableTimeAreas);
            #endregion
            #region Interactive Objectes handling

            var o = ScreenToInteractive(point);
            if (o.Value != null)
            {
                o.Value.RaiseMouseMove(o.Key);
            }
            else
            {
                base.OnMouseMove(point);
            }

            #endregion
        }

        /// <summary>
        /// Records the press point first, since OnMouseMove and MovingChilds read it during the
        /// drag.
        /// </summary>
        protected override void OnMouseDown(Point point)
        {
            this.mouseDownPoint = point;

            //Interactive Object hanlding (e.g. snip)
            var o = ScreenToInteractive(point);
            if (o.Value is AudioSnip)
            {
                o.Value.RaiseMouseDown(o.Key);
                // A press on a selected snip starts a drag of the first selected child. The cursor
                // is confined to this track's landscape area, from one pixel right of the header
                // column across the track height.
                if (((AudioSnip)o.Value).Selected)
                {
                    this.mouseDownSnipStartTick = Selection.First().Ticks;
                    this.movingSnip = Selection.First() as AudioSnip;

                    var pt = this.ParentView.TrackToScreen(this);
                    System.Windows.Forms.Cursor.Clip = new Rectangle(
                        pt.X + 168 + 1, pt.Y,
                        this.Width - 168 - 1, this.Height);
                }
            }
            else
            {
                base.OnMouseDown(point);
            }
        }

        /// <summary>
        /// Drag state is cleared before routing. A release away from every snip still sends MouseUp
        /// to a snip that is InAction, so it can finish its action.
        /// </summary>
        protected override void OnMouseUp(Point point)
        {
            this.mouseDownPoint = Point.Zero;
            this.movingSnip = null;

            //Interactive Object hanlding (e.g. snip)
            var o = ScreenToInteractive(point);
            if (o.Value != null)
            {
                o.Value.RaiseMouseUp(o.Key);
            }
            else
            {
                AudioSnip snip = this.snippes.FirstOrDefault(c => c.InAction);
                if (snip != null) ((IMouseInteractive)snip).RaiseMouseUp(point);

                base.OnMouseUp(point);
            }
        }

        /// <summary>
        /// In Add mode a click commits the preview and loads a new preview. A fade is committed
        /// only while fades are shown. The click then selects the snip under the cursor, if any.
        /// </summary>
        protected override void OnMouseClick(Point point)
        {
            this.mouseDownPoint = Point.Zero;
            this.movingSnip = null;

            if (Mode.HasFlag(EMode.Add))
            {

                var snip = this.tmpAddNewObject as AudioSnip;
                if (snip != null)
                {
                    AddNewSnip(snip);
                    loadTMPAddNewObject();
                }
                //Drag & drop Fade
                var fade = this.tmpAddNewObject as Fade;
                if (fade != null && ShowFade)
                {

                    AddNewFade(fade);
                    loadTMPAddNewObject();
                }
            }

            //Interactive Objectes
            var o = ScreenToInteractive(point);
            if (o.Value != null)
            {
                Select((TrackChild)o.Value, point.X);
                o.Value.RaiseMouseClick(o.Key);
            }
            else
            {
                base.OnMouseClick(point);
            }
        }

        #endregion
        #endregion

        #region Dispose & Cleanup

        /// <summary>
        /// Disposes the cached blend state and every snip, iterating over a copy of the list.
        /// Errors are swallowed, and the finally block makes sure the base cleanup still runs.
        /// </summary>
        protected override void OnDispose()
        {
            try
            {
                if (this.minBlendState != null)
                {
                    this.minBlendState.Dispose();
                    this.minBlendState = null;
                }

                #region Foreach handling for childrens

                if (this.snippes != null)
                {
                    this.snippes.ToList().ForEach(s => s.Dispose());
                }

                #endregion
            }
            catch { }
            finally
            {
                base.OnDispose();
            }
        }

        #endregion
        #endregion
    }
}
