/*
 * Runs the Bio server's bootstrap without the servers fixture, so the data service it calls is
 * down. Checks that the terminal manager and the message logger both cope with that.
 */
using System;
using System.IO;
using Brarenix.Bio.Core;
using Brarenix.Bio.ServerService;
using Brarenix.Bio.Service;
using Brarenix.Bio.Terminal;
using Brarenix.Musketeer.Shared.RILShared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Bio server without the AxTraxPro server's data service (no fixture runs it here).
    /// </summary>
    public class DataServiceDownTests
    {
        [Fact]
        public void ManagerStartsWithNoTerminalsAndLogsWhy()
        {
            // Registers the services resolved next; each test calls this itself.
            BioBootstrapService.BioBootstrap();
            var manager = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
            manager.Stop();
            // Records the log length after Stop, so the Substring below checks only what Start
            // writes.
            var logged = File.ReadAllText(RILCommonDebug.LogFile).Length;

            manager.Start();

            // With the data service down, Start ends with no terminals and writes an exception to
            // the log rather than throwing.
            Assert.Empty(TerminalsManager.Instance.Terminals);
            Assert.Contains("Exception", File.ReadAllText(RILCommonDebug.LogFile).Substring(logged));
        }

        [Fact]
        public void DBMessageLoggerNeverThrows()
        {
            BioBootstrapService.BioBootstrap();
            // Has no assertion: it passes if logging a message with the data service down does not
            // throw.
            BioServiceLocator.Instance.Resolve<IBioDBMessageLogger>().LogDBMessage("Op", "Op", "Terminal", "Terminal", "lost", "lost");
        }
    }
}
