/*
 * Defines the dark colour scheme of the GUI as an AbstractGUITheme. A few static greys, white and
 * a red highlight feed most of the overridden colour properties, and many properties return other
 * properties of the theme, so they follow any override of those through virtual dispatch. The
 * constructor builds one docking theme from this instance and keeps it. ToolStripColors,
 * PropertyGridDrawManager and GetTipRenderer instead return a new helper object on every call.
 * Those helpers are a menu and button colour table, a property grid painter that places its own
 * plus/minus boxes and labels by depth, and a tool tip renderer that lays out and paints tips in
 * the theme's font and colours.
 */
using LumosLIB.Tools;
using Skybound.VisualTips;
using Skybound.VisualTips.Rendering;
using System;
using System.ComponentModel;

using SWF = System.Windows.Forms;
using VisualHint.SmartPropertyGrid;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing;

namespace Lumos.GUI.Themes
{
    /// <summary>
    /// The DesignerCategory("Code") attribute makes Visual Studio open this class in the code
    /// editor instead of a component designer.
    /// </summary>
    [DesignerCategory("Code")]
    public class DarkTheme : AbstractGUITheme
    {
        /// <summary>
        /// Static colours are rebuilt on each read. They are Color structs, so callers get values
        /// rather than shared objects. Instance overrides below refer to them by name.
        /// </summary>
        public static Color FORE_COLOR { get => Color.White; }
        public static Color FORE_COLOR_LINK { get => Color.White; }

        /// <summary>
        /// This red is the highlight and accent colour. It is used for selections, cursors, active
        /// glyphs and the first dot of graph views, and its darker variant has a red channel of 159
        /// instead of 192.
        /// </summary>
        public static Color HIGHLIGHT_COLOR { get => Color.FromArgb(192, 0, 0); }
        public static Color HIGHLIGHT_COLOR_DARKER { get => Color.FromArgb(159, 0, 0); }

        /// <summary>
        /// The number in each DARK_ name is the value given to all three RGB channels, from 0
        /// (black) to 127 (mid grey).
        /// </summary>
        public static Color DARK_0COLOR { get => Color.FromArgb(0, 0, 0); }
        public static Color DARK_18COLOR { get => Color.FromArgb(18, 18, 18); }
        public static Color DARK_40COLOR { get => Color.FromArgb(40, 40, 40); }
        public static Color DARK_63COLOR { get => Color.FromArgb(63, 63, 63); }
        public static Color DARK_127COLOR { get => Color.FromArgb(127, 127, 127); }

        /// <summary>
        /// The docking theme is built once in the constructor and returned by WinFormUITheme on
        /// every read, so all docking panels share one instance per DarkTheme.
        /// </summary>
        WeifenLuo.WinFormsUI.Docking.ThemeBase winFormUITheme;

        public DarkTheme()
        {
            // Passes this theme to the docking theme, which needs a fully constructed DarkTheme.
            // Because this runs in the constructor, the docking theme must not rely on state set
            // up later.
            winFormUITheme = new VS2015ThemeInSYMEFENColors(this);
        }

        public override string Name => "Dark";
        public override ThemeBase WinFormUITheme => winFormUITheme;
        public override Color BackColor => DARK_40COLOR;
        public override Color SelectedColor => HIGHLIGHT_COLOR;
        public override Color BackColorLight => DARK_18COLOR;
        public override Color BackColorDim => DARK_63COLOR;
        public override Color BackColorTools => DARK_18COLOR;
        public override Color BackColorWhatsPerDefaultWhite => DARK_0COLOR;

        public override Color ForeColor => FORE_COLOR;

        public override Color ToolStripBackColor => DARK_40COLOR;

        public override Color StageViewBackColor => DARK_18COLOR;

        public override Color ListViewBackColor => DARK_18COLOR;

        /// <summary>
        /// Header cells follow ListViewBackColor rather than a fixed grey, so an override of the
        /// list background also recolours the headers.
        /// </summary>
        public override Color ListViewHeaderCellBackColor => ListViewBackColor;

        public override Color ListViewHeaderSeperatorColor => DARK_63COLOR;

        public override Color ListViewHighlightColor => DARK_40COLOR;

        public override Color ListViewHighlightFocusColor => HIGHLIGHT_COLOR;

        public override Color DataGridViewBackColor => DARK_18COLOR;

        public override Color DataGridViewBorderColor => DARK_127COLOR;

        public override Color DataGridViewRubberColor => HIGHLIGHT_COLOR;

        public override Color DataGridViewHoverActiveGlypColor => HIGHLIGHT_COLOR;

        public override Color DataGridViewHoverNoneGlypColor => HIGHLIGHT_COLOR_DARKER;

        public override Color DataGridViewHeaderCellBackColor => DARK_18COLOR;

        public override Color DataGridViewCellBackColor => DARK_40COLOR;

        public override Color DataGridViewHighlightColor => DARK_63COLOR;

        public override Color DataGridViewErrorCellBackColor => Color.FromArgb(80, 0, 0);

        public override Color DataGridViewWarningCellBackColor => Color.FromArgb(80, 40, 0);

        public override Color DataGridViewMissingCellBackColor => DARK_127COLOR;

        public override Color DataGridViewSceneProgressCellBackColorPast => Color.FromArgb(60, 40, 40);

