using System;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    /// <summary>An attachable (effect, preset...) on a property value, and the sub-property it is bound to (null or empty: the whole value).</summary>
    [Serializable]
    public class AttachedAttachable
    {
        // Kept as object and cast on reading: under Mono a remote attachable that came in a field is known as the
        // interface only once it is cast (storing it uncast into a list of the interface fails).
        private readonly object attachable;

        public AttachedAttachable(IGUIPropertyAttachable attachable, string attachedToSubProperty)
        {
            this.attachable = attachable;
            AttachedToSubProperty = attachedToSubProperty;
        }

        public IGUIPropertyAttachable Attachable { get { return (IGUIPropertyAttachable)attachable; } }

        public string AttachedToSubProperty { get; private set; }
    }
}
