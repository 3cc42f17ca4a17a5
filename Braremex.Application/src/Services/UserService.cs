/*
 * Reads users from the system data context, either as whole User rows or as GenericHeader
 * projections, and builds text filters for user search. Each read that takes options validates
 * them for User, applies them to the Users query, then turns the query into a list. Search only
 * rewrites the request filter and hands the request to LoadHeaders. The single-user loads throw
 * FrameworkException when no row matches. The data context is owned by this service and is
 * disposed with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Services
{
    public class UserService : IUserService
    {
        private readonly IMelretixSystemDataContext _dataContext;

        public UserService(IMelretixSystemDataContext dataContext)
        {
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        private Log Log => Log.CreateFor<UserService>();

        /// <summary>
        /// Unlike the overload below, no load options are applied here, so the result is not
        /// narrowed by any filter, order or security setting.
        /// </summary>
        public List<User> LoadAll()
        {
            Log.Debug("Loading all users...");

            var result = _dataContext.Users
                .AsQueryable()
                .ToList();

            Log.Debug($"{result.Count} users loaded.");

            return result;
        }

        public List<User> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<User>();

            Log.Debug($"Loading all users with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var result = _dataContext.Users
                .AsQueryable()
                .ApplyLoadOptions(options)
                .ToList();

            Log.Debug($"{result.Count} users loaded.");

            return result;
        }

        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<User>();

            Log.Debug($"Loading user headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            // The projection runs after the options are applied and maps Username to Code, so
            // headers carry the login name as their code.
            var result = _dataContext.Users
                .AsQueryable()
                .ApplyLoadOptions(options)
                .Select(x => new GenericHeader { Id = x.Id, Code = x.Username, Title = x.Title })
                .ToList();

            Log.Debug($"{result.Count} user headers loaded.");

            return result;
        }

        public User Load(int id)
        {
            Log.Debug($"Loading user with id '{id}'...");

            // SingleOrDefault gives null when there is no match, which is handled below, but it
            // throws if more than one user shares the id.
            var result = _dataContext.Users
                .AsQueryable()
                .SingleOrDefault(x => x.Id == id);

            if (result == null)
            {
                var message = $"The user with id '{id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"User with id '{id}' loaded.");

            return result;
        }

        public User Load(string code)
        {
            Log.Debug($"Loading user with name '{code}'...");

            // Username is matched exactly; as with the id lookup, duplicate names make
            // SingleOrDefault throw rather than pick one.
            var result = _dataContext.Users
                .AsQueryable()
                .SingleOrDefault(x => x.Username == code);

            if (result == null)
            {
                var message = $"The user with name '{code}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"User with name '{code}' loaded.");

            return result;
        }

        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            //add to the filter
            if (string.IsNullOrWhiteSpace(request.Filter) == false
                && string.IsNullOrWhiteSpace(request.SearchTerm) == false)
            {
                // When both a filter and a search term exist, the existing filter is wrapped in
                // parentheses and joined with && so the term clause added below narrows it instead
                // of mixing with any || inside it. This changes the caller's request object.
                request.Filter = $"({request.Filter}) && ";
            }

            if (string.IsNullOrWhiteSpace(request.SearchTerm) == false)
            {
                // Double quotes are doubled so the term stays inside the quoted literal. For
                // example, Filter Active with term ab"c and CodeOnly false becomes (Active) &&
                // (Username.Contains("ab""c") || Title.Contains("ab""c")).
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                {
                    request.Filter += $"Username.Contains(\"{searchTerm}\")";
                }
                else
                {
                    request.Filter += $"(Username.Contains(\"{searchTerm}\") || Title.Contains(\"{searchTerm}\"))";
                }
            }

            // The rewritten request is passed as the load options, so its filter, order and
            // security settings go through the same validation and projection as any header load.
            // With a blank term the filter is left as it was.
            return LoadHeaders(request);
        }

        public void Dispose()
        {
            Log.Verbose("Disposing");

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path disposes the data context; no finalizer is declared here, so the
        /// false branch does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing data context");

                _dataContext?.Dispose();
            }
        }
    }
}
