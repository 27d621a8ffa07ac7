/*
 * Pairs an ObjectContainer with a string ID. Equality and hash code use only the ID, so wrappers
 * with equal IDs match in sets and dictionaries, while ToString shows the member.
 */
using System;

namespace DMXLIB
{
	[Serializable]
	public class ObjectContainerWrapper
	{
		public readonly string ID;
		public readonly ObjectContainer Member;

		public ObjectContainerWrapper(string id, ObjectContainer member)
		{
			ID = id;
			Member = member;
		}

		public override string ToString()
		{
			return Member.ToString();
		}

		public override bool Equals(object obj)
		{
			var o = obj as ObjectContainerWrapper;
			if (o != null)
				return o.ID.Equals(ID);
			else
				return false;
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}
	}
}
