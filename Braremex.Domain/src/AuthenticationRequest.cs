/*
 * Carries login details for a server, database and company, along with the caller's address.
 */
using System.Collections.Generic;

namespace Braremex.Domain
{
    public class AuthenticationRequest
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        public string Company { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// A new dictionary is built on every read, so edits to it are not kept. The password and
        /// IP address are not included.
        /// </summary>
        public Dictionary<string, object> Properties => new Dictionary<string, object>
        {
            { "USERID", Username },
            { "SERVER", Server },
            { "DATABASE", Database },
            { "COMPANY", Company }
        };
    }
}
