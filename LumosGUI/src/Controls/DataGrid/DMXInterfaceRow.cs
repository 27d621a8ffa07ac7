/*
 * Builds one grid row per port of a DMX interface, filling its cells from the plugin manager's
 * current settings and writing user edits back through CellValueChanged. The constructor decides
 * for each port which cells are real and which are read-only dummies. Only the first row of an
 * interface gets the interface-wide enabled checkbox and the vendor, model and serial text. A port
 * that lacks output or input gets a dummy checkbox and a read-only address cell for that
 * direction. CellValueChanged dispatches on the column index, pushes the new value to the plugin
 * manager and, on failure, reverts the cell; recursiveChangeFlag keeps that revert from being
 * handled as a fresh edit.
 */
using System;
using System.Windows.Forms;
using DMXLIB;
using LumosControls.Theme;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Plugin;

namespace Lumos.GUI.Controls.DataGrid
{
    internal class DMXInterfaceRow : DataGridViewRow, IDataGridThemingSupport
    {
        /// <summary>
        /// Outcome returned by CellValueChanged. UNKNOWN covers a column no branch handles and a
        /// notification skipped during a revert; OPEN_SETTINGS passes on the plugin manager's
        /// request to show settings.
        /// </summary>
        public enum ECellChangeResult
        {
            UNKNOWN,
            OK,
            ERROR,
            OPEN_SETTINGS
        }

        public readonly DMXLIB.DMXInterfaceMetadata Metadata;

        /// <summary>
        /// True only for an interface's first row, which alone holds the interface-wide enabled
        /// checkbox and the identity text; later rows show a read-only dummy checkbox and blank
        /// vendor, model and serial.
        /// </summary>
        public readonly bool FirstIfRow;

        public readonly DMXLIB.DMXPortMetadata Port;

        public DMXInterfaceRow Parent { get; set; }

        public int InitialIndex { get; set; }

        private readonly DataGridViewLumosTextBoxCell vendorCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell modellCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell serialCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell portCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell dmxOutAddressCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridLumosCheckBoxCell dmxOutEnabledCell = new DataGridLumosCheckBoxCell();
        private readonly DataGridViewLumosTextBoxCell dmxInAddressCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridLumosCheckBoxCell dmxInEnabledCell = new DataGridLumosCheckBoxCell();
        private readonly DataGridLumosCheckBoxCell enabledCell = new DataGridLumosCheckBoxCell();
        private readonly DataGridViewDummyCheckBoxCell dmxOutEnabledDummyCell = new DataGridViewDummyCheckBoxCell();
        private readonly DataGridViewDummyCheckBoxCell dmxInEnabledDummyCell = new DataGridViewDummyCheckBoxCell();
        private readonly DataGridViewDummyCheckBoxCell enabledDummyCell = new DataGridViewDummyCheckBoxCell();

        private readonly DataGridViewLumosTextBoxCell commentCell = new DataGridViewLumosTextBoxCell();

        /// <summary>
        /// Column index whose next change notification is ignored; -1 means none. It is set just
        /// before CellValueChanged writes an old value back into a cell, and reset to -1 in the
        /// finally block.
        /// </summary>
        private int recursiveChangeFlag = -1;

