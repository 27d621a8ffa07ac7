/*
 * Shows one stored resource as a leaf in the project explorer. Its small and large icon keys are
 * the matching prefix plus the resource's file extension, and they are computed through callbacks
 * passed to the base class. The ID is the full resource name, the shown name is only its file-name
 * part, and Details is set once to the resource type's name.
 */
using System.IO;

using LumosLIB.GUI.Windows.ProjectExplorer;

using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Windows
{
    internal class FileNode : AbstractExplorerNode
    {
        private readonly LumosResourceMetadata resource;

        /// <summary>
        /// For a resource named "media/show.csv" both icon keys end in ".csv".
        /// </summary>
        public FileNode(LumosResourceMetadata resource)
            : base(() =>
            {
                return AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_SMALL + Path.GetExtension(resource.Name);
            },
            () =>
            {
                return AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_LARGE + Path.GetExtension(resource.Name);
            })
        {
            this.resource = resource;

            ELumosResourceType t = resource.Type;
            Details = t.ToString();
        }

        #region ProjectExplorerItem

        public override string ID
        {
            get { return resource.Name; }
        }

        public override string ContentFQN
        {
            get { return resource.FQN; }
        }

        public override bool SetNameAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// The setter ignores any value, consistent with SetNameAllowed being false.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return Path.GetFileName(resource.Name);
            }
            set
            {
            }
        }

        /// <summary>
        /// Deletes by saving a zero-length data resource under the same name through the resource
        /// manager, and always returns true.
        /// </summary>
        public override bool deleteItem()
        {
            byte[] b = new byte[0];
            LumosResource res = new LumosResource(resource.Name, b);
            Lumos.GUI.Resource.ResourceManager.getInstance().saveResource(EResourceType.DATA, res);
            return true;
        }

        #endregion ProjectExplorerItem

        public string Details { get; private set; }
    }
}
