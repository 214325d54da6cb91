/*
 * Starts the state machine process. It opens the log, registers a handler for unhandled
 * exceptions, and builds the configuration from the first argument or from fixed defaults. It then
 * creates the singleton, initializes it and blocks the main thread until the shutdown event is
 * set. The instance is disposed in every case before the log is closed.
 */
using System;
using System.Net.Sockets;

using IXSALIA.Logging;
using IXSALIA.Industrial.Timemaster.Common;
using IXSALIA.Industrial.Timemaster.TimemasterDatabase;
using IXSALIA.Industrial.Timemaster.Dispatcher;
using TMString = IXSALIA.Industrial.Timemaster.Common.TM6Common.stringLibrary;

namespace IXSALIA.Industrial.Timemaster.StateMachine
{
    public class Program
    {
        public static void Main(string[] args)
        {
            TM6Common.HideHourglass();
            Logger.OpenSafe(TM6Common.LoggingPath + "Statemachine.txt");
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			try {
				Logger.LogConsole = !TM6Common.IamTerminal;
				//Threadpooldefaults vergrößern, damit Statemachine zuverlässiger Stresstest übersteht
				ThreadPoolConfig.SetMaxWorkerThreads();
				ConfigClass myConfig;
				try
				{
					// Throws when no argument is given; that and any failure parsing the argument
					// are logged and replaced by the defaults below.
					myConfig = new ConfigClass(args[0]);
				}
				catch (Exception ex)
				{
					Logger.AddExceptionToLog(ex);
					myConfig = new ConfigClass("localhost", 49155, null, 49153, 3, new TerminalAddress(0), -1);
				}
				
				StateMachineClass.Instance = new StateMachineClass(myConfig);
				try {
					if (StateMachineClass.Instance.InitStateMachine()) {
						StateMachineClass.Instance.LogItRelease("StateMachine initialisiert: Auf Shutdown warten");
						//auf Beendigung durch Fremdprozess warten
						StateMachineClass.Instance.ShutdownEvent.WaitOne();
						StateMachineClass.Instance.LogItRelease("Shutdown-Event eingetroffen");
					}
					else {
						StateMachineClass.Instance.LogErrorRelease("Initialisierung fehlgeschlagen!");
					}
				}
				finally
				{
					// Runs whether initialization failed, the wait ended or an exception was
					// thrown.
					StateMachineClass.Instance.Dispose();
				}
			}
			catch (Exception ex) {
				Logger.AddExceptionToLog(ex);
			}
            finally
            {
                Logger.Close();
				// Removing with a new delegate instance works because delegates compare equal by
				// target and method.
				AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
        }
		/// <summary>
		/// Only logs; this event cannot stop the process from terminating.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
			Logger.AddErrorToLog("SM: CurrentDomain_UnhandledException");
			Logger.AddExceptionToLog(e.ExceptionObject as Exception);
		}
    }
}