        public override Color DataGridViewSceneProgressCellBackColorActive => Color.FromArgb(80, 0, 0);

        public override Color DataGridViewSceneProgressCellBackColorFade => Color.FromArgb(0, 0, 80);

        public override Color DataGridViewSceneProgressCellBackColorPrepare => Color.FromArgb(0, 80, 80);

        public override Color DataGridViewSceneProgressCellBackColorWait => Color.FromArgb(0, 80, 0);

        public override Color DataGridViewSceneProgressCellBackColorProspective => DARK_40COLOR;

        public override Color MWTreeViewBackColor => DARK_18COLOR;
        public override Color MWTreeViewLineColor => DARK_63COLOR;
        /// <summary>
        /// Several tree view colours chain to other properties. Selected nodes use the button
        /// mouse-down grey (63,63,63), hovered nodes the mouse-over grey (52,52,52), and disabled
        /// nodes the tree background with yellow text.
        /// </summary>
        public override Color MWTreeViewDisabledTreeNodeBackColor => MWTreeViewBackColor;
        public override Color MWTreeViewDisabledTreeNodeForeColor => Color.Yellow;
        public override Color MWTreeViewSelectedTreeNodeBackColor => ButtonMouseDownBackColor;
        public override Color MWTreeViewSelectedTreeNodeForeColor => ForeColor;
        public override Color MWTreeViewHoveredTreeNodeBackColor => ButtonMouseOverBackColor;
        public override Color MWTreeViewHoveredGlyphForeColor => HIGHLIGHT_COLOR;

        public override Color RichTextBoxBackColor => DARK_18COLOR;

        public override Color RichTextBoxForeColor => DarkTheme.FORE_COLOR;

        public override Color RichTextBoxSelectionBackColor => DARK_63COLOR;

        /// <summary>
        /// The alpha of 127 makes selected text a half-transparent black over the 63 grey selection
        /// background, not an opaque colour.
        /// </summary>
        public override Color RichTextBoxSelectionForeColor => Color.FromArgb(127, 0, 0, 0);

        /// <summary>
        /// The button greys form a ladder: mouse-down is 63, mouse-over 52, normal and checked 40,
        /// highlight 32. The mouse-down and mouse-over values are reused by the tree view, combo
        /// box and numeric up-down buttons.
        /// </summary>
        public override Color ButtonBackColor => DARK_40COLOR;
        public override Color ButtonCheckedBackColor => DARK_40COLOR;
        public override Color ButtonMouseDownBackColor => Color.FromArgb(63, 63, 63);
        public override Color ButtonMouseOverBackColor => Color.FromArgb(52, 52, 52);
        public override Color ButtonHighlightColor => Color.FromArgb(32, 32, 32);
    
        public override Color GroupBoxBackColor => DARK_18COLOR;

        public override Color ComboBoxBackColor => DARK_18COLOR;
        /// <summary>
        /// Alpha 32 white is a faint translucent lightening laid over whatever is beneath, not a
        /// solid colour. The numeric up-down highlight uses the same value.
        /// </summary>
        public override Color ComboBoxHighlightColor => Color.FromArgb(32, 255, 255, 255);
        public override Color ComboBoxButtonBackColor => ButtonBackColor;
        public override Color ComboBoxButtonMouseOverBackColor => ButtonMouseOverBackColor;
        public override Color ComboBoxButtonMouseDownBackColor => ButtonMouseDownBackColor;
        public override Color ComboBoxBorderColor => DARK_127COLOR;
        /// <summary>
        /// The arrow colour follows the border colour, so changing ComboBoxBorderColor recolours
        /// both. The numeric up-down arrow works the same way.
        /// </summary>
        public override Color ComboBoxArrowColor => ComboBoxBorderColor;

        public override Color TabContolBackColor => DARK_40COLOR;
        public override Color TabContolTabPageBackColor => DARK_18COLOR;
        public override Color TabContolBorderColor => DARK_63COLOR;
        public override Color TabContolTabPageButtonHoverBackColor => DARK_63COLOR;

        public override Color NumericUpDownBackColor => DARK_18COLOR;
        public override Color NumericUpDownHighlightColor => Color.FromArgb(32, 255, 255, 255);
        public override Color NumericUpDownButtonBackColor => ButtonBackColor;
        public override Color NumericUpDownButtonMouseOverBackColor => ButtonMouseOverBackColor;
        public override Color NumericUpDownButtonMouseDownBackColor => ButtonMouseDownBackColor;
        public override Color NumericUpDownBorderColor => DARK_127COLOR;
        public override Color NumericUpDownArrowColor => NumericUpDownBorderColor;

        public override Color PositionControlMainDotColor => HIGHLIGHT_COLOR;
        public override Color PositionControlForeColor => Color.FromArgb(127,127,127);
        public override Color PositionControlDisabledForeColor => DARK_63COLOR;
        public override Color PositionControlFaneColor => DARK_63COLOR;
        public override Color PositionControlDisabledFaneColor => DARK_40COLOR;

        public override Color CheckBoxBackColor => Color.Transparent;
        public override Color CheckBoxInnerBackColor => DARK_40COLOR;
        public override Color CheckBoxCheckedSignColor => ForeColor;
        public override Color CheckBoxBorderColor => DARK_127COLOR;

