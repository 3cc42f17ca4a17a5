/*
 * Data holder pairing a controller Type with its module name.
 */
using System;
using Braremex.Interfaces;

namespace Braremex.Startup.Activators
{
    public class ControllerType : IControllerType
    {
        public string ModuleName { get; set; }
        public Type Type { get; set; }
    }
}
