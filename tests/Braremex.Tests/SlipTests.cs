using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>
    /// Slips that gave a wrong result, each tried through the started program. Every code made here starts with SL.
    /// </summary>
    [Collection("program")]
    public class SlipTests
    {
        private readonly StartedProgram _program;
        private readonly string _token;

        public SlipTests(StartedProgram program)
        {
            _program = program;
            _token = program.Login("SUPADMIN", "Supadmin1");
        }

        private JToken Get(string path, string token = null) => _program.Call(HttpMethod.Get, "API/" + path, null, token ?? _token);

        private JToken Post(string path, object body) => _program.Call(HttpMethod.Post, "API/" + path, body, _token);

        private void Sql(string sql, params object[] parameters) => _program.Sql("DEMO", sql, parameters);

        [Fact]
        public void SalesCreatableTypes_CountOnlyTheStatusRolesOfTheirOwnType()
        {
            // Group USERS (user DEMO): SORD and SINV start at SLST, which only SORD's own status role (and SRTN's) allows.
            Sql("INSERT INTO MP_DOCUSER (SQSUSERGROUP, DOCTYPE, ALLOWCREATE, INITIALSTATUS) VALUES ('USERS', 'SORD', 'Y', @p0), ('USERS', 'SINV', 'Y', @p0)", "SLST");
            Sql("INSERT INTO DP_DOCUSERSTATUS (SQSUSERGROUP, DOCTYPE, POPSTATUS, VIEWDOC, ALLOCATE, BUDGET, YTD_BUDGET, AMOUNT, THRESHOLD) " +
                "VALUES ('USERS', 'SORD', @p0, 'A', 'Y', 'N', 'N', 0, 0), ('USERS', 'SRTN', @p0, 'A', 'Y', 'N', 'N', 0, 0), ('USERS', 'SINV', @p0, 'V', 'Y', 'N', 'N', 0, 0)", "SLST");

            Assert.Equal(new[] { "SORD" }, Get("Sales/Documents/CreatableDocumentTypes", _program.Login("DEMO", "Demo1")).Select(t => (string)t));
        }

        [Fact]
        public void SalesLine_OutstandingQuantity_SubtractsItsSalesLinks()
        {
            Sql("INSERT INTO M_PERIOD (YEARCODE, PERIOD, TITLE, PERIODEND, ACCESS, COMPANYCODE) VALUES (@p0, 'P12', 'SL Dec', '2026-12-31', 0, 'DEMO')", "SL26");
            Post("Sales/DocumentTypes/Add", new { code = "SLSO", title = "SL order" });
            var document = new { type = "SLSO", number = 8101, documentDate = "2026-12-01", yearCode = "SL26", periodCode = "P12", detailLines = new[] { new { description = "SL line", quantity = 10, totalAmount = 100 } } };
            var line = Get($"Sales/Documents/LoadDetailLines/{(int)Post("Sales/Documents/Add", new { document })["id"]}").Single();

            foreach (var quantity in new[] { 3, 2, 1 })
                Post("Sales/DetailLinks/Add", new { sourceReferenceNumber = (int)line["referenceNumber"], targetReferenceNumber = 81100 + quantity, quantity });

            Assert.Equal(4m, (decimal)Get($"Sales/DetailLinks/OutstandingQtyById/{(int)line["id"]}"));
        }

        [Fact]
        public void AccountBalances_OfAnAccountWithoutPostedLines_AreZero()
        {
            Post("Accounting/Ledgers/Add", new { code = "SLL1", title = "SL ledger", type = "S" });
            Post("Accounting/Accounts/Add", new { ledgerCode = "SLL1", code = "SLA1", title = "SL account" });

            Assert.Equal(0m, (decimal)Get("Accounting/Accounts/Balance/SLL1/SLA1"));
            Assert.Equal(0m, (decimal)Get("Accounting/Accounts/CurrencyBalance/SLL1/SLA1"));
        }

        /// <summary>Posts one chunk (chunks numbered from 0); the answer's body.</summary>
        private string Chunk(string route, string key, int number, int chunkSize, int totalSize, string fileName, string text)
        {
            var response = _program.SendChunk(route, _token, key, number, chunkSize, totalSize, fileName, text);
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            return body;
        }

        [Fact]
        public void Uploads_WhoseSizeIsAMultipleOfTheChunkSize_Complete()
        {
            var setting = new { moduleName = "Braremex", settingName = "Global" };
            var before = Post("ModuleSettings/LoadSetting", setting);
            var directory = Path.Combine(Path.GetTempPath(), "sl-uploads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                Post("ModuleSettings/SaveSetting", new { setting.moduleName, setting.settingName, value = new { general = new { attachmentUploadDirectory = directory } } });

                var key = (string)Post("Upload/RequestUpload", new { moduleName = "SLMOD", fileName = "sl-file.csv" });
                Chunk("File", key, 0, 1000, 2000, "sl-file.csv", new string('a', 1000));
                Chunk("File", key, 1, 1000, 2000, "sl-file.csv", new string('b', 1000));
                Assert.Equal(2000, new FileInfo(Path.Combine(directory, "SLMOD", "sl-file.csv")).Length);

                key = (string)Post("Upload/RequestUpload", new { moduleName = "SLMOD", fileName = "sl-att.pdf", parentId = -8101, attachmentType = 1 });
                var attachment = Chunk("Attachment", key, 0, 1000, 1000, "sl-att.pdf", new string('c', 1000));
                Assert.Equal("sl-att.pdf", (string)JToken.Parse(attachment)["filePath"]);
                Assert.Empty(Directory.GetFiles(Path.Combine(directory, "Temp")));
            }
            finally
            {
                Post("ModuleSettings/SaveSetting", new { setting.moduleName, setting.settingName, value = before });
                Directory.Delete(directory, true);
            }
        }

    }
}
