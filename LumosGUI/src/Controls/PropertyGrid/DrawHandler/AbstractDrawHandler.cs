/*
 * Base for property-grid draw handlers. It holds the grid, the id of the grid property the handler
 * owns and a list of child handlers. When a grid property changes, propertyChanged matches its id
 * against that id, and parentPropertyChanged then refreshes the image of an enum-valued property
 * and passes the call down to every sub-handler. Dispose is passed down the same way. Subclasses
 * supply drawing, removal and category switching.
 */
using System;
using System.Collections.Generic;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using org.symefen.lumos.Kernel.PropertyType;
using VisualHint.SmartPropertyGrid;
using PropertyGrid = Lumos.GUI.Controls.LumosPropertyGrid;
namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler {
	public abstract class AbstractDrawHandler : IPropertyDrawHandler
	{
		protected readonly LumosPropertyGrid grid;
		/// <summary>
		/// Id of the grid property this handler owns, compared with Property.Id in propertyChanged
		/// and passed to grid.FindProperty in parentPropertyChanged.
		/// </summary>
		protected int propEnum;
		protected readonly List<IPropertyDrawHandler> subHandlers = new List<IPropertyDrawHandler>();
		protected AbstractDrawHandler(LumosPropertyGrid grid) {
			this.grid = grid;
		}

		public abstract int drawProperty(PropertyEnumerator root, out List<PropertyBag> subProperties);
		public abstract void removeProperty();
		public abstract int CategoryCount { get; }

		public virtual void Dispose() {
			foreach(IPropertyDrawHandler handler in SubHandlers) handler.Dispose();
		}

		public virtual void propertyChanged(PropertyEnumerator propEnum) {
			// The parameter hides the field, so propEnum here is the changed property and
			// this.propEnum is the handler's own id.
			if (propEnum.Property == null) return;
			if(propEnum.Property.Id == this.propEnum) {
				parentPropertyChanged();
			}
		}

		public virtual void parentPropertyChanged() {
			//UI Image update
			PropertyEnumerator parent = grid.FindProperty(propEnum);
			if (parent.Property != null) {
				IEnumObject enumo = parent.Property.Value.GetValue() as IEnumObject;
				if (enumo != null && parent.Property.Value.ImageList != null) {
					// IndexOfKey gives -1 when no image is keyed by the enum's ID, and that -1 is
					// assigned unchanged.
					int index = parent.Property.Value.ImageList.Images.IndexOfKey(enumo.ID);
					parent.Property.Value.ImageIndex = index;
				}
				//Sub Handlers
				for(int i = 0;i < subHandlers.Count;i++) subHandlers[i].parentPropertyChanged();
			}
		}

		public abstract void switchCategory();

		protected void AddSubHandler(IPropertyDrawHandler subHandler) {
			// The Contains check keeps a handler from being registered twice, so it is notified
			// and disposed only once.
			if(!subHandlers.Contains(subHandler)) subHandlers.Add(subHandler);
		}

		protected IEnumerable<IPropertyDrawHandler> SubHandlers {
			get { return subHandlers; }
		}
	}
}
