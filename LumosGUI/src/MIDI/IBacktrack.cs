/*
 * Toggle for backtrack use, plus a method to refresh it.
 */
namespace Lumos.GUI.MIDI
{
    public interface IBacktrack
    {
        bool UseBacktrack { get; set; }

        void UpdateBacktrack();
    }
}
