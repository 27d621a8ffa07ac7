using System;
using System.Collections.Generic;
using Lumos.GUI.Controls.PropertyGrid;
using Lumos.GUI.Controls.PropertyGrid.DrawHandler;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls
{
    /// <summary>
    /// Abstract base class for a DrawHandler
    /// </summary>
    public abstract class AbstractDrawHandler : IDisposable
    {
        /// <summary>
        /// Grid Reference
        /// </summary>
        protected readonly LumosPropertyGrid grid;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="grid"><see cref="LumosPropertyGrid"/></param>
        protected AbstractDrawHandler(LumosPropertyGrid grid)
        {
            // The grid is kept for subclasses. Dispose never disposes it.
            this.grid = grid;
        }

        //specifies the active ViewMode of the DrawHandler
        private string viewMode;

        //our list of PropertyDrawHandlers
        private readonly List<IPropertyDrawHandler> handlers = new List<IPropertyDrawHandler>();

        #region Properties

        public string ViewMode
        {
            get { return viewMode; }
            // Only subclasses can change the view mode.
            protected set { viewMode = value; }
        }

        #endregion

        #region Handling Methods

        /// <summary>
        /// Call <code>Dispose()</code> of every <see cref="IPropertyDrawHandler"/>
        /// and remove them from the List.
        /// </summary>
        public virtual void Dispose()
        {
            // Only the handlers are disposed. The grid is left alone.
            ClearHandlers();
        }

        /// <summary>
        /// Add a new <see cref="IPropertyDrawHandler"/> to the internal List.
        /// </summary>
        protected void AddHandler(IPropertyDrawHandler handler)
        {
            handlers.Add(handler);
        }

        /// <summary>
        /// Disposes all <see cref="IPropertyDrawHandler"/> and clears the internal List
        /// </summary>
        protected void ClearHandlers()
        {
            // If one handler's Dispose throws, the list is not cleared. A second call on an empty
            // list does nothing.
            foreach (IPropertyDrawHandler h in handlers)
            {
                h.Dispose();
            }
            handlers.Clear();
        }

        /// <summary>
        /// Hook for when no object is selected. It does nothing by default.
        /// </summary>
        public virtual void InformSelectedObjectNull()
        {

        }

        /// <summary>
        /// Defaults to true. getDetails returns null unless overridden.
        /// </summary>
        public virtual bool AutoDetails
        {
            get { return true; }
        }

        public virtual string getDetails(ValueValidationEventArgs args)
        {
            return null;
        }

        #endregion

    }
}
