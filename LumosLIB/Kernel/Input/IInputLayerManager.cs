/*
 * Defines what a GUI session can ask of the kernel's input layer manager: registering, refreshing
 * and deregistering its layers, looking up layers and channels by ID, linking channels to
 * listeners, and passing on channel values and listener feedback. Several calls take a session
 * name, and deregisterAllGuiLayers takes nothing but that name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace org.symefen.lumos.Kernel.Input
{
    /// <summary>The kernel's input layer manager as a GUI session sees it.</summary>
    public interface IInputLayerManager
    {
        ReadOnlyCollection<InputLayerMetadata> InputLayers { get; }
        ReadOnlyCollection<InputListenerMetadata> InputListeners { get; }
        /// <summary>
        /// Unlike the other collections, this is a plain Dictionary keyed by listener metadata, and
        /// that metadata compares by listener ID alone.
        /// </summary>
        Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> LinkedChannels { get; }
        void registerGuiLayers(InputLayerMetadata[] layers);
        void deregisterGuiLayers(InputLayerMetadata[] layers);
        void refreshGuiLayers(InputLayerMetadata[] layers);
        void deregisterAllGuiLayers(string sessionName);
        InputLayerMetadata getInputLayerByID(InputID id);
        InputChannelMetadata getInputChannelByID(InputChannelID id);
        bool hasInputLayerRegistered(InputID id);
        bool hasChannelCallbackRegistered(InputChannelID id);
        /// <summary>
        /// requestChannel, registerLearnCallback and the link calls report their outcome as a bool;
        /// the other register and deregister calls return nothing.
        /// </summary>
        bool requestChannel(InputChannelMetadata data);
        bool registerLearnCallback(string sessionName);
        void deregisterLearnCallback(string sessionName);
        void registerGuiCallback(string sessionName, InputChannelID id);
        void deregisterGuiCallback(string sessionName, InputChannelID id);
        ReadOnlyCollection<InputListenerMetadata> linkedListeners(InputChannelMetadata data);
        ReadOnlyCollection<InputChannelMetadata> linkedChannels(InputListenerMetadata data);
        bool canLinkInputToListener(InputListenerMetadata listener, InputChannelMetadata data);
        bool linkInputToListener(InputListenerMetadata listener, InputChannelMetadata data);
        bool removeInputFromListener(InputListenerMetadata listener, InputChannelMetadata data);
        void channelChangedEvent(InputChannelID id, object newValue);
        void registerListenerFeedback(InputListenerMetadata meta, InputChannelMetadata channel);
        void deregisterListenerFeedback(InputListenerMetadata meta, InputChannelMetadata channel);
        void sendFeedback(InputListenerMetadata meta, object newValue);
    }
}
