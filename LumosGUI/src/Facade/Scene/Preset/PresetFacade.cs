/*
 * Presents a preset to the GUI on top of the cached entry-container facade. It adds ordering by
 * name and a PresetEntrysChanged event raised when GUISceneEntrys changes. Event arguments carry a
 * preset ID with an added or removed change type.
 */
using System;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene.Preset;
using LumosLIB.Kernel;

namespace Lumos.GUI.Facade.Scene.Preset
{
    /// <summary>
    ///     Used by GUI to fire an event for the PresetManagerFacade when a Preset was changed
    /// </summary>
    public class PresetChangedEventArgs : EventArgs
    {
        /// <summary>
        ///     The Preset ID
        /// </summary>
        public readonly string ID;

        /// <summary>
        ///     Changed Type, i.e. added or removed
        /// </summary>
        public readonly AbstractChangedMessage.EChangeType Type;

        public PresetChangedEventArgs(string id, AbstractChangedMessage.EChangeType type)
        {
            ID = id;
            Type = type;
        }
    }

    public class PresetFacade : EntryContainerFacade<IGUIPreset>, IPresetFacade
    {
        public event EventHandler PresetEntrysChanged;

        public PresetFacade(IGUIPreset value)
            : base(value)
        {
            // Reads Name once so it is fetched and cached while the facade is built.
            var n = Name;
        }

        public int CompareTo(IPresetFacade other)
        {
            // A null other makes this instance compare greater, so nulls sort first; non-null
            // facades are ordered by their Name.
            if (other == null)
                return 1;
            return CompareTools.Compare(this, other, (c) => c.Name);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // Base handling runs first; only a change to GUISceneEntrys raises the event, and only
            // when someone has subscribed.
            if (args.PropertyName == "GUISceneEntrys" && PresetEntrysChanged != null)
                PresetEntrysChanged(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return "PF: " + Name;
        }
    }
}
