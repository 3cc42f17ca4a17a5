/*
 * Wraps one business object together with the session it is attached to, binding them in the
 * constructor and releasing both on disposal. Derived classes supply the log and work through the
 * two protected fields, and Dispose frees the object before the session.
 */
#region

using System;
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Domain.Common;
using MELRETIXNetObjects;

#endregion

namespace Braremex.Application
{
    /// <summary>
    ///     Base class for services that wrap a business object and its session.
    /// </summary>
    /// <typeparam name="TBusinessObject"></typeparam>
    public abstract class BusinessObjectServiceBase<TBusinessObject> : BusinessObjectServiceBaseLock, IBusinessObjectServiceBase, IDisposable where TBusinessObject : class, IPSFBO_Base
    {
        protected TBusinessObject BusinessObject;

        protected IPSFSession MelretixNetSession;

        /// <summary>
        ///     Logging object, must be set in the derived classes.
        /// </summary>
        protected abstract Log Log { get; }

        /// <param name="melretixNetSession"></param>
        /// <param name="businessObject"></param>
        protected BusinessObjectServiceBase(IPSFSession melretixNetSession, TBusinessObject businessObject)
        {
            MelretixNetSession  = melretixNetSession ?? throw new ArgumentNullException(nameof(melretixNetSession));
            BusinessObject = businessObject ?? throw new ArgumentNullException(nameof(businessObject));
            // Both arguments are null-checked first, so SetSession never runs with a missing
            // session or object.
            BusinessObject.SetSession(MelretixNetSession);
        }

        /// <param name="applicationMode"></param>
        public void ChangeApplicationMode(ApplicationModes applicationMode)
        {
            // Sets the mode on the same session instance that was handed to the business object in
            // the constructor.
            MelretixNetSession.AppMode = applicationMode;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Log is read without a null check, so a derived class's Log must return an
                // object.
                Log.Verbose("Disposing business object and session");
                BusinessObject?.Dispose();
                MelretixNetSession?.Dispose();
            }
        }
    }
}
