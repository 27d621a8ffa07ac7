/*
 * Lists the audio resources of one kind with their change time and lets the user pick one or
 * import files. LoadSounds fills the list from the local resource manager sorted by name; Import
 * saves each chosen file under its file name, reloads and selects the last one. SelectedSounds is
 * read after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Resource;
using LumosControls.Controls;
using org.symefen.lumos.Kernel.Resource;
using I18n = LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Various
{
    /// <summary>
    /// Picks a sound (audio resource of one kind) from a list; Import adds audio files as
    /// resources.
    /// </summary>
    public class SoundSelector : LumosForm
    {
        /// <summary>
        /// One blank 16x16 image is shared by every sound entry.
        /// </summary>
        private static readonly Image SOUND_ICON = new Bitmap(16, 16);

        private readonly EResourceDataType soundType;
        private readonly ListView lvSounds;
        private readonly LumosButton bImport;
        private readonly LumosButton bOK;
        private readonly LumosButton bCancel;

        public SoundSelector(EResourceDataType soundType)
        {
            this.soundType = soundType;

            lvSounds = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            lvSounds.Columns.Add(I18n.T._("Name"), 300);
            lvSounds.Columns.Add(I18n.T._("Changed"), 140);
            // A double-click confirms only when exactly one item is selected.
            lvSounds.DoubleClick += (s, e) => { if (lvSounds.SelectedItems.Count == 1) { DialogResult = DialogResult.OK; Close(); } };

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            bCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            bOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75 };
            bImport = new LumosButton { Width = 90 };
            bImport.Click += (s, e) => Import();
            bottom.Controls.AddRange(new Control[] { bCancel, bOK, bImport });

            Controls.Add(lvSounds);
            Controls.Add(bottom);
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(480, 360);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = I18n.T._("Select Sound");
            bOK.Text = I18n.T._("OK");
            bCancel.Text = I18n.T._("Cancel");
            bImport.Text = I18n.T._("Import...");

            LoadSounds();
        }

        /// <summary>The selected sounds.</summary>
        public IEnumerable<SoundSelectorSound> SelectedSounds
        {
            get { return lvSounds.SelectedItems.Cast<ListViewItem>().Select(i => (SoundSelectorSound)i.Tag).ToList(); }
        }

        /// <summary>Selects the sound with the ID (resource name), if there is one.</summary>
        public void SetSelectedID(string id)
        {
            foreach (ListViewItem item in lvSounds.Items)
            {
                item.Selected = id != null && ((SoundSelectorSound)item.Tag).ID == id;
                if (item.Selected)
                    item.EnsureVisible();
            }
        }

        private void LoadSounds()
        {
            // The list is cleared first so a reload after an import does not duplicate entries.
            lvSounds.Items.Clear();
            try
            {
                foreach (LumosDataMetadata meta in ResourceManager.getInstance().allResources(soundType).OrderBy(m => m.Name))
                {
                    // A change date of DateTime.MinValue shows as empty; any other is formatted as
                    // the culture's short date and time ("g").
                    string changed = meta.ChangeDate == DateTime.MinValue ? string.Empty : meta.ChangeDate.ToString("g");
                    var sound = new SoundSelectorSound(meta.Name, Path.GetFileNameWithoutExtension(meta.Name), SOUND_ICON, changed);
                    lvSounds.Items.Add(new ListViewItem(new[] { sound.Name, changed }) { Tag = sound });
                }
            }
            catch (Exception ex)
            {
                log.Warn("Unable to list the sounds: {0}", ex.Message);
            }
        }

        private void Import()
        {
            using (var dlg = new OpenFileDialog { Multiselect = true, Filter = I18n.T._("Audio files") + "|*.wav;*.mp3;*.ogg;*.aiff;*.flac|" + I18n.T._("All files") + "|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                string last = null;
                foreach (string file in dlg.FileNames)
                {
                    try
                    {
                        // The content of the file is not checked; it is saved with the selector's
                        // kind under its file name.
                        last = Path.GetFileName(file);
                        ResourceManager.getInstance().saveResource(soundType, last, File.ReadAllBytes(file));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, I18n.T._("Unable to import {0}: {1}", file, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                LoadSounds();
                // The reload lists the new files, then the last one tried is selected, when
                // present.
                SetSelectedID(last);
            }
        }
    }
}
