// Stands in for the Unity engine: Debug, the console log. Safe to call from several threads at once.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Log writes a line to standard output; LogWarning, LogError and LogException write to standard
	/// error, prefixed "Warning: ", "Error: " and "Exception: ". One message is written whole before
	/// another starts, whichever threads call.
	/// </summary>
	public class Debug
	{
		private static readonly object gate = new object();

		public static void Log(object message) { Write(false, null, message); }
		public static void LogError(object message) { Write(true, "Error: ", message); }
		public static void LogWarning(object message) { Write(true, "Warning: ", message); }

		/// <summary>Writes the exception with its type, message, inner exceptions and stack trace.</summary>
		public static void LogException(Exception exception)
		{
			Write(true, "Exception: ", exception == null ? "null" : exception.ToString());
		}

		private static void Write(bool toError, string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (gate)
			{
				TextWriter w = toError ? Console.Error : Console.Out;
				w.WriteLine(prefix == null ? text : prefix + text);
				w.Flush();
			}
		}
	}
}
