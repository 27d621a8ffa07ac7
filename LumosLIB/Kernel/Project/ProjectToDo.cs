/*
 * A serialisable project to-do whose ID is fixed at construction; its name, text, priority,
 * category and done flag stay editable. MIGRATION_CATEGORY is one value that Category can take.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Project
{
    [Serializable]
    public class ProjectToDo
    {
        public const string MIGRATION_CATEGORY = "Migration";

        public ProjectToDo(string id)
        {
            ID = id;
        }

        public string ID { get; private set; }
        public bool Done { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public int Priority { get; set; }
        public string Category { get; set; }
    }
}
