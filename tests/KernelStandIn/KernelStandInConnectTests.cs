using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.DefaultConfiguration;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Monitoring;
using org.symefen.lumos.Kernel.Plugin;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Settings;
using Xunit;

namespace Lumos.Tests.KernelStandIn
{
    /// <summary>The lookups the GUI's managers and SessionFacade make when they connect, against the kernel stand-in.</summary>
    [Collection("KernelStandIn")]
    public class KernelStandInConnectTests
    {
        private static object Lookup(IGUISession session, string path, params object[] parameters)
        {
            return session.getLookupCommand(path).execute(parameters);
        }

        [Fact]
        public void ConnectTimeLookupsOfTheGuiAreAnsweredWithTheEmptyProjectState()
        {
            GuiCallback.Instance.ToString();
            using (var kernel = new KernelProcess())
            {
                IGUISession session = kernel.Connect().registerSession("TestGUI", new[] { "localhost" }, EConnectionType.IPC);

                // ConnectionManager, SettingsManager, FannedValueManager, ProjectManager
                Assert.Equal(1, Lookup(session, "/SessionManager/SessionCount", true));
                Assert.NotNull((ISettingsManager)Lookup(session, "/SettingsManager"));
                Assert.Contains(typeof(global::LumosLIB.Kernel.Scene.Fanning.NumericFannedValue), (IEnumerable<Type>)Lookup(session, "/FannedValueManager/Containers"));
                Assert.Equal(new[] { "" }, (IEnumerable<string>)Lookup(session, "/FannedValueManager/Operators"));
                Assert.False(((IGUIProjectManager)Lookup(session, "/ProjectManager")).IsProjectLoaded);

                // InputLayerManager: the GUI's layers are registered and then known to the kernel.
                var layers = (IInputLayerManager)Lookup(session, "/InputLayerManager");
                var layerID = new InputID("Keyboard", "TestGUI");
                var channel = new InputChannelMetadata(new InputChannelID(layerID, "F1"), "F1", true, null);
                layers.registerGuiLayers(new[] { new InputLayerMetadata(layerID, "Keyboard", new[] { channel }) });
                Assert.Equal("Keyboard", layers.getInputLayerByID(layerID).Name);
                Assert.Equal("F1", layers.getInputChannelByID(channel.ID).Name);
                Assert.Empty(layers.InputListeners);
                Assert.Empty(layers.LinkedChannels);

                // InputManager: the GUI registers its sources and sinks, then mirrors what the kernel lists.
                var inputs = (IKernelInputManager)Lookup(session, "/InputManager");
                IInputSourceProxy sourceProxy = inputs.RegisterSourceProxy("KeyboardSource", "Keyboard", null, "TestGUI");
                sourceProxy.SetCurrentValue(0.5, "TestGUI");
                inputs.RegisterSinkProxy("KeyboardSink", "Keyboard LEDs", null, "TestGUI");
                Assert.Equal(new[] { "KeyboardSource" }, inputs.RegisteredSourceIDs.ToArray());
                Assert.Equal(new[] { "KeyboardSink" }, inputs.RegisteredSinkIDs.ToArray());
                var source = (IInputSource)Lookup(session, "/Source/KeyboardSource");
                Assert.Equal("Keyboard", source.DisplayName);
                Assert.Equal(0.5, source.CurrentValue);
                Assert.Equal("Keyboard LEDs", ((IInputSink)Lookup(session, "/Sink/KeyboardSink")).DisplayName);
                Assert.Empty(inputs.RegisteredBanks);

                // PluginManager, ResourceManager, WindowManager (no project yet)
                Assert.Null(((IPluginManager)Lookup(session, "/KernelPluginManager")).EmitedKernelAssembly);
                Assert.NotNull(Lookup(session, "/ResourceManager"));
                Assert.Null(Lookup(session, "/Project"));

                // SessionFacade and the windows' timers
                var devices = (IGUIDeviceManager)Lookup(session, "/DeviceManager");
                Assert.Empty(devices.GUIDevices);
                Assert.Empty(devices.GUIDeviceGroups);
                Assert.False(devices.Freeze);
                devices.Freeze = true;
                Assert.True(((IGUIDeviceManager)Lookup(session, "/DeviceManager")).Freeze);
                Assert.NotNull((IGUISceneListManager)Lookup(session, "/SceneListManager"));
                Assert.Null(Lookup(session, "/SceneListManager/SceneLists"));
                Assert.Null(Lookup(session, "/Session/TestGUI/SelectedDeviceGroup"));
                Assert.Null(Lookup(session, "/Session/TestGUI/SelectedExecutorPage"));
                var programmer = (IGUIScene)Lookup(session, "/Session/TestGUI/Programmer/Scene");
                Assert.Empty(programmer.GUISceneEntrys);
                Assert.Empty((IEnumerable)Lookup(session, "/Session/TestGUI/Programmer/State", EViewMode.VALUE));
                Assert.Empty((ReadOnlyCollection<string>)Lookup(session, "/Session/TestGUI/Programmer/Snapshots"));
                Assert.Equal(0, Lookup(session, "/KernelMonitoringManager/DMXValuesPerSecond"));
                Assert.Empty(((IMonitoringManager)Lookup(session, "/KernelMonitoringManager")).getMonitorSlots("TestGUI"));
                Assert.Contains(((ReadOnlyCollection<LogContainer>)Lookup(session, "/LogManager/Logs")), c => c.Message.Contains("TestGUI"));

                // Default configurations: the application's always, the project's once a project is loaded.
                var appDefault = (IGUIDefaultConfiguration)Lookup(session, "/DefaultConfigurationManager/Application/Stageview");
                Assert.Equal(ESettingsType.APPLICATION, appDefault.ConfigurationType);
                Assert.Contains(appDefault.Parameters, p => p.Name == "GridSpace");
                Assert.Null(Lookup(session, "/DefaultConfigurationManager/Project/Cuelist"));

                // The project-load path: the branches read the project's (empty) lists.
                session.getCommandInstance("Kernel", "newProject").execute("TestGUI");
                Assert.Equal(ESettingsType.PROJECT, ((IGUIDefaultConfiguration)Lookup(session, "/DefaultConfigurationManager/Project/Cuelist")).ConfigurationType);
                Assert.Empty((IEnumerable)Lookup(session, "/SceneListManager/SceneLists"));
                Assert.Equal(new[] { "ColorpickerDefault" }, ((ReadOnlyCollection<IGUIItemList>)Lookup(session, "/ItemList")).Select(l => l.Name));
                Assert.Empty((IEnumerable)Lookup(session, "/Electricity/PowerSources"));
            }
        }

