// Stand-in for Nancy.DefaultNancyBootstrapper (Nancy is not served on NuGet): lets a subclass set the static
// content conventions the host tries for each request.
using Nancy.Conventions;

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        private NancyConventions _conventions;

        /// <summary>
        /// Called once, before the first request. This host adds no conventions of its own.
        /// </summary>
        protected virtual void ConfigureConventions(NancyConventions conventions)
        {
        }

        internal NancyConventions GetConventions()
        {
            lock (this)
            {
                if (_conventions == null)
                {
                    var conventions = new NancyConventions();
                    ConfigureConventions(conventions);
                    _conventions = conventions;
                }

                return _conventions;
            }
        }
    }
}
