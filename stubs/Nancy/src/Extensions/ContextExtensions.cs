// Stand-in for Nancy.Extensions' context extensions (Nancy is not served on NuGet): application-relative paths.
namespace Nancy.Extensions
{
    public static class ContextExtensions
    {
        /// <summary>
        /// Turns "~/a/b" into the path below the host's base path ("/app/a/b" for a host at "/app/"); other
        /// paths are returned unchanged.
        /// </summary>
        public static string ToFullPath(this NancyContext context, string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("~") || context?.Request == null)
                return path;

            var fullPath = context.Request.Url.BasePath + path.Substring(1);
            if (!fullPath.StartsWith("/"))
                fullPath = "/" + fullPath;

            return fullPath;
        }
    }
}
