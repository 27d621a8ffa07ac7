using Lumos.GUI.Facade.Scene.Preset;
using LumosLIB.GUI.Windows.ProjectExplorer;

namespace Lumos.GUI.Windows.Presets
{
    /// <summary>
    /// A preset in the project explorer. The same preset can stand in several folders (one per
    /// property it holds), so each node has its own counter, and the node ID is "presetID#counter".
    /// </summary>
    public class PresetNode : AbstractGuiExplorerNode
    {
        private readonly IPresetFacade _preset;
        private readonly int _counter;

        public PresetNode(IPresetFacade preset, int counter)
            : base(KnownIcons.PRESET)
        {
            _preset = preset;
            _counter = counter;
            _preset.NameChanged += preset_NameChanged;
        }

        public IPresetFacade Preset
        {
            get { return _preset; }
        }

        public int Counter
        {
            get { return _counter; }
        }

        public override string ID
        {
            get { return _preset.ID + "#" + _counter; }
        }

        public override string DisplayName
        {
            get { return _preset.Name; }
            set
            {
                if (SetNameAllowed)
                    _preset.Name = value;
            }
        }

        public override bool SetNameAllowed
        {
            get { return true; }
        }

        public override string ContentFQN
        {
            get { return _preset.FQN; }
        }

        /// <summary>
        /// The preset's contents changed: the explorer shows its detail columns again.
        /// </summary>
        public void TriggerNodeDetailsChanged()
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.DETAILS, string.Empty);
        }

        private void preset_NameChanged(object sender, string name)
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, name);
        }
    }
}
