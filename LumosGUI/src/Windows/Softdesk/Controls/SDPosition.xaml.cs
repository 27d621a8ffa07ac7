/*
 * Lets the user set a pan/tilt position by pressing, dragging or touching inside a square field,
 * and sends it as the link value. Each handler sets a margin that centres PositionBall under the
 * pointer. It then scales the ball centre's share of SettingGrid's width and height onto the range
 * from MinLinkValue to MaxLinkValue, stores the result in Value and raises OnLinkValueChanged.
 * Mouse and touch each capture the grid while pressed. Two flags keep mouse moves from acting
 * during a touch or just after a double-click. SetSize keeps the field square.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// Interaction logic for SDPosition.xaml
    /// </summary>
    public partial class SDPosition : AbstractSDControl
    {
        
        /// <summary>
        /// Set by CenterOnDoubleClick. The next mouse move with the button down is skipped and
        /// clears the flag, so the centred value is not replaced by a drag value at once.
        /// </summary>
        private bool doubleClicked = false;
        /// <summary>
        /// True from touch-down to touch-up. While it is set, mouse moves are ignored, since WPF
        /// may raise them as promoted copies of the touch.
        /// </summary>
        private bool isTouched = false;
       
        public SDPosition(string id = null) : base(id)
        {
            InitializeComponent();
            Value = new Position();
            SetSize();
        }

        public Position Value { get; set; }

        public override string Type
        {
            get { return Designer.ControlFactory.POSITION_TYPE; }
        }

        /// <summary>
        /// Each axis spans 180 units, from -90 to 90. Every conversion reads these bounds.
        /// </summary>
        public override object MinLinkValue
        {
            get { return new Position(-90.0, -90.0); }
        }

        public override object MaxLinkValue
        {
            get { return new Position(90.0, 90.0); }
        }

        public override bool IsSourceControl { get { return true; } }
        public override ESDControlType SDControlType { get { return ESDControlType.Position; } }
        public override void SetLinkValue(object newValue)
        {
            
        }

        protected override object GetLinkValueInternal()
        {
            return Value;
        }

        /// <summary>
        /// Left/Top alignment makes Margin an offset from the field's top-left corner. Subtracting
        /// half the ball size centres the ball under the pointer, and the conversion adds the half
        /// back. Example: on a 200-wide grid with the centre at 50, 50/200 = 0.25, times 180 is 45,
        /// plus -90 gives pan -45. Y grows downward, so the top edge gives tilt -90. The capture
        /// keeps moves and the release arriving after the pointer leaves the grid.
        /// </summary>
        private void SetPositionMouseDown(object sender, MouseButtonEventArgs e)
        {

            if (ParentSoftdesk.IsEditMode) return; 

            PositionBall.HorizontalAlignment = HorizontalAlignment.Left;
            PositionBall.VerticalAlignment = VerticalAlignment.Top;
            var posX = e.GetPosition(RectRelativePosition).X - PositionBall.Width / 2;
            var posY = e.GetPosition(RectRelativePosition).Y - PositionBall.Height / 2;


            PositionBall.Margin = new Thickness(posX, posY, 0, 0);
            var positionX = (((PositionBall.Margin.Left + PositionBall.ActualWidth / 2) / SettingGrid.ActualWidth) * (((Position) MaxLinkValue).Pan - ((Position) MinLinkValue).Pan)) + ((Position) MinLinkValue).Pan;
            var positionY = (((PositionBall.Margin.Top + PositionBall.ActualHeight / 2) / SettingGrid.ActualHeight) * (((Position) MaxLinkValue).Tilt - ((Position) MinLinkValue).Tilt)) + ((Position) MinLinkValue).Tilt;
            Value = new Position(positionX, positionY);
            OnLinkValueChanged();
            SettingGrid.CaptureMouse();
        }

        /// <summary>
        /// Same conversion for a touch point. The touch is captured, isTouched blocks mouse moves
        /// meanwhile, and handling the event stops WPF from promoting it to a mouse press.
        /// </summary>
        private void SettingGrid_TouchDown(object sender, TouchEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode) return;
            

            PositionBall.HorizontalAlignment = HorizontalAlignment.Left;
            PositionBall.VerticalAlignment = VerticalAlignment.Top;
            var posX = e.GetTouchPoint(RectRelativePosition).Position.X - PositionBall.Width / 2;
            var posY = e.GetTouchPoint(RectRelativePosition).Position.Y - PositionBall.Height / 2;


            PositionBall.Margin = new Thickness(posX, posY, 0, 0);
            var positionX = (((PositionBall.Margin.Left + PositionBall.ActualWidth / 2) / SettingGrid.ActualWidth) * (((Position) MaxLinkValue).Pan - ((Position) MinLinkValue).Pan)) + ((Position) MinLinkValue).Pan;
            var positionY = (((PositionBall.Margin.Top + PositionBall.ActualHeight / 2) / SettingGrid.ActualHeight) * (((Position) MaxLinkValue).Tilt - ((Position) MinLinkValue).Tilt)) + ((Position) MinLinkValue).Tilt;
            Value = new Position(positionX, positionY);
            OnLinkValueChanged();
            isTouched = true;
            SettingGrid.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        private void SetPositionMouseMove(object sender, MouseEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode) return;
            if (isTouched) return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (doubleClicked)
                {
                    doubleClicked = false;
                    return;
                }
                PositionBall.HorizontalAlignment = HorizontalAlignment.Left;
                PositionBall.VerticalAlignment = VerticalAlignment.Top;
                var posX = e.GetPosition(RectRelativePosition).X - PositionBall.Width / 2;
                var posY = e.GetPosition(RectRelativePosition).Y - PositionBall.Height / 2;

                // Limits the ball centre to the range from 0 to the grid size on each axis, so the
                // values stay between the minimum and the maximum.
                if (posX < -(PositionBall.Width / 2)) posX = -(PositionBall.Width / 2);
                if (posX > SettingGrid.ActualWidth - PositionBall.Width / 2)
                    posX = SettingGrid.ActualWidth - PositionBall.Width / 2;
                if (posY < -(PositionBall.Height / 2)) posY = -(PositionBall.Height / 2);
                if (posY > SettingGrid.ActualHeight - PositionBall.Height / 2)
                    posY = SettingGrid.ActualHeight - PositionBall.Height / 2;


                PositionBall.Margin = new Thickness(posX, posY, 0, 0);
                var positionX = LumosTools.RuleOfThree(PositionBall.Margin.Left + PositionBall.ActualWidth / 2, SettingGrid.ActualWidth, 0, ((Position) MaxLinkValue).Pan, ((Position) MinLinkValue).Pan, 
                    LumosTools.ERuleOfThreeBehavior.ReturnValueWhenOutside);
                // Example: a centre at 200 on a 200-high grid gives 1 × 180 − 90 = tilt 90.
                var positionY = (((PositionBall.Margin.Top + PositionBall.ActualHeight / 2) / SettingGrid.ActualHeight) * (((Position) MaxLinkValue).Tilt - ((Position) MinLinkValue).Tilt)) + ((Position) MinLinkValue).Tilt;
                Value = new Position(positionX, positionY);
                OnLinkValueChanged();
            }
        }

        /// <summary>
        /// Follows the captured touch with the same limits as mouse moves. It skips the isTouched
        /// check and leaves the event unhandled.
        /// </summary>
        private void SettingGrid_TouchMove(object sender, TouchEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode) return;
        
            PositionBall.HorizontalAlignment = HorizontalAlignment.Left;
            PositionBall.VerticalAlignment = VerticalAlignment.Top;
            var posX = e.GetTouchPoint(RectRelativePosition).Position.X - PositionBall.Width / 2;
            var posY = e.GetTouchPoint(RectRelativePosition).Position.Y - PositionBall.Height / 2;
            if (posX < -(PositionBall.Width / 2)) posX = -(PositionBall.Width / 2);
            if (posX > SettingGrid.ActualWidth - PositionBall.Width / 2)
                posX = SettingGrid.ActualWidth - PositionBall.Width / 2;
            if (posY < -(PositionBall.Height / 2)) posY = -(PositionBall.Height / 2);
            if (posY > SettingGrid.ActualHeight - PositionBall.Height / 2)
                posY = SettingGrid.ActualHeight - PositionBall.Height / 2;


            PositionBall.Margin = new Thickness(posX, posY, 0, 0);
            var positionX = LumosTools.RuleOfThree(PositionBall.Margin.Left + PositionBall.ActualWidth / 2, SettingGrid.ActualWidth, 0, ((Position)MaxLinkValue).Pan, ((Position)MinLinkValue).Pan,
                LumosTools.ERuleOfThreeBehavior.ReturnValueWhenOutside);
            var positionY = (((PositionBall.Margin.Top + PositionBall.ActualHeight / 2) / SettingGrid.ActualHeight) * (((Position)MaxLinkValue).Tilt - ((Position)MinLinkValue).Tilt)) + ((Position)MinLinkValue).Tilt;
            Value = new Position(positionX, positionY);
            OnLinkValueChanged();
        }


        private void SDPosition_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
        }

        /// <summary>
        /// Sets SettingGrid to a square whose side is the smaller of InnerGrid's actual sizes, so
        /// 300×200 gives 200×200. Equal sides leave the size as it is. Before the first layout pass
        /// both actual sizes are 0, so nothing changes until a later size change.
        /// </summary>
        private void SetSize()
        {
            if (InnerGrid.ActualWidth > InnerGrid.ActualHeight)
            {
                SettingGrid.Height = InnerGrid.ActualHeight;
                SettingGrid.Width = InnerGrid.ActualHeight;
            }

            else if (InnerGrid.ActualHeight > InnerGrid.ActualWidth)
            {
                SettingGrid.Height = InnerGrid.ActualWidth;
                SettingGrid.Width = InnerGrid.ActualWidth;
            }
        }

        private void SDPosition_OnInitialized(object sender, EventArgs e)
        {
            SetSize();
        }

        /// <summary>
        /// Centres the ball and sends (0, 0), the midpoint of both ranges. Setting doubleClicked
        /// stops the drag that follows the double-click from moving the ball off centre.
        /// </summary>
        private void CenterOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ParentSoftdesk.IsEditMode) return;

            PositionBall.Margin = new Thickness((SettingGrid.ActualWidth/2) - PositionBall.ActualWidth/2, (SettingGrid.ActualHeight/2) - PositionBall.ActualHeight/2, 0,0);
            Value = new Position(0,0);
            OnLinkValueChanged();
            e.Handled = true;
            doubleClicked = true;
        }

        private void SettingGrid_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            SettingGrid.ReleaseMouseCapture();
        }

        /// <summary>
        /// Releases every touch captured on the grid and lets mouse moves act again.
        /// </summary>
        private void SettingGrid_TouchUp(object sender, TouchEventArgs e)
        {
            SettingGrid.ReleaseAllTouchCaptures();
            isTouched = false;
        }
    }
}
