/*
 * Defines the serializable message classes that producers send through the messaging system:
 * changes to objects and their properties, device, executor, timecode, scene list, master, preset
 * and input changes, DMX values, settings, and the progress of running scene lists. Each class
 * passes the producer and message IDs from its constructor to AbstractMessage, and the producer
 * fills the payload properties after construction. Several classes share AbstractChangedMessage
 * and its EChangeType, or AbstractSceneListRunMessage and its scene list fields; others declare a
 * nested EChangeType of their own. PARA_ constants name parameters that IMessage.getParameter and
 * MessageFilter look up.
 */
using System;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Settings;

namespace org.symefen.lumos.Kernel.Messaging.Message
{
    /// <summary>A message that tells that something was added, removed or changed.</summary>
    [Serializable]
    public abstract class AbstractChangedMessage : AbstractMessage
    {
        /// <summary>
        /// ADDED, REMOVED, MODIFIED and the rest describe the change. CREATED and DELETED are
        /// aliases with the same values as ADDED and REMOVED, so a test against either name of a
        /// pair gives the same result. ToString on such a value may return either name.
        /// </summary>
        public enum EChangeType
        {
            ADDED,
            REMOVED,
            // the files name the same change both ways
            CREATED = ADDED,
            DELETED = REMOVED,
            /// <summary>
            /// MODIFIED follows DELETED, whose value is 1, so it gets 2; PARAMETER_CHANGED,
            /// NameChanged and ClassUpdate then take 3, 4 and 5. Adding a member before MODIFIED
            /// shifts these values.
            /// </summary>
            MODIFIED,
            PARAMETER_CHANGED,
            NameChanged,
            ClassUpdate
        }

        protected AbstractChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        /// <summary>
        /// Until a producer sets it, Type holds the enum default 0, which reads as ADDED and as
        /// CREATED.
        /// </summary>
        public EChangeType Type { get; set; }
    }

    /// <summary>A property of the object with the full name <see cref="FQN"/> changed.</summary>
    [Serializable]
    public class PropertyChangedMessage : AbstractMessage
    {
        /// <summary>
        /// Parameter name for this message's FQN, as passed to getParameter, for example by a
        /// MessageFilter built with it.
        /// </summary>
        public const string PARA_FQN = "FQN";

        public PropertyChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string FQN { get; set; }
        public string Name { get; set; }
        public object NewValue { get; set; }
    }

    /// <summary>
    /// Kind of list change carried by CollectionPropertyChangedMessage.Type; a new message holds
    /// ADD, value 0, until it is set.
    /// </summary>
    public enum EListChangeType
    {
        ADD,
        REMOVE,
        MOVE,
        CLEAR
    }

    /// <summary>A collection property changed: items with these IDs were added, removed or moved.</summary>
    [Serializable]
    public class CollectionPropertyChangedMessage : PropertyChangedMessage
    {
        public CollectionPropertyChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EListChangeType Type { get; set; }
        public string[] CollectionIDs { get; set; }
        /// <summary>
        /// CollectionIDs, CollectionIndexes and CollectionSourceIndexes are separate arrays filled
        /// by the producer. An entry of CollectionSourceIndexes is int?, so it can be null where no
        /// source index is given.
        /// </summary>
        public int[] CollectionIndexes { get; set; }
        public int?[] CollectionSourceIndexes { get; set; }
    }

    /// <summary>A parameter of an object changed.</summary>
    [Serializable]
    public class ParameterChangedMessage : PropertyChangedMessage
    {
        public ParameterChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        /// <summary>
        /// ParameterName and ItemID are added to the inherited FQN, Name and NewValue; both are
        /// null until set.
        /// </summary>
        public string ParameterName { get; set; }
        public string ItemID { get; set; }
    }

