/*
 * Reports the version of the assembly that contains this service.
 */
using Braremex.Application.Common;
using Braremex.Domain.Common;
using System;
using System.Reflection;

namespace Braremex.Application
{
    public class FrameworkService : IFrameworkService
    {
        private readonly IConnectionStringWrapper _connectionStringWrapper;
        private readonly IPSFNetSystem _businessObject;

        public FrameworkService(IConnectionStringWrapper connectionStringWrapper, IPSFNetSystem businessObject)
        {
            _connectionStringWrapper = connectionStringWrapper ?? throw new ArgumentNullException(nameof(connectionStringWrapper));
            _businessObject          = businessObject          ?? throw new ArgumentNullException(nameof(businessObject));
        }

        public string GetCurrentVersion()
        {
            // Version.ToString gives the four-part form, for example 1.2.0.0.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
