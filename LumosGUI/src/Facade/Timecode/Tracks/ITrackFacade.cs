/*
 * Track facade inside a timecode, with defaultable parameters and events for its track number, its
 * child list as a string array, and its name.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Timecode.Tracks;
using org.symefen.lumos.Kernel.Timecode;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;

namespace Lumos.GUI.Facade.Timecode.Tracks
{
    public interface ITrackFacade: IGUITrack, ITrackDefaultableParameter, IGUITimecodeChild, ILookupable, IGUIFacade, IConfigurable, IParametersReloadable
    {
        event FacadeChangedEvent<uint> TrackNumberChanged;
        event FacadeChangedEvent<string[]> ChildsChanged;
        event FacadeChangedEvent<string> NameChanged;
    }
}
