/*
 * Provides preconfigured action containers and answers, for each container ID, whether it is
 * visible and which context object it has, raising an event when visibility changes.
 */
using System;
using System.Collections.ObjectModel;

namespace Lumos.GUI.GuiActions
{
    public interface IActionContainerProvider
    {
        String ID { get; }
        event EventHandler<VisibleChangedEventArgs> ContainerVisibleChanged;

        /// <summary>
        /// a preconfigured list of ActionContainers
        /// </summary>
        ReadOnlyCollection<ActionContainerMetadata> ActionContainers { get; }

        bool getVisible(String containerId);
        Object getContext(String containerId);
    }
}