        public override Color TrackBarBackColor => DARK_18COLOR;
        public override Color TrackBarButtonColor => DARK_63COLOR;
        public override Color TrackBarButtonEnabledColor => HIGHLIGHT_COLOR;
        public override Color TrackBarTickColor => DARK_63COLOR;
        public override Color TrackBarTrackColor => DARK_63COLOR;

        public override Color ProgressBarBackColor => DARK_18COLOR;
        public override Color ProgressBarColor1 => HIGHLIGHT_COLOR;
        public override Color ProgressBarColor2 => HIGHLIGHT_COLOR;
        public override Color ProgressBarBorderColor => Color.FromArgb(127, 127, 127);

        public override Color TextBoxBackColor => DARK_18COLOR;
        public override Color TextBoxSelectionColor => DARK_127COLOR;
        public override Color TextBoxCursorColor => HIGHLIGHT_COLOR;
        public override Color TextBoxBorderColor => DARK_127COLOR;

        public override Color PropertyGridCommentsBackColor => DARK_40COLOR;
        public override Color PropertyGridCommentsForeColor => ForeColor;
        public override Color PropertyGridGridBackColor => DARK_18COLOR;
        public override Color PropertyGridGridColor => DARK_40COLOR;
        public override Color PropertyGridGridForeColor => ForeColor;
        public override Color PropertyGridDisabledForeColor => Color.FromArgb(146, 146, 146);
        public override Color PropertyGridHighlightedTextColor => ForeColor;
        public override Color PropertyGridReadOnlyForeColor => PropertyGridDisabledForeColor;
        public override Color PropertyGridPropertyLabelBackColor => Color.FromArgb(24, 24, 24);
        public override Color PropertyGridPropertyValueBackColor => PropertyGridGridBackColor;
        /// <summary>
        /// Selection in the property grid is a translucent white overlay. Focused rows use alpha 63
        /// and rows in an unfocused grid use alpha 32, so the selection looks weaker when the grid
        /// loses focus.
        /// </summary>
        public override Color PropertyGridSelectedBackColor => Color.FromArgb(63, 255, 255, 255);
        public override Color PropertyGridSelectedNotFocusedBackColor => Color.FromArgb(32, 255, 255, 255);

        public override Color InactiveDockPanelTitleBackColorTop => Color.FromArgb(56, 56, 56);
        public override Color InactiveDockPanelTitleBackColorBottom => DARK_40COLOR;
        public override Color ActiveDockPanelTitleBackColorTop => Color.FromArgb(72, 72, 72);
        /// <summary>
        /// The active title gradient ends at the inactive gradient's top colour (56), so an active
        /// title runs 72 to 56 and an inactive one 56 to 40. Tab titles below use the same scheme.
        /// </summary>
        public override Color ActiveDockPanelTitleBackColorBottom => InactiveDockPanelTitleBackColorTop;

        public override Color InactiveTabTitleBackColorTop => Color.FromArgb(56, 56, 56);
        public override Color InactiveTabTitleBackColorBottom => DARK_40COLOR;
        public override Color ActiveTabTitleBackColorTop => Color.FromArgb(72, 72, 72);
        public override Color ActiveTabTitleBackColorBottom => InactiveTabTitleBackColorTop;

        public override Color XNATrackColor => DARK_40COLOR;
        /// <summary>
        /// The XNA scroll thumb brightens through the states: alpha 63 white normally, alpha 127
        /// when hovered, and solid ForeColor when pressed.
        /// </summary>
        public override Color XNAThumbColor => Color.FromArgb(63, 255, 255, 255);
        public override Color XNAThumbHoveredColor => Color.FromArgb(127, 255, 255, 255);
        public override Color XNAThumbPressedColor => ForeColor;

        public override Color XNAScrollBarButtonColor => XNATrackColor;
        public override Color XNAScrollBarButtonHoveredColor => XNATrackColor;
        public override Color XNAScrollBarButtonPressedColor => XNATrackColor;
        public override Color XNAScrollBarButtonForeColor => Color.FromArgb(63, 255, 255, 255);
        public override Color XNAScrollBarButtonHoveredForeColor => HIGHLIGHT_COLOR;
        /// <summary>
        /// Keeps the RGB of HIGHLIGHT_COLOR (192,0,0) but sets alpha to 159, so a pressed scroll
        /// button arrow is a partly transparent version of the hover red.
        /// </summary>
        public override Color XNAScrollBarButtonPressedForeColor => Color.FromArgb(159, HIGHLIGHT_COLOR);

        public override Color XNAScrollBarGabFillerColor => XNAScrollBarButtonColor;
        
        public override Color XNASelectionRectangleColor => HIGHLIGHT_COLOR;

        public override Color XNADataGridViewBackColor => DARK_18COLOR;

        public override Color XNADataGridViewForeColor => ForeColor;

        public override Color XNADataGridViewGridColor => Color.FromArgb(85, 85, 85);

        /// <summary>
        /// Mixes the 40 and 63 greys through ColorTools.Blend with weight 0.67. The selected data
        /// cell mixes the same pair with weight 0.33, so the two shades differ.
        /// </summary>
        public override Color XNADataGridViewHeaderCellColor => ColorTools.Blend(DARK_40COLOR, DARK_63COLOR, 0.67);

