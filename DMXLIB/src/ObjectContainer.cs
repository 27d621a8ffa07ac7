using System;

namespace DMXLIB
{
	/// <summary>
	/// A choice offered to the user: the Text is shown, the Tag is the value behind it. Both cross
	/// .NET Remoting inside an ObjectContainerWrapper, so the Tag must be serializable too.
	/// </summary>
	[Serializable]
	public class ObjectContainer
	{
		public ObjectContainer(string text, object tag)
		{
			Text = text;
			Tag = tag;
		}

		public string Text { get; private set; }

		public object Tag { get; private set; }

		public override string ToString()
		{
			return Text;
		}

		/// <summary>
		/// The Tag of a container, or the value itself when it is no container.
		/// </summary>
		public static T ToValue<T>(object value)
		{
			var container = value as ObjectContainer;
			return (T)(container != null ? container.Tag : value);
		}
	}
}
