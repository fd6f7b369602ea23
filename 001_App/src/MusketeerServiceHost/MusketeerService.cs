/*
 * Hosts the server inside a Windows service. OnStart hands ServerRoot.Main to a long-running task,
 * so OnStart itself returns at once. OnStop signals the server through the shared static
 * ServerRoot.Stop flag and waits for the flag to be cleared. Progress goes to the debug log, and
 * both progress and failures go to the Windows event log under the service name.
 */
using System;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Diagnostics;

using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.RILShared;

using EventLogHelpers;

namespace MusketeerServiceHost
{
    internal sealed class MusketeerService : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;
        
        internal MusketeerService()
        {
            this.InitializeComponent();
            RILCommonDebug.DBG(ServiceName + ASCIIConstants.DefaultSVCStart, false);
            // This entry is written while the service object is constructed, before OnStart runs.
            // It relies on ServiceName having already been set by InitializeComponent.
            EventLog.WriteInfo(ServiceName, ASCIIConstants.DefaultServiceStarted, EventLogEntryType.Information, EventConstants.EventCategory.Service, EventId.Default);
        }

        protected override void OnStart(string[] args)
        {
            // The returned task is not awaited, so failures in ServerRoot.Main are reported only
            // by RunServer's own catch block.
            Task.Factory.StartNew(RunServer, TaskCreationOptions.LongRunning).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected override void OnStop()
        {
            try
            {
                RILCommonDebug.DBG(ServiceName + ASCIIConstants.DefaultSVCStop, false);

                ServerRoot.Stop = true;
                // Polls once a second for at most 10 seconds and stops early once ServerRoot.Stop
                // reads false again. The value logged afterwards is therefore still true when the
                // wait ran out.
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (!ServerRoot.Stop)
                        break;
                }
                RILCommonDebug.DBG(string.Format(ASCIIConstants.DefaultServiceStop, ServiceName, ServerRoot.Stop), false);
                EventLog.WriteInfo(ServiceName, string.Format(ASCIIConstants.DefaultServiceStopped, ServerRoot.Stop), EventLogEntryType.Information, EventConstants.EventCategory.ServiceStop, EventId.ServiceStop);
            }
            catch (Exception ex)
            {
                EventLog.WriteError(ServiceName, ASCIIConstants.DefaultServiceStopError, EventLogEntryType.Error, EventConstants.EventCategory.ServiceStop, EventId.ServiceStopError, ex);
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

        private void InitializeComponent()
        {
            this.ServiceName = ASCIIConstants.DefaultServiceSetup;
        }

        private void RunServer()
        {
            try
            {
                RILCommonDebug.DBG(ServiceName + ASCIIConstants.DefaultMainStart, false);

                // The flag is set before Main is entered; the console path in ServiceLauncher
                // calls Main without setting it.
                ServerRoot.IsService = true;
                ServerRoot.Main();

                RILCommonDebug.DBG(ServiceName + ASCIIConstants.DefaultMainStop, false);
                EventLog.WriteInfo(ServiceName, ASCIIConstants.DefaultMainSuccess, EventLogEntryType.Information, EventConstants.EventCategory.Server, EventId.Server);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, false);
                EventLog.WriteError(ServiceName, ASCIIConstants.DefaultMainError, EventLogEntryType.Error, EventConstants.EventCategory.Server, EventId.ServerError, ex);
            }
        }
    }
}
