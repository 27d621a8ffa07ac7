/*
 * Shows an affinity editor for gobos. The left list holds every gobo returned by the kernel's
 * reference-list lookup, and selecting exactly one of them loads that gobo's affinity list into
 * the right list. Each affinity icon carries its position as a boxed uint in Tag, which the sorter
 * set in the constructor compares. Up and Down swap Tags between neighbouring icons and send each
 * new position to the kernel through moveAffinityObject. Reset calls resetAffinityList and then
 * reloads the right list. Kernel calls go through the GuiSession of the ConnectionManager
 * singleton, and the selection and button handlers swallow NotConnectedException.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using log4net;
using LumosControls.Controls.ToolStrip;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Properties;
using Lumos.GUI.Resource;
using Lumos.GUI.Themes;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.XNAViews.ListView.Mode.Icon_;
using org.symefen.lumos.XNAViews.Tools;
using Icon = org.symefen.lumos.XNAViews.ListView.Mode.Icon_.Icon;

#endregion

namespace Lumos.GUI.Windows.Affinity
{
    public partial class AffinityView : LumosForm
    {
        /// <summary>
        /// Set to true only when every text in TranslateForm was assigned without an exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Übersetzt diese Form.
        /// </summary>
        private void TranslateForm()
        {
            // Each text is looked up by key, with the English default as the second argument. A
            // failure on any key skips the rest and leaves IsInitTranslated false.
            try
            {
                tsbDown.Text = T._p("AffinityView.tsbDown.Text", "Down");
                tsbUp.Text = T._p("AffinityView.tsbUp.Text", "Up");
                tsbReset.Text = T._p("AffinityView.tsbReset.Text", "Reset");

                Text = T._p("AffinityView.Text", "Affinity");

                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        /// <summary>
        /// InitializeComponent gives both list views an IconMode as DrawMode, so these casts hold
        /// only while that DrawMode is not replaced.
        /// </summary>
        private org.symefen.lumos.XNAViews.ListView.Mode.IconMode iconModeAffinity
        {
            get { return (org.symefen.lumos.XNAViews.ListView.Mode.IconMode)listViewAffinity.DrawMode; }
        }

        private org.symefen.lumos.XNAViews.ListView.Mode.IconMode iconModeReference
        {
            get { return (org.symefen.lumos.XNAViews.ListView.Mode.IconMode)listViewReference.DrawMode; }
        }

        public AffinityView()
        {
            this.InitializeComponent();
            this.TranslateForm();

            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.DoubleBuffered = true;

            // Both list views get the flag through one chained assignment.
            listViewAffinity.RedrawOnlyOnChange = listViewReference.RedrawOnlyOnChange = true;

            iconModeAffinity.SelectedIconsChanged += new EventHandler(IconModeAffinity_SelectedIconsChanged);
            iconModeReference.SelectedIconsChanged += new EventHandler(IconModeReference_SelectedIconsChanged);

            // Orders affinity icons by their uint Tag, for example Tags 3 and 1 give 1, so the
            // icon tagged 1 sorts first. If a Tag is missing or not a uint, `as uint?` yields null
            // and the pair counts as equal. Any exception also returns 0.
            iconModeAffinity.IconSorter = new Comparer(delegate(object x, object y) {
                try
                {
                    uint? xorder =
                        ((org.symefen.lumos.XNAViews.ListView.Mode.Icon_.Icon)x).Tag as uint?;
                    uint? yorder =
                        ((org.symefen.lumos.XNAViews.ListView.Mode.Icon_.Icon)y).Tag as uint?;
                    if (yorder.HasValue && xorder.HasValue)
                    {
                        if (xorder > yorder && xorder.HasValue && yorder.HasValue) return (1);
                        if (xorder < yorder && xorder.HasValue && yorder.HasValue) return (-1);
                        return (0);
                    }

                    return (0);
                }
                catch (Exception)
                {
                    return (0);
                }
            });

            // The theme must be applied before RaiseUpdate and Invalidate so that the first paint
            // already uses it.
            listViewAffinity.Theme = listViewReference.Theme = ThemeManager.getInstance().SelectedTheme;
            iconModeAffinity.RaiseUpdate();
            iconModeReference.RaiseUpdate();

            iconModeAffinity.Owner.Invalidate();
            iconModeReference.Owner.Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is also handled in AffinityView_KeyUp. KeyPreview is set in
            // InitializeComponent, so the form sees keys before the focused control does.
            if (e.KeyCode == Keys.Escape) this.Close();
            base.OnKeyDown(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Invalidate();
            // Blocks the UI thread for one second between the two invalidations and before the
            // reference list is loaded.
            System.Threading.Thread.Sleep(1000);
            Invalidate();
            this.RefreshListViews();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        private void RefreshListViews()
        {
            // When there is no connection, nothing is loaded and the reference list keeps its
            // current icons.
            if (ConnectionManager.getInstance().Connected)
            {
                var guiSession = ConnectionManager.getInstance().GuiSession;
                var cmdGobos =
                    guiSession.getLookupCommand("/Affinity/AffinityClass/Gobo/ReferenceList");
                var gobos = (ReadOnlyCollection<Gobo>)cmdGobos.execute();

                Stopwatch sw = new Stopwatch();
                sw.Start();

                foreach (var gobo in gobos)
                {
                    // Icons are keyed by gobo ID, so a repeated refresh adds only gobos not shown
                    // yet and never duplicates one.
                    var icon = iconModeReference.Icons.FirstOrDefault(i => i.Key == gobo.ID);

                    if (icon == null)
                    {
                        Image image = null;

                        // Without a BITMAP resource named after the gobo, image stays null when it
                        // is handed to AddIcon.
                        if (ResourceManager.getInstance().existsResource(EResourceDataType.BITMAP, gobo.GoboName))
                        {
                            image = Image.FromStream(ResourceManager.getInstance()
                                .loadResource(EResourceDataType.BITMAP, gobo.GoboName).ToMS());
                        }

                        iconModeReference.AddIcon(gobo.GoboName, "", image.ToBitmapIfRequired(), gobo.ID);
                    }

                    sw.Stop();
                }
            }
        }

        /// <summary>
        /// Wenn genau ein Referenz-Icon ausgewählt ist, wird dessen Affinitätsliste geladen und angezeigt.
        /// </summary>
        private void IconModeReference_SelectedIconsChanged(object sender, EventArgs ea)
        {

            // Wenn genau ein Icon ausgewählt wurde
            if (iconModeReference.SelectedIcons.Count == 1)
            {
                // Uses the icon's Name, which RefreshListViews sets to the gobo name, to build the
                // lookup path.
                var goboName = iconModeReference.SelectedIcons[0].Name;

                try
                {
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    var cmdAffinity =
                        guiSession.getLookupCommand("/Affinity/AffinityClass/Gobo/AffinityList/" + goboName);
                    var dict = (Dictionary<Gobo, Double>)cmdAffinity.execute();

                    // Positions follow the dictionary's enumeration order, starting at 0. Each
                    // icon, new or already shown, gets its position as a uint Tag, so the Up, Down
                    // and sorter casts find a uint there.
                    uint pos = 0;
                    foreach (var kvp in dict)
                    {
                        var c =
                            iconModeAffinity.Icons.FirstOrDefault(i => i.Key == kvp.Key.ID);

                        if (c == null)
                        {
                            // The label joins the name and the value, for example a gobo named A
                            // with value 75.5 shows as "A (75.5%)". A new icon has no image.
                            c = iconModeAffinity.AddIcon(kvp.Key.GoboName + " (" + kvp.Value + "%)", "",
                                (Bitmap)null, kvp.Key.ID);
                            c.Tag = pos;
                        }
                        else
                        {
                            c.Name = kvp.Key.GoboName + " (" + kvp.Value + "%)";
                            c.Tag = pos;
                        }
                        pos++;
                    }

                    iconModeAffinity.RaiseUpdate();
                    iconModeAffinity.ScrollBar.Reset();

                    // Reset is enabled only after the list loaded. If NotConnectedException is
                    // thrown, the list and the button keep their previous state.
                    tsbReset.Enabled = true;
                }
                catch (Exceptions.NotConnectedException)
                {
                }
            }

            else
            {
                // With zero or several reference icons selected, no affinity list belongs to the
                // view, so Reset is disabled.
                tsbReset.Enabled = false;
            }
        }

        private void IconModeAffinity_SelectedIconsChanged(object sender, EventArgs e)
        {
            // Up and Down start disabled in InitializeComponent and stay enabled while at least
            // one affinity icon is selected.
            if (iconModeAffinity.SelectedIcons.Count > 0)
            {
                tsbDown.Enabled = tsbUp.Enabled = true;
            }

            else
            {
                tsbDown.Enabled = tsbUp.Enabled = false;
            }
        }

        private void tsbUp_Click(object sender, EventArgs e)
        {
                        if (iconModeReference.SelectedIcons.Count == 1)
            {
                try
                {
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    // Unlike Reset, which sends the reference icon's Name, Up and Down send its
                    // Key, which RefreshListViews sets to the gobo ID.
                    var cmdAffinity = guiSession.getCommandInstance("Kernel", "moveAffinityObject");
                    var derivateName = iconModeReference.SelectedIcons[0].Key;


                    foreach (Icon _c in iconModeAffinity.SelectedIcons)
                    {
                        string name = _c.Key;
                        // The icon at index 0 is skipped because it has no upper neighbour.
                        if (_c.Index > 0)
                        {
                            // Only the Tags of the two icons are swapped, not their places in
                            // Icons. For example, a selected icon tagged 2 above a neighbour
                            // tagged 1 ends up tagged 1, and position 1 is sent.
                            Icon c = iconModeAffinity.Icons[_c.Index - 1];
                            object swap = c.Tag;
                            c.Tag = _c.Tag;
                            _c.Tag = swap;
                            // Tag holds a boxed uint, so it must be unboxed as uint before the
                            // conversion to Int32. Unboxing it straight to Int32 would throw
                            // InvalidCastException.
                            Int32 pos = (Int32) ((uint) _c.Tag);
                            cmdAffinity.execute("Gobo", derivateName, name, pos);
                        }
                    }

                    iconModeAffinity.RaiseUpdate();
                    iconModeAffinity.Owner.Invalidate();

                }

                catch (Exceptions.NotConnectedException)
                {
                }
            }
        }
        
        private void tsbDown_Click(object sender, EventArgs e)
        {
                        if (iconModeReference.SelectedIcons.Count == 1)
            {
                try
                {
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    var cmdAffinity = guiSession.getCommandInstance("Kernel", "moveAffinityObject");
                    var derivateName = iconModeReference.SelectedIcons[0].Key;

                    // Walks SelectedIcons from the last entry to the first, the reverse of the Up
                    // handler's order.
                    for (int i = iconModeAffinity.SelectedIcons.Count -1; i >= 0 ; i--)
                    {
                        var _c = iconModeAffinity.SelectedIcons[i];
                        string name = _c.Key;
                        // The last icon is skipped because it has no lower neighbour. Otherwise
                        // its Tag is swapped with the next icon's, and its new position is sent
                        // the same way as in tsbUp_Click.
                        if (_c.Index < iconModeAffinity.Icons.Count -1)
                        {
                            Icon c = iconModeAffinity.Icons[_c.Index + 1];
                            object swap = c.Tag;
                            c.Tag = _c.Tag;
                            _c.Tag = swap;
                            Int32 pos = (Int32)((uint)_c.Tag);
                            cmdAffinity.execute("Gobo", derivateName, name, pos);
                        }
                    }

                    iconModeAffinity.RaiseUpdate();
                    iconModeAffinity.Owner.Invalidate();

                }

                catch (Exceptions.NotConnectedException)
                {
                }
            }
        }

        private void tsbReset_Click(object sender, EventArgs e)
        {
                        if (iconModeReference.SelectedIcons.Count == 1)
            {
                try
                {
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    var cmdAffinity = guiSession.getCommandInstance("Kernel", "resetAffinityList");
                    // The reset is addressed by gobo name.
                    var derivateName = iconModeReference.SelectedIcons[0].Name;

                    cmdAffinity.execute("Gobo", derivateName);

                    // Re-runs the selection handler so that the right list reloads its names,
                    // percentages and Tags from the kernel after the reset.
                    IconModeReference_SelectedIconsChanged(sender,e);
                }

                catch (Exceptions.NotConnectedException)
                {
                }
            }
        }

        private void AffinityView_KeyUp(object sender, KeyEventArgs e)
        {
            // Closes on key release as well as in OnKeyDown, which reacts on key press.
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
    }
}
