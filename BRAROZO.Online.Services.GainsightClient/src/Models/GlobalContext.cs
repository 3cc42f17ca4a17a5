/*
 * Carries the product name and the version split into separate strings, all set once in the
 * constructor.
 */
using System;

namespace BRAROZO.Online.Services.GainsightClient.Models
{
    public class GlobalContext
    {
        public GlobalContext(string product, Version version)
        {
            Product = product;

            // With no version, the four version strings stay null while Product is still set.
            if (version == null)
                return;

            VersionFull = version.ToString();
            VersionMinor = version.Minor.ToString();
            VersionMajor = version.Major.ToString();
            // Build is -1 for a two-part Version, so 2.5 gives VersionFull "2.5" and VersionBuild
            // "-1".
            VersionBuild = version.Build.ToString();
        }

        public string Product { get; }

        public string VersionFull { get; }

        public string VersionMinor { get; }

        public string VersionMajor { get; }

        public string VersionBuild { get; }
    }
}
