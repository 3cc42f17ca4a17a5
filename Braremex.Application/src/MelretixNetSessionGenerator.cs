/*
 * Builds and initialises a session object from the application's Session values, running in
 * Production mode unless another mode is given.
 */
using Braremex.Application.Common;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using MELRETIXNetObjects;

namespace Braremex.Application
{
    public class MelretixNetSessionGenerator : IMelretixNetSessionGenerator
    {
        public object GenerateSession(Session session)
        {
            // The single-argument overload always uses Production mode.
            return GenerateSession(session, ApplicationModes.Production);
        }

        public object GenerateSession(Session session, ApplicationModes appMode)
        {
            var melretixSession = new MELRETIXNetSession();
            melretixSession.Initialise(AppConstants.MelretixApplicationName,
                session.UserId,
                session.CompanyCode,
                session.Server,
                session.Database,
                5264198,
                true
                );
            // The mode is assigned after Initialise, so it is set on a session that has already
            // been initialised.
            melretixSession.AppMode = appMode;
            return melretixSession;
        }
    }
}
