/*
 * Wraps the engine as a Windows service. The constructor names it and logs initialization. OnStart
 * runs BioServerServiceEngine.Start on a long-running task because Start blocks in its loop, while
 * OnStop calls Stop directly. Progress goes both to the debug log and to the service's event log
 * with categories and event IDs.
 */
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Brarenix.Bio.ServerService
{
	internal class BioService : ServiceBase
	{
		private IContainer components = null;

		public BioService()
		{
			this.InitializeComponent();

			RILCommonDebug.DBG($"{this.ServiceName} initialized successfully");

			EventLogExtentions.WriteMessageToEventLog(this.EventLog, this.ServiceName, "initialized successfully", EventLogEntryType.Information, ServerServiceEventCategory.Initialization, ServerServiceEvent.Initialization_Success);
		}

		protected override void OnStart(string[] args)
		{
			// LongRunning asks for a dedicated thread so the blocking loop does not hold a pool
			// thread, and OnStart returns without waiting for it.
			Task.Factory.StartNew(() =>
			{
				try
				{
					RILCommonDebug.DBG($"{ServiceName} is starting...");

					BioServerServiceEngine.IsService = true;

					BioServerServiceEngine.Start();

					RILCommonDebug.DBG($"{ServiceName} started successfully");

					this.EventLog.WriteMessageToEventLog(this.ServiceName, "started successfully", EventLogEntryType.Information, ServerServiceEventCategory.Start, ServerServiceEvent.Start_Success);
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);

					this.EventLog.WriteErrorToEventLog(this.ServiceName, "failed to start", EventLogEntryType.Error, ServerServiceEventCategory.Start, ServerServiceEvent.Start_Failure, ex);
				}
			}, TaskCreationOptions.LongRunning).ConfigureAwait(false);
		}

		protected override void OnStop()
		{
			try
			{
				RILCommonDebug.DBG($"{ServiceName} is stopping...");

				BioServerServiceEngine.Stop();

				// Timeout is true when Stop returned without setting Stopped, which happens when
				// the engine had no running token.
				RILCommonDebug.DBG($"{ServiceName} stopped successfully (Timeout:{!BioServerServiceEngine.Stopped})");

				this.EventLog.WriteMessageToEventLog(this.ServiceName, $"stopped successfully (Timeout:{!BioServerServiceEngine.Stopped})", EventLogEntryType.Information, ServerServiceEventCategory.Stop, ServerServiceEvent.Stop_Success);
			}
			catch (Exception ex)
			{
				this.EventLog.WriteErrorToEventLog(this.ServiceName, "failed to stop", EventLogEntryType.Error, ServerServiceEventCategory.Stop, ServerServiceEvent.Stop_Failure, ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the service name, the same string ProjectInstaller installs the service under.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "AxTraxPro Bio Server";
		}
	}
}
