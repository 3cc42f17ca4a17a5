/*
 * Reads framework events by load options and records new ones synchronously.
 */
using System.Collections.Generic;
using Braremex.Domain;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of FrameworkEventService.
    /// </summary>
    public interface IFrameworkEventService
    {
        List<FrameworkEvent> Load(LoadOptions options);
        void Add(FrameworkEvent frameworkEvent);
    }
}