    /// <summary>
    /// Declares no members of its own: it carries what ParameterChangedMessage carries and differs
    /// from it only by type, so a listener can tell the two apart only with a type test.
    /// </summary>
    [Serializable]
    public class ItemParameterChangedMessage : ParameterChangedMessage
    {
        public ItemParameterChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }
    }

    /// <summary>The object with the full name <see cref="FQN"/> was disposed.</summary>
    [Serializable]
    public class PropertyObjectDisposedMessage : AbstractMessage
    {
        public PropertyObjectDisposedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string FQN { get; set; }
    }

    /// <summary>A value of a device property changed.</summary>
    [Serializable]
    public class PropertyValueChangeMessage : AbstractMessage
    {
        /// <summary>
        /// Parameter name for DeviceID, for getParameter and MessageFilter.
        /// </summary>
        public const string PARA_DEVICE_ID = "DeviceID";

        public PropertyValueChangeMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string DeviceID { get; set; }
        public string PropertyID { get; set; }
        public object NewValue { get; set; }
    }

    [Serializable]
    public class ScenelistChangedMessage : AbstractMessage
    {
        /// <summary>
        /// This EChangeType is nested in ScenelistChangedMessage and is a type of its own,
        /// unrelated to AbstractChangedMessage.EChangeType. Same-named members such as ADDED cannot
        /// be compared across the two without a cast.
        /// </summary>
        public enum EChangeType { ADDED, REMOVED, Create, Delete, MOVE }

        public ScenelistChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        public string ScenelistID { get; set; }
        public string SceneID { get; set; }
        public int SceneIndex { get; set; }
        /// <summary>
        /// SourceSceneIndex is nullable and stays null until a producer sets it, while SceneIndex
        /// starts at 0.
        /// </summary>
        public int? SourceSceneIndex { get; set; }
    }

    [Serializable]
    public class ScenelistGroupChangedMessage : AbstractMessage
    {
        /// <summary>
        /// Mixes life-cycle changes (CREATED, DELETED) with changes of group properties
        /// (BPMChanged, ColourChanged, LoopCountChanged).
        /// </summary>
        public enum EChangeType { CREATED, DELETED, BPMChanged, ColourChanged, LoopCountChanged }

        public ScenelistGroupChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        public string ScenelistGroupID { get; set; }
        public string ScenelistID { get; set; }
    }

    /// <summary>An executor or executor page (<see cref="ID"/>) was added, removed or changed.</summary>
    [Serializable]
    public class ExecutorChangedMessage : AbstractChangedMessage
    {
        /// <summary>
        /// ExecutorChangedMessage, DeviceChangedMessage and TimecodeChangedMessage get Type from
        /// AbstractChangedMessage, so CREATED and DELETED work with them as aliases of ADDED and
        /// REMOVED.
        /// </summary>
        public ExecutorChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string ID { get; set; }
    }

    /// <summary>A device, sub-device (of <see cref="ParentID"/>) or device group (<see cref="ID"/>) was added, removed or changed.</summary>
    [Serializable]
    public class DeviceChangedMessage : AbstractChangedMessage
    {
        public DeviceChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string ID { get; set; }
        public string ParentID { get; set; }
    }

    /// <summary>A timecode (<see cref="ID"/>) was added, removed or changed.</summary>
    [Serializable]
    public class TimecodeChangedMessage : AbstractChangedMessage
    {
        public TimecodeChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string ID { get; set; }
    }

    [Serializable]
    public class MasterChangedMessage : AbstractMessage
    {
        public enum EChangeType { ADD, MODIFY, REMOVE }

        /// <summary>
        /// Type says what happened to the master (ADD, MODIFY, REMOVE); MasterType says which kind
        /// of master it is, and MasterID names it.
        /// </summary>
        public enum EMasterChangeType { GrandMaster, GroupMaster, ParameterMaster, SpeedMaster }

        public MasterChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        public EMasterChangeType MasterType { get; set; }
        public string MasterID { get; set; }
    }

    [Serializable]
    public class SceneEntryChangedMessage : AbstractMessage
    {
        /// <summary>The first values are those of the programmer view modes (value, fade, delay).</summary>
        public enum EChangeType { VALUE, FADE, DELAY, DETAILS, EChangeTypesAll }

        public SceneEntryChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        /// <summary>
        /// EChangeTypesAll has value 4, the count of the members before it, VALUE to DETAILS.
        /// </summary>
        public EChangeType Type { get; set; }
        public string PropertyID { get; set; }
    }

    [Serializable]
    public class PresetChangedMessage : AbstractMessage
    {
        public enum EChangeType { Add, Remove, Update }

        public PresetChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        public string PresetID { get; set; }
    }

    [Serializable]
    public class ItemListChangedMessage : AbstractMessage
    {
        public enum EChangeType { LIST_CHANGED, LIST_DESTROYED }

        public ItemListChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        public string ItemListID { get; set; }
    }

    [Serializable]
    public class InputLinkChangedMessage : AbstractMessage
    {
        public enum EChangeType { ADDED, REMOVED }

        public InputLinkChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        /// <summary>
        /// The link's listener is identified by an InputListenerMetadataID, whereas
        /// InputListenerChangedMessage and InputLayerChangedMessage carry an InputID.
        /// </summary>
        public InputListenerMetadataID Listener { get; set; }
    }

    [Serializable]
    public class InputListenerChangedMessage : AbstractMessage
    {
        public enum EChangeType { ADDED, REMOVED }

        public InputListenerChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        /// <summary>The listener (its ListenerID) that was added or removed.</summary>
        public InputID ID { get; set; }
    }

    [Serializable]
    public class InputLayerChangedMessage : AbstractMessage
    {
        public enum EChangeType { ADDED, REMOVED }

        public InputLayerChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EChangeType Type { get; set; }
        public InputID ID { get; set; }
    }

    /// <summary>Feedback of an input listener to an input channel was registered (ADDED) or removed (REMOVED).</summary>
    [Serializable]
    public class InputListenerFeedbackInformMessage : AbstractChangedMessage
    {
        public InputListenerFeedbackInformMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public InputListenerMetadataID ListenerMetadataID { get; set; }
        public InputChannelID InputChannelID { get; set; }
    }

    /// <summary>An input listener sends a new feedback value.</summary>
    [Serializable]
    public class InputListenerFeedbackChangedMessage : AbstractMessage
    {
        public InputListenerFeedbackChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public InputListenerMetadataID ListenerMetadataID { get; set; }
        public object NewValue { get; set; }
    }

    /// <summary>The kernel (de)registers a callback for an input channel.</summary>
    [Serializable]
    public class InputChannelInformMessage : AbstractMessage
    {
        public InputChannelInformMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public InputChannelID ID { get; set; }
        /// <summary>
        /// Register is true when the callback is registered and false when it is deregistered; it
        /// is false until the producer sets it.
        /// </summary>
        public bool Register { get; set; }
    }

    /// <summary>An input channel has a new value; <see cref="Learn"/> if it is sent for learning.</summary>
    [Serializable]
    public class InputChannelChangedMessage : AbstractMessage
    {
        public InputChannelChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public InputChannelID ID { get; set; }
        public object NewValue { get; set; }
        public bool Learn { get; set; }
    }

    /// <summary>DMX values of some addresses changed.</summary>
    [Serializable]
    public class DMXValuesChangeMessage : AbstractMessage
    {
        public DMXValuesChangeMessage(string producerID, string messageID) : base(producerID, messageID) { }

        /// <summary>
        /// Each DMX value is a byte, so it lies in 0 to 255; the addresses are ints.
        /// </summary>
        public int[] DMXAddresses { get; set; }
        public byte[] DMXValues { get; set; }
        /// <summary>The sources that sent the values.</summary>
        public org.symefen.lumos.Kernel.DMX.DMXSourceMetadata[] Sources { get; set; }
    }

    /// <summary>A setting of the kernel changed.</summary>
    [Serializable]
    public class SettingChangedMessage : AbstractMessage
    {
        public SettingChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        /// <summary>
        /// Type here is an ESettingsType from the Settings namespace, not a change type.
        /// </summary>
        public ESettingsType Type { get; set; }
        public string Name { get; set; }
        public object NewValue { get; set; }
        public bool IsRegistered { get; set; }
    }

    /// <summary>
    /// The states FadeChangedMessage.Type can take.
    /// </summary>
    public enum EFadeChangeType
    {
        LOAD_FADE_065,
        LOAD_FADE_100,
        LOAD_FADE_100_END,
        SCENE_DELAY,
        SCENE_FADE_065
    }

    /// <summary>Base of the messages about a running scene list.</summary>
    [Serializable]
    public abstract class AbstractSceneListRunMessage : AbstractMessage
    {
        /// <summary>
        /// Base of SceneChangedMessage, FadeChangedMessage, SceneBypassedMessage and
        /// SceneListStopMessage, which all carry SceneListID, SceneID and SceneIndex from here.
        /// </summary>
        protected AbstractSceneListRunMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string SceneListID { get; set; }
        public string SceneID { get; set; }
        public int SceneIndex { get; set; }
    }

    [Serializable]
    public class SceneChangedMessage : AbstractSceneListRunMessage
    {
        public SceneChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public int CurrentIndex { get; set; }
        /// <summary>
        /// CurrentIndex and NextIndex are separate from the inherited SceneIndex; all three are 0
        /// until set.
        /// </summary>
        public int NextIndex { get; set; }
        /// <summary>Times in milliseconds.</summary>
        public long FadeTime { get; set; }
        public long DelayTime { get; set; }
        public long Duration { get; set; }
    }

    [Serializable]
    public class FadeChangedMessage : AbstractSceneListRunMessage
    {
        public FadeChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public EFadeChangeType Type { get; set; }
        /// <summary>The fade value as shown.</summary>
        public string FadeValueFormated { get; set; }
        /// <summary>
        /// These values are nullable and stay null until set, which a listener must tell apart from
        /// 0.
        /// </summary>
        public double? FadePercent { get; set; }
        public double? PercentToWait { get; set; }
        /// <summary>Times in milliseconds.</summary>
        public long? FadeTimeLeft { get; set; }
        public long? DelayTimeLeft { get; set; }
        public long? SceneDurationLeft { get; set; }
    }

    [Serializable]
    public class SceneBypassedMessage : AbstractSceneListRunMessage
    {
        public SceneBypassedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public int BypassedType { get; set; }
    }

    [Serializable]
    public class SceneListStopMessage : AbstractSceneListRunMessage
    {
        public SceneListStopMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public bool Reset { get; set; }
    }

    /// <summary>An input sink of the kernel changed (e.g. its name).</summary>
    [Serializable]
    public class InputSinkChangedMessage : AbstractChangedMessage
    {
        /// <summary>
        /// Type comes from AbstractChangedMessage, so NameChanged (value 4) is among the values it
        /// can take.
        /// </summary>
        public InputSinkChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string SinkID { get; set; }
        public object Value { get; set; }
    }
}

