using System;
using Braremex.Domain.Common;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of BusinessObjectServiceBase: base class for services that wrap a business object and
    /// its session.
    /// </summary>
    public interface IBusinessObjectServiceBase : IDisposable
    {
        void ChangeApplicationMode(ApplicationModes applicationMode);
    }
}
