using System;

namespace DMXLIB.ValueTypes
{
	/// <summary>
	/// A parameter value that names an item (device, group, executor, scene list, ...) by its ID;
	/// the property grid picks it from a list of the items by name and number.
	/// </summary>
	[Serializable]
	public class NameNumberIDValue
	{
		public NameNumberIDValue(string id)
		{
			ID = id;
		}

		public string ID { get; private set; }

		public static explicit operator string(NameNumberIDValue value)
		{
			return value == null ? null : value.ID;
		}

		public static explicit operator NameNumberIDValue(string id)
		{
			return id == null ? null : new NameNumberIDValue(id);
		}

		public override bool Equals(object obj)
		{
			var o = obj as NameNumberIDValue;
			return o != null && string.Equals(ID, o.ID);
		}

		public override int GetHashCode()
		{
			return ID == null ? 0 : ID.GetHashCode();
		}

		public override string ToString()
		{
			return ID ?? string.Empty;
		}
	}
}
