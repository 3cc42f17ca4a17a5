/*
 * Writes three GLOBAL settings into the started program's system database. It then checks that
 * TrackingService, built over a SettingsService and the same server name, reads them back as
 * account attributes.
 */
using System;
using BRAROZO.Online.Services.GainsightClient.Services;
using MELRETIXNetObjects;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>The global settings are rows of the started program's system database.</summary>
    [Collection("program")]
    public class GainsightTests
    {
        private readonly StartedProgram _program;

        public GainsightTests(StartedProgram program) => _program = program;

        [Fact]
        public void LoadAccountAttributes_ReadsTheGlobalSiteSettings()
        {
            var server = _program.ServerName;
            // The stored codes 2 and 6 are expected to come back as the names asserted below,
            // while the customer name passes through unchanged.
            MELRETIXNetSystem.SetSettings(server, string.Empty, "GLOBAL", "SITE_SECTOR", string.Empty, "2");
            MELRETIXNetSystem.SetSettings(server, string.Empty, "GLOBAL", "SITE_MODEL", string.Empty, "6");
            MELRETIXNetSystem.SetSettings(server, string.Empty, "GLOBAL", "CUSTOMER_NAME", string.Empty, "Hill Academy");

            var tracking = new TrackingService(new SettingsService(), server, "Braremex", new Version(1, 2));
            var account = tracking.LoadAccountAttributes();

            Assert.Equal("Education", account.Sector);
            Assert.Equal("SchoolEdition", account.Model);
            Assert.Equal("Hill Academy", account.CustomerName);
        }
    }
}
