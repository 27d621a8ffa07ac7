using System;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    /// <summary>An attachable (effect, preset...) on a property value, and the sub-property it is bound to (null or empty: the whole value).</summary>
    [Serializable]
    public class AttachedAttachable
    {
        public AttachedAttachable(IGUIPropertyAttachable attachable, string attachedToSubProperty)
        {
            Attachable = attachable;
            AttachedToSubProperty = attachedToSubProperty;
        }

        public IGUIPropertyAttachable Attachable { get; private set; }

        public string AttachedToSubProperty { get; private set; }
    }
}
