/*
 * Fills the shared BioServiceLocator with the mappings the rest of the server resolves by
 * interface: logging, database, discovery, enrollment, time, firmware, connection, network and the
 * per-model terminal services. BioServerServiceEngine.Start calls BioBootstrap before it starts
 * WCF hosting and before the terminals manager starts. The operations of BioServerService and the
 * engine look their services up here, so the mappings are in place before they first resolve.
 */
using Brarenix.Bio.Core;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.Service;
using Brarenix.Bio.ServerService.Services;
using Brarenix.Bio.Terminal;

namespace Brarenix.Bio.ServerService
{
	public class BioBootstrapService
	{
		public static void BioBootstrap()
		{
			var serviceLocator = BioServiceLocator.Instance;
			serviceLocator.Register<IBioDBMessageLogger, BioDBMessageLogger>();
			serviceLocator.Register<IBioLogger, BioLogger>();

			// RegisterSingle binds one already-built object rather than a type, so IBioDBService
			// and ITerminalsManager resolve to the BioDBClientService created here and to
			// TerminalsManager.Instance.
			serviceLocator.RegisterSingle<IBioDBService>(new BioDBClientService());
			serviceLocator.Register<IBioDiscoveryServiceFactory, BioDiscoveryServiceFactory>();
			serviceLocator.Register<IBioSnapshotService, BioSnapshotService>();
			serviceLocator.Register<IBioDiscoveryService, BioDiscoveryService>();
			serviceLocator.Register<IBioEnrollmentServiceFactory, BioEnrollmentServiceFactory>();
			serviceLocator.Register<IBioEnrollmentService, BioEnrollmentService>();
			serviceLocator.Register<IBioTimeServiceFactory, BioTimeServiceFactory>();
			serviceLocator.Register<IBioTimeService, BioTimeService>();
			serviceLocator.Register<IBioFirmwareUpdateServiceFactory, BioFirmwareUpdateServiceFactory>();
			serviceLocator.Register<IBioFirmwareUpdateService, BioFirmwareUpdateService>();
			serviceLocator.Register<IBioFirmwarePathService, BioFirmwarePathService>();
			serviceLocator.Register<IBioConnectServiceFactory, BioConnectServiceFactory>();
			serviceLocator.Register<IBioConnectService, Data.BioConnectService>();

			serviceLocator.Register<ITerminal8000Service, Terminal8000Service>();
			serviceLocator.Register<ITerminal9000Service, Terminal9000Service>();
			serviceLocator.Register<ITerminalHikvisionService, TerminalHikvisionService>();
			serviceLocator.Register<ITerminalIdemiaService, TerminalIdemiaService>();
			serviceLocator.RegisterSingle<ITerminalsManager>(TerminalsManager.Instance);
			serviceLocator.Register<IBioNetworkService, BioNetworkService>();
		}
	}
}
