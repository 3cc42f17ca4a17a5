using System.Linq;
using System.Net.Http;
using Xunit;

namespace Braremex.Tests
{
    [Collection("program")]
    public class SignInTests
    {
        private const string Ledger = "INSERT INTO M_LEDGER (LEDGER, TITLE, TYPE, ACCESS, INPUTALLOWED, DETAILSTATUS, FLAGS, ACCOUNTRANGE, CHANGEREF, "
            + "EXTERNALALLOC, WRITEOFFLIMIT, ADVANCEDSEARCH, BANK_DETAILS_REQUIRED, PAYMENT_TERMS_REQUIRED, COMMID) "
            + "VALUES (@p0, @p1, 'S', 0, 'Y', 'A', 0, 'N', 0, 'N', 0, 'N', 0, 0, {0})";

        private readonly StartedProgram _program;

        public SignInTests(StartedProgram program) => _program = program;

        [Fact]
        public void Login_GivesATokenOnlyForTheRightPassword_AndTheSessionAnswersWithIt()
        {
            var wrong = _program.Send(HttpMethod.Post, "API/Authentication/Login", new { username = "DEMO", password = "wrong", database = "DEMO", company = "DEMO" });
            Assert.False(wrong.IsSuccessStatusCode);
            Assert.Contains("credentials provided are invalid", wrong.Content.ReadAsStringAsync().Result);

            var info = _program.Call(HttpMethod.Get, "API/Session/Info", token: _program.Login("DEMO", "Demo1"));
            Assert.Equal("DEMO", (string)info["userId"]);
            Assert.Equal("USERS", (string)info["userGroup"]);
            Assert.Equal("DEMO", (string)info["database"]);
            Assert.Equal("DEMO", (string)info["companyCode"]);
        }

        [Fact]
        public void LoadAll_AnswersTheLedgersOfTheCompanyWithTheirComments()
        {
            _program.Sql("DEMO", "INSERT INTO M_COMMENTS (COMMTEXT) VALUES (@p2); " + string.Format(Ledger, "SCOPE_IDENTITY()"), "SIL1", "Sales ledger", "Sign-in comment");
            _program.Sql("DEMO", string.Format(Ledger, "NULL"), "SIL2", "Purchase ledger");

            var ledgers = _program.Call(HttpMethod.Get, "API/Accounting/Ledgers/LoadAll", token: _program.Login("SUPADMIN", "Supadmin1"))
                .Where(l => ((string)l["code"]).StartsWith("SI")).OrderBy(l => (string)l["code"]).ToList();

            Assert.Equal(new[] { "SIL1", "SIL2" }, ledgers.Select(l => (string)l["code"]));
            Assert.Equal("Sales ledger", (string)ledgers[0]["title"]);
            Assert.Equal("Sign-in comment", (string)ledgers[0]["comment"]["text"]);
            Assert.Null(ledgers[1]["comment"]);
        }
    }
}
