/*
 * Connects to the dispatcher, builds the main-window module, the permission check and two state
 * handlers (state IDs 2 and 3), and routes each incoming dispatcher event. InitStateMachine must
 * run first. It subscribes to DataReceived, whose raw bytes are queued to BackgroundWorkerFiFo and
 * handled by the static DoWork on the object in Instance, so Instance must hold this object. A
 * shutdown event sets ShutdownEvent for whoever waits on it. Permission requests go through the
 * permission check to the matching state, and everything else goes to the main window, whose reply
 * is sent back to the dispatcher.
 */
using System;
using System.IO;
using System.Threading;

using IXSALIA.Industrial.Timemaster.Common;
using IXSALIA.Industrial.Timemaster.Dispatcher;

namespace IXSALIA.Industrial.Timemaster.StateMachine
{
	/// <summary>
	/// Verbindet die Module der Statemachine mit dem Dispatcher und verteilt die empfangenen Events
	/// </summary>
	public class StateMachineClass : TM6BaseClass, IDisposable
	{
		#region Member der Instanz

		/// <summary>
		/// Set from outside; DoWork reads it for every queued event.
		/// </summary>
		private static StateMachineClass instance = null;

		private ConfigClass config;
		/// <summary>
		/// Created unset; once a shutdown event sets it, it stays set.
		/// </summary>
		private ManualResetEvent shutdownEvent = new ManualResetEvent(false);
		private Database.Database db;
		private DispatcherClient client;
		private HauptfensterModul hauptfenster;
		private AccessClass access;
		private StateMachineCommon timeAccess;
		private StateMachineCommon staffOffice;

		#endregion

		/// <summary>
		/// Only stores the configuration; nothing connects until InitStateMachine runs.
		/// </summary>
		public StateMachineClass(ConfigClass aconfig)
		{
			Prefix = "SM";
			config = aconfig;
		}

		#region öffentliche Methoden und Properties

		public static StateMachineClass Instance
		{
			get
			{
				return instance;
			}
			set
			{
				instance = value;
			}
		}

		public ManualResetEvent ShutdownEvent
		{
			get
			{
				return shutdownEvent;
			}
		}

		/// <summary>
		/// Returns false if the dispatcher connection or the main window's initialisation fails,
		/// and true only if the main window's NotifyEnterState returns 0.
		/// </summary>
		public bool InitStateMachine()
		{
			db = new Database.Database(Path.Combine(TM6Common.AppDataPath, "tmplus6Database.xml"));
			try
			{
				client = new DispatcherClient(config);
			}
			catch (Exception ex)
			{
				// Leaves db set and the other modules null; Dispose copes with that.
				LogErrorRelease(string.Format("Keine Verbindung zum Dispatcher {0}:{1}: {2}", config.Host, config.Port, ex.Message));
				return false;
			}
			hauptfenster = new HauptfensterModul(client);
			if (!hauptfenster.InitFachModul())
			{
				return false;
			}
			access = new AccessClass(client, db);
			timeAccess = new StateMachineCommon(client, 2, db);
			staffOffice = new StateMachineCommon(client, 3, db);
			// Subscribes only after every module exists, so HandleEvent never meets a null module.
			client.DataReceived += new Action<byte[]>(client_DataReceived);
			return hauptfenster.NotifyEnterState(true) == 0;
		}

		/// <summary>
		/// The null checks cover an InitStateMachine that stopped early or never ran.
		/// </summary>
		public void Dispose()
		{
			if (hauptfenster != null)
			{
				hauptfenster.Dispose();
			}
			if (client != null)
			{
				client.Dispose();
			}
		}

		#endregion

		#region private Methoden

		private void client_DataReceived(byte[] data)
		{
			// Passes the raw bytes together with DoWork to the queue; decoding happens in DoWork.
			BackgroundWorkerFiFo.Add(data, new Action<object>(DoWork));
		}

		// die FiFo behält den ersten Handler: er arbeitet auf der aktuellen Instanz
		private static void DoWork(object data)
		{
			// The queue hands data over as object, hence the cast back to byte[].
			Instance.HandleEvent(DispatcherEventData.FromByteArray((byte[])data));
		}

		private void HandleEvent(DispatcherEventData eventData)
		{
			switch (eventData.EventKennung)
			{
				case TMGeneralCodes.EventShutdown:
					shutdownEvent.Set();
					break;
				case EventClasses.EVENT_PERMISSION_REQUEST:
					StateMachineCommon state;
					// These are the same IDs given to the two StateMachineCommon objects in
					// InitStateMachine; any other ID is logged and ignored.
					if (eventData.StateID == 2)
					{
						state = timeAccess;
					}
					else if (eventData.StateID == 3)
					{
						state = staffOffice;
					}
					else
					{
						LogErrorRelease(string.Format("Berechtigungsanfrage von unbekanntem Zustand {0}", eventData.StateID));
						break;
					}
					// A non-null result from the state makes the main window enter its state
					// again.
					if (state.PermissionChecked(access.CheckPermission(eventData)) != null)
					{
						hauptfenster.NotifyEnterState(true);
					}
					break;
				case EventClasses.EVENT_LEAVE_STATE:
					hauptfenster.NotifyEnterState(true);
					break;
				default:
					bool isResponsible;
					// Events with no case of their own go to the main window; only a non-null
					// reply is sent back, under the reply's own event code.
					DispatcherEventData response = hauptfenster.NotifyEventData(eventData, out isResponsible);
					if (response != null)
					{
						int eventID, errorCode;
						bool handlerAssigned;
						client.SendEvent(ClientType.DispatcherClientType, response.ToByteArray(), response.EventKennung, out eventID, out handlerAssigned, out errorCode);
					}
					break;
			}
		}

		#endregion
	}
}
