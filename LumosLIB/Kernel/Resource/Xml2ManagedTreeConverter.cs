/*
 * Converts between raw bytes and ManagedTreeItem trees through their XML form. GenerateManagedTree
 * parses bytes into a tree and reports failures as IOError entries instead of throwing.
 * GenerateData writes a tree into a rewound MemoryStream. IsManagedTree only peeks at the root
 * element to tell a tree's XML apart from other data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LumosLIB.Tools.I18n;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>Turns XML data into a <see cref="ManagedTreeItem"/> and back.</summary>
    public class Xml2ManagedTreeConverter
    {
        private readonly IResourceManager resourceManager;

        public Xml2ManagedTreeConverter(IResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
        }

        /// <returns>the tree, or null if the data is no managed tree (the reason is in <paramref name="errors"/>)</returns>
        public ManagedTreeItem GenerateManagedTree(byte[] data, ELoadFlags flags, out IEnumerable<IOError> errors)
        {
            var list = new List<IOError>();
            errors = list;
            // Empty input is reported as a corrupt file with its own message instead of being
            // handed to the reader.
            if (data == null || data.Length == 0)
            {
                list.Add(new IOError(EErrorType.FILE_CORRUPT, Translatable.CreateTranslated(T._("The file is empty")), GetType().Name));
                return null;
            }
            try
            {
                using (var ms = new MemoryStream(data))
                    return ManagedTreeItem.ReadXml(ms);
            }
            catch (InvalidOperationException e)
            {
                // When the exception wraps another one, the wrapped message is shown (one level
                // deep); otherwise the exception's own message is used. The exception is kept in
                // the error as well.
                list.Add(new IOError(EErrorType.FILE_CORRUPT, Translatable.CreateTranslated(T._("The file is no valid configuration: {0}", (e.InnerException ?? e).Message)), GetType().Name, e));
                return null;
            }
        }

        public MemoryStream GenerateData(ManagedTreeItem item)
        {
            if (item == null)
                return null;
            var ms = new MemoryStream();
            item.SaveXml(ms);
            // Rewound so the caller can read the XML from the start without seeking first.
            ms.Position = 0;
            return ms;
        }

        /// <summary>True if the data is the XML form of a managed tree.</summary>
        public bool IsManagedTree(byte[] data)
        {
            if (data == null || data.Length == 0)
                return false;
            try
            {
                using (var reader = XmlReader.Create(new MemoryStream(data)))
                {
                    reader.MoveToContent();
                    // Only the first element after the prolog is looked at, and only its local
                    // name, so a namespace prefix on the root does not change the answer.
                    return reader.NodeType == XmlNodeType.Element && reader.LocalName == "ManagedTreeItem";
                }
            }
            catch (XmlException)
            {
                // Malformed XML just means "not a managed tree" here; no error is reported.
                return false;
            }
        }
    }
}