        public override Color XNADataGridViewHeaderCellSelectedColor => DARK_63COLOR;

        public override Color XNADataGridViewCellBackColor => DARK_40COLOR;

        public override Color XNADataGridViewCellSelectedColor => ColorTools.Blend(DARK_40COLOR, DARK_63COLOR, 0.33);

        public override Color XNAIconViewSelectionGridColor => HIGHLIGHT_COLOR;
        public override Color XNAIconViewGroupForeColor => HIGHLIGHT_COLOR;
        /// <summary>
        /// Icon view highlight and selection reuse the tree view hover and selection colours. The
        /// tool tip colour in turn follows the highlight, so these three change together with the
        /// tree view.
        /// </summary>
        public override Color XNAIconViewHighlightColor => MWTreeViewHoveredTreeNodeBackColor;
        public override Color XNAIconViewIconBackColor => Color.FromArgb(0, 0, 0, 0);
        public override Color XNAIconViewIconSelectedColor => MWTreeViewSelectedTreeNodeBackColor;
        public override Color XNAIconViewToolTipColor => XNAIconViewHighlightColor;

        public override Color XNATimecodePlayerBackColor => DARK_40COLOR;
        public override Color XNATimecodePlayerTimeBackColor => XNATimecodePlayerBackColor;
        public override Color XNATimecodePlayerTimeForeColor => ForeColor;

        public override Color XNATimecodePlayerTrackBackColorHeader => DARK_40COLOR;
        public override Color XNATimecodePlayerTrackBackColorHeaderName => DARK_63COLOR;
        public override Color XNATimecodePlayerTrackBackColorLandscape => DARK_63COLOR;
        public override Color XNATimecodePlayerTrackForeColor => ForeColor;

        public override Color XNAInputViewBackColor => DARK_18COLOR;

        public override Color XNAInputViewNodeColor => DARK_40COLOR;
        public override Color XNAInputViewNodeHeaderColor => DARK_40COLOR;
        public override Color XNAInputViewNodeFooterColor => DARK_40COLOR;
        public override Color XNAInputViewSelectedNodeColor => DARK_63COLOR;

        public override Color XNAInputViewNodeForeColor => FORE_COLOR;
        public override Color XNAInputViewNodeBorderColor => XNAInputViewNodeColor;

        public override Color XNAInputViewEdgeColor => DARK_63COLOR;
        public override Color XNAInputViewSelectedEdgeColor => DARK_127COLOR;
        public override Color XNAInputViewEdgeSelectorColor => DARK_127COLOR;

        public override Color XNAInputViewPortTextColor => FORE_COLOR;
        public override Color XNAInputViewHiddenPortButtonColor => FORE_COLOR;        
        public override Color XNAInputViewDisabledPortColor => FORE_COLOR;
        public override Color XNAInputViewPortPreviewValueColor => FORE_COLOR;

        /// <summary>
        /// The port colours return the base class values unchanged, so input, output and parameter
        /// ports keep the colours AbstractGUITheme defines.
        /// </summary>
        public override Color XNAInputViewInputPortColor => base.XNAInputViewInputPortColor;
        public override Color XNAInputViewSelectedInputPortColor => base.XNAInputViewSelectedInputPortColor;
        public override Color XNAInputViewOutputPortColor => base.XNAInputViewOutputPortColor;
        public override Color XNAInputViewSelectedOutputPortColor => base.XNAInputViewSelectedOutputPortColor;
        public override Color XNAInputViewParameterPortColor => base.XNAInputViewParameterPortColor;
        public override Color XNAInputViewSelectedParameterPortColor => base.XNAInputViewSelectedParameterPortColor;

        public override Color XNAInputViewSelectionGridColor => HIGHLIGHT_COLOR;

        public override Color SoundSelectorWaveColorTop => HIGHLIGHT_COLOR;
        public override Color SoundSelectorWaveColorBottom => DARK_63COLOR;

        /// <summary>
        /// Owned-cell text is the grid background mixed with the grid foreground by Blend at 0.15,
        /// and foreign-owned text at 0.30. This keeps the two ownership states apart while both
        /// stay derived from the grid colours.
        /// </summary>
        public override Color ProgrammerCellGroupOwnedForeColor => ColorTools.Blend(XNADataGridViewBackColor, XNADataGridViewForeColor, 0.15);
        public override Color ProgrammerCellForeignGroupOwnedForeColor => ColorTools.Blend(XNADataGridViewBackColor, XNADataGridViewForeColor, 0.30);
        public override Color ProgrammerCellSavedColor => ColorTools.Blend(DARK_40COLOR, Color.LightGreen, 0.67);

        public override Color DipSwitchHousingColor => Color.Red;

        public override Color GraphViewBackColor => DARK_18COLOR;
        public override Color GraphViewGridColor => DARK_63COLOR;
        public override Color GraphViewFirstDot => HIGHLIGHT_COLOR;
        public override Color GraphViewDefaultDot => DARK_63COLOR;
        public override Color GraphViewLastDot => HIGHLIGHT_COLOR_DARKER;

        public override Color RadioButtonBackColor => Color.Transparent;
        public override Color RadioButtonBorderColor => DARK_127COLOR;
        public override Color RadioButtonBorderMouseOverColor => HIGHLIGHT_COLOR;
        public override Color RaidioButtonInnerBackColor => DARK_18COLOR;
        public override Color RadioButtonSignColor => FORE_COLOR;

