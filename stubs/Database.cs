// Stand-in for IXSALIA.Industrial.Timemaster.Database, the terminal's database: one XML file
// (root TimemasterDatabase.DatabaseContent), read when the Database is created, saved on each insert.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using IXSALIA.Industrial.Timemaster.Dispatcher;
using IXSALIA.Industrial.Timemaster.TimemasterDatabase;

namespace IXSALIA.Industrial.Timemaster.TimemasterDatabase
{
	public class DatabaseContent
	{
		public List<Database.Database.StaffMasterRecord> Staff = new List<Database.Database.StaffMasterRecord>();
		public List<Database.Database.BookingRecord> Bookings = new List<Database.Database.BookingRecord>();
	}
}

namespace IXSALIA.Industrial.Timemaster.Database
{
	public class TimeBooking
	{
		public int StaffID;
		public DateTime BookingTimestamp;
		public int BookingType;
		public int MediaID;
		public MediaType MediaType;
		public int DeviceID;
		public int RebookedDepartment;

		public override string ToString()
		{
			return string.Format("StaffID={0}, {1:dd.MM.yy HH:mm}, BookingType={2}, MediaID={3}", StaffID, BookingTimestamp, BookingType, MediaID);
		}
	}

	public class StaffInfoData
	{
		public double UrlaubAnspruchGesamt;
		public double UrlaubAnspruchNormal;
		public double UrlaubAnspruchRestVorjahr;
		public double UrlaubAnspruchZusatz;
		public double UrlaubAusbezahlt;
		public double UrlaubGenommen;
		public double UrlaubGeplant;
		public double UrlaubNichtGenommen;
		public double UrlaubNichtGeplant;
	}

	public class TerminalText
	{
		public string Text1;
		public string Text2;
		public string Text3;
		public string Text4;
	}

	public class Database
	{
		public class MediumRecord
		{
			[XmlAttribute]
			public int MediaID;
			[XmlAttribute]
			public MediaType MediaType;
		}

		public class DailyBalancesRecord
		{
			public double PreviousDay1;
			public double PreviousDay2;
			public double PreviousDay3;
			public double PreviousDay4;
		}

		public class StaffMasterRecord
		{
			public int StaffID;
			public string DisplayName;
			public List<MediumRecord> Media = new List<MediumRecord>();
			public bool OfficialAbsenceAllowed;
			public bool AttendanceBoardAllowed;
			public int AttendanceStatus;
			public double Balance;
			public double SumPresence;
			public double VacationEntitlement;
			public double RemainingVacationDays;
			public string StaffMessage;
			public bool ShowDailyBalances;
			public DailyBalancesRecord DailyBalances = new DailyBalancesRecord();
			public StaffInfoData Info = new StaffInfoData();
			public TerminalText TerminalText;
		}

		public class PermissionRecord
		{
			public bool Valid;
			public int StaffID;
			public bool OfficialAbsenceAllowed;
			public bool AttendanceBoardAllowed;
		}

		public class BookingRecord : TimeBooking
		{
			public bool Evaluated;
		}

		public class AttendanceStatusRecord
		{
			public int Status;
		}

		private string fileName;
		private DatabaseContent content;

		public Database(string afileName)
		{
			fileName = afileName;
			if (File.Exists(fileName))
			{
				using (StreamReader reader = new StreamReader(fileName))
					content = (DatabaseContent)new XmlSerializer(typeof(DatabaseContent)).Deserialize(reader);
			}
			else
				content = new DatabaseContent();
		}

		public StaffMasterRecord GetStaffMaster(int staffID)
		{
			lock (content)
			{
				foreach (StaffMasterRecord staff in content.Staff)
				{
					if (staff.StaffID == staffID)
						return staff;
				}
			}
			return null;
		}

		public PermissionRecord GetPermission(int mediaID, int mediaType)
		{
			PermissionRecord result = new PermissionRecord();
			lock (content)
			{
				foreach (StaffMasterRecord staff in content.Staff)
				{
					foreach (MediumRecord medium in staff.Media)
					{
						if (medium.MediaID == mediaID && (int)medium.MediaType == mediaType)
						{
							result.Valid = true;
							result.StaffID = staff.StaffID;
							result.OfficialAbsenceAllowed = staff.OfficialAbsenceAllowed;
							result.AttendanceBoardAllowed = staff.AttendanceBoardAllowed;
							return result;
						}
					}
				}
			}
			return result;
		}

		public StaffInfoData GetStaffInfo(int staffID)
		{
			StaffMasterRecord staff = GetStaffMaster(staffID);
			return staff != null ? staff.Info : new StaffInfoData();
		}

		public TerminalText GetTerminalText(int staffID)
		{
			StaffMasterRecord staff = GetStaffMaster(staffID);
			return staff != null ? staff.TerminalText : null;
		}

		public AttendanceStatusRecord GetStaffAttendanceStatus(int staffID)
		{
			StaffMasterRecord staff = GetStaffMaster(staffID);
			AttendanceStatusRecord result = new AttendanceStatusRecord();
			if (staff != null)
				result.Status = staff.AttendanceStatus;
			return result;
		}

		/// <summary>
		/// Die letzten count Buchungen des Mitarbeiters, neueste zuerst.
		/// </summary>
		public List<BookingRecord> GetLastBookingsStaffID(int count, int staffID)
		{
			List<BookingRecord> result = new List<BookingRecord>();
			lock (content)
			{
				foreach (BookingRecord booking in content.Bookings)
				{
					if (booking.StaffID == staffID)
						result.Add(booking);
				}
			}
			result.Sort(delegate(BookingRecord a, BookingRecord b) { return b.BookingTimestamp.CompareTo(a.BookingTimestamp); });
			if (result.Count > count)
				result.RemoveRange(count, result.Count - count);
			return result;
		}

		public bool InsertTimeBooking(TimeBooking booking, bool evaluated, object transaction)
		{
			BookingRecord record = new BookingRecord();
			foreach (FieldInfo field in typeof(TimeBooking).GetFields())
				field.SetValue(record, field.GetValue(booking));
			record.Evaluated = evaluated;
			lock (content)
			{
				content.Bookings.Add(record);
				try
				{
					using (StreamWriter writer = new StreamWriter(fileName))
						new XmlSerializer(typeof(DatabaseContent)).Serialize(writer, content);
				}
				catch (IOException)
				{
					content.Bookings.Remove(record);
					return false;
				}
			}
			return true;
		}
	}
}
