// Stand-in for Nancy.Url (Nancy is not served on NuGet): a request address split into the host's base path and
// the path below it.
namespace Nancy
{
    public class Url
    {
        public string Scheme { get; set; }

        public string HostName { get; set; }

        public int? Port { get; set; }

        /// <summary>
        /// Path the host is mounted at, without a trailing slash: "" for a host at the site root.
        /// </summary>
        public string BasePath { get; set; }

        public string Path { get; set; }

        public string Query { get; set; }

        public bool IsSecure => string.Equals(Scheme, "https", System.StringComparison.OrdinalIgnoreCase);

        public override string ToString()
        {
            var isDefaultPort = Port == null ||
                                (Port == 80 && !IsSecure) ||
                                (Port == 443 && IsSecure);
            var port = isDefaultPort ? "" : ":" + Port;

            return $"{Scheme}://{HostName}{port}{BasePath}{Path}{Query}";
        }
    }
}
