using System;
using System.Net.Http;
using Braremex.Domain;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of RequestResolver: builds per-request dependencies bound to a user's session so
    /// services use that session's database.
    /// </summary>
    public interface IRequestResolver
    {
        T LocateForRequest<T>(HttpRequestMessage request, Session session);
        object LocateForRequest(Type type, HttpRequestMessage request, Session session);
    }
}