        public override Color VUMeterBackColor => DARK_18COLOR;
        public override Color VUMeterAxisLableColor => FORE_COLOR;
        public override Color VUMeterBorderColor => DARK_40COLOR;

        public override Color VUMeterCriticalAxisLableColor => Color.Red;
        public override Color VUMeterCriticalLedOffColor => Color.Black;
        public override Color VUMeterCriticalLedOnColor => Color.Red;
        public override Color VUMeterCriticalTickColor => Color.Red;
        public override Color VUMeterPointerColor => FORE_COLOR;
        public override Color VUMeterTickColor => FORE_COLOR;
        public override Color VUMeterTickForeColor => FORE_COLOR;
        public override Color VUMeterVendorForeColor => DARK_63COLOR;
        public override Color VUMeterTitleForeColor => FORE_COLOR;

        /// <summary>
        /// The renderer receives the theme passed by the caller, not necessarily this instance. Its
        /// fonts and colours come from that argument.
        /// </summary>
        public override VisualTipRenderer GetTipRenderer(IGUITheme theme) => new DarkVisualTipRenderer(theme);

        /// <summary>
        /// A new colour table is created on every read. Code that compares or caches the returned
        /// object cannot rely on getting the same instance.
        /// </summary>
        public override SWF.ProfessionalColorTable ToolStripColors => new DarkToolStripColors(this);
        /// <summary>
        /// Colour table for ToolStripProfessionalRenderer. It maps menu and button states to the
        /// dark greys and to translucent white overlays.
        /// </summary>
        class DarkToolStripColors : SWF.ProfessionalColorTable
        {
            DarkTheme theme;
            public DarkToolStripColors(DarkTheme theme)
            {
                this.theme = theme;
                // With UseSystemColors false, the properties left to base return the visual-style
                // palette of ProfessionalColorTable instead of SystemColors.
                this.UseSystemColors = false;
            }

            public override Color ToolStripDropDownBackground => DarkTheme.DARK_18COLOR;
            public override Color ToolStripBorder => ToolStripDropDownBackground;

            public override Color ImageMarginGradientBegin => DarkTheme.DARK_18COLOR;
            public override Color ImageMarginGradientMiddle => Color.FromArgb(24, 24, 24);
            public override Color ImageMarginGradientEnd => DarkTheme.DARK_40COLOR;

            /// <summary>
            /// MenuItemSelected (alpha 32 white) is the single source for the menu item border, the
            /// selected and pressed gradients, and the selected and pressed button borders and
            /// highlights. Changing it restyles all of them.
            /// </summary>
            public override Color MenuItemBorder => MenuItemSelected;
            public override Color MenuItemSelected => Color.FromArgb(32, 255, 255, 255);
            public override Color MenuItemSelectedGradientBegin => MenuItemSelected;
            public override Color MenuItemSelectedGradientEnd => MenuItemSelected;
            public override Color MenuItemPressedGradientBegin => MenuItemBorder;
            public override Color MenuItemPressedGradientEnd => MenuItemBorder;
            public override Color MenuItemPressedGradientMiddle => MenuItemBorder;


            public override Color ButtonSelectedBorder => MenuItemSelected;
            public override Color ButtonSelectedHighlight => MenuItemSelected;
            public override Color ButtonSelectedHighlightBorder => MenuItemSelected;
            /// <summary>
            /// Hovered buttons are a flat 52 grey and pressed buttons a flat 63 grey, because each
            /// gradient's end and middle return its begin colour. This matches the theme's
            /// ButtonMouseOverBackColor and ButtonMouseDownBackColor.
            /// </summary>
            public override Color ButtonSelectedGradientBegin => Color.FromArgb(52, 52, 52);
            public override Color ButtonSelectedGradientEnd => ButtonSelectedGradientBegin;
            public override Color ButtonSelectedGradientMiddle => ButtonSelectedGradientBegin;

            public override Color ButtonPressedBorder => MenuItemBorder;
            public override Color ButtonPressedGradientBegin => DarkTheme.DARK_63COLOR;
            public override Color ButtonPressedGradientEnd => ButtonPressedGradientBegin;
            public override Color ButtonPressedGradientMiddle => ButtonPressedGradientBegin;
            public override Color ButtonPressedHighlight => MenuItemBorder;
            public override Color ButtonPressedHighlightBorder => MenuItemBorder;

            /// <summary>
            /// Checked buttons use an alpha 63 white for the gradient ends, while the middle and
            /// highlight colours come from base.
            /// </summary>
            public override Color ButtonCheckedGradientBegin => Color.FromArgb(63, 255, 255, 255);
            public override Color ButtonCheckedGradientEnd => Color.FromArgb(63, 255, 255, 255);
            public override Color ButtonCheckedGradientMiddle => base.ButtonCheckedGradientMiddle;
            public override Color ButtonCheckedHighlight => base.ButtonCheckedHighlight;
            public override Color ButtonCheckedHighlightBorder => base.ButtonCheckedHighlightBorder;

            public override Color CheckBackground => Color.FromArgb(63, 255, 255, 255);
            public override Color CheckPressedBackground => base.CheckPressedBackground;
            public override Color CheckSelectedBackground => Color.FromArgb(127, 255, 255, 255);

