/*
 * Registers the service for installation tools as "AxTraxPro Bio Server", starting automatically
 * under the LocalService account, which needs no user name or password.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Brarenix.Bio.ServerService
{
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private ServiceProcessInstaller serviceProcessInstaller1;
		private ServiceInstaller sinBio;
		private IContainer components = null;

		public ProjectInstaller()
		{
			this.InitializeComponent();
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
			this.serviceProcessInstaller1 = new ServiceProcessInstaller();
			this.sinBio = new ServiceInstaller();

			this.serviceProcessInstaller1.Account = ServiceAccount.LocalService;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;

			this.sinBio.ServiceName = "AxTraxPro Bio Server";
			this.sinBio.StartType = ServiceStartMode.Automatic;

			this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.sinBio });
		}
	}
}
