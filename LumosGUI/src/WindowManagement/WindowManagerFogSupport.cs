/*
 * Polls every two seconds on a Windows Forms timer whether any enabled device in the connected GUI
 * session has a fog-machine property with global fog enabled. The last result is kept in a field
 * that IsAvailable returns. FogAvailableChanged fires only when a poll gives a result different
 * from the stored one. Polling runs only while Enabled is true, and Dispose releases the timer.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.GUISession;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Lumos.GUI.WindowManagement {
    internal class WindowManagerFogSupport : IDisposable {

        /// <summary>
        /// Starts false, so no event is raised until a poll first finds fog.
        /// </summary>
        private bool fogMachineAvailableBackup = false;

        private readonly Timer fogMachineTimer = new Timer();

        public WindowManagerFogSupport() {
            fogMachineTimer.Interval = 2000;
            fogMachineTimer.Tick += fogMachineTimer_Tick;
        }

        private void fogMachineTimer_Tick(object sender, EventArgs e) {
            // Stays false when not connected, so losing the connection reports fog as unavailable
            // and fires the event if it was available before.
            bool fogMachineAvailable = false;

            try {
                if (ConnectionManager.getInstance().Connected) {
                    ISessionFacade sessionFacade =
                        ConnectionManager.getInstance().GuiSession;
                    // The query is lazy and is evaluated by Any inside the try block, which stops
                    // at the first matching property.
                    IEnumerable<IDevicePropertyFacade> cpProperties = from device in sessionFacade.Devices
                                                                      where device.Enabled
                                                                      from property in device.GUIProperties
                                                                      where property.PropertyType == EPropertyType.FOGMACHINE
                                                                      where true.Equals(property.getParameter(DevicePropertyParameter.PARA_ENABLE_GLOBAL_FOG))
                                                                      select property;

                    fogMachineAvailable = cpProperties.Any();
                }
            } catch (NotConnectedException) {
                // A NotConnectedException leaves the stored state unchanged and raises no event;
                // the next tick tries again.
                return;
            }

            if (fogMachineAvailableBackup != fogMachineAvailable) {
                fogMachineAvailableBackup = fogMachineAvailable;

                // The Windows Forms timer ticks on the UI message loop, so handlers run on that
                // thread.
                if (FogAvailableChanged != null)
                    FogAvailableChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> FogAvailableChanged;

        public bool IsAvailable {
            get {
                return fogMachineAvailableBackup;
            }
        }

        public bool Enabled {
            get { return fogMachineTimer.Enabled; }
            set { fogMachineTimer.Enabled = value; }
        }

        public void Dispose() {
            fogMachineTimer.Dispose();
        }
    }
}
