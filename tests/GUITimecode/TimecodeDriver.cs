using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Resource;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.TimecodePlayer;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;

namespace Lumos.Tests.GUITimecode
{
    /// <summary>
    /// Does the timecode jobs in the GUI's domain through the handlers the project explorer and the timecode
    /// player call (branch and node actions, the player's tool strip), and reads back what they show.
    /// </summary>
    public sealed class TimecodeDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static T OnGui<T>(Func<T> f) { return GuiDriver.RunOnGui(f); }

        private static IProjectExplorerBranch Branch => PEManager.getInstance().GetBranchByID("Timecode");

        private static IProjectExplorerNode Node(string name)
        {
            return Branch.SubNodes.FirstOrDefault(n => n.DisplayName == name);
        }

        /// <summary>Waits until <paramref name="done"/> holds; false after 20 s.</summary>
        private static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 200; i++)
            {
                if (OnGui(done))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>The names of the timecode nodes of the project explorer.</summary>
        public string[] Names => OnGui(() => Branch.SubNodes.Select(n => n.DisplayName).OrderBy(n => n).ToArray());

        public bool WaitForNames(params string[] names)
        {
            return Wait(() => Branch.SubNodes.Select(n => n.DisplayName).OrderBy(n => n).SequenceEqual(names.OrderBy(n => n)));
        }

        /// <summary>The timecode branch's "Create Timecode"; true when the new node showed up.</summary>
        public bool Create(string expectedName)
        {
            OnGui(() => Branch.MenuItems.First(a => a.ActionID == "ActCreateTimecode").Invoke());
            return Wait(() => Node(expectedName) != null);
        }

        public void Copy(string name) { OnGui(() => { Node(name).copy(); return true; }); }

        /// <summary>Renames the node as the explorer's label edit does.</summary>
        public void Rename(string name, string newName) { OnGui(() => Node(name).DisplayName = newName); }

        /// <summary>Deletes as the explorer does once the user confirmed: the node goes when deleteItem says so.</summary>
        public void Delete(string name)
        {
            OnGui(() =>
            {
                IProjectExplorerNode n = Node(name);
                IProjectExplorerBranch b = n.ParentBranch;
                if (n.deleteItem())
                    b.RemoveRecursive(n.ID);
                return true;
            });
        }

        /// <summary>The timecodes the player mirrors, by ID.</summary>
        public string[] PlayerTimecodes => OnGui(() => TimecodePlayerManager.getInstance().Timecodes.Select(t => t.ID).ToArray());

        /// <summary>The name of the player's timecode with this ID.</summary>
        public string PlayerTimecodeName(string id) => OnGui(() => TimecodePlayerManager.getInstance().Timecodes.First(t => t.ID == id).Name);

        /// <summary>The player window's tab text.</summary>
        public string PlayerTitle => OnGui(() => TimecodePlayerWindow.getInstance().TabText);

        public string IdOf(string name) { return OnGui(() => ConnectionManager.getInstance().GuiSession.Timecodes.First(t => t.Name == name).ID); }

        /// <summary>Stores an audio file as the GUI stores resources (it goes to the kernel).</summary>
        public bool SaveAudio(string name, byte[] wav)
        {
            return ResourceManager.getInstance().saveResource(EResourceDataType.AUDIO, name, wav);
        }

        /// <summary>Double-clicks the timecode's node; the player's track types and names, once it shows them.</summary>
        public string[] OpenPlayer(string name, int tracks)
        {
            OnGui(() => { Node(name).nodeDoubleClick(); return true; });
            TimecodePlayerWindow w = TimecodePlayerWindow.getInstance();
            Wait(() => w.Visible && w.SelectedTimecode != null && w.SelectedTimecode.Tracks.Count == tracks);
            return OnGui(() => w.SelectedTimecode == null ? new string[0] : w.SelectedTimecode.Tracks.Select(t => t.GetType().BaseType.Name + ":" + t.Name).ToArray());
        }

        /// <summary>The lengths of the audio snips of the shown timecode, once the waveform was read (ms).</summary>
        public double[] SnipLengths(double expectedMs)
        {
            TimecodePlayerWindow w = TimecodePlayerWindow.getInstance();
            Func<double[]> lengths = () => w.SelectedTimecode.Tracks.OfType<AudioTrack>().SelectMany(t => t.Snippes).Select(s => s.Duration.TotalMilliseconds).ToArray();
            Wait(() => lengths().Contains(expectedMs));
            return OnGui(lengths);
        }

        /// <summary>Clicks an item of the player's tool strip (found by name); the state the kernel then has.</summary>
        public string Press(string item)
        {
            TimecodePlayerWindow w = TimecodePlayerWindow.getInstance();
            OnGui(() =>
            {
                ((ToolStripItem)typeof(TimecodePlayerWindow).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w)).PerformClick();
                return true;
            });
            return OnGui(() => w.SelectedTimecodeFacade.State.ToString());
        }
    }
}
