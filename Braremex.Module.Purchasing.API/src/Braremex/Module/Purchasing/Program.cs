/*
 * Initialises the Braremex bootstrapper, then blocks until a console line is read before
 * returning.
 */
using Braremex.Startup;
using System;

namespace Braremex.Module.Purchasing
{
    public class Program
    {
        public static void Main()
        {
            BraremexBootstrapper.Initialise();
            Console.ReadLine();
        }
    }
}
