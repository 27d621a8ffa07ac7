using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews
{
	/// <summary>
	/// Keeps the textures of every graphics device by name. A name that was never added is looked up as an image
	/// in the registered resource managers (when asked to load) or gives the device's empty texture.
	/// </summary>
	public class TextureManager
	{
		private static readonly TextureManager instance = new TextureManager();

		private readonly Dictionary<GraphicsDevice, Dictionary<string, Texture2D>> textures = new Dictionary<GraphicsDevice, Dictionary<string, Texture2D>>();
		private readonly Dictionary<GraphicsDevice, Texture2D> empties = new Dictionary<GraphicsDevice, Texture2D>();
		private readonly List<System.Resources.ResourceManager> systemResourceManagers = new List<System.Resources.ResourceManager>();

		private TextureManager() { }

		public static TextureManager getInstance() { return instance; }

		/// <summary>The program's resource manager (set by the GUI when it starts).</summary>
		public object ResourceManager { get; set; }

		public static Texture2D CreateTexture(GraphicsDevice device, int width, int height)
		{
			return new Texture2D(device, width, height);
		}

		public void AddSystemResourceManagers(IEnumerable<System.Resources.ResourceManager> managers)
		{
			lock (systemResourceManagers)
				systemResourceManagers.AddRange(managers.Where(m => m != null && !systemResourceManagers.Contains(m)));
		}

		private Dictionary<string, Texture2D> Of(GraphicsDevice device)
		{
			if (!textures.TryGetValue(device, out var byName))
			{
				textures[device] = byName = new Dictionary<string, Texture2D>();
				device.Disposing += (s, e) => { lock (textures) { textures.Remove(device); empties.Remove(device); } };
			}
			return byName;
		}

		public void AddTexture(GraphicsDevice device, string name, Texture2D texture)
		{
			if (device == null || name == null || texture == null)
				return;
			lock (textures)
				Of(device)[name] = texture;
		}

		public void AddTexture(GraphicsDevice device, string name, Image image)
		{
			if (image == null)
				return;
			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				ms.Position = 0;
				AddTexture(device, name, ms);
			}
		}

		public void AddTexture(GraphicsDevice device, string name, Stream stream)
		{
			if (device == null || stream == null)
				return;
			AddTexture(device, name, Texture2D.FromStream(device, stream));
		}

		/// <summary>Loads the image file and keeps it under its path.</summary>
		public void AddTexture(GraphicsDevice device, string file)
		{
			if (device == null || !File.Exists(file))
				return;
			using (FileStream fs = File.OpenRead(file))
				AddTexture(device, file, fs);
		}

		/// <summary>Whether the device has a texture of that name; with <paramref name="load"/> an image of that name in the registered resource managers is loaded first.</summary>
		public bool HasTexture(GraphicsDevice device, string name, bool load)
		{
			if (device == null || name == null)
				return false;
			lock (textures)
				if (Of(device).ContainsKey(name))
					return true;
			if (!load)
				return false;
			Image image = FindImage(name);
			if (image == null)
				return false;
			AddTexture(device, name, image);
			return true;
		}

		private Image FindImage(string name)
		{
			lock (systemResourceManagers)
				foreach (System.Resources.ResourceManager rm in systemResourceManagers)
				{
					try
					{
						if (rm.GetObject(name) is Image image)
							return image;
					}
					catch (System.Resources.MissingManifestResourceException)
					{
					}
				}
			return null;
		}

		public Texture2D GetTexture(GraphicsDevice device, string name)
		{
			if (device == null)
				return null;
			if (name != null && HasTexture(device, name, true))
				lock (textures)
					return Of(device)[name];
			return GetEmpty(device);
		}

		/// <summary>The device's empty texture: one white pixel, which draws as the tint colour.</summary>
		public Texture2D GetEmpty(GraphicsDevice device)
		{
			if (device == null)
				return null;
			lock (textures)
			{
				Of(device);
				if (!empties.TryGetValue(device, out Texture2D empty))
				{
					empties[device] = empty = new Texture2D(device, 1, 1);
					empty.SetData(new[] { Microsoft.Xna.Framework.Color.White });
				}
				return empty;
			}
		}
	}
}
