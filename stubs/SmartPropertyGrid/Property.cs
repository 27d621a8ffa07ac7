// Stand-in for VisualHint SmartPropertyGrid: the grid's rows (Property), their values (PropertyValue)
// and the enumerators that walk them. Only the members the GUI calls, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
	/// <summary>One row of the grid: a category (no Value) or a property (with a Value).</summary>
	public class Property
	{
		internal readonly PropertyGrid Grid;
		internal Property ParentProperty;
		internal readonly List<Property> ChildList = new List<Property>();
		internal readonly Dictionary<string, PropertyValue> ExtraValues = new Dictionary<string, PropertyValue>();
		internal bool IsCategory;
		internal bool Visible = true;

		internal Property(PropertyGrid grid, int id, string displayName)
		{
			Grid = grid;
			Id = id;
			DisplayName = displayName;
		}

		public int Id { get; private set; }
		public string DisplayName { get; set; }
		public string Comment { get; set; }
		public object Tag { get; set; }
		public PropertyValue Value { get; internal set; }
		public bool Expanded { get; internal set; } = true;
		public PropertyLook Look { get; set; }
		public PropertyFeel Feel { get; set; }

		internal int Depth
		{
			get { return ParentProperty == null ? 0 : ParentProperty.Depth + 1; }
		}

		/// <summary>Adds a second value to the row (e.g. a unit), read from and written to
		/// <paramref name="propertyName"/> of <paramref name="target"/>.</summary>
		public PropertyValue AddValue(string key, object target, string propertyName, params Attribute[] attributes)
		{
			var value = PropertyValue.ForTarget(this, target, propertyName, attributes);
			ExtraValues[key] = value;
			return value;
		}

		internal PropertyValue GetValue(string key)
		{
			PropertyValue value;
			return ExtraValues.TryGetValue(key, out value) ? value : null;
		}
	}

	/// <summary>The value of a row: either a property of a target object or a value the grid keeps
	/// itself (managed).</summary>
	public class PropertyValue
	{
		public enum DrawValueIn
		{
			Grid,
			InPlaceCtrl
		}

		public enum ValueValidationResult
		{
			/// <summary>The new value failed a validator.</summary>
			ValidatorFailed,
			/// <summary>The text could not be converted, or the target refused the value.</summary>
			ExceptionByTypeConverter,
			/// <summary>After a refused value the edit was left and the previous value kept.</summary>
			ErrorRejectAutoRetry,
			/// <summary>After a refused value the user entered a value that was accepted.</summary>
			ErrorRejectUserRetry
		}

		private readonly Property owner;
		private readonly PropertyDescriptor descriptor;
		internal PropertyDescriptor Descriptor { get { return descriptor; } }
		private readonly Type managedType;
		private object managedValue;
		internal readonly AttributeCollection Attributes;

		private PropertyValue(Property owner, object target, PropertyDescriptor descriptor, Type managedType, object managedValue, Attribute[] attributes)
		{
			this.owner = owner;
			TargetInstance = target;
			this.descriptor = descriptor;
			this.managedType = managedType;
			this.managedValue = managedValue;
			var all = new List<Attribute>();
			if (descriptor != null) all.AddRange(descriptor.Attributes.Cast<Attribute>());
			// Attributes given to the grid win over those of the descriptor.
			foreach (var a in attributes ?? new Attribute[0])
			{
				all.RemoveAll(c => c.TypeId.Equals(a.TypeId));
				all.Add(a);
			}
			Attributes = new AttributeCollection(all.ToArray());
			if (descriptor != null) ReadOnly = descriptor.IsReadOnly;
			BackColor = Color.Empty;
			ImageIndex = -1;
		}

		internal static PropertyValue ForTarget(Property owner, object target, string propertyName, Attribute[] attributes)
		{
			var descriptor = TypeDescriptor.GetProperties(target)[propertyName];
			if (descriptor == null)
				throw new ArgumentException("No property " + propertyName + " on " + target.GetType(), "propertyName");
			return new PropertyValue(owner, target, descriptor, null, null, attributes);
		}

		internal static PropertyValue Managed(Property owner, Type type, object value, Attribute[] attributes)
		{
			return new PropertyValue(owner, null, null, type, value, attributes);
		}

		public object TargetInstance { get; private set; }
		public object Tag { get; set; }
		public bool ReadOnly { get; set; }
		public Color BackColor { get; set; }
		public ImageList ImageList { get; set; }
		public int ImageIndex { get; set; }

		public PropertyMetaValue MetaValue
		{
			get { return new PropertyMetaValue(GetValue()); }
		}

		internal Property Owner
		{
			get { return owner; }
		}

		/// <summary>Declared type, or the type of the current value when only object is declared.</summary>
		internal Type ValueType
		{
			get
			{
				Type t = descriptor != null ? descriptor.PropertyType : managedType;
				if (t == typeof(object))
				{
					object v = GetValue();
					if (v != null) t = v.GetType();
				}
				return t;
			}
		}

		public object GetValue()
		{
			return descriptor != null ? descriptor.GetValue(TargetInstance) : managedValue;
		}

		/// <summary>Sets the value through the grid's edit path (validation, changing/changed events).</summary>
		public bool SetValue(object value)
		{
			return owner.Grid.CommitValue(this, value);
		}

		internal void Store(object value)
		{
			if (descriptor != null) descriptor.SetValue(TargetInstance, value);
			else managedValue = value;
		}

		internal TypeConverter Converter
		{
			get
			{
				var attr = Attributes[typeof(TypeConverterAttribute)] as TypeConverterAttribute;
				if (attr != null && !string.IsNullOrEmpty(attr.ConverterTypeName))
				{
					Type t = Type.GetType(attr.ConverterTypeName);
					// Converters such as EnumConverter take the type they convert.
					if (t != null && t.GetConstructor(new[] { typeof(Type) }) != null) return (TypeConverter)Activator.CreateInstance(t, ValueType);
					if (t != null) return (TypeConverter)Activator.CreateInstance(t);
				}
				return TypeDescriptor.GetConverter(ValueType ?? typeof(string));
			}
		}

		internal System.Drawing.Design.UITypeEditor Editor
		{
			get
			{
				var attr = Attributes[typeof(EditorAttribute)] as EditorAttribute;
				Type t = attr != null ? Type.GetType(attr.EditorTypeName) : null;
				if (t != null) return (System.Drawing.Design.UITypeEditor)Activator.CreateInstance(t);
				if (ValueType == null) return null;
				return TypeDescriptor.GetEditor(ValueType, typeof(System.Drawing.Design.UITypeEditor)) as System.Drawing.Design.UITypeEditor;
			}
		}

		internal PropertyValidatorBase Validator
		{
			get
			{
				var attr = Attributes[typeof(PropertyValidatorAttribute)] as PropertyValidatorAttribute;
				return attr != null ? attr.Validator : null;
			}
		}

		internal PropertyValueDisplayedAsAttribute DisplayedAs
		{
			get { return Attributes[typeof(PropertyValueDisplayedAsAttribute)] as PropertyValueDisplayedAsAttribute; }
		}

		internal ITypeDescriptorContext Context
		{
			get { return new PropertyTypeDescriptorContext(owner.Grid, this); }
		}

		/// <summary>The values a drop-down list offers, with the text shown for each; null if the
		/// value is edited as text.</summary>
		internal List<KeyValuePair<object, string>> StandardValues()
		{
			Type type = ValueType;
			var shown = DisplayedAs;
			IList<object> values = null;
			var conv = Converter;
			if (type != null && type.IsEnum)
				values = Enum.GetValues(type).Cast<object>().ToList();
			else if (conv.GetStandardValuesSupported(Context))
			{
				var std = conv.GetStandardValues(Context);
				if (std != null) values = std.Cast<object>().ToList();
			}
			else if (type == typeof(bool))
				values = new object[] { true, false };
			if (values == null) return null;
			var result = new List<KeyValuePair<object, string>>();
			for (int i = 0; i < values.Count; i++)
				result.Add(new KeyValuePair<object, string>(values[i], shown != null ? shown.TextFor(values[i], i) : conv.ConvertToString(Context, values[i])));
			return result;
		}

		/// <summary>The text the grid shows for the current value.</summary>
		public string DisplayString
		{
			get
			{
				object v = GetValue();
				var shown = DisplayedAs;
				var std = shown != null ? StandardValues() : null;
				if (std != null)
					foreach (var pair in std)
						if (Equals(pair.Key, v)) return pair.Value;
				if (v == null) return string.Empty;
				try { return Converter.ConvertToString(Context, v); }
				catch (Exception) { return v.ToString(); }
			}
		}
	}

	/// <summary>The raw value behind a <see cref="PropertyValue"/>.</summary>
	public class PropertyMetaValue
	{
		internal PropertyMetaValue(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	/// <summary>A position in a list of rows. Children, Parent and RightBound give new enumerators;
	/// MoveNext moves this one. Two enumerators are equal when they stand on the same row (or both
	/// at the end of the same list).</summary>
	public class PropertyEnumerator
	{
		internal readonly PropertyGrid Grid;
		internal readonly IList<Property> Items;
		internal readonly Property Owner;
		internal int Index;

		internal PropertyEnumerator(PropertyGrid grid, IList<Property> items, Property owner, int index)
		{
			Grid = grid;
			Items = items;
			Owner = owner;
			Index = index;
		}

		internal static PropertyEnumerator On(Property p)
		{
			var siblings = p.ParentProperty != null ? p.ParentProperty.ChildList : p.Grid.Roots;
			return new PropertyEnumerator(p.Grid, siblings, p.ParentProperty, siblings.IndexOf(p));
		}

		public Property Property
		{
			get { return Index >= 0 && Index < Items.Count ? Items[Index] : null; }
		}

		public PropertyEnumerator Parent
		{
			get
			{
				Property p = Property != null ? Property.ParentProperty : Owner;
				return p == null ? null : On(p);
			}
		}

		public PropertyEnumerator Children
		{
			get
			{
				var p = Property;
				return new PropertyEnumerator(Grid, p != null ? p.ChildList : new List<Property>(), p, 0);
			}
		}

		public PropertyEnumerator RightBound
		{
			get { return new PropertyEnumerator(Grid, Items, Owner, Items.Count); }
		}

		public int Depth
		{
			get { return Property != null ? Property.Depth : Owner != null ? Owner.Depth + 1 : 0; }
		}

		/// <summary>Number of rows this enumerator walks.</summary>
		public int Count
		{
			get { return Items.Count; }
		}

		public PropertyEnumerator MoveNext()
		{
			if (Index < Items.Count) Index++;
			return this;
		}

		public override bool Equals(object obj)
		{
			var other = obj as PropertyEnumerator;
			if (other == null) return false;
			if (Property != null || other.Property != null) return Property == other.Property;
			return Items == other.Items;
		}

		public override int GetHashCode()
		{
			return Property != null ? Property.GetHashCode() : Items.GetHashCode();
		}

		public static bool operator ==(PropertyEnumerator a, PropertyEnumerator b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(PropertyEnumerator a, PropertyEnumerator b)
		{
			return !(a == b);
		}
	}

	/// <summary>Walks the rows the grid shows, depth first, skipping hidden rows and the children
	/// of collapsed rows.</summary>
	public class PropertyVisibleDeepEnumerator : PropertyEnumerator
	{
		internal PropertyVisibleDeepEnumerator(PropertyGrid grid, IList<Property> visibleRows, int index)
			: base(grid, visibleRows, null, index)
		{
		}
	}
}
