/*
 * Wraps a MatrixControl in a dialog with OK and Cancel at the bottom; the caller sets EditMatrix,
 * shows the form and reads EditMatrix back after OK.
 */
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosControls.Controls;
using org.symefen.lumos.Kernel.PropertyType;
using I18n = LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Various
{
    /// <summary>
    /// Edits a colour matrix: cells are painted with the left (colour 1) or right (colour 2) mouse
    /// button; OK keeps the edited matrix.
    /// </summary>
    public class MatrixEditForm : LumosForm
    {
        private readonly MatrixControl matrixControl;
        private readonly LumosButton buttonOK;
        private readonly LumosButton buttonCancel;

        public MatrixEditForm()
        {
            // Blue and Red are the two paint colours of the control, set here in code.
            matrixControl = new MatrixControl { Dock = DockStyle.Fill, Color1 = Color.Blue, Color2 = Color.Red };
            buttonOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75 };
            buttonCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            // With RightToLeft flow the first button added, Cancel, sits at the far right and OK
            // to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            Controls.Add(matrixControl);
            Controls.Add(buttons);
            // Enter and Esc act as OK and Cancel through these two properties.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(606, 541);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = I18n.T._p("MatrixEditForm.Text", "Matrix");
            buttonOK.Text = I18n.T._p("MatrixEditForm.buttonOK.Text", "OK");
            buttonCancel.Text = I18n.T._p("MatrixEditForm.buttonCancel.Text", "Cancel");
        }

        /// <summary>The matrix edited (the form works on a copy).</summary>
        public Matrix EditMatrix
        {
            // Both accessors go straight to the control; the form holds no matrix of its own.
            get { return matrixControl.EditMatrix; }
            set { matrixControl.EditMatrix = value; }
        }
    }
}
