/*
 * Computes snap guides for a WPF element being moved on a panel. UpdateHelperLines measures the
 * element's edges and compares them with the edges of the panel's other visible controls. For each
 * axis it keeps the nearest edge closer than SNAP_DISTANCE, publishes the snapped margin in
 * RecommendedLocation, and draws or removes one dashed vertical and one horizontal line. The two
 * lines belong to the instance and are reused on every call; Deactivate takes both out and clears
 * the recommendation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lumos.GUI.Windows.Softdesk.Designer
{
    /// <summary>
    /// Guide lines for an element that is being placed on a softdesk: when one of its edges comes
    /// near an edge of another control of the same panel, a line is drawn there and the snapped
    /// position is offered as RecommendedLocation. Positions are margins (left/top alignment).
    /// </summary>
    public class HelperLines
    {
        /// <summary>How near (in pixels) an edge must come to snap.</summary>
        private const double SNAP_DISTANCE = 8;

        private readonly FrameworkElement element;
        private readonly Line vertical = NewLine();
        private readonly Line horizontal = NewLine();

        public HelperLines(FrameworkElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            this.element = element;
        }

        /// <summary>The snapped position (Left/Top); valid while HasRecommendedLocation.</summary>
        public Thickness RecommendedLocation { get; private set; }

        public bool HasRecommendedLocation { get; private set; }

        /// <summary>Looks for edges to snap to at the element's current position and draws the lines.</summary>
        public void UpdateHelperLines()
        {
            // Without a Panel parent nothing is compared, so no axis snaps and both lines are
            // removed.
            Panel panel = element.Parent as Panel;
            Thickness own = GetDockLocations(element);
            double width = own.Right - own.Left, height = own.Bottom - own.Top;
            double? left = null, top = null, lineX = null, lineY = null;
            // The limits start at SNAP_DISTANCE and shrink with each closer match, so only the
            // nearest edge over all controls wins, and a distance of exactly 8 never snaps.
            double bestX = SNAP_DISTANCE, bestY = SNAP_DISTANCE;

            if (panel != null)
            {
                foreach (FrameworkElement other in panel.Children.OfType<FrameworkElement>())
                {
                    // The element itself, every Line (the two guides included) and hidden controls
                    // are skipped.
                    if (other == element || other == vertical || other == horizontal || other is Line || other.Visibility != Visibility.Visible)
                        continue;
                    // A ContentControl holding the element is skipped too, so the element cannot
                    // snap to its own wrapper.
                    if (other is ContentControl && ((ContentControl)other).Content == element)
                        continue;
                    Thickness o = GetDockLocations(other);
                    // Both own edges are tried against both edges of the other control; a
                    // right-edge match moves Left back by the width. Example: own Left 100 and
                    // width 50 (Right 150), other Left 155: the left edge is 55 away, the right
                    // edge 5, so Left becomes 155 - 50 = 105 and the line is drawn at 155.
                    foreach (double x in new[] { o.Left, o.Right })
                    {
                        Snap(own.Left, x, x, ref bestX, ref left, ref lineX);
                        Snap(own.Right, x, x - width, ref bestX, ref left, ref lineX);
                    }
                    foreach (double y in new[] { o.Top, o.Bottom })
                    {
                        Snap(own.Top, y, y, ref bestY, ref top, ref lineY);
                        Snap(own.Bottom, y, y - height, ref bestY, ref top, ref lineY);
                    }
                }
            }

            // The axes snap independently; an unsnapped axis keeps its current value, and
            // Right/Bottom stay 0 since only Left/Top place the element.
            HasRecommendedLocation = left.HasValue || top.HasValue;
            RecommendedLocation = new Thickness(left ?? own.Left, top ?? own.Top, 0, 0);
            Draw(panel, vertical, lineX, true);
            Draw(panel, horizontal, lineY, false);
        }

        /// <summary>Removes the lines; nothing is recommended any more.</summary>
        public void Deactivate()
        {
            Remove(vertical);
            Remove(horizontal);
            HasRecommendedLocation = false;
        }

        /// <summary>The edges of a control: Left, Top, Right and Bottom as absolute positions.</summary>
        public static Thickness GetDockLocations(FrameworkElement control)
        {
            // An unset Width or Height is NaN, so the laid-out size is used; before layout that is
            // 0.
            double width = double.IsNaN(control.Width) ? control.ActualWidth : control.Width;
            double height = double.IsNaN(control.Height) ? control.ActualHeight : control.Height;
            return new Thickness(control.Margin.Left, control.Margin.Top, control.Margin.Left + width, control.Margin.Top + height);
        }

        /// <summary>The controls lying completely inside the area (Left, Top, Right, Bottom).</summary>
        public static IEnumerable<ContentControl> SelectElementsInArea(IEnumerable<ContentControl> controls, Thickness area)
        {
            // The corners are ordered first, so an area dragged left or up works: Left 200 and
            // Right 50 cover 50 to 200.
            double left = Math.Min(area.Left, area.Right), right = Math.Max(area.Left, area.Right);
            double top = Math.Min(area.Top, area.Bottom), bottom = Math.Max(area.Top, area.Bottom);
            return controls.Where(c =>
            {
                Thickness t = GetDockLocations(c);
                return t.Left >= left && t.Right <= right && t.Top >= top && t.Bottom <= bottom;
            }).ToList();
        }

        /// <summary>
        /// A match replaces the best only if strictly nearer, so on a tie the first edge found
        /// stays. position is the new Left/Top, target the edge where the line goes.
        /// </summary>
        private static void Snap(double edge, double target, double position, ref double best, ref double? snapped, ref double? line)
        {
            double distance = Math.Abs(edge - target);
            if (distance < best)
            {
                best = distance;
                snapped = position;
                line = target;
            }
        }

        private static Line NewLine()
        {
            // Hit testing is off so the guide takes no mouse input; Left/Top alignment makes X/Y
            // count from the panel's top-left corner.
            return new Line
            {
                Stroke = Brushes.DeepSkyBlue,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                IsHitTestVisible = false,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        private static void Draw(Panel panel, Line line, double? at, bool isVertical)
        {
            if (panel == null || !at.HasValue)
            {
                Remove(line);
                return;
            }
            // A WPF element can have only one parent, so the line leaves its old panel before
            // joining this one.
            if (line.Parent != panel)
            {
                Remove(line);
                panel.Children.Add(line);
            }
            // The larger panel size serves both directions, so the line crosses the whole panel.
            double length = Math.Max(panel.ActualWidth, panel.ActualHeight);
            if (isVertical)
            {
                line.X1 = line.X2 = at.Value;
                line.Y1 = 0;
                line.Y2 = length;
            }
            else
            {
                line.Y1 = line.Y2 = at.Value;
                line.X1 = 0;
                line.X2 = length;
            }
        }

        private static void Remove(Line line)
        {
            Panel parent = line.Parent as Panel;
            if (parent != null)
                parent.Children.Remove(line);
        }
    }
}
