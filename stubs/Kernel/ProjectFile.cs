// Stand-in for the kernel server (Lumos.exe): the project file it writes on saveProject and reads on
// loadProject. A ZIP file (the GUI offers *.zip) with one entry Project.xml holding what the in-memory
// project holds: ID, file version, project data and to-dos, and one element for what each area keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using LumosLIB.Kernel.Project;
using org.symefen.lumos.Kernel.Project;

namespace Lumos.Kernel.StandIn
{
    public static class ProjectFile
    {
        public const int FILE_VERSION = 1;
        public const string ENTRY_NAME = "Project.xml";

        /// <summary>
        /// What the areas of the stand-in keep in the file, by element name: write gives the element (or null), read
        /// takes it back into the new project (it isn't called when the file has no such element).
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<Func<KernelProject, XElement>, Action<KernelProject, XElement>>> sections =
            new Dictionary<string, KeyValuePair<Func<KernelProject, XElement>, Action<KernelProject, XElement>>>();

        internal static void AddSection(string elementName, Func<KernelProject, XElement> write, Action<KernelProject, XElement> read)
        {
            lock (sections)
                sections[elementName] = new KeyValuePair<Func<KernelProject, XElement>, Action<KernelProject, XElement>>(write, read);
        }

        private static KeyValuePair<string, KeyValuePair<Func<KernelProject, XElement>, Action<KernelProject, XElement>>>[] Sections
        {
            get
            {
                lock (sections)
                    return sections.ToArray();
            }
        }

        public static byte[] Write(KernelProject project)
        {
            var dataXml = new XDocument();
            using (var w = dataXml.CreateWriter())
                new XmlSerializer(typeof(ProjectMetadata)).Serialize(w, project.ProjectData ?? new ProjectMetadata());
            var doc = new XElement("LumosProject",
                new XAttribute("FileVersion", FILE_VERSION),
                new XAttribute("ID", project.ID),
                dataXml.Root,
                new XElement("ToDos", (project.ToDos ?? new ProjectToDo[0]).Select(t => new XElement("ToDo",
                    new XAttribute("ID", t.ID ?? string.Empty),
                    new XAttribute("Done", t.Done),
                    new XAttribute("Name", t.Name ?? string.Empty),
                    new XAttribute("Priority", t.Priority),
                    new XAttribute("Category", t.Category ?? string.Empty),
                    t.Text ?? string.Empty))),
                Sections.Select(c => c.Value.Key(project)));
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (var s = zip.CreateEntry(ENTRY_NAME).Open())
                    new XDocument(doc).Save(s);
                return ms.ToArray();
            }
        }

        /// <exception cref="InvalidDataException">if the data is no project file</exception>
        public static KernelProject Read(KernelServer server, byte[] data)
        {
            XElement root;
            using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.GetEntry(ENTRY_NAME);
                if (entry == null)
                    throw new InvalidDataException("The file holds no " + ENTRY_NAME);
                using (var s = entry.Open())
                    root = XDocument.Load(s).Root;
            }
            if (root == null || root.Name != "LumosProject")
                throw new InvalidDataException("The file holds no project");
            int version = (int)root.Attribute("FileVersion");
            if (version > FILE_VERSION)
                throw new InvalidDataException("The project file version " + version + " is newer than " + FILE_VERSION);
            string id = (string)root.Attribute("ID");
            if (string.IsNullOrEmpty(id))
                throw new InvalidDataException("The project has no ID");
            XElement dataElement = root.Element("ProjectMetadata");
            ProjectMetadata meta = dataElement == null ? new ProjectMetadata()
                : (ProjectMetadata)new XmlSerializer(typeof(ProjectMetadata)).Deserialize(dataElement.CreateReader());
            ProjectToDo[] toDos = (root.Element("ToDos")?.Elements("ToDo") ?? Enumerable.Empty<XElement>())
                .Select(e => new ProjectToDo((string)e.Attribute("ID"))
                {
                    Done = (bool)e.Attribute("Done"),
                    Name = (string)e.Attribute("Name"),
                    Priority = (int)e.Attribute("Priority"),
                    Category = (string)e.Attribute("Category"),
                    Text = e.Value
                }).ToArray();
            var project = new KernelProject(server, id, meta, toDos, version);
            foreach (var c in Sections)
            {
                XElement element = root.Element(c.Key);
                if (element != null)
                    c.Value.Value(project, element);
            }
            return project;
        }
    }
}
