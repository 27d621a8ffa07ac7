using System;
using System.Runtime.Serialization;
using org.symefen.lumos.Kernel.Exceptions;

namespace Lumos.GUI.Controls.PropertyGrid.Converter
{
	/// <summary>
	/// Enthält die Informationen zu einer Ausnahme innerhalb der Converter
	/// </summary>
	[Serializable]
	public class ConverterException : LumosException
	{
		public readonly EConverterExceptionReason Reason;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConverterException"/> class.
		/// </summary>
		public ConverterException()
			: base()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ConverterException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="reason">The reason.</param>
		public ConverterException(string message, EConverterExceptionReason reason)
			: base(message)
		{
			Reason = reason;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConverterException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="reason">The reason.</param>
		/// <param name="innerException">The inner exception.</param>
		public ConverterException(string message, EConverterExceptionReason reason, Exception innerException)
			: base(message, innerException)
		{
			Reason = reason;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConverterException"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public ConverterException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
