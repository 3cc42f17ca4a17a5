using System;

namespace Braremex.Application
{
    /// <summary>
    /// Argument guards for the services.
    /// </summary>
    internal static class Arg
    {
        public static void ThrowIfNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
