using System.Drawing;
using System.Resources;

namespace Lumos.GUI.Properties
{
	/// <summary>
	/// The 64x64 pixel images of the GUI (ResourceImages64.resx). An image the bundle doesn't hold comes as a
	/// blank placeholder of that size.
	/// </summary>
	internal static class ResourceImages64
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("Lumos.GUI.Properties.ResourceImages64", typeof(ResourceImages64).Assembly)); }
		}

		private static Bitmap Get(string name)
		{
			return ResourceManager.GetObject(name) as Bitmap ?? new Bitmap(64, 64);
		}

		internal static Bitmap question
		{
			get { return Get("question"); }
		}
	}
}
