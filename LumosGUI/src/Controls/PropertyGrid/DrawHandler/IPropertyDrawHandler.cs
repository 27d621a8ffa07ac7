using System;
using System.Collections.Generic;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.DrawHandler
{
	/// <summary>
	/// Draws one device property (and its sub properties) into the property grid and keeps the
	/// rows up to date.
	/// </summary>
	public interface IPropertyDrawHandler : IDisposable
	{
		/// <summary>
		/// Appends the rows under root and returns the grid ID of the property's own row; the rows
		/// of sub properties come back in subProperties.
		/// </summary>
		int drawProperty(PropertyEnumerator root, out List<PropertyBag> subProperties);

		void removeProperty();

		int CategoryCount { get; }

		void propertyChanged(PropertyEnumerator propEnum);

		void parentPropertyChanged();

		void switchCategory();
	}
}
