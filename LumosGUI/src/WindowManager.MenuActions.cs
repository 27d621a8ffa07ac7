/*
 * Menu and toolbar handlers for the main window manager: desk lamp brightness, opening the info
 * screen and log files, and exporting logs with optional DDFs and images into a ZIP archive. They
 * also save PNG snapshots of open windows, supply the text, icon and visibility of the battery
 * indicator, and run the store workflow. Brightness changes all go to the shared _deskLampSupport.
 * StoreDestination_Action writes AddButtonDestination and the menu check marks, and Store_Action
 * later reads that value to decide where the programmer content goes. Both store paths and
 * StorePreset_Click ask showProgrammerFilter whether the filter dialog appears, based on the Shift
 * key.
 */
using ICSharpCode.SharpZipLib.Zip;

using log4net;
using log4net.Core;

using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.ExecutorPanel;

using Lumos.GUI.Windows.Info;
using Lumos.GUI.Windows.Programmer;
using Lumos.GUI.Windows.SceneList;
using Lumos.GUI.WindowManagement;

using LumosControls;
using LumosControls.Controls.ToolStrip;

using LumosLIB.GUI;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Project;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.SceneList;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Console = System.Console;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace Lumos.GUI
{
    public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager, IGuiManager
    {
        #region DeskLamp

        /// <summary>
        /// Acts only on a left-button click on the split button's main face, and only when its
        /// first dropdown item is the brightness track bar; other input returns without changing
        /// the lamp. Pressing drives the lamp to full brightness (255). Releasing sets it back to
        /// the slider's level, so holding the button gives a momentary full-brightness flash.
        /// </summary>
        private void DeskLamp_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            var button = sender as ToolStripSplitButton;
            if (button == null
                || button.DropDownButtonPressed
                || button.DropDownItems.Count <= 0
                || !(button.DropDownItems[0] is LumosToolStripTrackBar)
                || buttons != EMouseButtons.Left)
            {
                return;
            }

            if (down)
            {
                _deskLampSupport.Brightness = 255;
                return;
            }

            // On release the slider position is converted by LumosTools.RuleOfThree with 255 and
            // 0, then narrowed to a byte.
            var trackBar = (LumosToolStripTrackBar) button.DropDownItems[0];
            var brightness = (byte) LumosTools.RuleOfThree(
                trackBar.Value,
                255,
                0);
            _deskLampSupport.Brightness = brightness;
        }

        /// <summary>
        /// Handles press and release on the slider itself, so the lamp follows the slider while it
        /// is being dragged.
        /// </summary>
        private void DeskLampSlider_Change(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            var trackBar = sender as LumosToolStripTrackBar;

            if (down)
            {
                // The handler is removed before it is added, so repeated presses never stack a
                // second subscription and each value change sets the brightness once.
                trackBar.ValueChanged -= DeskLampTrackBar_ValueChanged;
                trackBar.ValueChanged += DeskLampTrackBar_ValueChanged;
            }
            else
            {
                // On release the live updates stop, and the final position is applied just below.
                trackBar.ValueChanged -= DeskLampTrackBar_ValueChanged;
            }

            Console.WriteLine("Slide: " + trackBar.Value);


            if (trackBar != null && buttons == EMouseButtons.Left)
            {
                var brightness = (byte) LumosTools.RuleOfThree(
                    trackBar.Value,
                    255,
                    0);
                _deskLampSupport.Brightness = brightness;
            }
        }

        /// <summary>
        /// Fires only while the slider is held, because DeskLampSlider_Change adds this handler on
        /// press and removes it on release; it uses the same conversion as the click handlers.
        /// </summary>
        private void DeskLampTrackBar_ValueChanged(object sender, EventArgs e)
        {
            var trackBar = sender as LumosToolStripTrackBar;

            var brightness = (byte) LumosTools.RuleOfThree(
                trackBar.Value,
                255,
                0);
            _deskLampSupport.Brightness = brightness;
        }

        #endregion

        #region Menu Action

        /// <summary>
        /// Uses the first MainForm among the open forms.
        /// </summary>
        private void ToggleFullscreen_Click()
        {
            MainForm mainform = Application
                .OpenForms
                .OfType<MainForm>()
                .FirstOrDefault();
            mainform.ToggleFullScreen();
        }

        /// <summary>
        /// Keeps a single info screen: it reuses an open one and brings it to the front, and
        /// creates one owned by the main window only when none exists.
        /// </summary>
        private void Info_Click()
        {
            InfoScreen info =
                Application.OpenForms.OfType<InfoScreen>()
                .FirstOrDefault();
            if (info == null)
            {
                info = new InfoScreen();
                info.Show(MainFormWindow);
            }
            else
                info.BringToFront();
        }

        private void ShowServer_Click()
        {
            ConnectionManager.getInstance().RemoteShowServer();
        }

        /// <summary>
        /// Picks one kernel log to open, in this order of preference: a file named exactly
        /// "Lumos.log", then any name containing "Lumos", then any containing "Kernel", then the
        /// first remaining file. If nothing is left after filtering, nothing happens.
        /// </summary>
        private void OpenKernelLog_Click()
        {
            List<LumosDataMetadata> files = ResourceManager.getInstance().allLogfiles(false, true).ToList();
            // The pattern is not anchored, so any file name with a dot followed by digits is
            // dropped, for example "Lumos.log.1".
            files.RemoveAll(c => Regex.IsMatch(Path.GetFileName(c.Name), @".*\.\d+")); // Remove backups (by file name: a folder may hold ".<digit>")
            files.RemoveAll(c => c.Name.Contains(LumosConstants.INSTALLER_LOG_FILE)); // Remove installer log
            LumosDataMetadata selectedFile = files.FirstOrDefault(c => Path.GetFileName(c.Name).EqualsIgnoreCase("Lumos.log"));
            if (selectedFile == null)
                selectedFile = files.FirstOrDefault(c => Path.GetFileName(c.Name).ContainsIgnoreCase("Lumos"));
            if (selectedFile == null)
                selectedFile = files.FirstOrDefault(c => Path.GetFileName(c.Name).ContainsIgnoreCase("Kernel"));
            if (selectedFile == null)
                selectedFile = files.FirstOrDefault();
            if (selectedFile != null)
            {
                // The log opens in whatever program the shell has linked to its extension (Mono's shell
                // start runs only executables, so there it goes through xdg-open).
                if (OSTools.IsRunningOnMono) Process.Start("xdg-open", "\"" + selectedFile.Name + "\""); else Process.Start(selectedFile.Name);
            }
        }

        /// <summary>
        /// Works the same way as OpenKernelLog_Click but for GUI logs, preferring "LumosGUI.log",
        /// then names containing "LumosGUI", then "GUI", then the first remaining file.
        /// </summary>
        private void OpenGUILog_Click()
        {
            List<LumosDataMetadata> files = ResourceManager.getInstance().allLogfiles(true, false).ToList();
            files.RemoveAll(c => Regex.IsMatch(Path.GetFileName(c.Name), @".*\.\d+")); // Remove backups (by file name: a folder may hold ".<digit>")
            files.RemoveAll(c => c.Name.Contains(LumosConstants.INSTALLER_LOG_FILE)); // Remove installer log

            LumosDataMetadata selectedFile = files.FirstOrDefault(c => Path.GetFileName(c.Name).EqualsIgnoreCase("LumosGUI.log"));
            if (selectedFile == null)
                selectedFile = files.FirstOrDefault(c => Path.GetFileName(c.Name).ContainsIgnoreCase("LumosGUI"));
            if (selectedFile == null)
                selectedFile = files.FirstOrDefault(c => Path.GetFileName(c.Name).ContainsIgnoreCase("GUI"));
            if (selectedFile == null)
                selectedFile = files.FirstOrDefault();
            if (selectedFile != null)
            {
                // Same platform split as the kernel log: under Mono it goes through xdg-open with
                // the path in quotes, elsewhere it is a direct shell start.
                if (OSTools.IsRunningOnMono) Process.Start("xdg-open", "\"" + selectedFile.Name + "\""); else Process.Start(selectedFile.Name);
            }
        }

        /// <summary>
        /// Dialogs must run on the UI thread, so a call from another thread re-enters itself
        /// through ControlTools.Invoke and returns. Any exception during the export is logged and
        /// reported in an error box instead of being passed on.
        /// </summary>
        private void ExportLogs_Click()
        {
            if (MainFormWindow.InvokeRequired) ControlTools.Invoke(MainFormWindow, ExportLogs_Click);
            else
            {
                try
                {
                    var date = DateTime.Now;
                    // The suggested name holds the current date and time without zero padding, so
                    // single-digit months, days, hours, minutes or seconds shorten it.
                    SaveFileDialog dialog = new SaveFileDialog
                    {
                        RestoreDirectory = true,
                        AddExtension = true,
                        DefaultExt = "zip",
                        Filter = "ZIP files (*.zip)|*.zip",
                        OverwritePrompt = true,
                        FileName = string.Format(CultureInfo.InvariantCulture, "DMXControl3Logs_{0}{1}{2}_{3}{4}{5}.zip",
                            date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second),
                    };
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // The DDF question is asked before the archive is created, so the answer
                        // is known when the optional DDF section runs.
                        var includeDDF = MessageBox.Show(MainFormWindow,
                            T._("Do you want to export all DDFs as well? This can help to find problems related to the loaded devices."),
                            T._("Attach DDFs?"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        var resources = ResourceManager.getInstance().allResources(EResourceDataType.LOG);
                        var count = 0;

                        // File.Create overwrites an existing file; the dialog has already asked
                        // the user to confirm that through OverwritePrompt.
                        using (ZipOutputStream zipper = new ZipOutputStream(File.Create(dialog.FileName)))
                        {
                            // Add version info comment
                            StringBuilder version = new StringBuilder().AppendLine("DMXControl 3 Logs.")
                                                                       .Append("Date Time: ").Append(date.ToShortDateString()).Append(", ").AppendLine(date.ToShortTimeString());
                            if (ProjectManager.getInstance().IsProjectLoaded)
                            {
                                ProjectMetadata project = ((IGUIProjectManager)ProjectManager.getInstance()).ProjectData;
                                if (project != null)
                                    version.Append("Project: ").AppendLine(project.ProjectName);
                            }
                            if (!ConnectionManager.getInstance().Connected)
                                version.AppendLine().AppendLine("NOT CONNECTED!!!");
                            version.AppendLine().AppendLine("---GUI Version:---").Append(GuiRunManager.getInstance().SystemInfo).AppendLine().AppendLine();
                            var sysInfo = ConnectionManager.getInstance().KernelSystemInfo;
                            if (sysInfo != null)
                            {
                                version.AppendLine("---Kernel Version:---").Append(sysInfo).AppendLine().AppendLine();
                            }
                            zipper.SetComment(version.ToString());
                            zipper.SetLevel(6); //Set Compression to default

                            // Add files
                            List<Tuple<string, byte[]>> dataBuffer = new List<Tuple<string, byte[]>>();
                            foreach (var resource in resources)
                            {
                                // Kernel logs are read from the all-users source and GUI logs from
                                // the GUI source; a log that loads as null is skipped and not
                                // counted.
                                var data = ResourceManager.getInstance().loadResource(EResourceDataType.LOG,
                                    resource.IsKernelFile ? EResourceSource.USER_ALLUSER : EResourceSource.GUI,
                                    resource.Name);

                                if (data == null)
                                    continue;

                                var fn = Path.GetFileName(resource.Name);
                                // Logs from different folders can share a file name. The first one
                                // keeps its plain name. A later one with the same bytes as any
                                // buffered copy is skipped. A later one with different content
                                // gets a prefix built from the number of earlier copies, so the
                                // second distinct "Lumos.log" becomes "Double_1_Lumos.log" and the
                                // third "Double_2_Lumos.log".
                                var preExisting = dataBuffer.FirstOrDefault(c => c.Item1 == fn);
                                if (preExisting == null)
                                {
                                    dataBuffer.Add(Tuple.Create(fn, data));
                                }
                                else
                                {
                                    if (dataBuffer.Where(c => c.Item1 == fn).Any(c => c.Item2.EqualsContent(data)))
                                        continue;

                                    var i = dataBuffer.Count(c => c.Item1 == fn);
                                    dataBuffer.Add(Tuple.Create(fn, data));
                                    fn = "Double_" + i + "_" + fn;
                                }

                                WriteToZipEntry(fn, data, zipper);
                                // Only log entries are counted, so the success message leaves out
                                // DDFs and images.
                                count++;
                            }

                            // Add DDFs
                            if (includeDDF == DialogResult.Yes)
                            {
                                // DDFs go under a "DDFs" folder and all image resources under
                                // "DDFs/Images". Here names are not de-duplicated and contents are
                                // not compared.
                                var ddfResources = ResourceManager.getInstance().allResources(EResourceDataType.DDF);
                                var imageResources = ResourceManager.getInstance().allResources(EResourceDataType.IMAGE);

                                foreach (var ddfResource in ddfResources)
                                {
                                    var data = ResourceManager.getInstance().loadResource(EResourceDataType.DDF, ddfResource.Name);
                                    string fn = Path.Combine("DDFs", Path.GetFileName(ddfResource.Name));

                                    WriteToZipEntry(fn, data, zipper);
                                }

                                foreach (var imageResource in imageResources)
                                {
                                    var data = ResourceManager.getInstance().loadResource(EResourceDataType.IMAGE, imageResource.Name);
                                    string fn = Path.Combine("DDFs", Path.Combine("Images", Path.GetFileName(imageResource.Name)));

                                    WriteToZipEntry(fn, data, zipper);
                                }
                            }

                            // Finish writes the ZIP central directory; without it the archive
                            // cannot be read.
                            zipper.Finish();
                            zipper.Close();
                        }

                        MessageBox.Show(T._("{0} log files have been saved successfully", count),
                            T._("Success"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information
                        );
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error when exporting log files: {0}", ex, ex.Message);
                    MessageBox.Show(T._("There was an error when trying to save the log files. Please send them manually."),
                        T._("Error"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
        }

        /// <summary>
        /// Writes one whole entry: the name is used as given, the timestamp is the current time,
        /// and the size is set from the buffer before the entry is opened. The caller owns the
        /// stream and must call Finish on it after the last entry.
        /// </summary>
        private void WriteToZipEntry(string fn, byte[] data, ZipOutputStream s)
        {
            var ze = new ZipEntry(fn);
            ze.DateTime = DateTime.Now;
            ze.Size = data.Length;
            s.PutNextEntry(ze);
            s.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Saves a PNG of every open window except the main form into the chosen folder. The file
        /// name comes from the window's type name, so several windows of one type need numbered
        /// suffixes.
        /// </summary>
        private void PrintScreenshots_Click()
        {
            var folder = new FolderBrowserDialog();
            if (folder.ShowDialog() == DialogResult.OK)
            {
                var usedNames = new HashSet<string>();
                var windowsOpen = new List<Form>();
                var windowsToClose = new List<Form>();
                // The open forms are copied into a list first, so the loop below does not walk the
                // live collection while windows are drawn.
                foreach (Form form in Application.OpenForms)
                {
                    windowsOpen.Add(form);
                }
                foreach (Form form in windowsOpen)
                {
                    if (form is MainForm)
                        continue;

                    // Spaces and angle brackets in type names are replaced with underscores so
                    // they can be used in file names.
                    var name = form.GetType().Name.Replace(' ', '_');
                    name = name.Replace('<', '_');
                    name = name.Replace('>', '_');
                    // Duplicate names get a suffix counted from 2: the first window of a type is
                    // "Foo", the second "Foo_2", the third "Foo_3".
                    int i = 1;
                    if (usedNames.Contains(name))
                    {
                        do
                        {
                            i++;
                        } while (usedNames.Contains(name + "_" + i));
                        name = name + "_" + i;
                    }

                    {
                        // Windows with zero width or height are skipped and do not take a name. A
                        // drawing or save failure is logged as a warning, and the loop goes on
                        // with the next window.
                        if (form.Width > 0 && form.Height > 0)
                        {
                            usedNames.Add(name);
                            name = Path.Combine(folder.SelectedPath, name) + ".png";
                            try
                            {
                                Bitmap bmp = new Bitmap(form.Width, form.Height);
                                form.DrawToBitmap(bmp, new Rectangle(0, 0, form.Width, form.Height));
                                bmp.Save(name, ImageFormat.Png);
                            }
                            catch (Exception ex)
                            {
                                log.Warn("Unable to Draw Window {0} to Filename {1}", form.Text, name, ex);
                            }
                        }
                        if (windowsToClose.Contains(form))
                        {
                            form.Hide();
                            form.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Status text for the battery indicator. On battery only the charge is shown, for example
        /// 0.456 gives "46%". On mains or unknown power it shows "Charging" with the percentage
        /// when the charging flag is set, and "AC power" otherwise.
        /// </summary>
        private string GetBatteryState_Text()
        {
            PowerStatus power = SystemInformation.PowerStatus;
            switch (power.PowerLineStatus)
            {
                case PowerLineStatus.Offline:
                    break;
                case PowerLineStatus.Unknown:
                case PowerLineStatus.Online:
                default:
                    if (power.BatteryChargeStatus != BatteryChargeStatus.Unknown
                        && power.BatteryChargeStatus.HasFlag(BatteryChargeStatus.Charging))
                    {
                        return T._("Charging {0}", string.Format(CultureInfo.InvariantCulture, "{0:0}%", power.BatteryLifePercent * 100));
                    }
                    return T._("AC power");
            }
            // BatteryLifePercent is a fraction from 0 to 1, so it is scaled by 100 and rounded to
            // a whole number by the "0" format.
            return string.Format(CultureInfo.InvariantCulture, "{0:0}%", power.BatteryLifePercent * 100);
        }

        /// <summary>
        /// The indicator is shown only when the power source and charge state are both known and a
        /// system battery is present.
        /// </summary>
        private bool GetBatteryState_Visible()
        {
            try
            {
                PowerStatus power = SystemInformation.PowerStatus;
                return power.PowerLineStatus != PowerLineStatus.Unknown
                        && power.BatteryChargeStatus != BatteryChargeStatus.Unknown
                        && !power.BatteryChargeStatus.HasFlag(BatteryChargeStatus.NoSystemBattery);
            }
            catch (NotImplementedException) // On some servers this method is not implemented
            {
                return false;
            }
        }

        /// <summary>
        /// Any state other than running on battery shows the plug icon. On battery, the charge
        /// picks the icon using strict thresholds: 0.8 gives green, exactly 0.67 or 0.5 gives
        /// "battery_green_67_16", 0.2 gives yellow, and 0.1 or less gives red.
        /// </summary>
        private string GetBatteryState_Icon()
        {
            PowerStatus power = SystemInformation.PowerStatus;
            switch (power.PowerLineStatus)
            {
                case PowerLineStatus.Offline:
                    break;
                case PowerLineStatus.Unknown:
                case PowerLineStatus.Online:
                default:
                    return "plug_16";
            }
            if (power.BatteryLifePercent > 0.67f)
                return "battery_green_16";
            else if (power.BatteryLifePercent > 0.33f)
                return "battery_green_67_16";
            else if (power.BatteryLifePercent > 0.1f)
                return "battery_yellow_33_16";
            else return "battery_red_10_16";
        }

        /// <summary>
        /// Store button handler, which needs a connection and acts only on a left-button release on
        /// the button face, not on its dropdown arrow. Each such click toggles StoreActive and
        /// raises OnStoreClicked. Only the click that turns it on stores anything, to the target
        /// saved by StoreDestination_Action in AddButtonDestination.
        /// </summary>
        private void Store_Action(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (!ConnectionManager.getInstance().Connected) return;

            var button = sender as LumosToolStripSplitButton;
            if (button != null && !button.DropDownButtonPressed && !down && buttons == EMouseButtons.Left)
            {
                _storeButton = button;

                if (!this.StoreActive)
                {
                    StoreActive = true;

                    ISceneListFacade sceneList;
                    ProgrammerFilterPredicate programmerFilter;
                    switch (AddButtonDestination)
                    {
                        // The default branch covers the open-cue-list target, a specific cue list,
                        // and any unknown or empty value.
                        case "ActAddToOpenCueList":
                        default:
                            if (!string.IsNullOrEmpty(AddButtonDestination) && AddButtonDestination.StartsWith("ActAddToCueList"))
                            {
                                // A specific cue list is written as "ActAddToCueList#<id>";
                                // without a '#' the id is null. ElementStored is called even when
                                // no scene list is found or the filter is cancelled.
                                var id2 = AddButtonDestination.Split('#').ElementAtOrDefault(1);
                                sceneList = ConnectionManager.getInstance().GuiSession.GetSceneListByID(id2);
                                if(sceneList != null &&  showProgrammerFilter(sceneList, out programmerFilter))
                                sceneList.addProgrammerScene(programmerFilter);
                                this.ElementStored();
                                break;
                            }

                            bool created = false;
                            // With no main scene list, one is created, looked up by its new id and
                            // opened, so the stored scene is visible.
                            sceneList = SceneListWindowManager.getInstance().GetMainSceneList();
                            if (sceneList == null)
                            {
                                string id = SceneListWindowManager.getInstance().CreateScenelist();
                                sceneList = ConnectionManager.getInstance().GuiSession.GetSceneListByID(id);
                                created = true;
                            }
                            if (sceneList != null)
                            {
                                if (created)
                                {
                                    SceneListWindowManager.getInstance().openSceneList(sceneList);
                                }

                                if (showProgrammerFilter(sceneList, out programmerFilter))
                                {
                                    sceneList.addProgrammerScene(programmerFilter);
                                }
                            }
                            this.ElementStored();
                            break;

                        // The executor target makes sure at least one executor page exists, then
                        // opens the executor view. This branch does not call ElementStored, so
                        // StoreActive stays set.
                        case "ActAddToExecutor":
                            if (ConnectionManager.getInstance().GuiSession.ExecutorPages.Count == 0)
                            {
                                GuiActionManager.getInstance().InvokeAliasClick("ActCreateExecutorPage",
                                    ProjectExplorerView.PE_TOOLSTRIP_CONTAINER_ID, ESearchMode.ENDS_WITH);
                            }
                            GuiActionManager.getInstance().InvokeAliasClick(typeof(ExecutorView).FullName,
                                MainForm.MAIN_MENU_CONTAINER_ID, ESearchMode.ENDS_WITH);
                            break;
                    }
                }
                else
                {
                    StoreActive = false;
                }

                OnStoreClicked(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the programmer contents as a preset through the kernel command
        /// "addProgrammerPreset", then opens the presets view. When the filter dialog is skipped,
        /// the filter passed on is null.
        /// </summary>
        private void StorePreset_Click()
        {
            ProgrammerFilterPredicate programmerFilter;
            if (ConnectionManager.getInstance().Connected && showProgrammerFilter(null, out programmerFilter))
            {
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ICommand command = session.getCommandInstance("Kernel", "addProgrammerPreset");
                    command.execute(session.Name, programmerFilter);
                    GuiActionManager.getInstance().InvokeAliasClick(typeof(Windows.Presets.PresetsView).FullName,
                        MainForm.MAIN_MENU_CONTAINER_ID);
                }
                catch (NotConnectedException)
                {
                }
            }

        }
        
        /// <summary>
        /// Runs the kernel command "updateOriginOfSceneInProgrammer" for this session with the
        /// arguments true and null; losing the connection is ignored as in StorePreset_Click.
        /// </summary>
        private void Update_Click()
        {
            if (!ConnectionManager.getInstance().Connected) return;

            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand command = session.getCommandInstance("Kernel", "updateOriginOfSceneInProgrammer");
                command.execute(session.Name, true, null);
            }
            catch (NotConnectedException)
            {
            }
        }

        /// <summary>
        /// Shift reverses the default. With no scene list, or one that has
        /// UPDATE_WITH_FIXTURE_ACTION, the filter dialog appears unless Shift is held. For other
        /// scene lists it appears only when Shift is held. When the dialog is skipped the method
        /// returns true with a null filter; otherwise it returns ShowFilter's result.
        /// </summary>
        private bool showProgrammerFilter(ISceneListFacade sl, out ProgrammerFilterPredicate p)
        {
            var modifierValid = sl == null || sl.Options.HasFlag(ESceneListOptions.UPDATE_WITH_FIXTURE_ACTION);
            bool showFilter;
            if (modifierValid)
                showFilter = (Control.ModifierKeys & Keys.Shift) != Keys.Shift;
            else
                showFilter = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;

            p = null;
            return !showFilter || ProgrammerFilter.ShowFilter(out p);
        }

        /// <summary>
        /// Records the chosen store target from the menu item's action ID and updates the check
        /// marks so that only the path to that item is checked.
        /// </summary>
        private void StoreDestination_Action(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (buttons == EMouseButtons.Left && !down)
            {
                AddButtonDestination = m.ActionID;
                var item = sender as LumosToolStripMenuItem;
                if (item != null)
                {
                    // Climbs to the topmost owner so that every check mark under it is cleared
                    // before the new choice is marked.
                    var rootItem = item.OwnerItem;
                    while (rootItem.OwnerItem != null)
                    {
                        rootItem = rootItem.OwnerItem;
                    }
                    DecheckAllItems(rootItem);
                    item.Checked = true;
                    rootItem = item.OwnerItem;

                    // Checks each menu-item ancestor of the chosen item; the loop stops at the
                    // topmost item, which is left unchecked and only has its name refreshed.
                    while (rootItem.OwnerItem != null)
                    {
                        if (rootItem is LumosToolStripMenuItem)
                            ((LumosToolStripMenuItem) rootItem).Checked = true;
                        rootItem = rootItem.OwnerItem;
                    }
                    GuiActionManager.getInstance().UpdateName(rootItem);
                }
            }
        }

        #endregion
    }
}
