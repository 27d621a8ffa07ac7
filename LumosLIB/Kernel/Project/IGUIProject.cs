/*
 * A lookupable project as the GUI sees it: ID, state, dirty flag and file version can only be
 * read, while to-dos and metadata can be replaced.
 */
using LumosLIB.Kernel.Project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Project
{
    public interface IGUIProject : ILookupable
    {
        string ID { get; }
        EProjectState State { get; }
        ProjectToDo[] ToDos { get; set; }
        bool Dirty { get; }
        int ProjectFileVersion { get; }
        ProjectMetadata ProjectData { get; set; }
    }
}
