/*
 * Keeps one shared list of status overlay icons behind a single static instance, reached through
 * getInstance. Callers add icons by type, key and image and read them back through a read-only
 * view.
 */
namespace org.symefen.lumos.XNAViews.StageView {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Microsoft.Xna.Framework.Graphics;
	using System.Drawing;

	public class StatusOverlayManager : IDisposable {
		public GraphicsDevice GraphicsDevice { get; internal set; }

		private static readonly StatusOverlayManager instance = new StatusOverlayManager();
		private static readonly object locker = new object();

		private readonly List<StatusOverlayIcon> statusIcons = new List<StatusOverlayIcon>();
		/// <summary>
		/// Each read builds a new read-only wrapper over the live list, so it shows later additions
		/// but rejects changes made through it.
		/// </summary>
		public ICollection<StatusOverlayIcon> StatusIcons { get { return new ReadOnlyCollection<StatusOverlayIcon>(this.statusIcons); } }

		private StatusOverlayManager() { }

		public static StatusOverlayManager getInstance() {
			return StatusOverlayManager.instance;
		}


		public void AddStatusIcon(StatusOverlayIcon.StatusIconType iconType, string key, System.Drawing.Image image) {
			// An icon is added only when no stored icon has a Texture equal to key; otherwise the
			// call does nothing.
			if (!statusIcons.Exists(c => c.Texture == key))
				statusIcons.Add(new StatusOverlayIcon(iconType, key, image));

		}

		public void Dispose() { }
	}
}
