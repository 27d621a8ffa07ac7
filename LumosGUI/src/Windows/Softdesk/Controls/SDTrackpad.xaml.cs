/*
 * Softdesk control that turns mouse drags into a pan/tilt Position output. SetLinkValue chooses
 * the mode: a string is taken as a device ID to look up in the GUI session, and a Position becomes
 * the starting relative position. On mouse down the start point is recorded and the clamp bounds
 * are set, either from the device's position property or to plus or minus 90. While the left
 * button is held, each move offsets the position, clamps it, passes it through
 * LumosTools.RuleOfThree and stores it as the link value, which stays null until the first drag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using log4net;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Windows.Softdesk.Controls;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;

namespace Lumos.GUI.src.Windows.Softdesk.Controls
{
    /// <summary>
    ///     Interaction logic for SDTrackpad.xaml
    /// </summary>
    public partial class SDTrackpad
    {
        [UsedImplicitly] private enum EInputMode
        {
            None,
            DeviceId,
            Position
        }

        #region Variables

        /// <summary>
        /// Stays None until SetLinkValue receives a string or a Position; neither mouse handler
        /// acts while it is None.
        /// </summary>
        private EInputMode _mode = EInputMode.None;

        private IDeviceFacade deviceFacade;
        /// <summary>
        /// Base that drag offsets are added to. It is set by SetLinkValue in Position mode, or from
        /// the device's current value on mouse down in DeviceId mode.
        /// </summary>
        private Position relativePosition;
        /// <summary>
        /// The last computed output, returned by GetLinkValueInternal; it is null until the first
        /// drag.
        /// </summary>
        private Position value;

        private Point startPoint;
        
        /// <summary>
        /// Clamp bounds for drags, replaced on each mouse down.
        /// </summary>
        private Position _minPosition = new Position(-90, -90);
        private Position _maxPosition = new Position(90, 90);
        private string deviceId;

        #endregion

        #region Constructors

        public SDTrackpad(string id = null)
            : base(id)
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public override bool IsSinkControl => true;

        public override bool IsSourceControl => true;

        #endregion

        #region Link Properties

        public override object MinLinkValue => new Position(-90, -90);

        public override object MaxLinkValue => new Position(90, 90);

        /// <summary>
        /// A string always switches to DeviceId mode, even when no device matches, and deviceFacade
        /// then keeps any earlier device. A Position switches to Position mode, and other types
        /// change nothing.
        /// </summary>
        public override void SetLinkValue(object newValue)
        {
            string stringVal = newValue as string;

            if (stringVal != null)
            {
                deviceId = stringVal;
                IDeviceFacade deviceFacade = ConnectionManager.getInstance().GuiSession.Devices.FirstOrDefault(n=>n.ID == stringVal);
                if (deviceFacade != null)
                {
                    this.deviceFacade = deviceFacade;
                }

                _mode = EInputMode.DeviceId;
            }

            Position positionVal = newValue as Position;
            if (positionVal != null)
            {
                relativePosition = positionVal;
                _mode = EInputMode.Position;
            }
        }

        #endregion

        #region Type Properties

        public override string Type => ControlFactory.TRACKPAD_TYPE;
        public override ESDControlType SDControlType => ESDControlType.Position;

        #endregion

  
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF raises mouse events on the UI thread, so Dispatcher.Invoke runs this body
            // synchronously.
            Dispatcher.Invoke(() =>
            {
                // In DeviceId mode, the start point and base position are captured only when the
                // device has a POSITION property whose current GUI value is a PositionFannedValue.
                // Otherwise the previous startPoint and relativePosition remain.
                if (_mode == EInputMode.DeviceId)
                {
                    if (this.deviceFacade != null)
                    {
                        IDevicePropertyFacade property =
                            deviceFacade.GUIProperties.FirstOrDefault(n => n.PropertyType == EPropertyType.POSITION);

                        if (property != null)
                        {
                            IGUIPropertyValue guiValue = property.CurrentGUIValue;
                            PositionFannedValue fannedValue = guiValue.GUIValue as PositionFannedValue;

                            if (fannedValue != null)
                            {
                                this._minPosition =
                                    property.LowerBound as Position;
                                _maxPosition =
                                    property.UpperBound as Position;

                                // The drag starts from the pan and tilt of the fanned value's LB.
                                var curPosition = fannedValue.LB;
                                startPoint = e.GetPosition(this);
                                relativePosition = new Position(curPosition.Pan, curPosition.Tilt);
                            }
                        }
                    }
                }
                else if (_mode == EInputMode.Position)
                {
                    // Position mode uses fixed bounds of plus or minus 90 and does not refresh
                    // relativePosition, so every drag restarts from the position last given to
                    // SetLinkValue.
                    _minPosition = new Position(-90, -90);
                    _maxPosition = new Position(90, 90);
                    startPoint = e.GetPosition(this);
                }
            });
        }

        protected override object GetLinkValueInternal() => value;


        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // In DeviceId mode relativePosition stays null until a mouse down succeeds, so
                // moves before that are ignored.
                if (e.LeftButton == MouseButtonState.Pressed && _mode != EInputMode.None && relativePosition != null)
                {
                    InfoTextBlock.Text = "Relative Position: " + string.Format("{0:0.00}", relativePosition.Pan) + ", " + string.Format("{0:0.00}", relativePosition.Tilt) + "\n";
                    // The offset is start minus current, so dragging left or up raises pan or
                    // tilt, and every 6 units moved change it by 1. For example, a drag of 60 left
                    // and 30 down gives a vector of (60, -30), so pan rises by 10 and tilt falls
                    // by 5.
                    var vector = startPoint - e.GetPosition(this);
                    InfoTextBlock.Text += "Diff: " + string.Format("{0:0.00}", vector.X) + ", " + string.Format("{0:0.00}", vector.Y) + "\n";

                    var moveValueX = vector.X/6.0;
                    var moveValueY = vector.Y/6.0;
                    
                    InfoTextBlock.Text += "MoveValues: " + string.Format("{0:0.00}", moveValueX) + ", " + string.Format("{0:0.00}", moveValueY) + "\n";

                    var pan = relativePosition.Pan + moveValueX;
                    var tilt = relativePosition.Tilt + moveValueY;

                        
                    // Clamping uses the bounds set on mouse down, before the values are passed to
                    // RuleOfThree.
                    if(pan > _maxPosition.Pan) pan = _maxPosition.Pan;
                    if (pan < _minPosition.Pan) pan = _minPosition.Pan;

                    if(tilt > _maxPosition.Tilt) tilt = _maxPosition.Tilt;
                    if (tilt < _minPosition.Tilt) tilt = _minPosition.Tilt;

                    InfoTextBlock.Text += "New Position Relative: " + string.Format("{0:0.00}", pan) + ", " + string.Format("{0:0.00}\n", tilt);

                    // RuleOfThree receives the clamped value, the maximum and minimum bounds, and
                    // then 90 and -90.
                    var panOut = LumosTools.RuleOfThree(pan,
                        _maxPosition.Pan,
                        _minPosition.Pan, 90, -90);

                    var tiltOut = LumosTools.RuleOfThree(tilt,
                        _maxPosition.Tilt,
                        _minPosition.Tilt, 90, -90);

                    value = new Position(panOut, tiltOut);

                    InfoTextBlock.Text += "New Position Output: " + string.Format("{0:0.00}", value.Pan) + ", " + string.Format("{0:0.00}", value.Tilt);

                    // This runs on every qualifying move event, not only when the button is
                    // released.
                    OnLinkValueChanged();
                }
            });
        }
        
        /// <summary>
        /// The release point is read but not stored; a drag ends only because the move handler
        /// checks the left button.
        /// </summary>
        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var upPoint = e.GetPosition(this);
        }
    }
}
