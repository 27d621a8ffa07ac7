using System;

namespace LumosLIB.Attributes
{
    /// <summary>Marks an interface whose implementations are looked for when assemblies are scanned.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class AssemblyScanInterfaceAttribute : Attribute
    {
    }
}
