/*
 * Overriding the default style key makes WPF draw this control with the theme style keyed to
 * ResizeRotateChrome.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lumos.GUI.src.Windows.Softdesk.Designer.Ardorners
{
    public class ResizeRotateChrome : Control
    {
        static ResizeRotateChrome()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome),
            new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
        }
    }
}
