/*
 * Models a named group header inside the icon list mode: it resolves its colours, icons and fonts
 * through its IconMode owner, reacts to mouse events for hover and group-wide selection, and draws
 * a background bar plus a "name (count)" label. Setting Name flags the group as stale; RaiseUpdate
 * then rebuilds DrawName, TextBounds and TextPosition, so it must run before TryDraw for the label
 * to appear. TotalBounds is assigned from outside by internal code, and TryDraw paints into it.
 * The static TextureBuffer is shared by every group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using LumosLIB.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.Icon_ {
    public class Group {
        #region private
        /// <summary>
        /// Shared across all Group instances; Texture looks entries up by matching Left against
        /// ImageHash and uses the first match.
        /// </summary>
        private static List<Pair<int, Texture2D>> TextureBuffer = new List<Pair<int, Texture2D>>();
        private int ImageHash = 0;
        private string name;
        private Vector2 TextPosition = Vector2.Zero;
        /// <summary>
        /// Set by the Name setter and cleared by RaiseUpdate, so a rename is only reflected in
        /// DrawName after the next RaiseUpdate call.
        /// </summary>
        protected bool needUpdate;
        #endregion
        #region Texture
        internal Texture2D Texture {
            get {
                // A hash of 0 falls back to the owner's SimpleTexture; a non-zero hash with no
                // buffer entry yields null, so callers must handle a missing texture.
                if (ImageHash == 0) return SimpleTexture;
                else {
                    Pair<int, Texture2D> texture = TextureBuffer.FirstOrDefault(p => p.Left == ImageHash);
                    if (texture != null) return texture.Right;
                    else return null;
                }
            }
        }
        #endregion
        #region TotalBounds
        public Rectangle TotalBounds { get; internal set; }
        #endregion
        #region TextBounds
        public Rectangle TextBounds { get; private set; }
        #endregion
        #region Name
        public string Name {
            get { return name; } 
            set { name = value; needUpdate = true; }
        }
        #endregion
        #region DrawName
        public string DrawName { get; private set; }
        #endregion
        #region BackColor
        protected Color backColor = Color.Transparent;
        public virtual Color BackColor {
            get { return backColor; }
        }
        #endregion
        #region SelectedBackColor
        protected Color selectedBackColor = Color.Transparent;
        public virtual Color SelectedBackColor {
            // Transparent serves as the "not set" marker, so an explicitly transparent selection
            // colour falls back to the owner's HighlightColor.
            get { return selectedBackColor == Color.Transparent ? Owner.HighlightColor : selectedBackColor; }
        }
        #endregion
        #region DrawBackColor
        internal virtual Color DrawBackColor {
            get {
                // Reads the isHovered field rather than IsHovered, so this ignores the
                // selection-rectangle check; a hovered group gets the selection colour at 30%
                // alpha.
                return isHovered ? Color.FromNonPremultiplied(new Vector4(SelectedBackColor.ToVector3(), 0.3F)) : BackColor;
            }
        }
        #endregion
        #region TextColor
        protected Color textColor = Color.Transparent;
        public virtual Color TextColor {
            // Transparent again means "inherit", here from the owner's GroupForeColor.
            get { return textColor == Color.Transparent ? Owner.GroupForeColor : textColor; }
        }
        #endregion
        #region Index
        public int Index {
            get { return Owner.Groups.IndexOf(this); }
        }
        #endregion
        #region Icons
        public virtual ReadOnlyCollection<Icon> Icons {
            get {
                // Builds a fresh snapshot on every call by scanning all owner icons, so callers
                // that use it repeatedly, like MouseClick and RaiseUpdate, each pay a full scan.
                return Owner.Icons.Where(i => i.Group.Equals(this)).ToList().AsReadOnly();
            }
        }
        #endregion
        #region Owner
        private IconMode owner;
        public IconMode Owner {
            get { return owner; }
            private set { owner = value; }
        }
        #endregion
        #region IsHovered
        private bool isHovered;
        public virtual bool IsHovered {
            // While a selection rectangle is being dragged, the group never reports itself as
            // hovered, whatever the stored flag says.
            get { return Owner.SelectionRectangle == Rectangle.Empty ? isHovered : false; }
            // Only writes on a change, and stores false instead of the requested value if a
            // selection rectangle is active.
            private set { if (isHovered != value) { isHovered = Owner.SelectionRectangle == Rectangle.Empty ? value : false; } }
        } 
        #endregion
        #region esyforward
        public ContentManager Content { get { return Owner.Owner.ContentManager; } }
        public SpriteBatch SpriteBatch { get { return Owner.Owner.SpriteBatch; } }
        public SpriteFont StandartFont { get { return Owner.Owner.StandartFont; } }
        public SpriteFont ScaleFont { get { return Owner.Owner.ScaleFont; } }
        public Texture2D SimpleTexture {
            get {
                return Owner.Owner.SimpleTexture;
            }
        }
        #endregion
        #region Constructor
        public Group(IconMode owner, string name) {
            Owner = owner;
            // Going through the Name setter sets needUpdate, so the first RaiseUpdate builds the
            // label even without force.
            Name = name;
        }
        #endregion
        #region Events
        #region MouseDown
        /// <summary>
        /// The bool results of these handlers report whether the event was consumed; the base
        /// versions mostly return false.
        /// </summary>
        internal virtual bool MouseDown(object sender, MouseEventArgs e) {
            return false;
        }
        #endregion
        #region MouseMove
        internal virtual bool MouseMove(object sender, MouseEventArgs e) {
            IsHovered = true;
            return false;
        }
        #endregion
        #region MouseUp
        internal virtual bool MouseUp(object sender, MouseEventArgs e) {
            return false;
        }
        #endregion
        #region MouseClick
        internal virtual bool MouseClick(object sender, MouseEventArgs e) {
            if (Owner.MultiSelect && e.Button == MouseButtons.Left) {
                // Selects every icon of this group and deselects all other owner icons, turning a
                // left click on the header into "select exactly this group".
                Icons.ForEach(i => i.Select(true, true), false);
                Owner.Icons.Except(Icons).ForEach(i => i.Unselect(true, true), false);

                return true;
            } else return false;
        }
        #endregion
        #region MouseDoubleClick
        internal virtual bool MouseDoubleClick(object sender, MouseEventArgs e) {
            // A double click is handled exactly like a single click.
            if (MouseClick(sender, e)) return true;
            return false;
        }
        #endregion
        #region MouseWheel
        internal virtual bool MouseWheel(object sender, MouseEventArgs e) {
            return false;
        }
        #endregion
        #region MouseHover
        internal virtual bool MouseHover(object sender, EventArgs e) {
            // Returns the assigned value, which is true unless a selection rectangle is active, so
            // hover reports as handled in the usual case.
            return IsHovered = true;
        }
        #endregion
        #region MouseLeave
        internal virtual bool MouseLeave(object sender, EventArgs e) {
            // Always returns false after clearing the hover flag.
            return IsHovered = false;
        }
        #endregion
        #endregion
        #region Dispose
        public bool IsDisposed { get; private set; }
        public virtual void Dispose() {
            if (IsDisposed) return;
            // Only records the disposed state; calling it again returns early.
            IsDisposed = true;
        }
        #endregion
        internal void RaiseUpdate(bool force = false) {
            if (!needUpdate && !force) return;
            needUpdate = false;
            // For a group named "Photos" holding 3 icons the label becomes "Photos (3)".
            string name = string.Format("{0} ({1})", Name, Icons.Count);
            Vector2 size = ScaleFont.MeasureString(name);
            DrawName = name;
            // The label is pinned 5 pixels from the left at the top edge of TotalBounds, so
            // RaiseUpdate must be forced after TotalBounds moves.
            TextBounds = new Rectangle(5, TotalBounds.Top, (int)size.X, (int)size.Y);
            TextPosition = new Vector2(TextBounds.Left, TextBounds.Top);
        }
        public static string WrapText(SpriteFont font, string text, float maxLineWidth, float maxHeight) {
            string[] words = text.Split(' ');

            StringBuilder sb = new StringBuilder();

            float lineWidth = 0f;

            float spaceWidth = font.MeasureString(" ").X;

            foreach (string word in words) {
                Vector2 size = font.MeasureString(word);
                // Each word is padded by 8 so the fit test leaves a margin; with maxLineWidth 100
                // a word measuring 40 counts as 48, fits on an empty line, and lineWidth becomes
                // 48 plus one space width.
                size.X += 8;
                if (word.Contains("\r")) {
                    lineWidth = 0;
                    // A word containing a carriage return restarts the width count and inserts a
                    // blank-ish separator before the word is placed.
                    sb.Append("\r \r");
                }
                if (lineWidth + size.X < maxLineWidth) {
                    sb.Append(word + " ");
                    lineWidth += size.X + spaceWidth;
                } else {
                    float fullHeight = font.MeasureString(sb).Y;
                    if (fullHeight + size.Y > maxHeight)
                        return sb.ToString().Trim().TrimEnd('.') + "...";
                    if (size.X > maxLineWidth) {
                        if (sb.Length == 0 || sb.ToString() == " ") {
                            // A word wider than a whole line is split in half with a space and
                            // wrapped recursively using only the height still left.
                            sb.Append(WrapText(font, word.Insert(word.Length / 2, " ") + " ", maxLineWidth, maxHeight - fullHeight));
                        } else {
                            sb.Append("\n" + WrapText(font, word.Insert(word.Length / 2, " ") + " ", maxLineWidth, maxHeight - fullHeight));
                        }
                        string lastLine = sb.ToString();
                        // After the recursive insert the running width is measured again from the
                        // text after the last newline, so later words continue that line.
                        lineWidth = font.MeasureString(lastLine.Substring(lastLine.LastIndexOf('\n') + 1)).X;
                    } else {
                        sb.Append("\n" + word + " ");
                        lineWidth = size.X + spaceWidth;
                    }
                }
            }
            return sb.ToString();
        }
        internal bool TryDraw(Matrix transformMatrix) {
            try {
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transformMatrix);
                // Background and label use separate batches because the label needs PointClamp
                // sampling while the bar uses the default sampler.
                SpriteBatch.Draw(SimpleTexture, TotalBounds, DrawBackColor);
                SpriteBatch.End();
                if (!string.IsNullOrWhiteSpace(DrawName)) {
                    SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, transformMatrix);
                    SpriteBatch.DrawString(ScaleFont, DrawName, TextPosition, TextColor);
                    SpriteBatch.End();
                }
                // Called after both batches have ended, so an override must begin and end its own
                // SpriteBatch.
                Draw(transformMatrix);
            } catch (Exception ex) {
                Owner.Log.Error(ex.Message, ex);
                // Tries to close a batch left open by the failure; if none was open, the exception
                // from End is swallowed and false reports the failed draw.
                try { SpriteBatch.End(); } catch { }

                return false;
            }
            return true;
        }
        protected virtual void Draw(Matrix transformMatrix) { }
    }
}
