/*
 * Declares the read-only colours and the few other settings that make up a theme. Almost every
 * member is a Color; FontName and Name are strings, and PropertyGridDrawManager is a draw manager
 * of the VisualHint SmartPropertyGrid library. The interface sits in the Lumos.GUI.Themes
 * namespace although its folder is LumosControls/Theme, so users import that namespace, as the
 * fanning controls do. The fanning controls read a theme once, when their Theme property is set,
 * and copy its colours into their own properties, so a later change to the theme's colours is not
 * seen until the theme is set again.
 */
using System;
using System.Drawing;

namespace Lumos.GUI.Themes
{
	/// <summary>
	/// The colours of a GUI theme, as the controls and the XNA views read them
	/// (implemented by the GUI's AbstractGUITheme).
	/// </summary>
	public interface IGUITheme
	{
		Color BackColor { get; }
		/// <summary>
		/// Both fanning controls use this as their BackColor when a theme is set.
		/// </summary>
		Color BackColorTools { get; }
		Color ComboBoxArrowColor { get; }
		Color ComboBoxBorderColor { get; }
		Color ComboBoxButtonBackColor { get; }
		Color ComboBoxHighlightColor { get; }
		string FontName { get; }
		/// <summary>
		/// BladesControl takes this as its ForeColor.
		/// </summary>
		Color ForeColor { get; }
		string Name { get; }
		/// <summary>
		/// AbstractFanningControl copies this and the next four colours into ForeColor and
		/// NewForeColor, MainDotColor, FaneColor and the two disabled colours; setting a theme
		/// overwrites any of these set before.
		/// </summary>
		Color PositionControlForeColor { get; }
		Color PositionControlDisabledForeColor { get; }
		Color PositionControlFaneColor { get; }
		Color PositionControlDisabledFaneColor { get; }
		Color PositionControlMainDotColor { get; }
		Color ProgrammerCellForeignGroupOwnedForeColor { get; }
		Color ProgrammerCellGroupOwnedForeColor { get; }
		Color ProgrammerCellSavedColor { get; }
		Color PropertyGridCommentsBackColor { get; }
		Color PropertyGridCommentsForeColor { get; }
		Color PropertyGridDisabledForeColor { get; }
		/// <summary>
		/// The only member whose type comes from the property-grid library, so implementers must
		/// reference that library.
		/// </summary>
		VisualHint.SmartPropertyGrid.CustomDrawManager PropertyGridDrawManager { get; }
		Color PropertyGridGridBackColor { get; }
		Color PropertyGridGridColor { get; }
		Color PropertyGridGridForeColor { get; }
		Color PropertyGridHighlightedTextColor { get; }
		Color PropertyGridPropertyLabelBackColor { get; }
		Color PropertyGridPropertyValueBackColor { get; }
		Color PropertyGridReadOnlyForeColor { get; }
		Color PropertyGridSelectedBackColor { get; }
		Color PropertyGridSelectedNotFocusedBackColor { get; }
		Color SelectedColor { get; }
		Color StageViewBackColor { get; }
		Color XNADataGridViewBackColor { get; }
		Color XNADataGridViewCellBackColor { get; }
		Color XNADataGridViewCellNullColor { get; }
		Color XNADataGridViewCellSelectedColor { get; }
		Color XNADataGridViewGridColor { get; }
		Color XNADataGridViewHeaderCellColor { get; }
		Color XNADataGridViewHeaderCellSelectedColor { get; }
		Color XNAIconViewGroupForeColor { get; }
		Color XNAIconViewHighlightColor { get; }
		Color XNAIconViewIconBackColor { get; }
		Color XNAIconViewIconSelectedColor { get; }
		Color XNAIconViewSelectionGridColor { get; }
		Color XNAIconViewToolTipColor { get; }
		Color XNAInputViewBackColor { get; }
		Color XNAInputViewDisabledPortColor { get; }
		Color XNAInputViewEdgeColor { get; }
		Color XNAInputViewEdgeSelectorColor { get; }
		Color XNAInputViewHiddenPortButtonColor { get; }
		Color XNAInputViewInputPortColor { get; }
		Color XNAInputViewNodeBorderColor { get; }
		Color XNAInputViewNodeColor { get; }
		Color XNAInputViewNodeFooterColor { get; }
		Color XNAInputViewNodeForeColor { get; }
		Color XNAInputViewNodeHeaderColor { get; }
		Color XNAInputViewOutputPortColor { get; }
		Color XNAInputViewParameterPortColor { get; }
		Color XNAInputViewPortPreviewValueColor { get; }
		Color XNAInputViewPortTextColor { get; }
		Color XNAInputViewSelectedEdgeColor { get; }
		Color XNAInputViewSelectedInputPortColor { get; }
		Color XNAInputViewSelectedNodeColor { get; }
		Color XNAInputViewSelectedOutputPortColor { get; }
		Color XNAInputViewSelectedParameterPortColor { get; }
		Color XNAScrollBarButtonColor { get; }
		Color XNAScrollBarButtonForeColor { get; }
		Color XNAScrollBarButtonHoveredColor { get; }
		Color XNAScrollBarButtonHoveredForeColor { get; }
		Color XNAScrollBarButtonPressedColor { get; }
		Color XNAScrollBarButtonPressedForeColor { get; }
		Color XNAScrollBarGabFillerColor { get; }
		Color XNASelectionRectangleColor { get; }
		Color XNAThumbColor { get; }
		Color XNAThumbHoveredColor { get; }
		Color XNAThumbPressedColor { get; }
		Color XNATimecodePlayerBackColor { get; }
		Color XNATimecodePlayerTimeBackColor { get; }
		Color XNATimecodePlayerTimeForeColor { get; }
		Color XNATimecodePlayerTrackBackColorHeader { get; }
		Color XNATimecodePlayerTrackBackColorHeaderName { get; }
		Color XNATimecodePlayerTrackBackColorLandscape { get; }
		Color XNATimecodePlayerTrackForeColor { get; }
		Color XNATrackColor { get; }
	}
}
