/*
 * Combo box editing control for grid cells that draws its closed box and its drop-down items with
 * the selected theme's colors.
 */
using System.Windows.Forms;

using LumosControls.Controls;

using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.DataGrid
{
    class DataGridLumosComboBox : DataGridViewComboBoxEditingControl
    {
        
        public DataGridLumosComboBox()
            : base()
        {
            // Theme colors are applied here only when the theme manager is already initialized;
            // the paint methods read the theme again on every repaint.
            if (ThemeManager.getInstance().IsInitialized)
            {
                AbstractGUITheme Theme = ThemeManager.getInstance().SelectedTheme;
                BackColor = Theme.ComboBoxBackColor;
                ForeColor = Theme.ForeColor;
            }
            // UserPaint routes drawing of the closed box to OnPaint, OwnerDrawFixed routes each
            // list item to OnDrawItem, and DropDownList allows choosing items only, no typed text.
            SetStyle(ControlStyles.UserPaint, true);
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var Theme = ThemeManager.getInstance().SelectedTheme;
            BackColor = Theme.ComboBoxBackColor;
            ForeColor = Theme.ForeColor;

            // Draws over the whole client area; the graphics clip limits a partial repaint.
            LumosControls.Controls.LumosComboBox.Draw(e.Graphics, this.Text, this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width, this.ClientRectangle.Height, Theme.ComboBoxBorderColor, Theme.ComboBoxArrowColor, Theme.ComboBoxBackColor, Theme.ForeColor, Theme.ComboBoxButtonBackColor, Theme.ComboBoxHighlightColor, Font);
        }


        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var Theme = ThemeManager.getInstance().SelectedTheme;
            BackColor = Theme.ComboBoxBackColor;
            ForeColor = Theme.ForeColor;

            LumosControls.Controls.LumosComboBox._DrawItem(this, e, Theme.ComboBoxHighlightColor, BackColor, ForeColor);
        }
    }
}
