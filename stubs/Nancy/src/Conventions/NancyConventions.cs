// Stand-in for Nancy.Conventions.NancyConventions (Nancy is not served on NuGet): the ordered static content
// conventions; each gets the context and the root path, and the first to return a response answers the request.
using System;
using System.Collections.Generic;

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; } =
            new List<Func<NancyContext, string, Response>>();
    }
}
