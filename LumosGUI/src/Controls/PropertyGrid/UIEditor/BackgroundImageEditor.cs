/*
 * Specialises IconEditor to pick image resources and turns the chosen picture string into a
 * BackgroundImage by explicit conversion.
 */
namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    class BackgroundImageEditor : IconEditor
    {
        public BackgroundImageEditor() : base(org.symefen.lumos.Kernel.Resource.EResourceDataType.IMAGE) { }

        protected override object CreateObjectFromPictureString(string val)
        {
            return (LumosLIB.GUI.Windows.PropertyGrid.BackgroundImage)val;
        }
    }
}
