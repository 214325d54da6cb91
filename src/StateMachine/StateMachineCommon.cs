/*
 * Reacts to the result of an access-permission check on a terminal, sending every effect as an
 * event through the dispatcher client: it signals the actuator, shows error pages, stores and
 * forwards a time booking, or assembles the staff info page. PermissionChecked is the entry point,
 * and what it does for a granted request depends on the stateID given to the constructor. It
 * returns a leave-state event for that stateID unless the info page was sent, in which case it
 * returns null. For the info page, PaareBilden groups the last bookings into clock-in/clock-out
 * pairs and PairBookingToText formats them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using IXSALIA.Industrial.Timemaster.Common;
using IXSALIA.Industrial.Timemaster.Dispatcher;
using IXSALIA.Industrial.Timemaster.Database;

namespace IXSALIA.Industrial.Timemaster.StateMachine
{
    public class StateMachineCommon : TM6BaseClass
    {
        const int LastBookingsCount = 20; // max Anzahl der abzufragenden Buchungen
        const int LastBookingsLineCount = 7; // max Anzahl der anzuzeigenden Buchuungspaare

        const string DateFormat = "dd.MM.yy"; // eingeschraenktes Datumsformat
        const string TimeFormat = "HH:mm"; // eingeschraenktes Zeitformat
        const string DateTimeFormat = "dd.MM.yy HH:mm"; // eingeschraenktes Datumzeitformat

        /// <summary>
        /// stateID picks the branch in PermissionChecked: 2 stores a time booking, 3 sends the info
        /// page, and any other value only drives the actuator. It is also copied into the
        /// leave-state event.
        /// </summary>
        DispatcherClient client;
        int stateID;
        Database.Database db;

        public StateMachineCommon(DispatcherClient aclient, int astateID, Database.Database aDB)
            : base()
        {
            this.client = aclient;
            this.stateID = astateID;
            this.db = aDB;
        }

        /// <summary>
        /// Serializes the event with ToByteArray and sends it under its EventKennung. The event ID
        /// the dispatcher assigns is dropped, and a failure is logged with its error code before
        /// false is returned.
        /// </summary>
        bool SendEvent(DispatcherEventData eventData, out bool handlerAssigned, out int errorCode)
        {
            int eventID;
            bool success = client.SendEvent(ClientType.DispatcherClientType, eventData.ToByteArray(), eventData.EventKennung, out eventID, out handlerAssigned, out errorCode);
            if (!success)
            {
                LogErrorRelease(string.Format("SendEvent failed: Kennung {0}, errorCode={1}", eventData.EventKennung, errorCode));
            }

            return success;
        }


        /// <summary>
        /// Handles a permission result and returns the next event for the state machine, either a
        /// leave-state event or null. Null input counts as an offline booking and only opens the
        /// actuator. A granted request always gets the Okay actuator signal. A refused one always
        /// gets Fail, and then an error page unless the media is StaffOffice.
        /// </summary>
        public DispatcherEventData PermissionChecked(DispatcherEventData eventData)
        {
            int errorCode;
            DispatcherEventData stateData = null;
            bool leave = true;

            if (eventData == null)
            {
                SendActuator(true, out errorCode);
                LogItRelease("Offline-Buchung: keine Ereignisdaten");
            }
            else
            {

                // Unterscheidung welcher Baustein anfragt
                if (eventData.Permission == DispatcherEventData.AccessPermission.Okay) // darf einbuchen
                {
                    SendActuator(true, out errorCode);
                    // StaffOffice media get only the actuator signal and the leave-state event,
                    // whatever the stateID.
                    if (eventData.MediaType != MediaType.StaffOffice)
                    {
                        switch (stateID)
                        {
                            case 2: // TimeAccess (TMTimestamp)
                                TimeBooking bk = new TimeBooking();
                                bk.MediaID = eventData.MediaID;
                                bk.MediaType = eventData.MediaType;
                                bk.StaffID = eventData.StaffID;
                                bk.BookingTimestamp = eventData.TimeStamp;
                                bk.BookingType = eventData.BookingType;
                                bk.DeviceID = eventData.TerminalID;
                                // gebuchte Abteilung aus Text zuweisen, falls vorhanden
                                if (!string.IsNullOrEmpty(eventData.Text))
                                {
                                    try
                                    {
                                        bk.RebookedDepartment = int.Parse(eventData.Text);
                                        eventData.RebookedDepartment = bk.RebookedDepartment;
                                    }
                                    catch (FormatException)
                                    {
                                    }
                                }

                                // Buchung speichern
                                if (!db.InsertTimeBooking(bk, false, null)) // Buchung wird als nicht ausgewertet gespeichert
                                {
                                    LogErrorRelease(string.Format("Booking failed: {0}", bk.ToString()));
                                }

                                // TMAttendance bescheid geben
                                SendTimeaccessBooking(eventData, out errorCode);
                                break;

                            case 3: // Staff Office
                                // SendInfodaten returns true only when the page was sent and a
                                // handler took it, so a successful send suppresses the leave-state
                                // event and this method returns null.
                                leave = !SendInfodaten(eventData, out errorCode); // leave nur sein falls nichts gesendet wurde
                                break;
                        }
                    }

                }
                else // darf nicht einbuchen
                {
                    // The media ID is turned into text once here and reused in both error messages
                    // below.
                    string mediaDetail = eventData.MediaID.ToString();

                    SendActuator(false, out errorCode);

                    // FatalError unterscheiden. GuiErrorMessage bei 3-maligem fatalen Fehler
                    if (eventData.Permission == DispatcherEventData.AccessPermission.FatalError)
                    {
                        string media;
                        // The media name only labels the message. StaffOffice media map to null,
                        // so they produce no page and no log entry. Example: a refused transponder
                        // whose MediaID prints as 1234 shows "Transponder unbekannt: 1234".
                        switch (eventData.MediaType)
                        {
                            case MediaType.CardReader1: media = "Chip Card"; break;
                            case MediaType.FingerScanner1: media = "Finger Print"; break;
                            case MediaType.MagStripe1: media = "Magnetic Card";break;
                            case MediaType.Transponder1: media = "Transponder"; break;
                            case MediaType.StaffOffice: media = null; break;
                            default: media = "Input";break;
                        }
                        if (media != null)
                        {
                            string text = string.Format("{0} unbekannt: {1}", media, mediaDetail);
                            SendGuiErrorMessage(text, out errorCode);
                            LogItRelease(text);
                        }
                    }
                    else // keine Berechtigung
                    {
                        // Plain refusals are shown and logged with all booking fields, again
                        // except for StaffOffice media.
                        if (eventData.MediaType != MediaType.StaffOffice)
                        {
                            SendGuiErrorMessage("keine Berechtigung: " + mediaDetail, out errorCode);
                            LogItRelease(string.Format("Nicht-Berechtigt-Buchung: MediaID={0}, StaffID={1}, BookingType={2}, Terminal={3}, Text={4}",
                                eventData.MediaID.ToString(), eventData.StaffID.ToString(), eventData.BookingType.ToString(), eventData.TerminalID.ToString(), eventData.Text));
                        }
                    }

                }

            } // eventData == null

            // leaveState senden
            if (leave)
            {
                stateData = CreateLeaveState();
            }

            return stateData;
        }


        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
        /// In debug builds it sends the same actuator event class as SendActuator, with output
        /// AK41_4C for 500 ms, and ignores the result.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugBeep()
        {
            DispatcherEventData toActuator = new DispatcherEventData(4210);
            toActuator.ActuatorOutput = Dispatcher.Actuator.Output.AK41_4C;
            toActuator.Duration = new TimeSpan(0, 0, 0, 0, 500);
            bool handler;
            int error;
            SendEvent(toActuator, out handler, out error);
        }


        #region BookingType
        /// <summary>
        /// Decides from its own BookingType whether a booking counts as presence: 1, 8 and 32 do,
        /// while 2, 4, 16 and any other type do not. Type 0 has no meaning of its own and takes it
        /// from the bookingType argument, using the same set. So type 0 with argument 1 counts as
        /// presence, and with argument 2 it does not.
        /// </summary>
        private static bool BuchungBedeutetAnwesenheit(Database.Database.BookingRecord rec, int bookingType)
        {
            switch (rec.BookingType)
            {
                case 2:
                case 4:
                case 16: return false;


                case 1:
                case 8:
                case 32: return true;


                case 0:  //bookingType bedeutet Kommen und Dienstgang 
                    switch (bookingType)
                    {
                        case 1:
                        case 8:
                        case 32: return true;

                        default: return false;
                    }

                default:
                    return false;

            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// One display line made of a clock-in and a clock-out booking. A side that was not filled
        /// keeps default(DateTime), which equals timeZero and is rendered as a placeholder.
        /// </summary>
        public struct BookingPairRecord
        {
            public DateTime BookingTimestamp_ClockIn;
            public int BookingType_ClockIn;
            public DateTime BookingTimestamp_ClockOut;
            public int BookingType_ClockOut;
        }

        /// <summary>
        /// erstellt Paare bestehend aus NL-Buchungen mit Zeit + NK-Buchungen mit Zeit
        /// falls NL oder NK fehlt, ist die Zeit 00:00:00 absolut leer
        /// Falls der AppProfile "ResetAttendanceStatusAtMidnight" gesetzt ist, werden nur volle
        /// Paare gebildet ohne übernachtende Paare.
        /// </summary>
        private static List<BookingPairRecord> PaareBilden(int bookingStatus, List<Database.Database.BookingRecord> list)
        {
            List<BookingPairRecord> pairList = new List<BookingPairRecord>();

            if (list.Count > 0)
            {
                Database.Database.BookingRecord rec;
                BookingPairRecord pair = new BookingPairRecord();

                // With the reset-at-midnight setting, the walk goes from the last index towards
                // index 0, looking for the clock-in first and pairing only within one calendar
                // date, so no pair spans midnight. The result is reversed at the end so pair order
                // follows the list's index order.
                if (TM6Common.ValuesFromXml.ResetAttendanceStatusAtMidnight)
                {

                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        // start with a new pair...
                        pair = new BookingPairRecord();

                        // clock in first...
                        bookingStatus = 1;
                        rec = list[i];
                        // bookingStatus was forced to 1 just above, so a type 0 booking counts as
                        // clock-in here. Status 2, set below, makes a type 0 partner count as
                        // clock-out. The caller's status has no effect in this branch.
                        if (BuchungBedeutetAnwesenheit(rec, bookingStatus))
                        {
                            pair.BookingTimestamp_ClockIn = rec.BookingTimestamp;
                            pair.BookingType_ClockIn = rec.BookingType;
                            bookingStatus = 2;
                            // Peek at the next lower index as the clock-out candidate. If it is on
                            // another date or is itself presence, i++ undoes the step so the
                            // loop's i-- visits it as its own item.
                            i--;
                            if (i >= 0)
                            {
                                rec = list[i];
                                if (rec.BookingTimestamp.Date == pair.BookingTimestamp_ClockIn.Date &&
                                     !BuchungBedeutetAnwesenheit(rec, bookingStatus))
                                {
                                    pair.BookingTimestamp_ClockOut = rec.BookingTimestamp;
                                    pair.BookingType_ClockOut = rec.BookingType;
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                        else
                        {
                            // A booking that is not presence and has no clock-in before it in the
                            // walk forms a pair with only the clock-out side.
                            pair.BookingTimestamp_ClockOut = rec.BookingTimestamp;
                            pair.BookingType_ClockOut = rec.BookingType;
                        }

                        // Example with index 0 = type 2 at 17:00 and index 1 = type 1 at 8:00 on
                        // the same day: i=1 sets clock-in 8:00, i=0 is taken as clock-out 17:00,
                        // one pair is added and the loop ends.
                        pairList.Add(pair);
                    }
                    // the list has to be reversed here...
                    pairList.Reverse();
                }
                else
                {
                    // Without the setting, the walk goes from index 0 upwards and looks for the
                    // clock-out first. The caller's status decides type 0 bookings only until the
                    // first pair sets it to 1 or 2. The same two bookings as above give the same
                    // pair: index 0 becomes the clock-out and index 1 the clock-in.
                    for (int i = 0; i < list.Count; i++)
                    {
                        // start with a new pair...
                        pair = new BookingPairRecord();

                        // clock out first...
                        rec = list[i];
                        if (!BuchungBedeutetAnwesenheit(rec, bookingStatus))
                        {
                            pair.BookingTimestamp_ClockOut = rec.BookingTimestamp;
                            pair.BookingType_ClockOut = rec.BookingType;
                            bookingStatus = 1;
                            // Peek at the next index as the clock-in candidate. It must be
                            // presence on the same date as the clock-out; otherwise i-- undoes the
                            // step and the loop's i++ visits it again as its own item.
                            i++;
                            if (i < list.Count)
                            {
                                rec = list[i];
                                if (rec.BookingTimestamp.Date == pair.BookingTimestamp_ClockOut.Date &&
                                     BuchungBedeutetAnwesenheit(rec, bookingStatus))
                                {
                                    pair.BookingTimestamp_ClockIn = rec.BookingTimestamp;
                                    pair.BookingType_ClockIn = rec.BookingType;
                                    bookingStatus = 2;
                                }
                                else
                                {
                                    i--;
                                }
                            }
                        }
                        else
                        {
                            // A presence booking with no clock-out before it in the walk forms a
                            // clock-in-only pair.
                            pair.BookingTimestamp_ClockIn = rec.BookingTimestamp;
                            pair.BookingType_ClockIn = rec.BookingType;
                            bookingStatus = 2;
                        }

                        pairList.Add(pair);
                    }
                }
            }

            return pairList;
        }

        /// <summary>
        /// Formats a single booking as "dd.MM.yy HH:mm" followed by the text BookingTypeConstants
        /// gives for its type.
        /// </summary>
        private static string BookingToText(Database.Database.BookingRecord booking)
        {
            string bookingType = BookingTypeConstants.BookingTypeToString(booking.BookingType);
            return string.Format("{0} {1}", booking.BookingTimestamp.ToString(DateTimeFormat), bookingType);
        }

        /// <summary>
        /// Builds one info page line. It starts with the date of the clock-in, or of the clock-out
        /// if there is no clock-in, or "__.__.__" when both are empty. The clock-in and clock-out
        /// parts follow, each either type text plus HH:mm or a fixed "--:--" placeholder. Emptiness
        /// is tested against timeZero, which matches the default an unfilled pair side keeps.
        /// </summary>
        private static string PairBookingToText(BookingPairRecord rec)
        {
            StringBuilder builder = new StringBuilder();

            DateTime day = timeZero;
            if (!rec.BookingTimestamp_ClockIn.Equals(timeZero))
            {
                day = rec.BookingTimestamp_ClockIn;
            }
            else if (!rec.BookingTimestamp_ClockOut.Equals(timeZero))
            {
                day = rec.BookingTimestamp_ClockOut;
            }

            if (day.Equals(timeZero))
            {
                builder.Append("__.__.__");
            }
            else
            {
                builder.Append(day.ToString(DateFormat));
            }

            builder.Append(" ");
            if (rec.BookingTimestamp_ClockIn.Equals(timeZero))
            {
                builder.Append("      --:--");
            }
            else
            {
                builder.Append(BookingTypeConstants.BookingTypeToString(rec.BookingType_ClockIn)).Append(" ");
                builder.Append(rec.BookingTimestamp_ClockIn.ToString(TimeFormat));
            }

            builder.Append(" ");

            if (rec.BookingTimestamp_ClockOut.Equals(timeZero))
            {
                builder.Append("    --:--");
            }
            else
            {
                builder.Append(BookingTypeConstants.BookingTypeToString(rec.BookingType_ClockOut)).Append(" ");
                builder.Append(rec.BookingTimestamp_ClockOut.ToString(TimeFormat));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds the leave-state event that PermissionChecked returns, tagged with this instance's
        /// stateID.
        /// </summary>
        private DispatcherEventData CreateLeaveState()
        {
            DispatcherEventData leaveStateData = new DispatcherEventData(EventClasses.EVENT_LEAVE_STATE);
            leaveStateData.StateID = stateID;
            return leaveStateData;
        }

        /// <summary>
        /// Sends actuator event 4210 with output Okay or Fail. Whether a handler was assigned is
        /// ignored; only the error code reaches the caller.
        /// </summary>
        public void SendActuator(bool ok, out int errorCode)
        {
            DispatcherEventData toActuator = new DispatcherEventData(4210);
            if (ok)
            {
                toActuator.ActuatorOutput = Dispatcher.Actuator.Output.Okay;
            }
            else
            {
                toActuator.ActuatorOutput = Dispatcher.Actuator.Output.Fail;
            }
            bool handler;
            SendEvent(toActuator, out handler, out errorCode);
        }

        /// <summary>
        /// Shows text on page 5 for three seconds via event 5160, with BookingType set to 0
        /// explicitly. The send result is discarded and only errorCode comes back.
        /// </summary>
        public void SendGuiErrorMessage(string text, out int errorCode)
        {
            DispatcherEventData pageEvent = new DispatcherEventData(5160);
            pageEvent.PageID = 5;
            pageEvent.Duration = new TimeSpan(0, 0, 3);
            pageEvent.BookingType = 0;
            pageEvent.Text = text;
            bool handler;
            SendEvent(pageEvent, out handler, out errorCode);
        }

        /// <summary>
        /// Forwards a granted booking as event 4620, copying the booking fields but putting the
        /// client's own TM address in TerminalID instead of the permission event's terminal.
        /// Returns true only when the send succeeded and a handler was assigned. A missing handler
        /// sets errorCode to 1121, the same code SendInfodaten uses.
        /// </summary>
        private bool SendTimeaccessBooking(DispatcherEventData permissionData, out int errorCode)
        {
            DispatcherEventData timeAccessBooking = new DispatcherEventData(4620);
            timeAccessBooking.BookingType = permissionData.BookingType;
            timeAccessBooking.TerminalID = client.ClientTMAddress.Address;
            timeAccessBooking.StaffID = permissionData.StaffID;
            timeAccessBooking.TimeStamp = permissionData.TimeStamp;
            timeAccessBooking.MediaID = permissionData.MediaID;
            timeAccessBooking.MediaType = permissionData.MediaType;
            timeAccessBooking.RebookedDepartment = permissionData.RebookedDepartment;

            bool handlerAssigned;
            bool sendResult = SendEvent(timeAccessBooking, out handlerAssigned, out errorCode);
            if (sendResult)
            {
                if (!handlerAssigned)
                {
                    LogErrorRelease("SendTimeaccessBooking: Handler not assigned");
                    errorCode = 1121;
                }
                return handlerAssigned; // Wenn kein Handler fuer diese Anwendung existiert, kommt auch keine Antwort 
            }
            else
            {
                LogErrorRelease(string.Format("SendTimeaccessBooking error={0}", errorCode));
                return false;
            }
        }

        private bool SendInfodaten(DispatcherEventData permissionData, out int errorCode)
        {
            // von StaffOffice an den Client eine GuiEvent2, keine Antwort ist gueltig (wenn StaffOffice am Client angezeigt wird)
            // INFODATEN-Dispenserfunktion

            Database.Database.StaffMasterRecord staffMaster;
            StaffInfoData staffInfoData;
            TerminalText staffMsgTerminal;

            // A lookup failure is logged and rethrown. It then propagates out of PermissionChecked
            // after the actuator has already been signalled, and no leave-state event is returned.
            try {
                staffMaster = db.GetStaffMaster(permissionData.StaffID);
                staffInfoData = db.GetStaffInfo(permissionData.StaffID);
                staffMsgTerminal = db.GetTerminalText(permissionData.StaffID);
            }
            catch (Exception exc)
            {
                TM6BaseClass.LogException(exc);
                throw;
            }

            // The page text is a flat sequence of "%%key%%value" entries, so keys and values
            // alternate after each "%%". For example, "%%Mitarbeitername%%" is followed by the
            // display name, then "%%Personalnummer%%" and the staff ID.
            StringBuilder text = new StringBuilder();
            // Infodaten
            text.Append("%%Mitarbeitername");
            text.Append("%%");
            text.Append(staffMaster.DisplayName);
            text.Append("%%Personalnummer");
            text.Append("%%");
            text.Append(staffMaster.StaffID);
            text.Append("%%Zeitausweisnr");
            text.Append("%%");
            text.Append(permissionData.MediaID);
            text.Append("%%Zeitkonto");
            text.Append("%%");
            text.Append(CommonConvert.StringFromHours(staffMaster.Balance));
            text.Append("%%Istzeit");
            text.Append("%%");
            text.Append(CommonConvert.StringFromHours(staffMaster.SumPresence));

            text.Append("%%Urlaubsanspruch");
            text.Append("%%");
            text.Append(staffMaster.VacationEntitlement);
            text.Append("%%Resturlaub");
            text.Append("%%");
            text.Append(staffMaster.RemainingVacationDays);

            //Urlaub
            text.Append("%%UrlaubAnspruchGesamt");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubAnspruchGesamt);
            text.Append("%%UrlaubAnspruchNormal");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubAnspruchNormal);
            text.Append("%%UrlaubAnspruchRestVorjahr");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubAnspruchRestVorjahr);
            text.Append("%%UrlaubAnspruchZusatz");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubAnspruchZusatz);
            text.Append("%%UrlaubAusbezahlt");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubAusbezahlt);
            text.Append("%%UrlaubGenommen");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubGenommen);
            text.Append("%%UrlaubGeplant");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubGeplant);
            text.Append("%%UrlaubNichtGenommen");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubNichtGenommen);
            text.Append("%%UrlaubNichtGeplant");
            text.Append("%%");
            text.Append(staffInfoData.UrlaubNichtGeplant);

            // Messages
            text.Append("%%StaffMessage");
            text.Append("%%");
            text.Append(staffMaster.StaffMessage);
            // Without a terminal text record, a fixed notice fills the first message slot and the
            // other three stay empty, so all four keys are always present.
            if (staffMsgTerminal != null)
            {
                text.Append("%%StaffMessageTerminal1");
                text.Append("%%");
                text.Append(staffMsgTerminal.Text1);
                text.Append("%%StaffMessageTerminal2");
                text.Append("%%");
                text.Append(staffMsgTerminal.Text2);
                text.Append("%%StaffMessageTerminal3");
                text.Append("%%");
                text.Append(staffMsgTerminal.Text3);
                text.Append("%%StaffMessageTerminal4");
                text.Append("%%");
                text.Append(staffMsgTerminal.Text4);
            }
            else
            {
                text.Append("%%StaffMessageTerminal1");
                text.Append("%%");
                text.Append("Es liegt keine Nachricht vor.");
                text.Append("%%StaffMessageTerminal2");
                text.Append("%%");
                text.Append(string.Empty);
                text.Append("%%StaffMessageTerminal3");
                text.Append("%%");
                text.Append(string.Empty);
                text.Append("%%StaffMessageTerminal4");
                text.Append("%%");
                text.Append(string.Empty);
            }

            // bookings
            text.Append("%%Bookings");
            text.Append("%%");

            // Up to LastBookingsCount bookings are paired. The staff member's current attendance
            // status can decide type 0 bookings during pairing.
            List<Database.Database.BookingRecord> lastBookings = db.GetLastBookingsStaffID(LastBookingsCount, permissionData.StaffID);
            Database.Database.AttendanceStatusRecord status = db.GetStaffAttendanceStatus(permissionData.StaffID);
            List<BookingPairRecord> bookingList = PaareBilden(status.Status, lastBookings);

            int bookingCnt = bookingList.Count;
            // At most LastBookingsLineCount pairs are shown, taken from the lowest indices. With 9
            // pairs, indices 6 down to 0 are written and 7 and 8 are dropped.
            if (bookingList.Count > LastBookingsLineCount)
            {
                bookingCnt = LastBookingsLineCount;
            }
            for (int i = bookingCnt - 1; i > -1; i--)
            {
                BookingPairRecord pairRec = bookingList[i];

                // CRLF goes only between lines, so the first line written (index bookingCnt - 1)
                // gets none. With no pairs the Bookings value stays empty.
                if (i != (bookingCnt - 1))
                {
                    text.Append("\r\n");
                }

                text.Append(PairBookingToText(pairRec));
            }


            // tagesbilanzen
            text.Append("%%DailyBalances");
            text.Append("%%");
            // Shown balances are four lines with no trailing CRLF; hidden ones are four "--:--"
            // placeholder lines, each ending in CRLF.
            if (staffMaster.ShowDailyBalances == true)
            {
                text.Append("Vortag 1: ");
                text.Append(CommonConvert.StringFromHours(staffMaster.DailyBalances.PreviousDay1));
                text.Append("\r\n");
                text.Append("Vortag 2: ");
                text.Append(CommonConvert.StringFromHours(staffMaster.DailyBalances.PreviousDay2));
                text.Append("\r\n");
                text.Append("Vortag 3: ");
                text.Append(CommonConvert.StringFromHours(staffMaster.DailyBalances.PreviousDay3));
                text.Append("\r\n");
                text.Append("Vortag 4: ");
                text.Append(CommonConvert.StringFromHours(staffMaster.DailyBalances.PreviousDay4));
            }
            else
            {
                text.Append("Vortag 1: --:--\r\n");
                text.Append("Vortag 2: --:--\r\n");
                text.Append("Vortag 3: --:--\r\n");
                text.Append("Vortag 4: --:--\r\n");
            }
            // The whole text goes out as event 5170 on page 3.
            DispatcherEventData pageEvent = new DispatcherEventData(5170);
            pageEvent.Text = text.ToString();
            pageEvent.PageID = 3; // guiEvent

            // senden
            bool handler;
            // Returns false when the send fails or no handler is assigned (errorCode is then
            // 1121). PermissionChecked returns the leave-state event in both cases, and null only
            // when this returns true.
            bool sent = SendEvent(pageEvent, out handler, out errorCode);
            if (!sent)
            {
                return false; // message not sent
            }
            if (!handler)
            {
                errorCode = 1121;
                return false; // no handler assigned
            }
            return true; // sent ok
        }

        #endregion
        /// <summary>
        /// Zero ticks, equal to default(DateTime). PairBookingToText uses it to detect the unfilled
        /// side of a pair.
        /// </summary>
        static DateTime timeZero = new DateTime(0);
    }
}
