/*
 * Supplies the default look of the interface: colours, a font name, opacity, a docking theme,
 * tool-strip and tooltip renderers, a property-grid draw manager and WPF brushes. Subclasses
 * override only what they change. Most virtual getters return a static member of DefaultTheme, and
 * the property-grid colours return literal RGB values. GetRenderer builds one
 * ToolStripFontProfessionalRenderer from ToolStripColors and this theme, then returns that same
 * object on later calls; the renderer reads ForeColor and FontName from the theme each time it
 * paints text. The three WPF brushes go through the WpfBrush hook by property name and fall back
 * to DefaultTheme when it returns null.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VisualHint.SmartPropertyGrid;
using System.Drawing.Drawing2D;
using LumosLIB.Tools;
using Skybound.VisualTips.Rendering;

namespace Lumos.GUI.Themes
{
    /// <summary>
    /// Every getter computes its value on each read and keeps nothing. Getters that return
    /// reference types (WinFormUITheme, ToolStripColors, PropertyGridDrawManager) build a new
    /// object on every access. A caller that needs one stable instance must keep the object it got.
    /// </summary>
    public abstract class AbstractGUITheme : IGUITheme
    {
        //General syle
        public abstract String Name { get; }
        
        /// <summary>
        /// Returns a new VS2005Theme on each read, so two reads give two distinct objects. A
        /// subclass overrides this to supply a different docking theme.
        /// </summary>
        public virtual WeifenLuo.WinFormsUI.Docking.ThemeBase WinFormUITheme { get { return new WeifenLuo.WinFormsUI.Docking.VS2005Theme(); } }

        /// <summary>
        /// The general surface colours are separate virtuals. Overriding one does not change any
        /// other, even where two of them read related defaults.
        /// </summary>
        public virtual Color BackColor { get { return DefaultTheme.DefaultBackColor; } }
        public virtual Color SelectedColor { get { return DefaultTheme.DefaultSelectedColor; } }
        public virtual Color BackColorLight { get { return DefaultTheme.DefaultBackColorLight; } }
        public virtual Color BackColorDim { get { return DefaultTheme.DefaultBackColorDim; } }

        /// <summary>
        /// Reads the same default as BackColor but is its own virtual. A subclass that overrides
        /// only BackColor leaves the tool area on the default colour, so both must be overridden to
        /// keep them equal.
        /// </summary>
        public virtual Color BackColorTools { get { return DefaultTheme.DefaultBackColor; } }

        /// <summary>
        /// A literal white rather than a DefaultTheme lookup, so it stays white until a subclass
        /// overrides it.
        /// </summary>
        public virtual Color BackColorWhatsPerDefaultWhite { get { return Color.White; } }

        /// <summary>
        /// ForeColor is also read on every paint by ToolStripFontProfessionalRenderer (item text
        /// and arrows) and by DefaultPropertyGridDrawManager, so an override here reaches tool
        /// strips and property-grid buttons.
        /// </summary>
        public virtual Color ForeColor { get { return DefaultTheme.DefaultForeColor; } }
        public virtual Color WatermarkForeColor { get { return DefaultTheme.DefaultWatermarkForeColor; } }

        /// <summary>
        /// Dock panel title colours come in Top and Bottom pairs for the inactive and active
        /// states. Each of the four is read on its own, so changing one end of a pair leaves the
        /// other at its default.
        /// </summary>
        public virtual Color InactiveDockPanelTitleBackColorTop { get { return DefaultTheme.DefaultInactiveDockPanelTitleBackColorTop; } }
        public virtual Color InactiveDockPanelTitleBackColorBottom { get { return DefaultTheme.DefaultInaktiveDockPanelTitleBackColorBottom; } }
        public virtual Color ActiveDockPanelTitleBackColorTop { get { return DefaultTheme.DefaultActiveDockPanelTitleBackColorTop; } }
        public virtual Color ActiveDockPanelTitleBackColorBottom { get { return DefaultTheme.DefaultAktiveDockPanelTitleBackColorBottom; } }

        /// <summary>
        /// Tab title colours follow the same Top/Bottom and inactive/active scheme as the dock
        /// panel titles above, with their own DefaultTheme sources.
        /// </summary>
        public virtual Color InactiveTabTitleBackColorTop { get { return DefaultTheme.DefaultInactiveTabTitleBackColorTop; } }
        public virtual Color InactiveTabTitleBackColorBottom { get { return DefaultTheme.DefaultInaktiveTabTitleBackColorBottom; } }
        public virtual Color ActiveTabTitleBackColorTop { get { return DefaultTheme.DefaultActiveTabTitleBackColorTop; } }
        public virtual Color ActiveTabTitleBackColorBottom { get { return DefaultTheme.DefaultAktiveTabTitleBackColorBottom; } }

        /// <summary>
        /// Read live by ToolStripFontProfessionalRenderer.OnRenderItemText for every item it draws.
        /// A subclass value therefore applies even though the renderer itself is built only once.
        /// </summary>
        public virtual string FontName { get { return DefaultTheme.DefaultFontName; } }
        public virtual double Opacity { get { return DefaultTheme.DefaultOpacity; } }
        /// <summary>
        /// Tool strip color table that builds a new table instance, use <see cref="GetRenderer()"/> instead if possible
        /// </summary>
        public virtual ProfessionalColorTable ToolStripColors { get { return new ProfessionalColorTable(); } }

        /// <summary>
        /// Stays null until the first GetRenderer call. It is never cleared afterwards, so the
        /// colour table captured at that call stays in use for the life of this theme object.
        /// </summary>
        private ToolStripProfessionalRenderer renderer;
        /// <summary>
        /// Lazily builds the renderer on first call and returns the same instance afterwards. Two
        /// calls therefore give reference-equal results. There is no locking, so the null check and
        /// the assignment are not atomic if several threads call this at once.
        /// </summary>
        public ToolStripProfessionalRenderer GetRenderer()
        {
            if (renderer == null)
                renderer = new ToolStripFontProfessionalRenderer(ToolStripColors, this);

            return renderer;
        }

        /// <summary>
        /// Gets a renderer from the overridable one-argument overload, passing this theme, then
        /// adjusts it if it is an office renderer. Each call yields whatever the overload produces;
        /// with the default overload that is a new object every time, with no caching.
        /// </summary>
        public VisualTipRenderer GetTipRenderer()
        {
            // The local variable named renderer hides the renderer field above. Nothing here reads
            // or writes the cached tool-strip renderer.
            VisualTipRenderer renderer = GetTipRenderer((IGUITheme)this);

            // Applies to VisualTipOfficeRenderer and any subclass of it. Other renderer types come
            // back exactly as the overload built them.
            if (renderer is VisualTipOfficeRenderer)
            {
                ((VisualTipOfficeRenderer)renderer).Preset = VisualTipOfficePreset.AutoSelect;
                ((VisualTipOfficeRenderer)renderer).BackgroundEffect = VisualTipOfficeBackgroundEffect.None;
            }

            return renderer;
        }

        /// <summary>
        /// Factory hook for tooltip rendering. The default creates a plain VisualTipOfficeRenderer.
        /// A subclass can build its own renderer here, using the theme argument for colours.
        /// </summary>
        public virtual Skybound.VisualTips.Rendering.VisualTipRenderer GetTipRenderer(IGUITheme theme)
        {
            return new VisualTipOfficeRenderer();
        }

        /// <summary>
        /// Builds a new DefaultPropertyGridDrawManager bound to this theme on every read. Each
        /// instance creates its own Pen in its constructor.
        /// </summary>
        public virtual CustomDrawManager PropertyGridDrawManager { get { return new DefaultPropertyGridDrawManager(this); } }

        public virtual Color ToolStripBackColor { get { return DefaultTheme.DefaultToolStripBackColor; } }
        public virtual Color StageViewBackColor { get { return DefaultTheme.DefaultStageViewBackColor; } }
        public virtual Color ListViewBackColor { get { return DefaultTheme.DefaultListViewBackColor; } }
        public virtual Color ListViewHeaderSeperatorColor { get { return DefaultTheme.DefaultListViewHeaderSeperatorColor; } }
        public virtual Color ListViewHeaderCellBackColor { get { return DefaultTheme.DefaultListViewHeaderCellBackColor; } }
        public virtual Color ListViewHighlightColor { get { return DefaultTheme.DefaultListViewHighlightColor; } }
        public virtual Color ListViewHighlightFocusColor { get { return DefaultTheme.DefaultListViewHighlightFocusColor; } }

        /// <summary>
        /// The DataGridView colour group. Each value comes from its own DefaultTheme member and is
        /// overridden independently.
        /// </summary>
        public virtual Color DataGridViewBackColor { get { return DefaultTheme.DefaultDataGridViewBackColor; } }
        public virtual Color DataGridViewBorderColor { get { return DefaultTheme.DefaultDataGridViewBorderColor; } }
        public virtual Color DataGridViewRubberColor { get { return DefaultTheme.DefaultDataGridViewRubberColor; } }
        public virtual Color DataGridViewHoverActiveGlypColor { get { return DefaultTheme.DefaultDataGridViewHoverActiveGlypColor; } }
        public virtual Color DataGridViewHoverNoneGlypColor { get { return DefaultTheme.DefaultDataGridViewHoverNoneGlypColor; } }
        public virtual Color DataGridViewHeaderCellBackColor { get { return DefaultTheme.DefaultDataGridViewHeaderCellBackColor; } }
        public virtual Color DataGridViewCellBackColor { get { return DefaultTheme.DefaultDataGridViewCellBackColor; } }
        public virtual Color DataGridViewErrorCellBackColor { get { return DefaultTheme.DefaultDataGridViewErrorCellBackColor; } }
        public virtual Color DataGridViewWarningCellBackColor { get { return DefaultTheme.DefaultDataGridViewWarningCellBackColor; } }
        public virtual Color DataGridViewMissingCellBackColor { get { return DefaultTheme.DefaultDataGridViewMissingCellBackColor; } }
        public virtual Color DataGridViewHighlightColor { get { return DefaultTheme.DefaultDataGridViewHighlightColor; } }

        /// <summary>
        /// One back colour for each of the six scene-progress cell states: Past, Active, Fade,
        /// Prepare, Wait and Prospective. A subclass that recolours this group should override all
        /// six to keep them distinct from one another.
        /// </summary>
        public virtual Color DataGridViewSceneProgressCellBackColorPast { get { return DefaultTheme.DefaultDataGridViewSceneProgressCellBackColorPast; } }
        public virtual Color DataGridViewSceneProgressCellBackColorActive { get { return DefaultTheme.DefaultDataGridViewSceneProgressCellBackColorActive; } }
        public virtual Color DataGridViewSceneProgressCellBackColorFade { get { return DefaultTheme.DefaultDataGridViewSceneProgressCellBackColorFade; } }
        public virtual Color DataGridViewSceneProgressCellBackColorPrepare { get { return DefaultTheme.DefaultDataGridViewSceneProgressCellBackColorPrepare; } }
        public virtual Color DataGridViewSceneProgressCellBackColorWait { get { return DefaultTheme.DefaultDataGridViewSceneProgressCellBackColorWait; } }
        public virtual Color DataGridViewSceneProgressCellBackColorProspective { get { return DefaultTheme.DefaultDataGridViewSceneProgressCellBackColorProspective; } }

        /// <summary>
        /// The MWTreeView group, with the same one-default-per-property pattern.
        /// </summary>
        public virtual Color MWTreeViewBackColor { get { return DefaultTheme.DefaultMWTreeViewBackColor; } }
        public virtual Color MWTreeViewLineColor { get { return DefaultTheme.DefaultMWTreeViewLineColor; } }
        public virtual Color MWTreeViewDisabledTreeNodeBackColor { get { return DefaultTheme.DefaultMWTreeViewDisabledTreeNodeBackColor; } }
        public virtual Color MWTreeViewDisabledTreeNodeForeColor { get { return DefaultTheme.DefaultMWTreeViewDisabledTreeNodeForeColor; } }
        public virtual Color MWTreeViewSelectedTreeNodeBackColor { get { return DefaultTheme.DefaultMWTreeViewSelectedTreeNodeBackColor; } }
        public virtual Color MWTreeViewSelectedTreeNodeForeColor { get { return DefaultTheme.DefaultMWTreeViewSelectedTreeNodeForeColor; } }
        public virtual Color MWTreeViewHoveredTreeNodeBackColor { get { return DefaultTheme.DefaultMWTreeViewHoveredTreeNodeBackColor; } }
        public virtual Color MWTreeViewHoveredGlyphForeColor { get { return DefaultTheme.DefaultMWTreeViewHoveredGlyphForeColor; } }

        public virtual Color RichTextBoxBackColor { get { return DefaultTheme.DefaultRichTextBoxBackColor; } }
        public virtual Color RichTextBoxForeColor { get { return DefaultTheme.DefaultRichTextBoxForeColor; } }
        public virtual Color RichTextBoxSelectionBackColor { get { return DefaultTheme.DefaultRichTextBoxSelectionBackColor; } }
        public virtual Color RichTextBoxSelectionForeColor { get { return DefaultTheme.DefaultRichTextBoxSelectionForeColor; } }

        /// <summary>
        /// Button colours for normal, checked, pressed and hovered states plus a highlight. Each
        /// comes from its own DefaultTheme member.
        /// </summary>
        public virtual Color ButtonBackColor { get { return DefaultTheme.DefaultButtonBackColor; } }
        public virtual Color ButtonCheckedBackColor { get { return DefaultTheme.DefaultButtonCheckedBackColor; } }
        public virtual Color ButtonMouseDownBackColor { get { return DefaultTheme.DefaultButtonMouseDownBackColor; } }
        public virtual Color ButtonMouseOverBackColor { get { return DefaultTheme.DefaultButtonMouseOverBackColor; } }
        public virtual Color ButtonHighlightColor { get { return DefaultTheme.DefaultButtonHighlightColor; } }

        public virtual Color PatchMatrixControlOutlineColor { get { return DefaultTheme.DefaultPatchMatrixControlOutlineColor; } }
        public virtual Color PatchMatrixControlDefaultBackColor { get { return DefaultTheme.DefaultPatchMatrixControlDefaultBackColor; } }
        public virtual Color PatchMatrixControlDefaultForeColor { get { return DefaultTheme.DefaultPatchMatrixControlDefaultForeColor; } }
        public virtual Color PatchMatrixControlSelectedBackColor { get { return DefaultTheme.DefaultPatchMatrixControlSelectedBackColor; } }
        public virtual Color PatchMatrixControlSelectedForeColor { get { return DefaultTheme.DefaultPatchMatrixControlSelectedForeColor; } }
        public virtual Color PatchMatrixControlDeviceBackColor { get { return DefaultTheme.DefaultPatchMatrixControlDeviceBackColor; } }
        public virtual Color PatchMatrixControlDeviceForeColor { get { return DefaultTheme.DefaultPatchMatrixControlDeviceForeColor; } }
        public virtual Color PatchMatrixControlPropertyBackColor { get { return DefaultTheme.DefaultPatchMatrixControlPropertyBackColor; } }
        public virtual Color PatchMatrixControlPropertyForeColor { get { return DefaultTheme.DefaultPatchMatrixControlPropertyForeColor; } }
        public virtual Color PatchMatrixControlDMXBackColor { get { return DefaultTheme.DefaultPatchMatrixControlDMXBackColor; } }
        public virtual Color PatchMatrixControlDMXForeColor { get { return DefaultTheme.DefaultPatchMatrixControlDMXForeColor; } }

        public virtual Color GroupBoxBackColor { get { return DefaultTheme.DefaultGroupBoxBackColor; } }

        /// <summary>
        /// DefaultPropertyGridDrawManager reads four of these: ComboBoxButtonBackColor for the
        /// button fill, ComboBoxHighlightColor for hover and press, ComboBoxBorderColor for the
        /// outline and ComboBoxArrowColor for the drop-down triangle. Overriding them also changes
        /// property-grid buttons.
        /// </summary>
        public virtual Color ComboBoxBackColor { get { return DefaultTheme.DefaultComboBoxBackColor; } }
        public virtual Color ComboBoxHighlightColor { get { return DefaultTheme.DefaultComboBoxHighlightColor; } }
        public virtual Color ComboBoxButtonBackColor { get { return DefaultTheme.DefaultComboBoxButtonBackColor; } }
        public virtual Color ComboBoxButtonMouseOverBackColor { get { return DefaultTheme.DefaultComboBoxButtonMouseOverBackColor; } }
        public virtual Color ComboBoxButtonMouseDownBackColor { get { return DefaultTheme.DefaultComboBoxButtonMouseDownBackColor; } }
        public virtual Color ComboBoxBorderColor { get { return DefaultTheme.DefaultComboBoxBorderColor; } }
        public virtual Color ComboBoxArrowColor { get { return DefaultTheme.DefaultComboBoxArrowColor; } }

        /// <summary>
        /// TabContol properties read DefaultTheme members spelled TabConrol for the first three and
        /// TabContol for the fourth. Search by the exact spelling when tracing a value.
        /// </summary>
        public virtual Color TabContolBackColor { get { return DefaultTheme.DefaultTabConrolBackColor; } }
        public virtual Color TabContolTabPageBackColor { get { return DefaultTheme.DefaultTabConrolTabPageBackColor; } }
        public virtual Color TabContolBorderColor { get { return DefaultTheme.DefaultTabConrolBorderColor; } }
        public virtual Color TabContolTabPageButtonHoverBackColor { get { return DefaultTheme.DefaultTabContolTabPageButtonHoverBackColor; } }

        /// <summary>
        /// NumericUpDown colours mirror the ComboBox set, one DefaultTheme member each.
        /// </summary>
        public virtual Color NumericUpDownBackColor { get { return DefaultTheme.DefaultNumericUpDownBackColor; } }
        public virtual Color NumericUpDownHighlightColor { get { return DefaultTheme.DefaultNumericUpDownHighlightColor; } }
        public virtual Color NumericUpDownButtonBackColor { get { return DefaultTheme.DefaultNumericUpDownButtonBackColor; } }
        public virtual Color NumericUpDownButtonMouseOverBackColor { get { return DefaultTheme.DefaultNumericUpDownButtonMouseOverBackColor; } }
        public virtual Color NumericUpDownButtonMouseDownBackColor { get { return DefaultTheme.DefaultNumericUpDownButtonMouseDownBackColor; } }
        public virtual Color NumericUpDownBorderColor { get { return DefaultTheme.DefaultNumericUpDownBorderColor; } }
        public virtual Color NumericUpDownArrowColor { get { return DefaultTheme.DefaultNumericUpDownArrowColor; } }

        public virtual Color PositionControlMainDotColor { get { return DefaultTheme.DefaultPositionControlMainDotColor; } }
        public virtual Color PositionControlForeColor { get { return DefaultTheme.DefaultPositionControlForeColor; } }
        public virtual Color PositionControlDisabledForeColor { get { return DefaultTheme.DefaultPositionControlDisabledForeColor; } }
        public virtual Color PositionControlFaneColor { get { return DefaultTheme.DefaultPositionControlFaneColor; } }
        public virtual Color PositionControlDisabledFaneColor { get { return DefaultTheme.DefaultPositionControlDisabledFaneColor; } }

        public virtual Color CheckBoxBackColor { get { return DefaultTheme.DefaultCheckBoxBackColor; } }
        public virtual Color CheckBoxInnerBackColor { get { return DefaultTheme.DefaultCheckBoxInnerBackColor; } }
        public virtual Color CheckBoxCheckedSignColor { get { return DefaultTheme.DefaultCheckBoxCheckedSignColor; } }
        public virtual Color CheckBoxBorderColor { get { return DefaultTheme.DefaultCheckBoxBorderColor; } }

        public virtual Color TrackBarBackColor { get { return DefaultTheme.DefaultTrackBarBackColor; } }
        public virtual Color TrackBarButtonColor { get { return DefaultTheme.DefaultTrackBarButtonColor; } }
        public virtual Color TrackBarButtonEnabledColor { get { return DefaultTheme.DefaultTrackBarButtonEnabledColor; } }
        public virtual Color TrackBarTickColor { get { return DefaultTheme.DefaultTrackBarTickColor; } }
        public virtual Color TrackBarTrackColor { get { return DefaultTheme.DefaultTrackBarTrackColor; } }

        public virtual Color ProgressBarBackColor { get { return DefaultTheme.DefaultProgressBarBackColor; } }
        public virtual Color ProgressBarColor1 { get { return DefaultTheme.DefaultProgressBarColor1; } }
        public virtual Color ProgressBarColor2 { get { return DefaultTheme.DefaultProgressBarColor2; } }
        public virtual Color ProgressBarBorderColor { get { return DefaultTheme.DefaultProgressBarBorderColor; } }
        
        public virtual Color TextBoxBackColor { get { return DefaultTheme.DefaultTextBoxBackColor; } }
        public virtual Color TextBoxSelectionColor { get { return DefaultTheme.DefaultTextBoxSelectionColor; } }
        public virtual Color TextBoxCursorColor { get { return DefaultTheme.DefaultTextBoxCursorColor; } }
        public virtual Color TextBoxBorderColor { get { return DefaultTheme.DefaultTextBoxBorderColor; } }

        /// <summary>
        /// Unlike most colours here, the property-grid colours are literal RGB values. The
        /// three-argument Color.FromArgb always gives alpha 255, so all twelve are fully opaque.
        /// </summary>
        public virtual Color PropertyGridCommentsBackColor { get { return Color.FromArgb(240, 240, 240); } }
        public virtual Color PropertyGridCommentsForeColor { get { return Color.FromArgb(0, 0, 0); } }
        public virtual Color PropertyGridGridBackColor { get { return Color.FromArgb(255, 255, 255); } }
        public virtual Color PropertyGridGridColor { get { return Color.FromArgb(180, 180, 180); } }
        public virtual Color PropertyGridGridForeColor { get { return Color.FromArgb(0, 0, 0); } }
        public virtual Color PropertyGridDisabledForeColor { get { return Color.FromArgb(109, 109, 109); } }
        public virtual Color PropertyGridHighlightedTextColor { get { return Color.FromArgb(255, 255, 255); } }
        public virtual Color PropertyGridReadOnlyForeColor { get { return Color.FromArgb(109, 109, 109); } }
        public virtual Color PropertyGridPropertyLabelBackColor { get { return Color.FromArgb(255, 255, 255); } }
        public virtual Color PropertyGridPropertyValueBackColor { get { return Color.FromArgb(255, 255, 255); } }
        /// <summary>
        /// The selected row background, fully opaque. When the grid does not have focus,
        /// PropertyGridSelectedNotFocusedBackColor is used instead, and it has the same grey as
        /// PropertyGridGridColor.
        /// </summary>
        public virtual Color PropertyGridSelectedBackColor { get { return Color.FromArgb(0, 120, 215); } }
        public virtual Color PropertyGridSelectedNotFocusedBackColor { get { return Color.FromArgb(180, 180, 180); } }

        /// <summary>
        /// Start of the XNA-prefixed colour groups. They follow the same pattern: virtual, one
        /// DefaultTheme member each, unless noted otherwise.
        /// </summary>
        public virtual Color XNATrackColor { get { return DefaultTheme.DefaultXNATrackColor; } }
        public virtual Color XNAThumbColor { get { return DefaultTheme.DefaultXNAThumbColor; } }
        public virtual Color XNAThumbHoveredColor { get { return DefaultTheme.DefaultXNAThumbHoveredColor; } }
        public virtual Color XNAThumbPressedColor { get { return DefaultTheme.DefaultXNAThumbPressedColor; } }

        public virtual Color XNAScrollBarButtonColor { get { return DefaultTheme.DefaultXNAScrollBarButtonColor; } }
        public virtual Color XNAScrollBarButtonHoveredColor { get { return DefaultTheme.DefaultXNAScrollBarButtonHoveredColor; } }
        public virtual Color XNAScrollBarButtonPressedColor { get { return DefaultTheme.DefaultXNAScrollBarButtonPressedColor; } }
        public virtual Color XNAScrollBarButtonForeColor { get { return DefaultTheme.DefaultXNAScrollBarButtonForeColor; } }
        public virtual Color XNAScrollBarButtonHoveredForeColor { get { return DefaultTheme.DefaultXNAScrollBarButtonHoveredForeColor; } }
        public virtual Color XNAScrollBarButtonPressedForeColor { get { return DefaultTheme.DefaultXNAScrollBarButtonPressedForeColor; } }
        public virtual Color XNAScrollBarGabFillerColor { get { return DefaultTheme.DefaultXNAScrollBarGabFillerColor; } }

        public virtual Color XNASelectionRectangleColor { get { return DefaultTheme.DefaultXNASelectionRectangleColor; } }

        public virtual Color XNADataGridViewBackColor { get { return DefaultTheme.DefaultXNADataGridViewBackColor; } }
        public virtual Color XNADataGridViewForeColor { get { return DefaultTheme.DefaultXNADataGridViewForeColor; } }
        public virtual Color XNADataGridViewGridColor { get { return DefaultTheme.DefaultXNADataGridViewGridColor; } }
        public virtual Color XNADataGridViewHeaderCellColor { get { return DefaultTheme.DefaultXNADataGridViewHeaderCellColor; } }
        public virtual Color XNADataGridViewHeaderCellSelectedColor { get { return DefaultTheme.DefaultXNADataGridViewHeaderCellSelectedColor; } }
        public virtual Color XNADataGridViewCellBackColor { get { return DefaultTheme.DefaultXNADataGridViewCellBackColor; } }
        /// <summary>
        /// Not virtual, so a subclass cannot replace it directly. It is derived with
        /// ColorTools.Blend from XNADataGridViewCellBackColor and XNADataGridViewBackColor with
        /// factor 0.5, so it follows any override of those two.
        /// </summary>
        public Color XNADataGridViewCellNullColor { get { return ColorTools.Blend(XNADataGridViewCellBackColor, XNADataGridViewBackColor, 0.5); } }
        public virtual Color XNADataGridViewCellSelectedColor { get { return DefaultTheme.DefaultXNADataGridViewCellSelectedColor; } }

        public virtual Color XNAIconViewGroupForeColor { get { return DefaultTheme.DefaultXNAIconViewGroupForeColor; } }
        public virtual Color XNAIconViewSelectionGridColor { get { return DefaultTheme.DefaultXNAIconViewSelectionGridColor; } }
        public virtual Color XNAIconViewIconBackColor { get { return DefaultTheme.DefaultXNAIconViewIconBackColor; } }
        public virtual Color XNAIconViewIconSelectedColor { get { return DefaultTheme.DefaultXNAIconViewIconSelectedColor; } }
        public virtual Color XNAIconViewHighlightColor { get { return DefaultTheme.DefaultXNAIconViewHighlightColor; } }
        public virtual Color XNAIconViewToolTipColor { get { return DefaultTheme.DefaultXNAIconViewToolTipColor; } }

        /// <summary>
        /// Programmer cell foreground colours distinguish cells owned by a group, cells owned by a
        /// foreign group, and a saved state. Each is read from DefaultTheme.
        /// </summary>
        public virtual Color ProgrammerCellGroupOwnedForeColor { get { return DefaultTheme.DefaultProgrammerCellGroupOwnedForeColor; } }
        public virtual Color ProgrammerCellForeignGroupOwnedForeColor { get { return DefaultTheme.DefaultProgrammerCellForeignGroupOwnedForeColor; } }
        public virtual Color ProgrammerCellSavedColor { get { return DefaultTheme.DefaultProgrammerCellSavedColor; } }

        public virtual Color XNATimecodePlayerBackColor { get { return DefaultTheme.DefaultXNATimecodePlayerBackColor; } }
        public virtual Color XNATimecodePlayerTimeBackColor { get { return DefaultTheme.DefaultXNATimecodePlayerTimeBackColor; } }
        public virtual Color XNATimecodePlayerTimeForeColor { get { return DefaultTheme.DefaultXNATimecodePlayerTimeForeColor; } }
        public virtual Color XNATimecodePlayerTrackBackColorHeader { get { return DefaultTheme.DefaultXNATimecodePlayerTrackBackColorHeader; } }
        public virtual Color XNATimecodePlayerTrackBackColorHeaderName { get { return DefaultTheme.DefaultXNATimecodePlayerTrackBackColorHeaderName; } }
        public virtual Color XNATimecodePlayerTrackBackColorLandscape { get { return DefaultTheme.DefaultXNATimecodePlayerTrackBackColorLandscape; } }
        public virtual Color XNATimecodePlayerTrackForeColor { get { return DefaultTheme.DefaultXNATimecodePlayerTrackForeColor; } }

        public virtual Color XNAInputViewBackColor { get { return DefaultTheme.DefaultXNAInputViewBackColor; } }
        public virtual Color XNAInputViewNodeColor { get { return DefaultTheme.DefaultXNAInputViewNodeColor; } }
        public virtual Color XNAInputViewNodeHeaderColor { get { return DefaultTheme.DefaultXNAInputViewNodeHeaderColor; } }
        public virtual Color XNAInputViewNodeFooterColor { get { return DefaultTheme.DefaultXNAInputViewNodeFooterColor; } }
        public virtual Color XNAInputViewSelectedNodeColor { get { return DefaultTheme.DefaultXNAInputViewSelectedNodeColor; } }
        public virtual Color XNAInputViewNodeForeColor { get { return DefaultTheme.DefaultXNAInputNodeForeColor; } }
        public virtual Color XNAInputViewNodeBorderColor { get { return DefaultTheme.DefaultXNAInputViewNodeBorderColor; } }
        public virtual Color XNAInputViewEdgeColor { get { return DefaultTheme.DefaultXNAInputViewEdgeColor; } }
        public virtual Color XNAInputViewSelectedEdgeColor { get { return DefaultTheme.DefaultXNAInputSelectedEdgeColor; } }
        public virtual Color XNAInputViewEdgeSelectorColor { get { return DefaultTheme.DefaultXNAInputViewEdgeSelectorColor; } }
        public virtual Color XNAInputViewPortTextColor { get { return DefaultTheme.DefaultXNAInputViewPortTextColor; } }
        public virtual Color XNAInputViewHiddenPortButtonColor { get { return DefaultTheme.DefaultXNAInputViewHiddenPortButtonColor; } }
        public virtual Color XNAInputViewDisabledPortColor { get { return DefaultTheme.DefaultXNAInputViewDisabledPortColor; } }
        public virtual Color XNAInputViewPortPreviewValueColor { get { return DefaultTheme.DefaultXNAInputViewPortPreviewValueColor; } }
        public virtual Color XNAInputViewInputPortColor { get { return DefaultTheme.DefaultXNAInputViewInputPortColor; } }
        public virtual Color XNAInputViewSelectedInputPortColor { get { return DefaultTheme.DefaultXNAInputViewSelectedInputPortColor; } }
        public virtual Color XNAInputViewOutputPortColor { get { return DefaultTheme.DefaultXNAInputViewOutputPortColor; } }
        public virtual Color XNAInputViewSelectedOutputPortColor { get { return DefaultTheme.DefaultXNAInputViewSelectedOutputPortColor; } }
        public virtual Color XNAInputViewParameterPortColor { get { return DefaultTheme.DefaultXNAInputViewParameterPortColor; } }
        public virtual Color XNAInputViewSelectedParameterPortColor { get { return DefaultTheme.DefaultXNAInputViewSelectedParameterPortColor; } }
        public virtual Color XNAInputViewSelectionGridColor { get { return DefaultTheme.DefaultXNAInputViewSelectionGridColor; } }

        /// <summary>
        /// Top and bottom colours for the sound selector waveform, kept as two separate virtuals.
        /// </summary>
        public virtual Color SoundSelectorWaveColorTop { get { return DefaultTheme.DefaultSoundSelectorWaveColorTop; } }
        public virtual Color SoundSelectorWaveColorBottom { get { return DefaultTheme.DefaultSoundSelectorWaveColorBottom; } }

        public virtual Color DipSwitchHousingColor { get { return DefaultTheme.DefaultDipSwitchHousingColor; } }
        public virtual Color DipSwitchHousingColorDisabled { get { return DefaultTheme.DefaultDipSwitchHousingColorDisabled; } }
        public virtual Color DipSwitchForeColor { get { return DefaultTheme.DefaultDipSwitchForeColor; } }
        public virtual Color DipSwitchLeverColor { get { return DefaultTheme.DefaultDipSwitchLeverColor; } }

        public virtual Color GraphViewBackColor { get { return DefaultTheme.DefaultGraphViewBackColor; } }
        public virtual Color GraphViewGridColor { get { return DefaultTheme.DefaultGraphViewGridColor; } }
        public virtual Color GraphViewFirstDot { get { return DefaultTheme.DefaultGraphViewFirstDot; } }
        public virtual Color GraphViewDefaultDot { get { return DefaultTheme.DefaultGraphViewDefaultDot; } }
        public virtual Color GraphViewLastDot { get { return DefaultTheme.DefaultGraphViewLastDot; } }

        public virtual Color RadioButtonBackColor { get { return DefaultTheme.DefaultRadioButtonBackColor; } }
        public virtual Color RadioButtonBorderColor { get { return DefaultTheme.DefaultRadioButtonBorderColor; } }
        public virtual Color RadioButtonBorderMouseOverColor { get { return DefaultTheme.DefaultRadioButtonBorderMouseOverColor; } }
        public virtual Color RaidioButtonInnerBackColor { get { return DefaultTheme.DefaultRaidioButtonInnerBackColor; } }
        public virtual Color RadioButtonSignColor { get { return DefaultTheme.DefaultRadioButtonSignColor; } }

        /// <summary>
        /// VU meter colours cover background, labels, border, critical-range LEDs and ticks,
        /// pointer and text. The critical colours have their own sources, so they stay distinct
        /// from the normal ones unless both are overridden.
        /// </summary>
        public virtual Color VUMeterBackColor { get { return DefaultTheme.DefaultVUMeterBackColor; } }
        public virtual Color VUMeterAxisLableColor { get { return DefaultTheme.DefaultVUMeterAxisLabelColor; } }
        public virtual Color VUMeterBorderColor { get { return DefaultTheme.DefaultVUMeterBorderColor; } }
        public virtual Color VUMeterCriticalAxisLableColor { get { return DefaultTheme.DefaultVUMeterCriticalAxisLabelColor; } }
        public virtual Color VUMeterCriticalLedOffColor { get { return DefaultTheme.DefaultVUMeterCriticaLedOffColor; } }
        public virtual Color VUMeterCriticalLedOnColor { get { return DefaultTheme.DefaultVUMeterCriticaLedOnColor; } }
        public virtual Color VUMeterCriticalTickColor { get { return DefaultTheme.DefaultVUMeterVUMeterCriticalTickColor; } }
        public virtual Color VUMeterPointerColor { get { return DefaultTheme.DefaultVUMeterPointerColor; } }
        public virtual Color VUMeterTickColor { get { return DefaultTheme.DefaultVUMeterTickColor; } }
        public virtual Color VUMeterTickForeColor { get { return DefaultTheme.DefaultVUMeterTickForeColor; } }
        public virtual Color VUMeterVendorForeColor { get { return DefaultTheme.DefaultVUMeterVendorForeColor; } }
        public virtual Color VUMeterTitleForeColor { get { return DefaultTheme.DefaultVUMeterTitleForeColor; } }

        /// <summary>
        /// These three matrix-patching colours are not virtual. Every theme built on this class
        /// returns the DefaultTheme values for them.
        /// </summary>
        public Color MatrixPatchingGridMatrix1stPixelPatchedColor { get { return DefaultTheme.DefaultMatrixPatchingGridMatrix1stPixelPatchedColor; } }
        public Color MatrixPatchingGridMatrixOtherPixelPatchedColor { get { return DefaultTheme.DefaultMatrixPatchingGridMatrixOtherPixelPatchedColor; } }
        public Color MatrixPatchingGridPatchedColor { get { return DefaultTheme.DefaultMatrixPatchingGridPatchedColor; } }

        #region WPF colors

        /// <summary>
        /// These are WPF brushes for the WPF-hosted parts of the interface. They are separate from
        /// the System.Drawing colours above; a theme sets them by overriding WpfBrush, because Mono
        /// (no PresentationCore) can't load a class that overrides a WPF-typed member.
        /// </summary>
        public System.Windows.Media.Brush BrushPrimary { get { return (System.Windows.Media.Brush)WpfBrush(nameof(BrushPrimary)) ?? DefaultTheme.BrushPrimary; } }

        /// <summary>
        /// Same lookup as BrushPrimary: the nameof string "BrushAccent" is passed to WpfBrush. A
        /// null result falls back to DefaultTheme.BrushAccent. A non-null result that is not a
        /// Brush throws InvalidCastException at the cast.
        /// </summary>
        public System.Windows.Media.Brush BrushAccent { get { return (System.Windows.Media.Brush)WpfBrush(nameof(BrushAccent)) ?? DefaultTheme.BrushAccent; } }

        /// <summary>
        /// Uses the key "BrushBackground" and falls back to DefaultTheme.BrushBackground. This is
        /// the third and last name the hook is asked for.
        /// </summary>
        public System.Windows.Media.Brush BrushBackground { get { return (System.Windows.Media.Brush)WpfBrush(nameof(BrushBackground)) ?? DefaultTheme.BrushBackground; } }

        /// <summary>
        /// Hook for the WPF brushes, keyed by property name and typed as object. Returning null for
        /// a name keeps the default brush. For example, an override that answers only "BrushAccent"
        /// themes the accent and leaves primary and background at their defaults.
        /// </summary>
        protected virtual object WpfBrush(string name) { return null; }

        #endregion
        #region Implementation details

        /// <summary>
        /// Paints SmartPropertyGrid buttons with the theme's combo box colours in place of the
        /// stock look, and reports the theme's foreground as button text colour.
        /// </summary>
        public class DefaultPropertyGridDrawManager : DotnetDrawManager
        {
            /// <summary>
            /// Set only by the constructor. It is the theme every drawing method reads its colours
            /// from at paint time.
            /// </summary>
            protected IGUITheme theme { get; private set; }

            /// <summary>
            /// Created once from theme.ForeColor at construction. A later change in the theme's
            /// ForeColor does not reach this pen.
            /// </summary>
            protected Pen forePen { get; private set; }

            /// <summary>
            /// The theme must be non-null, because the constructor reads theme.ForeColor right
            /// away.
            /// </summary>
            public DefaultPropertyGridDrawManager(IGUITheme theme)
            {
                this.theme = theme;
                
                this.forePen = new Pen(this.theme.ForeColor);
            }

            /// <summary>
            /// Reads ForeColor from the theme on each call, so it tracks the theme's current value.
            /// </summary>
            public override Color GetButtonTextColor()
            {
                return theme.ForeColor;
            }

            /// <summary>
            /// Fills the button, lays the highlight over it when hovered or pressed, then outlines
            /// it. The brushes and pen are built and disposed on every call.
            /// </summary>
            public override void DrawButton(Graphics graphics, Control control, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, PropertyValue.DrawValueIn drawValueIn)
            {
                using (Brush bckGBrush = new SolidBrush(theme.ComboBoxButtonBackColor))
                using (Brush textBrush = new SolidBrush(theme.ComboBoxArrowColor))
                using (Brush pressBrush = new SolidBrush(theme.ComboBoxHighlightColor))
                using (Pen borderPen = new Pen(theme.ComboBoxBorderColor))
                {
                    graphics.FillRectangle(bckGBrush, buttonRect);

                    // Hover and pressed use the same highlight brush. When both flags are true the
                    // rectangle is filled twice, which looks different from one fill only if the
                    // highlight colour is partly transparent.
                    if (drawHoverEffect)
                        graphics.FillRectangle(pressBrush, buttonRect);

                    if (drawPressed)
                        graphics.FillRectangle(pressBrush, buttonRect);

                    // DrawRectangle with a one-pixel pen covers Width+1 by Height+1 pixels.
                    // Shrinking by one keeps the right and bottom edges inside the filled area;
                    // for example, a 20×16 button at (0,0) gets its border on x 0–19 and y 0–15.
                    // buttonRect is a struct parameter, so the caller's rectangle is not altered.
                    buttonRect.Width -= 1;
                    buttonRect.Height -= 1;

                    graphics.DrawRectangle(borderPen, buttonRect);
                }
            }

            /// <summary>
            /// Draws the same fill, highlight and border as DrawButton, plus a filled triangle near
            /// the right edge.
            /// </summary>
            public override void DrawDropDownButton(Graphics graphics, Control control, bool drawDown, Rectangle buttonRect, bool drawPressed, bool drawHoverEffect, PropertyValue.DrawValueIn drawValueIn)
            {
                using (Brush bckGBrush = new SolidBrush(theme.ComboBoxButtonBackColor))
                using (Brush textBrush = new SolidBrush(theme.ComboBoxArrowColor))
                using (Brush pressBrush = new SolidBrush(theme.ComboBoxHighlightColor))
                using (Pen borderPen = new Pen(theme.ComboBoxBorderColor))
                {
                    // Captures the size and position before the rectangle is shrunk for the
                    // border, so the triangle is placed from the full button area.
                    int width = buttonRect.Width;
                    int height = buttonRect.Height;
                    int left = buttonRect.X;
                    int top = buttonRect.Y;

                    graphics.FillRectangle(bckGBrush, buttonRect);

                    if (drawHoverEffect)
                        graphics.FillRectangle(pressBrush, buttonRect);

                    if (drawPressed)
                        graphics.FillRectangle(pressBrush, buttonRect);
                    
                    buttonRect.Width -= 1;
                    buttonRect.Height -= 1;
                    graphics.DrawRectangle(borderPen, buttonRect);

                    // All three points are offsets from the right edge and vertical middle;
                    // integer division rounds height/2 down. With width 20, height 16, left 100
                    // and top 50, the points are (107,56), (116,56) and (111,61): a downward
                    // triangle 9 px wide and 5 px tall. With height 17 the middle is still 8.
                    var triangle = new PointF[] {
                        new PointF(width + left -13, height/2 + top-2),
                        new PointF(width + left -4, height/2 + top-2),
                        new PointF(width + left -9, height/2 + top+3)
                    };
                    // Painted after the border, so the arrow sits on top of the fill and outline,
                    // in ComboBoxArrowColor.
                    graphics.FillPolygon(textBrush, triangle);

                }
            }
        }
        
        /// <summary>
        /// Tool-strip renderer that draws item text in the theme's font and foreground colour and
        /// colours arrows with ForeColor. It skips button backgrounds for unselected overflow
        /// items. All other overrides pass straight to ToolStripProfessionalRenderer.
        /// </summary>
        public class ToolStripFontProfessionalRenderer : ToolStripProfessionalRenderer
        {
            /// <summary>
            /// Kept so that colour and font are read from the theme at paint time, not captured
            /// once.
            /// </summary>
            private readonly AbstractGUITheme theme;

            /// <summary>
            /// Returns theme.ToolStripColors, which in this base class builds a new table on each
            /// read. It is not the instance passed to the base constructor; that one remains
            /// available through the inherited ColorTable.
            /// </summary>
            public ProfessionalColorTable ToolStripColors
            {
                get { return theme.ToolStripColors; }
            }

            /// <summary>
            /// The table passed here is what the base professional renderer paints backgrounds and
            /// borders with. GetRenderer passes the theme's ToolStripColors.
            /// </summary>
            public ToolStripFontProfessionalRenderer(ProfessionalColorTable ToolStripColors, AbstractGUITheme theme) : base(ToolStripColors)
            {
                this.theme = theme;
            }

            /// <summary>
            /// Swaps in the theme colour and a font in the theme's face before the base draws. Size
            /// and style are kept from the item's own font.
            /// </summary>
            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
            {
                e.TextColor = theme.ForeColor;
                
                Font themedFont;
                // A pixel-unit font is recreated in pixels with its raw Size, so its height does
                // not pass through a DPI-dependent conversion. Any other unit goes through
                // SizeInPoints, so a 9 pt font becomes a 9 pt font in the theme's face.
                if(e.TextFont.Unit != GraphicsUnit.Pixel)
                    themedFont = new Font(theme.FontName, e.TextFont.SizeInPoints, e.TextFont.Style);
                else
                    themedFont = new Font(theme.FontName, e.TextFont.Size, e.TextFont.Style, GraphicsUnit.Pixel);
                // The event args take the new font so the base draws with it instead of the item's
                // own font.
                e.TextFont = themedFont;
                
                // The themed font is disposed once base drawing finishes. Nothing after this call,
                // including later handlers, should use e.TextFont.
                using (themedFont)
                    base.OnRenderItemText(e);
            }

            /// <summary>
            /// This override and the others below that contain only a base call leave the
            /// professional renderer's behaviour unchanged. They give a subclass or a later edit
            /// one place per paint step to hook in.
            /// </summary>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                base.OnRenderToolStripBackground(e);
            }

            protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
            {
                base.OnRenderItemBackground(e);
            }
            
            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                // Items moved into the overflow drop-down draw no button background unless
                // selected. An idle overflow button therefore shows only the drop-down's own
                // background, and the highlight appears once the item is hot.
                if (e.Item.IsOnOverflow && !e.Item.Selected) return;
                base.OnRenderButtonBackground(e);
            }

            protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
            {
                // Applies the same overflow rule to drop-down buttons as to plain buttons.
                if (e.Item.IsOnOverflow && !e.Item.Selected) return;
                base.OnRenderDropDownButtonBackground(e);
            }

            protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
            {
                base.OnRenderOverflowButtonBackground(e);
            }

            protected override void OnRenderToolStripPanelBackground(ToolStripPanelRenderEventArgs e)
            {
                base.OnRenderToolStripPanelBackground(e);
            }

            protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
            {
                base.OnRenderMenuItemBackground(e);
            }

            protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
            {
                base.OnRenderItemCheck(e);
            }

            protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
            {
                base.OnRenderItemImage(e);
            }

            protected override void OnRenderToolStripContentPanelBackground(ToolStripContentPanelRenderEventArgs e)
            {
                base.OnRenderToolStripContentPanelBackground(e);
            }

            /// <summary>
            /// Sets the arrow colour from the theme before the base draws, covering drop-down and
            /// submenu arrows, so they match the themed text colour.
            /// </summary>
            protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
            {
                e.ArrowColor = theme.ForeColor;
                base.OnRenderArrow(e);
            }
        }
        #endregion
    }
}
