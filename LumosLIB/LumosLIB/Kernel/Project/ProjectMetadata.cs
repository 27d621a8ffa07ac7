/*
 * A serializable record that carries only a project's name.
 */
using System;

namespace LumosLIB.Kernel.Project
{
    [Serializable]
    public class ProjectMetadata
    {
        public string ProjectName { get; set; }
    }
}
