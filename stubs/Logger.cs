// Stand-in for IXSALIA.Logging, the terminal's logging library: time-stamped lines
// to the opened file and, with LogConsole, to the console.
using System;
using System.IO;

namespace IXSALIA.Logging
{
	public static class Logger
	{
		private static object lockobj = new object();
		private static StreamWriter writer = null;
		private static bool logConsole = false;

		public static bool LogConsole
		{
			get { return logConsole; }
			set { logConsole = value; }
		}

		public static void OpenSafe(string path)
		{
			lock (lockobj)
			{
				Close();
				try
				{
					writer = new StreamWriter(path, true);
					writer.AutoFlush = true;
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(string.Format("Logdatei {0} kann nicht geöffnet werden: {1}", path, ex.Message));
				}
			}
		}

		public static void Close()
		{
			lock (lockobj)
			{
				if (writer != null)
				{
					writer.Dispose();
					writer = null;
				}
			}
		}

		public static void AddToLog(string text)
		{
			Write(string.Empty, text);
		}

		public static void AddErrorToLog(string text)
		{
			Write("FEHLER: ", text);
		}

		public static void AddExceptionToLog(Exception ex)
		{
			AddExceptionToLog(ex, true, true);
		}

		public static void AddExceptionToLog(Exception ex, bool withStackTrace, bool asError)
		{
			if (ex != null)
				Write(asError ? "FEHLER: " : string.Empty, withStackTrace ? ex.ToString() : ex.Message);
		}

		private static void Write(string kind, string text)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, kind, text);
			lock (lockobj)
			{
				if (writer != null)
					writer.WriteLine(line);
				if (logConsole)
					Console.WriteLine(line);
			}
		}
	}
}
