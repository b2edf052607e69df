using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Management;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// Installs the service to run as LocalSystem with automatic start.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();

            // Overrides the display name from InitializeComponent. The service name must match the
            // one MobileObdarioDatabase sets.
            serviceInstaller1.DisplayName = "Mobile Obdario Database VI.2";
            serviceInstaller1.ServiceName = "Mobile Obdario Database";
        }
        public override void Install(IDictionary stateSaver)
        {
            // StopService is true for a service that stopped within 15 seconds or was already
            // stopped. The old registration is then deleted before base.Install registers it
            // again.
            if (StopService())
            {
                // eventually service gets restarted using new files. So we have to terminate it first.
                UninstallService();
            }
            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            // Starts the service only if it is stopped; a failed start is ignored.
            StartService();
            base.Commit(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            // The result is ignored, so uninstalling goes on even if the service did not stop.
            StopService();
            base.Uninstall(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public void UninstallService()
        {
            try
            {
                // Deletes the service through WMI Win32_Service. Any error, a missing service
                // included, is ignored.
                using (ManagementObject service = new ManagementObject(new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceInstaller1.ServiceName))))
                {
                    service.InvokeMethod("delete", null, null);
                }
            }
            catch (Exception)
            {
            }
        }

        private void StartService()
        {
            using (ServiceController serviceController = new ServiceController(serviceInstaller1.ServiceName))
            {
                if (serviceController.Status == ServiceControllerStatus.Stopped)
	            {
                    try
                    {
                        serviceController.Start();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        private bool StopService()
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(serviceInstaller1.ServiceName))
                {
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                        // A timeout throws and is caught below, returning false.
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 15));
                        if (serviceController.Status == ServiceControllerStatus.Stopped)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // An installed service that is already stopped is removed as well.
                    else if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Also returned for a missing service or another state such as StartPending.
            return false;
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = "Mobile Obdario Database";
            this.serviceInstaller1.ServiceName = "Mobile Obdario Database";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
