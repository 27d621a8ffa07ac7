// Stand-in for the kernel server (Lumos.exe): the commands the stage view calls on the kernel. lumosProgrammer
// (double-click on selected icons) makes the icons the session's selection, which the programmer works on;
// copyProgrammerValues copies one programmer's values of a device group to a group of another (or the same)
// programmer, property by property name; executeProcedure checks that every device and group named has the
// procedure and logs the run: the stand-in drives no hardware.
using System.Linq;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterLiveViews()
        {
            AddCommand("lumosProgrammer", true, Params("sessionName", typeof(string), "ids", typeof(string[])),
                (s, p) => Devices().Select(Arg<string>(p, 0), Arg<string[]>(p, 1)));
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
