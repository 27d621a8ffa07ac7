/*
 * Supplies the default theme's colors, font name, opacity and WPF brushes as static read-only
 * properties, and gives the theme its display name through the instance Name override. No field
 * stores anything, so each getter works out its value when it is read, and nothing depends on the
 * order of calls. Many entries are defined through others, mostly DefaultSelectedColor,
 * DefaultBackColor, DefaultBackColorDim, DefaultForeColor and the combo-box set, so editing one of
 * those base getters recolors every entry that refers to it. The Color alias resolves the clash
 * between System.Drawing.Color and System.Windows.Media.Color, so plain Color means the GDI+
 * struct everywhere except the WPF brush at the end.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace Lumos.GUI.Themes
{
    /// <summary>
    /// Apart from Name, every member is static, so the values can be read through the type name
    /// without creating a theme instance.
    /// </summary>
    public class DefaultTheme : AbstractGUITheme
    {
        /// <summary>
        /// The only instance member; it returns the same literal on every call.
        /// </summary>
        public override string Name { get { return "Default"; } }

        #region "General"

        // General colors
        public static Color DefaultBackColor { get { return Color.FromArgb(240, 240, 240); } }
        /// <summary>
        /// FromArgb with three arguments sets alpha to 255, so this accent is an opaque blue (0,
        /// 120, 215). Selection, focus and highlight getters in list views, tree views, text boxes,
        /// track bars and the XNA views return it, so changing it here recolors all of them
        /// together.
        /// </summary>
        public static Color DefaultSelectedColor { get { return Color.FromArgb(0, 120, 215); } }
        public static Color DefaultBackColorLight { get { return Color.White; } }
        /// <summary>
        /// A mid gray (171, 171, 171) that the tab hover color and the track bar tick and track
        /// colors reuse.
        /// </summary>
        public static Color DefaultBackColorDim { get { return Color.FromArgb(171, 171, 171); } }
        /// <summary>
        /// Follows DefaultBackColor, so tool areas change whenever the general back color changes.
        /// </summary>
        public static Color DefaultBackColorTools { get { return DefaultBackColor; } }
        /// <summary>
        /// Base text color that the XNA data grid, timecode player and input node fore colors
        /// return.
        /// </summary>
        public static Color DefaultForeColor { get { return Color.Black; } }

        #endregion

        #region "Input"

        // Input Colors
        public static Color DefaultWatermarkForeColor { get { return System.Drawing.SystemColors.GrayText; } }

        #endregion

        #region "Form"
        #region "ToolStrip"

        // ToolStrip Colors
        public static Color DefaultToolStripBackColor { get { return Color.FromArgb(249, 249, 249); } }
        #endregion

        #region "StageView"

        // StageView Colors
        public static Color DefaultStageViewBackColor { get { return Color.FromArgb(240, 240, 240); } }

        #endregion

        #region "ListView"

        // ListView Colors
        public static Color DefaultListViewBackColor { get { return Color.FromArgb(255, 255, 255); } }
        /// <summary>
        /// These two grays repeat the RGB of DefaultBackColor as literals rather than referring to
        /// it, so they keep 240 gray even if the general back color is changed.
        /// </summary>
        public static Color DefaultListViewHeaderSeperatorColor { get { return Color.FromArgb(240, 240, 240); } }
        public static Color DefaultListViewHighlightColor { get { return Color.FromArgb(240, 240, 240); } }
        /// <summary>
        /// Focused highlight follows the shared accent, while the unfocused highlight above is a
        /// fixed light gray.
        /// </summary>
        public static Color DefaultListViewHighlightFocusColor { get { return DefaultSelectedColor; } }
        /// <summary>
        /// Header cells are opaque white, the same RGB as the list view back color.
        /// </summary>
        public static Color DefaultListViewHeaderCellBackColor { get { return Color.FromArgb(255, 255, 255); } }

        #endregion

        #region "DataGridView"

        // DataGridView Colors
        public static Color DefaultDataGridViewBackColor { get { return Color.FromArgb(171, 171, 171); } }
        /// <summary>
        /// FromArgb(0, 0, 0) is opaque black, because the three-argument overload fills alpha with
        /// 255.
        /// </summary>
        public static Color DefaultDataGridViewBorderColor { get { return Color.FromArgb(0, 0, 0); } }
        public static Color DefaultDataGridViewRubberColor { get { return Color.FromArgb(0, 0, 0); } }
        /// <summary>
        /// Both hover glyph colors use the accent's RGB as literals, so they are not tied to
        /// DefaultSelectedColor and will not follow a change to it.
        /// </summary>
        public static Color DefaultDataGridViewHoverActiveGlypColor { get { return Color.FromArgb(0, 120, 215); } }
        public static Color DefaultDataGridViewHoverNoneGlypColor { get { return Color.FromArgb(0, 120, 215); } }
        public static Color DefaultDataGridViewHeaderCellBackColor { get { return Color.FromArgb(240, 240, 240); } }
        public static Color DefaultDataGridViewCellBackColor { get { return Color.FromArgb(255, 255, 255); } }
        /// <summary>
        /// Error, warning and missing states use separate named colors so the three cell states can
        /// be told apart in the grid.
        /// </summary>
        public static Color DefaultDataGridViewErrorCellBackColor { get { return Color.Tomato; } }
        public static Color DefaultDataGridViewWarningCellBackColor { get { return Color.Orange; } }
        public static Color DefaultDataGridViewMissingCellBackColor { get { return Color.LightGray; } }
        /// <summary>
        /// Grid highlight follows the shared accent.
        /// </summary>
        public static Color DefaultDataGridViewHighlightColor { get { return DefaultSelectedColor; } }

        // Other "foreign" color
        public static Color DefaultDataGridViewSceneProgressCellBackColorPast { get { return Color.LightSalmon; } }
        /// <summary>
        /// Each scene progress state in this group has its own named back color, and the
        /// prospective state is plain white.
        /// </summary>
        public static Color DefaultDataGridViewSceneProgressCellBackColorActive { get { return Color.Gold; } }
        public static Color DefaultDataGridViewSceneProgressCellBackColorFade { get { return Color.DodgerBlue; } }
        public static Color DefaultDataGridViewSceneProgressCellBackColorPrepare { get { return Color.LightSkyBlue; } }
        public static Color DefaultDataGridViewSceneProgressCellBackColorWait { get { return Color.LightGreen; } }
        public static Color DefaultDataGridViewSceneProgressCellBackColorProspective { get { return Color.White; } }

        #endregion

        #region "MWTreeView"

        // TreeView Colors
        public static Color DefaultMWTreeViewBackColor { get { return Color.FromArgb(255, 255, 255); } }
        /// <summary>
        /// Tree lines are opaque black (alpha 255 from the three-argument FromArgb).
        /// </summary>
        public static Color DefaultMWTreeViewLineColor { get { return Color.FromArgb(0, 0, 0); } }
        public static Color DefaultMWTreeViewDisabledTreeNodeBackColor { get { return Color.FromArgb(240, 240, 240); } }
        /// <summary>
        /// Disabled text is a 160 gray drawn over the 240 gray disabled back color above it.
        /// </summary>
        public static Color DefaultMWTreeViewDisabledTreeNodeForeColor { get { return Color.FromArgb(160, 160, 160); } }
        /// <summary>
        /// Selected nodes take the accent as their back color and opaque white text from the next
        /// getter.
        /// </summary>
        public static Color DefaultMWTreeViewSelectedTreeNodeBackColor { get { return DefaultSelectedColor; } }
        public static Color DefaultMWTreeViewSelectedTreeNodeForeColor { get { return Color.FromArgb(255, 255, 255); } }
        /// <summary>
        /// FromArgb(alpha, baseColor) keeps the base RGB and replaces only the alpha. Example: the
        /// selected back color resolves to DefaultSelectedColor (255, 0, 120, 215), so this returns
        /// (127, 0, 120, 215), a roughly half-transparent tint of the selection color over whatever
        /// is painted beneath.
        /// </summary>
        public static Color DefaultMWTreeViewHoveredTreeNodeBackColor { get { return Color.FromArgb(127, DefaultMWTreeViewSelectedTreeNodeBackColor); } }
        /// <summary>
        /// Hovered glyphs use the same accent as selected nodes.
        /// </summary>
        public static Color DefaultMWTreeViewHoveredGlyphForeColor { get { return DefaultSelectedColor; } }

        #endregion

        #region "RichTextBox"

        // RichTextBox Colors
        public static Color DefaultRichTextBoxBackColor { get { return Color.FromArgb(240, 240, 240); } }
        /// <summary>
        /// Rich text boxes pair black text on a 240 gray back color.
        /// </summary>
        public static Color DefaultRichTextBoxForeColor { get { return Color.Black; } }
        /// <summary>
        /// Selected text is drawn white on the accent color, the same pairing the tree view uses
        /// for selected nodes.
        /// </summary>
        public static Color DefaultRichTextBoxSelectionBackColor { get { return DefaultSelectedColor; } }
        public static Color DefaultRichTextBoxSelectionForeColor { get { return Color.White; } }
        #endregion
        #endregion
        #region "Lumos"
        #region "Button"

        // Button Colors
        public static Color DefaultButtonBackColor { get { return Color.LightGray; } }
        /// <summary>
        /// White with alpha 63 out of 255, about 25 percent opacity, so it lightens whatever button
        /// back color lies under it rather than replacing it; the checked and pressed states return
        /// the same value.
        /// </summary>
        public static Color DefaultButtonCheckedBackColor { get { return Color.FromArgb(63, 255, 255, 255); } }
        public static Color DefaultButtonMouseDownBackColor { get { return Color.FromArgb(63, 255, 255, 255); } }
        /// <summary>
        /// Mouse-over uses alpha 32, about half the opacity of the checked and pressed overlays,
        /// giving a weaker lightening.
        /// </summary>
        public static Color DefaultButtonMouseOverBackColor { get { return Color.FromArgb(32, 255, 255, 255); } }
        /// <summary>
        /// Button highlight is a fixed DimGray and does not follow the shared accent.
        /// </summary>
        public static Color DefaultButtonHighlightColor { get { return Color.DimGray; } }

        #endregion

        #region "PatchMatrixControl"

        // PatchMatrixControl Colors
        public static Color DefaultPatchMatrixControlOutlineColor { get { return Color.Black; } }
        /// <summary>
        /// Patch matrix entries come in back and fore pairs; the default cell is a dark 76 gray
        /// with white text.
        /// </summary>
        public static Color DefaultPatchMatrixControlDefaultBackColor { get { return Color.FromArgb(76, 76, 76); } }
        public static Color DefaultPatchMatrixControlDefaultForeColor { get { return Color.White; } }
        /// <summary>
        /// Selected cells invert the default pair: a light 204 gray with black text.
        /// </summary>
        public static Color DefaultPatchMatrixControlSelectedBackColor { get { return Color.FromArgb(204, 204, 204); } }
        public static Color DefaultPatchMatrixControlSelectedForeColor { get { return Color.Black; } }
        /// <summary>
        /// Device cells use cyan with black text.
        /// </summary>
        public static Color DefaultPatchMatrixControlDeviceBackColor { get { return Color.Cyan; } }
        public static Color DefaultPatchMatrixControlDeviceForeColor { get { return Color.Black; } }
        /// <summary>
        /// Property cells use a 178 gray with black text.
        /// </summary>
        public static Color DefaultPatchMatrixControlPropertyBackColor { get { return Color.FromArgb(178, 178, 178); } }
        public static Color DefaultPatchMatrixControlPropertyForeColor { get { return Color.Black; } }
        /// <summary>
        /// DMX cells use opaque pure green (0, 255, 0) with black text.
        /// </summary>
        public static Color DefaultPatchMatrixControlDMXBackColor { get { return Color.FromArgb(0, 255, 0); } }
        public static Color DefaultPatchMatrixControlDMXForeColor { get { return Color.Black; } }

        #endregion

        #region "Controls"
        #region "GroupBox"

        // GroupBox Colors
        public static Color DefaultGroupBoxBackColor { get { return DefaultBackColor; } }

        #endregion

        #region "ComboBox"

        // ComboBox Colors
        public static Color DefaultComboBoxBackColor { get { return Color.White; } }
        /// <summary>
        /// Combo box highlight follows the shared accent; the button back color stays LightGray for
        /// the normal, mouse-over and pressed states.
        /// </summary>
        public static Color DefaultComboBoxHighlightColor { get { return DefaultSelectedColor; } }
        public static Color DefaultComboBoxButtonBackColor { get { return Color.LightGray; } }
        public static Color DefaultComboBoxButtonMouseOverBackColor { get { return Color.LightGray; } }
        public static Color DefaultComboBoxButtonMouseDownBackColor { get { return Color.LightGray; } }
        /// <summary>
        /// The 160 gray border value recurs as a literal for tab controls, progress bars and text
        /// boxes.
        /// </summary>
        public static Color DefaultComboBoxBorderColor { get { return Color.FromArgb(160, 160, 160); } }
        /// <summary>
        /// The arrow is drawn in black.
        /// </summary>
        public static Color DefaultComboBoxArrowColor { get { return Color.Black; } }

        #endregion

        #region "TabControl"

        // TabControl Colors
        public static Color DefaultTabConrolBackColor { get { return DefaultBackColor; } }
        /// <summary>
        /// Tab pages and the tab control both follow DefaultBackColor.
        /// </summary>
        public static Color DefaultTabConrolTabPageBackColor { get { return DefaultBackColor; } }
        /// <summary>
        /// Tab control border uses the same 160 gray literal as the combo box border.
        /// </summary>
        public static Color DefaultTabConrolBorderColor { get { return Color.FromArgb(160, 160, 160); } }
        /// <summary>
        /// Hovered tab page buttons use the dim gray base color.
        /// </summary>
        public static Color DefaultTabContolTabPageButtonHoverBackColor { get { return DefaultBackColorDim; } }

        #endregion

        #region "NumericUpDown"

        // NumericUpDown Colors
        public static Color DefaultNumericUpDownBackColor { get { return DefaultComboBoxBackColor; } }
        /// <summary>
        /// Every numeric up-down color returns a combo box getter, so the two controls look alike
        /// and a combo box change carries over here.
        /// </summary>
        public static Color DefaultNumericUpDownHighlightColor { get { return DefaultComboBoxHighlightColor; } }
        public static Color DefaultNumericUpDownButtonBackColor { get { return DefaultComboBoxButtonBackColor; } }
        /// <summary>
        /// Mouse-over and pressed states return the combo box button back color rather than the
        /// combo box mouse-over and pressed getters.
        /// </summary>
        public static Color DefaultNumericUpDownButtonMouseOverBackColor { get { return DefaultComboBoxButtonBackColor; } }
        public static Color DefaultNumericUpDownButtonMouseDownBackColor { get { return DefaultComboBoxButtonBackColor; } }
        public static Color DefaultNumericUpDownBorderColor { get { return DefaultComboBoxBorderColor; } }
        /// <summary>
        /// Arrow color also follows the combo box arrow, black.
        /// </summary>
        public static Color DefaultNumericUpDownArrowColor { get { return DefaultComboBoxArrowColor; } }

        #endregion

        #region "PositionControl"

        // PositionControl Colors
        public static Color DefaultPositionControlMainDotColor { get { return DefaultPositionControlForeColor; } }
        /// <summary>
        /// The main dot above returns this getter; because both are properties, reading the dot
        /// before this declaration still works.
        /// </summary>
        public static Color DefaultPositionControlForeColor { get { return Color.Black; } }
        /// <summary>
        /// Disabled state lightens both the fore color and the fane color to LightGray.
        /// </summary>
        public static Color DefaultPositionControlDisabledForeColor { get { return Color.LightGray; } }
        /// <summary>
        /// Fane color is Gray while enabled.
        /// </summary>
        public static Color DefaultPositionControlFaneColor { get { return Color.Gray; } }
        public static Color DefaultPositionControlDisabledFaneColor { get { return Color.LightGray; } }
        #endregion

        #region "Checkbox"

        // Checkbox Colors
        public static Color DefaultCheckBoxBackColor { get { return Color.Transparent; } }
        /// <summary>
        /// The outer check box back color is Transparent, so only this white inner area is filled.
        /// </summary>
        public static Color DefaultCheckBoxInnerBackColor { get { return Color.White; } }
        /// <summary>
        /// The check sign and the border are both black.
        /// </summary>
        public static Color DefaultCheckBoxCheckedSignColor { get { return Color.Black; } }
        public static Color DefaultCheckBoxBorderColor { get { return Color.Black; } }

        #endregion
        #region "Trackbar"

        // Trackbar Colors
        public static Color DefaultTrackBarBackColor { get { return DefaultBackColor; } }
        /// <summary>
        /// The track bar button is Gray normally and takes the accent color when enabled.
        /// </summary>
        public static Color DefaultTrackBarButtonColor { get { return Color.Gray; } }
        public static Color DefaultTrackBarButtonEnabledColor { get { return DefaultSelectedColor; } }
        /// <summary>
        /// Ticks and track both use DefaultBackColorDim, so they change together.
        /// </summary>
        public static Color DefaultTrackBarTickColor { get { return DefaultBackColorDim; } }
        public static Color DefaultTrackBarTrackColor { get { return DefaultBackColorDim; } }

        #endregion

        #region "ProgressBar"

        // ProgressBar Colors
        public static Color DefaultProgressBarBackColor { get { return Color.White; } }
        /// <summary>
        /// Both progress bar colors return the same red.
        /// </summary>
        public static Color DefaultProgressBarColor1 { get { return Color.Red; } }
        public static Color DefaultProgressBarColor2 { get { return Color.Red; } }
        /// <summary>
        /// Border uses the shared 160 gray literal.
        /// </summary>
        public static Color DefaultProgressBarBorderColor { get { return Color.FromArgb(160, 160, 160); } }

        #endregion
        #region "TextBox"

        // TextBox Colors
        public static Color DefaultTextBoxBackColor { get { return Color.White; } }
        /// <summary>
        /// Text selection follows the shared accent.
        /// </summary>
        public static Color DefaultTextBoxSelectionColor { get { return DefaultSelectedColor; } }
        /// <summary>
        /// The cursor is black, and the border is the shared 160 gray literal.
        /// </summary>
        public static Color DefaultTextBoxCursorColor { get { return Color.Black; } }
        public static Color DefaultTextBoxBorderColor { get { return Color.FromArgb(160, 160, 160); } }

        #endregion
        #endregion
        #region "DockPanel"

        /// <summary>
        /// Dock panel title colors come in top and bottom pairs; the inactive title runs from (215,
        /// 228, 242) at the top to the darker (191, 205, 219) at the bottom.
        /// </summary>
        public static Color DefaultInactiveDockPanelTitleBackColorTop { get { return Color.FromArgb(215, 228, 242); } }
        public static Color DefaultInaktiveDockPanelTitleBackColorBottom { get { return Color.FromArgb(191, 205, 219); } }
        /// <summary>
        /// The active title pair runs from (185, 209, 243) down to (153, 180, 209).
        /// </summary>
        public static Color DefaultActiveDockPanelTitleBackColorTop { get { return Color.FromArgb(185, 209, 243); } }
        public static Color DefaultAktiveDockPanelTitleBackColorBottom { get { return Color.FromArgb(153, 180, 209); } }
        /// <summary>
        /// The inactive tab top and bottom are both 227 gray, so the tab title has no visible
        /// change from top to bottom.
        /// </summary>
        public static Color DefaultInactiveTabTitleBackColorTop { get { return Color.FromArgb(227, 227, 227); } }
        public static Color DefaultInaktiveTabTitleBackColorBottom { get { return Color.FromArgb(227, 227, 227); } }
        /// <summary>
        /// The active tab title is white at both top and bottom.
        /// </summary>
        public static Color DefaultActiveTabTitleBackColorTop { get { return Color.White; } }
        public static Color DefaultAktiveTabTitleBackColorBottom { get { return Color.White; } }

        #endregion
        #endregion
        #region "XNALIB"

        #region "ScrollBar"

        // ScrollBar Colors
        public static Color DefaultXNATrackColor { get { return Color.White; } }
        /// <summary>
        /// The thumb darkens step by step: 200 gray normally, 166 when hovered, 96 when pressed.
        /// </summary>
        public static Color DefaultXNAThumbColor { get { return Color.FromArgb(200, 200, 200); } }
        public static Color DefaultXNAThumbHoveredColor { get { return Color.FromArgb(166, 166, 166); } }
        public static Color DefaultXNAThumbPressedColor { get { return Color.FromArgb(96, 96, 96); } }
        /// <summary>
        /// The scroll bar button is white normally, 218 gray when hovered and 96 gray when pressed.
        /// </summary>
        public static Color DefaultXNAScrollBarButtonColor { get { return Color.White; } }
        public static Color DefaultXNAScrollBarButtonHoveredColor { get { return Color.FromArgb(218, 218, 218); } }
        public static Color DefaultXNAScrollBarButtonPressedColor { get { return Color.FromArgb(96, 96, 96); } }
        /// <summary>
        /// The button glyph goes from 96 gray to black on hover and to white when pressed, so it
        /// contrasts with the dark 96 gray pressed button.
        /// </summary>
        public static Color DefaultXNAScrollBarButtonForeColor { get { return Color.FromArgb(96, 96, 96); } }
        public static Color DefaultXNAScrollBarButtonHoveredForeColor { get { return Color.Black; } }
        public static Color DefaultXNAScrollBarButtonPressedForeColor { get { return Color.White; } }
        /// <summary>
        /// The gap filler follows the scroll bar button color, so the two stay matched.
        /// </summary>
        public static Color DefaultXNAScrollBarGabFillerColor { get { return DefaultXNAScrollBarButtonColor; } }
        /// <summary>
        /// The selection rectangle uses the shared accent.
        /// </summary>
        public static Color DefaultXNASelectionRectangleColor { get { return DefaultSelectedColor; } }

        #endregion

        #region "DataGridView"

        // DataGridView Colors
        public static Color DefaultXNADataGridViewBackColor { get { return DefaultDataGridViewBackColor; } }
        /// <summary>
        /// The XNA grid takes its back color from the WinForms grid getter (171 gray) and its text
        /// from DefaultForeColor.
        /// </summary>
        public static Color DefaultXNADataGridViewForeColor { get { return DefaultForeColor; } }
        /// <summary>
        /// Grid lines are 180 gray and header cells 240 gray, both literals.
        /// </summary>
        public static Color DefaultXNADataGridViewGridColor { get { return Color.FromArgb(180, 180, 180); } }
        public static Color DefaultXNADataGridViewHeaderCellColor { get { return Color.FromArgb(240, 240, 240); } }
        /// <summary>
        /// Selected header cells and selected cells both use the shared accent.
        /// </summary>
        public static Color DefaultXNADataGridViewHeaderCellSelectedColor { get { return DefaultSelectedColor; } }
        public static Color DefaultXNADataGridViewCellBackColor { get { return Color.White; } }
        public static Color DefaultXNADataGridViewCellSelectedColor { get { return DefaultSelectedColor; } }

        // XNADataGridView Special
        public static Color DefaultProgrammerCellGroupOwnedForeColor { get { return Color.FromArgb(18, 18, 18); } }
        /// <summary>
        /// Owned and foreign-owned text are near-black grays, 18 and 36, so the two differ only
        /// slightly.
        /// </summary>
        public static Color DefaultProgrammerCellForeignGroupOwnedForeColor { get { return Color.FromArgb(36, 36, 36); } }
        /// <summary>
        /// Saved cells use LightGreen.
        /// </summary>
        public static Color DefaultProgrammerCellSavedColor { get { return Color.LightGreen; } }

        #endregion

        #region "IconView"

        // IconView Colors
        public static Color DefaultXNAIconViewGroupForeColor { get { return DefaultSelectedColor; } }
        /// <summary>
        /// All IconView colors return DefaultSelectedColor, so the whole view takes on the accent
        /// color.
        /// </summary>
        public static Color DefaultXNAIconViewSelectionGridColor { get { return DefaultSelectedColor; } }
        public static Color DefaultXNAIconViewIconBackColor { get { return DefaultSelectedColor; } }
        public static Color DefaultXNAIconViewIconSelectedColor { get { return DefaultSelectedColor; } }
        public static Color DefaultXNAIconViewHighlightColor { get { return DefaultSelectedColor; } }
        public static Color DefaultXNAIconViewToolTipColor { get { return DefaultSelectedColor; } }

        #endregion

        #region "MediaRackView"

        // MediaRack Colors
        public static Color DefaultXNATimecodePlayerBackColor { get { return DefaultBackColor; } }
        /// <summary>
        /// The timecode player background and its time area follow DefaultBackColor, and its text
        /// follows DefaultForeColor.
        /// </summary>
        public static Color DefaultXNATimecodePlayerTimeBackColor { get { return DefaultBackColor; } }
        public static Color DefaultXNATimecodePlayerTimeForeColor { get { return DefaultForeColor; } }
        /// <summary>
        /// Track header, header name and landscape backgrounds use the pure named colors Green,
        /// Blue and Red.
        /// </summary>
        public static Color DefaultXNATimecodePlayerTrackBackColorHeader { get { return Color.Green; } }
        public static Color DefaultXNATimecodePlayerTrackBackColorHeaderName { get { return Color.Blue; } }
        public static Color DefaultXNATimecodePlayerTrackBackColorLandscape { get { return Color.Red; } }
        public static Color DefaultXNATimecodePlayerTrackForeColor { get { return DefaultForeColor; } }
        /// <summary>
        /// The wave runs from RoyalBlue at the top to DarkBlue at the bottom.
        /// </summary>
        public static Color DefaultSoundSelectorWaveColorTop { get { return Color.RoyalBlue; } }
        public static Color DefaultSoundSelectorWaveColorBottom { get { return Color.DarkBlue; } }

        #endregion

        #region "DipSwitchControl"

        /// <summary>
        /// The housing is an opaque blue (23, 111, 175) that turns Gray when disabled.
        /// </summary>
        public static Color DefaultDipSwitchHousingColor { get { return Color.FromArgb(23, 111, 175); } }
        public static Color DefaultDipSwitchHousingColorDisabled { get { return Color.Gray; } }
        /// <summary>
        /// Text and lever are both white on the housing.
        /// </summary>
        public static Color DefaultDipSwitchForeColor { get { return Color.White; } }
        public static Color DefaultDipSwitchLeverColor { get { return Color.White; } }

        #endregion

        #region "GrahView, DotControl"
        /// <summary>
        /// The graph draws a green grid on black.
        /// </summary>
        public static Color DefaultGraphViewBackColor { get { return Color.Black; } }
        public static Color DefaultGraphViewGridColor { get { return Color.Green; } }

        /// <summary>
        /// The first dot is red, the last dot blue and all other dots DimGray.
        /// </summary>
        public static Color DefaultGraphViewFirstDot { get { return Color.Red; } }
        public static Color DefaultGraphViewDefaultDot { get { return Color.DimGray; } }
        public static Color DefaultGraphViewLastDot { get { return Color.Blue; } }

        #endregion

        #region "RadioButtonControl"

        // RadioButton colors
        public static Color DefaultRadioButtonBackColor { get { return Color.Transparent; } }
        /// <summary>
        /// The border is black normally and takes the accent's RGB as a literal on mouse-over, so
        /// it does not follow DefaultSelectedColor.
        /// </summary>
        public static Color DefaultRadioButtonBorderColor { get { return Color.Black; } }
        public static Color DefaultRadioButtonBorderMouseOverColor { get { return Color.FromArgb(0, 120, 215); } }
        /// <summary>
        /// The inner area is white and the sign black, the same pair the check box uses.
        /// </summary>
        public static Color DefaultRaidioButtonInnerBackColor { get { return Color.White; } }
        public static Color DefaultRadioButtonSignColor { get { return Color.Black; } }

        #endregion

        #region "VUMeter"

        // VUMeter Colors
        public static Color DefaultVUMeterBackColor { get { return DefaultBackColor; } }
        /// <summary>
        /// VU meter labels, border, pointer and ticks are black on DefaultBackColor.
        /// </summary>
        public static Color DefaultVUMeterAxisLabelColor { get { return Color.Black; } }
        public static Color DefaultVUMeterBorderColor { get { return Color.Black; } }
        /// <summary>
        /// Critical labels, lit critical LEDs and critical ticks are red, and unlit critical LEDs
        /// are black.
        /// </summary>
        public static Color DefaultVUMeterCriticalAxisLabelColor { get { return Color.Red; } }
        public static Color DefaultVUMeterCriticaLedOffColor { get { return Color.Black; } }
        public static Color DefaultVUMeterCriticaLedOnColor { get { return Color.Red; } }
        public static Color DefaultVUMeterVUMeterCriticalTickColor { get { return Color.Red; } }
        public static Color DefaultVUMeterPointerColor { get { return Color.Black; } }
        public static Color DefaultVUMeterTickColor { get { return Color.Black; } }
        public static Color DefaultVUMeterTickForeColor { get { return Color.Black; } }
        /// <summary>
        /// The vendor text is DarkGray, lighter than the black title text.
        /// </summary>
        public static Color DefaultVUMeterVendorForeColor { get { return Color.DarkGray; } }
        public static Color DefaultVUMeterTitleForeColor { get { return Color.Black; } }

        #endregion

        #region "MatrixPatching Colors"

        // MatrixPatching Colors
        public static Color DefaultMatrixPatchingGridMatrix1stPixelPatchedColor { get { return Color.Red; } }
        /// <summary>
        /// The first patched pixel of a matrix is red, other patched matrix pixels LightBlue, and
        /// plain patched grid cells Blue.
        /// </summary>
        public static Color DefaultMatrixPatchingGridMatrixOtherPixelPatchedColor { get { return Color.LightBlue; } }
        public static Color DefaultMatrixPatchingGridPatchedColor { get { return Color.Blue; } }

        #endregion

        #region "PropertyGrid"

        // Font
        public static String DefaultFontName { get { return "Arial"; } }
        /// <summary>
        /// 1D is a double literal, so the value is exactly 1.0.
        /// </summary>
        public static Double DefaultOpacity { get { return 1D; } }

        #endregion

        #region "InputView"
        // InputView common colors
        public static Color DefaultXNAInputViewBackColor { get { return DefaultBackColor; } }
        /// <summary>
        /// The node body and footer are LightGray with a Gray header.
        /// </summary>
        public static Color DefaultXNAInputViewNodeColor { get { return Color.LightGray; } }
        public static Color DefaultXNAInputViewNodeHeaderColor { get { return Color.Gray; } }
        public static Color DefaultXNAInputViewNodeFooterColor { get { return Color.LightGray; } }
        /// <summary>
        /// Selected nodes, selected edges and the selection grid use the shared accent.
        /// </summary>
        public static Color DefaultXNAInputViewSelectedNodeColor { get { return DefaultSelectedColor; } }
        public static Color DefaultXNAInputNodeForeColor { get { return DefaultForeColor; } }
        public static Color DefaultXNAInputViewEdgeColor { get { return Color.Black; } }
        public static Color DefaultXNAInputSelectedEdgeColor { get { return DefaultSelectedColor; } }
        /// <summary>
        /// The edge selector is DarkGray, set apart from the black edges.
        /// </summary>
        public static Color DefaultXNAInputViewEdgeSelectorColor { get { return Color.DarkGray; } }

        // InputView Special Colors
        public static Color DefaultXNAInputViewHiddenPortButtonColor { get { return Color.Gray; } }
        /// <summary>
        /// The hidden-port button and disabled ports share Gray.
        /// </summary>
        public static Color DefaultXNAInputViewDisabledPortColor { get { return Color.Gray; } }
        public static Color DefaultXNAInputViewPortTextColor { get { return Color.Black; } }
        /// <summary>
        /// Port text and preview values are black.
        /// </summary>
        public static Color DefaultXNAInputViewPortPreviewValueColor { get { return Color.Black; } }
        /// <summary>
        /// Each port kind pairs a normal color with a distinct selected color: Goldenrod and
        /// DarkGoldenrod for inputs.
        /// </summary>
        public static Color DefaultXNAInputViewInputPortColor { get { return Color.Goldenrod; } }
        public static Color DefaultXNAInputViewSelectedInputPortColor { get { return Color.DarkGoldenrod; } }
        /// <summary>
        /// Outputs pair DarkSeaGreen with SeaGreen when selected.
        /// </summary>
        public static Color DefaultXNAInputViewOutputPortColor { get { return Color.DarkSeaGreen; } }
        public static Color DefaultXNAInputViewSelectedOutputPortColor { get { return Color.SeaGreen; } }
        /// <summary>
        /// Parameters pair MediumPurple with SlateBlue when selected.
        /// </summary>
        public static Color DefaultXNAInputViewParameterPortColor { get { return Color.MediumPurple; } }
        public static Color DefaultXNAInputViewSelectedParameterPortColor { get { return Color.SlateBlue; } }
        public static Color DefaultXNAInputViewSelectionGridColor { get { return DefaultSelectedColor; } }
        /// <summary>
        /// The node border is Gray.
        /// </summary>
        public static Color DefaultXNAInputViewNodeBorderColor { get { return Color.Gray; } }

        #endregion

        #endregion

        #region "WPFCustomControlLIB"

        /// <summary>
        /// Brushes.Black and Brushes.Silver return WPF's shared frozen brush instances, so every
        /// read gives the same object.
        /// </summary>
        public static System.Windows.Media.Brush BrushPrimary { get { return System.Windows.Media.Brushes.Black; } }
        public static System.Windows.Media.Brush BrushAccent { get { return System.Windows.Media.Brushes.Silver; } }
        /// <summary>
        /// A new SolidColorBrush is built on each read; FromRgb sets alpha to 255. Its 240 gray
        /// matches DefaultBackColor only by literal value, since it is a WPF color and is not
        /// derived from the GDI+ getter.
        /// </summary>
        public static System.Windows.Media.Brush BrushBackground { get { return new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240)); } }

        #endregion
    }
}
