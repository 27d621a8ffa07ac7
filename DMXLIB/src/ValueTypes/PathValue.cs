using System;

namespace DMXLIB.ValueTypes
{
	/// <summary>
	/// A folder path as a parameter value; the property grid edits it with a folder browser.
	/// </summary>
	[Serializable]
	public class PathValue
	{
		public PathValue(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public static explicit operator string(PathValue value)
		{
			return value == null ? null : value.Path;
		}

		public static explicit operator PathValue(string path)
		{
			return path == null ? null : new PathValue(path);
		}

		public override bool Equals(object obj)
		{
			var o = obj as PathValue;
			return o != null && string.Equals(Path, o.Path);
		}

		public override int GetHashCode()
		{
			return Path == null ? 0 : Path.GetHashCode();
		}

		public override string ToString()
		{
			return Path ?? string.Empty;
		}
	}
}
