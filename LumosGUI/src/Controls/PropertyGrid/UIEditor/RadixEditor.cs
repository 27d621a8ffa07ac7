using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Windows.Various;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.PropertyType;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// The UI Editor for in the <see cref="SmartPropertyGrid"/> Different
    /// as normal <see cref="UITypeEditor"/> this implementation returns the editInterface and value as one and
    /// the drop down is made with none Generic controls
    /// </summary>
    public class RadixEditor : AbstractUIEditor<IDevicePropertyFacade>
    {
        #region EditorHandling

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Opens a modal ring-segment editor. If there is no value, the default is built from rings
        /// 1 and 6.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            Initialize(context);
            Radix radix = value is Radix ? (Radix)value : Radix.FromRings(1, 6);

            if (Target != null)
            {
                Radix upperBound = Target.UpperBound as Radix; // use upperbound because this is typical the value with the highest rings amount
                if (upperBound != null)
                {
                    // The value is only rebuilt when its ring segments differ in content from the
                    // upper bound, so a matching layout is kept as is.
                    if (!radix.RingSegments.EqualsContent(upperBound.RingSegments))
                        radix = radix.ToNewRingSegments(upperBound.RingSegments);
                }
            }

            // Look for an editor service.
            IWindowsFormsEditorService service = null;
            if (provider != null)
            {
                service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            if (service != null)
            {
                using (RadixEditForm editForm = new RadixEditForm())
                {
                    editForm.EditRadix = radix;
                    service.ShowDialog(editForm);
                    if (editForm.DialogResult == DialogResult.OK)
                    {
                        value = editForm.EditRadix;
                    }
                }
                // Called on both OK and cancel, so the inline editor is released either way.
                DropEditor();
            }
            return value;
        }

        #endregion
    }
}
