/*
 * Tests the shared logic of AbstractDMXInterface through minimal subclasses. RecordingFactory
 * lists one metadata entry with a single output port 0 and creates RecordingInterface objects
 * carrying its Mode and KeepCopy; RecordingInterface records every call the base class makes to
 * its two SendDMXInternal hooks. The tests drive the public SendDMX, SetOutputState and Enabled
 * and check what reached those hooks, and a second subclass with one enumerated parameter checks
 * how ObjectContainer choices pass through SetParameter and GetParameter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DMXLIB;
using Xunit;

namespace Lumos.Tests.DMXLIB
{
    public class AbstractDMXInterfaceTests
    {
        // The host's part: a factory hands out an interface that records what reaches its driver hooks.
        private class RecordingFactory : AbstractDMXInterfaceFactory
        {
            public ESendMode Mode;
            public bool KeepCopy;
            public override string VendorID { get { return "Test"; } }

            public RecordingFactory()
            {
                // The port list holds only output port 0, which is why port 1 is rejected later.
                Metadata.Add(new DMXInterfaceMetadata("Test", "Rec", "1", "Test", "Recorder", "", new ReadOnlyCollection<DMXPortMetadata>(new[] { DMXPortMetadata.GetOutputPort(0) }), false));
            }

            protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
            {
                return new RecordingInterface(meta, Mode, KeepCopy);
            }
        }

        private class RecordingInterface : AbstractDMXInterface
        {
            private readonly ESendMode _mode;
            public readonly byte[] Frame = new byte[512];
            /// <summary>
            /// One entry per driver call: 1 for a single-channel write, the array length for a
            /// block write.
            /// </summary>
            public readonly List<int> Calls = new List<int>();

            public RecordingInterface(DMXInterfaceMetadata meta, ESendMode mode, bool keepCopy) : base(meta, keepCopy) { _mode = mode; }

            public byte[] Universe { get { return GetUniverse(0); } }

            public override ESendMode SendMode { get { return _mode; } }

            protected override void SendDMXInternal(int port, int address, byte value)
            {
                Calls.Add(1);
                // Writes land at their address in Frame, so a test can check the final channel
                // values however the calls were split.
                Frame[address] = value;
            }

            protected override void SendDMXInternal(int port, int address, byte[] values)
            {
                Calls.Add(values.Length);
                values.CopyTo(Frame, address);
            }
        }

        private static RecordingInterface Create(ESendMode mode, bool keepCopy = false)
        {
            // Mode and KeepCopy are set in the initializer, before CreateInterface uses them;
            // Assert.Single fails unless the factory lists exactly one interface.
            var factory = new RecordingFactory { Mode = mode, KeepCopy = keepCopy };
            var meta = Assert.Single(factory.Interfaces);
            return (RecordingInterface)factory.CreateInterface(meta);
        }

        [Theory]
        [InlineData(ESendMode.FULL_UNIVERSE)]
        [InlineData(ESendMode.DELTA_UNIVERSE)]
        [InlineData(ESendMode.SINGLE_DMX)]
        public void FrameWrittenAtAnAddressReachesTheDriverInEachSendMode(ESendMode mode)
        {
            var iface = Create(mode);
            iface.Enabled = true;
            iface.SetOutputState(0, true);

            iface.SendDMX(0, 10, new byte[] { 1, 2, 3 });
            // Channel 511 is the last valid address of a 512-channel universe.
            iface.SendDMX(0, 511, 9);

            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { iface.Frame[10], iface.Frame[11], iface.Frame[12] });
            Assert.Equal(9, iface.Frame[511]);
            // Single-channel drivers get one call per channel, the others one call per write.
            Assert.Equal(mode == ESendMode.SINGLE_DMX ? new[] { 1, 1, 1, 1 } : new[] { 3, 1 }, iface.Calls);
        }

        [Fact]
        public void KeptUniverseCopyTakesAShortFrameAndALaterSingleChannel()
        {
            var iface = Create(ESendMode.FULL_UNIVERSE, true);
            iface.Enabled = true;
            iface.SetOutputState(0, true);

            iface.SendDMX(0, 0, new byte[] { 1, 2, 3 });
            iface.SendDMX(0, 100, 9);

            // Only three channels and one more were written, yet the kept copy spans the full 512
            // channels.
            Assert.Equal(512, iface.Universe.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { iface.Universe[0], iface.Universe[1], iface.Universe[2] });
            Assert.Equal(9, iface.Universe[100]);
        }

        [Fact]
        public void WritesToADisabledInterfaceOrPortAreIgnoredAndBadAddressesThrow()
        {
            var iface = Create(ESendMode.FULL_UNIVERSE);
            iface.SetOutputState(0, true);
            // The interface is not yet enabled, so nothing reaches the driver even with the port
            // on.
            iface.SendDMX(0, 0, new byte[] { 7 });
            Assert.Empty(iface.Calls);

            iface.Enabled = true;
            iface.SetOutputState(0, false);
            // Enabled now, but with port 0 off the write is dropped as well.
            iface.SendDMX(0, 0, 7);
            Assert.Empty(iface.Calls);

            iface.SetOutputState(0, true);
            // Address 500 plus 20 values would end at 520, past the 512 channels.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => iface.SendDMX(0, 500, new byte[20]));
            Assert.Throws<System.ArgumentOutOfRangeException>(() => iface.SetOutputState(1, true));
            iface.Dispose();
            // After Dispose a write is ignored rather than rejected.
            iface.SendDMX(0, 0, 7);
            Assert.Empty(iface.Calls);
        }

        [Fact]
        public void ObjectContainerChoicesCrossAsWrappersAndComeBackAsTheirContainer()
        {
            var iface = new ParameterInterface();
            var parameter = Assert.Single(iface.Parameters);
            // The second choice, label B and value b, is offered as an ObjectContainerWrapper
            // rather than as the ObjectContainer that ParametersInternal yields.
            var wrapper = Assert.IsType<ObjectContainerWrapper>(parameter.EnumValues[1]);

            Assert.True(iface.SetParameter("Device", wrapper));
            // SetParameterInternal got a value that ObjectContainer.ToValue<string> turns into b.
            Assert.Equal("b", iface.Chosen);
            // GetParameterInternal builds a fresh container ("B", "b") from Chosen, and what
            // GetParameter hands back must equal the wrapper offered before.
            Assert.Equal(wrapper, iface.GetParameter("Device"));
        }

        private class ParameterInterface : AbstractDMXInterface
        {
            public string Chosen;
            public ParameterInterface() : base(new DMXInterfaceMetadata("Test", "P", "1", "Test", "P", "", new ReadOnlyCollection<DMXPortMetadata>(new DMXPortMetadata[0]), false)) { }

            protected override IEnumerable<DMXInterfaceParameter> ParametersInternal
            {
                get { yield return new DMXInterfaceParameter("Device", typeof(string), EDMXInterfaceParameterType.PERSISTENT, new object[] { new ObjectContainer("A", "a"), new ObjectContainer("B", "b") }); }
            }

            /// <summary>
            /// Chosen is set only by SetParameterInternal; the test calls this only after
            /// SetParameter.
            /// </summary>
            protected override object GetParameterInternal(string parameter) { return new ObjectContainer(Chosen.ToUpper(), Chosen); }

            protected override bool SetParameterInternal(string parameter, object value)
            {
                Chosen = ObjectContainer.ToValue<string>(value);
                return true;
            }
        }
    }
}