            /// <summary>
            /// The light separator takes the darker grip grey (63) and the dark separator the
            /// lighter one (127), as the two properties cross over to the opposite grip colours.
            /// </summary>
            public override Color SeparatorLight => GripDark;
            public override Color SeparatorDark => GripLight;

            public override Color OverflowButtonGradientBegin => DarkTheme.DARK_40COLOR;
            public override Color OverflowButtonGradientMiddle => Color.FromArgb(48, 48, 48);
            public override Color OverflowButtonGradientEnd => Color.FromArgb(56, 56, 56);            

            public override Color MenuBorder => Color.FromArgb(127, 127, 127);

            public override Color MenuStripGradientBegin => base.MenuStripGradientBegin;
            public override Color MenuStripGradientEnd => base.MenuStripGradientEnd;

            public override Color GripDark => DarkTheme.DARK_63COLOR;
            public override Color GripLight => Color.FromArgb(127, 127, 127);

            public override Color RaftingContainerGradientBegin => base.RaftingContainerGradientBegin;
            public override Color RaftingContainerGradientEnd => base.RaftingContainerGradientEnd;
            
            public override Color StatusStripGradientBegin => base.StatusStripGradientBegin;
            public override Color StatusStripGradientEnd => base.StatusStripGradientEnd;

            public override Color ImageMarginRevealedGradientBegin => base.ImageMarginRevealedGradientBegin;
            public override Color ImageMarginRevealedGradientEnd => base.ImageMarginRevealedGradientEnd;
            public override Color ImageMarginRevealedGradientMiddle => base.ImageMarginRevealedGradientMiddle;

            public override Color ToolStripContentPanelGradientBegin => base.ToolStripContentPanelGradientBegin;
            public override Color ToolStripContentPanelGradientEnd => base.ToolStripContentPanelGradientEnd;

            /// <summary>
            /// A transparent tool strip gradient means the renderer paints nothing over the strip's
            /// own background colour.
            /// </summary>
            public override Color ToolStripGradientBegin => Color.Transparent;
            public override Color ToolStripGradientEnd => Color.Transparent;
            public override Color ToolStripGradientMiddle => Color.Transparent;

            public override Color ToolStripPanelGradientBegin => base.ToolStripPanelGradientBegin;
            public override Color ToolStripPanelGradientEnd => base.ToolStripPanelGradientEnd;

        }

        /// <summary>
        /// Returns a new draw manager bound to this theme on every read.
        /// </summary>
        public override CustomDrawManager PropertyGridDrawManager => new DarkPropertyGridDrawManager(this);

        /// <summary>
        /// Property grid painter that draws its own plus/minus boxes and moves labels of expandable
        /// rows. The box and the label share the same depth rule, so they stay aligned.
        /// </summary>
        public class DarkPropertyGridDrawManager : DefaultPropertyGridDrawManager, IGUIThemePropertyGridDrawManager
        {
            public DarkPropertyGridDrawManager(IGUITheme theme) : base(theme) { }

            /// <summary>
            /// Draws an outlined box at the position from GetPlusMinusBounds with a horizontal bar,
            /// and adds a vertical bar only when the property is collapsed. So a collapsed node
            /// shows "+" and an expanded one shows "-".
            /// </summary>
            public override void DrawPlusMinusSign(Graphics graphics, SWF.Control control, Rectangle itemRect, PropertyEnumerator propEnum)
            {
                Property eProperty = (propEnum.Property);

                // The graphics clip is narrowed to the control's bounds while the sign is drawn.
                // The saved clip is restored and disposed at the end.
                Region oldClip = graphics.Clip;
                using (Region clip = new Region(control.Bounds))
                    graphics.Clip = clip;

                int fDepth = 4;
                if (propEnum.Depth > 1) fDepth = 1 + Math.Max(19, (propEnum.Depth - 1) * 16);

                Rectangle? mBounds = GetPlusMinusBounds(itemRect, propEnum.Depth, propEnum.Property.GetType());
                if (mBounds == null) return;
                Rectangle plusMinusBounds = mBounds.Value;

                graphics.DrawRectangle(this.forePen, plusMinusBounds);
                // In the 8x8 box the horizontal bar runs from x+2 to x+6 at y+4, and the vertical
                // bar from y+2 to y+6 at x+4. That centres both bars in the box.
                graphics.DrawLine(this.forePen, plusMinusBounds.Left + 2, plusMinusBounds.Y + 4, plusMinusBounds.Right - 2, plusMinusBounds.Y + 4);

                if (!propEnum.Property.Expanded)
                    graphics.DrawLine(this.forePen, plusMinusBounds.X + 4, plusMinusBounds.Top + 2, plusMinusBounds.X + 4, plusMinusBounds.Bottom - 2);

                graphics.Clip = oldClip;
                oldClip.Dispose();
            }

