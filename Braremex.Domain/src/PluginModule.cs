/*
 * Describes a plugin module whose display details are read from an XML configuration document.
 * Members marked JsonIgnore stay out of JSON output. RootPath, Assembly and Files are not set by
 * FromNavigator, so the caller has to fill them in.
 */
using Braremex.Domain.ExtentionMethods;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;

namespace Braremex.Domain
{
    public class PluginModule
    {
        [JsonIgnore]
        public string RootPath { get; set; }

        [JsonIgnore]
        public string EntryProjectName { get; set; }

        public string DisplayName { get; set; }

        public string Version { get; set; }

        public string AngularModuleName { get; set; }

        public string UrlPrefix { get; set; }

        public string IconClass { get; set; }

        [JsonIgnore]
        public Assembly Assembly { get; set; }

        [JsonIgnore]
        public PluginModulePackage Files { get; set; }

        public List<string> ScriptPaths { get; set; }

        public List<string> StylesheetPaths { get; set; }

        public string HeaderContent { get; set; }

        public string FooterContent { get; set; }

        /// <summary>
        /// Reads fixed paths under /configuration. A missing node leaves its property null, and a
        /// repeated node uses the first match in document order. The two path lists are never null
        /// and are empty when nothing matches. Version, HeaderContent and FooterContent are left
        /// unset.
        /// </summary>
        public static PluginModule FromNavigator(XPathNavigator navigator)
        {
            return new PluginModule
            {
                EntryProjectName = navigator.SelectSingleNode("/configuration/EntryProjectName")?.Value,
                DisplayName = navigator.SelectSingleNode("/configuration/DisplayName")?.Value,
                AngularModuleName = navigator.SelectSingleNode("/configuration/AngularModuleName")?.Value,
                UrlPrefix = navigator.SelectSingleNode("/configuration/UrlPrefix")?.Value,
                IconClass = navigator.SelectSingleNode("/configuration/IconClass")?.Value,
                StylesheetPaths = navigator.SelectToList("/configuration/Stylesheets/Stylesheet"),
                ScriptPaths = navigator.SelectToList("/configuration/Scripts/Script")
            };
        }
    }
}
