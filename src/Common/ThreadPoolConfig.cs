/*
 * Raises the thread pool's worker-thread limit to 100 when it is lower, keeping the
 * completion-port limit; a higher limit is left unchanged.
 */
using System.Threading;

namespace IXSALIA.Industrial.Timemaster.Common
{
	public static class ThreadPoolConfig
	{
		private const int MaxWorkerThreads = 100;

		/// <summary>
		/// Erhöht die maximale Anzahl der Worker-Threads des Threadpools
		/// </summary>
		public static void SetMaxWorkerThreads()
		{
			int workerThreads, completionPortThreads;
			ThreadPool.GetMaxThreads(out workerThreads, out completionPortThreads);
			if (workerThreads < MaxWorkerThreads)
			{
				ThreadPool.SetMaxThreads(MaxWorkerThreads, completionPortThreads);
			}
		}
	}
}
