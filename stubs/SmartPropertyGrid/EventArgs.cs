// Stand-in for VisualHint SmartPropertyGrid: the event arguments the grid raises.
using System;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
	public class PropertyEventArgs : EventArgs
	{
		public PropertyEventArgs(PropertyEnumerator propEnum)
		{
			PropertyEnum = propEnum;
		}

		public PropertyEnumerator PropertyEnum { get; private set; }
	}

	public class PropertySelectedEventArgs : PropertyEventArgs
	{
		public PropertySelectedEventArgs(PropertyEnumerator propEnum) : base(propEnum) { }
	}

	public class PropertyCreatedEventArgs : PropertyEventArgs
	{
		public PropertyCreatedEventArgs(PropertyEnumerator propEnum) : base(propEnum) { }
	}

	public class PropertyChangedEventArgs : PropertyEventArgs
	{
		public PropertyChangedEventArgs(PropertyEnumerator propEnum) : base(propEnum) { }
	}

	public class PropertyButtonClickedEventArgs : PropertyEventArgs
	{
		public PropertyButtonClickedEventArgs(PropertyEnumerator propEnum) : base(propEnum) { }
	}

	public class PropertyChangingEventArgs : PropertyEventArgs
	{
		public PropertyChangingEventArgs(PropertyEnumerator propEnum, object newValue) : base(propEnum)
		{
			NewValue = newValue;
		}

		public object NewValue { get; private set; }
		public bool Cancel { get; set; }
	}

	public class PropertyExpandingEventArgs : PropertyEventArgs
	{
		public PropertyExpandingEventArgs(PropertyEnumerator propEnum, bool expand) : base(propEnum)
		{
			Expand = expand;
		}

		public bool Expand { get; private set; }
		/// <summary>Set to true to keep the row as it is.</summary>
		public bool Handled { get; set; }
	}

	public class PropertyExpandedEventArgs : PropertyEventArgs
	{
		public PropertyExpandedEventArgs(PropertyEnumerator propEnum, bool expanded) : base(propEnum)
		{
			Expanded = expanded;
		}

		public bool Expanded { get; private set; }
	}

	public class SPGMouseEventArgs : PropertyEventArgs
	{
		public SPGMouseEventArgs(PropertyEnumerator propEnum, MouseEventArgs mouse) : base(propEnum)
		{
			Mouse = mouse;
		}

		public MouseEventArgs Mouse { get; private set; }
	}

	public class ValueValidationEventArgs : PropertyEventArgs
	{
		public ValueValidationEventArgs(PropertyEnumerator propEnum, object value, PropertyValue.ValueValidationResult result, Exception exception)
			: base(propEnum)
		{
			Value = value;
			ValueValidationResult = result;
			Exception = exception;
		}

		public object Value { get; private set; }
		public PropertyValue.ValueValidationResult ValueValidationResult { get; private set; }
		public Exception Exception { get; private set; }
	}

	public class InPlaceCtrlCreatedEventArgs : EventArgs
	{
		public InPlaceCtrlCreatedEventArgs(Control ctrl)
		{
			InPlaceCtrl = ctrl;
		}

		public Control InPlaceCtrl { get; private set; }
	}

	public class InPlaceCtrlVisibleEventArgs : PropertyEventArgs
	{
		public InPlaceCtrlVisibleEventArgs(PropertyEnumerator propEnum, Control ctrl) : base(propEnum)
		{
			InPlaceCtrl = ctrl;
		}

		public Control InPlaceCtrl { get; private set; }
	}
}
