/*
 * Registers the service with Windows at install time. The process runs under the LocalService
 * account with no user name or password. The service is named PSFTWService and starts
 * automatically with delayed start. RunInstaller(true) lets installation tools find this class.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PS_FacturaWebServicioWindows
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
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
        /// Both installers are built here and added to Installers, which the installation run then
        /// applies.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.DelayedAutoStart = true;
            this.serviceInstaller1.Description = "PS Servicio Facturación Web"; 
            this.serviceInstaller1.DisplayName = "PSFTWService";
            this.serviceInstaller1.ServiceName = "PSFTWService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

    }
}
