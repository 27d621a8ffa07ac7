/*
 * ControlFactory turns a type string into a new softdesk control, sized and placed on the canvas.
 * CreateControlFromType compares the string with the type constants one by one and hands off to a
 * private Create method. Each Create method builds the control from the id, falls back to its own
 * default size when width or height is null, and passes everything to SetDefaultValues. That
 * shared helper sets the display name, pins the control top-left and turns (x, y) into its margin.
 * A type string that matches no constant yields null.
 */
using System.Collections.Generic;
using Lumos.GUI.src.Windows.Softdesk.Controls;
using Lumos.GUI.Windows.Softdesk.Controls;

namespace Lumos.GUI.Windows.Softdesk.Designer
{
    public static class ControlFactory
    {

        /// <summary>
        /// These strings are the keys CreateControlFromType matches with ordinary string equality,
        /// so matching is case-sensitive: "slider" or " Slider" matches nothing and gives null.
        /// </summary>
        public static readonly string SLIDER_TYPE = "Slider";
        public static readonly string BUTTON_TYPE = "Button";
        public static readonly string LABEL_TYPE = "Label";
        public static readonly string COLORBAR_TYPE = "ColorBar";
        public static readonly string POSITION_TYPE = "Position";        
        public static readonly string GROUPBOX_TYPE = "GroupBox";
        public static readonly string COLORGRID_TYPE = "ColorGrid";
        public static readonly string SIGNALLAMP_TYPE = "SignalLamp";
        public static readonly string HEADER_TYPE = "Header";
        public static readonly string BOX_TYPE = "Box";
        public static readonly string CUE_LIST_SELECTOR = "CueListSelector";
        public static readonly string DEVICE_SELECTOR = "DeviceSelector";
        public static readonly string CUE_LIST_MONITOR = "CueListMonitor";
        public static readonly string TRACKPAD_TYPE = "Trackpad";


        /// <summary>
        /// The iterator runs again on every enumeration and yields twelve names in this fixed
        /// order. GroupBox and Trackpad can still be created by CreateControlFromType but are not
        /// yielded here.
        /// </summary>
        public static IEnumerable<string> SupportedControls
        {
            get
            {
                yield return SLIDER_TYPE;
                yield return BUTTON_TYPE;
                yield return COLORBAR_TYPE;
                yield return COLORGRID_TYPE;
                yield return POSITION_TYPE;
                yield return CUE_LIST_SELECTOR;
                yield return DEVICE_SELECTOR;
                yield return CUE_LIST_MONITOR;
                yield return SIGNALLAMP_TYPE;
                yield return LABEL_TYPE;
                yield return HEADER_TYPE;
                yield return BOX_TYPE;
            }
        }

        /// <summary>
        /// CreateControlFromType always passes width and height explicitly, often as null, so the
        /// parameter defaults do not apply on that path. The ?? fallbacks supply the size: a Slider
        /// requested with width null and height 120 becomes 50 by 120.
        /// </summary>
        private static SDSlider CreateSlider(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 50, double? height = 200)
        {
            SDSlider slider = new SDSlider(id);
            SetDefaultValues(slider, displayName, x, y, width ?? 50, height ?? 200);            
            return slider;
        }

        /// <summary>
        /// CreateControlFromType never passes content, so buttons made through the factory always
        /// start with the text "Button"; only a direct call could set other text.
        /// </summary>
        private static SDButton CreateButton(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 100, double? height = 100, string content = "Button")
        {
            SDButton button = new SDButton(id);
            SetDefaultValues(button, displayName, x, y, width ?? 100, height ?? 100);
            button.Text = content;
            return button;
        }

        /// <summary>
        /// As with buttons, the factory path never passes content, so labels start with the text
        /// "Label" at a default size of 80 by 20.
        /// </summary>
        private static SDLabel CreateLabel(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 80, double? height = 20, string content = "Label")
        {
            SDLabel label = new SDLabel(id);
            SetDefaultValues(label, displayName, x, y, width ?? 80, height ?? 20);
            label.Text = content;
            return label;
        }

        /// <summary>
        /// The color bar uses the same default size as the header, 300 by 40.
        /// </summary>
        private static SDColorBar CreateColorBar(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 300, double? height = 40)
        {
            SDColorBar colorbar = new SDColorBar(id);
            SetDefaultValues(colorbar, displayName, x, y, width ?? 300, height ?? 40);            
            return colorbar;
        }

        private static SDPosition CreatePosition(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 200, double? height = 200)
        {
            SDPosition pos = new SDPosition(id);
            SetDefaultValues(pos, displayName, x, y, width ?? 200, height ?? 200);            
            return pos;
        }

        /// <summary>
        /// The group box is the only control with a square default larger than 200, at 300 by 300.
        /// </summary>
        private static SDGroupBox CreateGroupBox(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 300, double? height = 300)
        {
            SDGroupBox gb = new SDGroupBox(id);
            SetDefaultValues(gb, displayName, x, y, width ?? 300, height ?? 300);            
            return gb;
        }

        private static SDColorGrid CreateColorGrid(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 150, double? height = 150)
        {
            SDColorGrid grid = new SDColorGrid(id);
            SetDefaultValues(grid, displayName, x, y, width ?? 150, height ?? 150);            
            return grid;
        }
        private static SDSignalLamp CreateSignalLamp(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 50, double? height = 50)
        {
            SDSignalLamp sl = new SDSignalLamp(id);
            SetDefaultValues(sl, displayName, x, y, width ?? 50, height ?? 50);
            return sl;
        }

