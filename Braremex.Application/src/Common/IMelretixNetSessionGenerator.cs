/*
 * Builds an engine session, returned as object, from a domain session; an overload also takes the
 * application mode.
 */
using Braremex.Domain;
using Braremex.Domain.Common;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of MelretixNetSessionGenerator.
    /// </summary>
    public interface IMelretixNetSessionGenerator
    {
        object GenerateSession(Session session);
        object GenerateSession(Session session, ApplicationModes appMode);
    }
}
