/*
 * Extends the resource manager with a query that returns log file metadata, with flags that
 * include or leave out local and remote entries.
 */
using org.symefen.lumos.Kernel.Resource;
using System.Collections.Generic;

namespace Lumos.GUI.Resource
{
    public interface IGUIResourceManager : IResourceManager
    {
        #region LogFiles 

        IEnumerable<LumosDataMetadata> allLogfiles(bool includeLocal, bool includeRemote);

        #endregion
    }
}
