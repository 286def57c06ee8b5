using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace HistoryExplorer.Service {
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer {
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        public ProjectInstaller() {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            serviceInstaller.DisplayName = "History Explorer Service";
            serviceInstaller.ServiceName = "History Explorer Service";
            serviceInstaller.Description = "This service saves information related to History Explorer when files are saved.";

            EventLogInstaller match = null;
            foreach (System.Configuration.Install.Installer installer in serviceInstaller.Installers){ 
                if (installer is EventLogInstaller) { 
                    match = ((EventLogInstaller)installer); 
                    break; 
                }
            }
            
            if (match != null) { 
                serviceInstaller.Installers.Remove(match); 
            }


            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.AddRange(new Installer[] {
    serviceProcessInstaller,
    serviceInstaller});
        }
    }
}
