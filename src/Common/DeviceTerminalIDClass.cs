/*
 * Keeps the list of assigned terminals (serial number, terminal ID, enable string) and a customer
 * number, stored in an XML file through XmlSerializer. A static cache holds one instance loaded
 * from that file, either from flash storage when the file exists there or from the application
 * data folder. Loading logs problems and falls back to an empty instance, and it deletes a file
 * that cannot be read. The instance computes the expected enable string for a serial number from
 * the serial, a fixed module value and the decoded customer number, and then compares it with the
 * stored string.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using IXSALIA.Logging;

namespace IXSALIA.Industrial.Timemaster.Common
{
	public class DeviceTerminalIDClass
	{
		/// <summary>
		/// Guards the cache reset and every read through LoadFromXml(string); WriteToXml locks the
		/// instance instead.
		/// </summary>
		private static object lockobj = new object();
		/// <summary>
		/// Static fields initialise in the order they are written, so this must stay above
		/// terminalModulStr4, whose initialiser reads it.
		/// </summary>
		private static int terminalModul = 218;
		/// <summary>
		/// Computed once from terminalModul; GetTerminalFreigabeStr appends it after the padded
		/// number.
		/// </summary>
		private static string terminalModulStr4 = GetTerminalModulStr();

		#region Variablen

		/// <summary>
		/// Cache filled lazily by LoadFromXml(); only LoadNewFromXml clears it, so writing to the
		/// file does not refresh it.
		/// </summary>
		private static DeviceTerminalIDClass valuesFromXml = null;

		private DeviceTerminalIDItem[] assignedIds = null;
		private string customerID = null;
		/// <summary>
		/// Derived in the CustomerID setter. XmlSerializer calls that setter when it loads, so a
		/// loaded instance already has this set.
		/// </summary>
		private int decryptedCustomerID = 0;

		#endregion

		#region Properties

		/// <summary>
		/// This is a singleton. The values are loaded at the first access and then cached.
		/// </summary>
		public static DeviceTerminalIDClass ValuesFromXml
		{
			get
			{
				return LoadFromXml();
			}
		}

		public int DecryptedCustomerID
		{
			get { return decryptedCustomerID; }
		}

		public DeviceTerminalIDItem[] AssignedIds
		{
			get
			{
				return assignedIds;
			}
			set
			{
				assignedIds = value;
			}
		}

		public string CustomerID
		{
			get
			{
				return customerID;
			}
			set
			{
				customerID = value;
				// int.Parse throws a FormatException when the decoded text is not numeric; a null
				// or empty result gives 0.
				string decryptedCustomerIDStr = CryptMethods.LicCryptString(customerID);
				if (!String.IsNullOrEmpty(decryptedCustomerIDStr))
				{
					decryptedCustomerID = int.Parse(decryptedCustomerIDStr);
				}
				else
				{
					decryptedCustomerID = 0;
				}
			}
		}

		public static string TerminalAuthenticationFileDebug
		{
			get { return "TerminalAuthDebug.xml"; }
		}
		public static string TerminalAuthenticationFileFirmware
		{
			get { return "TerminalAuthFirmware.xml"; }
		}
		public static string TerminalAuthenticationFileOld
		{
			get { return "tmplus6authentication.xml"; }
		}
		public static string TerminalAuthenticationFileSynchronization
		{
			get { return "TerminalAuthSync.xml"; }
		}
		internal static string TmPlus6ElvBackdoorFile
		{
			get { return "ED9CA180-4345-4834-8A83-1DD87A877D00.ELV"; }
		}
		#endregion

		#region Funktionen
		/// <summary>
		/// Clears the cache under the lock and reloads it from disk, so later ValuesFromXml calls
		/// see the current file.
		/// </summary>
		public static DeviceTerminalIDClass LoadNewFromXml()
		{
			DeviceTerminalIDClass result;
			lock (lockobj)
			{
				valuesFromXml = null;
				result = LoadFromXml();
			}
			return result;
		}


		/// <summary>
		/// Only tests whether the file deserializes. Any error, including a missing file, gives
		/// false, and the cache is left untouched.
		/// </summary>
		public static bool CheckConsistency()
		{
			string filename = GetTerminalIDsXMLFilePath();
			XmlSerializer xmlFormat = new XmlSerializer(typeof(DeviceTerminalIDClass));
			bool isOK;
			try
			{
				using (Stream xmlFile = (Stream)new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					xmlFormat.Deserialize(xmlFile);
					isOK = true;
				}
			}
			catch
			{
				isOK = false;
			}
			return isOK;
		}

		/// <summary>
		/// Compares against the cached file contents. A serial number with no entry, or a null
		/// list, counts as changed and returns true.
		/// </summary>
		public static bool EntryHasChangedForTerminal(DeviceTerminalIDItem terminalItem)
		{
			DeviceTerminalIDItem[] assignedIds = DeviceTerminalIDClass.LoadFromXml().AssignedIds;
			if (assignedIds != null)
			{
				foreach (DeviceTerminalIDItem assignedId in assignedIds)
				{
					if (assignedId.UniqueDeviceId.Equals(terminalItem.UniqueDeviceId))
					{
						return (assignedId.TerminalID != terminalItem.TerminalID) || !assignedId.TerminalEnableString.Equals(terminalItem.TerminalEnableString);
					}
				}
			}
			return true;
		}
		
		public static DeviceTerminalIDClass LoadFromXml()
		{
			// The null check and assignment run outside lockobj; only the file read inside
			// LoadFromXml(string) is locked.
			if (valuesFromXml == null)
			{
				valuesFromXml = LoadFromXml(GetTerminalIDsXMLFilePath());
			}
			return valuesFromXml;
		}
		/// <summary>
		/// Never returns null: a missing file and a file that cannot be read both give a new empty
		/// instance. A file that cannot be read is also deleted.
		/// </summary>
		public static DeviceTerminalIDClass LoadFromXml(string filePath)
		{
			DeviceTerminalIDClass result;
			lock (lockobj)
			{
				if (File.Exists(filePath))
				{
					try
					{
						XmlSerializer xmlFormat = new XmlSerializer(typeof(DeviceTerminalIDClass));
						using (FileStream xmlFile = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							using (TextReader reader = new StreamReader(xmlFile))
							{
								result = (DeviceTerminalIDClass)xmlFormat.Deserialize(reader);
							}
						}
					}
					catch (Exception e)
					{
						Logger.AddExceptionToLog(e);
						Logger.AddErrorToLog(string.Format("DeviceTerminalIDClass.LoadFromXml: {0} kann nicht gelesen werden. Standardwerte werden verwendet.", (object)filePath));
						result = new DeviceTerminalIDClass();
						// Checked again because the failure may have come from the file
						// disappearing; the delete is in its own try so a failed delete is only
						// logged.
						if (File.Exists(filePath))
						{
							Logger.AddErrorToLog(string.Format("Koruppte Datei {0} wird gelöscht.", (object)filePath));
							try
							{
								File.Delete(filePath);
							}
							catch (Exception ex)
							{
								Logger.AddExceptionToLog(ex, true, false);
							}
						}
					}
				}
				else
				{
					Logger.AddToLog(filePath + " existierte noch nicht. Standardwerte werden verwendet.");
					result = new DeviceTerminalIDClass();
				}
			}
			return result;
		}

		/// <summary>
		/// Unlike LoadFromXml this neither caches nor deletes; on any failure it logs and returns
		/// null.
		/// </summary>
		public static DeviceTerminalIDClass ReadFromXml(string filename)
		{
			DeviceTerminalIDClass values = null;
			try
			{
				XmlSerializer xmlFormat = new XmlSerializer(typeof(DeviceTerminalIDClass));
				using (TextReader reader = new StreamReader(filename))
				{
					values = (DeviceTerminalIDClass)xmlFormat.Deserialize(reader);
				}
			}
			catch
			{
				Logger.AddErrorToLog("DeviceTerminalIDClass.ReadFromXml: " + filename + " kann nicht gelesen werden.");
			}
			return values;
		}

		/// <summary>
		/// Linear search by exact string match; returns the first match or null.
		/// </summary>
		public DeviceTerminalIDItem GetUniqueDeviceId(string seriennummer)
		{
			DeviceTerminalIDItem result = null;
			if (this.assignedIds != null)
			{
				foreach (DeviceTerminalIDItem item in assignedIds)
				{
					if (item.UniqueDeviceId.Equals(seriennummer))
					{
						result = item;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// An existing serial only gets its TerminalID updated. A new one is appended by copying
		/// into an array one longer, and its enable string stays empty.
		/// </summary>
		public DeviceTerminalIDItem AddUniqueDeviceId(string seriennummer, int deviceID)
		{
			DeviceTerminalIDItem[] oldAssignedIds = assignedIds;
			var uniqueDeviceId = GetUniqueDeviceId(seriennummer);
			if (uniqueDeviceId == null)
			{
				uniqueDeviceId = new DeviceTerminalIDItem();
				uniqueDeviceId.UniqueDeviceId = seriennummer;
				uniqueDeviceId.TerminalID = deviceID;
				int j = 0;
				if (oldAssignedIds != null)
				{
					this.assignedIds = new DeviceTerminalIDItem[oldAssignedIds.Length + 1];
					oldAssignedIds.CopyTo(this.assignedIds, 0);
					j = oldAssignedIds.Length;
				}
				else
				{
					this.assignedIds = new DeviceTerminalIDItem[1];
				}
				this.assignedIds[j] = uniqueDeviceId;
			}
			else
			{
				uniqueDeviceId.TerminalID = deviceID;
			}
			return uniqueDeviceId;
		}
		
		/// <summary>
		/// Returns the enable string before CryptString, whereas FreigabePruefen compares the
		/// encrypted form.
		/// </summary>
		public string CalculateCorrectTerminalEnableString(int uniqueDeviceID)
		{
			int terminalFreigabeNr = GetTerminalFreigabeNr(uniqueDeviceID);
			return GetTerminalFreigabeStr(terminalFreigabeNr);
		}
		
		public bool FreigabePruefen(DeviceTerminalIDItem item)
		{
			// A serial number that is not an integer counts as 0, so it is still checked rather
			// than rejected.
			int terminalSeriennummer;
			try
			{
				terminalSeriennummer = int.Parse(item.UniqueDeviceId);
			}
			catch
			{
				terminalSeriennummer = 0;
			}
			int terminalFreigabeNr = GetTerminalFreigabeNr(terminalSeriennummer);
			string terminalFreigabeStr = GetTerminalFreigabeStr(terminalFreigabeNr);
			terminalFreigabeStr = CryptMethods.CryptString(terminalFreigabeStr);
			return (terminalFreigabeStr.Equals(item.TerminalEnableString));
		}
		
		public string WriteToXml()
		{
			// The path is resolved again on each write, so the file goes to flash storage only if
			// a file already exists there. Returns null on failure.
			lock (this)
			{
				try
				{
					string filePath = GetTerminalIDsXMLFilePath();
					using (TextWriter writer = new StreamWriter(filePath))
					{
						XmlSerializer xmlFormat = new XmlSerializer(typeof(DeviceTerminalIDClass));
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
		/// <summary>
		/// Same as WriteToXml() but to a given path, reporting success as a bool.
		/// </summary>
		public bool WriteToXml(string filePath)
		{
			lock (this)
			{
				try
				{
					using (TextWriter writer = new StreamWriter(filePath))
					{
						XmlSerializer xmlFormat = new XmlSerializer(typeof(DeviceTerminalIDClass));
						xmlFormat.Serialize(writer, this);
					}
					return true;
				}
				catch (Exception e)
				{
					Logger.AddExceptionToLog(e);
					return false;
				}
			}
		}

		/// <summary>
		/// Equality uses the decoded customer number, not the raw CustomerID string, and compares
		/// the entries in order; two null lists count as equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			DeviceTerminalIDClass convertedObject = obj as DeviceTerminalIDClass;
			if (convertedObject == null)
			{
				return base.Equals(obj);
			}
			else
			{
				if (decryptedCustomerID != convertedObject.decryptedCustomerID)
					return false;
				else if (this.assignedIds == null && convertedObject.assignedIds != null)
					return false;
				else if (this.assignedIds != null && convertedObject.assignedIds == null)
					return false;
				else if (this.assignedIds == null)
					return true;
				else if (this.assignedIds.Length != convertedObject.assignedIds.Length)
					return false;
				else
				{
					for (int i = 0; i < assignedIds.Length; i++)
					{
						if (!assignedIds[i].Equals(convertedObject.assignedIds[i]))
							return false;
					}
					return true;
				}
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		static private string GetTerminalModulStr()
		{
			int modul = terminalModul ^ 937;
			string cjMod = modul.ToString();
			// The char '0' plus a string concatenates, giving the number with a leading zero.
			string modulstr = '0' + cjMod;
			return modulstr;
		}
		/// <summary>
		/// The flash path wins only if the file exists there; otherwise the application data path
		/// is returned, whether or not a file exists there.
		/// </summary>
		static private string GetTerminalIDsXMLFilePath()
		{
			string dataPath = TM6Common.NandFlashPath;
			string fullPath = Path.Combine(dataPath, "tmplus6TerminalIDs.xml");
			if (!File.Exists(fullPath))
			{
				dataPath = TM6Common.AppDataPath;
				fullPath = Path.Combine(dataPath, "tmplus6TerminalIDs.xml");
			}
			return fullPath;
		}

		public int GetTerminalFreigabeNr(int terminalSeriennummer)
		{
			int result = terminalSeriennummer ^ 647837;
			// + binds tighter than ^, so this is (result + (terminalModul << 8)) ^
			// decryptedCustomerID.
			result = result + (terminalModul << 8) ^ decryptedCustomerID;
			return result;
		}
		string GetTerminalFreigabeStr(int freigabeNummer)
		{
			// Left-padded to at least 8 characters, for example 1234 becomes "00001234". Longer or
			// negative values keep all their characters, which moves the module suffix further
			// along.
			string result = freigabeNummer.ToString();
			while (result.Length < 8)
			{
				result = '0' + result;
			}
			// Index 11 is read below, so the padded number and suffix together must be at least 12
			// characters.
			result += terminalModulStr4;
			// Builds 12 characters: indices 0 and 10 swap places, indices 2, 3, 6 and 8 are
			// shifted by fixed offsets, and the others keep their position.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(result[10]);
			sb.Append(result[1]);
			sb.Append((char)((byte)result[2] + 18));
			sb.Append((char)((byte)result[3] + 22));
			sb.Append(result[4]).Append(result[5]);
			sb.Append((char)((byte)result[6] + 28));
			sb.Append(result[7]);
			sb.Append((char)((byte)result[8] + 19));
			sb.Append(result[9]);
			sb.Append(result[0]);
			sb.Append(result[11]);
			return sb.ToString();
		}
		#endregion
	}
}
