/*
 * Drives the state machine end to end over a real TCP connection: the test plays the dispatcher
 * and checks the exact event lines the machine sends back. Before each test the database file is
 * rewritten from DatabaseXml and the settings file is removed. InitStateMachine must then connect
 * and first ask for page 1, the value of SettingsClass.PAGE_MAIN. Lines are read in order, so each
 * expected line also proves that nothing else was sent before it. Parallel test runs are turned
 * off for the assembly because the tests share the AppDataPath files, the static
 * StateMachineClass.Instance, registry keys and port 49155.
 */
using System;
using System.IO;

using IXSALIA.Industrial.Timemaster.Common;
using IXSALIA.Industrial.Timemaster.Dispatcher;
using IXSALIA.Industrial.Timemaster.StateMachine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXSALIA.Industrial.Timemaster.Tests
{
	public class StateMachineTests : IDisposable
	{
		/// <summary>
		/// Staff 17 owns medium 4711 and may use the attendance board; staff 18 owns 4800 and may
		/// book official absence. All three bookings belong to staff 17: types 1 and 2 on one day,
		/// and type 0 on the next morning.
		/// </summary>
		public const string DatabaseXml = @"<DatabaseContent>
	<Staff>
		<StaffMasterRecord>
			<StaffID>17</StaffID>
			<DisplayName>Anna Muster</DisplayName>
			<Media><MediumRecord MediaID='4711' MediaType='Transponder1' /></Media>
			<AttendanceBoardAllowed>true</AttendanceBoardAllowed>
			<AttendanceStatus>2</AttendanceStatus>
			<Balance>-1.5</Balance>
			<SumPresence>7.75</SumPresence>
			<VacationEntitlement>30</VacationEntitlement>
			<RemainingVacationDays>12</RemainingVacationDays>
		</StaffMasterRecord>
		<StaffMasterRecord>
			<StaffID>18</StaffID>
			<DisplayName>Ben Beispiel</DisplayName>
			<Media><MediumRecord MediaID='4800' MediaType='Transponder1' /></Media>
			<OfficialAbsenceAllowed>true</OfficialAbsenceAllowed>
		</StaffMasterRecord>
	</Staff>
	<Bookings>
		<BookingRecord><StaffID>17</StaffID><BookingTimestamp>2026-12-10T08:00:00</BookingTimestamp><BookingType>1</BookingType></BookingRecord>
		<BookingRecord><StaffID>17</StaffID><BookingTimestamp>2026-12-10T16:30:00</BookingTimestamp><BookingType>2</BookingType></BookingRecord>
		<BookingRecord><StaffID>17</StaffID><BookingTimestamp>2026-12-11T08:00:00</BookingTimestamp><BookingType>0</BookingType></BookingRecord>
	</Bookings>
</DatabaseContent>";

		public static readonly string DatabaseFile = Path.Combine(TM6Common.AppDataPath, "tmplus6Database.xml");

		/// <summary>
		/// Port 0 lets the system pick a free port, which Port reads back for the ConfigClass
		/// below.
		/// </summary>
		private LoopbackDispatcher dispatcher = new LoopbackDispatcher(0);

		public StateMachineTests()
		{
			File.WriteAllText(DatabaseFile, DatabaseXml);
			File.Delete(Path.Combine(TM6Common.AppDataPath, "tmplus6Settings.xml"));
			TM6Common.LoadNewFromXml();
			// Terminal address 7 must come back as TerminalID in the booking event the machine
			// sends out.
			StateMachineClass.Instance = new StateMachineClass(new ConfigClass("localhost", dispatcher.Port, null, 49153, 3, new TerminalAddress(7), -1));
			Assert.True(StateMachineClass.Instance.InitStateMachine());
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());
		}

		public void Dispose()
		{
			StateMachineClass.Instance.Dispose();
			dispatcher.Dispose();
		}

		/// <summary>
		/// Parses a received line back into event data, so that single fields can be checked
		/// instead of the whole line.
		/// </summary>
		private DispatcherEventData Next(int kennung)
		{
			DispatcherEventData data = DispatcherEventData.FromByteArray(System.Text.Encoding.UTF8.GetBytes(dispatcher.Next()));
			Assert.Equal(kennung, data.EventKennung);
			return data;
		}

		[Fact]
		public void StartShowsMainPageAndShutdownEventEndsIt()
		{
			// 1002 is TMGeneralCodes.EventShutdown; the machine must set ShutdownEvent within ten
			// seconds.
			dispatcher.Send("EventKennung=1002");
			Assert.True(StateMachineClass.Instance.ShutdownEvent.WaitOne(10000));

			// Once the listener has stopped, nothing accepts on the old port, so a second machine
			// must report false from InitStateMachine rather than throw.
			int port = dispatcher.Port;
			dispatcher.Dispose();
			using (StateMachineClass unconnected = new StateMachineClass(new ConfigClass("localhost:" + port)))
			{
				Assert.False(unconnected.InitStateMachine());
			}
		}

		[Fact]
		public void MainWindowAnswersKeysAndSensorOnlyWhileActive()
		{
			TM6Common.ValuesFromXml.PasswordTableau = CryptMethods.CryptString("1234");
			// EVENT_GUI_ADMIN_PIN must switch to ADMIN_LOGIN mode and EVENT_GUI_TERMINAL_BOOKING
			// to SYSTEM mode, each with StateID 1. EVENT_LEAVE_STATE must return to the main page
			// each time.
			dispatcher.Send("EventKennung=5250");
			Assert.Equal("EventKennung=5110&Mode=ADMIN_LOGIN&StateID=1", dispatcher.Next());
			dispatcher.Send("EventKennung=4320");
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());
			dispatcher.Send("EventKennung=5260");
			Assert.Equal("EventKennung=5110&Mode=SYSTEM&StateID=1", dispatcher.Next());
			dispatcher.Send("EventKennung=4320");
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());

			// A booking key of type 8 followed by a sensor read must produce one class change. It
			// carries the key's booking type along with the sensor's terminal, medium and time
			// stamp.
			dispatcher.Send("EventKennung=5200&BookingType=8");
			dispatcher.Send("EventKennung=4110&MediaID=4711&MediaType=Transponder1&TerminalID=3&TimeStamp=2026-12-11T08:00:00");
			DispatcherEventData classChange = Next(5110);
			Assert.Equal(DispatcherEventData.MOPState.CLASS_CHANGE_OK, classChange.StateID);
			Assert.Equal(DispatcherEventData.GuiMode.ATTENDANCE_MACHINE, classChange.Mode);
			Assert.Equal(8, classChange.BookingType);
			Assert.Equal(3, classChange.TerminalID);
			Assert.Equal(MediaType.Transponder1, classChange.MediaType);
			Assert.Equal(4711, classChange.MediaID);
			Assert.Equal(new DateTime(2026, 12, 11, 8, 0, 0), classChange.TimeStamp);

			// not active any more: the sensor is ignored
			dispatcher.Send("EventKennung=4110&MediaID=4712&MediaType=Transponder1");
			// The next line read must be the main-page request caused by this leave event; an
			// answer to the second sensor read would arrive first and fail the check.
			dispatcher.Send("EventKennung=4320");
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());
		}

		[Fact]
		public void PermittedBookingIsStoredAndSentToTimeAccess()
		{
			// A permission request for staff 17's medium with Text 12. The 12 must come back as
			// RebookedDepartment, both in the outgoing booking and in the stored record.
			dispatcher.Send("EventKennung=4410&StateID=2&BookingType=1&MediaID=4711&MediaType=Transponder1&Mode=ATTENDANCE_MACHINE&TimeStamp=2026-12-11T12:00:00&Text=12");
			// Expected order: actuator Okay, then booking event 4620, then the main page.
			Assert.Equal("EventKennung=4210&ActuatorOutput=Okay", dispatcher.Next());
			DispatcherEventData booking = Next(4620);
			Assert.Equal(17, booking.StaffID);
			Assert.Equal(7, booking.TerminalID);
			Assert.Equal(12, booking.RebookedDepartment);
			Assert.Equal(1, booking.BookingType);
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());

			// A new Database reads the file again, so this proves the booking reached the disk.
			// Sorting newest first puts it at index 0, because it is later than the three loaded
			// bookings.
			Database.Database.BookingRecord stored = new Database.Database(DatabaseFile).GetLastBookingsStaffID(20, 17)[0];
			Assert.Equal(new DateTime(2026, 12, 11, 12, 0, 0), stored.BookingTimestamp);
			Assert.Equal(12, stored.RebookedDepartment);
			Assert.Equal(4711, stored.MediaID);
			Assert.False(stored.Evaluated);
		}

		[Fact]
		public void RefusedBookingFailsActuatorAndShowsError()
		{
			// Booking type 4 is refused for this medium in attendance mode, and medium 999 belongs
			// to no one. Both requests must fail the actuator, send an error text as event 5160
			// and return to the main page.
			dispatcher.Send("EventKennung=4410&StateID=2&BookingType=4&MediaID=4711&MediaType=Transponder1&Mode=ATTENDANCE_MACHINE");
			Assert.Equal("EventKennung=4210&ActuatorOutput=Fail", dispatcher.Next());
			Assert.Equal("keine Berechtigung: 4711", Next(5160).Text);
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());

			dispatcher.Send("EventKennung=4410&StateID=2&BookingType=1&MediaID=999&MediaType=Transponder1&Mode=ATTENDANCE_MACHINE");
			Assert.Equal("EventKennung=4210&ActuatorOutput=Fail", dispatcher.Next());
			Assert.Equal("Transponder unbekannt: 999", Next(5160).Text);
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());
			// Still the three bookings from DatabaseXml: neither refused request may be stored.
			Assert.Equal(3, new Database.Database(DatabaseFile).GetLastBookingsStaffID(20, 17).Count);
		}

		/// <summary>
		/// lastPair is the expected line for the type-0 booking. With the midnight reset off it
		/// sits in the second column after "--:--"; with the reset on it sits in the first column.
		/// </summary>
		[Theory]
		[InlineData(false, "11.12.26       --:-- 0 08:00")]
		[InlineData(true, "11.12.26 0 08:00     --:--")]
		public void StaffOfficeShowsInfoPageWithBookingPairs(bool resetAtMidnight, string lastPair)
		{
			TM6Common.ValuesFromXml.ResetAttendanceStatusAtMidnight = resetAtMidnight;
			// StateID 3 asks for the staff info page instead of a booking; it is expected as event
			// 5170 with PageID 3.
			dispatcher.Send("EventKennung=4410&StateID=3&BookingType=1&MediaID=4711&MediaType=Transponder1&Mode=ATTENDANCE_MACHINE");
			Assert.Equal("EventKennung=4210&ActuatorOutput=Okay", dispatcher.Next());
			DispatcherEventData page = Next(5170);
			Assert.Equal(3, page.PageID);
			// Balance -1.5 and SumPresence 7.75 must appear as -1:30 and 7:45, the conversion
			// StringFromHours is tested with below. The record has no staff message, so the
			// default text is expected.
			Assert.Contains("%%Mitarbeitername%%Anna Muster%%Personalnummer%%17%%Zeitausweisnr%%4711%%Zeitkonto%%-1:30%%Istzeit%%7:45", page.Text);
			Assert.Contains("%%Urlaubsanspruch%%30%%Resturlaub%%12%%", page.Text);
			Assert.Contains("%%StaffMessageTerminal1%%Es liegt keine Nachricht vor.%%", page.Text);
			Assert.Contains("%%Bookings%%10.12.26 Kommen 08:00 Gehen 16:30\r\n" + lastPair + "%%DailyBalances%%Vortag 1: --:--\r\n", page.Text);

			// the info page is closed by the GUI
			dispatcher.Send("EventKennung=4320&StateID=3");
			Assert.Equal("EventKennung=5100&PageID=1", dispatcher.Next());
		}
	}

	/// <summary>
	/// Each row pairs a mode, booking type and medium with the rights of the staff member who owns
	/// that medium in DatabaseXml; medium 999 belongs to no one.
	/// </summary>
	public class AccessRulesTests
	{
		[Theory]
		[InlineData(DispatcherEventData.GuiMode.ATTENDANCE_MACHINE, 1, 4711, DispatcherEventData.AccessPermission.ALLOWED)]
		[InlineData(DispatcherEventData.GuiMode.ATTENDANCE_MACHINE, 4, 4711, DispatcherEventData.AccessPermission.DENIAL)]
		[InlineData(DispatcherEventData.GuiMode.PAY_TIME_MACHINE, 8, 4711, DispatcherEventData.AccessPermission.DENIAL)]
		[InlineData(DispatcherEventData.GuiMode.ATTENDANCE_MACHINE, 8, 4800, DispatcherEventData.AccessPermission.ALLOWED)]
		[InlineData(DispatcherEventData.GuiMode.MASTER_DATA_TERMINAL, 4, 4711, DispatcherEventData.AccessPermission.ALLOWED)]
		[InlineData(DispatcherEventData.GuiMode.ATTENDANCE_BOARD, 1, 4711, DispatcherEventData.AccessPermission.ALLOWED)]
		[InlineData(DispatcherEventData.GuiMode.ATTENDANCE_BOARD, 1, 4800, DispatcherEventData.AccessPermission.DENIAL)]
		[InlineData(DispatcherEventData.GuiMode.ATTENDANCE_MACHINE, 1, 999, DispatcherEventData.AccessPermission.UNKNOWN_JOB_OR_STAFF)]
		public void PermissionFollowsModeBookingTypeAndRights(DispatcherEventData.GuiMode mode, int bookingType, int mediaID, DispatcherEventData.AccessPermission expected)
		{
			// Each row starts from the same database file.
			File.WriteAllText(StateMachineTests.DatabaseFile, StateMachineTests.DatabaseXml);
			AccessClass access = new AccessClass(null, new Database.Database(StateMachineTests.DatabaseFile));
			DispatcherEventData request = new DispatcherEventData(4410);
			request.Mode = mode;
			request.BookingType = bookingType;
			request.MediaID = mediaID;
			request.MediaType = MediaType.Transponder1;
			Assert.Equal(expected, access.CheckPermission(request).Permission);
		}

		/// <summary>
		/// -0.25 has a whole-hour part of 0, which carries no sign, so "-0:15" checks that the
		/// minus is kept apart from the hours.
		/// </summary>
		[Theory]
		[InlineData(7.75, "7:45")]
		[InlineData(-1.5, "-1:30")]
		[InlineData(-0.25, "-0:15")]
		public void StringFromHoursKeepsTheSign(double hours, string expected)
		{
			Assert.Equal(expected, CommonConvert.StringFromHours(hours));
		}
	}
}
