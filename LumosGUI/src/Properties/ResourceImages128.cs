using System.Drawing;
using System.Resources;

namespace Lumos.GUI.Properties
{
	/// <summary>
	/// The 128x128 pixel images of the GUI (ResourceImages128.resx). An image the bundle doesn't hold comes as a
	/// blank placeholder of that size.
	/// </summary>
	internal static class ResourceImages128
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("Lumos.GUI.Properties.ResourceImages128", typeof(ResourceImages128).Assembly)); }
		}

		private static Bitmap Get(string name)
		{
			return ResourceManager.GetObject(name) as Bitmap ?? new Bitmap(128, 128);
		}

		internal static Bitmap lightbulb
		{
			get { return Get("lightbulb"); }
		}

		internal static Bitmap lightbulb_on
		{
			get { return Get("lightbulb_on"); }
		}

		internal static Bitmap recycle
		{
			get { return Get("recycle"); }
		}

		internal static Bitmap sign_forbidden
		{
			get { return Get("sign_forbidden"); }
		}

		internal static Bitmap sign_warning
		{
			get { return Get("sign_warning"); }
		}
	}
}