        public DMXInterfaceRow(DMXLIB.DMXInterfaceMetadata meta, DMXLIB.DMXPortMetadata port, bool firstIfRow)
        {
            Metadata = meta;
            Port = port;
            FirstIfRow = firstIfRow;
            CellBackColor = EBackColor.NONE;

            // Cells are added in a fixed order that every row shares, so column positions line up:
            // enabled, vendor, model, serial, port, out address, out enabled, in address, in
            // enabled, comment.
            if (firstIfRow)
            {
                Cells.Add(enabledCell);
                enabledCell.Value = Lumos.GUI.Plugin.PluginManager.getInstance().GetEnabled(meta.InterfaceID);
            }
            else
            {
                Cells.Add(enabledDummyCell);
                enabledDummyCell.ReadOnly = true;
            }

            Cells.Add(vendorCell);
            Cells.Add(modellCell);
            Cells.Add(serialCell);
            Cells.Add(portCell);
            Cells.Add(dmxOutAddressCell);

            // For output-capable ports the enabled state and address are loaded; a null address is
            // shown as an empty string, which CellValueChanged later turns back into null.
            if (port.IsOutput)
            {
                Cells.Add(dmxOutEnabledCell);
                dmxOutEnabledCell.Value = Lumos.GUI.Plugin.PluginManager.getInstance().GetOutputState(meta.InterfaceID, port.Port);

                var addr = Lumos.GUI.Plugin.PluginManager.getInstance().GetDMXOutAddress(meta.InterfaceID, port.Port);
                if (addr == null)
                    dmxOutAddressCell.Value = string.Empty;
                else
                    dmxOutAddressCell.Value = addr.ToString();
            }
            else
            {
                // A non-output port still gets a checkbox cell in this column, a read-only dummy,
                // so the columns after it keep their positions; its address cell becomes read-only
                // too.
                Cells.Add(dmxOutEnabledDummyCell);
                dmxOutEnabledDummyCell.ReadOnly = true;
                dmxOutAddressCell.ReadOnly = true;
            }

            Cells.Add(dmxInAddressCell);

            if (port.IsInput)
            {
                Cells.Add(dmxInEnabledCell);
                dmxInEnabledCell.Value = Lumos.GUI.Plugin.PluginManager.getInstance().GetInputState(meta.InterfaceID, port.Port);

                var addr = Lumos.GUI.Plugin.PluginManager.getInstance().GetDMXInAddress(meta.InterfaceID, port.Port);
                if (addr == null)
                    dmxInAddressCell.Value = string.Empty;
                else
                    dmxInAddressCell.Value = addr.ToString();
            }
            else
            {
                Cells.Add(dmxInEnabledDummyCell);
                dmxInEnabledDummyCell.ReadOnly = true;
                dmxInAddressCell.ReadOnly = true;
            }

            if (firstIfRow)
            {
                vendorCell.Value = meta.Vendor;
                modellCell.Value = meta.Model;
                // Generic interfaces append the instance number, so serial "ABC" with instance 2
                // shows as "ABC Instance: 2".
                serialCell.Value = Metadata.GenericInterface ? meta.SerialNr + " Instance: " + meta.GenericInstanceNumber : meta.SerialNr;
            }

            portCell.Value = port.Port.ToString();

            Cells.Add(commentCell);
            commentCell.Value = Lumos.GUI.Plugin.PluginManager.getInstance().GetComment(meta.InterfaceID, port.Port);
        }


