/*
 * Runs queued items one at a time, in the order they were added, on a single background worker
 * that the static constructor starts when the class is first used. Add appends to a locked list.
 * The worker loop reads the list's head under the lock, runs the shared delegate on it outside the
 * lock, logs any exception, and only then removes the item. An item therefore stays in the list
 * while it runs, and the loop sleeps a second whenever the list is empty.
 */
using System;
using OpenNETCF.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using IXSALIA.Logging;

namespace IXSALIA.Industrial.Timemaster.StateMachine
{
    public static class BackgroundWorkerFiFo
    {
        private static List<object> parameters;
        private static BackgroundWorker worker;
        /// <summary>
        /// Set only by the first Add call; later delegates passed to Add are ignored, so every
        /// queued item runs through the first one.
        /// </summary>
        private static Action<object> doTheRealWork = null;

        static BackgroundWorkerFiFo()
        {
            parameters = new List<object>();
            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerAsync();
        }

        private static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                object o = null;
                lock (parameters)
                {
                    if (parameters.Count > 0)
                        o = parameters[0];
                }

                if (o != null)
                {
                    try
                    {
                        doTheRealWork(o);
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                    }
                    RemoveFirst(o);
                    o = null;
                }
                else
                    Thread.Sleep(1000);
            }
        }

        public static void Add(object param, Action<object> doWork)
        {
            lock (parameters)
                parameters.Add(param);
            if (doTheRealWork == null)
                doTheRealWork = doWork;
        }

        private static void RemoveFirst(object param)
        {
            lock (parameters)
            {
                if (parameters[0] != param)
                    throw new InvalidOperationException();
                parameters.RemoveAt(0);
            }
        }
    }
}
