/*
 * Registers the program as a Windows service when it is run through the installer tooling. The
 * service runs under LocalSystem and starts automatically with a delayed start, under the service
 * and display names set below.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Braremex
{
    [RunInstaller(true)]
    [ExcludeFromCodeCoverage]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller melretixCoreModuleServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller melretixCoreModuleServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both installers must be added to Installers: the process installer supplies the account,
        /// and the service installer supplies the name and start mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.melretixCoreModuleServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.melretixCoreModuleServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // melretixCoreModuleServiceProcessInstaller
            this.melretixCoreModuleServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.melretixCoreModuleServiceProcessInstaller.Password = null;
            this.melretixCoreModuleServiceProcessInstaller.Username = null;
            // melretixCoreModuleServiceInstaller
            this.melretixCoreModuleServiceInstaller.DelayedAutoStart = true;
            this.melretixCoreModuleServiceInstaller.Description = "PS Online Service";
            this.melretixCoreModuleServiceInstaller.DisplayName = "PS Online";
            this.melretixCoreModuleServiceInstaller.ServiceName = "PS Online";
            this.melretixCoreModuleServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // ProjectInstaller
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.melretixCoreModuleServiceProcessInstaller,
            this.melretixCoreModuleServiceInstaller});

        }
    }
}
