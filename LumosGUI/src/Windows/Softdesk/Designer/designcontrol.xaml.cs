using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Lumos.GUI.Windows.Softdesk.Commands;
using Lumos.GUI.Windows.Softdesk.Controls;

namespace Lumos.GUI.Windows.Softdesk.Designer
{
    public partial class DesignControl 
    {
        public AbstractSDControl DesigningControl { get; internal set; }
        public HelperLines Helpers { get; private set; }
        private HelperLines CloneHelperLines { get; set; }

        public int ControlIndex { get; set; }

        private Point _cloneOffsetPoint;
        private System.Windows.Shapes.Rectangle _previewRectangle;
        private Point _originalPosition;


        // the rotation is based on the original control and not the design control
        public double RotationSave
        {
            get
            {
                RotateTransform trans = InnerControl.RenderTransform as RotateTransform;
                return trans != null ? trans.Angle : 0;
            }
            set
            {
                RotateTransform rotation = new RotateTransform(value, 0.5, 0.5);
                InnerControl.RenderTransform = rotation;
            }

        }

        public DesignControl(AbstractSDControl control, int controlIndex = 0)
        {
            InitializeComponent();
            this.ControlIndex = controlIndex;

            // always create selected, since the we implicitly create it by moving the mouse after the click
            Selector.SetIsSelected(this, true);

            // this wrapper around the original control
            DesigningControl = control;
            this.RenderTransform = control.RenderTransform;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            this.Margin = control.Margin;
            this.Width = control.ActualWidth;
            this.Height = control.ActualHeight;

            InnerControl.Children.Clear();

            var parent = control.Parent as Grid;
            ControlIndex = parent.Children.IndexOf(control);
            parent.Children.Remove(control);
            parent.Children.Add(this);

            InnerControl.Children.Add(control);
            control.RenderTransform = null;
            control.Margin = new Thickness(0, 0, 0, 0);

            // create helper lines
            Helpers = new HelperLines(this);

            control.ParentSoftdesk.RenderTransformChanged += ParentSoftdeskOnRenderTransformChanged;
            control.SizeChanged += Control_SizeChanged;
        }

        /// <summary>
        /// Keeps the design control in sync with the control if it is resized externally (Load, Undo/Redo, etc.)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width != this.Width || e.NewSize.Height != this.Height)
            {
                this.Width = e.NewSize.Width;
                this.Height = e.NewSize.Height;
            }
        }

        private void ParentSoftdeskOnRenderTransformChanged(System.Windows.Media.Transform newtransform) {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Deselects this design control and stops listening to render transform changes of the parent softdesk.
        /// </summary>
        public void Deselect()
        {
            Selector.SetIsSelected(this, false);
            DesigningControl.ParentSoftdesk.RenderTransformChanged -= ParentSoftdeskOnRenderTransformChanged;
            DesigningControl.SizeChanged -= Control_SizeChanged;
            
        }

        /// <summary>
        /// Removes this designcontrol from the softdesk.
        /// </summary>
        public void Delete()
        {
            DesigningControl.ParentSoftdesk.SoftdeleteControl(DesigningControl, true);
        }

        private void DesignControl_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // rotated rectangles are positioned by effecting their margin and controlling the rendertransform, hence the delta to maintain the relative position and 
            // as also used in the actual commands in the commandstack (undo/redo) this is correct and propper!
            _originalPosition = new Point(this.Margin.Left, this.Margin.Top); // position at click

            // if the shift key is pressed a move action of the control will copy the control at the new position and leave the original control where she is
            if (Keyboard.IsKeyDown(Key.LeftShift) && e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(this);
                _previewRectangle = new System.Windows.Shapes.Rectangle();
                _previewRectangle.Width = this.Width;
                _previewRectangle.Height = this.Height;
                _previewRectangle.RenderTransform = this.RenderTransform;
                _previewRectangle.HorizontalAlignment = HorizontalAlignment.Left;
                _previewRectangle.VerticalAlignment = VerticalAlignment.Top;
                _previewRectangle.Margin = this.Margin;
                _previewRectangle.Fill = System.Windows.Media.Brushes.CornflowerBlue;
                _previewRectangle.Opacity = 0.8;
                (this.Parent as Grid)?.Children.Add(_previewRectangle);
                _cloneOffsetPoint = e.GetPosition(this);
                CloneHelperLines = new HelperLines(_previewRectangle);
            }

            // control + click causes the actual control under the click location to be selected
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                DesigningControl?.ParentSoftdesk?.Model?.DesignTool?.DeactivateDesignerOnControl(DesigningControl);
            }
        }

        private void DesignControl_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _previewRectangle != null)
            {
                var parent = this.Parent as Grid;
                if (parent != null)
                {
                    _previewRectangle.Margin = new Thickness(e.GetPosition(parent).X - _cloneOffsetPoint.X, e.GetPosition(parent).Y - _cloneOffsetPoint.Y, 0, 0);
                    CloneHelperLines?.UpdateHelperLines();
                }
            }
        }

        private void DesignControl_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_previewRectangle != null) // a preview rectangle is only instanciated when the shift key is pressed
            {
                (this.Parent as Grid)?.Children.Remove(_previewRectangle);
                DesigningControl.ParentSoftdesk.Model.DesignTool.DeactivateDesignerOnAllControls();
                if (CloneHelperLines != null && CloneHelperLines.HasRecommendedLocation)
                {
                    DesigningControl.ParentSoftdesk.CreateControlClone(DesigningControl, CloneHelperLines.RecommendedLocation.Left, CloneHelperLines.RecommendedLocation.Top);
                }
                else
                { 
                    DesigningControl.ParentSoftdesk.CreateControlClone(DesigningControl, _previewRectangle.Margin.Left, _previewRectangle.Margin.Top);
                }
                CloneHelperLines?.Deactivate();
                _previewRectangle = null;
            }

            MoveCommand mvc = new MoveCommand(DesigningControl, _originalPosition);
            mvc.Perform(DesigningControl?.ParentSoftdesk?.Model?.DesignTool.CommandStack);
        }

        private void DesignControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DesigningControl.Width = this.Width;
            DesigningControl.Height = this.Height;
        }
    }
}
