using System;
using System.IO;
using System.Reflection;
using Braremex.Domain;
using Braremex.Domain.Constants;

namespace Braremex.Documentation
{
    /// <summary>
    /// The built-in documentation module: its code is this assembly, its files (module config and
    /// pages) are those under the Documentation folder beside the service.
    /// </summary>
    public static class DocumentationAssembly
    {
        public static Assembly Get()
        {
            return typeof(DocumentationAssembly).Assembly;
        }

        public static PluginModulePackage GetDocumentationModulePackage()
        {
            var package = new PluginModulePackage(AppConstants.DocumentationPackageName);
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConstants.DocumentationPackageName);

            if (Directory.Exists(folder))
            {
                foreach (var path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    package.AddFile(path.Substring(folder.Length + 1), path);
            }

            return package;
        }
    }
}
