/*
 * Decides whether a medium presented at a terminal is accepted by looking it up in the database.
 * It returns a new event that copies the request fields and adds the staff ID and a permission.
 */
using IXSALIA.Industrial.Timemaster.Common;
using IXSALIA.Industrial.Timemaster.Dispatcher;
using IXSALIA.Industrial.Timemaster.Database;
using IXSALIA.Industrial.Timemaster.Hardware;

namespace IXSALIA.Industrial.Timemaster.StateMachine
{
	public class AccessClass : TM6BaseClass
	{
		DispatcherClient client;
		Database.Database db;

		/// <summary>
		/// The dispatcher client is stored but is not used by CheckPermission.
		/// </summary>
		public AccessClass(DispatcherClient aclient, Database.Database adb)
		{
			Prefix="ACCESS";
			client=aclient;
			db=adb;
		}
		public DispatcherEventData CheckPermission(DispatcherEventData eventData)
		{
			// The request fields are copied so the reply carries the same terminal, medium, mode
			// and timestamp.
			DispatcherEventData result = new DispatcherEventData(4420);

			result.BookingType = eventData.BookingType;
			result.TerminalID = eventData.TerminalID;
			result.MediaID = eventData.MediaID;
			result.MediaType = eventData.MediaType;
			result.Mode = eventData.Mode;
			result.TimeStamp = eventData.TimeStamp;
			result.Text = eventData.Text;

			int mediaTypeValue;
			// Employee numbers are looked up with the BarcodeType.NONE value; every other medium
			// uses its own MediaType value.
			if (eventData.MediaType == MediaType.EMPLOYEE_NUMBER)
				mediaTypeValue = (int)BarcodeType.NONE;
			else
				mediaTypeValue = (int)(eventData.MediaType);

			// Medium in Mitarbeiter- und Sonderkartenstamm suchen
			var rec = db.GetPermission(eventData.MediaID, mediaTypeValue);

			if (rec.Valid)
			{
				// Mitarbeiternummer gefunden
				result.StaffID = rec.StaffID;
				// In any mode not listed here, Permission is left as the constructor set it.
				switch (eventData.Mode)
				{
				case DispatcherEventData.GuiMode.ATTENDANCE_MACHINE:
				case DispatcherEventData.GuiMode.PAY_TIME_MACHINE:
					// Only booking types 4 and 8 depend on OfficialAbsenceAllowed; every other
					// booking type is allowed.
					if (eventData.BookingType == 4
						|| eventData.BookingType == 8)
					{
						// B.A.: kommt!
						if (!rec.OfficialAbsenceAllowed)
							// B.A. nicht erlaubt: Zugriffsverweigerung!
							result.Permission = DispatcherEventData.AccessPermission.DENIAL;
						else
							// B.A. erlaubt: Zugriffsberechtigung!
							result.Permission = DispatcherEventData.AccessPermission.ALLOWED;
					}
					else
						// no B.A.: Zugriffsberechtigung!
						result.Permission = DispatcherEventData.AccessPermission.ALLOWED;
					break;
				// A known medium on a master data terminal is always allowed.
				case DispatcherEventData.GuiMode.MASTER_DATA_TERMINAL:
					result.Permission = DispatcherEventData.AccessPermission.ALLOWED;
					break;
				case DispatcherEventData.GuiMode.ATTENDANCE_BOARD:
					if (rec.AttendanceBoardAllowed)
						// Anwesenheitstafelberechtigung: Zugriffsberechtigung!
						result.Permission = DispatcherEventData.AccessPermission.ALLOWED;
					else
						// keine Anwesenheitstafelberechtigung: Zugriffsverweigerung!
						result.Permission = DispatcherEventData.AccessPermission.DENIAL;
					break;
				}
			}
			else
			{
				// Mitarbeiternummer nicht gefunden
				result.Permission = DispatcherEventData.AccessPermission.UNKNOWN_JOB_OR_STAFF;
			}
			return result;
		}
	}
}
