/*
 * Resizes a designer item by dragging a thumb on one of its edges or corners, and keeps the
 * opposite edge in place even when the item is rotated. When a drag starts, the item is taken from
 * the DataContext, its rotation origin and angle are stored in fields, and a SizeAdorner is shown
 * over its parent Grid. Each drag step reads those fields, and the end of the drag removes the
 * adorner. The thumb's own VerticalAlignment and HorizontalAlignment decide which edges move, so a
 * corner thumb resizes along both axes in one step. With left Ctrl held, only the dragged item is
 * resized, and only to sizes that are multiples of ten; otherwise the same change goes to every
 * activated design of the item's softdesk.
 */
using Lumos.GUI.src.Windows.Softdesk.Designer.Ardorners;
using Lumos.GUI.Windows.Softdesk.Controls;
using LumosLIB.Tools;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Lumos.GUI.Windows.Softdesk.Designer
{
    public class ResizeThumb : Thumb
    {
        /// <summary>
        /// Rotation of the item captured at drag start; null when its RenderTransform is not a
        /// RotateTransform.
        /// </summary>
        private RotateTransform rotateTransform;
        /// <summary>
        /// Rotation of the dragged item in radians, or 0 when it is unrotated; only the Ctrl path's
        /// margin formulas use it.
        /// </summary>
        private double angle;
        /// <summary>
        /// Adorner shown during a drag; set only between drag start and drag end, and only when an
        /// adorner layer was found.
        /// </summary>
        private Adorner adorner;
        /// <summary>
        /// RenderTransformOrigin of the item at drag start, relative to its size; it weights how
        /// far the margin must shift when the item is rotated.
        /// </summary>
        private Point transformOrigin;
        /// <summary>
        /// Item being resized, taken from the DataContext; while it is null, drag steps change
        /// nothing.
        /// </summary>
        private ContentControl designerItem;
        /// <summary>
        /// Parent Grid of the item; its adorner layer holds the adorner both when it is added and
        /// when it is removed.
        /// </summary>
        private Grid grid;
        private Dictionary<ContentControl, double> angles = new Dictionary<ContentControl, double>();

        /// <summary>
        /// The three handlers share state through the fields above, so they rely on the Thumb
        /// raising start, delta and completed in that order.
        /// </summary>
        public ResizeThumb()
        {
            DragStarted += new DragStartedEventHandler(this.ResizeThumb_DragStarted);
            DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(this.ResizeThumb_DragCompleted);
        }

        /// <summary>
        /// Captures the item, its Grid, its origin and its angle, then shows the adorner; if the
        /// DataContext is not a ContentControl or the parent is not a Grid, only the item reference
        /// is updated.
        /// </summary>
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.designerItem = this.DataContext as ContentControl;

            if (this.designerItem != null)
            {
                this.grid = VisualTreeHelper.GetParent(this.designerItem) as Grid;

                if (this.grid != null)
                {
                    this.transformOrigin = this.designerItem.RenderTransformOrigin;
                    this.rotateTransform = this.designerItem.RenderTransform as RotateTransform;
                    if (this.rotateTransform != null)
                    {
                        // Converts degrees to radians for Math.Sin and Math.Cos, e.g. 90 degrees
                        // becomes about 1.5708.
                        this.angle = rotateTransform.Angle * Math.PI / 180.0;
                    }
                    else
                    {
                        this.angle = 0.0d;
                    }

                    // A null layer means no adorner is shown, and drag end then has nothing to
                    // remove.
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.grid);

                    if (layer != null)
                    {
                        this.adorner = new SizeAdorner(this.designerItem);
                        layer.Add(this.adorner);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one drag step: first the vertical edge picked by VerticalAlignment, then the
        /// horizontal edge picked by HorizontalAlignment. Other alignments leave that axis
        /// unchanged. Each case turns the mouse change into a delta that is subtracted from the
        /// size, so a positive delta shrinks the item, and then moves the top-left margin so the
        /// fixed edge stays put.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.designerItem != null)
            {
                double deltaVertical;
                double deltaHorizontal;
                switch (this.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        // Dragging the bottom edge down gives a positive VerticalChange, so
                        // negating it makes growth negative: dragging 5 down gives a delta of -5
                        // and Height grows by 5. The Min caps shrinking at ActualHeight -
                        // MinHeight, e.g. an item 50 tall with a minimum of 20 can shrink by at
                        // most 30.
                        deltaVertical = Math.Min(-e.VerticalChange, this.designerItem.ActualHeight - this.designerItem.MinHeight);

                        // At angle 0, cos is 1 and sin is 0, so both corrections vanish and the
                        // top stays fixed. Under rotation, changing the height moves the pivot, so
                        // the margin compensates in proportion to the origin's Y.
                        double top = this.designerItem.Margin.Top + this.transformOrigin.Y * deltaVertical * (1 - Math.Cos(-this.angle));
                        double left = this.designerItem.Margin.Left - deltaVertical * this.transformOrigin.Y * Math.Sin(-this.angle);

                        // Ctrl snapping: the step applies only when the floored new height is a
                        // multiple of 10. For a height of 100, a delta of -3 gives 103 and is
                        // dropped, while -10 gives 110 and is applied. Only the dragged item
                        // changes on this path, and its margin is not rounded.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            int modValueV = (int)Math.Floor(this.designerItem.Height - deltaVertical);
                            if (modValueV % 10 == 0)
                            {
                                this.designerItem.Margin = new Thickness(left, top, 0, 0);
                                this.designerItem.Height -= deltaVertical;
                            }
                        }
                        else
                        {
                            // Without Ctrl, the step goes to every activated design of the
                            // softdesk reached through the DesignControl. If the cast or any link
                            // in the chain is null, nothing is resized in this step.
                            var DD = this.designerItem as DesignControl;
                            var softdesk = DD?.DesigningControl?.ParentSoftdesk;
                            if (softdesk != null)
                                LumosTools.ForEach(softdesk.Model.DesignTool.ActivatedDesigns, n =>
                                {
                                    // Each design uses its own rotation and origin, so designs
                                    // rotated differently each keep their own fixed edge.
                                    double angle = 0;
                                    var Rt = n.RenderTransform as RotateTransform;
                                    if (Rt != null)
                                        angle = (double)Rt.Angle * Math.PI / 180.0d;
                                    var RtO = n.RenderTransformOrigin;

                                    double newTop = n.Margin.Top + RtO.Y * deltaVertical * (1 - Math.Cos(-angle));
                                    double newLeft = n.Margin.Left - deltaVertical * RtO.Y * Math.Sin(-angle);
                                    double shrink = n.Height - deltaVertical;
                                    // The test is strict: a design whose new height would be at or
                                    // below MinHeight is skipped for this step while the others
                                    // still change. Margins are rounded to whole units.
                                    if (shrink > n.MinHeight)
                                    {
                                        n.Margin = new Thickness(Math.Round(newLeft), Math.Round(newTop), 0, 0);
                                        n.Height = shrink;
                                    }
                                }, false);

                        }
                        break;
                    case VerticalAlignment.Top:
                        // Dragging the top edge down gives a positive delta that shrinks the item,
                        // capped the same way as the bottom edge.
                        deltaVertical = Math.Min(e.VerticalChange, this.designerItem.ActualHeight - this.designerItem.MinHeight);

                        // The top edge moves, so the margin shifts by the whole delta along the
                        // rotated vertical axis, plus the origin correction. At angle 0, dragging
                        // down 5 raises Margin.Top by 5 while Height drops by 5, so the bottom
                        // stays in place.
                        double top2 = this.designerItem.Margin.Top + deltaVertical * Math.Cos(-this.angle) + this.transformOrigin.Y * deltaVertical * (1 - Math.Cos(-this.angle));
                        double left2 = this.designerItem.Margin.Left + deltaVertical * Math.Sin(-this.angle) - this.transformOrigin.Y * deltaVertical * Math.Sin(-this.angle);

                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            int modValueV = (int)Math.Floor(this.designerItem.Height - deltaVertical);
                            if (modValueV % 10 == 0)
                            {
                                this.designerItem.Margin = new Thickness(left2, top2, 0, 0);
                                this.designerItem.Height -= deltaVertical;
                            }
                        }
                        else
                        {
                            var DD = this.designerItem as DesignControl;
                            var softdesk = DD?.DesigningControl?.ParentSoftdesk;
                            if (softdesk != null)
                                LumosTools.ForEach(softdesk.Model.DesignTool.ActivatedDesigns, n =>
                                {
                                    double angle = 0;
                                    var Rt = n.RenderTransform as RotateTransform;
                                    if (Rt != null)
                                        angle = (double)Rt.Angle * Math.PI / 180.0d;
                                    var RtO = n.RenderTransformOrigin;

                                    double top3 = n.Margin.Top + deltaVertical * Math.Cos(-angle) + RtO.Y * deltaVertical * (1 - Math.Cos(-angle));
                                    double left3 = n.Margin.Left + deltaVertical * Math.Sin(-angle) - RtO.Y * deltaVertical * Math.Sin(-angle);
                                    double shrink = n.Height - deltaVertical;
                                    if (shrink > n.MinHeight)
                                    {
                                        n.Margin = new Thickness(Math.Round(left3), Math.Round(top3), 0, 0);
                                        n.Height = shrink;
                                    }
                                }, false);
                        }
                        break;
                    default:
                        break;
                }

                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        // Dragging the left edge right gives a positive delta that shrinks the
                        // width, capped at ActualWidth - MinWidth.
                        deltaHorizontal = Math.Min(e.HorizontalChange, this.designerItem.ActualWidth - this.designerItem.MinWidth);

                        // At angle 0, Margin.Left moves by the full delta while the width drops by
                        // the same amount, so the right edge stays fixed. Under rotation, the sin
                        // and cos terms move the corner along the item's rotated horizontal axis.
                        double top = this.designerItem.Margin.Top + deltaHorizontal * Math.Sin(angle) - this.transformOrigin.X * deltaHorizontal * Math.Sin(angle);
                        double left = this.designerItem.Margin.Left + deltaHorizontal * Math.Cos(angle) + this.transformOrigin.X * deltaHorizontal * (1 - Math.Cos(angle));


                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            int modValueH = (int)Math.Floor(this.designerItem.Width - deltaHorizontal);
                            if (modValueH % 10 == 0)
                            {
                                this.designerItem.Margin = new Thickness(left, top, 0, 0);
                                this.designerItem.Width -= deltaHorizontal;
                            }
                        }
                        else
                        {
                            var DD = this.designerItem as DesignControl;
                            var softdesk = DD?.DesigningControl?.ParentSoftdesk;
                            if (softdesk != null)
                                LumosTools.ForEach(softdesk.Model.DesignTool.ActivatedDesigns, n =>
                                {
                                    double angle = 0;
                                    var Rt = n.RenderTransform as RotateTransform;
                                    if (Rt != null)
                                        angle = (double)Rt.Angle * Math.PI / 180.0d;
                                    var RtO = n.RenderTransformOrigin;

                                    double newTop = n.Margin.Top + deltaHorizontal * Math.Sin(angle) - RtO.X * deltaHorizontal * Math.Sin(angle);
                                    double newLeft = n.Margin.Left + deltaHorizontal * Math.Cos(angle) + RtO.X * deltaHorizontal * (1 - Math.Cos(angle));
                                    double shrink = n.Width - deltaHorizontal;
                                    if (shrink > n.MinWidth)
                                    {
                                        n.Margin = new Thickness(Math.Round(newLeft), Math.Round(newTop), 0, 0);
                                        n.Width = shrink;
                                    }
                                }, false);
                        }

                        break;
                    case HorizontalAlignment.Right:
                        // Negated as for the bottom edge: dragging right 8 gives a delta of -8,
                        // the width grows by 8, and at angle 0 the margin does not move.
                        deltaHorizontal = Math.Min(-e.HorizontalChange, this.designerItem.ActualWidth - this.designerItem.MinWidth);

                        double top2 = this.designerItem.Margin.Top - this.transformOrigin.X * deltaHorizontal * Math.Sin(angle);
                        double left2 = this.designerItem.Margin.Left + deltaHorizontal * this.transformOrigin.X * (1 - Math.Cos(angle));


                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            int modValueH = (int)Math.Floor(this.designerItem.Width - deltaHorizontal);
                            if (modValueH % 10 == 0)
                            {
                                this.designerItem.Margin = new Thickness(left2, top2, 0, 0);
                                this.designerItem.Width -= deltaHorizontal;
                            }
                        }
                        else
                        {
                            var DD = this.designerItem as DesignControl;
                            var softdesk = DD?.DesigningControl?.ParentSoftdesk;
                            if (softdesk != null)
                                LumosTools.ForEach(softdesk.Model.DesignTool.ActivatedDesigns, n =>
                                {
                                    double angle = 0;
                                    var Rt = n.RenderTransform as RotateTransform;
                                    if (Rt != null)
                                        angle = (double)Rt.Angle * Math.PI / 180.0d;
                                    var RtO = n.RenderTransformOrigin;

                                    double newTop = n.Margin.Top - RtO.X * deltaHorizontal * Math.Sin(angle);
                                    double newLeft = n.Margin.Left + deltaHorizontal * RtO.X * (1 - Math.Cos(angle));
                                    double shrink = n.Width - deltaHorizontal;
                                    if (shrink > n.MinWidth)
                                    {
                                        n.Margin = new Thickness(Math.Round(newLeft), Math.Round(newTop), 0, 0);
                                        n.Width = shrink;
                                    }
                                }, false);
                        }

                        break;
                    default:
                        break;
                }
            }

            // Marks DragDelta handled so it stops routing to ancestors, even when no item was
            // captured.
            e.Handled = true;
        }

        /// <summary>
        /// Removes the adorner from the Grid's layer and clears the field, so the next drag start
        /// adds a new one. The item, grid and angle fields keep their values until the next drag
        /// start overwrites them.
        /// </summary>
        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.grid);
                if (layer != null)
                {
                    layer.Remove(this.adorner);
                }

                this.adorner = null;
            }
        }
    }
}
