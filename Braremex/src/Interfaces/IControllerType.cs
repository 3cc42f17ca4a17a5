/*
 * Pairs a module name with a Type, both readable and writable.
 */
using System;

namespace Braremex.Interfaces
{
    public interface IControllerType
    {
        String ModuleName { get; set; }
        Type Type { get; set; }
    }
}
