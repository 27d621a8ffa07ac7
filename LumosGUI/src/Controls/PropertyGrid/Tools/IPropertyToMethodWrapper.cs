namespace Lumos.GUI.Controls.PropertyGrid.Tools
{
	/// <summary>
	/// A grid row object that reads and writes a property through delegates; the UI editors reach
	/// the edited object through WrappedObject.
	/// </summary>
	public interface IPropertyToMethodWrapper
	{
		object WrappedObject { get; }
	}

	public delegate object PropertyGetDelegate<T>(T property);

	/// <summary>
	/// Returns whether the value was taken.
	/// </summary>
	public delegate bool PropertySetDelegate<T>(T property, object value);

	public delegate bool PropertyTestDelegate<T>(T property, object value);
}
