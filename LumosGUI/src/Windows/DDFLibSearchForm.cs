/*
 * A dialog that searches the online DDF library through DDFClient and saves the DDF files of the
 * chosen devices as DDF resources. Search fetches the complete device list on its first successful
 * run and keeps it in allDevices, and every later search filters that cached list locally.
 * Download asks the library for the DDFs of each selected device and skips any whose file name is
 * already in knownFiles. It saves the rest through ResourceManager and adds each saved name to
 * knownFiles, so a second download in the same dialog skips them. The caller can read DownloadDone
 * and SearchText.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DDFAPIClient;
using DDFAPIClient.jsonModels;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Resource;
using LumosControls.Controls;
using LumosLIB.Kernel;
using LumosLIB.Tools.I18n;
using LumosLIB.Kernel.Devices;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// Searches the online DDF library for devices (by vendor or name) and downloads the DDFs of
    /// the selected device into the DDF resources. DDFs that are already there are marked.
    /// </summary>
    public class DDFLibSearchForm : LumosForm
    {
        /// <summary>
        /// This holds bare file names, not paths, compared without regard to case, so "Spot.xml"
        /// and "spot.XML" count as the same file.
        /// </summary>
        private readonly HashSet<string> knownFiles;
        private readonly TextBox tbSearch;
        private readonly LumosButton bSearch;
        private readonly ListView lvDevices;
        private readonly Label lStatus;
        private readonly LumosButton bDownload;
        private readonly LumosButton bClose;
        /// <summary>
        /// This stays null until a fetch succeeds, so a failed fetch is tried again on the next
        /// search.
        /// </summary>
        private List<Device> allDevices;

        public DDFLibSearchForm(IEnumerable<DeviceMetadata> deviceMetadatas, string searchText)
        {
            // A null metadata list gives an empty set, and a null XmlFile becomes an empty name
            // instead of throwing.
            knownFiles = new HashSet<string>((deviceMetadatas ?? Enumerable.Empty<DeviceMetadata>()).Select(m => Path.GetFileName(m.XmlFile ?? string.Empty)), StringComparer.OrdinalIgnoreCase);

            tbSearch = new TextBox { Dock = DockStyle.Fill, Text = searchText ?? string.Empty };
            bSearch = new LumosButton { Dock = DockStyle.Right, Width = 80 };
            var top = new Panel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(3) };
            top.Controls.Add(tbSearch);
            top.Controls.Add(bSearch);
            lvDevices = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = true, HideSelection = false };
            lvDevices.Columns.Add(T._("Vendor"), 160);
            lvDevices.Columns.Add(T._("Device"), 220);
            lvDevices.Columns.Add(T._("DDFs"), 60);
            lStatus = new Label { Dock = DockStyle.Bottom, Height = 22 };
            bDownload = new LumosButton { Width = 100 };
            bClose = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { bClose, bDownload });
            // WinForms docks the controls from the last one added to the first, so the list, added
            // first, fills whatever space the search bar, status label and buttons leave.
            Controls.Add(lvDevices);
            Controls.Add(top);
            Controls.Add(lStatus);
            Controls.Add(buttons);
            // Enter in the search box runs a search, not a download.
            AcceptButton = bSearch;
            CancelButton = bClose;
            ClientSize = new Size(520, 440);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = T._("DDF Library");
            bSearch.Text = T._("Search");
            bDownload.Text = T._("Download");
            bClose.Text = T._("Close");

            bSearch.Click += (s, e) => Search();
            bDownload.Click += (s, e) => Download();
            lvDevices.DoubleClick += (s, e) => Download();
            // The first search runs once the dialog is visible, using the text passed to the
            // constructor.
            Shown += (s, e) => Search();
        }

        /// <summary>At least one DDF was downloaded.</summary>
        public bool DownloadDone { get; private set; }

        /// <summary>The text searched for last.</summary>
        public string SearchText
        {
            get { return tbSearch.Text; }
        }

        private DDFClient NewClient()
        {
            return new DDFClient(LumosConstants.DDF_LIB_BASE_URL);
        }

        private void Search()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                if (allDevices == null)
                    allDevices = NewClient().GetDataList<Device>().ToList();
                // An empty or blank text matches every device.
                string text = tbSearch.Text.Trim();
                lvDevices.BeginUpdate();
                lvDevices.Items.Clear();
                // A device matches when the text occurs, ignoring case, in its name or its vendor
                // name. For example "par" matches a device named "LED PAR 56". Results are sorted
                // by vendor name, then by device name.
                foreach (Device d in allDevices.Where(d => text.Length == 0
                        || (d.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                        || (d.Vendor != null && (d.Vendor.name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    .OrderBy(d => d.Vendor == null ? string.Empty : d.Vendor.name).ThenBy(d => d.Name))
                {
                    // The Tag keeps the Device for Download. The last column is Ddfs2Count plus
                    // Ddfs3Count, so 1 and 2 show as 3.
                    lvDevices.Items.Add(new ListViewItem(new[] { d.Vendor == null ? string.Empty : d.Vendor.name, d.Name, (d.Ddfs2Count + d.Ddfs3Count).ToString() }) { Tag = d });
                }
                lvDevices.EndUpdate();
                lStatus.Text = T._("{0} devices found", lvDevices.Items.Count);
            }
            catch (Exception ex)
            {
                // The status line shows the error instead of a device count.
                lStatus.Text = T._("The DDF library can't be reached: {0}", ex.Message);
                log.Warn("DDF library search failed: {0}", ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void Download()
        {
            // The Tags hold the Device objects that Search stored.
            List<Device> devices = lvDevices.SelectedItems.Cast<ListViewItem>().Select(i => (Device)i.Tag).ToList();
            if (devices.Count == 0)
                return;
            Cursor = Cursors.WaitCursor;
            // The counters are declared outside the try, so the status line still reports the work
            // done before a failure.
            int downloaded = 0, skipped = 0;
            try
            {
                DDFClient client = NewClient();
                foreach (Device device in devices)
                {
                    // Each selected device costs one request, filtered by its id.
                    var filter = new Dictionary<string, string> { { "device_id", device.Id.ToString() } };
                    foreach (DDF ddf in client.GetDataList<DDF>(false, filter))
                    {
                        // The name is Filename, else NiceFilename, else the id plus ".xml" (id 42
                        // with neither name gives "42.xml"). GetFileName drops any directory part
                        // so the name has the same form as the entries in knownFiles.
                        string name = Path.GetFileName(ddf.Filename ?? ddf.NiceFilename ?? (ddf.Id + ".xml"));
                        if (knownFiles.Contains(name))
                        {
                            skipped++;
                            continue;
                        }
                        // The whole XML is read into memory because saveResource takes a byte
                        // array.
                        using (Stream xml = ddf.GetXml())
                        using (var ms = new MemoryStream())
                        {
                            xml.CopyTo(ms);
                            // A save that returns false is neither counted as downloaded nor added
                            // to knownFiles.
                            if (ResourceManager.getInstance().saveResource(EResourceDataType.DDF, name, ms.ToArray()))
                            {
                                knownFiles.Add(name);
                                downloaded++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, T._("Download from the DDF library failed: {0}", ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // Once set, DownloadDone stays true for the life of the dialog.
            if (downloaded > 0)
                DownloadDone = true;
            lStatus.Text = T._("{0} DDFs downloaded, {1} already present", downloaded, skipped);
        }
    }
}
