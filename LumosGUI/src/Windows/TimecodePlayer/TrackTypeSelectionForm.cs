/*
 * Dialog for choosing a timecode track type, read back through TrackType after it closes. The
 * constructor fills the combo box with the enum's names, skipping the first declared name. Each
 * selection change parses the chosen name back into the enum. OK closes the form with
 * DialogResult.OK, and if nothing was picked TrackType stays Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosLIB.Tools;
using LumosControls.Controls;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Timecode.Tracks;

namespace Lumos.GUI.Windows.TimecodePlayer
{
    public partial class TrackTypeSelectionForm : LumosForm
    {
        #region Auto-Translation
        private bool IsInitTranslated { get; set; }

        private void TranslateForm()
        {

            try
            {
                lbType.Text = T._p("TrackTypeSelectionForm.lbType.Text", "TrackType:");
                btOK.Text = T._p("TrackTypeSelectionForm.btOK.Text", "OK");

                // Set only after both texts are assigned, so a failed lookup leaves this false and
                // keeps the designer texts.
                IsInitTranslated = true;
            }
            catch (Exception e)
            {
                log.Warn("Unable to Translate Form: {0}", e, e.Message);
            }
        }
        #endregion

        public ETrackType TrackType { get; private set; }

        public TrackTypeSelectionForm()
        {
            InitializeComponent();
            TranslateForm();

            TrackType = ETrackType.Unknown;

            var strings = Enum.GetNames(typeof(ETrackType));

            LumosTools.AddRange<object>(cbType.Items, strings.Skip(1));
        }

        private void cbType_SelectedValueChanged(object sender, EventArgs e)
        {
            // Parsing cannot miss because every item is one of the enum's own names.
            TrackType = (ETrackType) Enum.Parse(typeof (ETrackType), cbType.SelectedItem.ToString());
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
