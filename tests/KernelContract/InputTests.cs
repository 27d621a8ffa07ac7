/*
 * Exercises the input layer manager through small test subclasses. Channel raises Changed when
 * Move is called, Layer adds channels, and Manager turns the abstract members into no-ops and
 * exposes the protected register, deregister and learn calls. xUnit builds a new instance for each
 * test, so every test gets a fresh manager holding one layer with the channel "fader1". The tests
 * cover value delivery to callbacks, learn mode taking values over, links between listeners and
 * channels, and the autofire of sources.
 */
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Input.Graph;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Resource;
using Xunit;

namespace Lumos.Tests.KernelContract
{
    public class InputTests
    {
        private class Channel : IInputChannel
        {
            public Channel(InputChannelID id) { ID = id; }
            public InputChannelID ID { get; private set; }
            public string Name { get { return ID.ChannelID; } }
            public InputChannelMetadata Metadata { get { return new InputChannelMetadata(ID, Name, true, null); } }
            public event InputChannelValueChanged Changed;
            /// <summary>
            /// Move stands in for a hardware change: it raises Changed with the new value.
            /// </summary>
            public void Move(object v) { Changed(this, v); }
        }

        private class Layer : AbstractInputLayer
        {
            public Layer(InputID id) : base(id, "Layer") { }
            public void Add(IInputChannel c) { AddInputChannel(c); }
        }

        private class Manager : AbstractInputLayerManager
        {
            public override string SessionName { get { return "s"; } }
            protected override IGraphManager GraphManager { get { return null; } }
            protected override void loadFakeID(InputListenerMetadata meta, ManagedTreeItem item, int fileVersion) { }
            protected override void saveFakeID(InputListenerMetadata meta, ManagedTreeItem item) { }
            public override void registerListenerFeedback(InputListenerMetadata meta, InputChannelMetadata c) { }
            public override void deregisterListenerFeedback(InputListenerMetadata meta, InputChannelMetadata c) { }
            public override void sendFeedback(InputListenerMetadata meta, object newValue) { }
            public CallbackRegisterState Register(InputChannelID id, InputLayerChangedCallback cb, InputListenerMetadata l) { return registerChannelCallback(id, cb, l, false); }
            public CallbackRegisterState Deregister(InputChannelID id, InputListenerMetadata l) { return deregisterChannelCallback(id, l); }
            public IEnumerable<ChannelLearnBag> Learned { get { return LearnMetadatas; } }
        }

        private readonly Manager manager = new Manager();
        private readonly Layer layer;
        private readonly Channel fader;
        private readonly InputListenerMetadata listener = new InputListenerMetadata(new InputListenerMetadataID(new InputID("m", "s"), "go"), "Go", null);

        public InputTests()
        {
            layer = new Layer(new InputID("midi", "s"));
            fader = new Channel(new InputChannelID(layer.ID, "fader1"));
            layer.Add(fader);
            // The fader's values reach the manager only once its layer has been registered here.
            manager.registerInputLayer(layer);
        }

        [Fact]
        public void ChannelValuesReachTheCallbacksOfTheirChannel()
        {
            var got = new List<object>();
            // The first registration for the channel reports BIND_KERNEL.
            Assert.Equal(CallbackRegisterState.BIND_KERNEL, manager.Register(fader.ID, (id, v) => { got.Add(v); return true; }, listener));
            fader.Move(0.5);
            Assert.Equal(new object[] { 0.5 }, got.ToArray());

            // Deregistering reports UNBIND_KERNEL, and the later value 0.7 no longer reaches the
            // callback.
            Assert.Equal(CallbackRegisterState.UNBIND_KERNEL, manager.Deregister(fader.ID, listener));
            fader.Move(0.7);
            Assert.Single(got);
        }

        [Fact]
        public void WhileLearningValuesGoToTheLearnListInstead()
        {
            var got = new List<object>();
            manager.Register(fader.ID, (id, v) => { got.Add(v); return true; }, listener);
            // A second learn callback is refused while the first is still pending.
            Assert.True(manager.putLearnCallback((id, keep) => { }));
            Assert.False(manager.putLearnCallback((id, keep) => { }));

            fader.Move(0.1);
            fader.Move(0.6);

            // While learning, the registered callback gets none of the moves.
            Assert.Empty(got);
            var bag = manager.Learned.Single();
            Assert.Equal(fader.ID, bag.Channel.ID);
            // Change is the span between the first and last learned value: 0.6 - 0.1 = 0.5,
            // compared to six decimal places.
            Assert.Equal(0.5, bag.Change, 6);
        }

        [Fact]
        public void OnlyRegisteredListenersLinkToChannelsOfLocalLayers()
        {
            var channel = manager.getInputChannelByID(fader.ID);
            // Linking fails until the listener has been registered with the manager.
            Assert.False(manager.linkInputToListener(listener, channel));

            manager.registerInputListener(listener);
            Assert.True(manager.linkInputToListener(listener, channel));
            // Linking the same pair a second time returns false.
            Assert.False(manager.linkInputToListener(listener, channel));
            Assert.Equal(new[] { listener }, manager.linkedListeners(channel).ToArray());

            // Removing the link empties the listener's channel list again.
            Assert.True(manager.removeInputFromListener(listener, channel));
            Assert.Empty(manager.linkedChannels(listener));
        }

        private class Source : AbstractInputSource
        {
            public Source() : base("src", "Source", new ParameterCategory("MIDI")) { }
            public override EWellKnownInputType AutoGraphIOType { get { return EWellKnownInputType.Floating; } }
            public override object Min { get { return 0.0; } }
            public override object Max { get { return 1.0; } }
        }

        [Fact]
        public void AutofireAnnouncesChangedSourceValuesOnly()
        {
            var s = new Source();
            var got = new List<object>();
            s.ValueProduced += (o, e) => got.Add(e.NewValue);
            // Without AutofireChangedEvent, setting CurrentValue raises no event.
            s.CurrentValue = 0.2;
            Assert.Empty(got);

            s.AutofireChangedEvent = true;
            s.CurrentValue = 0.3;
            // Setting the same value again raises nothing, so only 0.3 and 0.4 are announced.
            s.CurrentValue = 0.3;
            s.CurrentValue = 0.4;
            Assert.Equal(new object[] { 0.3, 0.4 }, got.ToArray());
        }
    }
}
