/*
 * Lists pictures as 64x64 icons and lets the user pick one, pick "No Picture", or import files.
 * LoadImages merges the local and the kernel resource lists by name, loads each picture's bytes
 * and fills the image list and list view together; Import saves files through the local resource
 * manager, reloads and selects the last file. The caller sets the options, shows the form and then
 * reads ClearPictureSelected, SelectedImages and ImageLayout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Resource;
using LumosControls.Controls;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Resource;
using I18n = LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Various
{
    /// <summary>
    /// Picks a picture of one resource kind (or, without a kind, of any picture kind): the
    /// pictures are shown as icons; Import adds picture files as resources. Optionally the layout of the picture can be chosen (LayoutVisible) and
    /// "No picture" can be chosen (ClearPicturePossible, then ClearPictureSelected).
    /// </summary>
    public class PictureSelector : LumosForm
    {
        /// <summary>The picture kinds searched when no kind is given.</summary>
        private static readonly EResourceDataType[] PICTURE_TYPES = { EResourceDataType.IMAGE, EResourceDataType.ICON, EResourceDataType.CUSTOMICON, EResourceDataType.GUIIMAGEDEFINITION };

        private readonly EResourceDataType? pictureType;
        private readonly ListView lvImages;
        private readonly ImageList images;
        private readonly ComboBox cbLayout;
        private readonly Label lLayout;
        private readonly LumosButton bImport;
        private readonly LumosButton bClear;
        private readonly LumosButton bOK;
        private readonly LumosButton bCancel;
        private readonly List<PictureSelectorImage> allImages = new List<PictureSelectorImage>();

        /// <param name="pictureType">the kind of pictures; null for all picture kinds (imports go to IMAGE)</param>
        public PictureSelector(EResourceDataType? pictureType)
        {
            this.pictureType = pictureType;

            // Every picture is scaled to 64x64 in the image list, whatever its real size.
            images = new ImageList { ImageSize = new Size(64, 64), ColorDepth = ColorDepth.Depth32Bit };
            lvImages = new ListView { Dock = DockStyle.Fill, View = View.LargeIcon, LargeImageList = images, MultiSelect = false, HideSelection = false };
            // A double-click confirms only when exactly one item is selected.
            lvImages.DoubleClick += (s, e) => { if (lvImages.SelectedItems.Count == 1) { DialogResult = DialogResult.OK; Close(); } };

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            bCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            bOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75 };
            bClear = new LumosButton { Width = 90, Visible = false };
            bImport = new LumosButton { Width = 90 };
            cbLayout = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100, Visible = false };
            // All ImageLayout values are offered; None is preselected.
            cbLayout.Items.AddRange(Enum.GetValues(typeof(ImageLayout)).Cast<object>().ToArray());
            cbLayout.SelectedItem = ImageLayout.None;
            lLayout = new Label { AutoSize = true, Visible = false, Padding = new Padding(0, 6, 0, 0) };
            // "No Picture" closes with OK as well, so callers must check ClearPictureSelected
            // before SelectedImages.
            bClear.Click += (s, e) => { ClearPictureSelected = true; DialogResult = DialogResult.OK; Close(); };
            bImport.Click += (s, e) => Import();
            bottom.Controls.AddRange(new Control[] { bCancel, bOK, bClear, bImport, cbLayout, lLayout });

            Controls.Add(lvImages);
            Controls.Add(bottom);
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(640, 440);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = I18n.T._("Select Picture");
            bOK.Text = I18n.T._("OK");
            bCancel.Text = I18n.T._("Cancel");
            bClear.Text = I18n.T._("No Picture");
            bImport.Text = I18n.T._("Import...");
            lLayout.Text = I18n.T._("Layout");

            // The list is filled before the form is shown, so SetSelectedID can be called right
            // after construction.
            LoadImages();
        }

        /// <summary>Shows the choice of the picture layout.</summary>
        public bool LayoutVisible
        {
            get { return cbLayout.Visible; }
            set { cbLayout.Visible = lLayout.Visible = value; }
        }

        /// <summary>Offers "No Picture".</summary>
        public bool ClearPicturePossible
        {
            get { return bClear.Visible; }
            set { bClear.Visible = value; }
        }

        /// <summary>"No Picture" was chosen.</summary>
        public bool ClearPictureSelected { get; private set; }

        public ImageLayout ImageLayout
        {
            // Without a valid selection the layout falls back to None.
            get { return cbLayout.SelectedItem is ImageLayout ? (ImageLayout)cbLayout.SelectedItem : ImageLayout.None; }
            set { cbLayout.SelectedItem = value; }
        }

        /// <summary>The selected pictures.</summary>
        public IEnumerable<PictureSelectorImage> SelectedImages
        {
            // The selection is copied into a list at once; each item's Tag carries its
            // PictureSelectorImage.
            get { return lvImages.SelectedItems.Cast<ListViewItem>().Select(i => (PictureSelectorImage)i.Tag).ToList(); }
        }

        /// <summary>Selects the picture with the ID (resource name), if there is one.</summary>
        public void SetSelectedID(string id)
        {
            foreach (ListViewItem item in lvImages.Items)
            {
                // Every item is set, so an earlier selection is cleared and a null id leaves
                // nothing selected.
                item.Selected = id != null && ((PictureSelectorImage)item.Tag).ID == id;
                if (item.Selected)
                    item.EnsureVisible();
            }
        }

        private void LoadImages()
        {
            // All three lists are cleared so a reload after an import does not duplicate entries.
            allImages.Clear();
            lvImages.Items.Clear();
            images.Images.Clear();
            try
            {
                IGUIResourceManager rm = ResourceManager.getInstance();
                // The pictures kept by the kernel (imports are saved there) are listed besides the local ones.
                var kernel = (IResourceManager)ConnectionManager.getInstance().GuiSession.getLookupCommand("/ResourceManager").execute();
                // For each kind the local resources come before the kernel ones; grouping by name
                // and taking the last entry lets a kernel entry win over a local one, and a later
                // kind in PICTURE_TYPES over an earlier one. Example: "logo.png" local as IMAGE
                // and in the kernel as ICON is listed once, as ICON.
                var metas = (pictureType.HasValue ? new[] { pictureType.Value } : PICTURE_TYPES)
                    .SelectMany(t => rm.allResources(t).Concat(kernel.allResources(t)).Select(m => new KeyValuePair<EResourceDataType, LumosDataMetadata>(t, m)))
                    .GroupBy(p => p.Value.Name).Select(g => g.Last())
                    .OrderBy(p => p.Value.Name);
                foreach (var pair in metas)
                {
                    LumosDataMetadata meta = pair.Value;
                    Image image = null;
                    try
                    {
                        // The bytes are read from the local resource manager with the kind kept
                        // above; empty or unreadable data leaves the image null but the entry is
                        // still listed.
                        byte[] data = rm.loadResource(pair.Key, meta.Name);
                        if (data != null && data.Length > 0)
                            image = Image.FromStream(new MemoryStream(data));
                    }
                    catch (Exception ex)
                    {
                        log.Debug("Picture {0} not readable: {1}", meta.Name, ex.Message);
                    }
                    // The shown name drops the extension; the ID stays the full resource name.
                    var picture = new PictureSelectorImage(meta.Name, Path.GetFileNameWithoutExtension(meta.Name), image);
                    allImages.Add(picture);
                    // The image key is the resource name and the item refers to it by that key; a
                    // missing picture gets a blank bitmap.
                    images.Images.Add(meta.Name, image ?? new Bitmap(64, 64));
                    lvImages.Items.Add(new ListViewItem(picture.Name, meta.Name) { Tag = picture });
                }
            }
            catch (Exception ex)
            {
                // A failure while listing keeps whatever entries were added before it.
                log.Warn("Unable to list the pictures: {0}", ex.Message);
            }
        }

        private void Import()
        {
            using (var dlg = new OpenFileDialog { Multiselect = true, Filter = I18n.T._("Pictures") + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif|" + I18n.T._("All files") + "|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                string last = null;
                foreach (string file in dlg.FileNames)
                {
                    try
                    {
                        byte[] data = File.ReadAllBytes(file);
                        // Decoding the bytes checks that the file is a picture; one that is not
                        // throws and is reported instead of being saved.
                        using (Image.FromStream(new MemoryStream(data))) { }
                        last = Path.GetFileName(file);
                        // Without a kind, imports are saved as IMAGE under the file name.
                        ResourceManager.getInstance().saveResource(pictureType ?? EResourceDataType.IMAGE, last, data);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, I18n.T._("Unable to import {0}: {1}", file, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                // The reload shows the new pictures, then the last file tried is selected.
                LoadImages();
                SetSelectedID(last);
            }
        }
    }
}
