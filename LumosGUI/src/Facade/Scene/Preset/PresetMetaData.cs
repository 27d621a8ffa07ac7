/*
 * Holds only a preset's ID, set once by the constructor.
 */
namespace Lumos.GUI.Facade.Scene.Preset
{
    public class PresetMetadata
    {
        public string PresetID;

        public PresetMetadata(string presetId)
        {
            PresetID = presetId;
        }
    }
}