        private static SDHeader CreateHeader(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 300, double? height = 40)
        {
            SDHeader header = new SDHeader(id);
            SetDefaultValues(header, displayName, x, y, width ?? 300, height ?? 40);
            return header;
        }

        private static SDBox CreateBox(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 300, double? height = 200)
        {
            SDBox box = new SDBox(id);
            SetDefaultValues(box, displayName, x, y, width ?? 300, height ?? 200);
            return box;
        }

        /// <summary>
        /// The cue list selector and the device selector share the default size of 250 by 50.
        /// </summary>
        private static SDCueListSelector CreateCueSelector(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 250, double? height = 50)
        {
            SDCueListSelector selector = new SDCueListSelector(id);
            SetDefaultValues(selector, displayName, x, y, width ?? 250, height ?? 50);
            return selector;
        }
        private static SDDeviceSelector CreateDeviceSelector(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 250, double? height = 50)
        {
            SDDeviceSelector selector = new SDDeviceSelector(id);
            SetDefaultValues(selector, displayName, x, y, width ?? 250, height ?? 50);
            return selector;
        }
        /// <summary>
        /// The cue list monitor and the trackpad both fall back to 250 by 150.
        /// </summary>
        private static SDCueListMonitor CreateCueListMonitor(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 250, double? height = 150)
        {
            SDCueListMonitor monitor = new SDCueListMonitor(id);
            SetDefaultValues(monitor, displayName, x, y, width ?? 250, height ?? 150);
            return monitor;
        }
        private static SDTrackpad CreateTrackpad(string id = null, string displayName = null,  double x = 0, double y = 0, double? width = 250, double? height = 150)
        {
            SDTrackpad tp = new SDTrackpad(id);
            SetDefaultValues(tp, displayName, x, y, width ?? 250, height ?? 150);
            return tp;
        }

        /// <summary>
        /// Every Create method ends here, so all created controls get the same alignment and
        /// positioning rules.
        /// </summary>
        private static void SetDefaultValues(AbstractSDControl control, string displayName, double x, double y, double width, double height)
        {
            // A null, empty or whitespace-only name is not stored; FixDisplayName is called on the
            // control instead.
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                control.DisplayName = displayName;
            }
            else
            {
                control.FixDisplayName();
            }
            // Top and Left alignment make the margin's left and top values act as an offset from
            // the parent's top-left corner. Without them the margin would shift the control
            // relative to a centered or stretched layout.
            control.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            control.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Only the left and top edges carry position. For example, x = 120 and y = 40 give
            // Thickness(120, 40, 0, 0), placing the control 120 right and 40 down.
            control.Margin = new System.Windows.Thickness(x, y, 0, 0);
            control.Width = width;
            control.Height = height;
        }
        
        /// <summary>
        /// Creates a new SD-control based on the provided type. The optional parameters are the values you want to set for the control.
        /// 
        /// Preferentially, you want to use this method to create the control inside an SD-file instead of creating the controls directly.
        /// </summary>
        /// <param name="type">The type of control you want to have  e.g. <see cref="SLIDER_TYPE"/></param>
        /// <param name="id">The unique identifier for the control</param>
        /// <param name="displayName">The name under which the control will be displayed for users.</param>
        /// <param name="x">The horizontal position of the control on the SD-canvas</param>
        /// <param name="y">The vertical position of the control on the SD-canvas</param>
        /// <param name="width">The width of the control</param>
        /// <param name="height">The hight of the control</param>
        /// <returns>An <see cref="AbstractSDControl"/> with the provided initial values</returns>
        public static AbstractSDControl CreateControlFromType(string type, string id = null, string displayName = null,  double x = 0, double y = 0, double? width = null, double? height = null)
        {
            // The checks run in sequence and the first match returns. A null type equals none of
            // the constants and falls through to the final null.
            if (type == SLIDER_TYPE)
                return CreateSlider(id, displayName, x, y, width, height);

            if (type == BUTTON_TYPE)
                return CreateButton(id, displayName, x, y, width, height);

            if (type == LABEL_TYPE)
                return CreateLabel(id, displayName, x, y, width, height);

            if (type == COLORBAR_TYPE)
                return CreateColorBar(id, displayName, x, y, width, height);

            if (type == GROUPBOX_TYPE)
                return CreateGroupBox(id, displayName, x, y, width, height);

            if (type == POSITION_TYPE)
                return CreatePosition(id, displayName, x, y, width, height);

            if (type == COLORGRID_TYPE)
                return CreateColorGrid(id, displayName, x, y, width, height);

            // After this check come the header, box and selector types, then the cue list monitor
            // and trackpad, each handed off with the same arguments.
            if (type == SIGNALLAMP_TYPE)
                return CreateSignalLamp(id, displayName, x, y, width, height);
            if (type == HEADER_TYPE)
                return CreateHeader(id, displayName, x, y, width, height);

            if (type == BOX_TYPE)
                return CreateBox(id, displayName, x, y, width, height);

            if (type == CUE_LIST_SELECTOR)
                return CreateCueSelector(id, displayName, x, y, width, height);
            if (type == DEVICE_SELECTOR)
                return CreateDeviceSelector(id, displayName, x, y, width, height);
            if (type == CUE_LIST_MONITOR)
                return CreateCueListMonitor(id, displayName, x, y, width, height);
            if (type == TRACKPAD_TYPE)
                return CreateTrackpad(id, displayName, x, y, width, height);

            // Reached for any unknown, misspelled or null type, so callers must handle a null
            // control before using it.
            return null;
        }
    }
}
