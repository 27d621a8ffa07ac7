using System;

namespace LumosLIB.Kernel
{
    [Flags]
    public enum EGenericParameterOptions
    {
        None = 0,
        Readable = 1,
        Writeable = 2,
        Optional = 4,
        Browsable = 8,
        // the files give it alone to what the user edits (readable, writeable, shown)
        UserEditable = 16 | Readable | Writeable | Browsable,
        NotLinkable = 32,
        Linkable = 64,
        Input = 128,
        ReadOnlyInEditMode = 256,
        AllowConfigurationSave = 512,
        Default = Readable | Writeable | Browsable
    }
}
