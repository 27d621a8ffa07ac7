/*
 * Models one audio clip on a timeline track: its start, length, trim values and audio metadata,
 * plus GPU data for drawing it. The Render methods read a WAVE or FFT source from a file path or a
 * byte array. The WAVE path builds a line list of waveform vertices. The FFT path builds one
 * spectrum column texture per bin and packs one summary colour per bin into texture rows 2048
 * pixels wide. The parent track can be assigned once, which then calls the overridable init hook.
 * Mouse events from the IMouseInteractive interface update hover and drag state, switch the cursor
 * and pass on to virtual handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;

using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Exceptions;

using LumosLIB;
using LumosLIB.Tools;
using LumosLIB.Tools.AudioTools;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.symefen.lumos.XNAViews.CustomCursor;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Audio
{
    public class AudioSnip : AbstracktTrackBase.TrackChild, IMouseInteractive
    {
        public static double MAXLOGFREQUENCE = Math.Log10(24000);

        /// <summary>
        /// Builds a fresh default snip on every access, so callers never share one instance.
        /// </summary>
        internal static AudioSnip EMPTY
        {
            get
            {
                //Create Empty Snip
                return new AudioSnip();
            }
        }

        #region Public Properties

        public String Name { get; private set; }

        public TimeSpan Duration { get; protected set; }

        /// <summary>
        /// Get or Set the Snip start time
        /// </summary>
        public TimeSpan StartTime { get; set; }

        public override long Ticks
        {
            get { return StartTime.Ticks; }
            // Negative tick values are clamped, so -5 becomes a start of zero.
            set { StartTime = new TimeSpan(Math.Max(0, value)); }
        }

        public TimeSpan End
        {
            get { return StartTime + Duration; }
        }

        public override long TicksEnd
        {
            get { return End.Ticks; }
            // The end is derived from start plus duration and cannot be set directly.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the Snip trim start
        /// </summary>
        public TimeSpan TrimStart { get; set; }

        /// <summary>
        /// Gets the Snip trim end
        /// </summary>
        public TimeSpan TrimEnd { get; set; }

        public int Channels { get; protected set; }

        public float MaxFrequencie { get; protected set; }

        public float BinSize { get; protected set; }

        public float SampleRate { get; protected set; }

        public ReadOnlyCollection<Texture2D> TextureWaveForme { get { return textureWaveForme.AsReadOnly(); } }

        public VertexPositionColor[] WaveFormeVertices { get; private set; }

        public int TextureWaveCount { get; private set; }

        public int TextureSpectogrammCount { get; private set; }

        #endregion

        #region Internal Properties

        public GraphicsDevice GraphicsDevice { get { return Parent == null ? null : Parent.GraphicsDevice; } }
        #endregion

        #region Private Properties

        private AudioTrack parent;
        public AudioTrack Parent
        {
            get { return parent; }
            internal set
            {
                // The parent may be set only once. A second assignment, even of the same track,
                // throws NotAllowedException before init could run again.
                if (parent != null)
                    throw new NotAllowedException();
                parent = value;
                init();
            }
        }

        #endregion

        #region Private Methodes

        private AudioSnip()
        {
            // Defaults used until a reader supplies the real duration.
            this.Duration = new TimeSpan(0, 0, 1);
            this.Name = "New Snip";
            this.TrimStart = this.TrimEnd = TimeSpan.Zero;
        }

        #endregion

        public event EventHandler TextureRenderindEnds;

        /// <summary>
        /// Summary colour rows, 2048 pixels wide except possibly the last. textureSpectogramm holds
        /// one column texture per FFT bin and may contain null entries.
        /// </summary>
        private List<Texture2D> textureWaveForme = new List<Texture2D>();
        private readonly List<Texture2D> textureSpectogramm = new List<Texture2D>();

        #region Constructor

        public AudioSnip(String name = "", long startTime = 0, long trimStart = 0, long trimEnd = 0) : this()
        {
            this.Name = name;
            this.StartTime = new TimeSpan(startTime);
            this.TrimStart = new TimeSpan(trimStart);
            this.TrimEnd = new TimeSpan(trimEnd);
        }
        #endregion

        #region Public Methodes

        protected virtual void init()
        { }

        protected void ClearTextures()
        {
            textureSpectogramm.ForEach(t => { if (t != null) t.Dispose(); });
            textureSpectogramm.Clear();

            textureWaveForme.ForEach(t => t.Dispose());
            textureWaveForme.Clear();
        }

        protected void RenderWAVETextures(String waveFilePath = null, byte[] stream = null)
        {
            // Exactly one of path or stream must be given; passing both or neither does nothing.
            // The reader is disposed after rendering.
            if (waveFilePath != null && stream == null)
                using (var reader = new WAVEReader(waveFilePath))
                    renderWAVETextures(reader);

            if (waveFilePath == null && stream != null)
                using (var reader = new WAVEReader(stream))
                    renderWAVETextures(reader);
        }

        private void renderWAVETextures(WAVEReader reader)
        {
            this.Duration = reader.Informations.Duration;
            this.Channels = reader.Informations.Channels;
            this.MaxFrequencie = reader.Informations.MaxFrequencie;
            this.SampleRate = reader.Informations.SampleRate;
            this.BinSize = reader.Informations.BinSize;
            this.TextureWaveCount = reader.Bins;

            List<VertexPositionColor> WaveFormeVerticesList = new List<VertexPositionColor>();

            for (int bin = 0; bin < TextureWaveCount; bin++)
            {
                var v = reader.ReadBin(bin);
                // Each bin yields a vertical segment from the larger to the smaller of the two
                // channel values, with y equal to (1 - value) times 10. For bin 5 of 100 with left
                // 0.3 and right -0.2, x is 0.05 and the two points lie at y 7 and 12.
                var max = Math.Max(v.Left, v.Right);
                var min = Math.Min(v.Left, v.Right);
                WaveFormeVerticesList.Add(new VertexPositionColor(new Vector3((float)bin / TextureWaveCount, (1 - max) * 10.0f, 0), Color.White));
                WaveFormeVerticesList.Add(new VertexPositionColor(new Vector3((float)bin / TextureWaveCount, (1 - min) * 10.0f, 0), Color.White));
            }
            WaveFormeVertices = WaveFormeVerticesList.ToArray();

            GC.WaitForPendingFinalizers();

        }

        protected void RenderFFTTextures(String spectogrammFilePath = null, byte[] stream = null)
        {
            if (spectogrammFilePath != null && stream == null)
                using (var reader = new FFTReader(spectogrammFilePath))
                    renderFFTTextures(reader);

            if (spectogrammFilePath == null && stream != null)
                using (var reader = new FFTReader(stream))
                    renderFFTTextures(reader);
        }

        private void renderFFTTextures(FFTReader reader)
        {
            this.Duration = reader.Informations.Duration;
            this.Channels = reader.Informations.Channels;
            this.MaxFrequencie = reader.Informations.MaxFrequencie;
            this.SampleRate = reader.Informations.SampleRate;
            this.BinSize = reader.Informations.BinSize;
            this.TextureSpectogrammCount = reader.Bins;
            float[] val;
            List<Color> colors = new List<Color>();

            for (int bin = 0; bin < TextureSpectogrammCount; bin++)
            {
                val = reader.ReadBin(bin);
                // Every bin adds one column texture and one colour. Each full set of 2048 colours
                // is flushed into a new 2048×1 texture.
                textureSpectogramm.Add(MakeFFTTexture(val));
                colors.Add(MakeWaveTextureValues(val));

                if (colors.Count == 2048)
                {
                    Texture2D buffer = TextureManager.CreateTexture(GraphicsDevice, colors.Count, 1);
                    textureWaveForme.Add(buffer);
                    buffer.SetData<Color>(colors.ToArray());
                    colors.Clear();
                }
            }
            
            // Flushes the remaining colours into a last, narrower row. For example, 5000 bins give
            // rows of 2048, 2048 and 904 pixels.
            Texture2D buff = TextureManager.CreateTexture(GraphicsDevice, colors.Count, 1);
            textureWaveForme.Add(buff);
            buff.SetData<Color>(colors.ToArray());
            colors.Clear();

            // Only the FFT path raises this event, after all textures exist; the WAVE path sets
            // its vertices without notifying.
            if (TextureRenderindEnds != null)
            TextureRenderindEnds(this, new EventArgs());

            GC.WaitForPendingFinalizers();
        }

        private Texture2D MakeFFTTexture(float[] spectogrammTick)
        {
            if (spectogrammTick != null)
            {
                // Stores the bin values as a column one pixel wide, with one single-precision
                // float row per frequency bin.
                Texture2D output = new Texture2D(GraphicsDevice, 1, spectogrammTick.Length, false, SurfaceFormat.Single);
                output.SetData<float>(spectogrammTick);
                return output;
            }
            else
                return null;
        }

        private Color MakeWaveTextureValues(float[] spectogrammTick)
        {
            double max = Double.MinValue, min = Double.MaxValue;
            double fmax = 0, fmin = 24000;

            // Walks the bins from highest to lowest. Bin i stands for frequency (i + 1) / length ×
            // MaxFrequencie, so the top bin maps to MaxFrequencie. Strict comparisons keep the
            // first hit, so on ties the higher frequency wins.
            for (int i = spectogrammTick.Length - 1; i >= 0; i--)
            {
                var f = ((float)(i + 1) / spectogrammTick.Length) * MaxFrequencie;
                var db = AudioTools.dBB(spectogrammTick[i] * -60, f);

                if (min > db)
                {
                    min = db;
                    fmin = f;
                }

                if (max < db)
                {
                    max = db;
                    fmax = f;
                }
            }

            RGB rgb;

            // Hue comes from the base-10 log of the loudest bin's frequency: it is clamped to the
            // given range, shifted to start at zero and scaled so that range spans hue 0 to 240.
            // Saturation is the quietest level divided by -60, clamped to 0..1. Value is always 1.
            rgb = HSVConverter.HSVtoRGB((LumosTools.Limit(Math.Log10(fmax), 1.7781512503836436, 4.301029995663981) - 1.7781512503836436) / 2.5228787452803374 * 240, LumosTools.Limit((min / -60), 0, 1), 1);

            return (new Color((float)rgb.R, (float)rgb.G, (float)rgb.B));
        }

        internal Texture2D GetTexture(int Row)
        {
            // Null entries and rows past the end both fall back to the texture manager's empty
            // texture, so callers always get a texture.
            if (Row < textureSpectogramm.Count)
                return textureSpectogramm[Row] != null ? textureSpectogramm[Row] : TextureManager.getInstance().GetEmpty(GraphicsDevice);

            return TextureManager.getInstance().GetEmpty(GraphicsDevice);
        }

        public Vector2 WaveTextureCoordinateFromFFTBinIndex(float index)
        {
            // Reverses the row packing above: index 5000 gives column 904 in row 2.
            return new Vector2(index % 2048, (int)(index / 2048));
        }

        public AudioSnip[] Separate(long ticks)
        {
            return new AudioSnip[2];
        }

        public override string ToString()
        {
            // The "0,." format divides by 1000, so a sample rate of 44100 shows as 44 kHz.
            return String.Format("Name: {0} | Duration: {1} | Bandwidth: {2:0,.}kHz | SampleRate: {3:0,.}kHz | Channels: {4}", this.Name, this.Duration, this.MaxFrequencie, this.SampleRate, this.Channels);
        }
        #endregion

        #region IIMouseInteractive

        public bool CanInteract { get; protected set; }

        public bool InAction { get; protected set; }

        private bool mouseOver;
        public bool MouseOver
        {
            get { return mouseOver; }
            private set
            {
                // MouseEnter is raised only on a change from not hovering to hovering, not on
                // every move.
                if (mouseOver != value)
                {
                    mouseOver = value;
                    if (mouseOver)
                        ((IMouseInteractive)this).RaiseMouseEnter();
                }
            }
        }

        void IMouseInteractive.RaiseMouseClick(Point point)
        {
            OnMouseClick(point);
        }

        void IMouseInteractive.RaiseMouseDoubleClick(Point point)
        {
            OnMouseDoubleClick(point);
        }

        void IMouseInteractive.RaiseMouseUp(Point point)
        {
            InAction = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            OnMouseUp(point);
        }

        void IMouseInteractive.RaiseMouseDown(Point point)
        {
            // Dragging starts only on a selected snip, which then gets the horizontal-move cursor
            // from the custom cursor manager.
            if (Selected)
            {
                InAction = true;                

                System.Windows.Forms.Cursor.Current = CustomCursorManager.getInstance().Cursors.Find(k => string.Equals(k.Key, "MoveHorizontal")).Value;
                OnMouseDown(point);
            }
        }

        void IMouseInteractive.RaiseMouseMove(Point point)
        {
            // The first move over the snip sets MouseOver, which fires MouseEnter before
            // OnMouseMove runs.
            MouseOver = true;
            // The hand cursor shows only while hovering with no drag in progress and the left
            // button released.
            if (!InAction && Mouse.GetState().LeftButton == ButtonState.Released)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            }
            OnMouseMove(point);
        }

        void IMouseInteractive.RaiseMouseLeave()
        {
            MouseOver = false;
            // Leaving the snip ends any drag and restores the default cursor.
            InAction = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            OnMouseLeave();
        }

        void IMouseInteractive.RaiseMouseEnter()
        {
            OnMouseEnter();
        }

        protected virtual void OnMouseClick(Point point)
        { }

        protected virtual void OnMouseDoubleClick(Point point)
        { }

        protected virtual void OnMouseUp(Point point)
        { }

        protected virtual void OnMouseDown(Point point)
        { }

        protected virtual void OnMouseMove(Point point)
        { }

        protected virtual void OnMouseLeave()
        { }

        protected virtual void OnMouseEnter()
        { }

        bool IMouseInteractive.IntersectsWith(System.Drawing.RectangleF rectangle, params float[] x)
        {
            // The hit area spans the snip from start to end in ticks horizontally, and from 0 to
            // the first extra argument vertically, so at least one extra value must be passed.
            var r = new System.Drawing.RectangleF(StartTime.Ticks, 0, Duration.Ticks, x[0]);
            return rectangle.IntersectsWith(r);
        }
        protected override void OnDispose()
        {
            // Errors during disposal are swallowed, and base disposal still runs in finally.
            try
            {
                if (spectogrammBrush != null)
                    spectogrammBrush.Dispose();

                if (waveBrush != null)
                    waveBrush.Dispose();

                if (textureSpectogramm != null)
                    textureSpectogramm.ForEach(t => { if (t != null) t.Dispose(); });

                if (textureWaveForme != null)
                    textureWaveForme.ForEach(t => { if (t != null) t.Dispose(); });
            }
            catch { }
            finally
            {
                base.OnDispose();
            }
        }

        /// <summary>
        /// Each access fetches the shared brush texture by key from the texture manager for the
        /// current device.
        /// </summary>
        private Texture2D spectogrammBrush { get { return TextureManager.getInstance().GetTexture(GraphicsDevice, "SpectogrammBrush2048"); } }

        private Texture2D waveBrush { get { return TextureManager.getInstance().GetTexture(GraphicsDevice, "WaveBrush2048"); } }

        #endregion
    }
}
