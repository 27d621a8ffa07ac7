/*
 * Base class for handlers that draw content in a LumosPropertyGrid. Subclasses register
 * IPropertyDrawHandler instances through AddHandler, and Dispose or ClearHandlers disposes each
 * registered handler and empties the list. ViewMode can be read by anyone but set only by
 * subclasses. By default the detail hooks request automatic details and supply no detail text.
 */
using System;
using System.Collections.Generic;
using Lumos.GUI.Controls.PropertyGrid.DrawHandler;
using LumosLIB.GUI.Windows.PropertyGrid;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls
{
	public abstract class AbstractGridContentDrawHandler : IDisposable
	{
		protected readonly LumosPropertyGrid grid;

		private string viewMode = null;
		private readonly List<IPropertyDrawHandler> handlers = new List<IPropertyDrawHandler>();

		protected AbstractGridContentDrawHandler( LumosPropertyGrid grid)
		{
			this.grid = grid;
		}

		public string ViewMode
		{
			get { return viewMode; }
			protected set { viewMode = value; }
		}

		public virtual void Dispose()
		{
			ClearHandlers();
		}

		protected void AddHandler(IPropertyDrawHandler handler)
		{
			handlers.Add( handler );
		}

		protected void ClearHandlers()
		{
			// Each handler is disposed before the list is emptied, so a later AddHandler starts
			// from an empty list.
			foreach (IPropertyDrawHandler h in handlers) h.Dispose();
			handlers.Clear();
		}
		public virtual void InformSelectedObjectNull()
		{
		}

		#region ICustomDrawHandler
		public virtual bool AutoDetails
		{
			get { return true; }
		}
		public virtual String getDetails(ValueValidationEventArgs args)
		{
			return null;
		}
		#endregion ICustomDrawHandler
	}
}
