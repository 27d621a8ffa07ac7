/*
 * Shows a SizeChrome over a designer item in the same way: one chrome, its DataContext set to the
 * item, kept in a VisualCollection owned by the adorner and returned through VisualChildrenCount
 * and GetVisualChild.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lumos.GUI.src.Windows.Softdesk.Designer.Ardorners
{
    public class SizeAdorner : Adorner
    {
        #region Properties

        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count;
            }
        }

        #endregion

        #region Fields

        private SizeChrome chrome;
        private System.Windows.Media.VisualCollection visuals;
        private ContentControl designerItem;

        #endregion

        public SizeAdorner(ContentControl designerItem)
            : base(designerItem)
        {
            SnapsToDevicePixels = true;
            // The adorned item is kept in a field as well as passed to the base Adorner.
            this.designerItem = designerItem;
            chrome = new SizeChrome();
            chrome.DataContext = designerItem;
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The chrome is laid out at the origin across the full arranged size.
            chrome.Arrange(new Rect(new Point(0, 0), arrangeBounds));
            return arrangeBounds;
        }
    }
}
