/*
 * Writes each error as one line on standard error; the exception-first overloads pass the
 * exception as the details after the message.
 */
using System;

namespace Dratavo.Logging
{
	public static class Logger
	{
		public static void Error(Exception ex)
		{
			Error(ex, null);
		}

		public static void Error(Exception ex, string message)
		{
			Error(message, ex);
		}

		public static void Error(string message, object details)
		{
			Console.Error.WriteLine("ERROR: " + message + " " + details);
		}
	}
}
