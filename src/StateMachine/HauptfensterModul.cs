/*
 * Runs the main-window module as a small state machine (created, initialized, activate, active,
 * finish) that talks to the dispatcher through a DispatcherClient. InitFachModul must be called
 * first, because from created every transition except to initialized is refused. NotifyEnterState
 * asks the dispatcher to switch the GUI to the main page; if no handler takes it, a timer repeats
 * the activation every 60 s, up to 5 times. NotifyEventData stores the mode and booking type for
 * each GUI event. For a selection or sensor event it moves to finish and returns a class-change-OK
 * response carrying those values.
 */
using System;
using System.Threading;

using IXSALIA.Industrial.Timemaster.Common;
using IXSALIA.Industrial.Timemaster.Dispatcher;
using TMString = IXSALIA.Industrial.Timemaster.Common.TM6Common.stringLibrary;

namespace IXSALIA.Industrial.Timemaster.StateMachine {
	public class HauptfensterModul : TM6BaseClass, IDisposable {

		#region Konstanten und Member der Instanz

		/// <summary>
		/// Activations the retry timer may still attempt; StartRetry and ResetRetry both set the
		/// counter back to this value.
		/// </summary>
		private const int RetryCount = 5;

		/// <summary>
		/// Timer due time and period in milliseconds, so the first retry fires 60 s after
		/// StartRetry and each next one 60 s later.
		/// </summary>
		private const int RetryPeriod = 60000;

		/// <summary>
		/// Mode copied into the finish response. Each GUI event case sets it before the state
		/// check, so it is kept even when the event is not handled.
		/// </summary>
		private DispatcherEventData.GuiMode mode = DispatcherEventData.GuiMode.BOOKING_MODE_NORMAL;

		#endregion

		#region Konstruktoren / Destruktoren

		public HauptfensterModul(DispatcherClient aclient) {
			this.Prefix = "Hfm";
			client = aclient;
		}

