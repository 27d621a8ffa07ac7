/*
 * Serves the GUI's 32-pixel images by name, mostly icons for aligning, sizing and spacing
 * elements. Every property calls Get, which reads the image from a shared, lazily created
 * ResourceManager and returns a new empty 32x32 bitmap when the entry is missing.
 */
using System.Drawing;
using System.Resources;

namespace Lumos.GUI.Properties
{
	/// <summary>
	/// The 32x32 pixel images of the GUI (ResourceImages32.resx). An image the bundle doesn't hold comes as a
	/// blank placeholder of that size.
	/// </summary>
	internal static class ResourceImages32
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			// The manager is built on the first read and reused afterwards; the assignment takes
			// no lock.
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("Lumos.GUI.Properties.ResourceImages32", typeof(ResourceImages32).Assembly)); }
		}

		private static Bitmap Get(string name)
		{
			// A missing entry or one that is not a Bitmap yields a fresh blank 32x32 image instead
			// of null.
			return ResourceManager.GetObject(name) as Bitmap ?? new Bitmap(32, 32);
		}

		/// <summary>
		/// Each key equals its property name, including the "32" suffix some of the names carry.
		/// </summary>
		internal static Bitmap help2
		{
			get { return Get("help2"); }
		}

		internal static Bitmap pylon
		{
			get { return Get("pylon"); }
		}

		internal static Bitmap sd_add_control
		{
			get { return Get("sd_add_control"); }
		}

		internal static Bitmap sd_align_h_32
		{
			get { return Get("sd_align_h_32"); }
		}

		internal static Bitmap sd_align_v_32
		{
			get { return Get("sd_align_v_32"); }
		}

		internal static Bitmap sd_match_height_average32
		{
			get { return Get("sd_match_height_average32"); }
		}

		internal static Bitmap sd_match_height_max32
		{
			get { return Get("sd_match_height_max32"); }
		}

		internal static Bitmap sd_match_height_min32
		{
			get { return Get("sd_match_height_min32"); }
		}

		internal static Bitmap sd_match_width_average32
		{
			get { return Get("sd_match_width_average32"); }
		}

		internal static Bitmap sd_match_width_max32
		{
			get { return Get("sd_match_width_max32"); }
		}

		internal static Bitmap sd_match_width_min32
		{
			get { return Get("sd_match_width_min32"); }
		}

		internal static Bitmap sd_preview_32
		{
			get { return Get("sd_preview_32"); }
		}

		internal static Bitmap sd_space_horizontal
		{
			get { return Get("sd_space_horizontal"); }
		}

		internal static Bitmap sd_space_vertical
		{
			get { return Get("sd_space_vertical"); }
		}
	}
}