namespace org.symefen.lumos.Kernel.Messaging.Message.Input.v2
{
    /// <summary>An input graph was processed; carries the values of its nodes.</summary>
    [Serializable]
    public class GraphProcessedMessage : AbstractMessage
    {
        /// <summary>
        /// Parameter name for GraphID, for getParameter and MessageFilter.
        /// </summary>
        public const string PARA_GRAPH_ID = "GraphID";

        public GraphProcessedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string GraphID { get; set; }

        /// <summary>The values (as text) of the graph's node ports.</summary>
        public System.Collections.Generic.Dictionary<org.symefen.lumos.Kernel.Input.v2.GraphNodePortID, string> Values { get; set; }

        /// <summary>The value of the port, or null.</summary>
        public string TryGetValue(org.symefen.lumos.Kernel.Input.v2.GraphNodePortID port)
        {
            // Returns null when Values is null and also when the port is not a key; a stored null
            // looks the same. With Values null, the && stops before the lookup; with a missing
            // port, TryGetValue returns false. The lookup uses the dictionary's comparer, which is
            // the default for GraphNodePortID unless the dictionary was built with another.
            string v;
            return Values != null && Values.TryGetValue(port, out v) ? v : null;
        }
    }

    [Serializable]
    public class InputSourceChangedMessage : AbstractChangedMessage
    {
        /// <summary>
        /// InputSourceChangedMessage and InputClassProviderChangedMessage take Type from
        /// AbstractChangedMessage and name the source or provider by ID.
        /// </summary>
        public InputSourceChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string SourceID { get; set; }
    }

    [Serializable]
    public class InputClassProviderChangedMessage : AbstractChangedMessage
    {
        public InputClassProviderChangedMessage(string producerID, string messageID) : base(producerID, messageID) { }

        public string ProviderID { get; set; }
    }
}
