// Stand-in for XNA (Microsoft.Xna.Framework.Content): the compiled assets aren't in the repository, so fonts come from a
// system font (a trailing number in the asset name is the size in points), textures are blank (or a PNG of that name in
// RootDirectory if one exists) and effects are empty parameter bags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager : IDisposable
	{
		private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

		public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, string.Empty) { }

		public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
		{
			ServiceProvider = serviceProvider;
			RootDirectory = rootDirectory;
		}

		public IServiceProvider ServiceProvider { get; private set; }
		public string RootDirectory { get; set; }

		private GraphicsDevice Device => (ServiceProvider?.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService)?.GraphicsDevice;

		public virtual T Load<T>(string assetName)
		{
			if (string.IsNullOrEmpty(assetName))
				throw new ArgumentNullException(nameof(assetName));
			string key = typeof(T).Name + ":" + assetName;
			if (loaded.TryGetValue(key, out object asset))
				return (T)asset;
			if (typeof(T) == typeof(SpriteFont))
			{
				Match m = Regex.Match(assetName, @"(\d+)$");
				asset = new SpriteFont(m.Success ? int.Parse(m.Groups[1].Value) : 10);
			}
			else if (typeof(T) == typeof(Texture2D))
			{
				string file = Path.Combine(RootDirectory ?? "", assetName + ".png");
				if (File.Exists(file))
					using (FileStream s = File.OpenRead(file))
						asset = Texture2D.FromStream(Device, s);
				else
				{
					Match m = Regex.Match(assetName, @"(\d+)px");
					int size = m.Success ? int.Parse(m.Groups[1].Value) : 16;
					asset = new Texture2D(Device, size, size);
				}
			}
			else if (typeof(T) == typeof(Effect))
				asset = new Effect(Device, new byte[0]) { Name = assetName };
			else
				throw new ContentLoadException("The content \"" + assetName + "\" of type " + typeof(T).Name + " can't be loaded.");
			loaded[key] = asset;
			return (T)asset;
		}

		public virtual void Unload()
		{
			foreach (object asset in loaded.Values)
				(asset as IDisposable)?.Dispose();
			loaded.Clear();
		}

		public void Dispose() { Unload(); }
	}

	public class ContentLoadException : Exception
	{
		public ContentLoadException(string message) : base(message) { }
	}
}
