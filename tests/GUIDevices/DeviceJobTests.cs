/*
 * Runs the Project Explorer's device, group, patching, power-source and gobo-affinity jobs through
 * DeviceDriver, which works the GUI's own handlers and dialogs. Each fact then checks the result
 * twice: in what the GUI shows, and in the kernel's own objects. One Host per class owns a single
 * GUI and kernel run that all facts share. The constructor runs before every fact: it closes
 * dialogs a failed fact left open, clears the collected handler errors and starts a new, empty
 * project. Many GUI updates arrive late, so results are polled with Wait rather than read once.
 */
using System;
using System.Linq;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIDevices
{
    /// <summary>The device, patching and group jobs, each done through the GUI's own handlers against the kernel stand-in.</summary>
    [Collection("KernelStandIn")]
    public partial class DeviceJobTests : IClassFixture<DeviceJobTests.Host>
    {
        /// <summary>
        /// xUnit makes one Host for the whole class and disposes it after the last fact, so every
        /// fact reuses the same GUI and kernel run.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public void Dispose() { Run.Dispose(); }
        }

        private const string DEVICES = DeviceDriver.DEVICES;
        private const string GROUPS = DeviceDriver.GROUPS;

        /// <summary>
        /// Shared with every other fact through the fixture, so any state a fact leaves behind has
        /// to be cleared in the constructor.
        /// </summary>
        private readonly GuiWithKernel run;
        private readonly DeviceDriver d;
        private GuiDriver Gui => run.Gui;

        public DeviceJobTests(Host host)
        {
            run = host.Run;
            d = run.Driver<DeviceDriver>();
            // Must come before NewProject: a modal dialog left open would block the GUI. It also
            // empties DeviceDriver.Errors, so HandlerErrors only holds what this fact causes.
            d.CloseDialogs();
            NewProject();
        }

        private void NewProject()
        {
            Assert.True(Gui.NewProject());
            // The explorer empties its branches after the new project exists, so the fact waits
            // until both Devices and Device Groups have no nodes.
            Wait(() => d.Nodes(DEVICES).Length + d.Nodes(GROUPS).Length, n => n == 0);
        }

        /// <summary>
        /// Polls f up to 300 times, sleeping 100 ms between tries, so about 30 s at most. It
        /// returns the last value even when done never held, so the caller's assert fails with the
        /// real value instead of a timeout.
        /// </summary>
        private static T Wait<T>(Func<T> f, Func<T, bool> done)
        {
            T t = f();
            for (int i = 0; i < 300 && !done(t); i++)
            {
                Thread.Sleep(100);
                t = f();
            }
            return t;
        }

        /// <summary>
        /// Nodes gives "ID=name" strings; this keeps the part before the first '=', e.g. "g1#d2=Dim
        /// (2)" gives "g1#d2".
        /// </summary>
        private static string[] Ids(string[] nodes) => nodes.Select(n => n.Split('=')[0]).ToArray();

        [Fact]
        public void AddDevicesFromTheLibraryWithAddressesAndAGroup()
        {
            // Press returns without waiting, so Idle lets the GUI open the dialog and run the
            // handler before its errors are read.
            d.Press("ActDeviceManager", DEVICES);
            Gui.Idle();
            Assert.Equal("", d.HandlerErrors);
            Assert.Contains(d.DeviceTree(), p => p == "All\\Generic\\Moving Head\\8 Channel");
            // Model "Moving Head" is the 8 Channel DDF found in the All tree. typeCount types "2"
            // into the up-down's edit box instead of setting Value, and autoGroup asks the dialog
            // for a group of the new devices.
            string[] created = d.AddInDialog("Moving Head", 2, "Spot", "1.505", true, typeCount: true);
            d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();

            string[] nodes = Wait(() => d.Nodes(DEVICES), n => n.Length == 2);
            Assert.Equal(new[] { "Spot (1)", "Spot (2)" }, nodes.Select(n => n.Split('=')[1]).OrderBy(n => n));
            string[] devices = Ids(nodes);
            Assert.Equal(devices.OrderBy(c => c), d.KernelDeviceIDs.OrderBy(c => c));
            // 8 channels each from 505 on: the first ends on the universe's last channel, the second goes to the next universe.
            Assert.Equal(new[] { "505", "513" }, devices.Select(d.DeviceAddress).OrderBy(a => a));
            // The new group holds both.
            string group = Ids(Wait(() => d.Nodes(GROUPS), n => n.Length == 1)).Single();
            // AddInDialog returns the IDs of everything the dialog made, so the new group's ID
            // must be among them.
            Assert.Contains(group, created);
            Assert.Equal(devices.OrderBy(c => c), d.KernelGroupMembers(group).OrderBy(c => c));
            // Renamed, each new device's tree label follows (the names set while adding came before their tree nodes).
            d.Rename(DEVICES, devices[0], "Left");
            d.Rename(DEVICES, devices[1], "Right");
            // The texts are sorted before comparing, because the tree's order is not fixed by the
            // rename order.
            Assert.Equal(new[] { "Left", "Right" }, Wait(() => d.TreeTexts(DEVICES).OrderBy(t => t).ToArray(), t => t.SequenceEqual(new[] { "Left", "Right" })));
        }
    
        [Fact]
        public void DdfsFoundInTheOnlineLibraryAreDownloadedIntoTheTree()
        {
            // The library runs on a free loopback address and is disposed at the end of the using
            // block, after the dialog is closed.
            using (var library = new DDFServer.LibraryServer(DDFServer.LibraryServer.FreeLoopbackUrl()))
            {
                library.AddUser("demo", "secret");
                library.Start();
                const string xml = "<DeviceDefinition Vendor=\"Acme\" Model=\"Wash\" Mode=\"1 Channel\" Type=\"Dimmer\" Channels=\"1\"><Property Name=\"Dimmer\" Type=\"INTENSITY\" Channel=\"1\" /></DeviceDefinition>";
                var client = new global::DDFAPIClient.DDFClient(library.BaseUrl, new global::DDFAPIClient.jsonModels.LoginInfo("demo", "secret", global::DDFAPIClient.jsonModels.AccountType.SYMEFENForum));
                // Puts a one-channel Acme Wash definition into the library, so the dialog's search
                // for "acme" finds exactly one DDF.
                client.CreateObject(new global::DDFAPIClient.jsonModels.DDF(new global::DDFAPIClient.jsonModels.Device("Wash", new global::DDFAPIClient.jsonModels.Vendor("Acme")), 3, xml, "acme_wash.xml", mode: "1ch"));
                // The variable is process-wide, so it is set only for this fact and cleared in the
                // finally block even when an assert fails.
                Environment.SetEnvironmentVariable("LUMOS_DDF_LIB_BASE_URL", library.BaseUrl);
                try
                {
                    d.Press("ActDeviceManager", DEVICES);
                    // Checks that the All tree holds no Acme entry before the download, so the
                    // later match can only come from the library.
                    Assert.DoesNotContain(d.DeviceTree(), p => p.StartsWith("All\\Acme"));
                    Assert.Equal("1 DDFs downloaded, 0 already present", d.DownloadFromLibrary("acme"));
                    // the dialog reads the definitions again once the library's window has closed
                    Assert.Contains("All\\Acme\\Wash\\1 Channel", Wait(() => d.DeviceTree(), t => t.Contains("All\\Acme\\Wash\\1 Channel")));
                    d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("LUMOS_DDF_LIB_BASE_URL", null);
                }
            }
        }

        [Fact]
        public void FavouriteDdfsAreShownUnderFavoriteAndKept()
        {
            // Each call opens a new Add Device dialog and leaves it open, so every call is
            // followed by CloseDialog.
            Func<bool> favourite = () => { d.Press("ActDeviceManager", DEVICES); return d.DeviceTree().Any(p => p.StartsWith("Favorite\\Generic\\Moving Head")); };
            d.Press("ActDeviceManager", DEVICES);
            // True means the Add to Favorites entry was enabled and clicked.
            Assert.True(d.Favourite("Moving Head", true));
            // a favourite can only be removed
            Assert.False(d.Favourite("Moving Head", true));
            Assert.Contains(d.DeviceTree(), p => p.StartsWith("Favorite\\Generic\\Moving Head"));
            d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();
            // A new dialog instance still lists the favourite, so it is kept beyond the dialog
            // that set it.
            Assert.True(favourite());
            Assert.True(d.Favourite("Moving Head", false));
            d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();
            Assert.False(favourite());
            // Closes the dialog the last call of favourite left open.
            d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();
        }

        /// <summary>Adds devices through the Add Device dialog of the Devices branch; their IDs.</summary>
        private string[] AddDevices(string model, int count, string name, string start = "1", bool group = false)
        {
            // The IDs from before are taken first, so the new devices can be found by difference
            // whatever the branch held already.
            string[] before = Ids(d.Nodes(DEVICES));
            d.Press("ActDeviceManager", DEVICES);
            d.AddInDialog(model, count, name, start, group);
            d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();
            // Waits until exactly count new IDs appear. They come in the branch's order, not the
            // order they were added.
            return Wait(() => Ids(d.Nodes(DEVICES)).Except(before).ToArray(), n => n.Length == count);
        }

        /// <summary>A new empty group through the Device Groups branch's menu; its ID.</summary>
        private string CreateGroup()
        {
            string[] before = Ids(d.Nodes(GROUPS));
            d.Press("ActCreateDeviceGroup", GROUPS);
            // Single throws if more than one new group appeared, so a second group made by mistake
            // fails the fact.
            return Wait(() => Ids(d.Nodes(GROUPS)).Except(before).ToArray(), n => n.Length > 0).Single();
        }

        /// <summary>
        /// Polled while the save may still be writing the archive. Any failure counts as false and
        /// Wait tries again: a missing or locked file, or a missing Project.xml entry (GetEntry
        /// then gives null and Open throws).
        /// </summary>
        private static bool ZipHoldsDevices(string zip)
        {
            try
            {
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                using (var reader = new System.IO.StreamReader(archive.GetEntry("Project.xml").Open()))
                    return reader.ReadToEnd().Contains("<Device ");
            }
            catch (Exception) { return false; }
        }

        [Fact]
        public void DevicesAddedUnderAUsedNameAreNumberedOn()
        {
            AddDevices("Dimmer", 1, "Par");
            AddDevices("Dimmer", 3, "Par", "10");
            // The first dialog gives "Par (1)". The second finds the name in use and carries the
            // numbering on to (2)–(4), instead of starting again at 1.
            Assert.Equal(new[] { "Par (1)", "Par (2)", "Par (3)", "Par (4)" }, d.DeviceNames.OrderBy(n => n));
        }

        [Fact]
        public void DevicesAreAddedPastTheFirstUniverse()
        {
            // "2.5" is universe 2, channel 5, so 512 + 5 = 517. Each RGB Par takes 4 channels, so
            // the next two start at 521 and 525.
            string[] dev = AddDevices("RGB Par", 3, "Par", "2.5");
            Assert.Equal(new[] { "517", "521", "525" }, dev.Select(d.DeviceAddress).OrderBy(a => a));
        }

        [Fact]
        public void CreateEmptyGroupFromTheGroupBranch()
        {
            string group = CreateGroup();
            Assert.Empty(d.KernelGroupMembers(group));
            Assert.Empty(d.Nodes(GROUPS, group));
            // Exactly one node, with the default name the branch's action gives.
            Assert.Equal(new[] { group + "=Device Group 1" }, d.Nodes(GROUPS));
        }

        [Fact]
        public void CreateGroupFromTheSelectedDevices()
        {
            string[] dimmers = AddDevices("Dimmer", 3, "Dim");
            // Selects the first and third dimmer only, so the group must hold exactly those two
            // and not the middle one.
            bool selected = d.Select(DEVICES, dimmers[0], dimmers[2]);
            Assert.Equal("", d.HandlerErrors);
            Assert.True(selected);
            // Act runs on the GUI thread without waiting; Idle lets the action finish before its
            // errors and the new group are read.
            d.Act("ActCreateGroupFromSelection");
            Gui.Idle();
            Assert.Equal("", d.HandlerErrors);
            string group = Ids(Wait(() => d.Nodes(GROUPS), n => n.Length == 1)).Single();
            Assert.Equal(new[] { dimmers[0], dimmers[2] }.OrderBy(c => c), d.KernelGroupMembers(group).OrderBy(c => c));
        }

        [Fact]
        public void AddMoveAndRemoveGroupMembers()
        {
            string[] dev = AddDevices("Dimmer", 3, "Dim");
            string group = CreateGroup();
            Assert.True(d.Drop(DEVICES, dev, GROUPS, group));
            // The kernel keeps the members in the order they were dropped.
            Assert.Equal(dev, d.KernelGroupMembers(group));
            // A device shown in a group is a node with the ID "<group>#<device>".
            Assert.Equal(dev.Select(c => group + "#" + c), Ids(Wait(() => d.Nodes(GROUPS, group), n => n.Length == 3)));
            // A device in the group is not taken twice.
            Assert.False(d.Drop(DEVICES, new[] { dev[0] }, GROUPS, group));

            d.Move(GROUPS, group + "#" + dev[2], 0);
            Assert.Equal(new[] { dev[2], dev[0], dev[1] }, d.KernelGroupMembers(group));
            Assert.Equal(new[] { dev[2], dev[0], dev[1] }, Wait(() => d.GroupMembers(group), m => m.Length == 3 && m[0] == dev[2]));

            // Deleting the member node takes the device out of this group only; the device itself
            // stays in the Devices branch.
            d.Delete(GROUPS, group + "#" + dev[0]);
            Assert.Equal(new[] { dev[2], dev[1] }, d.KernelGroupMembers(group));
            Assert.Equal(2, Wait(() => d.Nodes(GROUPS, group), n => n.Length == 2).Length);
        }

        [Fact]
        public void CopyAndDeleteAGroup()
        {
            string[] dev = AddDevices("Dimmer", 2, "Dim");
            string group = CreateGroup();
            d.Rename(GROUPS, group, "Front");
            d.Drop(DEVICES, dev, GROUPS, group);
            d.Copy(GROUPS, group);
            // The copy's name comes from the source's current name, so the rename to "Front" gives
            // "Copy of Front".
            string[] nodes = Wait(() => d.Nodes(GROUPS), n => n.Length == 2 && n.Any(c => c.EndsWith("=Copy of Front")));
            string copy = Ids(nodes).Single(c => c != group);
            Assert.Contains(copy + "=Copy of Front", nodes);
            // The copy holds the same members in the same order as the source.
            Assert.Equal(dev, d.KernelGroupMembers(copy));

            d.Delete(GROUPS, group);
            Assert.Equal(new[] { copy }, Ids(Wait(() => d.Nodes(GROUPS), n => n.Length == 1)));
            // Only the copy is left, in the kernel as well as in the tree.
            Assert.Equal(new[] { copy }, d.KernelGroupIDs);
        }

        [Fact]
        public void DeleteADeviceAndASubDevice()
        {
            string[] dev = AddDevices("Dimmer", 2, "Dim");
            string group = CreateGroup();
            d.Drop(DEVICES, dev, GROUPS, group);
            // Deleting a device also takes it out of every group that holds it, as the check on
            // the group's members shows.
            d.Delete(DEVICES, dev[0]);
            Assert.Equal(new[] { dev[1] }, Ids(Wait(() => d.Nodes(DEVICES), n => n.Length == 1)));
            Assert.Equal(new[] { dev[1] }, d.KernelDeviceIDs);
            Assert.Equal(new[] { dev[1] }, d.KernelGroupMembers(group));

            // Makes the sub-device with the kernel command the Create Subdevice dialog sends,
            // without the dialog. The tree learns of it only later, hence the Wait.
            string sub = d.KernelCreateSubDevice(dev[1], "Generic_Strobe_Module.xml");
            string subNode = Wait(() => Ids(d.Nodes(DEVICES, dev[1])), n => n.Length == 1).Single();
            d.Delete(DEVICES, subNode);
            Assert.Empty(Wait(() => d.Nodes(DEVICES, dev[1]), n => n.Length == 0));
            Assert.Empty(d.KernelSubDevices(dev[1]));
        }

        [Fact]
        public void DeletedSubDeviceLeavesTheDeviceInAGroupToo()
        {
            string dev = AddDevices("Dimmer", 1, "Dim").Single();
            string group = CreateGroup();
            d.Drop(DEVICES, new[] { dev }, GROUPS, group);
            string inGroup = group + "#" + dev;
            // Waits for the group to show the device node before sub-devices are added, so the
            // next check sees the node's own changes.
            Wait(() => Ids(d.Nodes(GROUPS, group)), n => n.Contains(inGroup));

            d.KernelCreateSubDevice(dev, "Generic_Strobe_Module.xml");
            string subNode = Wait(() => Ids(d.Nodes(DEVICES, dev)), n => n.Length == 1).Single();
            // The three-level Nodes reads the sub-devices of the device as the group shows it.
            Assert.Single(Wait(() => d.Nodes(GROUPS, group, inGroup), n => n.Length == 1));
            d.Delete(DEVICES, subNode);
            // A sub-device deleted from the Devices branch also goes from the device's node inside
            // the group.
            Assert.Empty(Wait(() => d.Nodes(GROUPS, group, inGroup), n => n.Length == 0));
        }

        [Fact]
        public void EditDeviceNumberAddressImageAndColour()
        {
            string dev = AddDevices("RGB Par", 1, "Par").Single();
            // the list shows the device before it changes
            Assert.True(d.Select(DEVICES));
            // The device number is passed as a uint (42u).
            Assert.True(d.SetProperty(DEVICES, dev, "Device Number", 42u));
            Assert.True(d.SetProperty(DEVICES, dev, "DMX Start Addresses", org.symefen.lumos.Kernel.Devices.DMXAddress.FromInt(100)));
            Assert.True(d.SetProperty(DEVICES, dev, "Device Image", new org.symefen.lumos.Kernel.Devices.DeviceImage("par")));
            Assert.True(d.SetProperty(DEVICES, dev, "Device Color", new org.symefen.lumos.Kernel.Devices.DeviceColor(System.Drawing.Color.Red)));
            // The last channel would be past the last universe.
            Assert.False(d.SetProperty(DEVICES, dev, "DMX Start Addresses", org.symefen.lumos.Kernel.Devices.DMXAddress.FromInt(org.symefen.lumos.Kernel.Devices.DMXAddress.MaxAddress)));
            // Fields: number, absolute address, image, colour. Color.Red is ARGB 0xFFFF0000, shown
            // in lower-case hex as "ffff0000".
            Assert.Equal("42|100|par|ffff0000", d.KernelDeviceParameters(dev));
            d.Rename(DEVICES, dev, "Front Par");
            Assert.Contains(dev + "=Front Par", Wait(() => d.Nodes(DEVICES), n => n.Contains(dev + "=Front Par")));
            // the new name and number reach the tree and the list
            Assert.Equal(new[] { "Front Par" }, Wait(() => d.TreeTexts(DEVICES), t => t.SequenceEqual(new[] { "Front Par" })));
            // The list row starts with the name, then the device number, so both changes must have
            // reached the list.
            Assert.StartsWith("Front Par|42|", Wait(() => d.ListRows().Single(), r => r.StartsWith("Front Par|42|")));
            // the device's Properties show the colour
            var dialog = run.Driver<Lumos.Tests.GUISettings.SettingsDriver>();
            // The settings tests' driver finds the Properties by the device's display name, so
            // this must come after the rename.
            dialog.OpenProperties(DEVICES, "Front Par");
            Assert.Contains("Device Color=Red", dialog.DialogRows());
            // Commits the Properties before the fact ends, so their dialog is not left for the
            // next fact's constructor to cancel.
            dialog.CommitProperties();
        }
    
        [Fact]
        public void CreateASubDeviceThroughTheDeviceMenu()
        {
            string dev = AddDevices("Dimmer", 1, "Dim").Single();
            Assert.True(d.Select(DEVICES, dev));
            d.Act("ActCreateSubDevices");
            // Only the definitions of sub-devices are offered.
            Assert.Equal(new[] { "All\\Generic\\Strobe Module\\1 Channel" }, d.DeviceTree().Where(p => p.Split('\\').Length == 4));
            d.AddInDialog("Strobe Module", 1, "Strobe", "2", false);
            d.CloseDialog<Lumos.GUI.Windows.NewDevice2>();
            // The sub-device appears below its parent device's node, not as a new top-level node
            // of the Devices branch.
            Assert.Single(Wait(() => d.Nodes(DEVICES, dev), n => n.Length == 1));
            Assert.Single(d.KernelSubDevices(dev));
            Assert.Equal("", d.HandlerErrors);
        }

        [Fact]
        public void PatchAnAddressInThePatchingDialogAndExportCsv()
        {
            string[] dev = AddDevices("RGB Par", 2, "Par", "1");
            // The patching action is pressed on the device's node, not the branch's.
            d.Press("ActPatching", DEVICES, dev[0]);
            // The addresses are shown as they were given (universe.channel in the Add Device dialog).
            Assert.Equal(new[] { "1|Par (1)|Par|1.1|4", "2|Par (2)|Par|1.5|4" }, d.PatchRows().OrderBy(r => r));
            d.PatchInDialog(dev[0], "2.1");
            // "2.1" is universe 2, channel 1, so DeviceAddress gives the absolute 512 + 1 = 513.
            Assert.Equal("513", Wait(() => d.DeviceAddress(dev[0]), a => a == "513"));
            Assert.Contains("1|Par (1)|Par|2.1|4", Wait(() => d.PatchRows(), r => r.Contains("1|Par (1)|Par|2.1|4")));
            // An address that is none is refused with the dialog's message.
            d.PatchInDialog(dev[1], "x");
            Assert.True(Gui.Answer("OK"));
            Assert.Equal("5", d.DeviceAddress(dev[1]));

            string csv = System.IO.Path.Combine(run.Profile, "patch.csv");
            d.PressInDialog<Lumos.GUI.Windows.DevicePatching>("CSV Export...");
            // The export's file dialog takes the path inside the run's profile folder.
            Assert.True(Gui.FillFileDialog(csv));
            Assert.Equal(new[] { "#1;Par (1);Par;513;'2.1;4", "#2;Par (2);Par;5;'1.5;4" },
                Wait(() => System.IO.File.Exists(csv) ? System.IO.File.ReadAllLines(csv) : new string[0], l => l.Length == 2).OrderBy(l => l));
            d.CloseDialog<Lumos.GUI.Windows.DevicePatching>();
        }

        [Fact]
        public void ReplaceADeviceByAnother()
        {
            string old = AddDevices("Dimmer", 1, "Old").Single();
            string spot = AddDevices("Moving Head", 1, "Spot", "10").Single();
            string group = CreateGroup();
            d.Drop(DEVICES, new[] { old }, GROUPS, group);
            Assert.True(d.Select(DEVICES, old));
            d.Act("ActReplaceDevice");
            d.ChooseReplacement(spot);
            d.PressInDialog<Lumos.GUI.Windows.ProjectExplorer.DeviceReplace.DeviceReplacement>("Replace");
            // Answers the message box that follows the Replace button; Answer returns false if no
            // box is shown.
            Assert.True(Gui.Answer("OK"));
            Assert.Equal(new[] { spot }, Ids(Wait(() => d.Nodes(DEVICES), n => n.Length == 1)));
            // The replacing device takes the old one's place in the group, and the old device is
            // gone from the Devices branch.
            Assert.Equal(new[] { spot }, d.KernelGroupMembers(group));
        }

        [Fact]
        public void PowerSourceWithADeviceAndDelete()
        {
            string dev = AddDevices("Dimmer", 1, "Dim").Single();
            d.Press("ActCreatePowerSource", DeviceDriver.ELECTRICITY);
            string ps = Ids(Wait(() => d.Nodes(DeviceDriver.ELECTRICITY), n => n.Length == 1)).Single();
            Assert.Contains(ps + "=New Power Source", d.Nodes(DeviceDriver.ELECTRICITY));
            Assert.True(d.Drop(DEVICES, new[] { dev }, DeviceDriver.ELECTRICITY, ps));
            // Power sources come back as "<ID>:<consumers>", so one consumer gives "ps:dev".
            Assert.Equal(new[] { ps + ":" + dev }, d.KernelPowerSources);
            d.Delete(DeviceDriver.ELECTRICITY, ps);
            // Deleting the power source removes it from the kernel's list.
            Assert.Empty(d.KernelPowerSources);
        }

        [Fact]
        public void GoboAffinityListsMoveAndReset()
        {
            // Adds the Moving Head first; the gobos in the Affinity view are the ones this DDF
            // brings.
            AddDevices("Moving Head", 1, "Spot");
            Assert.Equal(new[] { "Dots", "Open", "Ring", "Star" }, d.OpenAffinity().OrderBy(n => n));
            // With "Open" as the reference, the affinity list shows each other gobo with its
            // percentage, highest first.
            Assert.Equal(new[] { "Dots (75%)", "Star (50%)", "Ring (25%)" }, d.AffinityOf("Open"));
            // Down moves Dots one place, below Star, and the kernel's list for "Open" follows.
            d.AffinityButton("Dots", "Down");
            Assert.Equal(new[] { "Star", "Dots", "Ring" }, d.KernelAffinity("Open"));
            // A null gobo leaves nothing selected before Reset is pressed; the kernel's list for
            // "Open" is then Dots, Star, Ring again.
            d.AffinityButton(null, "Reset");
            Assert.Equal(new[] { "Dots", "Star", "Ring" }, d.KernelAffinity("Open"));
            d.CloseDialog<Lumos.GUI.Windows.Affinity.AffinityView>();
        }

        [Fact]
        public void DevicesGroupsAndPowerSourcesSurviveSaveAndLoad()
        {
            // Starts at "1.20", channel 20. Each RGB Par takes 4 channels, so the second starts at
            // 24; autoGroup makes the one group.
            string[] dev = AddDevices("RGB Par", 2, "Par", "1.20", true);
            string group = Ids(Wait(() => d.Nodes(GROUPS), n => n.Length == 1)).Single();
            d.Press("ActCreatePowerSource", DeviceDriver.ELECTRICITY);
            string ps = Ids(Wait(() => d.Nodes(DeviceDriver.ELECTRICITY), n => n.Length == 1)).Single();
            d.Drop(DEVICES, new[] { dev[1] }, DeviceDriver.ELECTRICITY, ps);
            string zip = System.IO.Path.Combine(run.Profile, "devices.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            // the file is complete once it holds the devices
            Wait(() => ZipHoldsDevices(zip), ok => ok);

            // Clears every branch, so what shows after the load can only come from the saved file.
            NewProject();
            Assert.Equal(true, Gui.LoadProject(zip));
            string[] nodes = Wait(() => d.Nodes(DEVICES), n => n.Length == 2);
            Assert.Equal(new[] { "Par (1)", "Par (2)" }, nodes.Select(n => n.Split('=')[1]).OrderBy(n => n));
            // The old device IDs still find the loaded devices, so the IDs are kept across save
            // and load, along with the addresses.
            Assert.Equal(new[] { "20", "24" }, dev.Select(d.DeviceAddress).OrderBy(a => a));
            Assert.Equal(dev.OrderBy(c => c), d.KernelGroupMembers(group).OrderBy(c => c));
            Assert.Equal(new[] { ps + ":" + dev[1] }, d.KernelPowerSources);
        }
    }
}
