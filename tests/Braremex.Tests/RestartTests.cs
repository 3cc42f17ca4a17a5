using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>The databases are the one store of the program and its legacy engine: what is added lives on after a
    /// restart, and the engine goes on from it. A program of its own, as it restarts (test collections run one after
    /// another: a program unpacks its modules beside itself, so two must not start from one build at once).</summary>
    public sealed class RestartTests : System.IDisposable
    {
        private readonly StartedProgram _program = new StartedProgram();

        public void Dispose() => _program.Dispose();

        [Fact]
        public void Records_OutliveARestart_AndNumberingGoesOn()
        {
            var token = _program.Login("SUPADMIN", "Supadmin1");
            JToken Post(string path, object body) => _program.Call(HttpMethod.Post, "API/" + path, body, token);
            _program.Sql("DEMO", "INSERT INTO M_PERIOD (YEARCODE, PERIOD, TITLE, PERIODEND, ACCESS, COMPANYCODE) VALUES ('RS26', 'P12', 'RS Dec', '2026-12-31', 0, 'DEMO')");
            Post("Accounting/Ledgers/Add", new { code = "RSL", title = "RS ledger", type = "S" });
            Post("Accounting/Nominals/Add", new { code = "RSN", title = "RS nominal", ledgerCode = "RSL" });
            Post("Accounting/Accounts/Add", new { ledgerCode = "RSL", code = "RSA", title = "RS account" });
            Post("Purchasing/DocumentTypes/Add", new { code = "REQ", title = "Requisition" });
            Post("Companies/Add", new { code = "RSCO", title = "RS company" });
            object Requisition(int? number, decimal cost) => new { document = new { type = "REQ", number, documentDate = "2026-12-01", yearCode = "RS26", periodCode = "P12",
                detailLines = new[] { new { nominalCode = "RSN", quantity = 1, totalCost = cost, taxRate = 0m } } } };
            var first = (int)Post("Purchasing/Documents/Add", Requisition(null, 5m))["number"];

            _program.Restart();
            token = _program.Login("SUPADMIN", "Supadmin1");
            JToken Get(string path) => _program.Call(HttpMethod.Get, "API/" + path, token: token);
            Assert.Equal("RS ledger", (string)Get("Accounting/Ledgers/LoadByCode/RSL")["title"]);
            Assert.Equal("RSL", (string)Get("Accounting/Nominals/LoadByCode/RSN")["ledgerCode"]);
            Assert.Equal("RSA", (string)Get("Accounting/Accounts/LoadAll/RSL").Single()["code"]);
            Assert.Equal("Requisition", (string)Get("Purchasing/DocumentTypes/LoadByCode/REQ")["title"]);
            Assert.Contains(Get("Companies/LoadAll"), c => (string)c["code"] == "RSCO");
            Assert.Equal(first + 1, (int)Post("Purchasing/Documents/Add", Requisition(null, 6m))["number"]);
            Assert.Equal(9m, (decimal)Post("Purchasing/Documents/Update", Requisition(first, 9m))["amount"]);
            Get($"Purchasing/Documents/Delete/REQ/{first}");
            Assert.Single(Get("Purchasing/Documents/LoadAll"));
        }
    }
}
