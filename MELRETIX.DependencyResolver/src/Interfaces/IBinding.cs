/*
 * Pairs one bound type with the implementation type recorded for it.
 */
using System;

namespace MELRETIX.DependencyResolver.Interfaces
{
    public interface IBinding
    {
        Type BoundType { get; }

        Type ImplementationType { get; }
    }
}
