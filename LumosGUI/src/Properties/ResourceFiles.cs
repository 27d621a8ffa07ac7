using System.Resources;
using System.Text;

namespace Lumos.GUI.Properties
{
	/// <summary>
	/// The text resources of the GUI (ResourceFiles.resx): the default log4net configuration and
	/// the default DockPanel layout.
	/// </summary>
	internal static class ResourceFiles
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("Lumos.GUI.Properties.ResourceFiles", typeof(ResourceFiles).Assembly)); }
		}

		internal static string log4net_default_conf
		{
			get { return ResourceManager.GetString("log4net_default_conf"); }
		}

		/// <summary>
		/// The layout XML (persist strings are BaseWindow.WindowID) as UTF-8 bytes.
		/// </summary>
		internal static byte[] DockPanelDefault
		{
			get { return Encoding.UTF8.GetBytes(ResourceManager.GetString("DockPanelDefault")); }
		}
	}
}
