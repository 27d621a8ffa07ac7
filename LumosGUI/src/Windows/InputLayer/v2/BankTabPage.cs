/*
 * Shows a bank as a tab whose underline colour tracks the bank's active state: green when active,
 * red otherwise. The constructor subscribes to the facade's ActiveChanged event and sets the
 * colour once, and the tab title reads and writes the bank's name through the facade.
 */
using Lumos.GUI.Facade.Input;
using LumosControls.Controls;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lumos.GUI.Windows.InputLayer.v2
{
    /// <summary>
    /// Tabpage, das mit einer Bank verknüpt ist. Das Tab ist nach Aktiv-Zustand farblich formatiert.
    /// </summary>
    internal class BankTabPage : LumosTabPage
    {
        public BankTabPage(IBankFacade facade)
        {
            if (facade == null) throw new ArgumentNullException("facade");

            BankFacade = facade;

            BankFacade.ActiveChanged += BankFacade_ActiveChanged;
            this.setUnderlineColor();
        }

        #region AbstractTabPage - Overrides

        void BankFacade_ActiveChanged(object sender, EventArgs e)
        {
            this.setUnderlineColor();
        }

        private void setUnderlineColor()
        {
            // The colour is set first, then the parent tab control is invalidated so it repaints
            // the underline. A page not yet placed in a LumosTabControl only stores the colour.
            this.UnderlignColor = BankFacade.Active ? Color.LawnGreen : Color.Red;

            (this.Parent as LumosTabControl)?.Invalidate();        //Neu zeichnen erzwingen.
        }

        /// <summary>
        /// Text is backed by the bank's name, so renaming the tab renames the bank itself.
        /// </summary>
        public override string Text
        {
            get
            {
                return BankFacade.Name;
            }
            set
            {
                if (BankFacade != null)
                    BankFacade.Name = value;
            }
        }

        public IBankFacade BankFacade { get; }

        #endregion AbstractTabPage - Overrides
    }
}
