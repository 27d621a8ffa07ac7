/*
 * Serves the GUI's small 16-pixel images by name from an embedded resource bundle. Each image
 * property passes its own name to Get, which looks the image up through one shared ResourceManager
 * and falls back to an empty bitmap of the same size. The ResourceManager is created on the first
 * lookup and reused for every later one, so no setup call is needed before the first property
 * read.
 */
using System.Drawing;
using System.Resources;

namespace Lumos.GUI.Properties
{
	/// <summary>
	/// The 16x16 pixel images of the GUI (ResourceImages16.resx). An image the bundle doesn't hold comes as a
	/// blank placeholder of that size.
	/// </summary>
	internal static class ResourceImages16
	{
		/// <summary>
		/// Stays null until ResourceManager is first read, then holds the one manager all lookups
		/// share.
		/// </summary>
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			// The ?? assignment builds the manager only on the first read and runs without a lock.
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("Lumos.GUI.Properties.ResourceImages16", typeof(ResourceImages16).Assembly)); }
		}

		private static Bitmap Get(string name)
		{
			// A missing entry gives null from GetObject, and an entry of another type gives null
			// from the as cast; both produce a new empty 16x16 bitmap, so callers never receive
			// null. For example, Get("add") with no "add" entry returns a fresh blank image.
			return ResourceManager.GetObject(name) as Bitmap ?? new Bitmap(16, 16);
		}

		/// <summary>
		/// Each property passes a key identical to its own name, so renaming a property or a
		/// resource entry without the other silently yields the placeholder.
		/// </summary>
		internal static Bitmap add
		{
			get { return Get("add"); }
		}

		internal static Bitmap arrow_down_blue
		{
			get { return Get("arrow_down_blue"); }
		}

		internal static Bitmap arrow_right_blue
		{
			get { return Get("arrow_right_blue"); }
		}

		internal static Bitmap arrow_up_blue
		{
			get { return Get("arrow_up_blue"); }
		}

		internal static Bitmap branch_element
		{
			get { return Get("branch_element"); }
		}

		internal static Bitmap bullet_ball_blue
		{
			get { return Get("bullet_ball_blue"); }
		}

		internal static Bitmap bullet_ball_green
		{
			get { return Get("bullet_ball_green"); }
		}

		internal static Bitmap bullet_ball_grey
		{
			get { return Get("bullet_ball_grey"); }
		}

		internal static Bitmap bullet_ball_red
		{
			get { return Get("bullet_ball_red"); }
		}

		internal static Bitmap bullet_ball_yellow
		{
			get { return Get("bullet_ball_yellow"); }
		}

		internal static Bitmap bullet_square_blue
		{
			get { return Get("bullet_square_blue"); }
		}

		internal static Bitmap copy
		{
			get { return Get("copy"); }
		}

		internal static Bitmap delete
		{
			get { return Get("delete"); }
		}

		internal static Bitmap drawing_utensils
		{
			get { return Get("drawing_utensils"); }
		}

		internal static Bitmap edit
		{
			get { return Get("edit"); }
		}

		internal static Bitmap element_add
		{
			get { return Get("element_add"); }
		}

		internal static Bitmap element_into
		{
			get { return Get("element_into"); }
		}

		internal static Bitmap funnel
		{
			get { return Get("funnel"); }
		}

		internal static Bitmap history_add
		{
			get { return Get("history_add"); }
		}

		internal static Bitmap history_delete
		{
			get { return Get("history_delete"); }
		}

		internal static Bitmap paste
		{
			get { return Get("paste"); }
		}

		internal static Bitmap pin2_yellow
		{
			get { return Get("pin2_yellow"); }
		}

		internal static Bitmap preferences
		{
			get { return Get("preferences"); }
		}

		internal static Bitmap redo
		{
			get { return Get("redo"); }
		}

		internal static Bitmap refresh
		{
			get { return Get("refresh"); }
		}

		internal static Bitmap sort_left_right
		{
			get { return Get("sort_left_right"); }
		}

		internal static Bitmap table2
		{
			get { return Get("table2"); }
		}
	}
}
