/*
 * Entry point that runs the application either as a Windows service or, when a debugger is
 * attached, as a console process that stays alive until "exit" is typed.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Braremex.Startup
{
    [ExcludeFromCodeCoverage]
    public static class Program
    {
        public static void Main(string[] arguments)
        {
            var serviceHost = new BraremexService();

            //For any pathed addressing to work
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            if (Debugger.IsAttached)
            {
                serviceHost.InitialiseBootstrapper();

                string input = null;
                // ToLower makes "exit" case-insensitive; blank lines keep the loop waiting.
                while (string.IsNullOrWhiteSpace(input) || input.ToLower() != "exit")
                {
                    input = Console.ReadLine();
                }

                return;
            }

            // Hands control to the service control manager, which calls OnStart.
            System.ServiceProcess.ServiceBase.Run(serviceHost);
        }
    }
}
