using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>Loads and saves resources (kernel side and GUI side).</summary>
    public interface IResourceManager
    {
        int FileHandleBlocksize { get; }
        string getTempResourceFilename();
        string getTempResourceFilepath();

        LumosResource loadResource(EResourceAccess access, EResourceType type, LumosResourceMetadata name);
        LumosResource loadResource(EResourceAccess access, EResourceType type, ELoadFlags flags, LumosResourceMetadata name);
        /// <returns>the name under which it was saved, or null</returns>
        string saveResource(EResourceType type, LumosResource data);
        bool existsResource(EResourceType type, LumosResourceMetadata name);
        ReadOnlyCollection<LumosResourceMetadata> allResources(EResourceType type);

        byte[] loadResource(EResourceDataType type, string name);
        /// <summary>Named data read from the given source (e.g. a log file of this program or of the kernel).</summary>
        byte[] loadResource(EResourceDataType type, EResourceSource source, string name);
        bool saveResource(EResourceDataType type, string name, byte[] data);
        bool existsResource(EResourceDataType type, string name);
        ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type);
        IEnumerable<LumosDataMetadata> diffResources(EResourceDataType type, bool compareContent);
        bool deleteResourceReference(EResourceDataType type, string name);

        string openBinaryFileHandle(EResourceAccess access, EResourceType type, LumosResourceMetadata name);
        byte[] readData(int length, string handle);
        void writeData(byte[] data, string handle);
        void closeBinaryFileHandle(string handle);
    }

    /// <summary>Gives named data resources of some kinds (e.g. generated images).</summary>
    public interface IResourceProvider
    {
        string Name { get; }
        bool existsResource(EResourceDataType type, string name);
        ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type);
        byte[] loadResource(EResourceDataType type, string name);
    }

    /// <summary>An open resource file, read or written in blocks.</summary>
    public interface IFileHandle : System.IDisposable
    {
        string Handle { get; }
        EResourceAccess Access { get; }
        EResourceType Type { get; }
        LumosResourceMetadata Name { get; }
        void Write(byte[] data);
        byte[] Read(int length);
    }
}
