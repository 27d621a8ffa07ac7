/*
 * Holds the model behind the patch matrix: cells (MatrixItem), bands over runs of cells
 * (MatrixItemOverlay), their two collections and the colour source they read. Items and overlays
 * report their own changes through PropertyChanged. The collections raise Changed after each
 * insert, removal, clear or batch add, which lets a control rehook handlers and repaint. Each item
 * and overlay owns a separate MatrixTheme, so a theme takes effect only once its ThemeLookup is
 * set from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Lumos.GUI.Themes;

namespace Lumos.GUI.ChannelOverview
{
    /// <summary>Where the items and overlays of a matrix get their colours: the theme ThemeLookup returns (the default colours while it returns null).</summary>
    public class MatrixTheme
    {
        public Func<AbstractGUITheme> ThemeLookup { get; set; }

        /// <summary>
        /// ThemeLookup is called again on every read, so each colour property below sees a theme
        /// switched in the meantime. A null lookup or a null theme falls back to the DefaultTheme
        /// colours.
        /// </summary>
        public AbstractGUITheme Current
        {
            get { return ThemeLookup == null ? null : ThemeLookup(); }
        }

        public Color OutlineColor => Current?.PatchMatrixControlOutlineColor ?? DefaultTheme.DefaultPatchMatrixControlOutlineColor;
        public Color BackColor => Current?.PatchMatrixControlDefaultBackColor ?? DefaultTheme.DefaultPatchMatrixControlDefaultBackColor;
        public Color ForeColor => Current?.PatchMatrixControlDefaultForeColor ?? DefaultTheme.DefaultPatchMatrixControlDefaultForeColor;
        public Color SelectedBackColor => Current?.PatchMatrixControlSelectedBackColor ?? DefaultTheme.DefaultPatchMatrixControlSelectedBackColor;
        public Color SelectedForeColor => Current?.PatchMatrixControlSelectedForeColor ?? DefaultTheme.DefaultPatchMatrixControlSelectedForeColor;
        public Color DeviceBackColor => Current?.PatchMatrixControlDeviceBackColor ?? DefaultTheme.DefaultPatchMatrixControlDeviceBackColor;
        public Color DeviceForeColor => Current?.PatchMatrixControlDeviceForeColor ?? DefaultTheme.DefaultPatchMatrixControlDeviceForeColor;
        public Color PropertyBackColor => Current?.PatchMatrixControlPropertyBackColor ?? DefaultTheme.DefaultPatchMatrixControlPropertyBackColor;
        public Color DMXBackColor => Current?.PatchMatrixControlDMXBackColor ?? DefaultTheme.DefaultPatchMatrixControlDMXBackColor;
    }

    /// <summary>One cell of a PatchMatrixControl; it draws itself. Changes are told by PropertyChanged.</summary>
    public abstract class MatrixItem : INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isSoftSelected;

        protected MatrixItem()
        {
            // Starts without a ThemeLookup, so the item draws in the default colours until one is
            // assigned through Theme.
            Theme = new MatrixTheme();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MatrixTheme Theme { get; private set; }

        /// <summary>Selected by the user in the matrix.</summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetField(ref isSelected, value, "IsSelected"); }
        }

        /// <summary>Marked from outside (for example the cells of the selected devices).</summary>
        public bool IsSoftSelected
        {
            get { return isSoftSelected; }
            set { SetField(ref isSoftSelected, value, "IsSoftSelected"); }
        }

        public abstract void Draw(Graphics g, Rectangle bounds, Font font);

        /// <summary>
        /// Compares with the type's default equality comparer and returns without an event when
        /// nothing changes. The field is written before PropertyChanged is raised, so handlers read
        /// the new value.
        /// </summary>
        protected void SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A band over a run of items of a PatchMatrixControl (for example the channels of one
    /// device): it starts at item StartIndex and covers Count items.
    /// </summary>
    public class MatrixItemOverlay : INotifyPropertyChanged
    {
        private string text;

        /// <summary>
        /// StartIndex and Count cannot be changed later; a band over other items needs a new
        /// overlay.
        /// </summary>
        public MatrixItemOverlay(int startIndex, int count, string text)
        {
            StartIndex = startIndex;
            Count = count;
            this.text = text;
            Theme = new MatrixTheme();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MatrixTheme Theme { get; private set; }

        public int StartIndex { get; private set; }

        public int Count { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// Unlike Text, setting this raises no PropertyChanged, so whoever changes it must repaint
        /// the control.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>Written into the first cell of the band.</summary>
        public virtual string Text
        {
            get { return text; }
            set
            {
                if (text == value) return;
                text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            }
        }

        /// <summary>
        /// Half-open range: StartIndex 10 with Count 4 covers indexes 10 to 13, and a Count of zero
        /// or less covers nothing.
        /// </summary>
        public bool Covers(int index)
        {
            return index >= StartIndex && index < StartIndex + Count;
        }
    }

    /// <summary>The items of a PatchMatrixControl.</summary>
    public class MatrixItemCollection : Collection<MatrixItem>
    {
        public event EventHandler Changed;

        /// <summary>
        /// Adds through the inner list and bypasses InsertItem, so Changed is raised once for the
        /// whole batch, even for an empty input. The input is copied first, so a sequence that
        /// reads this collection is not altered while it is enumerated.
        /// </summary>
        public void AddRange(IEnumerable<MatrixItem> items)
        {
            foreach (MatrixItem item in items.ToList())
                Items.Add(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<MatrixItem> SelectedItems
        {
            // Returns a copied list, so it does not follow later changes of the selection.
            get { return this.Where(c => c.IsSelected).ToList(); }
        }

        protected override void InsertItem(int index, MatrixItem item)
        {
            // Each single insert, removal, replacement or clear raises Changed after the change is
            // done.
            base.InsertItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void SetItem(int index, MatrixItem item)
        {
            base.SetItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The overlays of a PatchMatrixControl.</summary>
    public class MatrixOverlayCollection : Collection<MatrixItemOverlay>
    {
        public event EventHandler Changed;

        public void AddRange(IEnumerable<MatrixItemOverlay> overlays)
        {
            foreach (MatrixItemOverlay o in overlays.ToList())
                Items.Add(o);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Overlays that are not in the collection are skipped. Changed is raised once at the end,
        /// whether or not anything was removed.
        /// </summary>
        public void Remove(IEnumerable<MatrixItemOverlay> overlays)
        {
            foreach (MatrixItemOverlay o in overlays.ToList())
                Items.Remove(o);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, MatrixItemOverlay item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
