using System;
using System.ServiceProcess;

namespace A5Service
{
    static class Program
    {
        /// <summary>
        /// Runs under the service manager; started from a console (or with --console, where the
        /// runtime can't tell, as under Mono), it runs until Enter is pressed.
        /// </summary>
        static void Main(string[] args)
        {
            var service = new A5Service();
            if (Environment.UserInteractive || Array.IndexOf(args, "--console") >= 0)
            {
                service.TestStartupAndStop(args);
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
