/*
 * Adapts a GUI track facade into an audio track for the XNA timecode view. The constructor
 * subscribes to the facade's rename and child-list events, then replays the facade's current
 * children, turning each child name into a Snip. Each Snip loads its waveform and FFT imagery on
 * its own background thread once a graphics device exists, and it stops that thread when disposed.
 */
using Lumos.GUI.Facade.Timecode.Tracks;
using Lumos.GUI.Resource;
using LumosLIB.Tools.AudioTools;
using org.symefen.lumos.Kernel.Audio;
using org.symefen.lumos.Kernel.Resource;
using System;
using System.Threading;
using System.Windows.Forms;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Audio;

namespace Lumos.GUI.Windows.TimecodePlayer
{
    public class AudioTrackFacadeForXNA : AudioTrack
    {
        public AudioTrackFacadeForXNA(string id, string name, ITrackFacade trackFacade) : base(id, name, true, 12000f, -50f, 0.5f, dB.Logarithmic)
        {
            trackFacade.NameChanged += AudioTrackFacadeForXNA_NameChanged;
            trackFacade.ChildsChanged += AudioTrackFacadeForXNA_ChildsChanged;
            // the audio files the track has already
            AudioTrackFacadeForXNA_ChildsChanged(trackFacade, trackFacade.Childs);
        }
        #region private
        /// <summary>
        /// Runs once for the initial children and again on every ChildsChanged event, adding one
        /// Snip for each name in the array; an empty array adds nothing.
        /// </summary>
        private void AudioTrackFacadeForXNA_ChildsChanged(object sender, string[] newValue)
        {
            foreach (var item in newValue)
            {
                AddNewSnip(new Snip(item, 0, 0, 0));
            }
        }

        private void AudioTrackFacadeForXNA_NameChanged(object sender, string newValue)
        {
            Name = newValue;
        }
        #endregion


        internal class Snip : AudioSnip
        {
            public Snip(string name, long startTime = 0, long trimStart = 0, long trimEnd = 0) : base(name, startTime, trimStart, trimEnd)
            {
                // Every snip starts with a fixed length of ten seconds, whatever the audio
                // actually holds.
                Duration = new TimeSpan(0, 0, 10);
            }


            private Thread thread;

            protected override void init()
            {
                thread = new Thread(() =>
                {
                    // Textures cannot be built before the view assigns a graphics device, so the
                    // worker polls every 100 ms until one is present.
                    while (GraphicsDevice == null)
                    {
                        Thread.Sleep(100);
                    }
                    ClearTextures();
                    // Resources are looked up by the audio manager's WAVE or FFT prefix followed
                    // by the snip name.
                    RenderWAVETextures(null, ResourceManager.getInstance().loadResource(EResourceDataType.AUDIO, AbstractAudioManager.WAVE + Name));
                    RenderFFTTextures(null, ResourceManager.getInstance().loadResource(EResourceDataType.AUDIO, AbstractAudioManager.FFT + Name));
                })
                {
                    // As a background thread, it does not keep the process alive if it is still
                    // waiting at shutdown.
                    Priority = ThreadPriority.Highest,
                    IsBackground = true
                };
                thread.SetApartmentState(ApartmentState.MTA);
                thread.Start();
            }

            protected override void OnDispose()
            {
                base.OnDispose();
                // The loader is aborted only if init started it and it is still polling or
                // rendering.
                if (thread != null)
                {
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                    }
                }
            }

            
        }
    }
}
