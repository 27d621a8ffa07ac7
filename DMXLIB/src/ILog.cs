using System;

namespace DMXLIB
{
	/// <summary>
	/// Logging abstraction that can be reimplemented for different external
	/// loggers.
	/// </summary>
	public interface ILog
	{
		/// <summary>
		/// true if verbose debugging messages are to be written by debug.
		/// Normally false.
		/// </summary>
		bool IsDebugEnabled { get; }
		/// <summary>
		/// Log a debugging message.  This is generally considered not
		/// meaningful unless debugging is enabled.
		/// </summary>
		/// <returns>
		/// true if the message was logged, false if not (due to filtering).
		/// </returns>
		/// <param name='message'>
		/// Standard format message.
		/// </param>
		/// <param name='parameters'>
		/// List of parameters to replace into the message string.
		/// </param>
		bool Debug(String message, params Object[] parameters);
		/// <summary>
		/// Log a debugging message with a standard format message, a list
		/// of parameters, and a C# exception to log.
		/// </summary>
		/// <returns>
		/// true if the message was logged, false if not (due to filtering).
		/// </returns>
		bool Debug(String message, Exception e, params Object[] parameters);
		/// <summary>
		/// true if informational messages are to be written using Info.
		/// </summary>
		bool IsInfoEnabled { get; }
		/// <summary>
		/// Log a normal information message with a standard message string
		/// and a list of parameters.
		/// </summary>
		/// <returns>
		/// true if the message was logged, false if not (due to filtering).
		/// </returns>
		bool Info(String message, params Object[] parameters);
		/// <summary>
		/// Log an informational message (not generally considered meaningful)
		/// with a standard message format string, a parameter list, and a C#
		/// exception that may be useful for debugging.
		/// </summary>
		/// <returns>
		/// true if the message was logged, false if not.
		/// </returns>
		bool Info(String message, Exception e, params Object[] parameters);
		/// <summary>
		/// true if warning messages are to be logged.  Probably TRUE.
		/// </summary>
		bool IsWarnEnabled { get; }
		/// <summary>
		/// Log a warning message.  The message string may contain standard
		/// message format placeholders to insert runtime values.
		/// </summary>
		/// <returns>
		/// true if the message was logged, false otherwise (e.g. filtering
		/// prevented it from being logged).
		/// </returns>
		bool Warn(String message, params Object[] parameters);
		/// <summary>
		/// Log a warning message that should contain more information than
		/// Warn as to why the warning was generated.  The message format
		/// string may contain format placeholders.
		/// </summary>
		/// <returns>
		/// true if the message was logged, false if it was not (e.g. filtering
		/// eliminated it).
		/// </returns>
		bool Warn(String message, Exception e, params Object[] parameters);
		/// <summary>
		/// true if error messages will be logged.  Probably TRUE.
		/// </summary>
		bool IsErrorEnabled { get; }
		/// <summary>
		/// Log an error that occured at some point.  This should be available in
		/// production scenarios, however parameters provided will give more
		/// details about the error.
		/// </summary>
		/// <returns>
		/// true if the error was logged, false if it was filtered out.
		/// </returns>
		bool Error(String message, params Object[] parameters);
		/// <summary>
		/// Log an error that occured.  In addition to the normal message and
		/// parameters arguments, a full C# Exception object may also be supplied
		/// that contains full stack information.
		/// </summary>
		/// <returns>
		/// true if the error was logged, false if the error was filtered out.
		/// </returns>
		bool Error(String message, Exception e, params Object[] parameters);
		/// <summary>
		/// true if fatal errors will be logged.  This is generally TRUE as long as the logger
		/// is enabled.
		/// </summary>
		bool IsFatalEnabled { get; }
		/// <summary>
		/// Log a fatal string.  Generally expected that the program itself has experienced
		/// an unrecoverable error at this point and is likely to terminate.
		/// </summary>
		/// <returns>
		/// True if the string was logged, false if it was filtered out prior to being logged.
		/// </returns>
		bool Fatal(String message, params Object[] parameters);
		/// <summary>
		/// Log a fatal error.  Must contain a full C# exception, and fills
		/// in the standard-format message with the provided parameters.
		/// </summary>
		/// <returns>
		/// True if the error was logged.
		/// </returns>
		bool Fatal(String message, Exception e, params Object[] parameters);
	}
}
