using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews.ListView {
	/// <summary>
	/// interface contract for use with ListView, also check implementation for use of this interface
	/// </summary>
	public interface IListViewMember {
		// Properties
		ContentManager Content { get; }
		SpriteBatch SpriteBatch { get; }
		SpriteFont StandartFont { get; }
		SpriteFont ScaleFont { get; }
		Texture2D SimpleTexture { get; }
	}
}