        [Fact]
        public void InputValuesPassBetweenTheSessionsThatAskForThem()
        {
            GuiCallback gui = GuiCallback.Instance;
            using (var kernel = new KernelProcess())
            {
                IGUISessionManager manager = kernel.Connect();
                // Both sessions call the same GUI back; each registers for one kind of message only, so a message
                // that arrives shows which session it was sent to.
                IGUISession owner = manager.registerSession("Owner", new[] { "localhost" }, EConnectionType.IPC);
                IGUISession other = manager.registerSession("Other", new[] { "localhost" }, EConnectionType.IPC);
                owner.registerMessageListener(null, "KernelInputLayerManager", "InformRequired");
                owner.registerMessageListener(null, "KernelInputManager", "InputSinkChanged");
                other.registerMessageListener(null, "KernelInputLayerManager", "LayerChannelChanged");

                var layers = (IInputLayerManager)Lookup(owner, "/InputLayerManager");
                var layerID = new InputID("Midi", "Owner");
                var fader = new InputChannelID(layerID, "Fader1");
                layers.registerGuiLayers(new[] { new InputLayerMetadata(layerID, "Midi", new[] { new InputChannelMetadata(fader, "Fader 1", true, null) }) });

                // Another session wants the fader: its owner is asked to send the values, which reach that session.
                ((IInputLayerManager)Lookup(other, "/InputLayerManager")).registerGuiCallback("Other", fader);
                Assert.True(layers.hasChannelCallbackRegistered(fader));
                Assert.True(gui.WaitForMessage<InputChannelInformMessage>(m => m.ID.Equals(fader)).Register);
                layers.channelChangedEvent(fader, 0.75);
                InputChannelChangedMessage changed = gui.WaitForMessage<InputChannelChangedMessage>(m => m.ID.Equals(fader));
                Assert.Equal(0.75, changed.NewValue);
                Assert.False(changed.Learn);

                // When the session closes, the owner is told to stop and the kernel forgets the session's layers.
                owner.getCommandInstance("Kernel", "closeSession").execute("Other");
                Assert.NotNull(gui.WaitForMessage<InputChannelInformMessage>(m => m.ID.Equals(fader) && !m.Register));
                Assert.False(layers.hasChannelCallbackRegistered(fader));

                // A value for a sink goes to the session that registered it.
                var inputs = (IKernelInputManager)Lookup(owner, "/InputManager");
                inputs.RegisterSinkProxy("Leds", "LEDs", null, "Owner");
                Assert.True(((IInputSink)Lookup(owner, "/Sink/Leds")).UpdateValue(1.0));
                Assert.Equal(1.0, gui.WaitForMessage<InputSinkChangedMessage>(m => m.SinkID == "Leds").Value);
                inputs.UnRegisterSinkProxy("Leds", "Other");
                Assert.Contains("Leds", inputs.RegisteredSinkIDs);
                inputs.UnRegisterSinkProxy("Leds", "Owner");
                Assert.Null(Lookup(owner, "/Sink/Leds"));
            }
        }
    }
}
