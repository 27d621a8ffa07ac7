/*
 * Wraps a WinForms ImageList so callers can request images by key before the list's native handle
 * exists. Each request is recorded in a buffer, and the buffer is replayed into the list once the
 * handle exists and again after every handle recreation. loadImage is the central path: it moves
 * to ParentControl's UI thread, records the key, loads bytes through the resource manager, and
 * adds the best-sized decoded image or an error placeholder. Keys that failed are remembered so a
 * later request can swap the placeholder in place once the resource appears. Shared state is
 * guarded by locking the inner ImageList, and virtual hooks let subclasses follow reloads, clears,
 * removals, replacements and disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using Lumos.GUI.Properties;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Controls
{
    public class LazyImageList : IDisposable
    {
        private static readonly ILumosLog log = LumosLogger.getInstance<LazyImageList>();
        /// <summary>
        /// Every requested key with its optional list key and supplied image, in request order; an
        /// entry's position is the index the image is expected to get in the ImageList, and the
        /// whole list is replayed on reload.
        /// </summary>
        private readonly List<Tuple<string, string, Image>> bufferedImageKeys;
        /// <summary>
        /// Keys that ended up showing the error image; the bool records whether the resource
        /// existed when loading failed, and only entries with false are retried later.
        /// </summary>
        private readonly List<Tuple<string, string, bool>> errorImageKeys;
        private readonly ImageList imageList;
        private readonly IResourceManager rm;
        /// <summary>
        /// Set once the buffer has been replayed into a created handle, so loadImage does not
        /// replay it on every call.
        /// </summary>
        private bool bufferedImagesLoaded;
        private Image _errorImage;

        public LazyImageList(IResourceManager rm)
        {
            bufferedImagesLoaded = false;
            errorImageKeys = new List<Tuple<string, string, bool>>();
            bufferedImageKeys = new List<Tuple<string, string, Image>>();
            imageList = new ImageList();
            imageList.RecreateHandle += imageList_RecreateHandle;
            this.rm = rm;
        }

        ~LazyImageList()
        {
            Dispose();
        }

        public Size ImageSize
        {
            get { return imageList.ImageSize; }
            set { imageList.ImageSize = value; }
        }

        public bool AppendSizeOnLoad { get; set; }
        public Control ParentControl { get; set; }

        /// <summary>
        /// The default gives a single suffix derived from ImageSize, e.g. a 24x24 size yields
        /// "_32".
        /// </summary>
        protected virtual List<string> SuffixesToLoad
        {
            get
            {
                var list = new List<string>();
                list.Add("_" + CalculateImageSize(ImageSize));
                return list;
            }
        }

        public ImageList ImageList
        {
            get { return imageList; }
        }

        public Image this[string key]
        {
            get
            {
                lock (imageList)
                {
                    return imageList.Images[key];
                }
            }
        }

        public Image this[int index]
        {
            get
            {
                lock (imageList)
                {
                    return imageList.Images[index];
                }
            }
        }

        public Image ErrorImage
        {
            // Falls back to the built-in pylon resource when no error image has been set.
            get { return _errorImage ?? ResourceImages32.pylon; }
            set { _errorImage = value; }
        }

        public int LoadedCount
        {
            get
            {
                lock (imageList)
                {
                    // Error placeholders also occupy ImageList slots, so they are subtracted, e.g.
                    // 10 images with 2 failures report 8 loaded.
                    return imageList.Images.Count - errorImageKeys.Count;
                }
            }
        }

        public int ErrorCount
        {
            get
            {
                lock (imageList)
                {
                    return errorImageKeys.Count;
                }
            }
        }

        public int BufferedCount
        {
            get
            {
                lock (imageList)
                {
                    return bufferedImageKeys.Count;
                }
            }
        }

        public event EventHandler<ImageLoadEventArgs> ImageLoadError;
        public event EventHandler<ImageLoadEventArgs> ImageLoaded;

        /// <summary>
        /// A recreated handle no longer holds the earlier images, so the buffer is loaded into it
        /// again.
        /// </summary>
        private void imageList_RecreateHandle(object sender, EventArgs e)
        {
            ReloadImageList();
        }

        protected void ReloadImageList()
        {
            lock (imageList)
            {
                PreReloadImageListHook();
                imageList.Images.Clear();
                LoadAllBufferedImages();
            }
        }

        private void LoadAllBufferedImages()
        {
            lock (imageList)
            {
                bufferedImagesLoaded = true;
                foreach (Tuple<string, string, Image> t in bufferedImageKeys)
                    loadImage(t.Item1, t.Item2, t.Item3);
            }
        }

        protected virtual void PreReloadImageListHook()
        {
        }

        /// <summary>
        /// Doubles from 16 until reaching the larger dimension, capped at 128: 20x40 gives 16, 32,
        /// 64 and returns 64; 200x200 returns 128; an empty size returns 16.
        /// </summary>
        protected static int CalculateImageSize(Size z)
        {
            int dim = Math.Max(z.Height, z.Width);
            int result = 16;
            while (result < dim && result < 128)
                result *= 2;
            return result;
        }

        /// <summary>
        /// Returns the ImageList index when the handle exists, otherwise the buffer position as the
        /// predicted index; an empty or null key throws ArgumentNullException.
        /// </summary>
        public int loadImage(string imageKey, string listKey = null, Image imageToAdd = null)
        {
            if (string.IsNullOrEmpty(imageKey))
                throw new ArgumentNullException("imageKey");
            // The call is repeated on the UI thread and its boxed int result unboxed.
            if (ParentControl != null && ParentControl.InvokeRequired)
                return (int)ParentControl.Invoke(new Func<string, string, Image, int>(loadImage), imageKey, listKey, imageToAdd);
            lock (imageList)
            {
                // The first call after the handle appears replays earlier requests first, so their
                // indices come before this one.
                if (imageList.HandleCreated)
                {
                    if (!bufferedImagesLoaded)
                    {
                        LoadAllBufferedImages();
                    }
                }
                int result = -1;
                // Lookup is by imageKey only, so a repeated request reuses the first entry and its
                // stored list key and image rather than adding a duplicate.
                int bufferIndex =
                    bufferedImageKeys.IndexOf(c => Equals(c.Item1, imageKey));
                if (bufferIndex == -1)
                {
                    bufferIndex = bufferedImageKeys.Count;
                    bufferedImageKeys.Add(Tuple.Create(imageKey, listKey, imageToAdd));
                }
                if (imageList.HandleCreated)
                {
                    bool wasError;
                    // When an earlier placeholder was replaced in place, nothing more needs
                    // adding; otherwise the image is added only if its list key (listKey wins over
                    // imageKey) is not present yet.
                    if (!CheckForImageIsErrorImageAndReplace(imageKey, listKey, bufferIndex, imageToAdd, out wasError))
                    {
                        if (!imageList.Images.ContainsKey(listKey ?? imageKey))
                        {
                            // A supplied image counts as existing; otherwise existence comes from
                            // the resource lookup.
                            bool exists = imageToAdd != null;
                            var images = imageToAdd != null
                                ? new[] { imageToAdd }
                                : loadImagesInternal(imageKey, out exists);
                            if (images.NotEmpty())
                            {
                                AddImageToList(listKey ?? imageKey, images);
                                var eventArgs = new ImageLoadEventArgs(imageKey, listKey, bufferIndex);
                                OnImageLoaded(eventArgs);
                            }
                            else
                            {
                                // A key already recorded as an error, re-added after a reload,
                                // gets its placeholder back without a second error event or a
                                // duplicate error entry.
                                if (!wasError)
                                {
                                    var eventArgs = new ImageLoadEventArgs(imageKey, listKey, bufferIndex);
                                    OnImageLoadError(eventArgs);
                                    errorImageKeys.Add(Tuple.Create(imageKey, listKey, exists));
                                }
                                // The placeholder still takes a slot so later images keep indices
                                // aligned with the buffer.
                                AddImageToList(listKey ?? imageKey, ErrorImage);
                            }
                        }
                    }
                    result = imageList.Images.IndexOfKey(listKey ?? imageKey);
                }
                if (result >= 0)
                {
                    // A mismatch between buffer and list positions is only logged; the real list
                    // index is returned.
                    if (result != bufferIndex)
                        log.Warn("Index for Image {0} different: {1}, {2}", imageKey, bufferIndex, result);
                    return result;
                }
                return bufferIndex;
            }
        }

        /// <summary>
        /// Retries only failures whose resource was missing at the time; a resource that existed
        /// but could not be decoded stays an error. The placeholder is replaced only when it sits
        /// at the buffer index, in which case ImageLoaded is raised, the error entry dropped and
        /// true returned. isError reports any earlier failure either way.
        /// </summary>
        private bool CheckForImageIsErrorImageAndReplace(string imageKey, string listKey, int bufferIndex,
            Image imageToAdd, out bool isError)
        {
            Tuple<string, string, bool> tuple = errorImageKeys.FirstOrDefault(c => Equals(c.Item1, imageKey));
            isError = tuple != null;
            if (isError && !tuple.Item3)
            {
                bool exists = imageToAdd != null ||
                              rm.existsResource(EResourceDataType.IMAGE, imageKey);
                if (exists)
                {
                    var images = imageToAdd != null
                        ? new[] { imageToAdd }
                        : loadImagesInternalSkipExistanceCheck(imageKey);
                    if (images.NotEmpty())
                    {
                        int imageListIndex = imageList.Images.IndexOfKey(listKey ?? imageKey);
                        if (imageListIndex == bufferIndex)
                        {
                            SetImagesAt(imageListIndex, images);
                            var eventArgs = new ImageLoadEventArgs(imageKey, listKey, bufferIndex);
                            OnImageLoaded(eventArgs);
                            errorImageKeys.Remove(tuple);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null, and logs a warning, when the resource does not exist.
        /// </summary>
        private Image[] loadImagesInternal(string imageKey, out bool exists)
        {
            Image[] images = null;
            exists = rm.existsResource(EResourceDataType.IMAGE, imageKey);
            if (exists)
                images = loadImagesInternalSkipExistanceCheck(imageKey);
            else log.Warn("Image File not found in ProjectExplorer: {0}", imageKey);
            return images;
        }

        private Image[] loadImagesInternalSkipExistanceCheck(string imageKey)
        {
            var images = new List<Image>();
            var imageKeys = new[] { imageKey };
            // With AppendSizeOnLoad, each size variant of the key is loaded instead of the bare
            // key.
            if (AppendSizeOnLoad)
            {
                imageKeys = AdjustKeyToSizes(imageKey);
            }
            foreach (string key in imageKeys)
            {
                byte[] data = rm.loadResource(EResourceDataType.IMAGE, key);
				// A missing variant is skipped, so the result can hold fewer images than keys or
				// none at all.
				if (data == null)
				{
					continue;
				}
                using (Stream stream = data.ToMS())
                {
                    try
                    {
                        var image = Image.FromStream(data.ToMS());
                        images.Add(image);
                    }
                    catch (ArgumentException)
                    {
                        stream.Position = 0;
                        try
                        {
                            var image = new Icon(stream).IconToImage();
                            images.Add(image);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Unable to Load Image for Key: {0}", ex, imageKey);
                        }
                    }
                }
            }
            return images.ToArray();
        }

        protected virtual void AddImageToList(string key, params Image[] images)
        {
            if (ParentControl != null && ParentControl.InvokeRequired)
                ParentControl.Invoke(new Action<string, Image[]>(AddImageToList), key, images);
            else
            {
                // Prefers an image whose size equals ImageSize exactly, else the first one; the
                // array must not be empty, since First throws on an empty sequence.
                Image imageToAdd = images.FirstOrDefault(c => c.Size == ImageSize) ?? images.First();
                imageList.Images.Add(key, imageToAdd);
            }
        }

        protected virtual void OnImageLoadError(ImageLoadEventArgs args)
        {
            if (ImageLoadError != null)
                ImageLoadError(this, args);
        }

        protected virtual void OnImageLoaded(ImageLoadEventArgs args)
        {
            if (ImageLoaded != null)
                ImageLoaded(this, args);
        }

        public void Dispose()
        {
            if (imageList != null) imageList.Dispose();
            DisposeHook();
        }

        protected virtual void DisposeHook()
        {
        }

        /// <summary>
        /// Empties the list and both key buffers, so indices of later requests start again from 0.
        /// </summary>
        public void Clear()
        {
            if (ParentControl != null && ParentControl.InvokeRequired)
                ParentControl.Invoke(new Action(Clear));
            else
            {
                lock (imageList)
                {
                    imageList.Images.Clear();
                    bufferedImageKeys.Clear();
                    errorImageKeys.Clear();
                    ClearHook();
                }
            }
        }

        protected virtual void ClearHook()
        {
        }

        private void SetImagesAt(int index, params Image[] images)
        {
            if (ParentControl != null && ParentControl.InvokeRequired)
                ParentControl.Invoke(new Action<int, Image[]>(SetImagesAt), index, images);
            else
            {
                Image imageToAdd = images.FirstOrDefault(c => c.Size == ImageSize) ?? images.First();
                // Replaces the slot in place, so indices of all other images stay unchanged.
                imageList.Images[index] = imageToAdd;
                SetImageAtHook(index, images);
            }
        }

        protected virtual void SetImageAtHook(int index, Image[] images)
        {
        }

        /// <summary>
        /// A key is matched against both the image key and the list key in the buffers; removing a
        /// slot shifts the indices of every later image.
        /// </summary>
        public void RemoveByKey(string key)
        {
            if (ParentControl != null && ParentControl.InvokeRequired)
                ParentControl.Invoke(new Action<string>(RemoveByKey), key);
            else
            {
                lock (imageList)
                {
                    imageList.Images.RemoveByKey(key);
                    bufferedImageKeys.RemoveAll(c => Equals(c.Item1, key) || Equals(c.Item2, key));
                    errorImageKeys.RemoveAll(c => Equals(c.Item1, key) || Equals(c.Item2, key));
                    RemoveByKeyHook(key);
                }
            }
        }

        protected virtual void RemoveByKeyHook(string key)
        {
        }

        /// <summary>
        /// Reading Handle forces the native list to be created; this is tried up to 20 times with 5
        /// ms pauses between tries, and the result says whether a handle now exists.
        /// </summary>
        public virtual bool CreateHandle()
        {
            int create = 0;
            do
            {
                IntPtr handle = imageList.Handle;
                if (create > 0)
                    Thread.Sleep(5);
            } while (!imageList.HandleCreated && ++create < 20);
            return imageList.HandleCreated;
        }

        /// <summary>
        /// Strips a trailing underscore plus two digits before appending each suffix, e.g.
        /// "folder_32" with a 16x16 size becomes "folder_16".
        /// </summary>
        protected string[] AdjustKeyToSizes(string imageKey)
        {
            if (Regex.IsMatch(imageKey, ".*_\\d\\d$"))
                imageKey = Regex.Replace(imageKey, "_\\d\\d$", string.Empty);
            return SuffixesToLoad.Select(c => imageKey + c).ToArray();
        }
    }
}
