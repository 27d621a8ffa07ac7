/*
 * Shows a cell with a caption and an image path, both taken from the draw values, and swaps the
 * drawn texture when the path changes. Update compares the path before and after the base update
 * and loads the image through the shared TextureManager. When only the empty texture comes back,
 * it registers the file first.
 */
using System;
using LumosLIB.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class GoboWrapper : CellValueWrapper {
        /// <summary>
        /// Null when no image is set, in which case the base texture is drawn.
        /// </summary>
        private Texture2D texture;

        public string Caption {
            get {
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return string.Empty;
                return (string)DrawValues[0];
            }
        }

        public string ImageFile {
            get {
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return string.Empty;
                // The path is the second draw value; the caption is the first.
                return (string)DrawValues[1];
            }
        }

        protected override Texture2D Texture {
            get {
                if (texture == null) return base.Texture;
                return texture;
            }
        }

        public GoboWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }

        internal override void Update(bool force = false) {
            // Read before base.Update so that a path change made by the base update is noticed.
            string oldImageFile = ImageFile;
            base.Update(force);
            try {
                if (oldImageFile != ImageFile) {
                    if (string.IsNullOrWhiteSpace(ImageFile)) texture = null;
                    else {
                        texture = TextureManager.getInstance().GetTexture(GraphicsDevice, ImageFile);
                        // Texture now returns the new texture; a match with the manager's empty
                        // texture means the file was not loaded yet, so it is added and fetched
                        // again.
                        if (Texture == TextureManager.getInstance().GetEmpty(GraphicsDevice)) {
                            TextureManager.getInstance().AddTexture(GraphicsDevice, ImageFile);
                            texture = TextureManager.getInstance().GetTexture(GraphicsDevice, ImageFile);
                        }
                    }
                }
            } catch (Exception e) {
                // Loading errors are logged rather than thrown, leaving whatever texture was last
                // assigned.
                Owner.Owner.Log.Error(e.Message, e);
            }
        }

        private static Func<object, string> stringDelegate = ((o) => {
            return o.ToString();
        });

        private static Func<object, object[]> valueDelegate = ((o) => {
            return null;
        });
    }
}
