/*
 * Carries the newly recorded binding to OnBindingAdded handlers; the constructor does not check
 * it.
 */
using System;
using MELRETIX.DependencyResolver.Interfaces;

namespace MELRETIX.DependencyResolver.Models
{
    public class BindingAddedEventArgs : EventArgs
    {
        public BindingAddedEventArgs(IBinding binding)
        {
            Binding = binding;
        }

        public IBinding Binding { get; }
    }
}