            /// <summary>
            /// Only rows that have children, or whose enumerator count is non-zero, get a new label
            /// x. Leaf rows keep the position chosen by the base class.
            /// </summary>
            public override void DrawPropertyLabelText(Graphics graphics, Rectangle labelColumnRect, Rectangle strRect,
                                                        Color textColor, PropertyVisibleDeepEnumerator enumSelf)
            {
                if (enumSelf.Children.Count != 0 || enumSelf.Count != 0)
                {
                    // The label x is 15 plus the depth offset. Depth 1 gives 15+7=22, depth 2
                    // gives 15+max(19,16)=34, and depth 3 gives 15+32=47, which is 14 pixels right
                    // of the box's left edge for depths of 2 and more.
                    int fDepth = 7;
                    if (enumSelf.Depth > 1) fDepth = Math.Max(19, (enumSelf.Depth - 1) * 16);
                    strRect.X = 15 + fDepth;
                }
                base.DrawPropertyLabelText(graphics, labelColumnRect, strRect, textColor, enumSelf);
            }

            /// <summary>
            /// Returns an 8x8 box whose y is 6 below the row's top and whose x depends only on
            /// depth, not on itemRect.X. Depth 1 or less gives x=4, depth 2 gives 1+max(19,16)=20,
            /// depth 3 gives 1+32=33, and depth 4 gives 49.
            /// </summary>
            public Rectangle? GetPlusMinusBounds(Rectangle itemRect, int depth, Type type)
            {
                int fDepth = 4;
                if (depth > 1) fDepth = 1 + Math.Max(19, (depth - 1) * 16);
                return new Rectangle(fDepth, (itemRect.Y) + 6, 8, 8);
            }
        }

