/*
 * Base class for modules that writes log lines headed by the module's Prefix, so "SM" and "text"
 * give "SM: text". Until Prefix is set, lines start with ": ". LogException writes the exception
 * with no prefix.
 */
using System;

using IXSALIA.Logging;

namespace IXSALIA.Industrial.Timemaster.Common
{
	/// <summary>
	/// Basisklasse der Module: Logausgaben mit dem Präfix des Moduls
	/// </summary>
	public class TM6BaseClass
	{
		private string prefix = string.Empty;

		public string Prefix
		{
			get
			{
				return prefix;
			}
			set
			{
				prefix = value;
			}
		}

		public void LogItRelease(string text)
		{
			Logger.AddToLog(string.Format("{0}: {1}", prefix, text));
		}

		public void LogErrorRelease(string text)
		{
			Logger.AddErrorToLog(string.Format("{0}: {1}", prefix, text));
		}

		public static void LogException(Exception ex)
		{
			Logger.AddExceptionToLog(ex);
		}
	}
}
