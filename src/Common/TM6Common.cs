/*
 * Holds the terminal's network, midnight-reset and password settings, and works out the
 * directories the program uses. The settings are read from and written to tmplus6Settings.xml with
 * XmlSerializer. One shared instance is loaded lazily through ValuesFromXml under a static lock
 * and kept until LoadNewFromXml discards it and reads the file again. A missing or unreadable file
 * gives default values instead of an exception. Callers change properties on the instance and call
 * WriteToXml to store them. Passwords are kept encoded and are decoded on read with CryptMethods.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using IXSALIA.Logging;

namespace IXSALIA.Industrial.Timemaster.Common
{
	/// <summary>
	/// Einstellungen des Terminals (tmplus6Settings.xml) und seine Pfade
	/// </summary>
	public class TM6Common
	{
		/// <summary>
		/// Guards valuesFromXml for both the first lazy load and a forced reload.
		/// </summary>
		private static object lockobj = new object();

		#region Variablen

		private static TM6Common valuesFromXml = null;

		/// <summary>
		/// These field defaults (false, empty strings) stay in effect when the file is missing or
		/// unreadable, because LoadFromXml then returns a fresh instance.
		/// </summary>
		private bool dhcpEnabled = false;
		private string ip = string.Empty;
		private string subnetMask = string.Empty;
		private string gatewayIP = string.Empty;
		private bool resetAttendanceStatusAtMidnight = false;
		private string passwordTableau = string.Empty;
		private string passwordSystem = string.Empty;

		#endregion

		public class stringLibrary
		{
		}

		#region Properties

		/// <summary>
		/// This is a singleton. The values are loaded at the first access and then cached.
		/// </summary>
		public static TM6Common ValuesFromXml
		{
			// The first access loads the file, and later accesses return the same object, so a
			// change made through one caller is seen by all callers until a reload.
			get
			{
				lock (lockobj)
				{
					if (valuesFromXml == null)
					{
						valuesFromXml = LoadFromXml();
					}
					return valuesFromXml;
				}
			}
		}

		public bool DHCPEnabled
		{
			get
			{
				return dhcpEnabled;
			}
			set
			{
				dhcpEnabled = value;
			}
		}

		public string IP
		{
			get
			{
				return ip;
			}
			set
			{
				ip = value;
			}
		}

		public string SubnetMask
		{
			get
			{
				return subnetMask;
			}
			set
			{
				subnetMask = value;
			}
		}

		public string GatewayIP
		{
			get
			{
				return gatewayIP;
			}
			set
			{
				gatewayIP = value;
			}
		}

		public bool ResetAttendanceStatusAtMidnight
		{
			get
			{
				return resetAttendanceStatusAtMidnight;
			}
			set
			{
				resetAttendanceStatusAtMidnight = value;
			}
		}

		/// <summary>
		/// Tableau-Passwort, verschlüsselt (CryptMethods)
		/// </summary>
		public string PasswordTableau
		{
			get
			{
				return passwordTableau;
			}
			set
			{
				passwordTableau = value;
			}
		}

		/// <summary>
		/// System-Passwort, verschlüsselt (CryptMethods)
		/// </summary>
		public string PasswordSystem
		{
			get
			{
				return passwordSystem;
			}
			set
			{
				passwordSystem = value;
			}
		}

		/// <summary>
		/// CryptString is its own inverse, so applying it to the stored encoded text gives the
		/// plain password. Null or empty gives an empty string. The property is get-only, so
		/// XmlSerializer does not write it.
		/// </summary>
		public string DecodedPasswordTableau
		{
			get
			{
				return String.IsNullOrEmpty(passwordTableau) ? string.Empty : CryptMethods.CryptString(passwordTableau);
			}
		}

		public string DecodedPasswordSystem
		{
			get
			{
				return String.IsNullOrEmpty(passwordSystem) ? string.Empty : CryptMethods.CryptString(passwordSystem);
			}
		}

		/// <summary>
		/// Verzeichnis des Programms
		/// </summary>
		public static string AppDataPath
		{
			get
			{
				return AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		public static bool IamTerminal
		{
			get
			{
				// Running on Windows CE is what marks the program as running on the terminal.
				return Environment.OSVersion.Platform == PlatformID.WinCE;
			}
		}

		/// <summary>
		/// Flash-Verzeichnis des Terminals, außerhalb des Terminals das Verzeichnis des Programms
		/// </summary>
		public static string NandFlashPath
		{
			get
			{
				return IamTerminal ? "\\NandFlash" : AppDataPath;
			}
		}

		/// <summary>
		/// Verzeichnis der Logdateien, mit abschließendem Trennzeichen
		/// </summary>
		public static string LoggingPath
		{
			get
			{
				string path = NandFlashPath;
				// Ensures a trailing separator, so "\NandFlash" becomes "\NandFlash\". A base
				// directory that already ends with one is left unchanged.
				if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					path += Path.DirectorySeparatorChar;
				}
				return path;
			}
		}

		#endregion

		#region Funktionen

		/// <summary>
		/// coredll.dll is the Windows CE system library, so this import targets the terminal.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "SetCursor", SetLastError = true)]
		private static extern IntPtr SetCursor(IntPtr hCursor);

		public static void HideHourglass()
		{
			// A null cursor handle removes the displayed cursor, which hides the hourglass.
			SetCursor(IntPtr.Zero);
		}

		/// <summary>
		/// Drops the cached instance and reloads it. The lock is reentrant, so ValuesFromXml can
		/// take lockobj again inside it. References obtained earlier still point to the old object.
		/// </summary>
		public static TM6Common LoadNewFromXml()
		{
			lock (lockobj)
			{
				valuesFromXml = null;
				return ValuesFromXml;
			}
		}

		private static TM6Common LoadFromXml()
		{
			string filePath = GetSettingsXMLFilePath();
			if (File.Exists(filePath))
			{
				try
				{
					XmlSerializer xmlFormat = new XmlSerializer(typeof(TM6Common));
					using (TextReader reader = new StreamReader(filePath))
					{
						// Values absent from the XML keep the field defaults of the newly created
						// object.
						return (TM6Common)xmlFormat.Deserialize(reader);
					}
				}
				catch (Exception e)
				{
					Logger.AddExceptionToLog(e);
					Logger.AddErrorToLog(string.Format("TM6Common.LoadFromXml: {0} kann nicht gelesen werden. Standardwerte werden verwendet.", filePath));
				}
			}
			// Reached when the file is missing or could not be read, so the result is never null.
			return new TM6Common();
		}

		/// <summary>
		/// Overwrites the file with this instance's public read/write properties. Returns the path,
		/// or null after logging a failure. It locks this object, not lockobj.
		/// </summary>
		public string WriteToXml()
		{
			lock (this)
			{
				try
				{
					string filePath = GetSettingsXMLFilePath();
					using (TextWriter writer = new StreamWriter(filePath))
					{
						XmlSerializer xmlFormat = new XmlSerializer(typeof(TM6Common));
						xmlFormat.Serialize(writer, this);
					}
					return filePath;
				}
				catch (Exception e)
				{
					Logger.AddExceptionToLog(e);
					return null;
				}
			}
		}

		static private string GetSettingsXMLFilePath()
		{
			return Path.Combine(NandFlashPath, "tmplus6Settings.xml");
		}

		#endregion
	}
}
