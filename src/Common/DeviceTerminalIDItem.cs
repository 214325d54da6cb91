/*
 * One assignment of a terminal ID and enable string to a device serial number, serialized as an
 * element of the list that DeviceTerminalIDClass stores.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
	public class DeviceTerminalIDItem
	{
		#region Variablen
		private int terminalID = 0;
		/// <summary>
		/// Starts as empty rather than null, so a new item can be compared with Equals before
		/// anything is assigned.
		/// </summary>
		private string uniqueDeviceId = string.Empty;
		private string terminalEnableString = string.Empty;
		#endregion

		#region Properties
		public int TerminalID
		{
			get
			{
				return terminalID;
			}
			set
			{
				terminalID = value;
			}
		}

		public string UniqueDeviceId
		{
			get
			{
				return uniqueDeviceId;
			}
			set
			{
				uniqueDeviceId = value;
			}
		}

		public string TerminalEnableString
		{
			get
			{
				return terminalEnableString;
			}
			set
			{
				terminalEnableString = value;
			}
		}
		#endregion

		/// <summary>
		/// Two items are equal only when ID, serial number and enable string all match;
		/// DeviceTerminalIDClass.Equals relies on this for each entry.
		/// </summary>
		public override bool Equals(object obj)
		{
			DeviceTerminalIDItem convertedObject = obj as DeviceTerminalIDItem;
			if (convertedObject == null)
			{
				return base.Equals(obj);
			}
			else
			{
				return (this.terminalID == convertedObject.terminalID && this.uniqueDeviceId.Equals(convertedObject.uniqueDeviceId) && this.terminalEnableString.Equals(convertedObject.terminalEnableString));
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// The enable string is left out of the text.
			return "ID: " + terminalID + ", Seriennummer: " + uniqueDeviceId;
		}
	}
}
