/*
 * Part of the singleton WindowManager. It defines the setting keys and resource names for the dock
 * layout and the manager configuration, the shutdown sequence, and the managers this one depends
 * on. It also adds or updates a saved window layout by name, and holds small helper classes for
 * tracked windows, project file I/O and the recently-used file list.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Lumos.GUI.Actions;
using Lumos.GUI.AssemblyScan;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using Lumos.GUI.WindowManagement;
using Lumos.GUI.WindowManagement.PE;
using Lumos.GUI.Windows.ProjectExplorer;
using log4net;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI {
    public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager {

        #region Constants

        public static readonly string DESKLAMP_ID_SETTING = "WINDOW_MANAGER.DESKLAMP_ID";
        public static readonly string SHUTDOWN_SERVER_SETTING = "WINDOW_MANAGER.SHUTDOWN_SERVER";
		public static readonly string SAVE_PROJECT_SETTING = "WINDOW_MANAGER.SAVE_PROJECT";
        public static readonly string LOAD_LAST_LAYOUT_SETTING = "WINDOW_MANAGER.LOAD_LAST_LAYOUT";

        private static readonly LumosResourceMetadata DockDefaultFilename
            = new LumosResourceMetadata("DockPanel.config", ELumosResourceType.RESOURCE_INTERNAL);

        private static readonly LumosResourceMetadata ProjectDockPanelConfig
            = new LumosResourceMetadata("DockPanelConfig.xml", ELumosResourceType.RESOURCE_LOCAL);

        private static readonly LumosResourceMetadata WindowManagerConfig
            = new LumosResourceMetadata("WindowManagerConfig.xml", ELumosResourceType.RESOURCE_LOCAL);

        #endregion

        #region Singleton access and constructor

        /// <summary>
        /// Created eagerly by the static initializer the first time the class is used.
        /// </summary>
        private static readonly WindowManager _instance = new WindowManager();
        bool IManager.IsInitialized { get { return base.IsInitialized; } }

        #endregion

        /// <summary>
        /// Shutdown order: shut down the manager, then stop and dispose the desk-lamp and fog
        /// pollers and the status-bar timer so no tick runs during teardown. Next the configuration
        /// is saved, and finally each window is closed. Windows are told the connection is closing
        /// only while it is still up. An exception there is logged, and the window is still
        /// removed.
        /// </summary>
        void IManager.shutdown() {
            shutdownManager();
            _deskLampSupport.Enabled = false;
            _deskLampSupport.Dispose();
            _fogSupport.Enabled = false;
            _fogSupport.Dispose();
            _statusBarRefreshTimer.Dispose();

            saveWindowManagerConfig();

            ReadOnlyCollection<BaseWindow.BaseWindow> windows = GuiWindows;

            foreach (BaseWindow.BaseWindow window in windows) {
                // Checked for every window, so if the connection drops partway through, the
                // remaining windows are removed without being notified.
                if (ConnectionManager.getInstance().Connected) {
                    try {
                        window.connectionClosing();
                    } catch (Exception e) {
                        log.Error("Error in BaseWindow {0} when closing Connection due to Shutdown: {1}", e, window, e.Message);
                    }
                }
                RemoveWindow(window);
            }
        }

        ReadOnlyCollection<Type> IManager.ManagerDependencies {
            get {
                // A new list is built on every call, so callers get their own read-only copy.
                List<Type> types = new List<Type>();

                #region Dependencies
                types.Add(typeof(SettingsManager));
                types.Add(typeof(GUI.Themes.ThemeManager));
                types.Add(typeof(AssemblyManager));
                types.Add(typeof(ResourceManager));
                types.Add(typeof(ConnectionManager));
                types.Add(typeof(GUI.Windows.PEManager));
                types.Add(typeof(GuiActionManager));
                types.Add(typeof(GUI.Windows.LiveView.LiveViewManager));
                types.Add(typeof(GUI.Controls.PropertyGrid.UIEditor.UIEditorManager));
                types.Add(typeof(GUI.Windows.SceneList.SceneListWindowManager));
                #endregion

                return types.AsReadOnly();
            }
        }

        #region ProjectLayout

        /// <summary>
        /// Updates an existing layout in place or adds a new one under the branch root. If the name
        /// matches a node that is not a LayoutNode, the cast yields null and a second node with
        /// that name is added.
        /// </summary>
        private void AddUserDefinedLayout(string name, byte[] layout) {
            LayoutNode node = layoutBranch.FindRecursive(name) as LayoutNode;
            if (node == null)
            {
                WindowLayout wl = new WindowLayout(name, layout);
                layoutBranch.AddRecursive(layoutBranch.ID, new LayoutNode(wl));
            }
            else
                node.Layout.LayoutStream = layout;
        }

        #endregion

        #region Window handling

        private class WindowBag {
            public readonly BaseWindow.BaseWindow Window;
            /// <summary>
            /// Unknown until a dock state has been recorded for the window.
            /// </summary>
            public DockState LastDockState = DockState.Unknown;

            public WindowBag(BaseWindow.BaseWindow window) {
                Window = window;
            }
        }

        #endregion

        #region Project handling


        /// <summary>
        /// Carries one project read or write: a fixed file name plus a message and a byte count
        /// that can be updated while the operation runs.
        /// </summary>
        private class ProjectIOContext {
            public readonly string Filename;
            public string Message;
            public long BytesWritten = 0;

            public ProjectIOContext(string filename) {
                Filename = filename;
            }
        }

        private class RecentlyUsedFile {
            public readonly string Filename;

            public RecentlyUsedFile(string filename) {
                Filename = filename;
            }

            /// <summary>
            /// Zero-based; ToString shows it as Index + 1.
            /// </summary>
            public int Index { get; set; }

            public override string ToString() {
                // Long paths are shortened toward 60 characters by dropping leading folders after
                // the first part. Each part is counted with one separator. For Index 0 and the
                // 63-character path
                // C:\Users\Shared\Documents\Projects\LongProjectName\mainshow.lpr, the prefix is
                // "1 C:\" (5). The remaining parts need 61, so "...\" is added (9) and Users is
                // dropped. Without Shared the rest needs 48, which fits at 57. The result is "1
                // C:\...\Documents\Projects\LongProjectName\mainshow.lpr".
                if (Filename.Length > 60) {
                    string[] fileparts = Filename.Split(Path.DirectorySeparatorChar);
                    StringBuilder sb = new StringBuilder(70).Append(Index + 1).Append(" ");

                    sb.Append(fileparts[0]).Append(Path.DirectorySeparatorChar);

                    int i = 1;
                    while (i < fileparts.Length && sb.Length + Enumerable.Skip(fileparts, i).Sum(part => part.Length + 1) > 60) {
                        // The ellipsis is inserted only once, when the first folder is dropped.
                        if (i == 1) sb.Append("...").Append(Path.DirectorySeparatorChar);
                        i++;
                    }

                    if (i < fileparts.Length)
                        sb.Append(fileparts.Skip(i).Implode(Path.DirectorySeparatorChar));
                    else {
                        // Reached when even the last part alone does not fit: only its tail is
                        // kept, after "...", so that the whole string comes to about 60
                        // characters.
                        int c = 60 - sb.Length - 3;
                        string s = fileparts[i - 1];
                        s = s.Substring(s.Length - c);
                        sb.Append("...").Append(s);
                    }

                    return sb.ToString();
                }

                // Paths of 60 characters or fewer are shown whole, after the one-based number.
                return string.Format("{0} {1}", Index + 1, Filename);
            }
        }
        #endregion
    }
}
