/*
 * Shared helpers that turn a plugin file or an embedded resource into a Nancy stream response.
 * When a debugger is attached, both entry points first look for a copy in the source tree three
 * directories above the working directory. Otherwise they fall back to the plugin's files or the
 * assembly's manifest resources. CreateResponseFromStream looks up the MIME type in the Windows
 * registry and, for HTML, rewrites path markers against the current request. At every step, null
 * means not found, and the calling convention then passes the request on.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using Nancy;
using Nancy.Extensions;
using Nancy.Responses;

using Braremex.Common;
using Braremex.Domain;

using Microsoft.Win32;

namespace Braremex.Nancy.RequestHandlers
{
    [ExcludeFromCodeCoverage]
    public abstract class RequestHandlerBase
    {
        protected StreamResponse CreateResponseFromPluginModule(
            NancyContext context,
            PluginModule pluginModule,
            string filePath
        )
        {
            // With a debugger attached, a file found in the project folder named after the plugin
            // assembly takes precedence over the packaged copy.
            if (Debugger.IsAttached)
            {
                var resourceFromDebug = ReadFileFromSolutionDirectory(pluginModule, filePath);
                if (resourceFromDebug != null)
                {
                    return CreateResponseFromStream(context, filePath, resourceFromDebug);
                }
            }


            // If the plugin has no stream for this path, the null stream gives a null response.
            var stream = pluginModule.Files.GetStream(filePath);
            return CreateResponseFromStream(context, filePath, stream);
        }

        protected StreamResponse CreateResponseFromEmbeddedResource(
            NancyContext context,
            Assembly assembly,
            string embeddedResourceName
        )
        {
            // Names are compared after every slash is replaced with a dot, ignoring case.
            // SingleOrDefault throws if two resource names match this way.
            var resourceName = assembly.GetManifestResourceNames()
                                       .SingleOrDefault(x =>
                                                            string.Equals(x,
                                                                          embeddedResourceName.Replace("/", "."),
                                                                          StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }

            // The resource must already exist in the assembly even while debugging, so a file that
            // exists only on disk is never served.
            if (Debugger.IsAttached)
            {
                var resourceFromDebug = ReadEmbeddedResourceFromSolutionDirectory(embeddedResourceName);
                if (resourceFromDebug != null)
                {
                    return CreateResponseFromStream(context, embeddedResourceName, resourceFromDebug);
                }
            }

            var stream = assembly.GetManifestResourceStream(resourceName);
            return CreateResponseFromStream(context, embeddedResourceName, stream);
        }

        private static Stream ReadEmbeddedResourceFromSolutionDirectory(string embeddedResourceName)
        {
            var currentDirectory = Directory.GetCurrentDirectory();
            var parentDirectory = DirectoryUtilities.GetParentDirectory(currentDirectory, 3);
            // The path is joined with a backslash, and the name keeps its forward slashes, giving
            // for example "<dir>\Braremex/Web/index.html".
            var filePath = parentDirectory + "\\" + embeddedResourceName;
            if (File.Exists(filePath))
            {
                return StreamUtilities.ReadFileToMemoryStream(filePath);
            }

            return null;
        }

        protected StreamResponse CreateResponseFromStream(NancyContext context, string fileName, Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            // Using the name of the resource determine the mime type using the Windows registry
            var mimeType = GetMimeTypeFromFileName(fileName);
            // The extension test is case-sensitive, so a ".HTML" file is served without
            // substitutions.
            if (fileName.EndsWith(".html") || fileName.EndsWith(".htm"))
            {
                string template;
                // Disposing the reader also closes the incoming stream, so only the rebuilt copy
                // can be used afterwards.
                using (var reader = new StreamReader(stream))
                {
                    template = reader.ReadToEnd();
                }

                template = PerformPathSubstitutions(template, context);

                // Rewritten HTML is re-encoded as UTF-8.
                stream = new MemoryStream(Encoding.UTF8.GetBytes(template));
            }

            return new StreamResponse(() => stream, mimeType);
        }

        private static string PerformPathSubstitutions(string template, NancyContext context)
        {
            var pathSubstitutionRegex = new Regex(@"(?:@Path\['(?<Path>.+?)'\]);?", RegexOptions.Compiled);
            var genericPathSubstitutionRegex =
                new Regex(@"(?<Attribute>[a-zA-Z]+)=(?<Quote>[""'])(?<Path>~.+?)\k<Quote>", RegexOptions.Compiled);
            var baseTagRegex = new Regex("<base[^>]*href=\"(?<Path>.*?)\"[^>]*/>", RegexOptions.Compiled);

            var text = template;

            text = pathSubstitutionRegex.Replace(text, match =>
            {
                var path = match.Groups["Path"].Value;
                return context.ToFullPath(path);
            });

            text = genericPathSubstitutionRegex.Replace(text, match =>
            {
                var attribute = match.Groups["Attribute"];
                var quote = match.Groups["Quote"].Value;
                var path = match.Groups["Path"].Value;
                var fullPath = context.ToFullPath(path);
                // attribute is a Group, and string.Format uses its ToString, which returns the
                // captured text.
                return string.Format("{0}={1}{2}{3}", attribute, quote, fullPath, quote);
            });

            // Any other attributes of the base tag are dropped, and a base tag that does not end
            // in "/>" is left untouched.
            text = baseTagRegex.Replace(text, match => "<base href=\"" + context.Request.Url.BasePath + "/\"/>");

            return text;
        }

        private static string GetMimeTypeFromFileName(string fileName)
        {
            // This fallback is returned when the registry has no key for the extension, or the key
            // has no Content Type value.
            var mimeType = "application/unknown";
            var fileInfo = new FileInfo(fileName);
            // The key is the lowercased extension including its dot, e.g. ".js", under
            // HKEY_CLASSES_ROOT.
            var regKey = Registry.ClassesRoot.OpenSubKey(fileInfo.Extension.ToLower());
            var value = regKey?.GetValue("Content Type");
            if (value != null)
            {
                mimeType = value.ToString();
            }

            return mimeType;
        }

        private Stream ReadFileFromSolutionDirectory(PluginModule pluginModule, string filePath)
        {
            var currentDirectory = Directory.GetCurrentDirectory();
            var parentDirectory = DirectoryUtilities.GetParentDirectory(currentDirectory, 3);
            // Unlike the embedded-resource variant, this one checks that the parent folder exists
            // before searching it.
            if (string.IsNullOrWhiteSpace(parentDirectory) || !Directory.Exists(parentDirectory))
            {
                return null;
            }

            var assemblyName = pluginModule.Assembly.GetName().Name;
            var projectDirectory =
                Directory.GetDirectories(parentDirectory).SingleOrDefault(x => x.EndsWith(assemblyName));
            if (string.IsNullOrWhiteSpace(projectDirectory))
            {
                return null;
            }

            var fullFilePath = projectDirectory + "\\" + filePath;
            if (File.Exists(fullFilePath))
            {
                return StreamUtilities.ReadFileToMemoryStream(fullFilePath);
            }

            return null;
        }
    }
}
