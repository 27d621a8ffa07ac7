/*
 * Immutable event data for an image load, carrying the image file, a list key and a buffered image
 * index, all set once in the constructor.
 */
using System;

namespace Lumos.GUI.Controls
{
	public class ImageLoadEventArgs : EventArgs
	{
		public readonly string ImageFile;
		public readonly string ListKey;
		public readonly int BufferedImageIndex;

		public ImageLoadEventArgs( string imageFile, string listKey, int bufferedImageIndex )
		{
			ImageFile = imageFile;
			ListKey = listKey;
			BufferedImageIndex = bufferedImageIndex;
		}
	}
}
