using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView
{
	/// <summary>The sprite fonts of the timecode player, loaded once from the content of the view that creates the manager.</summary>
	public class FontManager
	{
		private static FontManager instance;

		private FontManager(ContentManager content)
		{
			LabelFont = content.Load<SpriteFont>("hudFont8");
			SliderFont = content.Load<SpriteFont>("hudFont7");
			StandartTimeFont = content.Load<SpriteFont>("hudFont11");
			StandartTimeMarkerFont = content.Load<SpriteFont>("hudFont8");
			StandartHeaderFont = content.Load<SpriteFont>("hudFont9");
			StandartLandscapeFont = content.Load<SpriteFont>("hudFont7");
		}

		public static void createManager(ContentManager content)
		{
			if (content == null)
				throw new ArgumentNullException(nameof(content));
			if (instance == null)
				instance = new FontManager(content);
		}

		/// <summary>The manager made by <see cref="createManager"/>, or null before that.</summary>
		public static FontManager getInstance() { return instance; }

		public SpriteFont LabelFont { get; private set; }
		public SpriteFont SliderFont { get; private set; }
		public SpriteFont StandartTimeFont { get; private set; }
		public SpriteFont StandartTimeMarkerFont { get; private set; }
		public SpriteFont StandartHeaderFont { get; private set; }
		public SpriteFont StandartLandscapeFont { get; private set; }
	}
}
