/*
 * Holds one entry of the icon list mode: its name, group, image key, tooltip and selection state,
 * and draws it. All layout rectangles are relative to the icon's own origin, and TotalBounds
 * places the icon, so every draw offsets by it. Any visible change (bounds, text layout,
 * selection, hover, image size) asks the owning control to repaint the icon's area through
 * InvalidateTransform. Name and tooltip are measured with ScaleFont, and the name is wrapped to
 * fit under the image. TryDraw paints background, image, text highlight and text in separate
 * sprite batches, then the subclass Draw.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.ListView.Mode.Icon_ {
	public class Icon {

		internal Texture2D Texture {
			get {
				// The texture is looked up by ImageKey every time it is read.
				return TextureManager.getInstance().GetTexture(this.GraphicsDevice, ImageKey);
			}
		}
		private string ImageKey = null;

		private Rectangle totalBounds;

		public Rectangle TotalBounds {
			get {
				return totalBounds;
			}
			internal set {
				// Only a real change repaints, and the area repainted is that of the new bounds.
				if (totalBounds != value) {
					totalBounds = value;
					Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(totalBounds));
				}
			}
		}
		public Rectangle IconBounds {
			get;
			internal set;
		}
		private Rectangle textBounds;
		public Rectangle TextBounds {
			get {
				return textBounds;
			}
			internal set {
				// calculateTextBounds assigns TextBounds again, but on that pass it computes the
				// same rectangle, so the inequality check ends the recursion.
				if (textBounds != value) {
					textBounds = value;
					calculateTextBounds();
				}
			}
		}
		public Rectangle ToolTipBounds {
			get;
			internal set;
		}

		public Rectangle CalculatedTextBounds {
			get;
			private set;
		}

		public string Key {
			get;
			private set;
		}

		private string name;

		public string Name {
			get {
				return name;
			}
			set {
				// Text is laid out again only when the name changes; the field starts null, so the
				// constructor's default "" still triggers a layout.
				if (!string.Equals(name, value)) {
					name = value;
					calculateTextBounds();
				}
			}
		}
		public string DrawName {
			get;
			private set;
		}
		private Vector2 TextPosition = Vector2.Zero;
		private bool textNeedUpdate = true;
		private Group group;
		public Group Group {
			get {
				return group;
			}
			private set {
				group = value;
				// needUpdate makes the next RaiseUpdate measure the tooltip again.
				needUpdate = true;
			}
		}

		public object Tag {
			get;
			set;
		}
		private string toolTipText;
		public string ToolTipText {
			get {
				return toolTipText;
			}
			set {
				toolTipText = value;
				needUpdate = true;
			}
		}
		protected bool needUpdate;
		protected Color backColor = Color.Transparent;
		public virtual Color BackColor {
			get {
				// Transparent means "not set" and falls back to the owner's colour; the two
				// colours below follow the same rule.
				if (backColor == Color.Transparent)
					return Owner.IconColor;
				else
					return backColor;
			}
			set {
				backColor = value;
			}
		}
		private Vector2 measureTextSize;
		protected Color selectedBackColor = Color.Transparent;
		public virtual Color SelectedBackColor {
			get {
				if (selectedBackColor == Color.Transparent)
					return Owner.IconSelectedColor;
				else
					return selectedBackColor;
			}
			set {
				selectedBackColor = value;
			}
		}
		internal virtual Color DrawBackColor {
			get {
				return IsSelected ? SelectedBackColor : BackColor;
			}
		}
		protected Color selectedTextColor = Color.Transparent;
		public virtual Color SelectedTextColor {
			get {
				if (selectedTextColor == Color.Transparent)
					return Owner.HighlightColor;
				else
					return selectedTextColor;
			}
			set {
				selectedTextColor = value;
			}
		}
		internal virtual Color DrawSelectedTextColor {
			get {
				// A selected icon gets the full selected-text colour, a hovered one the same
				// colour at 30% alpha, and any other icon nothing.
				return IsSelected ? SelectedTextColor : IsHovered ? Color.FromNonPremultiplied(new Vector4(SelectedTextColor.ToVector3(), 0.3f)) : Color.Transparent;
			}
		}

		public int RowIndex {
			get {
				// Row-major order: with 3 columns, index 7 is row 2, column 1.
				if (Owner == null)
					return 0;
				else
					return Index / Owner.Columns;
			}
		}
		public int ColumnIndex {
			get {
				if (Owner == null)
					return 0;
				else
					return Index % Owner.Columns;
			}
		}
		public int Index {
			get {
				// A linear search of the owner's list on each read.
				return Owner.Icons.IndexOf(this);
			}
		}

		private IconMode owner;

		public IconMode Owner {
			get {
				return owner;
			}
			private set {
				owner = value;
			}
		}

		private bool isSelected;
		public virtual bool IsSelected {
			get {
				return isSelected;
			}
			private set {
				if (!(isSelected == value)) {
					isSelected = value;
					Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(totalBounds));
				}
			}
		}
		private bool isHovered;
		public virtual bool IsHovered {
			get {
				// While a selection rectangle exists no icon counts as hovered, and the setter
				// then stores false.
				return Owner.SelectionRectangle == Rectangle.Empty ? isHovered : false;
			}
			private set {
				if (!(isHovered == value)) {
					isHovered = Owner.SelectionRectangle == Rectangle.Empty ? value : false;
					Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(totalBounds));
				}
			}
		}
		public GraphicsDevice GraphicsDevice {
			get {
				return Owner.Owner.GraphicsDevice;
			}
		}
		public ContentManager Content {
			get {
				return Owner.Owner.ContentManager;
			}
		}
		public SpriteBatch SpriteBatch {
			get {
				return Owner.Owner.SpriteBatch;
			}
		}
		public SpriteFont StandartFont {
			get {
				return Owner.Owner.StandartFont;
			}
		}
		public SpriteFont ScaleFont {
			get {
				return Owner.Owner.ScaleFont;
			}
		}
		public Texture2D SimpleTexture {
			get {
				return Owner.Owner.SimpleTexture;
			}
		}

		public Icon(IconMode owner, string name = "", string group = "", string key = "") {
			// Owner is set first because the group lookup, AddIcon and the text layout triggered
			// by Name all read it.
			Owner = owner;
			// Gruppenfilter
			Group n = Owner.Groups.FirstOrDefault(g => String.Equals(g.Name, group));
			// Falls noch nicht vorhanden, ray muss sie erstellt werden
			if (n == null) {
				n = new Group(Owner, group);
			}
			// Gruppe zuweisen
			this.Group = n;
			// Icon am Owner registrieren
			Owner.AddIcon(this);
			// Namen setzen
			Name = name;
			// Bild schlüssel setzen
			Key = ImageKey = key;
			// Update ausloesen
			Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(TotalBounds));
		}

		public void SetImage(string key, System.Drawing.Bitmap image = null) {
			ImageKey = key;
			// Without a bitmap only the key changes.
			if (image != null)
				TextureManager.getInstance().AddTexture(GraphicsDevice, key, image);
			var oldIconBounds = IconBounds;
			// The image area is placed from the owner's paddings relative to the icon's origin,
			// and repainted only if it moved or resized.
			IconBounds = new Rectangle(Owner.IconPaddingSides, Owner.IconPaddingTop, Owner.IconWidth, Owner.IconHeight);
			if (oldIconBounds != IconBounds)
				Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(TotalBounds));
		}

		internal virtual bool MouseDown(object sender, MouseEventArgs e) {
			return false;
		}

		internal virtual bool MouseMove(object sender, MouseEventArgs e) {
			// Hover is set on every move; the setter ignores repeats.
			IsHovered = true;
			return false;
		}

		internal virtual bool MouseUp(object sender, MouseEventArgs e) {
			return false;
		}

		internal virtual bool MouseClick(object sender, MouseEventArgs e) {
			return false;
		}

		internal virtual bool MouseDoubleClick(object sender, MouseEventArgs e) {
			// A double click is handled as a click unless a subclass overrides this.
			if (MouseClick(sender, e))
				return true;
			return false;
		}

		internal virtual bool MouseWheel(object sender, MouseEventArgs e) {
			return false;
		}

		internal virtual bool MouseHover(object sender, EventArgs e) {
			// An assignment's value is the value assigned, so hover returns true and leave returns
			// false.
			return IsHovered = true;
		}
		internal virtual bool MouseLeave(object sender, EventArgs e) {
			return IsHovered = false;
		}

		public void Select(bool update = true, bool raiseEvent = true) {
			// The event fires only on an actual change, and only when raiseEvent is set; Unselect
			// follows the same rule.
			if (IsSelected)
				return;
			IsSelected = true;
			if (raiseEvent)
				Owner.RaiseSelectedIconChanged();
		}

		public void Unselect(bool update = true, bool raiseEvent = true) {
			if (!IsSelected)
				return;
			IsSelected = false;
			if (raiseEvent)
				Owner.RaiseSelectedIconChanged();
		}

		public bool IsDisposed {
			get;
			private set;
		}

		public virtual void Dispose() {
			if (IsDisposed)
				return;
			// Only marks the icon; nothing is released here.
			IsDisposed = true;
		}

		private void calculateTextBounds() {
			// The text area lies below the image. With IconWidth 48, IconPaddingSides 8 and
			// IconPaddingText 2 it starts at x 2 and is 48 + 16 - 4 = 60 wide.
			TextBounds = new Rectangle(Owner.IconPaddingText, Owner.IconPaddingSides + Owner.IconHeight + Owner.IconPaddingText,
			                           Owner.IconWidth + Owner.IconPaddingSides * 2 - Owner.IconPaddingText * 2, Owner.IconPaddingBottom - Owner.IconPaddingText * 2);
			if (ScaleFont == null)
				return;
			// The ASCII round trip turns each non-ASCII character into '?'; Trim drops line breaks
			// and spaces that wrapping leaves at either end.
			string textToDraw = WrapText(ScaleFont, Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(Name)), TextBounds.Width, TextBounds.Height)?.Trim() ?? string.Empty;
			measureTextSize = ScaleFont?.MeasureString(textToDraw) ?? Vector2.Zero;
			var changed = false;
			if (DrawName != textToDraw) {
				DrawName = textToDraw;
				changed = true;
			}
			// The width is clamped so centring never starts left of the text area: with width 60
			// and text 40 wide, X is Left + 30 - 20 = Left + 10.
			measureTextSize.X = Math.Min(measureTextSize.X, TextBounds.Width);
			var newTextPosition = new Vector2(TextBounds.Left + TextBounds.Width / 2 - measureTextSize.X / 2, TextBounds.Top);
			if (!newTextPosition.Equals(TextPosition)) {
				TextPosition = newTextPosition;
				changed = true;
			}
			// The area behind the drawn text, which TryDraw fills with the highlight colour.
			var boundsToCalculatedBounds = new Rectangle((int)TextPosition.X, (int)TextPosition.Y, (int)measureTextSize.X, (int)measureTextSize.Y);
			if (!boundsToCalculatedBounds.Equals(CalculatedTextBounds)) {
				CalculatedTextBounds = boundsToCalculatedBounds;
				changed = true;
			}
			// One repaint covers any mix of changes.
			if (changed)
				Owner?.Owner?.InvalidateTransform(LumosLIB.XNA.XNATools.ToRectangle(TotalBounds));
		}

		internal void RaiseUpdate(bool force = false) {
			if (!needUpdate && !force)
				return;
			needUpdate = false;
			if (string.IsNullOrWhiteSpace(ToolTipText))
				ToolTipBounds = Rectangle.Empty;
			else {
				var s = ScaleFont.MeasureString(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(ToolTipText)));
				// Only the size is kept, at the origin; DrawToolTip moves it to the given
				// location.
				ToolTipBounds = new Rectangle(0, 0, (int)s.X, (int)s.Y);
			}
		}

		public static string WrapText(SpriteFont font, string text, float maxLineWidth, float maxHeight) {
			if (font == null)
				return text;
			string sbLine = string.Empty;
			string wrappedText = string.Empty;
			foreach (char character in text) {
				// Breaks before the character that would make the line's measured size vector
				// longer than maxLineWidth, and that character starts the new line, so words are
				// split anywhere. If the first character is already too wide, the result starts
				// with a line break.
				if (font.MeasureString(sbLine + character).Length() > maxLineWidth) {
					wrappedText = wrappedText + sbLine + '\n';
					sbLine = string.Empty;
				}
				sbLine += character;
			}
			return wrappedText + sbLine;
		}

		internal bool TryDraw(Matrix transformMatrix) {
			try {
				// Bild hintergund
				Rectangle backgroundBounds = IconBounds;
				// IconBounds is relative, so it is offset into world coordinates, and
				// transformMatrix then maps it to the screen.
				backgroundBounds.Offset(TotalBounds.X, TotalBounds.Y);
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transformMatrix);
				SpriteBatch.Draw(SimpleTexture, backgroundBounds, DrawBackColor);
				SpriteBatch.End();
				// The image is drawn untinted with point sampling over the tinted background.
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, transformMatrix);
				SpriteBatch.Draw(Texture, backgroundBounds, Color.White);
				SpriteBatch.End();
				if (!string.IsNullOrWhiteSpace(DrawName)) {
					{
						// Text hintergrund
						Rectangle textBackgroundBounds = CalculatedTextBounds;
						textBackgroundBounds.Offset(TotalBounds.X, TotalBounds.Y);
						// The highlight is drawn under the text in the same batch.
						SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, transformMatrix);
						SpriteBatch.Draw(SimpleTexture, textBackgroundBounds, DrawSelectedTextColor);
						SpriteBatch.DrawString(ScaleFont, DrawName, TextPosition + new Vector2(TotalBounds.X, TotalBounds.Y), Owner.ForeColor);
						SpriteBatch.End();
					}
				}
				// The subclass draws last, over everything above.
				Draw(transformMatrix);
			} catch (Exception e) {
				Owner.Log.Error(e.Message, e);
				// A Begin may still be open after the exception, and End closes it; the error End
				// throws when none is open is ignored.
				try {
					SpriteBatch.End();
				} catch {
				}
				return false;
			}
			return true;
		}

		protected virtual void Draw(Matrix transformMatrix) {
		}

		internal virtual void DrawToolTip(Point location, Matrix transformMatrix) {
			if (string.IsNullOrWhiteSpace(ToolTipText))
				return;
			Rectangle background = ToolTipBounds;
			background.Offset(location);
			{
				// Hintergrund
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.Identity);
				// The background is the owner's back colour at 75% alpha.
				SpriteBatch.Draw(SimpleTexture, background, Color.FromNonPremultiplied(new Vector4(Owner.BackColor.ToVector3(), 0.75f)));
				SpriteBatch.End();
			}
			{
				// Text
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null, null, Matrix.Identity);
				// An additive pass of ToolTipColor brightens the same area before the text is
				// drawn.
				SpriteBatch.Draw(SimpleTexture, background, Owner.ToolTipColor);
				SpriteBatch.DrawString(ScaleFont, Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(ToolTipText)), new Vector2(location.X, location.Y), Owner.ForeColor);
				SpriteBatch.End();
			}
		}
	}
}
