/*
 * Opens a modal MatrixEditForm from a property grid to edit a Matrix value. Before that, it fits
 * the matrix to the row and column counts of the target's upper bound. The edited matrix is
 * returned only when the dialog ends with OK; otherwise the incoming value goes back unchanged.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using LumosLIB.GUI.Windows.PropertyGrid;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Themes;
using Lumos.GUI.Windows.Various;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    ///
    /// <summary>
    /// UIEditor to change matrix levels using a MatrixEditForm
    /// </summary>
    /// 
    public class MatrixEditor : AbstractUIEditor<IDevicePropertyFacade>
    {

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue (ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            Initialize (context);

            Matrix result;
            // A value that is not a Matrix, including null, starts the form from a fresh 4 by 4
            // matrix.
            if (value is Matrix)
                result = value as Matrix;
            else
                result = Matrix.FromBounds (4, 4);
            // ensure matrix size
            if (Target != null) {
                var maxMatrix = ((IPropertyGridElement)Target).UpperBound as Matrix;
                if (maxMatrix != null) {
                    // Example: a stored 4x4 matrix with an 8-row, 6-column upper bound is rebuilt
                    // through FromMatrix as 8 rows by 6 columns. Matching sizes keep the same
                    // object.
                    if (result.Columns != maxMatrix.Columns || result.Rows != maxMatrix.Rows)
                        result = Matrix.FromMatrix (maxMatrix.Rows, maxMatrix.Columns, result);
                }
            }
            IWindowsFormsEditorService edSvc = null;

            if (provider != null) {
                edSvc = provider.GetService (typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            if (edSvc != null) {
                var dlg = new MatrixEditForm ();
                dlg.EditMatrix = result;

                edSvc.ShowDialog (dlg);

                // On Cancel the original value is returned, not the resized result, so a resize
                // alone never changes the property.
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK) {
                    value = dlg.EditMatrix;
                }
                dlg.Dispose ();
                DropEditor ();
            }
            return value;
        }
    }
}
