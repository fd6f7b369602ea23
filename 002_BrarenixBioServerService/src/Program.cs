/*
 * Entry point choosing between console and Windows-service modes. With a user session or an
 * attached debugger and no arguments it adds "/d", which runs BioServerServiceEngine.Start
 * directly on the main thread; otherwise BioService is handed to the service control manager. A
 * named mutex lets a second process log an error and exit. Handlers registered first send
 * unhandled and unobserved task exceptions to the log, failing fast on out-of-memory.
 */
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Brarenix.Bio.ServerService
{
	static class Program
	{
		private const string MUTEX_NAME = "AxTraxPro Bio Server";

		static void Main(string[] args)
		{
			RegisterUnhandledExceptions();

			if (Environment.UserInteractive || Debugger.IsAttached)
			{
				if (args.Length == 0)
				{
					args = new string[] { "/d" };
				}
			}

			bool instanceCountOne = false;

			// createdNew comes back false when another process already created a mutex of this
			// name.
			using (Mutex mtx = new Mutex(true, MUTEX_NAME, out instanceCountOne))
			{
				if (!instanceCountOne)
				{
					var ex = new InvalidOperationException("AxTraxPro Bio Server is already running!");
					RILCommonDebug.ErrorLog(ex);
					return;
				}

				Thread.CurrentThread.Name = "root";

				try
				{
					RILCommonDebug.DBG("AxTraxPro Server " + AxTraxProAssemblyInfo.AssemblyVersion + ", IP: " + PortListner.GetLocalIP() + " - Starting ...");

					if (args?.Any(arg => arg == "/d") ?? false)
					{
						BioServerServiceEngine.Start();
					}
					else
					{

						ServiceBase.Run(new BioService());
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			}
		}

		private static void HandleAggregateException(AggregateException ex)
		{
			AggregateException flat = ex.Flatten();

			var outOfMemException = flat.InnerExceptions.FirstOrDefault(e => e is OutOfMemoryException);

			if (outOfMemException != null)
			{
				Environment.FailFast("Out Of Memory !!!", outOfMemException);
			}

			// The predicate returns true for every flattened inner exception, so each is logged
			// and Handle throws nothing.
			flat.Handle(e =>
			{
				RILCommonDebug.ErrorLog(e);

				return true;
			});
		}

		private static void RegisterUnhandledExceptions()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) =>
			{
				try
				{
					HandleAggregateException(e.Exception);
					// Marking the exception observed keeps the runtime's unobserved-task policy
					// from escalating it.
					e.SetObserved();
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			};
		}

		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets this handler also receive corrupted-state
		/// exceptions; if reporting throws, the process fails fast.
		/// </summary>
		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				Exception ex = e.ExceptionObject as Exception;

				if (ex == null)
				{
					return;
				}

				if (ex is OutOfMemoryException)
				{
					Environment.FailFast("Out Of Memory !!!", ex);
				}
				else if (ex is AggregateException)
				{
					HandleAggregateException(ex as AggregateException);
				}
				else
				{
					RILCommonDebug.DBG($"UnhandledException - IsTerminating:{e.IsTerminating}");

					RILCommonDebug.ErrorLog(ex,true);
				}
			}
			catch (Exception ex)
			{
				Environment.FailFast("An error occurred whilst reporting an error", ex);
			}
		}
	}
}
