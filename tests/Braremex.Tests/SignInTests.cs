/*
 * Checks sign-in and a first authenticated read against the program shared by the "program"
 * collection. Login answers a session token, and the later requests pass it back as the session
 * cookie. Because other test classes in the collection use the same program and databases, codes
 * here start with SI and the ledger list is narrowed to them.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Braremex.Tests
{
    [Collection("program")]
    public class SignInTests
    {
        private readonly StartedProgram _program;

        public SignInTests(StartedProgram program) => _program = program;

        [Fact]
        public void Login_GivesATokenOnlyForTheRightPassword_AndTheSessionAnswersWithIt()
        {
            // Send is used rather than Call, because Call asserts success and a wrong password
            // must come back as a failure status with the message in its body.
            var wrong = _program.Send(HttpMethod.Post, "API/Authentication/Login", new { username = "DEMO", password = "wrong", database = "DEMO", company = "DEMO" });
            Assert.False(wrong.IsSuccessStatusCode);
            Assert.Contains("credentials provided are invalid", wrong.Content.ReadAsStringAsync().Result);

            // The token from Login is the only link to the session; Session/Info then reports the
            // user, group, database and company that the login named.
            var info = _program.Call(HttpMethod.Get, "API/Session/Info", token: _program.Login("DEMO", "Demo1"));
            Assert.Equal("DEMO", (string)info["userId"]);
            Assert.Equal("USERS", (string)info["userGroup"]);
            Assert.Equal("DEMO", (string)info["database"]);
            Assert.Equal("DEMO", (string)info["companyCode"]);
        }

        [Fact]
        public void LoadAll_AnswersTheLedgersOfTheCompanyWithTheirComments()
        {
            var token = _program.Login("SUPADMIN", "Supadmin1");
            _program.Call(HttpMethod.Post, "API/Accounting/Ledgers/Add", new { code = "SIL1", title = "Sales ledger", type = "S", comment = new { text = "Sign-in comment" } }, token);
            _program.Call(HttpMethod.Post, "API/Accounting/Ledgers/Add", new { code = "SIL2", title = "Purchase ledger", type = "P" }, token);

            // LoadAll answers every ledger of the company, including any added by other tests
            // sharing the program, so it keeps only SI codes and sorts them before comparing
            // positions.
            var ledgers = _program.Call(HttpMethod.Get, "API/Accounting/Ledgers/LoadAll", token: token)
                .Where(l => ((string)l["code"]).StartsWith("SI")).OrderBy(l => (string)l["code"]).ToList();

            Assert.Equal(new[] { "SIL1", "SIL2" }, ledgers.Select(l => (string)l["code"]));
            Assert.Equal("Sales ledger", (string)ledgers[0]["title"]);
            Assert.Equal("Sign-in comment", (string)ledgers[0]["comment"]["text"]);
            // A ledger added without a comment answers a null comment, not an empty object.
            Assert.Null(ledgers[1]["comment"]);
        }
    }
}
