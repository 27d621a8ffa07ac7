/*
 * Timecode facade with lookup, configuration and defaultable parameters. It raises events when the
 * name or the track list changes, and the track event carries a read-only collection.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Timecode;

using System.Collections.ObjectModel;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Timecode.Tracks;

namespace Lumos.GUI.Facade.Timecode
{
    /// <summary>
    /// Facade for a timecode object
    /// </summary>
    public interface ITimecodeFacade : IGUITimecode, ITimecodeDefaultableParameter, ILookupable, IGUIFacade, IConfigurable, IParametersReloadable
    {
        event FacadeChangedEvent<string> NameChanged;
        event FacadeChangedEvent<ReadOnlyCollection<IGUITrack>> TrackListChanged;
    }
}
