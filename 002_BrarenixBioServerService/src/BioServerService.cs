/*
 * Exposes the bio server's WCF operations and hands each one to a service resolved from
 * BioServiceLocator at call time, so the class keeps no state of its own. The service behavior
 * keeps one instance for all clients, lets calls run concurrently and does not marshal them to a
 * synchronization context. Some operations return null or false when the locator yields no service
 * while others call it directly. Only SearchTerminals catches and logs exceptions; the other
 * operations do not catch.
 */
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;
using Brarenix.Bio.Data.Idemia;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.Service;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.ServiceModel;

namespace Brarenix.Bio.ServerService
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class BioServerService : IBioServerService
	{
		public void TestService(string name)
		{
		}

		public BioNetworkInfo GeTerminalNetworkInfo(string mac)
		{
			IBioNetworkService service = BioServiceLocator.Instance.Resolve<IBioNetworkService>();
			if (service == null)
			{
				return null;
			}
			return service.GeTerminalNetworkInfo(mac);
		}

		public bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, string strServerIP, int port)
		{
			IBioNetworkService service = BioServiceLocator.Instance.Resolve<IBioNetworkService>();
			if (service == null)
			{
				return false;
			}
			return service.SetTerminalNetworkInfo(mac, strTerminalIP, strSubnet, strGateway, strServerIP, port);
		}

		public TerminalInfo[] SearchTerminals(DiscoveryArgs args)
		{
			IBioDiscoveryService service = BioServiceLocator.Instance.Resolve<IBioDiscoveryService>();
			if (service == null)
			{
				return null;
			}
			// A failure in discovery is logged and becomes a null result, the same answer the
			// caller gets when no discovery service is registered.
			TerminalInfo[] terminals = null;
			try
			{
				terminals = service.SearchTerminals(args);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, false);
			}
			return terminals;
		}

		public bool ApplyUDPConfiguration(DiscoveryArgs args)
		{
			IBioDiscoveryService service = BioServiceLocator.Instance.Resolve<IBioDiscoveryService>();
			if (service == null)
			{
				return false;
			}
			return service.ApplyUDPConfiguration(args);
		}

		public EnrollmentResult EnrollFingerprint(EnrollmentArgs args)
		{
			IBioEnrollmentService service = BioServiceLocator.Instance.Resolve<IBioEnrollmentService>();
			if (service == null)
			{
				return null;
			}
			return service.EnrollFingerprint(args);
		}

		public EnrollmentResult EnrollFace(EnrollmentArgs args)
		{
			IBioEnrollmentService service = BioServiceLocator.Instance.Resolve<IBioEnrollmentService>();
			if (service == null)
			{
				return null;
			}
			return service.EnrollFace(args);
		}

		public void FirmwareUpdate(FirmwareUpdateRequest request)
		{
			IBioFirmwareUpdateService service = BioServiceLocator.Instance.Resolve<IBioFirmwareUpdateService>();
			service.FirmwareUpdate(request);
		}

		public double GetFirmwarePosition(TerminalInfo terminal)
		{
			IBioFirmwareUpdateService service = BioServiceLocator.Instance.Resolve<IBioFirmwareUpdateService>();
			return service.GetFirmwarePosition(terminal);
		}

		public string GetFirmwareVersion(TerminalInfo terminal)
		{
			IBioFirmwareUpdateService service = BioServiceLocator.Instance.Resolve<IBioFirmwareUpdateService>();
			return service.GetFirmwareVersion(terminal);
		}

		public FirmwareArgs GetBioFirmwareFiles(ModelType type)
		{
			IBioFirmwarePathService service = BioServiceLocator.Instance.Resolve<IBioFirmwarePathService>();
			return service.GetBioFirmwareFiles(type);
		}

		public DateTime GetTerminalTime(TerminalInfo info)
		{
			IBioTimeService service = BioServiceLocator.Instance.Resolve<IBioTimeService>();
			return service.GetTerminalTime(info);
		}

		public bool SetTerminalTime(TerminalInfo info, DateTime date)
		{
			IBioTimeService service = BioServiceLocator.Instance.Resolve<IBioTimeService>();
			return service.SetTerminalTime(info, date);
		}

		public void RefreshBioAuthentication()
		{
			ITerminalsManager service = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
			service.SetBioAuthentication();
		}

		public void UpdateTerminalManager(int terminalId, TerminalManagerEvent e)
		{
			IBioDBService dbservice = BioServiceLocator.Instance.Resolve<IBioDBService>();
			// The terminal is read from the database by ID, so Add and Edit pass the stored record
			// to the manager rather than client data; an unknown ID returns without notifying the
			// manager.
			TerminalInfo terminal = dbservice.GetTerminalByID(terminalId);
			if (terminal == null)
			{
				return;
			}
			ITerminalsManager service = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
			// Only Add, Edit and Delete act; any other TerminalManagerEvent value does nothing,
			// and Delete passes just the terminal's ID and type.
			switch (e)
			{
				case TerminalManagerEvent.Add:
					service.AddTerminal(terminal);
					break;
				case TerminalManagerEvent.Edit:
					service.UpdateTerminal(terminal);
					break;
				case TerminalManagerEvent.Delete:
					service.DeleteTerminal(terminal.ID, terminal.Type);
					break;
			}
		}

		public ConnectBioTerminalResponse Connect(BioConnectArgs args)
		{
			IBioConnectService service = BioServiceLocator.Instance.Resolve<IBioConnectService>();
			// The null-conditional call makes an unregistered connect service yield a null
			// response instead of an exception.
			return service?.Connect(args);
		}

		public bool UpdateTerminalOnServer(TerminalInfo terminal)
		{
			IBioDBService service = BioServiceLocator.Instance.Resolve<IBioDBService>();
			// Certificate files are copied first so the terminal is saved with the paths
			// CopyFileBio returns in place of the ones the caller sent.
			UpdateBioPaths(terminal);
			return service.UpdateTerminal(terminal);
		}

		private void UpdateBioPaths(TerminalInfo terminal)
		{
			// Each path is handled only when the terminal, its NetInfo and that path are all
			// non-null; for a null terminal both copies are skipped.
			if (terminal?.NetInfo?.MaCertificatePath != null)
			{
				terminal.NetInfo.MaCertificatePath = Utils.FileBioHelper.CopyFileBio(terminal.NetInfo.MaCertificatePath, "ma-certificate.pem", terminal);
			}

			if (terminal?.NetInfo?.ClientCertificatePath != null)
			{
				terminal.NetInfo.ClientCertificatePath = Utils.FileBioHelper.CopyFileBio(terminal.NetInfo.ClientCertificatePath, "client-certificate.pem", terminal);
			}
		}
	}
}
