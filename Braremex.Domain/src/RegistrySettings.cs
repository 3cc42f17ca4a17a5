/*
 * Holds service settings: server name, address, message and buffer size limits, verbose and
 * documentation flags, consumer keys and a customer code.
 */
using System.Collections.Generic;

namespace Braremex.Domain
{
    public class RegistrySettings
    {
        public string ServerName { get; set; }

        public string Address { get; set; }

        public long MaxReceivedMessageSize { get; set; }

        public int MaxBufferSize { get; set; }

        public bool VerboseMode { get; set; }

        public IEnumerable<string> ConsumerKeys { get; set; }

        public bool EnableDocumentation { get; set; }

        public string CustomerCode { get; set; }
    }
}
