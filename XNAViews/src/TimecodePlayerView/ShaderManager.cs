/*
 * Loads the timecode player's effects once, from the ContentManager handed to the first
 * createManager call, and serves them through the getInstance singleton. The six fixed effects are
 * loaded in the constructor. Spectrogram landscape effects are made on demand, one per dB
 * weighting, and kept in a locked dictionary.
 */
using System;
using System.Collections.Generic;
using LumosLIB.Tools.AudioTools;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView
{
	/// <summary>The effects of the timecode player, loaded from the content of the view that creates the manager.</summary>
	public class ShaderManager
	{
		private static ShaderManager instance;
		private readonly ContentManager content;
		/// <summary>
		/// Keyed by weighting. Each value is its own clone, so setting Weighting on one effect
		/// never changes another.
		/// </summary>
		private readonly Dictionary<dB, Effect> fftLandscape = new Dictionary<dB, Effect>();

		private ShaderManager(ContentManager content)
		{
			this.content = content;
			LandscapeShader = content.Load<Effect>("landscapeShader");
			HeaderShader = content.Load<Effect>("headerShader");
			TransparentHeaderShader = content.Load<Effect>("transparentHeaderShader");
			CuelistLandscapeShader = content.Load<Effect>("cuelistLandscapeShader");
			AudioFFTBrushShader = content.Load<Effect>("audioFFTBrushShader");
			TimecodePlayerControlsShader = content.Load<Effect>("timecodePlayerControlsShader");
		}

		public static void createManager(ContentManager content)
		{
			if (content == null)
				throw new ArgumentNullException(nameof(content));
			// Only the first call builds the manager and later contents are ignored, though a null
			// content still throws.
			if (instance == null)
				instance = new ShaderManager(content);
		}

		/// <summary>The manager made by <see cref="createManager"/>, or null before that.</summary>
		public static ShaderManager getInstance() { return instance; }

		public Effect LandscapeShader { get; private set; }
		public Effect HeaderShader { get; private set; }
		public Effect TransparentHeaderShader { get; private set; }
		public Effect CuelistLandscapeShader { get; private set; }
		public Effect AudioFFTBrushShader { get; private set; }
		public Effect TimecodePlayerControlsShader { get; private set; }

		/// <summary>The spectrogram landscape effect for a frequency weighting (one effect per weighting).</summary>
		public Effect AudioFFTLandscapeShader(dB weighting)
		{
			lock (fftLandscape)
			{
				if (!fftLandscape.TryGetValue(weighting, out Effect effect))
				{
					// ContentManager returns its cached instance for a name, so Clone gives each
					// weighting separate parameter values. The int cast passes the enum's numeric
					// value.
					fftLandscape[weighting] = effect = content.Load<Effect>("audioFFTLandscapeShader").Clone();
					effect.Parameters["Weighting"].SetValue((int)weighting);
				}
				return effect;
			}
		}
	}
}
