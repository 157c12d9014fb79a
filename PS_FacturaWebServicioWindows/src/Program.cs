using System.ServiceProcess;

namespace PS_FacturaWebServicioWindows
{
    static class Program
    {
        /// <summary>
        /// Main entry point for the process
        /// </summary>
        static void Main()
        {
            // Run hands the service to the Service Control Manager and blocks until the service
            // stops.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new PSFTWService() };
            ServiceBase.Run(ServicesToRun);
        }

    }

}
