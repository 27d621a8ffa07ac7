using org.symefen.lumos.Kernel.Input;

namespace Lumos.GUI.Input
{
    /// <summary>
    /// Base Class for additional InputLayers
    /// </summary>
    public abstract class AbstractGUIInputLayer : AbstractInputLayer
    {
        /// <summary>
        /// Both constructors pass their arguments straight to the base layer.
        /// </summary>
        protected AbstractGUIInputLayer(InputID id)
            : base(id)
        {

        }

        protected AbstractGUIInputLayer(InputID id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// AddInputChannel kann für SubClasses nicht überschrieben werden
        /// Evtl müssen eigene Channel noch connected werden
        /// </summary>
        /// <param name="channel"></param>
        protected sealed override void AddInputChannel(IInputChannel channel)
        {
            // Sealed so subclasses cannot change how channels are added or removed. Both methods
            // only forward to the base layer.
            base.AddInputChannel(channel);
        }

        /// <summary>
        /// Kann für Subclasses nicht überschrieben werden
        /// </summary>
        /// <param name="channel"></param>
        protected sealed override void RemoveInputChannel(IInputChannel channel)
        {
            base.RemoveInputChannel(channel);
        }
    }
}
