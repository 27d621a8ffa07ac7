/*
 * The static constructor makes WPF look up the theme style keyed to SizeChrome for this control's
 * appearance.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lumos.GUI.src.Windows.Softdesk.Designer.Ardorners
{
    public class SizeChrome : Control
    {
        static SizeChrome()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeChrome),
            new FrameworkPropertyMetadata(typeof(SizeChrome)));
        }
    }
}
