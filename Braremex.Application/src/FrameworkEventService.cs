/*
 * Loads framework events from the data context and adds new ones. Load validates and applies the
 * caller's LoadOptions, then turns each stored JSON string back into an object. Add checks the
 * required fields, stamps the session user and stores the data as JSON serialized with the
 * injected contract resolver.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Braremex.Application
{
    public class FrameworkEventService : IFrameworkEventService
    {
        private readonly IPSFSession _melretixNetSession;
        private readonly IStandardDataContext _dataContext;
        private readonly IContractResolver _contractResolver;

        private readonly Log _log = Log.CreateFor<FrameworkEventService>();
        /// <summary>
        /// A new settings object is built on every access, always carrying the injected contract
        /// resolver.
        /// </summary>
        private JsonSerializerSettings SerializerSettings
        {
            get 
            { 
                return new JsonSerializerSettings() { ContractResolver = _contractResolver };
            }
        }

        public FrameworkEventService(IPSFSession melretixNetSession, IStandardDataContext dataContext, IContractResolver contractResolver)
        {
            _melretixNetSession    = melretixNetSession    ?? throw new ArgumentNullException(nameof(melretixNetSession));
            _dataContext      = dataContext      ?? throw new ArgumentNullException(nameof(dataContext));
            _contractResolver = contractResolver ?? throw new ArgumentNullException(nameof(contractResolver));
        }

        public List<FrameworkEvent> Load(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Rejects a malformed filter before any query is built.
            options.ValidateFor<FrameworkEvent>();

            _log.Debug($"Loading all framework events with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var frameworkEvents = _dataContext.FrameworkEvents
                .AsQueryable()
                .ApplyLoadOptions(options)
                .ToList();

            foreach (var ev in frameworkEvents)
            {
                try
                {
                    // Data is deserialized without a target type, giving Json.NET's generic
                    // objects rather than a typed class.
                    ev.Data = JsonConvert.DeserializeObject(ev.DataString);
                }
                catch (Exception)
                {
                    // A bad JSON string is only logged; the event is still returned.
                    _log.Error($"Failed to parse json for event id: {ev.Id}");
                }
            }

            _log.Debug($"{frameworkEvents.Count} framework events loaded.");

            return frameworkEvents;
        }

        public void Add(FrameworkEvent frameworkEvent)
        {
            if (frameworkEvent == null) { throw new ArgumentNullException("frameworkEvent"); }
            if (String.IsNullOrWhiteSpace(frameworkEvent.ModuleName)) { throw new EmptyArgumentException("ModuleName"); }
            if (String.IsNullOrWhiteSpace(frameworkEvent.Category)) { throw new EmptyArgumentException("Category"); }
            // Either link to a parent is enough; an event with neither is rejected.
            if (!frameworkEvent.ParentId.HasValue && String.IsNullOrWhiteSpace(frameworkEvent.ParentKey)) { throw new FrameworkException("An event requires a parentId or a parentKey"); }
            if (frameworkEvent.Data == null) { throw new ArgumentNullException("Data"); }

            // Any caller-supplied UserId is replaced by the session's user.
            frameworkEvent.UserId = _melretixNetSession.UserId;
            frameworkEvent.DataString = JsonConvert.SerializeObject(frameworkEvent.Data, SerializerSettings);

            try
            {
                _dataContext.FrameworkEvents.Add(frameworkEvent);
                _dataContext.SaveChanges();
            }
            catch (Exception ex)
            {
                // Storage failures are rethrown with the original exception attached.
                throw new FrameworkException("Failed to add event.", ex);
            }
        }
    }
}
