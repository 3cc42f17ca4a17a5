/*
 * Holds a user session: token, created and expiry times, server, user, group, title, database,
 * company and location, plus admin and super user flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braremex.Domain
{
    public class Session
    {
        /// <summary>
        /// Cache behind Properties. It is filled on the first read and is never cleared.
        /// </summary>
        private Dictionary<string, object> _properties;

        public string Token { get; set; }

        public DateTime Created { get; set; }

        public DateTime Expires { get; set; }

        [JsonIgnore]
        public string Server { get; set; }

        public string UserId { get; set; }

        public string UserGroup { get; set; }

        public string UserTitle { get; set; }

        public string Database { get; set; }

        public string CompanyCode { get; set; }

        [JsonIgnore]
        public string IpAddress { get; set; }

        public string LocationCode { get; set; }

        public bool IsAdminUser { get; set; }

        public bool IsSuperUser { get; set; }

        /// <summary>
        /// Built once from the values present at the first read, so later changes to UserId,
        /// UserGroup, Server, Database or CompanyCode are not reflected. Like Server and IpAddress,
        /// it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, object> Properties
        {
            get
            {
                if (_properties != null)
                {
                    return _properties;
                }

                _properties = new Dictionary<string, object>
                {
                    { "USERID", UserId },
                    { "USERGROUP", UserGroup },
                    { "SERVER", Server },
                    { "DATABASE", Database },
                    { "COMPANY", CompanyCode }
                };
                return _properties;
            }
        }
    }
}
