/*
 * Entry point that hands the single service instance to the Windows service control manager.
 */
namespace Velsatec.Application.Service
{
    using System.ServiceProcess;

    public static class Program
    {
        private static void Main()
        {
            var servicesToRun = new ServiceBase[]
                                    {
                                        new VelsatecApplicationService()
                                    };
            // Run blocks until the service control manager stops the services.
            ServiceBase.Run(servicesToRun);
        }
    }
}
