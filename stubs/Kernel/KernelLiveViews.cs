// Stand-in for the kernel server (Lumos.exe): the commands the stage view calls on the kernel. lumosProgrammer
// (double-click on selected icons) logs the call and makes the icons the session's selection, which the programmer works on;
// copyProgrammerValues copies one programmer's values of a device group to a group of another (or the same)
// programmer, property by property name; executeProcedure checks that every device and group named has the
// procedure and logs the run: the stand-in drives no hardware. An effect or preset dropped on an icon: the
// ...ToGroup commands are the group commands of the effects and presets; the programmer keeps values by group, so a
// device is asked about through a temporary group of it alone and set through the session's selection of it, its
// properties matched to the group's by name.
using System.Collections.Generic;
using System.Linq;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.Scene.Preset;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterLiveViews()
        {
            AddCommand("lumosProgrammer", true, Params("sessionName", typeof(string), "ids", typeof(string[])), (s, p) =>
                {
                    server.Log("Session {0} opened the programmer of {1}", Arg<string>(p, 0), string.Join(", ", Arg<string[]>(p, 1)));
                    return Devices().Select(Arg<string>(p, 0), Arg<string[]>(p, 1));
                });
            AddCommand("copyProgrammerValues", true, Params("sourceProgrammer", typeof(string), "sourceGroupID", typeof(string),
                "targetProgrammer", typeof(string), "targetGroupID", typeof(string)), (s, p) =>
                {
                    IGUIDeviceGroup target = KernelProgrammer.Group(server, Arg<string>(p, 3));
                    var values = KernelProgrammer.Get(server, Arg<string>(p, 0)).Entries(null).Where(e => e.GroupID == Arg<string>(p, 1)).ToList();
                    foreach (ProgrammerEntry e in values)
                    {
                        e.GroupID = target.ID;
                        e.PropertyID = target.GUIProperties.Where(c => c.Name == e.PropertyName).Select(c => c.ID).FirstOrDefault();
                    }
                    KernelProgrammer.Get(server, Arg<string>(p, 2)).Put(values.Where(e => e.PropertyID != null));
                    return null;
                });
            AddCommand("executeProcedure", true, Params("groupIDs", typeof(string[]), "deviceIDs", typeof(string[]),
                "procedure", typeof(ProcedureMetadata), "source", typeof(string)), (s, p) =>
                {
                    KernelDeviceState devices = Devices();
                    ProcedureMetadata procedure = Arg<ProcedureMetadata>(p, 2);
                    var items = (Arg<string[]>(p, 0) ?? new string[0]).Select(id => (IGUIDeviceOrGroup)devices.Group(id))
                        .Concat((Arg<string[]>(p, 1) ?? new string[0]).Select(id => (IGUIDeviceOrGroup)devices.Device(id))).ToList();
                    if (procedure == null || items.Any(i => i == null || !i.Procedures.Any(c => c.Name == procedure.Name)))
                        throw new NotExistingException(procedure == null ? null : procedure.Name, "Not every device or group named has the procedure");
                    server.Log("Session {0} ran the procedure {1} on {2} (from {3})", s.Name, procedure.Name, string.Join(", ", items.Select(i => i.Name)), Arg<string>(p, 3));
                    return null;
                });
            AddCommand("canAttachToDevice", false, Params("attachable", typeof(AttachableMetadata), "deviceID", typeof(string)),
                (s, p) => new HashSet<string>(Device(Arg<string>(p, 1)).GUIProperties.Where(c => c.CurrentOutputValue is double).Select(c => c.ID)));
            AddCommand("canAttachPresetToDevice", false, Params("presetID", typeof(string), "deviceID", typeof(string), "type", typeof(EPresetType)), (s, p) =>
                {
                    KernelDevice device = Device(Arg<string>(p, 1));
                    KernelDeviceGroup alone = Devices().CreateGroup(true);
                    alone.Members.Add(device);
                    var names = new HashSet<string>(Presets().Applied(Arg<string>(p, 0), alone, Arg<EPresetType>(p, 2)).Select(e => e.PropertyName));
                    alone.Dispose();
                    return new HashSet<string>(device.GUIProperties.Where(c => names.Contains(c.Name)).Select(c => c.ID));
                });
            CommandParameterList attach = Params("sessionName", typeof(string), "ID", typeof(string), "propertyID", typeof(string), "attachable", typeof(AttachableMetadata));
            CommandParameterList preset = Params("sessionName", typeof(string), "presetID", typeof(string), "ID", typeof(string), "type", typeof(EPresetType));
            CommandParameterList entry = Params("sessionName", typeof(string), "presetID", typeof(string), "ID", typeof(string), "propertyID", typeof(string), "type", typeof(EPresetType));
            AddCommand("setProgrammerAttachableToGroup", false, attach, (s, p) => areaCommands["setProgrammerAttachable"](s).execute(p));
            AddCommand("invokePresetOnGroup", true, preset, (s, p) => areaCommands["invokePreset"](s).execute(p));
            AddCommand("invokePresetEntryOnGroup", true, entry, (s, p) => areaCommands["invokePresetEntry"](s).execute(p));
            AddCommand("setProgrammerAttachableToDevice", false, attach, (s, p) => OnDevice(s, "setProgrammerAttachable", p, 1, 2));
            AddCommand("invokePresetOnDevice", true, preset, (s, p) => OnDevice(s, "invokePreset", p, 2, -1));
            AddCommand("invokePresetEntryOnDevice", true, entry, (s, p) => OnDevice(s, "invokePresetEntry", p, 2, 3));
        }

        private KernelDevice Device(string id)
        {
            KernelDevice device = Devices().Device(id);
            if (device == null)
                throw new NotExistingException(id, "The device " + id + " does not exist");
            return device;
        }

        /// <summary>Runs the group command on the session's selection of the device p[id] alone (its property p[property] by name).</summary>
        private object OnDevice(KernelSession s, string command, object[] p, int id, int property)
        {
            KernelDevice device = Device(Arg<string>(p, id));
            string name = property < 0 ? null : device.GUIProperties.Where(c => c.ID == Arg<string>(p, property)).Select(c => c.Name).FirstOrDefault();
            IGUIDeviceGroup selection = Devices().Group(Devices().Select(s.Name, new[] { device.ID }));
            p = (object[])p.Clone();
            p[id] = selection.ID;
            if (property >= 0)
                p[property] = selection.GUIProperties.Where(c => c.Name == name).Select(c => c.ID).FirstOrDefault();
            return areaCommands[command](s).execute(p);
        }

        private KernelDeviceState Devices()
        {
            KernelDeviceState devices = KernelDeviceState.Of(server);
            if (devices == null)
                throw new NotExistingException(null, "No project is loaded");
            return devices;
        }
    }
}
