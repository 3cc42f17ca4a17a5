using System;
using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of UserService: reads users through the system data context; this service owns the
    /// context and disposes it.
    /// </summary>
    public interface IUserService : IDisposable
    {
        List<User> LoadAll();
        List<User> LoadAll(LoadOptions options);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        User Load(int id);
        User Load(string code);
        List<GenericHeader> Search(SearchRequest request);
    }
}
