using System;

namespace LumosLIB.Attributes
{
    /// <summary>The (translatable) text that describes an enum value or member to the user.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ParameterDescriptionAttribute : Attribute
    {
        public ParameterDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
