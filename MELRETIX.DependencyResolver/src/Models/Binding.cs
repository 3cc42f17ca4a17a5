/*
 * Holds one recorded binding; both types are fixed at construction, and null is stored as given
 * since nothing checks it.
 */
using System;
using MELRETIX.DependencyResolver.Interfaces;

namespace MELRETIX.DependencyResolver.Models
{
    public class Binding : IBinding
    {
        public Binding(Type boundType, Type implementationType)
        {
            BoundType = boundType;
            ImplementationType = implementationType;
        }

        public Type BoundType { get; }

        public Type ImplementationType { get; }
    }
}