        /// <summary>
        /// Maps WPF brush names by comparing against the member names BrushPrimary (white) and
        /// BrushAccent (maroon). Any other name gets a new dark grey SolidColorBrush of RGB
        /// 20,20,20 on each call.
        /// </summary>
        protected override object WpfBrush(string name) => name == nameof(BrushPrimary) ? System.Windows.Media.Brushes.White
            : name == nameof(BrushAccent) ? System.Windows.Media.Brushes.Maroon
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 20));



        /// <summary>
        /// Tool tip renderer that replaces the Office look with a flat box in the theme's
        /// background, foreground and selection colours. OnCreateLayout positions the parts, and
        /// OnDrawElement paints them.
        /// </summary>
        public class DarkVisualTipRenderer : VisualTipOfficeRenderer
        {
            private IGUITheme theme;
            public DarkVisualTipRenderer(IGUITheme theme)
            {
                this.theme = theme;
            }

            protected override System.Drawing.Region OnCreateMaskRegion(VisualTip tip, VisualTipLayout layout)
            {
                return base.OnCreateMaskRegion(tip, layout);
            }

            /// <summary>
            /// Paints the whole tip in one pass regardless of the element argument: the background,
            /// bold title, regular text, bold footer text, any non-null images, and a border. Fonts
            /// are 13 pixels in the theme's font family.
            /// </summary>
            protected override void OnDrawElement(SWF.PaintEventArgs e, VisualTip tip, VisualTipLayout layout, VisualTipRenderElement element)
            {
                Font defaultFont = new Font(theme.FontName, 13, GraphicsUnit.Pixel);
                RectangleF winRect = layout.WindowBounds;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;
                Font titleFont = new Font(defaultFont, FontStyle.Bold);

                SizeF titleSize = e.Graphics.MeasureString(tip.Title, titleFont, winRect.Size, format);
                SizeF textSize = e.Graphics.MeasureString(tip.Text, defaultFont, new SizeF(winRect.Size.Width, winRect.Size.Height - titleSize.Height), format);

                //Background
                using (System.Drawing.Brush bgBrush = new SolidBrush(theme.BackColor))
                    e.Graphics.FillRectangle(bgBrush, layout.WindowBounds);
                // Text is drawn into the element bounds computed in OnCreateLayout. The title and
                // footer use the bold font and the body uses the regular one, matching the fonts
                // used for measuring there.
                using (System.Drawing.Brush fgBrush = new SolidBrush(theme.ForeColor))
                    e.Graphics.DrawString(tip.Title, titleFont, fgBrush, layout.GetElementBounds(VisualTipRenderElement.Title), format);
                using (System.Drawing.Brush fgBrush = new SolidBrush(theme.ForeColor))
                    e.Graphics.DrawString(tip.Text, defaultFont, fgBrush, layout.GetElementBounds(VisualTipRenderElement.Text), format);

                using (System.Drawing.Brush fgBrush = new SolidBrush(theme.ForeColor))
                    e.Graphics.DrawString(tip.FooterText, titleFont, fgBrush, layout.GetElementBounds(VisualTipRenderElement.FooterText), format);
                if (tip.Image != null)
                    e.Graphics.DrawImage(tip.Image, layout.GetElementBounds(VisualTipRenderElement.Image));

                if (tip.FooterImage != null)
                    e.Graphics.DrawImage(tip.FooterImage, layout.GetElementBounds(VisualTipRenderElement.FooterImage));

                // The border is drawn one pixel inside the window on every side. For example,
                // bounds at 10,10 of size 100x50 become 11,11 of size 98x48, so the outline lies
                // inside the painted area.
                Rectangle rect = layout.WindowBounds;
                rect.Inflate(-1, -1);

                using (System.Drawing.Pen p = new System.Drawing.Pen(theme.SelectedColor))
                    e.Graphics.DrawRectangles(p, new RectangleF[] { rect });

                titleFont.Dispose();
                defaultFont.Dispose();
                format.Dispose();

            }

            /// <summary>
            /// Left empty so no shadow is painted.
            /// </summary>
            protected override void OnDrawShadow(SWF.PaintEventArgs e, VisualTip tip, VisualTipLayout layout)
            {

            }

            /// <summary>
            /// Left empty so the base window frame is not painted. The background fill in
            /// OnDrawElement takes its place.
            /// </summary>
            protected override void OnDrawWindow(SWF.PaintEventArgs e, VisualTip tip, VisualTipLayout layout)
            {

            }

            /// <summary>
            /// Computes the tip layout by measuring with a screen Graphics. If anything throws, the
            /// base layout is used instead.
            /// </summary>
            protected override VisualTipLayout OnCreateLayout(VisualTip tip)
            {
                try
                {

                    // Graphics.FromHwnd(IntPtr.Zero) gives a screen-based Graphics used only for
                    // measuring strings. It is disposed at the end of the block.
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        Font defaultFont = new Font(theme.FontName, 13, GraphicsUnit.Pixel);
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;

                        Font titleFont = new Font(defaultFont, FontStyle.Bold);

                        // Title and text wrap at tip.MaximumWidth. The footer text width is
                        // reduced by the footer image width plus 2, since it sits beside that
                        // image. Null strings are measured as empty.
                        SizeF titleSize = g.MeasureString(tip.Title ?? string.Empty, titleFont, tip.MaximumWidth, format);
                        SizeF textSize = g.MeasureString(tip.Text ?? string.Empty, defaultFont, tip.MaximumWidth, format);
                        SizeF footerSize = g.MeasureString(tip.FooterText ?? string.Empty, titleFont, (tip.MaximumWidth - ((tip.FooterImage?.Width ?? 0) + 2)), format);

                        VisualTipLayout layout = new VisualTipLayout();


                        // Everything starts 10 pixels further from the origin unless the current
                        // cursor is the I-beam, in which case the offset is 0. Padding of 3 is
                        // added on top of that.
                        float offset = SWF.Cursor.Current == SWF.Cursors.IBeam ? 0 : 10;
                        float padding = 3;

                        // The title sits at offset+padding and the text 2 pixels below the title's
                        // bottom. With offset 10 and a 50x15 title, the title spans 13..63 by
                        // 13..28 and the text starts at y=30.
                        RectangleF title = new RectangleF(offset + padding, offset + padding, titleSize.Width, titleSize.Height);
                        RectangleF text = new RectangleF(offset + padding, title.Bottom + 2, textSize.Width, textSize.Height);
                        RectangleF image = new RectangleF(offset + padding, text.Bottom + 2, tip.Image?.Width ?? 0, tip.Image?.Height ?? 0);

                        RectangleF footerImage = RectangleF.Empty;
                        RectangleF footerText = RectangleF.Empty;

                        // Only a visible footer gets real bounds, placed 6 pixels below the text
                        // with the footer text right of the image. A hidden footer keeps empty
                        // rectangles, whose right and bottom are 0, so they do not enlarge the
                        // window.
                        if (!tip.HideFooter)
                        {
                            footerImage = new RectangleF(offset + padding, text.Bottom + 6, tip.FooterImage?.Width ?? 0, tip.FooterImage?.Height ?? 0);
                            footerText = new RectangleF(footerImage.Right, text.Bottom + 6, footerSize.Width, footerSize.Height);
                        }

                        layout.SetElementBounds(VisualTipRenderElement.Title, Rectangle.Ceiling(title));
                        layout.SetElementBounds(VisualTipRenderElement.Text, Rectangle.Ceiling(text));
                        layout.SetElementBounds(VisualTipRenderElement.FooterImage, Rectangle.Ceiling(footerImage));
                        layout.SetElementBounds(VisualTipRenderElement.FooterText, Rectangle.Ceiling(footerText));

                        // The header and image elements get empty bounds, so this layout reserves
                        // no space for them.
                        layout.SetElementBounds(VisualTipRenderElement.Header, Rectangle.Empty);
                        layout.SetElementBounds(VisualTipRenderElement.Image, Rectangle.Empty);

                        // The window runs from the offset to padding plus the farthest right and
                        // bottom of the parts, rounded up. With the title above, an 80x30 text and
                        // no footer, the right is 3+93=96 and the bottom 3+60=63, giving 10,10 of
                        // size 86x53.
                        Rectangle windowBounds = Rectangle.Ceiling(RectangleF.FromLTRB(offset, offset,
                                   padding + Math.Max(Math.Max(title.Right, text.Right), footerText.Right),
                                   padding + Math.Max(Math.Max(Math.Max(title.Bottom, text.Bottom), footerImage.Bottom), footerText.Bottom)));
                        layout.WindowBounds = windowBounds;

                        // The shadow bounds are the window bounds moved by 100 pixels in x and y.
                        // OnDrawShadow paints nothing.
                        windowBounds.Offset(100, 100);
                        layout.ShadowBounds = windowBounds;

                        titleFont.Dispose();
                        defaultFont.Dispose();
                        format.Dispose();
                        return layout;
                    }
                }
                catch (Exception) { }
                // Reached only when the custom layout throws. The base renderer's layout is then
                // used with this renderer's drawing.
                return base.OnCreateLayout(tip);
            }
        }
    }
}
