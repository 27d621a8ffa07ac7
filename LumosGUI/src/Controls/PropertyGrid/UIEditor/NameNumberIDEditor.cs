/*
 * Fills a property-grid drop-down with kernel objects of the kind that a parameter's name asks
 * for, so the user can pick one by name, number or ID. EditValue normalises the wrapped
 * parameter's name and picks one of a fixed set of object sources, mostly from the GUI session on
 * the ConnectionManager singleton. It copies each object's name, ID and number into three parallel
 * string lists and hands them to a NameNumberIDEditorControl shown through the Windows Forms
 * editor service. While the drop-down is open, every change the control reports is written
 * straight to the owning property, and the control's final value is returned when it closes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using System.Linq;
using LumosControls.Controls;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using Lumos.GUI.Controls.PropertyGrid.UIEditor;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;
using org.symefen.lumos.Kernel.Timecode;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Master;
using org.symefen.lumos.Kernel.Electricity;
using Lumos.GUI.Exceptions;
using LumosLIB.Kernel;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// Drop-down editor for ParameterBase values; the grid instance must be an
    /// IPropertyToMethodWrapper around a ParameterBase, otherwise the value passes through
    /// untouched.
    /// </summary>
    public class NameNumberIDEditor : AbstractUIEditor<ParameterBase>
    {
        public NameNumberIDEditor() : base()
        {
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = null;
            // Base-class setup for this context runs first, before the instance is inspected.
            this.Initialize(context);
            IPropertyToMethodWrapper wrapper = context.Instance as IPropertyToMethodWrapper;
            if (wrapper != null)
            {
                ParameterBase param = wrapper.WrappedObject as ParameterBase;
                if (param != null)
                {
                    // These three lists are parallel: index i in each describes the same object,
                    // and every case appends to all three at once so their lengths always match.
                    List<string> values = new List<string>();
                    List<string> ids = new List<string>();
                    List<string> numbers = new List<string>();

                    // Case and spaces are stripped before matching, so a parameter named "Cue
                    // List" becomes "cuelist" and reaches the same branch as "scenelist". A name
                    // that matches no case leaves all three lists empty, and the control is still
                    // shown with empty arrays.
                    string name = param.Name.ToLowerInvariant().Replace(" ", "");
                    switch (name)
                    {
                        case "device":
                            foreach (IGUIDevice c in ConnectionManager.getInstance().GuiSession.DeviceManager.GUIDevices.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        // Each branch below orders its items by Name before copying them, except
                        // the scene/cue branch.
                        case "devicegroup":
                            foreach (IGUIDeviceGroup c in ConnectionManager.getInstance().GuiSession.DeviceManager.GUIDeviceGroups.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        case "executor":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.Executors.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.ExecutorNumber.ToString());
                            }
                            break;
                        case "executorpage":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.ExecutorPages.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.PageNumber.ToString());
                            }
                            break;
                        // Scenes are flattened across every scene list, so they come out in list
                        // order and then scene order, not sorted by name, and each uses GUINumber
                        // rather than Number.
                        case "scene":
                        case "cue":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.SceneLists.SelectMany(sl => sl.GUIScenes))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.GUINumber.ToString());
                            }
                            break;
                        case "scenelist":
                        case "cuelist":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.SceneLists.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        case "scenelistgroup":
                        case "cuelistgroup":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.SceneListGroups.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        // "groupmaster" lists the session's DeviceGroups, a different collection
                        // from the device manager's GUIDeviceGroups used by "devicegroup".
                        case "groupmaster":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.DeviceGroups.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        case "parametermaster":
                            // Parameter masters are fetched by executing a named kernel command;
                            // its result is cast straight to an array, so a result of any other
                            // type throws here.
                            IParameterMaster[] pm = (IParameterMaster[])ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "getParameterMasterIDCollection").execute();
                            foreach (var c in pm.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        case "speedmaster":
                            ISpeedMaster[] sm = (ISpeedMaster[])ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "getSpeedMasterIDCollection").execute();
                            foreach (var c in sm.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        case "bank":
                            // Banks come from the GUI input manager singleton, not from the
                            // connection's session.
                            foreach (var c in Lumos.GUI.Input.v2.InputManager.getInstance().RegisteredBanks.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        case "timecode":
                            foreach (var c in ConnectionManager.getInstance().GuiSession.Timecodes.OrderBy(c => c.Name))
                            {
                                values.Add(c.Name);
                                ids.Add(c.ID);
                                numbers.Add(c.Number.ToString());
                            }
                            break;
                        // Power sources are looked up only while connected. A
                        // NotConnectedException, or a result that is not an
                        // IEnumerable<PowerSource>, leaves sources null, and the list stays empty.
                        case "powersource":
                            IEnumerable<PowerSource> sources = null;
                            if (ConnectionManager.getInstance().Connected)
                            {
                                try
                                {
                                    Facade.GUISession.ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                                    ICommand powerSourceCommand = session.getLookupCommand("/Electricity/PowerSources");
                                    sources = powerSourceCommand.execute() as IEnumerable<PowerSource>;
                                }
                                catch (NotConnectedException)
                                { }
                            }
                            if (sources != null)
                                foreach (var c in sources.OrderBy(c => c.Name))
                                {
                                    values.Add(c.Name);
                                    ids.Add(c.ID);
                                    numbers.Add(c.Number.ToString());
                                }
                            break;
                    }

                    // Without an editor service, nothing is shown and the incoming value is
                    // returned unchanged.
                    if (provider != null)
                    {
                        editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                    }

                    if (editorService != null)
                    {
                        NameNumberIDEditorControl editorControl = new NameNumberIDEditorControl(editorService, values.ToArray(), ids.ToArray(), numbers.ToArray());
                        Themes.ThemeManager.SetThemeInAllControlsTools(editorControl, Theme);
                        // The control starts on the current value so the present selection is
                        // visible when the list opens.
                        editorControl.Value = value;
                        // Live changes are pushed to the property while the drop-down is open, not
                        // only when it closes.
                        editorControl.ValuesChanged += new EventHandler(SelectionControl_ValuesChanged);

                        // DropDownControl blocks until the drop-down closes, so the lines after it
                        // run only once the user is done.
                        editorService.DropDownControl(editorControl);
                        // The handler is detached before the final value is read, so later
                        // activity on the control cannot write to the property.
                        editorControl.ValuesChanged -= new EventHandler(SelectionControl_ValuesChanged);
                        this.DropEditor();
                        // The control's last value becomes the result; the control is disposed
                        // only after this read.
                        value = editorControl.Value;
                        editorControl.Dispose();
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Writes the control's current value to the property reached through the base editor's
        /// OwnerPropertyEnumerator, which is what makes the selection apply immediately.
        /// </summary>
        void SelectionControl_ValuesChanged(object sender, EventArgs e)
        {
            Editor.OwnerPropertyEnumerator.Property.Value.SetValue(((NameNumberIDEditorControl)sender).Value);
        }
    }
}
