/*
 * Installer run by installation tools through RunInstaller. It registers the process as an
 * automatically starting service under LocalSystem and tries to start it right after installation.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Priletor.Online.License.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            service.ServiceName = "QuabeRio";
            service.Description = "PRILETOR eLIMS License Service";
            service.StartType = ServiceStartMode.Automatic;
            Installers.Add(process);
            Installers.Add(service);
            service.AfterInstall += Service_AfterInstall;
        }

        /// <summary>
        /// Starts the service under the name just installed. Any start failure is swallowed, so
        /// installation still succeeds and the service can start later through its Automatic start
        /// mode.
        /// </summary>
        private void Service_AfterInstall(object sender, InstallEventArgs e)
        {
            using (var controller = new ServiceController(service.ServiceName))
            {
                try
                {
                    controller.Start();
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