        /// <summary>
        /// Takes the column index of an edited cell, stores that cell's value through the plugin
        /// manager and returns the outcome for the caller to act on.
        /// </summary>
        public ECellChangeResult CellValueChanged(int colIndex)
        {
            // Checked before the try, so this early return does not run the finally block and the
            // flag stays set until the outer call that made the revert finishes.
            if (colIndex == recursiveChangeFlag)
                return ECellChangeResult.UNKNOWN;

            try
            {
                // Empty text clears the address by storing null; other text is parsed with
                // DMXAddress.FromStringSingle. Nothing here catches an exception from parsing, so
                // it propagates after the finally block resets the flag.
                if (colIndex == dmxInAddressCell.ColumnIndex)
                {
                    string addrString = LumosTools.ObjectToString(dmxInAddressCell.Value, LumosTools.EStringBehavior.DONT_DISPLAY_EMPTY);
                    DMXAddress? addr = null;
                    if (!String.IsNullOrEmpty(addrString))
                        addr = DMXAddress.FromStringSingle(addrString);

                    Lumos.GUI.Plugin.PluginManager.getInstance().SetDMXInAddress(Metadata.InterfaceID, Port.Port, addr);
                    return ECellChangeResult.OK;
                }
                if (colIndex == dmxOutAddressCell.ColumnIndex)
                {
                    string addrString = LumosTools.ObjectToString(dmxOutAddressCell.Value, LumosTools.EStringBehavior.DONT_DISPLAY_EMPTY);
                    DMXAddress? addr = null;
                    if (!String.IsNullOrEmpty(addrString))
                        addr = DMXAddress.FromStringSingle(addrString);

                    Lumos.GUI.Plugin.PluginManager.getInstance().SetDMXOutAddress(Metadata.InterfaceID, Port.Port, addr);
                    return ECellChangeResult.OK;
                }
                // On rows where this checkbox is not part of the row its ColumnIndex is -1, so
                // this branch only matches on the first row of an interface.
                if (colIndex == enabledCell.ColumnIndex)
                {
                    bool newState = (bool)enabledCell.Value;
                    var result = Lumos.GUI.Plugin.PluginManager.getInstance().SetEnabled(Metadata.InterfaceID, newState);
                    // When the change is rejected, the cell is reset to the state the plugin
                    // manager now reports, but only if it differs from what the user set, so the
                    // checkbox snaps back.
                    if (result == EEnableResult.ERROR || result == EEnableResult.OPEN_SETTINGS)
                    {
                        bool oldValue = Lumos.GUI.Plugin.PluginManager.getInstance().GetEnabled(Metadata.InterfaceID);
                        if (oldValue != newState)
                        {
                            // Marks this column so the notification caused by the next line
                            // returns UNKNOWN instead of calling SetEnabled again.
                            recursiveChangeFlag = colIndex;
                            enabledCell.Value = oldValue;
                        }

                        if(result == EEnableResult.OPEN_SETTINGS)
                                return ECellChangeResult.OPEN_SETTINGS;

                        return ECellChangeResult.ERROR;
                    }
                    else return ECellChangeResult.OK;
                }
                if (colIndex == dmxOutEnabledCell.ColumnIndex)
                {
                    bool newState = (bool)dmxOutEnabledCell.Value;

                    // A port that is input-capable but not duplex cannot run both directions, so
                    // turning output on first unchecks input. This write does not set
                    // recursiveChangeFlag, so any notification it raises runs through the input
                    // branch.
                    if (Port.IsInput && !Port.IsDuplex && newState)
                        dmxInEnabledCell.Value = false;

                    EEnableResult result = Lumos.GUI.Plugin.PluginManager.getInstance().SetOutputState(Metadata.InterfaceID, Port.Port, newState);
                    if (result == EEnableResult.ERROR || result == EEnableResult.OPEN_SETTINGS)
                    {
                        bool oldValue = Lumos.GUI.Plugin.PluginManager.getInstance().GetOutputState(Metadata.InterfaceID, Port.Port);
                        if (oldValue != newState)
                        {
                            recursiveChangeFlag = colIndex;
                            dmxOutEnabledCell.Value = oldValue;
                        }

                        if(result == EEnableResult.OPEN_SETTINGS)
                                return ECellChangeResult.OPEN_SETTINGS;

                        return ECellChangeResult.ERROR;
                    }
                    else return ECellChangeResult.OK;
                }
                if (colIndex == dmxInEnabledCell.ColumnIndex)
                {
                    bool newState = (bool)dmxInEnabledCell.Value;

                    // Mirror of the output branch: on a non-duplex port, enabling input first
                    // unchecks output in its cell.
                    if (Port.IsOutput && !Port.IsDuplex && newState)
                        dmxOutEnabledCell.Value = false;

                    EEnableResult result = Lumos.GUI.Plugin.PluginManager.getInstance().SetInputState(Metadata.InterfaceID, Port.Port, newState);
                    if (result == EEnableResult.ERROR || result == EEnableResult.OPEN_SETTINGS)
                    {
                        bool oldValue = Lumos.GUI.Plugin.PluginManager.getInstance().GetInputState(Metadata.InterfaceID, Port.Port);
                        if (oldValue != newState)
                        {
                            recursiveChangeFlag = colIndex;
                            dmxInEnabledCell.Value = oldValue;
                        }
                        if(result == EEnableResult.OPEN_SETTINGS)
                                return ECellChangeResult.OPEN_SETTINGS;
                        return ECellChangeResult.ERROR;
                    }
                    else return ECellChangeResult.OK;
                }
                // The comment is stored as the text ObjectToString produces with
                // DONT_DISPLAY_EMPTY.
                if (colIndex == commentCell.ColumnIndex)
                {
                    string commentString = LumosTools.ObjectToString(commentCell.Value, LumosTools.EStringBehavior.DONT_DISPLAY_EMPTY);
                    Lumos.GUI.Plugin.PluginManager.getInstance().SetComment(Metadata.InterfaceID, Port.Port, commentString);
                    return ECellChangeResult.OK;
                }
            }
            finally
            {
                recursiveChangeFlag = -1;
            }
            // Reached when the column matches no handled cell, such as the vendor or port columns.
            return ECellChangeResult.UNKNOWN;
        }

        #region IDataGridThemingSupport implementation

        /// <summary>
        /// Theme background for the row's cells; the constructor starts it at NONE.
        /// </summary>
        public LumosControls.Theme.EBackColor CellBackColor { get; set; }

        #endregion
    }
}
