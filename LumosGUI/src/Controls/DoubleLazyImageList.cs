/*
 * Keeps a second, large-size ImageList in step with the lazily loaded base list. Every add,
 * replace, remove, clear and reload hook from the base class is mirrored into the large list, so
 * both lists hold the same keys at the same indices. For each key the large list gets the variant
 * whose size equals LargeImageSize. Recreating the large list's handle triggers a full reload, and
 * CreateHandle forces both handles to exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Controls {
	/// <summary>
	/// Ein schneller Image-Provider, der Bilder lazy lädt
	/// </summary>
	public class DoubleLazyImageList : LazyImageList {
		/// <summary>
		/// Owned by this instance and disposed in DisposeHook after the base list.
		/// </summary>
		private readonly ImageList largeImageList = new ImageList();

		/// <summary>
		/// Erstellt einen neuen LazyImageList-Instanz
		/// </summary>
		/// <param name="rm">Ressourcenmanager, der verwendet wird, um die Images der ImageList zuzuweisen</param>
		public DoubleLazyImageList(IResourceManager rm) : base(rm) {
			// Rebuilding the large list's handle leads to a full ReloadImageList, which refills
			// both lists.
			largeImageList.RecreateHandle += largeImageList_RecreateHandle;
		}

		protected override List<String> SuffixesToLoad {
			get {
				List<String> toret = base.SuffixesToLoad;
				// Adds a suffix for the large size so the loader also fetches that variant; it
				// only tracks the size at the moment the property is read.
				toret.Add("_" + LazyImageList.CalculateImageSize(LargeImageSize));
				return toret;
			}
		}

		private void largeImageList_RecreateHandle(object sender, EventArgs e) {
			ReloadImageList();
		}

		public ImageList LargeImageList {
			get { return largeImageList; }
		}

		public Size LargeImageSize {
			get { return largeImageList.ImageSize; }
			set { largeImageList.ImageSize = value; }
		}

		protected override void PreReloadImageListHook() {
			largeImageList.Images.Clear();
			base.PreReloadImageListHook();
		}

		protected override void AddImageToList(string key, params Image[] images) {
			base.AddImageToList(key, images);
			// Picks the variant that exactly matches LargeImageSize and otherwise falls back to
			// the last one; Last() throws InvalidOperationException on an empty array.
			Image imageForList = images.FirstOrDefault(c => c.Size == LargeImageSize) ?? images.Last();
			largeImageList.Images.Add(key, imageForList);
		}

		protected override void ClearHook() {
			largeImageList.Images.Clear();
			base.ClearHook();
		}

		protected override void SetImageAtHook(int index, Image[] images) {
			Image imageForList = images.FirstOrDefault(c => c.Size == LargeImageSize) ?? images.Last();
			// This index is valid only because both lists receive the same adds and removes in the
			// same order.
			largeImageList.Images[index] = imageForList;
			base.SetImageAtHook(index, images);
		}

		protected override void RemoveByKeyHook(string key) {
			largeImageList.Images.RemoveByKey(key);
			base.RemoveByKeyHook(key);
		}

		protected override void DisposeHook() {
			base.DisposeHook();

			if (largeImageList != null) largeImageList.Dispose();
		}

		public override bool CreateHandle() {
			int tryCount = 0;

			// Reading Handle forces creation; the loop tries up to 20 times and sleeps 5 ms before
			// each retry, so it makes 20 reads and about 95 ms of sleeps at most before giving up.
			while (true) {
				// Ensures image is created
				IntPtr h = largeImageList.Handle;
				if (tryCount > 0) {
					Thread.Sleep(5);
				}

				if (!largeImageList.HandleCreated) {
					if (++tryCount >= 20) break;
				} else break;
			}

			// True only when the base handle and the large handle both exist.
			return base.CreateHandle() && largeImageList.HandleCreated;
		}
	}
}
