/*
 * Registers the server as a Windows service that runs as LocalService and starts automatically.
 * The constructor builds the process installer and the service installer. A BeforeInstall handler
 * then adds an event-log source named after the service if no such source exists yet. The service
 * name and display name both come from the same constant that MusketeerService assigns to its
 * ServiceName.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();

            // The handler reads serviceInstaller.ServiceName, so it can only be attached after
            // InitializeComponent has created that installer.
            BeforeInstall += new InstallEventHandler(ProjectInstaller_BeforeInstall);
        }

        private void ProjectInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            if (!System.Diagnostics.EventLog.SourceExists(serviceInstaller.ServiceName))
            {
                var myEventLogInstaller = new System.Diagnostics.EventLogInstaller
                {
                    Source = serviceInstaller.ServiceName,
                    UninstallAction = UninstallAction.Remove,
                };
                Installers.Add(myEventLogInstaller);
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
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller.Account = ServiceAccount.LocalService;          
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            this.serviceInstaller.DisplayName = ASCIIConstants.DefaultServiceSetup;
            this.serviceInstaller.ServiceName = ASCIIConstants.DefaultServiceSetup;
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }
    }
}
