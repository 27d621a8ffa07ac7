using System;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>Where a resource is kept (decides its folder, see <see cref="FileDatasourceConstants"/>).</summary>
    public enum EResourceType
    {
        BINARY,
        FIXTURE_BINARIES,
        CONFIG,
        SETTINGS,
        LAYOUT,
        // the window layouts are saved as LAYOUT and read back as INTERNAL: one store
        INTERNAL = LAYOUT,
        DDF,
        PROJECT,
        ProjectData,
        SESSION_RESOURCE,
        GLOBAL_RESOURCE,
        FILE,
        DATA,
        TEMP,
        RES_FILE
    }

    /// <summary>Kind of a named data resource (images, icons, logs...).</summary>
    public enum EResourceDataType
    {
        IMAGE,
        IMAGE_DATA,
        BITMAP,
        Png,
        ICON,
        CUSTOMICON,
        GUIIMAGEDEFINITION,
        Picu,
        DDF,
        LOG,
        AUDIO,
        RESOURCE,
        TRACK
    }

    /// <summary>How a resource is opened.</summary>
    [Flags]
    public enum EResourceAccess
    {
        Read = 1,
        WRITE = 2,
        CREATE = 4,
        MEMORY = 8,
        ToOpen = 16,
        MANAGED_ONLY = 32,
        MANUAL_REMOTE = 64,
        PROJECT = 128,
        Kernel = 256,
        MACHINE = 512
    }

    /// <summary>What the data of a resource is.</summary>
    public enum ELumosResourceType
    {
        /// <summary>Decided by the content.</summary>
        AUTO,
        MANAGED_TREE,
        BINARY,
        FILE,
        CONFIG,
        DDF,
        PROJECT,
        ProjectData,
        Settings,
        APPDATA,
        RESOURCE_INTERNAL,
        RESOURCE_LOCAL,
        SESSION_RESOURCE
    }

    [Flags]
    public enum ELoadFlags
    {
        NONE = 0,
        /// <summary>Go on after errors in the data; they are reported with the resource.</summary>
        IGNORE_ERRORS = 1
    }

    public enum EResourceSource
    {
        GUI,
        KERNEL,
        USER_ALLUSER
    }
}
