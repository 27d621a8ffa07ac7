/*
 * Draws a ResizeRotateChrome over a designer item: the chrome is the adorner's only visual child,
 * held in a VisualCollection parented to the adorner and reported through VisualChildrenCount and
 * GetVisualChild so WPF renders it.
 */
using Lumos.GUI.Windows.Softdesk.Designer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lumos.GUI.src.Windows.Softdesk.Designer.Ardorners
{
    public class ResizeRotateAdorner : Adorner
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

        VisualCollection visuals;
        ResizeRotateChrome chrome;

        #endregion

        public ResizeRotateAdorner(ContentControl designerItem)
            : base(designerItem)
        {
            this.SnapsToDevicePixels = true;
            chrome = new ResizeRotateChrome();
            // The chrome binds against the adorned item through its DataContext.
            chrome.DataContext = designerItem;
            
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The chrome fills the whole adorner; Rect(Size) starts at 0,0.
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }
    }

}
