/*
 * Handles the bank-tab context menu, editor selection changes, a delayed tooltip re-show and form
 * disposal. Renaming a bank asks for a new name in a modal text box and then puts the renamed tab
 * back in its old place. The reshow timer replays a hover that happened while it was waiting,
 * checking a port before a node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Settings;
using LumosControls.Controls;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.XNAViews.InputView;
using org.symefen.lumos.Kernel.Messaging;
using Port = org.symefen.lumos.XNAViews.InputView.Port;

namespace Lumos.GUI.Windows.InputLayer.v2 {
    /// <summary>
    /// Custom input layer form.
    /// </summary>
    public partial class InputLayerForm: ToolWindow, IMessageListener {
        #region mouse and clipboard functionality inside of input scene
        /// <summary>
        /// Does nothing if the selected tab is not a BankTabPage or if the dialog is not confirmed
        /// with OK, so the old name stays.
        /// </summary>
        private void tsmiRenameBank_Click ( object sender, EventArgs e ) {
            var bankTab = tcBanks.SelectedTab as BankTabPage;
            if ( bankTab == null ) return;
            using ( var inputBox = new TextInputForm() ) {
                inputBox.Headline  = T._( "Please enter bank name" );
                inputBox.InputText = bankTab.Text;
                if ( inputBox.ShowDialog( this ) != DialogResult.OK ) return;
                // The index is read before the tab is removed, so the tab goes back to the same
                // position.
                int tabIndex = tcBanks.TabPages.IndexOf( bankTab );

                bankTab.Text = inputBox.InputText;

                // reinsert into panel
                tcBanks.SuspendLayout();

                // Removing the page moves the selection elsewhere, which is why the renamed tab is
                // selected again after it is reinserted.
                tcBanks.TabPages.Remove( bankTab );
                tcBanks.TabPages.Insert( tabIndex, bankTab );

                tcBanks.SelectedTab = bankTab;
                tcBanks.ResumeLayout();
            }
        }
        #endregion

        #region menu-related methods
        private void ldgvEditor_SelectionChanged ( object sender, EventArgs e ) {
            CheckButtonState();
        }

        private void ToolReshowTipTimer_Tick ( object sender, EventArgs e ) {
            // The timer is stopped first, so each delay replays at most one hover.
            this.toolReshowTipTimer.Stop();
            // A pending port hover takes precedence over a pending node hover. The field is
            // cleared after replaying so the same hover is not shown twice.
            if ( this.portMouseEnterDuringReshowDelay != null ) {
                _graphControl_PortHover( this.portMouseEnterDuringReshowDelay );
                this.portMouseEnterDuringReshowDelay = null;
            } else if ( this.nodeMouseEnterDuringReshowDelay != null ) {
                _graphControl_NodeHover( this.nodeMouseEnterDuringReshowDelay );
                this.nodeMouseEnterDuringReshowDelay = null;
            }
        }
        #endregion

        #region form control methods
        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose ( bool disposing ) {
            // The designer components are released only when called with disposing set to true.
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }

            // Runs on both paths, before the base class tears down the window.
            DisposeInputLayerForm();

            base.Dispose( disposing );
        }
        #endregion
    }
}
