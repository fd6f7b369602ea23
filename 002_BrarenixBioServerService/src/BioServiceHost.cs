using Brarenix.Bio.Service;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace Brarenix.Bio.ServerService
{
	public class BioServiceHost : IHostHandling
	{
		private CancellationTokenSource cts { get; set; } = null;

		// The Faulted handler and the polling loop can restart at once, from different threads.
		private readonly object hostLock = new object();

		public static BioServiceHost Instance { get; } = new BioServiceHost();

		private BioServiceHost()
		{
			// These settings are process-wide and affect every outgoing HTTP connection, not only
			// this host.
			ServicePointManager.DefaultConnectionLimit = 10; //Limits to 10 connections
			ServicePointManager.MaxServicePointIdleTime = 5; //Allow the use of idle sockets to be reused for a maximum of 5 milliseconds
			try
			{
				ServicePointManager.ReusePort = true; //Allow outgoing ports to be shared
			}
			catch (NotImplementedException)
			{
				// Mono does not implement port reuse; connections then work without it.
			}
		}

		/// <summary>
		/// Stop must come first; StartHosting does nothing while a token source exists.
		/// </summary>
		public void RestartService()
		{
			lock (this.hostLock)
			{
				this.StopHosting();
				this.StartHosting();
			}
		}

		public void StartHosting()
		{
			lock (this.hostLock)
			{
				if (this.cts != null)
				{
					return;
				}

				this.cts = new CancellationTokenSource();
				var token = this.cts.Token;

				RILCommonDebug.DBG("WCF hosting starting ...");

				Task.Run(() => this.RunHostWork(token), token).ConfigureAwait(false);
			}
		}

		private async Task RunHostWork(CancellationToken token)
		{
			try
			{
				using (var bioServiceHost = new ServiceHost(typeof(BioServerService)))
				{
					// On fault the host is aborted and hosting is restarted once, by whichever of
					// this handler and the polling loop comes first. A new loop opens its own
					// ServiceHost while this one exits on cancellation.
					bioServiceHost.Faulted += (s, e) =>
					{
						try
						{
							RILCommonDebug.ErrorLog(new CommunicationException("Bio server host is faulted"));
							bioServiceHost.Abort();
						}
						catch (Exception ex)
						{
							RILCommonDebug.ErrorLog(ex);
						}

						lock (this.hostLock)
						{
							if (!token.IsCancellationRequested)
							{
								this.RestartService();
							}
						}
					};

					bioServiceHost.Open();

					while (!token.IsCancellationRequested)
					{
						try
						{
							token.ThrowIfCancellationRequested();

							// Cancelling during this delay throws and is caught below, then the
							// loop test ends the loop.
							await Task.Delay(30000, token);

							if (bioServiceHost?.State == CommunicationState.Faulted)
							{
								RILCommonDebug.DBG("Bio server host is in faulted state!");

								lock (this.hostLock)
								{
									if (!token.IsCancellationRequested)
									{
										this.RestartService();
									}
								}
							}
						}
						catch (TaskCanceledException)
						{
							// StopHosting cancelled the delay: a normal stop, not an error.
						}
						catch (Exception ex)
						{
							RILCommonDebug.ErrorLog(ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public void StopHosting()
		{
			lock (this.hostLock)
			{
				try
				{
					if (this.cts == null)
					{
						return;
					}

					RILCommonDebug.DBG("WCF hosting stopping ...");

					this.cts?.Cancel();
					this.cts?.Dispose();
					this.cts = null;
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			}
		}
	}
}
