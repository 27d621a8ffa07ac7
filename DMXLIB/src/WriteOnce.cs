/*
 * Holds a value that may be assigned only once. A second assignment through Value throws. Reading
 * before assignment either throws or returns the stored default, depending on throwWhenNull.
 * HasValue, not a null check, marks assignment, so assigning default(T) still counts as set.
 */
using System;

namespace DMXLIB
{
	[Serializable]
	public sealed class WriteOnce<T>
	{
		private T value;
		private readonly string valueName;
		private readonly bool throwWhenNull;
		private readonly T _default;

		/// <summary>
		/// This overload defaults to throwing on a read before assignment.
		/// </summary>
		public WriteOnce(string valueName)
			: this(valueName, true)
		{
		}

		public WriteOnce(string valueName, bool throwWhenNull)
			: this(valueName, throwWhenNull, default(T))
		{
		}

		public WriteOnce(string valueName, bool throwWhenNull, T _default)
		{
			this.valueName = valueName;
			this.throwWhenNull = throwWhenNull;
			this._default = _default;
		}

		#region Methods

		/// <summary>
		/// Implicitly convert a nullable variable to its value type
		/// </summary>
		/// <param name="value">The value to convert.</param>
		public static implicit operator T(WriteOnce<T> value) { return value.Value; }

		/// <summary>
		///	Returns a string representation of this object.
		/// </summary>
		public override string ToString()
		{
			// ValueOrDefault is used so ToString never throws; it prints "null" when the value or
			// the default is null.
			return (ValueOrDefault != null ? ValueOrDefault.ToString() : "null");
		}

		#endregion

		#region Properties

		public bool HasValue { get; private set; }

		public T Value
		{
			get
			{
				if (!HasValue)
				{
					if (throwWhenNull)
						throw new InvalidOperationException(valueName + " not set");
					else
						return _default;
				}
				else
					return value;
			}
			set
			{
				// The check comes before the assignment, so a rejected second write leaves the
				// first value in place.
				if (HasValue)
					throw new InvalidOperationException(valueName + " already set");
				HasValue = true;
				this.value = value;
			}
		}

		private T ValueOrDefault
		{
			get
			{
				return (HasValue ? value : _default);
			}
		}

		#endregion
	}
}
