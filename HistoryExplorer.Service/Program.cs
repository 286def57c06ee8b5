/*
 * Process entry point: hands a single HistoryExplorerService to ServiceBase.Run, which blocks
 * while the service control manager drives it.
 */
using System.ServiceProcess;
using System.Security.Principal;
using System.Timers;

namespace HistoryExplorer.Service {
    static class Program {

        static void Main() {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { 
				new HistoryExplorerService()
			};

            ServiceBase.Run(ServicesToRun);
        }
    }
}
