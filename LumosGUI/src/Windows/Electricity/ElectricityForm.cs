using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Windows.Electricity.PE;
using LumosControls.Controls;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Electricity;

namespace Lumos.GUI.Windows.Electricity
{
    /// <summary>
    /// Monitors the power sources of the project: for each (sub-sources indented) its amps, its
    /// possible watts, the watts of the devices connected to it and the load in percent; an
    /// overloaded source is shown in red.
    /// </summary>
    public class ElectricityForm : ToolWindow
    {
        private readonly ListView lvSources;
        private readonly LumosButton bRefresh;

        public ElectricityForm()
        {
            lvSources = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            lvSources.Columns.Add(T._("Power Source"), 200);
            lvSources.Columns.Add(T._("Amps"), 60, HorizontalAlignment.Right);
            lvSources.Columns.Add(T._("Watts"), 80, HorizontalAlignment.Right);
            lvSources.Columns.Add(T._("Connected Watts"), 110, HorizontalAlignment.Right);
            lvSources.Columns.Add(T._("Load"), 60, HorizontalAlignment.Right);
            bRefresh = new LumosButton { Dock = DockStyle.Bottom, Height = 28, Text = T._("Refresh") };
            bRefresh.Click += (s, e) => RefreshList();
            Controls.Add(lvSources);
            Controls.Add(bRefresh);
            ClientSize = new Size(540, 300);

            Text = TabText = T._("Electricity");
            MainFormMenu = MenuType.Windows;
            MenuIconKey = KnownIcons.ELECTRICITY;
        }

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            RefreshListInvoked();
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            RefreshListInvoked();
        }

        public override void loadProject()
        {
            base.loadProject();
            RefreshListInvoked();
        }

        public override void closeProject()
        {
            base.closeProject();
            RefreshListInvoked();
        }

        protected override void OnVisibleChangedHook()
        {
            base.OnVisibleChangedHook();
            if (Visible)
                RefreshList();
        }

        private void RefreshListInvoked()
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(RefreshList));
            else
                RefreshList();
        }

        /// <summary>Reads the power sources from the kernel and shows them.</summary>
        private void RefreshList()
        {
            lvSources.BeginUpdate();
            lvSources.Items.Clear();
            try
            {
                if (ConnectionManager.getInstance().Connected)
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    var sources = session.getLookupCommand("/Electricity/PowerSources").execute() as IEnumerable<PowerSource>;
                    foreach (PowerSource ps in sources.NullToEmpty().Where(c => c.Parent == null).OrderBy(c => c.Number).ThenBy(c => c.Name))
                        AddSource(session, ps, 0);
                }
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception ex)
            {
                log.Warn("Unable to read the power sources: {0}", ex.Message);
            }
            finally
            {
                lvSources.EndUpdate();
            }
        }

        private void AddSource(ISessionFacade session, PowerSource ps, int depth)
        {
            double connected = ElectricityBranch.AllDevicesInPowerSource(ps)
                .Select(session.GetDeviceByID)
                .NotNull()
                .Sum(d => ((d.getParameter(ElectricalParameter.PARA_STATIC_WATTAGE) as double?) ?? 0d)
                          + ((d.getParameter(ElectricalParameter.PARA_DIMMER_WATTAGE) as double?) ?? 0d));
            double load = ps.PossibleWatts > 0 ? connected * 100 / ps.PossibleWatts : 0;
            var item = new ListViewItem(new[]
            {
                new string(' ', depth * 4) + ps,
                ps.PossibleAmps.ToString(),
                ps.PossibleWatts.ToString("0"),
                connected.ToString("0.##"),
                ps.PossibleWatts > 0 ? load.ToString("0") + " %" : string.Empty
            }) { Tag = ps };
            if (load > 100)
                item.ForeColor = Color.Red;
            lvSources.Items.Add(item);
            foreach (PowerSource sub in ps.SubSources)
                AddSource(session, sub, depth + 1);
        }
    }
}
