/*
 * Runs the bio server in the foreground: Start bootstraps the service locator, starts WCF hosting,
 * then after a fixed pause starts the terminals manager and blocks in a heartbeat loop until Stop
 * cancels the token. The static cts doubles as the running marker, so a second Start returns at
 * once, and Stop clears it before stopping the manager and then hosting.
 */
using Brarenix.Bio.Service;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Threading;

namespace Brarenix.Bio.ServerService
{
	public class BioServerServiceEngine
	{
		public static bool Stopped { get; set; }

		public static bool IsService { get; set; }

		private static CancellationTokenSource cts { get; set; }

		public static void Start()
		{
			try
			{
				if (cts != null)
				{
					return;
				}
				cts = new CancellationTokenSource();
				CancellationToken token = cts.Token;

				RILCommonDebug.DBG("AxTraxPro Bio Server " + AxTraxProAssemblyInfo.AssemblyVersion + ", IP: " + PortListner.GetLocalIP() + " - Starting ...");

				BioBootstrapService.BioBootstrap();

				BioServiceHost.Instance.StartHosting();

				// StartHosting returns after queuing the host on a background task, so this
				// 10-second pause comes before the terminals manager starts.
				Thread.Sleep(10000);

				var manager = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
				manager.Start();

				while (!token.IsCancellationRequested)
				{
					token.ThrowIfCancellationRequested();

					Thread.Sleep(30000);

					RILCommonDebug.DBG("Bio Server running ...");
				}
			}
			catch (System.Threading.Tasks.TaskCanceledException)
			{
				RILCommonDebug.DBG("Bio Server stopped ...");
			}
			catch (ThreadAbortException) when (cts == null)
			{
				// Stop has run; the runtime aborts the loop's sleep as the process exits.
				Thread.ResetAbort();
				RILCommonDebug.DBG("Bio Server stopped ...");
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				Environment.FailFast("Error running bio server", ex);
			}

			// Stopped is set on each way out of Start and Stop except Stop's early return when
			// nothing runs; BioService reports a false value as a timeout.
			Stopped = true;
		}

		public static void Stop()
		{
			try
			{
				if (cts == null)
				{
					return;
				}

				RILCommonDebug.DBG("WCF hosting stopping ...");

				cts?.Cancel();
				cts?.Dispose();
				cts = null;

				RILCommonDebug.DBG("AxTraxPro Bio Server " + AxTraxProAssemblyInfo.AssemblyVersion + ", IP: " + PortListner.GetLocalIP() + " - Stopping ...");

				var manager = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
				manager.Stop();

				BioServiceHost.Instance.StopHosting();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}

			Stopped = true;
		}
	}
}
