/*
 * Reports three separate project-loaded flags to the GUI and lets it read or replace the project
 * metadata.
 */
using LumosLIB.Kernel.Project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Project
{
    public interface IGUIProjectManager
    {
        bool IsProjectLoaded { get; }
        bool IsProjectLoadedFinished { get; }
        bool IsProjectLoadedNonClosing { get; }
        ProjectMetadata ProjectData { get; set; }
    }
}
