/*
 * Checks how an input layer manager saves listener-to-channel links and restores them once the
 * channel's layer registers later. A stub layer, plus a manager subclass with no-op hooks, expose
 * the protected save, load, refresh and close steps. One manager saves a link to a tree, and the
 * tree is round-tripped through XML. A second manager then loads it before the layer exists, and
 * refreshes once it does.
 */
using System;
using System.IO;
using System.Linq;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Input.Graph;
using org.symefen.lumos.Kernel.Resource;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    public class InputLinkSaveTests
    {
        /// <summary>
        /// A layer that only carries metadata; its events drop every handler.
        /// </summary>
        private sealed class Layer : IInputLayer
        {
            public Layer(InputLayerMetadata metadata) { Metadata = metadata; }
            public InputLayerMetadata Metadata { get; private set; }
            public event InputChannelValueChanged Changed { add { } remove { } }
            public event InputLayerChannelEvent ChannelAdded { add { } remove { } }
            public event InputLayerChannelEvent ChannelRemoved { add { } remove { } }
            public event InputLayerEvent MetadataChanged { add { } remove { } }
        }

        private sealed class Manager : AbstractInputLayerManager
        {
            public override string SessionName { get { return "S"; } }
            protected override IGraphManager GraphManager { get { return null; } }
            /// <summary>
            /// The feedback and fake-ID hooks do nothing, which keeps the test to the link
            /// bookkeeping.
            /// </summary>
            protected override void loadFakeID(InputListenerMetadata meta, ManagedTreeItem item, int fileVersion) { }
            protected override void saveFakeID(InputListenerMetadata meta, ManagedTreeItem item) { }
            public override void registerListenerFeedback(InputListenerMetadata meta, InputChannelMetadata c) { }
            public override void deregisterListenerFeedback(InputListenerMetadata meta, InputChannelMetadata c) { }
            public override void sendFeedback(InputListenerMetadata meta, object newValue) { }

            public void Save(ManagedTreeItem item) { saveToManagedTree(item); }
            /// <summary>
            /// Loads with file version 1.
            /// </summary>
            public void Load(ManagedTreeItem item) { loadFromManagedTree(item, 1); }
            public void Refresh() { refreshPreloadedListeners(); }
            public void Close() { CloseProject(); }
        }

        /// <summary>
        /// The layer and the listener both use session "S", which matches SessionName.
        /// </summary>
        private static readonly InputID layerID = new InputID("midi", "S");
        private static readonly InputChannelMetadata channel = new InputChannelMetadata(new InputChannelID(layerID, "fader1"), "Fader 1", true, new InputChannelMetadata[0]);
        private static readonly InputListenerMetadata listener = new InputListenerMetadata(new InputListenerMetadataID(new InputID("exec1", "S"), "go"), "Go", new InputListenerMetadata[0]) { CanListen = true };

        /// <summary>
        /// A fresh layer on each call, but always with the same ID and channel.
        /// </summary>
        private static Layer NewLayer() { return new Layer(new InputLayerMetadata(layerID, "MIDI", new[] { channel })); }

        [Fact]
        public void SavedLinksComeBackOnceTheirLayerIsThere()
        {
            var first = new Manager();
            first.registerInputLayer(NewLayer());
            first.registerInputListener(listener);
            // Linking succeeds here because the layer, listener and channel are all registered.
            Assert.True(first.linkInputToListener(listener, channel));
            var tree = new ManagedTreeItem("GuiInput");
            first.Save(tree);
            ManagedTreeItem read;
            // The round trip through XML bytes means the second manager sees only what was
            // written.
            using (var ms = new MemoryStream(tree.ToXml()))
                read = ManagedTreeItem.ReadXml(ms);

            var second = new Manager();
            second.registerInputListener(listener);
            second.Load(read);
            // the layer is not there yet: the link waits, and is saved again as it was
            Assert.Empty(second.linkedChannels(listener));
            var again = new ManagedTreeItem("GuiInput");
            second.Save(again);
            // The pending link is still written as one Link child, so saving before the layer
            // appears keeps it.
            Assert.Single(again.GetChildren("Link"));

            // as the GUI's manager does after each layer it registers
            second.registerInputLayer(NewLayer());
            // Refresh resolves the waiting link now that its channel exists.
            second.Refresh();
            Assert.Equal(new[] { channel }, second.linkedChannels(listener).ToArray());

            // Closing the project drops the links.
            second.Close();
            Assert.Empty(second.linkedChannels(listener));
        }

        [Fact]
        public void LinkWithoutChannelIsCorruptData()
        {
            var tree = new ManagedTreeItem("GuiInput");
            // A Link with listener and metadata IDs but no channel entry, which Load must reject.
            var link = tree.AddChild("Link");
            link.setValue("ListenerID", "exec1");
            link.setValue("MetadataID", "go");
            Assert.Throws<org.symefen.lumos.Kernel.Exceptions.ItemLoadException>(() => new Manager().Load(tree));
        }
    }
}
