// Stand-in for Nancy.Hosting.Self.HostConfiguration (Nancy is not served on NuGet): settings of the self-host.
namespace Nancy.Hosting.Self
{
    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; } = new UrlReservations();
    }

    /// <summary>
    /// Windows URL ACL settings. Under Mono a listener needs no URL reservation, so nothing is created.
    /// </summary>
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }
}