		/// <summary>
		/// Passes false, so only the disposed flag is set and the retry timer is not touched on
		/// this path.
		/// </summary>
		~HauptfensterModul() {
			LogItRelease("Destructor");
			this.Dispose(false);
			LogItRelease("Destructor ENDE");
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Repeated calls only log. The timer is released only when disposing is true.
		/// </summary>
		private void Dispose(bool disposing) {
			if (!this.disposed) {
				LogItRelease(string.Format("Dispose({0})", disposing));
				if (disposing) {
					if (retryTimer != null) {
						retryTimer.Dispose();
						retryTimer = null;
					}
				}
				disposed = true;
				LogItRelease(string.Format("Dispose({0}) ENDE", disposing));
			}
			else {
				LogItRelease(string.Format("Dispose({0}) war schon -> ignorieren", disposing));
			}
		}

		#endregion

		#region öffentliche Methoden und Properties

		/// <summary>
		/// Returns 0 on success. On failure it returns the code left by the last send and falls
		/// back to initialized, which also stops any retry. If the send worked but no handler was
		/// assigned, the state stays activate and the retry timer is started.
		/// </summary>
		public int NotifyEnterState(bool switchToMainPage) {
			int errorCode = 0;
			if (!this.WechsleZustand(State.activate, switchToMainPage)) {
				errorCode = this.sendEventErrorCode;
				this.WechsleZustand(State.initialized, true);
			}
			else {
				if (this.zustand != State.active) {
					StartRetry();
				}
			}
			return errorCode;
		}

		/// <summary>
		/// Event anliefern. Gibt Rückantwort-Event zurück falls vorhanden.
		/// </summary>
		public DispatcherEventData NotifyEventData(DispatcherEventData eventData, out bool isResponsible) {
			// Sets isResponsible to false for unknown events. It is also false for selection or
			// sensor events that arrive while the module is neither active nor activating; these
			// then return null.
			DispatcherEventData responseData = null;
			isResponsible = true;
			switch (eventData.EventKennung) {
				case EventClasses.EVENT_GUI_BOOKING:
					this.bookingType = eventData.BookingType;
					this.mode = DispatcherEventData.GuiMode.BOOKING_MODE_NORMAL;
					if (this.zustand == State.activate) {
						this.WechsleZustand(State.active, true);
					}
					break;
				case EventClasses.EVENT_GUI_ORDER_TERMINAL_OFFLINE:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.OFFLINE;
					if (this.zustand == State.activate) {
						this.WechsleZustand(State.active, true);
					}
					break;
				case EventClasses.EVENT_GUI_BOSS:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.BOSS;
					if (zustand == State.active || zustand == State.activate) {
						WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_WEBSERVICE_QUERY:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.WEBSERVICEQUERY;
					if (zustand == State.active || zustand == State.activate) {
						WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_TESTPAGE:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.TESTPAGE;
					if (zustand == State.active || zustand == State.activate) {
						WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_ADMIN_PIN:
					this.bookingType = 0;
					// An empty decoded password selects ADMIN directly, anything else ADMIN_LOGIN.
					// The system case below follows the same pattern.
					if (TM6Common.ValuesFromXml.DecodedPasswordTableau == string.Empty) {
						this.mode = DispatcherEventData.GuiMode.ADMIN;
					}
					else {
						this.mode = DispatcherEventData.GuiMode.ADMIN_LOGIN;
					}
					if (zustand == State.active || zustand == State.activate) {
						WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_TERMINAL_BOOKING:
					this.bookingType = 0;
					if (TM6Common.ValuesFromXml.DecodedPasswordSystem == string.Empty) {
						this.mode = DispatcherEventData.GuiMode.SYSTEM;
					}
					else {
						this.mode = DispatcherEventData.GuiMode.SYSTEM_LOGIN;
					}
					if (zustand == State.active || zustand == State.activate) {
						WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_ONLINE:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.ONLINE;
					if (this.zustand == State.active || this.zustand == State.activate) {
						this.WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_TIMEMASTER_CD_PLAYER:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.TIMEMASTER_CD_PLAYER;
					if (this.zustand == State.active || this.zustand == State.activate) {
						this.WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				case EventClasses.EVENT_GUI_SETTINGS:
					this.bookingType = 0;
					this.mode = DispatcherEventData.GuiMode.SETTINGS;
					if (this.zustand == State.active || this.zustand == State.activate) {
						this.WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						isResponsible = false;
					}
					break;
				// Keeps the mode and booking type from the previous GUI event. WechsleZustand
				// copies the sensor's terminal and media fields into the response.
				case MediaSensor.EVENT_SENSOR:
					if (this.zustand == State.active || this.zustand == State.activate) {
						this.WechsleZustand(State.finish, false, eventData, out responseData);
					}
					else {
						this.LogItRelease(string.Format("nicht aktiv: Event Sensor (ID={0}) ignorieren", eventData.MediaID));
						isResponsible = false;
					}
					break;
				case TMGeneralCodes.EventWDOG:
					// A watchdog event stops any pending activation retry.
					this.ResetRetry();
					break;
				default:
					isResponsible = false;
					break;
			}
			return responseData;
		}

		/// <summary>
		/// Returns true in every case, since initialized is always accepted.
		/// </summary>
		public bool InitFachModul() {
			return this.WechsleZustand(State.initialized, true);
		}

		#endregion

		#region private Methoden

		/// <summary>
		/// Event senden
		/// </summary>
		private bool SendEvent(DispatcherEventData eventData, out bool handlerAssigned, out int errorCode) {
			// The client's result is returned; handlerAssigned and errorCode come directly from
			// the dispatcher client.
			bool retVal = this.client.SendEvent(ClientType.DispatcherClientType, eventData.ToByteArray(), eventData.EventKennung, out this.sendEventID, out handlerAssigned, out errorCode);
			return retVal;
		}

		/// <summary>
		/// Refills the counter on every call but creates the timer only once, so repeated calls
		/// never run two timers.
		/// </summary>
		private void StartRetry() {
			retryCounter = RetryCount;
			if (retryTimer == null) {
				retryTimer = new Timer(DoRetry, null, RetryPeriod, RetryPeriod);
			}
		}

		/// <summary>
		/// Called by every transition to initialized, active or finish, so reaching any of them
		/// stops the timer.
		/// </summary>
		private void ResetRetry() {
			retryCounter = RetryCount;
			if (retryTimer != null) {
				retryTimer.Dispose();
				retryTimer = null;
			}
		}

		/// <summary>
		/// Runs on a timer thread. Example: the counter starts at 5, ticks at 60 to 300 s retry
		/// activation, and at 360 s the counter is 0 and the timer is removed. Exceptions are
		/// logged so they do not escape the timer callback.
		/// </summary>
		private void DoRetry(object dummy) {
			try {
				if (retryCounter > 0) {
					retryCounter--;
					this.WechsleZustand(State.activate, true);
				}
				else {
					ResetRetry();
				}
			}
			catch (Exception ex) {
				TM6BaseClass.LogException(ex);
			}
		}

		private bool WechsleZustand(State value, bool switchToMainPage) {
			DispatcherEventData responseData = null;
			return this.WechsleZustand(value, switchToMainPage, null, out responseData);
		}

		/// <summary>
		/// Returns false only when the module is still created, or when the main-page switch fails
		/// with a code other than ERROR_MOP_NO_APPLICATION_TO_SWITCH_TO. That code leaves the state
		/// unchanged but still reports success.
		/// </summary>
		private bool WechsleZustand(State value, bool switchToMainPage, DispatcherEventData sensorData, out DispatcherEventData responseData) {
			responseData = null;
			if ((this.zustand == State.created) && (value != State.initialized)) {
				return false;
			}
			bool retVal = true;

			bool handlerAssigned = false;
			DispatcherEventData sendData;

			switch (value) {
				case State.initialized:
					this.zustand = value;
					this.ResetRetry();
					break;
				case State.activate:
					if (switchToMainPage) {
						sendData = new DispatcherEventData(EventClasses.EVENT_GUI_CLASS_CHANGE);
						sendData.PageID = SettingsClass.PAGE_MAIN;
                        sendData.BookingType = (int)DispatcherEventData.BookingTypeValues.BSE_NONE;
						sendData.Text = null;
						// The state becomes activate once the send succeeds. It moves on to active
						// only if the dispatcher reports an assigned handler; otherwise a booking
						// event, an offline event or a retry must complete it.
						if (this.SendEvent(sendData, out handlerAssigned, out sendEventErrorCode)) {
							this.zustand = value;
							if (handlerAssigned) {
								WechsleZustand(State.active, true);
                                bookingType = (int)DispatcherEventData.BookingTypeValues.BSE_NONE;
								this.mode = DispatcherEventData.GuiMode.BOOKING_MODE_NORMAL;
							}
						}
						else if (sendEventErrorCode != (int)ErrorCodes.ERROR_MOP_NO_APPLICATION_TO_SWITCH_TO) {
							retVal = false;
						}
					}
					else {
						// Without the page switch, the module passes through activate straight to
						// active.
						this.zustand = value;
						this.WechsleZustand(State.active, false);
                        bookingType = (int)DispatcherEventData.BookingTypeValues.BSE_NONE;
						this.mode = DispatcherEventData.GuiMode.BOOKING_MODE_NORMAL;
					}
					break;
				case State.active:
					this.zustand = value;
					ResetRetry();
					break;
				case State.finish:
					ResetRetry();
					responseData = new DispatcherEventData(EventClasses.EVENT_GUI_CLASS_CHANGE_OK);
					responseData.StateID = DispatcherEventData.MOPState.CLASS_CHANGE_OK;
					responseData.Mode = this.mode;
					responseData.BookingType = this.bookingType;
					// NotifyEventData passes the triggering event for every finish, GUI events
					// included; it is null only through the two-argument overload.
					if (sensorData != null) {
						responseData.TerminalID = sensorData.TerminalID;
						responseData.MediaType = sensorData.MediaType;
						responseData.MediaID = sensorData.MediaID;
						responseData.TimeStamp = sensorData.TimeStamp;
					}
					this.zustand = value;
					break;
			}
			return retVal;
		}

		#endregion

		#region Instanz-eigene Felder

		private DispatcherClient client;

		private int sendEventErrorCode;

		private int sendEventID;

		private int bookingType;

		private enum State {
			created,
			initialized,
			activate,
			active,
			finish
		}

		/// <summary>
		/// Starts at created, the enum's default value, until InitFachModul runs.
		/// </summary>
		private State zustand;

		private int retryCounter;

		private Timer retryTimer;
		private bool disposed;
		#endregion
	}
}
