/*
 * Extracts zipped plugin packages from a Plugins folder into a fresh content folder beside the
 * entry assembly and returns one PluginModulePackage per non-empty archive. ExtractPluginPackages
 * drives the work and caches the list, so only the first call touches the disk. Each archive goes
 * through Extract, which uses LocateBaseDirectory to strip an enclosing folder, filters entries by
 * extension, skips some bin paths and writes only the files that IsInsideDirectory keeps within
 * the package folder. The documentation package is added when a debugger is attached or
 * documentation is enabled in the registry settings.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Documentation;
using Braremex.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Braremex.Domain.Constants;
using Braremex.Domain.ExtentionMethods;
using Ionic.Zip;

namespace Braremex.Application.Utilities
{
    [ExcludeFromCodeCoverage]
    public class PluginModulePackageReader : IPluginModulePackageReader
    {
        private readonly RegistrySettings _registrySettings;
        private readonly Log _log = Log.CreateFor<PluginModulePackageReader>();
        /// <summary>
        /// Null until the first ExtractPluginPackages call; after that, every call returns this
        /// same list instance.
        /// </summary>
        private List<PluginModulePackage> _cachedPackages;

        public PluginModulePackageReader(RegistrySettings registrySettings)
        {
            _registrySettings = registrySettings ?? throw new ArgumentNullException(nameof(registrySettings));
        }

        public List<PluginModulePackage> ExtractPluginPackages()
        {
            if (_cachedPackages != null) return _cachedPackages;

            _cachedPackages = new List<PluginModulePackage>();
            string pluginContentDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), AppConstants.ModuleContentFolderName);

            // Deleting and recreating the content folder removes files left by earlier runs before
            // any archive is unpacked.
            if (Directory.Exists(pluginContentDirectory)) Directory.Delete(pluginContentDirectory, true);
            Directory.CreateDirectory(pluginContentDirectory);

            foreach (string packageFilePath in SearchForPackagesInPluginDirectory())
            {
                var package = Extract(packageFilePath);
                // Archives that yield no permitted files are not added. Exceptions from Extract
                // are not caught here and reach the caller.
                if (package != null && package.Count > 0) _cachedPackages.Add(package);
            }

            if (Debugger.IsAttached || _registrySettings.EnableDocumentation)
            {
                var docPackage = DocumentationAssembly.GetDocumentationModulePackage();
                _cachedPackages.Add(docPackage);
            }

            return _cachedPackages;
        }

        private IEnumerable<string> SearchForPackagesInPluginDirectory()
        {
            _log.Debug("Searching for packages in plugin directory...");

            var packageFilePaths = new List<string>();
            // Only the top level of Plugins under the current working directory is searched, not
            // the entry assembly folder. The extension test is case-sensitive, so "Sales.ZIP" is
            // not picked up.
            var pluginsDirectory = Directory.GetCurrentDirectory() + "\\Plugins";

            if (!Directory.Exists(pluginsDirectory))
            {
                _log.Debug("The plugins directory was not found.");
                return packageFilePaths;
            }

            packageFilePaths = Directory.GetFiles(pluginsDirectory).Where(x => Path.GetExtension(x) == ".zip").ToList();

            _log.Debug($"{packageFilePaths.Count} package(s) found.");

            return packageFilePaths;
        }

        private PluginModulePackage Extract(string packageFilePath)
        {
            var packageName = Path.GetFileName(packageFilePath);
            _log.Debug($"Attempting to extract '{packageName}'...");

            // Each archive gets its own subfolder named after the zip; for example, "Sales.zip"
            // extracts into "<content folder>/Sales".
            string pluginContentDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), AppConstants.ModuleContentFolderName, Path.GetFileNameWithoutExtension(packageFilePath));

            if (Directory.Exists(pluginContentDirectory)) Directory.Delete(pluginContentDirectory, true);
            Directory.CreateDirectory(pluginContentDirectory);

            var package = new PluginModulePackage(packageName);

            using (ZipFile zipFile = ZipFile.Read(packageFilePath))
            {
                string baseDirectory = LocateBaseDirectory(zipFile);

                foreach (ZipEntry moduleFile in GetFilesMatchingFilters(zipFile, AppConstants.PermittedFileStoreTypes))
                {
                    using (var stream = new MemoryStream())
                    {
                        var filePath = moduleFile.FileName;
                        if (!string.IsNullOrEmpty(baseDirectory))
                        {
                            // Replace removes every occurrence of the base directory text; for
                            // example, the base "Sales/" turns "Sales/bin/x.dll" into "bin/x.dll".
                            // When no base was found, entry names stay unchanged.
                            filePath = filePath.Replace(baseDirectory, string.Empty);
                        }

                        if (filePath.StartsWith("bin/roslyn") || filePath.StartsWith("bin/Braremex"))
                            continue;

                        moduleFile.Extract(stream);
                        byte[] bytes = stream.ToArray();

                        var outputFilePath = Path.Combine(pluginContentDirectory, filePath).ConvertToForwardSlashes();
                        // Entry names with ".." segments or rooted paths can resolve outside the
                        // package folder; such entries are skipped instead of written.
                        if (!IsInsideDirectory(pluginContentDirectory, outputFilePath))
                        {
                            _log.Debug($"Skipped {filePath} as it resolves outside the package folder.");
                            continue;
                        }

                        var fileDirectory = Path.GetDirectoryName(outputFilePath);

                        if (!string.IsNullOrWhiteSpace(fileDirectory) && !Directory.Exists(fileDirectory))
                            Directory.CreateDirectory(fileDirectory);

                        File.WriteAllBytes(outputFilePath, bytes);

                        package.AddFile(filePath, outputFilePath);

                        _log.Verbose($"Extracted {filePath} to {outputFilePath}");
                    }
                }
            }

            _log.Debug($"{package.Count} file(s) extracted successfully.");

            return package;
        }

        /// <summary>
        /// Finds the folder inside the archive that holds the module config, matching the config
        /// file name case-insensitively. A config at the archive root gives "", so nothing is
        /// stripped. A config in "Sales/" gives the directory entry whose name ends with "Sales/",
        /// such as "Sales/" or "pkg/Sales/". Null comes back when there is no config or no such
        /// directory entry, and SingleOrDefault throws if several directory entries end with that
        /// name.
        /// </summary>
        private string LocateBaseDirectory(ZipFile zipFile)
        {
            var configEntry = zipFile.FirstOrDefault(x => Path.GetFileName(x.FileName)?.ToLower() == AppConstants.ModuleConfigFileName);
            if (configEntry == null)
            {
                _log.Debug($"A module configuration file could not be found in '{zipFile}'");
                return null;
            }

            if (configEntry.FileName == AppConstants.ModuleConfigFileName)
            {
                return "";
            }

            // Directory.GetParent resolves the relative entry name against the current directory,
            // but only the last folder name is used.
            var packageDirectoryName = Directory.GetParent(configEntry.FileName).Name;
            var folderEntry = zipFile.SingleOrDefault(x => x.IsDirectory && x.FileName.EndsWith(packageDirectoryName + "/"));
            if (folderEntry == null)
            {
                _log.Debug($"Unable to location base directory in '{zipFile}'");
                return null;
            }

            return folderEntry.FileName;
        }

        /// <summary>
        /// Adding a separator to the end of the base stops a sibling such as "Sales2" from passing
        /// as inside "Sales". GetFullPath collapses ".." segments before the prefix test.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An entry matches when "*" plus its extension equals a pattern exactly, so only "*.ext"
        /// patterns work and the test is case-sensitive. An entry that matches two patterns is
        /// returned twice.
        /// </summary>
        private static IEnumerable<ZipEntry> GetFilesMatchingFilters(ZipFile zipFile, string filters)
        {
            return filters.Split('|')
                .SelectMany(filter => zipFile.Where(file => "*" + Path.GetExtension(file.FileName) == filter))
                .ToList();
        }
    }
}
