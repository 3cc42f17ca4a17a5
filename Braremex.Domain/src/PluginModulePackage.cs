/*
 * Keeps a list of a plugin package's files. Names are stored in lower case, and the lookups open,
 * read or load those files from disk. AddFile lower-cases each name it stores, and GetStream,
 * GetText and ContainsFile lower-case the queried name the same way, so those lookups ignore case.
 * Lookups use SingleOrDefault, so two entries that match the same lookup make it throw. Files
 * added through the inherited Add skip this normalisation.
 */
using Braremex.Domain.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Braremex.Domain
{
    public class PluginModulePackage : List<PluginModuleFile>
    {
        public PluginModulePackage(string originalPackageName)
        {
            if (string.IsNullOrWhiteSpace(originalPackageName))
            {
                throw new ArgumentNullException(nameof(originalPackageName));
            }

            OriginalPackageName = originalPackageName;
        }

        public string OriginalPackageName { get; }

        public void AddFile(string fileName, string path)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // For example, Config.XML is stored as config.xml, which is what the name lookups
            // compare against.
            var normalisedName = fileName.ToLower();
            var file = new PluginModuleFile { Name = normalisedName, Path = path };
            Add(file);
        }

        /// <summary>
        /// Returns null for a blank name or an unknown file. Otherwise it opens the file for
        /// reading, and the caller must dispose the stream.
        /// </summary>
        public Stream GetStream(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            var normalisedName = fileName.ToLower();
            var file = this.SingleOrDefault(x => x.Name == normalisedName);
            if (file == null)
            {
                return null;
            }

            return File.OpenRead(file.Path);
        }

        /// <summary>
        /// Reads the whole file as text on each call, and returns null for a blank name or an
        /// unknown file.
        /// </summary>
        public string GetText(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            var normalisedName = fileName.ToLower();
            var file = this.SingleOrDefault(x => x.Name == normalisedName);
            if (file == null)
            {
                return null;
            }

            return File.ReadAllText(file.Path);
        }

        /// <summary>
        /// Unlike GetStream and GetText, a null name throws here instead of returning false.
        /// </summary>
        public bool ContainsFile(string fileName)
        {
            var normalisedName = fileName.ToLower();
            return this.SingleOrDefault(x => x.Name == normalisedName) != null;
        }

        /// <summary>
        /// Stored names are lower case, so this matches only if AppConstants.ModuleConfigFileName
        /// is also lower case.
        /// </summary>
        public PluginModuleFile GetConfigFile()
        {
            return this.SingleOrDefault(x => x.Name == AppConstants.ModuleConfigFileName);
        }

        /// <summary>
        /// True when exactly one stored name ends in .data.dll. Two such files make it throw.
        /// </summary>
        public bool ContainsDataAssembly()
        {
            return this.SingleOrDefault(x => x.Name.EndsWith(".data.dll")) != null;
        }

        /// <summary>
        /// Loads that file with Assembly.LoadFile, which needs an absolute path. Returns null when
        /// no such file is present.
        /// </summary>
        public Assembly GetDataAssembly()
        {
            var file = this.SingleOrDefault(x => x.Name.EndsWith(".data.dll"));
            if (file == null)
            {
                return null;
            }

            return Assembly.LoadFile(file.Path);
        }
    }
}
