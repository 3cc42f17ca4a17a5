/*
 * Drives the accounting API of a running program end to end. Every check goes through the Get,
 * Post and Fails helpers, which prefix "API/Accounting/" and send a session token. Records that no
 * endpoint creates are written straight into the DEMO database through Sql: documents and their
 * lines, periods, document types, statuses, currency rates, keylist keys and ledger–userfield
 * links. Document inserts a header and its lines by type and number, then loads the document back
 * through the API to get its id. Upload works in two steps: it requests an upload key, then sends
 * the file as one multipart chunk. Tests share one started program and the data they leave behind.
 */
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
    /// The accounting jobs as a signed-in client runs them: what a job writes is added through the API and
    /// read back through it; only what no job writes (periods, statuses, posted lines, …) is put into DEMO with SQL.
    /// Every code used here starts with AC.
    /// </summary>
    [Collection("program")]
    public class AccountingJobsTests
    {
        private const string DocumentSql = "INSERT INTO M_DOCUMENT (DOCNUM, DOCTYPE, DOCDATE, PERIOD, YEARCODE, INPUTDATE, INPUTTIME, USERID, COMMID, "
            + "AUTHSTATUS, COMPANYCODE) VALUES (@p1, @p0, @p2, '01', 'AC26', @p2, @p2, 'SUPADMIN', 0, '', 'DEMO')";
        private const string LineSql = "INSERT INTO D_DETAILS (DOC_ID, DOCTYPE, DOCNUM, DOCDATE, REFNO, NOMINAL, LEDGER, ACCOUNT, DESCRIPTION, DETAILSTATUS, "
            + "ACCCURRENCY, DOCCURRENCY, VALUE, NOMCURRENCY, USERVALUE, ALLOCATION, DISCOUNT, INPUTDATE, INPUTTIME, COMMID, TRANSACTIONTYPE, YEARCODE, PERIOD, "
            + "COMPANYCODE) SELECT Id, @p0, @p1, @p2, 1, @p3, @p4, @p5, @p6, 'O', @p7, @p7, @p7, @p8, @p9, 0, 0, @p2, @p2, 0, 0, 'AC26', @p10, 'DEMO' "
            + "FROM M_DOCUMENT WHERE DOCTYPE = @p0 AND DOCNUM = @p1";
        private const string DocumentTypeSql = "INSERT INTO M_DOCTYPE (DOCTYPE, ACCESS, CALCDISCOUNTS, DETAILSTATUS, DOCCOUNT, INPUTALLOWED, RANGETYPE, "
            + "REGISTER, REVERSAL, REVERSALN, SHOWTURNOVER, TITLE, AUTOPRINTUDI, CHECK_MINIMUM_BALANCE, CHECK_MAXIMUM_BALANCE, COMMID) "
            + "VALUES (@p0, 0, 'N', 'O', 0, @p1, 'A', 0, 'N', 0, 'N', @p2, 0, 0, 0, 0)";

        /// <summary>
        /// The started program shared by the "program" collection; xUnit runs that collection's
        /// tests one at a time against it.
        /// </summary>
        private readonly StartedProgram _program;
        /// <summary>
        /// Session token of the admin user; the helpers fall back to it when no other token is
        /// passed.
        /// </summary>
        private readonly string _token;

        /// <summary>
        /// xUnit builds a new instance for every fact, so each test logs in afresh and gets its own
        /// token.
        /// </summary>
        public AccountingJobsTests(StartedProgram program)
        {
            _program = program;
            _token = program.Login("SUPADMIN", "Supadmin1");
        }

        /// <summary>
        /// Parses a successful response as JSON. A caller passes a token to act as another user, as
        /// the view-role and access checks do.
        /// </summary>
        private JToken Get(string path, string token = null) => _program.Call(HttpMethod.Get, "API/Accounting/" + path, null, token ?? _token);

        /// <summary>
        /// Same as Get but sends a body. Endpoints that take a bare value, such as a boolean or an
        /// array, come back as a JToken the test casts.
        /// </summary>
        private JToken Post(string path, object body, string token = null) => _program.Call(HttpMethod.Post, "API/Accounting/" + path, body, token ?? _token);

        /// <summary>A call that must fail: its status code and message.</summary>
        private Tuple<int, string> Fails(string path, object body = null, string token = null)
        {
            // The verb is chosen by the body: GET when there is none, POST otherwise. A failing
            // POST therefore needs a non-null body, which is why an empty array is passed rather
            // than null where a POST is meant.
            var response = _program.Send(body == null ? HttpMethod.Get : HttpMethod.Post, "API/Accounting/" + path, body, token ?? _token);
            // Returns the raw body rather than JSON, so assertions can match a message with
            // Assert.Contains whatever shape the error takes. .Result blocks until the body is
            // read.
            return Tuple.Create((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Pulls one string field from each item and sorts the values, so assertions do not depend
        /// on the order the server returns. Callers add a Where filter when other tests' records
        /// share the list.
        /// </summary>
        private static string[] Codes(JToken list, string field = "code") => list.Select(x => (string)x[field]).OrderBy(x => x).ToArray();

        /// <summary>
        /// All direct SQL goes to the DEMO company database.
        /// </summary>
        private void Sql(string sql, params object[] parameters) => _program.Sql("DEMO", sql, parameters);

        /// <summary>
        /// Adds a ledger titled "Ledger " plus its code, open to input with detail status "O". The
        /// nominal code is optional, and type "S" is used unless a tax ("T") or other type is
        /// passed.
        /// </summary>
        private JToken Ledger(string code, string nominal = null, string type = "S") =>
            Post("Ledgers/Add", new { code, title = "Ledger " + code, type, nominalCode = nominal, inputAllowed = true, detailStatus = "O" });

        /// <summary>
        /// Adds a nominal of type "B" with detail status "O". The ledger may be null for a nominal
        /// outside any ledger, and currency null leaves it in the home currency.
        /// </summary>
        private JToken Nominal(string code, string ledger, bool inputAllowed = true, string currency = null) =>
            Post("Nominals/Add", new { code, title = "Nominal " + code, ledgerCode = ledger, inputAllowed, currencyCode = currency, type = "B", detailStatus = "O", showUserValue = "Y" });

        /// <summary>
        /// Adds an account of type "S" to the named ledger, open to input, with an optional
        /// currency.
        /// </summary>
        private JToken Account(string ledger, string code, string currency = null) =>
            Post("Accounts/Add", new { ledgerCode = ledger, code, title = "Account " + code, currencyCode = currency, type = "S", detailStatus = "O", inputAllowed = true });

        /// <summary>A posted document with lines of (nominal, ledger, account, home value, nominal-currency value, user value, period).</summary>
        private int Document(string type, int number, params object[][] lines)
        {
            // One fixed date, 15 January 2026, is used for the header and every line, so period
            // and rate lookups see the same day.
            var date = new DateTime(2026, 1, 15);
            // The header goes in first because LineSql finds its id by type and number.
            Sql(DocumentSql, type, number, date);
            // Each line array is read by position: [0] nominal, [1] ledger, [2] account, [3] home
            // value, [4] nominal-currency value, [5] user value, [6] period. The description is
            // always "Line of " plus the type.
            foreach (var line in lines)
                Sql(LineSql, type, number, date, line[0], line[1], line[2], "Line of " + type, line[3], line[4], line[5], line[6]);
            // Loading the document through the API both returns its id and confirms the API sees
            // the rows written with SQL.
            return (int)Get($"Documents/Load/{type}/{number}")["id"];
        }

        /// <summary>
        /// Only the first error's message is checked, and only as a substring, so wording around it
        /// may change.
        /// </summary>
        private static void AssertFatal(JToken validation, string message)
        {
            Assert.Equal("FatalError", (string)validation["outcome"]);
            Assert.Contains(message, (string)validation["errors"][0]["message"]);
        }

        // ---------------------------------------------------------------- ledgers (LoadAll is in SignInTests)

        [Fact]
        public void Ledgers_AddedReadUpdatedAndDeleted()
        {
            // The returned id is kept to check the by-id and code-by-id lookups against the same
            // record.
            var id = (int)Ledger("ACLR1", "ACNR1")["id"];
            Ledger("ACLR2");
            Assert.Equal("ACNR1", (string)Get("Ledgers/LoadByCode/ACLR1")["nominalCode"]);
            Assert.Equal("ACLR1", (string)Get("Ledgers/LoadById/" + id)["code"]);
            Assert.Equal("ACLR1", (string)Get("Ledgers/Code/" + id));
            // The filter is an expression over the model's property names, here Code. It restricts
            // the list to this test's ledgers.
            Assert.Equal(new[] { "ACLR1", "ACLR2" }, Codes(Post("Ledgers/LoadAll", new { filter = "Code.StartsWith(\"ACLR\")" })));
            Assert.Equal(new[] { "ACLR1", "ACLR2" }, Codes(Post("Ledgers/Search", new { searchTerm = "ACLR" })));
            // Filter and search term combine: the filter admits both ledgers and the term narrows
            // the result to ACLR2.
            Assert.Equal(new[] { "ACLR2" }, Codes(Post("Ledgers/Search", new { filter = "Code == \"ACLR1\" || Code == \"ACLR2\"", searchTerm = "ACLR2" })));
            Assert.Equal(new[] { "ACLR2" }, Codes(Post("Ledgers/LoadHeaders", new { filter = "Code == \"ACLR2\"" })));
            // A code that does not exist makes LoadByCode answer with status 500.
            Assert.Equal(500, Fails("Ledgers/LoadByCode/ACLR9").Item1);

            // Update sends only code, title and type; the following reads check that the title and
            // the type "P" took effect.
            Post("Ledgers/Update", new { code = "ACLR2", title = "AC ledger renamed", type = "P" });
            Assert.Equal("AC ledger renamed", (string)Get("Ledgers/LoadByCode/ACLR2")["title"]);
            Assert.Equal("AC ledger renamed", (string)Get("Ledgers/LedgerTitle/ACLR2"));
            // LedgerType comes back as the character's numeric value, so it is compared with
            // (int)'P'.
            Assert.Equal((int)'P', (int)Get("Ledgers/LedgerType/ACLR2"));
            Assert.Equal(3, (int)Get("Ledgers/CheckCode/ACLR2")); // exists, not in use
            AssertFatal(Post("Ledgers/Validate", new { code = "", title = "x" }), "Code must have a value");
            // Deletes go through GET, as Fails shows by using GET when no body is given.
            Get("Ledgers/Delete/ACLR2");
            Assert.Contains("Unable to locate the ledger 'ACLR2'", Fails("Ledgers/LoadByCode/ACLR2").Item2);
            // A second delete of the same code fails with "could not be found" instead of
            // succeeding silently.
            Assert.Contains("could not be found", Fails("Ledgers/Delete/ACLR2").Item2);
            // Once the ledger is gone, CheckCode answers 0, where it answered 3 while the ledger
            // existed unused.
            Assert.Equal(0, (int)Get("Ledgers/CheckCode/ACLR2"));
        }

        [Fact]
        public void Ledger_InUseIsNotDeleted()
        {
            // The ledger gets one account, which makes it in use.
            Ledger("ACLK1");
            Account("ACLK1", "ACAK1");
            // With an account attached, CheckCode answers 2, not the 3 of an unused ledger.
            Assert.Equal(2, (int)Get("Ledgers/CheckCode/ACLK1"));
            Assert.Contains("Ledger 'ACLK1' cannot be deleted: its accounts use it.", Fails("Ledgers/Delete/ACLK1").Item2);
            // The refused delete leaves the account, and so the ledger, in place.
            Assert.Equal("ACAK1", (string)Get("Accounts/LoadByCode/ACLK1/ACAK1")["code"]);
        }

        [Fact]
        public void DeletedRecordsId_IsNotHandedOutAgain()
        {
            // The first definition is added and deleted at once; its id is the reference point.
            var id = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFN1", dataType = 1 })["id"];
            Get("UserfieldDefinitions/Delete/" + id);
            // The next definition gets an id above the deleted one, so ids are not handed out
            // again after a delete.
            Assert.True((int)Post("UserfieldDefinitions/Add", new { title = "ACUFN2", dataType = 1 })["id"] > id);
        }

        // ---------------------------------------------------------------- accounts

        [Fact]
        public void Accounts_AddedReadUpdatedAndDeleted_WithTheirLookups()
        {
            // The ledger's id is kept to check that an updated account still points at it.
            var ledgerId = (int)Ledger("ACLA1")["id"];
            var id = (int)Account("ACLA1", "ACAA1")["id"];
            Account("ACLA1", "ACAA2");
            Assert.Equal(new[] { "ACAA1", "ACAA2" }, Codes(Get("Accounts/LoadAll/ACLA1")));
            Assert.Equal("Account ACAA2", (string)Get("Accounts/LoadByCode/ACLA1/ACAA2")["title"]);
            Assert.Equal("ACAA1", (string)Get("Accounts/LoadById/" + id)["code"]);
            Assert.Equal(new[] { "ACAA2" }, Codes(Post("Accounts/Search", new { searchTerm = "ACAA2" })));
            // The codeOnly and loadIndices options give the same match for an exact code term.
            Assert.Equal(new[] { "ACAA2" }, Codes(Post("Accounts/Search", new { searchTerm = "ACAA2", codeOnly = true, loadIndices = true })));
            Assert.Equal(new[] { "ACAA1", "ACAA2" }, Codes(Post("Accounts/LoadHeaders", new { filter = "LedgerCode == \"ACLA1\"" })));
            Assert.Equal(new[] { "ACAA1" }, Codes(Post("Accounts/LoadAll", new { filter = "Code == \"ACAA1\"" })));
            // An empty ledger segment makes the path invalid; the API answers 400 rather than
            // listing every account.
            Assert.Equal(400, Fails("Accounts/LoadAll/").Item1); // no ledger

            // Update is keyed by ledger code and account code. It carries only the title and the
            // codes.
            Post("Accounts/Update", new { ledgerCode = "ACLA1", code = "ACAA1", title = "Second title" });
            var changed = Get("Accounts/LoadById/" + id);
            Assert.Equal("Second title", (string)changed["title"]);
            // After the update the account still carries the id of ACLA1, looked up from the
            // ledger code it names.
            Assert.Equal(ledgerId, (int)changed["ledgerId"]); // of the ledger the account names
            Assert.Equal("Second title", (string)Get("Accounts/AccountTitle/ACLA1/ACAA1"));
            Assert.Equal(id, (int)Get("Accounts/AccountId/ACLA1/ACAA1"));
            Assert.Equal(3, (int)Get("Accounts/CheckAccount/ACLA1/ACAA1")); // exists, not in use
            Assert.False((bool)Get("Accounts/IsAccountInUse/ACLA1/ACAA1"));
            Assert.True((bool)Get("Accounts/IsAccountCodeValid/ACLA1/ACAA1"));
            // ACAA1 already exists, so the code is not unique. It becomes unique again after the
            // delete below.
            Assert.False((bool)Get("Accounts/IsAccountUnique/ACAA1"));
            Assert.True((bool)Get("Accounts/CanModifyAccountsInLedger/ACLA1"));
            Assert.True((bool)Get("Accounts/CanCreateAccountsInLedger/ACLA1"));
            AssertFatal(Post("Accounts/Validate", new { ledgerCode = "ACLA1", code = "", title = "x" }), "Code must have a value");
            // Updating a code that was never added reports "could not be found".
            Assert.Contains("could not be found", Fails("Accounts/Update", new { ledgerCode = "ACLA1", code = "ACAA9", title = "x" }).Item2);

            // Deleting ACAA1 leaves ACAA2 as the only account of the ledger.
            Get("Accounts/Delete/ACLA1/ACAA1");
            Assert.Equal(new[] { "ACAA2" }, Codes(Get("Accounts/LoadAll/ACLA1")));
            Assert.Contains("Unable to locate the account 'ACAA1'", Fails("Accounts/LoadByCode/ACLA1/ACAA1").Item2);
            Assert.Contains("could not be found", Fails("Accounts/Delete/ACLA1/ACAA1").Item2);
            Assert.True((bool)Get("Accounts/IsAccountUnique/ACAA1"));
        }

        [Fact]
        public void Accounts_AddressPaymentInformationBalancesAndTaxAccount()
        {
            Ledger("ACLB1");
            Nominal("ACNB1", "ACLB1");
            // Added with currency ACC, an address and bank details. address1 is left out here and
            // set by the update that follows.
            Post("Accounts/Add", new { ledgerCode = "ACLB1", code = "ACAB1", title = "Account ACAB1", currencyCode = "ACC", type = "S", addressName = "AC Ltd",
                                       postTown = "Actown", bankSortCode = "11-22-33", bankAccountNumber = "12345678" });
            // The whole loaded record is changed and posted back, so the update keeps the post
            // town and bank data set at add time, as the Address check below confirms.
            var account = (JObject)Get("Accounts/LoadByCode/ACLB1/ACAB1");
            account["address1"] = "1 AC Street";
            Post("Accounts/Update", account);
            // Three rates for ACC start on 1 January 2026 (1.5), 1 June 2026 (1.6) and 1 January
            // 2099 (9). The 2099 rate has not started, so the later of the two started ones, 1.6,
            // is the rate expected below.
            Sql("INSERT INTO D_CURRENCY (CURRENCY, STARTDATE, RATE, RATEDECIMALS) VALUES ('ACC', @p0, 1.5, 2), ('ACC', @p1, 1.6, 2), ('ACC', @p2, 9, 2)",
                new DateTime(2026, 1, 1), new DateTime(2026, 6, 1), new DateTime(2099, 1, 1));
            // Two lines on ACAB1: home values 100 and −30, nominal-currency values 80 and −20.
            // Because LineSql writes the home value into the account-currency column, both the
            // balance and the currency balance come to 100 − 30 = 70. The nominal-currency sum of
            // 60 plays no part.
            Document("ACB1", 1, new object[] { "ACNB1", "ACLB1", "ACAB1", 100m, 80m, 0m, "01" }, new object[] { "ACNB1", "ACLB1", "ACAB1", -30m, -20m, 0m, "01" });

            // The Address endpoint is called once per field; both the add-time post town and the
            // updated first line come back.
            Assert.Equal(new[] { "Actown", "1 AC Street" }, new[] { "postTown", "address1" }.Select(f => (string)Get("Accounts/Address/ACLB1/ACAB1")[f]));
            Assert.Equal("12345678", (string)Get("Accounts/PaymentInfo/ACLB1/ACAB1")["accountNumber"]);
            Assert.Equal(70m, (decimal)Get("Accounts/Balance/ACLB1/ACAB1"));
            Assert.Equal(70m, (decimal)Get("Accounts/CurrencyBalance/ACLB1/ACAB1"));
            Assert.Equal(1.6m, (decimal)Get("Accounts/CurrencyRate/ACLB1/ACAB1")); // the latest rate already started

            // The tax account is the account of the ledger whose control nominal is the tax nominal, in force on the date.
            Ledger("ACLT1", "ACNT1", "T");
            // The tax account is valid from 1 January to 31 December 2026.
            Post("Accounts/Add", new { ledgerCode = "ACLT1", code = "ACAT1", title = "AC tax account", taxStartDate = "2026-01-01", taxEndDate = "2026-12-31" });
            // A date inside the validity window finds ACAT1.
            Assert.Equal("ACAT1", (string)Get("Accounts/TaxAccount/ACNT1/2026-06-01")["code"]);
            Assert.Equal("ACLT1", (string)Get("Accounts/TaxAccountCode/ACNT1/2026-06-01")["ledgerCode"]);
            // A date in 2027 is outside the window, so the lookup fails with a message.
            Assert.Contains("Unable to find tax account code", Fails("Accounts/TaxAccountCode/ACNT1/2027-06-01").Item2);
        }

        [Fact]
        public void AccountBalances_OfAnAccountWithoutPostedLines_AreZero()
        {
            // A ledger and account with no document lines at all.
            Ledger("ACLZ1");
            Account("ACLZ1", "ACAZ1");

            // Both balances come back as 0 rather than an error or null when no line exists.
            Assert.Equal(0m, (decimal)Get("Accounts/Balance/ACLZ1/ACAZ1"));
            Assert.Equal(0m, (decimal)Get("Accounts/CurrencyBalance/ACLZ1/ACAZ1"));
        }

        // ---------------------------------------------------------------- account sub-records

        [Fact]
        public void AccountIndices_AddedReadUpdatedAndDeletedOnTheAccount()
        {
            // The account's id is kept to load its indices by id as well as by codes.
            Ledger("ACLI1");
            var id = (int)Account("ACLI1", "ACAI1")["id"];
            // An open index, which accepts any value.
            Post("Indices/Add", new { code = "ACXI1", title = "AC open", indexType = "A" });
            // A closed index, which accepts only values added to it; V2 is its one value.
            Post("Indices/Add", new { code = "ACXI2", title = "AC closed", indexType = "A", isClosedSet = true });
            Post("IndexValues/Add", new { indexCode = "ACXI2", value = "V2" });
            // The open index takes V1 freely; the result is kept to update and delete this row by
            // id.
            var index = Post("Accounts/Indices/Add", new { ledgerCode = "ACLI1", accountCode = "ACAI1", indexCode = "ACXI1", value = "V1" });
            var closed = (int)Post("Accounts/Indices/Add", new { ledgerCode = "ACLI1", accountCode = "ACAI1", indexCode = "ACXI2", value = "V2" })["id"];
            // An index code that was never added is refused on add.
            Assert.Contains("The index 'ACXI9' does not exist.", Fails("Accounts/Indices/Add", new { ledgerCode = "ACLI1", accountCode = "ACAI1", indexCode = "ACXI9", value = "V1" }).Item2);
            // V9 was never added to the closed index ACXI2, so changing the row to it is refused.
            Assert.Contains("'V9' is not a value of the index 'ACXI2'.", Fails("Accounts/Indices/Update", new { id = closed, ledgerCode = "ACLI1", accountCode = "ACAI1", indexCode = "ACXI2", value = "V9" }).Item2);
            Assert.Equal(new[] { "ACXI1", "ACXI2" }, Codes(Get("Accounts/Indices/LoadAllForAccount/ACLI1/ACAI1"), "indexCode"));

            // The row is addressed by its id; ledger, account and index codes are sent again with
            // the new value V3.
            Post("Accounts/Indices/Update", new { id = (int)index["id"], ledgerCode = "ACLI1", accountCode = "ACAI1", indexCode = "ACXI1", value = "V3" });
            // Loading by account id returns the same rows as loading by codes: V2 from the closed
            // index and V3 after the update.
            Assert.Equal(new[] { "V2", "V3" }, Codes(Get("Accounts/Indices/LoadAllForAccount/" + id), "value"));
            // An index still used by an account's row cannot be deleted.
            Assert.Contains("Index 'ACXI1' cannot be deleted: account indices use it.", Fails("Indices/Delete/ACXI1").Item2);
            // The delete names the row id together with the ledger and account codes.
            Post("Accounts/Indices/Delete", new { id = (int)index["id"], ledgerCode = "ACLI1", accountCode = "ACAI1" });
            Assert.Equal(new[] { "ACXI2" }, Codes(Get("Accounts/Indices/LoadAllForAccount/ACLI1/ACAI1"), "indexCode"));
            Assert.Contains("could not be found", Fails("Accounts/Indices/Delete", new { id = (int)index["id"], ledgerCode = "ACLI1", accountCode = "ACAI1" }).Item2);
            // An unknown account code is reported before the index is looked at.
            Assert.Contains("Unable to find account", Fails("Accounts/Indices/Add", new { ledgerCode = "ACLI1", accountCode = "ACAI9", indexCode = "ACXI1" }).Item2);
        }

        [Fact]
        public void AccountPaymentTermsAndTurnover()
        {
            Ledger("ACLP1");
            // The account record is kept to load its terms and turnover by id.
            var account = Account("ACLP1", "ACAP1");
            // Two terms under the same profile, 30 and 60 days; the first is kept for update and
            // delete by id.
            var term = Post("Accounts/PaymentTerms/Add", new { ledgerCode = "ACLP1", accountCode = "ACAP1", profileCode = "ACP", terms = "30", termDays = 30 });
            Post("Accounts/PaymentTerms/Add", new { ledgerCode = "ACLP1", accountCode = "ACAP1", profileCode = "ACP", terms = "60", termDays = 60 });
            Assert.Equal(new[] { "30", "60" }, Codes(Get("Accounts/PaymentTerms/LoadAllForAccount/ACLP1/ACAP1"), "terms"));

            Post("Accounts/PaymentTerms/Update", new { id = (int)term["id"], ledgerCode = "ACLP1", accountCode = "ACAP1", profileCode = "ACP", terms = "45", termDays = 45 });
            // Loaded by account id, the updated row is the one whose terms text is now "45", and
            // its days follow the update.
            Assert.Equal(45, (int)Get("Accounts/PaymentTerms/LoadAllForAccount/" + (int)account["id"]).Single(t => (string)t["terms"] == "45")["termDays"]);
            // Validating a term that names an existing ledger, account and profile gives "Ok".
            Assert.Equal("Ok", (string)Post("Accounts/PaymentTerms/Validate", new { ledgerCode = "ACLP1", accountCode = "ACAP1", profileCode = "ACP" })["outcome"]);
            Post("Accounts/PaymentTerms/Delete", new { id = (int)term["id"], ledgerCode = "ACLP1", accountCode = "ACAP1" });
            Assert.Equal(new[] { "60" }, Codes(Get("Accounts/PaymentTerms/LoadAllForAccount/ACLP1/ACAP1"), "terms"));
            Assert.Contains("could not be found", Fails("Accounts/PaymentTerms/Delete", new { id = (int)term["id"], ledgerCode = "ACLP1", accountCode = "ACAP1" }).Item2);

            // Turnover is empty while no posted line names the account.
            Assert.Empty(Get("Accounts/Turnover/LoadAllForAccount/ACLP1/ACAP1"));
            // The lines name nominal ACNTO, which no call adds; the SQL insert does not check it.
            // Home values are 100 and −30 and user values 5 and 1, all in period 01.
            Document("ACTO", 1, new object[] { "ACNTO", "ACLP1", "ACAP1", 100m, 100m, 5m, "01" }, new object[] { "ACNTO", "ACLP1", "ACAP1", -30m, -30m, 1m, "01" });
            // Both lines share year AC26, so a single turnover row comes back.
            var turnover = Get("Accounts/Turnover/LoadAllForAccount/" + (int)account["id"]).Single();
            Assert.Equal("AC26", (string)turnover["yearCode"]);
            // The account-currency turnover is 100 − 30 = 70, since LineSql writes the home value
            // into that column.
            Assert.Equal(70m, (decimal)turnover["accountCurrency"]);
            // User values add up the same way: 5 + 1 = 6.
            Assert.Equal(6m, (decimal)turnover["userValue"]);
            // An unknown account code makes the turnover load fail with a message.
            Assert.Contains("Unable to find account", Fails("Accounts/Turnover/LoadAllForAccount/ACLP1/ACAP9").Item2);
        }

        [Fact]
        public void AccountUserfieldValues_ReadForTheLedgersFields_AndUpdatedOrClearedOnTheAccount()
        {
            // The ledger id is needed for the direct link rows below.
            var ledgerId = (int)Ledger("ACLU1")["id"];
            // Two text userfields, colour and size; both are linked to the ledger as mandatory
            // (MANDATORY 1).
            var colour = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFU1", dataType = 1, description = "AC colour" })["id"];
            var size = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFU2", dataType = 1, description = "AC size" })["id"];
            // No job links a userfield to a ledger (M_LEDGERUSERFIELDS): that link is input.
            Sql("INSERT INTO M_LEDGERUSERFIELDS (LEDGER_ID, USERFIELD_ID, USERFIELD_POSITION, MANDATORY) VALUES (@p0, @p1, 1, 1), (@p0, @p2, 2, 1)", ledgerId, colour, size);
            // The account is added with a value for colour only. Size is left unstored.
            var account = (int)Post("Accounts/Add", new { ledgerCode = "ACLU1", code = "ACAU1", title = "AC fields", userFields = new[] { new { userFieldId = colour, value = "blue" } } })["id"];
            // Sorted by title (ACUFU1 then ACUFU2), so the first entry is colour and the second is
            // size.
            var values = Get("Accounts/UserfieldValues/LoadAllForAccount/ACLU1/ACAU1").OrderBy(v => (string)v["title"]).ToList();
            // Every field linked to the ledger is listed, including size, which has no stored
            // value and so comes back null.
            Assert.Equal(new[] { "blue", null }, values.Select(v => (string)v["value"]));
            // values[1] is size, which the link row made mandatory.
            Assert.True((bool)values[1]["mandatory"]);

            // Changes the stored colour value by account id and userfield id.
            Post("Accounts/UserfieldValues/Update", new { accountId = account, userFieldId = colour, value = "red" });
            Assert.Equal("red", (string)Get("Accounts/UserfieldValues/LoadAllForAccount/" + account).Single(v => (int)v["userFieldId"] == colour)["value"]);
            // The single-value lookup takes the userfield's title, not its id.
            Assert.Equal("red", (string)Get("Accounts/UserfieldValue/ACLU1/ACAU1/ACUFU1"));
            // Clear keeps the field in the list but empties its value.
            Post("Accounts/UserfieldValues/Clear", new { accountId = account, userFieldId = colour });
            // A cleared value reads as an empty string, whereas the never-stored size above read
            // as null.
            Assert.Equal("", (string)Get("Accounts/UserfieldValues/LoadAllForAccount/ACLU1/ACAU1").Single(v => (int)v["userFieldId"] == colour)["value"]);
            // A userfield that is not linked to ACLU1.
            var unlinked = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFU3", dataType = 1 })["id"];
            // Updating a value for a userfield outside the ledger's fields fails with "could not
            // be found".
            Assert.Contains("could not be found", Fails("Accounts/UserfieldValues/Update", new { accountId = account, userFieldId = unlinked }).Item2);
        }

        [Fact]
        public void AccountUserfieldValue_NeverStored_IsSetOnTheAccount()
        {
            // The ledger id is needed for the two link rows below, both optional (MANDATORY 0).
            var ledgerId = (int)Ledger("ACLU2")["id"];
            var colour = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFU4", dataType = 1 })["id"];
            var due = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFU5", dataType = 1 })["id"];
            Sql("INSERT INTO M_LEDGERUSERFIELDS (LEDGER_ID, USERFIELD_ID, USERFIELD_POSITION, MANDATORY) VALUES (@p0, @p1, 1, 0), (@p0, @p2, 2, 0)", ledgerId, colour, due);
            // The account is added with no userfield values, so neither field has a stored value
            // yet.
            var account = (int)Account("ACLU2", "ACAU2")["id"];
            // Colour is set through the account's own update, inside its userFields list.
            Post("Accounts/Update", new { ledgerCode = "ACLU2", code = "ACAU2", title = "Account ACAU2", userFields = new[] { new { accountId = account, userFieldId = colour, value = "red" } } });
            // The due field is set through the values endpoint, though it was never stored before.
            Post("Accounts/UserfieldValues/Update", new { accountId = account, userFieldId = due, value = "2026-09-30" });
            // Ordered by userfield id; colour was added before due, so its id is lower and "red"
            // comes first.
            Assert.Equal(new[] { "red", "2026-09-30" }, Get("Accounts/UserfieldValues/LoadAllForAccount/" + account).OrderBy(v => (int)v["userFieldId"]).Select(v => (string)v["value"]));
        }

        // ---------------------------------------------------------------- nominals

        [Fact]
        public void Nominals_AddedReadUpdatedAndDeleted()
        {
            // The ledger names ACNN1 as its nominal; the nominal is then added into that ledger.
            Ledger("ACLN1", "ACNN1");
            var id = (int)Nominal("ACNN1", "ACLN1")["id"];
            // A nominal outside any ledger, closed to input, in EUR.
            Nominal("ACNN2", null, false, "EUR");
            // LoadAll returns every nominal in DEMO, so the list is cut down to this test's
            // prefix.
            Assert.Equal(new[] { "ACNN1", "ACNN2" }, Codes(Get("Nominals/LoadAll")).Where(c => c.StartsWith("ACNN")));
            Assert.Equal("ACLN1", (string)Get("Nominals/LoadByCode/ACNN1")["ledgerCode"]);
            Assert.Equal("ACNN1", (string)Get("Nominals/LoadById/" + id)["code"]);
            // Search matches the title, "Nominal ACNN2", which Nominal builds from the code.
            Assert.Equal(new[] { "ACNN2" }, Codes(Post("Nominals/Search", new { searchTerm = "Nominal ACNN2" })));
            Assert.Equal(new[] { "ACNN1", "ACNN2" }, Codes(Post("Nominals/LoadHeaders", new { filter = "Code.StartsWith(\"ACNN\")" })));
            Assert.Equal(new[] { "ACNN2" }, Codes(Post("Nominals/LoadAll", new { filter = "Code == \"ACNN2\"" })));
            // A filter naming a property the model lacks is refused, with a message containing
            // "invalid".
            Assert.Contains("invalid", Fails("Nominals/LoadHeaders", new { filter = "Nope == 1" }).Item2);

            // A partial update with code and title only.
            Post("Nominals/Update", new { code = "ACNN2", title = "Second title" });
            Assert.Equal("Second title", (string)Get("Nominals/LoadByCode/ACNN2")["title"]);
            Assert.Contains("The nominal 'ACNN9' could not be found", Fails("Nominals/Update", new { code = "ACNN9", title = "x" }).Item2);
            AssertFatal(Post("Nominals/Validate", new { code = "", title = "x" }), "Code must have a value");
            // Validate reports "Ok" for a code that does not exist yet; it does not save it.
            Assert.Equal("Ok", (string)Post("Nominals/Validate", new { code = "ACNN3", title = "x" })["outcome"]);
            Get("Nominals/Delete/ACNN2");
            Assert.Contains("Unable to locate the nominal 'ACNN2'", Fails("Nominals/LoadByCode/ACNN2").Item2);
            Assert.Contains("could not be found", Fails("Nominals/Delete/ACNN2").Item2);

            // A nominal with a view role is loaded only for a group that has the role.
            Post("Nominals/Add", new { code = "ACNV1", title = "AC viewed", roleView = "ACROLE" });
            // A second, ordinary user whose token is passed explicitly to the calls below.
            var user = _program.Login("DEMO", "Demo1");
            // Without the role, the ordinary user is refused.
            Assert.Contains("You do not have permission", Fails("Nominals/LoadByCode/ACNV1", null, user).Item2);
            // Giving the role to group USERS lets the same user load the nominal. The assertion
            // that follows depends on that user being in USERS.
            Sql("INSERT INTO M_USERGROUP_ROLES (USERGROUP, ROLE_NAME) VALUES ('USERS', 'ACROLE')");
            Assert.Equal("ACNV1", (string)Get("Nominals/LoadByCode/ACNV1", user)["code"]);
        }

        [Fact]
        public void Nominals_LookupsAndAttributes()
        {
            // A ledger of type "C" with control nominal ACNL1; FirstOfType/SubContract is expected
            // to return ACNL1 below.
            Ledger("ACLL1", "ACNL1", "C");
            var id = (int)Nominal("ACNL1", "ACLL1")["id"];
            // A EUR nominal outside any ledger, used for the currency lookup and as a nominal that
            // cannot cross-reference ACAL1.
            Nominal("ACNL2", null, true, "EUR");
            // A USD account in ledger ACLL1, whose currency the nominal-account lookup reports.
            Account("ACLL1", "ACAL1", "USD");
            // A tax ledger whose control nominal is ACNL3; IsTaxNominal and CheckTaxDate depend on
            // it.
            Ledger("ACLL2", "ACNL3", "T");
            Nominal("ACNL3", "ACLL2");
            // A tax account valid through 2026, for the date checks below.
            Post("Accounts/Add", new { ledgerCode = "ACLL2", code = "ACAL3", title = "AC tax", taxStartDate = "2026-01-01", taxEndDate = "2026-12-31" });

            Assert.Equal(id, (int)Get("Nominals/Id/ACNL1"));
            Assert.Equal("ACNL1", (string)Get("Nominals/Code/" + id));
            Assert.Equal("Nominal ACNL1", (string)Get("Nominals/Title/ACNL1"));
            // The nominal's ledger can be found from the nominal's id or from its code.
            Assert.Equal("ACLL1", (string)Get("Nominals/LedgerById/" + id));
            Assert.Equal("ACLL1", (string)Get("Nominals/LedgerByCode/ACNL1"));
            // The nominal for an account is the control nominal of the account's ledger: ACAL1
            // sits in ACLL1, whose nominal is ACNL1.
            Assert.Equal("ACNL1", (string)Get("Nominals/NominalForAccount/ACAL1"));
            Assert.Equal("ACNL1", (string)Get("Nominals/FirstOfType/SubContract"));
            Assert.Equal("DEMO", (string)Get("Nominals/CompanyFromNominalId/" + id));
            Assert.Equal("EUR", (string)Get("Nominals/NominalCurrencyCode/ACNL2"));
            Assert.Equal("USD", (string)Get("Nominals/NominalAccountCurrencyCode/ACNL1/ACAL1"));
            // ACNL1 has no currency of its own, and its rate comes back as 1.
            Assert.Equal(1m, (decimal)Get("Nominals/CurrencyRate/ACNL1"));
            Assert.Equal("O", (string)Get("Nominals/NominalDetailStatus/ACNL1"));
            Assert.Equal("O", (string)Get("Nominals/NominalAccountDetailStatus/ACNL1/ACAL1"));
            // ACNL1 controls the ledger that holds ACAL1, so the pair can cross-reference. ACNL2
            // has no ledger, so it cannot.
            Assert.True((bool)Get("Nominals/CouldBeUsedAsCrossReference/ACNL1/ACAL1"));
            Assert.False((bool)Get("Nominals/CouldBeUsedAsCrossReference/ACNL2/ACAL1"));
            Assert.Equal(1, (int)Get("Nominals/IsUserValueRequired/ACNL1")); // compulsory
            Assert.False((bool)Get("Nominals/IsTaxNominal/ACNL1"));
            Assert.True((bool)Get("Nominals/IsTaxNominal/ACNL3"));
            // 1 June 2026 lies inside ACAL3's tax window; the same day in 2027 does not.
            Assert.True((bool)Get("Nominals/CheckTaxDate/ACNL3/ACAL3/2026-06-01"));
            Assert.False((bool)Get("Nominals/CheckTaxDate/ACNL3/ACAL3/2027-06-01"));
            Assert.False((bool)Get("Nominals/IsInterCompany/ACNL1"));
            // The settings come back for a nominal that is not intercompany, carrying the
            // nominal's own code.
            Assert.Equal("ACNL1", (string)Get("Nominals/InterCompanySettings/ACNL1")["nominalCode"]);
            // Not in use before any line names it.
            Assert.False((bool)Get("Nominals/IsInUse/ACNL1"));
            // One posted line on ACNL1 is enough to make IsInUse true.
            Document("ACL1", 1, new object[] { "ACNL1", "ACLL1", "ACAL1", 10m, 10m, 0m, "01" });
            Assert.True((bool)Get("Nominals/IsInUse/ACNL1"));
            // An unknown account code fails the nominal lookup with a message naming the account.
            Assert.Contains("Unable to locate the account 'ACAL9'", Fails("Nominals/NominalForAccount/ACAL9").Item2);
        }

        [Fact]
        public void Nominals_BalancesAndAccessChecks()
        {
            Ledger("ACLC1", "ACNC1");
            Nominal("ACNC1", "ACLC1");
            // A nominal outside any ledger and closed to input; the access check later reports it
            // with a distinct code.
            Nominal("ACNC2", null, false);
            Account("ACLC1", "ACAC1");
            // First line: ledger and account set, values 100 home, 90 nominal currency, 5 user,
            // period 01. Second line: no ledger or account, values −40, −36, 2, period 02. The
            // header is in period 01, but each line keeps its own period.
            Document("ACC1", 1, new object[] { "ACNC1", "ACLC1", "ACAC1", 100m, 90m, 5m, "01" }, new object[] { "ACNC1", null, null, -40m, -36m, 2m, "02" });

            // The balance adds every line's home value: 100 − 40 = 60.
            Assert.Equal(60m, (decimal)Post("Nominals/CalculateBalance", new { nominalCode = "ACNC1" }));
            // Narrowed to account ACAC1, only the first line counts, so the currency balance is
            // its 90.
            Assert.Equal(90m, (decimal)Post("Nominals/CalculateCurrencyBalance", new { nominalCode = "ACNC1", accountCode = "ACAC1" }));
            // Narrowed to period 02, only the second line counts, so the user-value balance is 2.
            Assert.Equal(2m, (decimal)Post("Nominals/CalculateUserValueBalance", new { nominalCode = "ACNC1", periodCode = "02" }));
            Assert.Contains("Unable to locate the nominal", Fails("Nominals/CalculateBalance", new { nominalCode = "ACNC9" }).Item2);

            // An ordinary user may not post to a nominal closed to input; an unknown nominal or account is reported as such.
            var user = _program.Login("DEMO", "Demo1");
            // The answers are 1 for the open nominal, 3 for ACNC2 (closed to input), 0 for the
            // unknown ACNC9, 1 for a known nominal-account pair and −1 when the account is
            // unknown.
            Assert.Equal(1, (int)Post("Nominals/CheckNominalAccess", new { check = 1, nominalCode = "ACNC1" }, user));
            Assert.Equal(3, (int)Post("Nominals/CheckNominalAccess", new { check = 1, nominalCode = "ACNC2" }, user));
            Assert.Equal(0, (int)Post("Nominals/CheckNominalAccess", new { check = 1, nominalCode = "ACNC9" }, user));
            Assert.Equal(1, (int)Post("Nominals/CheckNominalAccountAccess", new { check = 1, nominalCode = "ACNC1", accountCode = "ACAC1" }, user));
            Assert.Equal(-1, (int)Post("Nominals/CheckNominalAccountAccess", new { check = 1, nominalCode = "ACNC1", accountCode = "ACAC9" }, user));
        }

        // ---------------------------------------------------------------- analysis indices and values

        [Fact]
        public void Indices_AddedReadUpdatedAndDeleted_WithTheChecksOfTheirValues()
        {
            // A closed index: a value counts only if it has been added to the index.
            Post("Indices/Add", new { code = "ACXR1", title = "AC closed", indexType = "A", isClosedSet = true });
            // An open, compulsory index that takes a single entry; it becomes closed by the update
            // below.
            Post("Indices/Add", new { code = "ACXR2", title = "AC open", indexType = "A", isCompulsory = true, isMultipleEntry = false });
            Assert.True((bool)Get("Indices/LoadByCode/ACXR1")["isClosedSet"]);
            Assert.Equal(new[] { "ACXR1", "ACXR2" }, Codes(Get("Indices/LoadAll")).Where(c => c.StartsWith("ACXR")));
            // The filtered load returns exactly ACXR2 with the compulsory flag it was added with.
            Assert.True((bool)Post("Indices/LoadAll", new { filter = "Code == \"ACXR2\"" }).Single()["isCompulsory"]);

            // The update turns ACXR2 into a closed set; the value V2 is added after it.
            Post("Indices/Update", new { code = "ACXR2", title = "AC closed now", indexType = "A", isClosedSet = true });
            Assert.Equal("AC closed now", (string)Get("Indices/LoadByCode/ACXR2")["title"]);
            Post("IndexValues/Add", new { indexCode = "ACXR2", value = "V2", title = "Value two" });
            Assert.True((bool)Get("Indices/IsClosedSet/ACXR2"));
            // V2 passes because it was added to the closed set; V9 fails because it was not.
            Assert.True((bool)Get("Indices/ValidateIndexValue/ACXR2/V2"));
            Assert.False((bool)Get("Indices/ValidateIndexValue/ACXR2/V9")); // not in the closed set
            Assert.Equal("Value two", (string)Get("Indices/ValueTitle/ACXR2/V2"));
            AssertFatal(Post("Indices/Validate", new { code = "", title = "x" }), "Code must have a value");

            // The value is removed first, then the index itself.
            Get("IndexValues/Delete/ACXR2/V2");
            Get("Indices/Delete/ACXR2");
            Assert.Contains("Unable to locate index 'ACXR2'", Fails("Indices/LoadByCode/ACXR2").Item2);
            Assert.Contains("could not be found", Fails("Indices/Delete/ACXR2").Item2);
            // For an index that no longer exists, IsClosedSet answers false, while
            // ValidateIndexValue below fails with a message.
            Assert.False((bool)Get("Indices/IsClosedSet/ACXR2"));
            Assert.Contains("The specified index does not exist", Fails("Indices/ValidateIndexValue/ACXR2/V2").Item2);
        }

        [Fact]
        public void IndexValues_AddedReadUpdatedAndDeleted()
        {
            // A closed index holding two values, each with its own title.
            Post("Indices/Add", new { code = "ACXV1", title = "AC index", indexType = "A", isClosedSet = true });
            Post("IndexValues/Add", new { indexCode = "ACXV1", value = "V1", title = "AC one" });
            Post("IndexValues/Add", new { indexCode = "ACXV1", value = "V2", title = "AC two" });
            Assert.Equal(new[] { "V1", "V2" }, Codes(Get("IndexValues/LoadAll/ACXV1"), "value"));
            Assert.Equal("AC two", (string)Get("IndexValues/Load/ACXV1/V2")["title"]);
            // Search matches the value's title, "AC two".
            Assert.Equal(new[] { "V2" }, Codes(Post("IndexValues/Search", new { searchTerm = "AC two" }), "value"));
            // The filter is over the value model, selecting every value of ACXV1.
            Assert.Equal(new[] { "V1", "V2" }, Codes(Post("IndexValues/LoadHeaders", new { filter = "IndexCode == \"ACXV1\"" }), "value"));

            // A value is addressed by index code and value together; only the title changes.
            Post("IndexValues/Update", new { indexCode = "ACXV1", value = "V1", title = "Second" });
            Assert.Equal("Second", (string)Get("IndexValues/Load/ACXV1/V1")["title"]);
            AssertFatal(Post("IndexValues/Validate", new { indexCode = "ACXV1", value = "" }), "must have a value");
            Get("IndexValues/Delete/ACXV1/V1");
            Assert.Equal(new[] { "V2" }, Codes(Get("IndexValues/LoadAll/ACXV1"), "value"));
            Assert.Contains("could not be found", Fails("IndexValues/Load/ACXV1/V1").Item2);
            // The message tells a missing value (V1 of an existing index) apart from a missing
            // index (ACXV9).
            Assert.Contains("Unable to find value 'V1'", Fails("IndexValues/Delete/ACXV1/V1").Item2);
            Assert.Contains("Unable to find index 'ACXV9'", Fails("IndexValues/Delete/ACXV9/V1").Item2);
        }

        // ---------------------------------------------------------------- userfields

        [Fact]
        public void UserfieldDefinitions_AddedReadUpdatedAndDeleted()
        {
            // The ledger id is needed for the link row inserted below.
            var ledgerId = (int)Ledger("ACLD1")["id"];
            var id = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFD1", dataType = 1, description = "AC text" })["id"];
            // dataType 2 is sent as a number and read back as the name "Date".
            var date = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFD2", dataType = 2, description = "AC date" })["id"];
            Assert.Equal("Date", (string)Get("UserfieldDefinitions/LoadByCode/ACUFD2")["dataType"]);
            Assert.Equal("ACUFD1", (string)Get("UserfieldDefinitions/LoadById/" + id)["title"]);
            Assert.Equal(new[] { "ACUFD1", "ACUFD2" }, Codes(Get("UserfieldDefinitions/LoadAll"), "title").Where(t => t.StartsWith("ACUFD")));
            Assert.Equal(new[] { "ACUFD1" }, Codes(Post("UserfieldDefinitions/LoadAll", new { filter = "Title == \"ACUFD1\"" }), "title"));
            // Id looks a definition up by its title.
            Assert.Equal(id, (int)Get("UserfieldDefinitions/Id/ACUFD1"));
            // No job links a userfield to a ledger (M_LEDGERUSERFIELDS): that link is input.
            Sql("INSERT INTO M_LEDGERUSERFIELDS (LEDGER_ID, USERFIELD_ID, USERFIELD_POSITION, MANDATORY) VALUES (@p0, @p1, 1, 0)", ledgerId, date);
            Assert.Equal(new[] { "ACUFD2" }, Codes(Get("UserfieldDefinitions/LoadAllForLedger/ACLD1"), "title"));
            // An unknown ledger code makes the per-ledger load fail rather than return an empty
            // list.
            Assert.Contains("could not be found", Fails("UserfieldDefinitions/LoadAllForLedger/ACLD9").Item2);

            // Definitions are updated by id; title and type are sent again with the new
            // description.
            Post("UserfieldDefinitions/Update", new { id, title = "ACUFD1", dataType = 1, description = "Second" });
            Assert.Equal("Second", (string)Get("UserfieldDefinitions/LoadByCode/ACUFD1")["description"]);
            AssertFatal(Post("UserfieldDefinitions/Validate", new { title = "" }), "Title must have a value");
            Get("UserfieldDefinitions/Delete/" + id);
            Assert.Contains("could not be found", Fails("UserfieldDefinitions/LoadById/" + id).Item2);
            // After deletion Id answers 0 for the title, while LoadById and Delete fail with a
            // message.
            Assert.Equal(0, (int)Get("UserfieldDefinitions/Id/ACUFD1"));
            Assert.Contains("could not be found", Fails("UserfieldDefinitions/Delete/" + id).Item2);
        }

        [Fact]
        public void UserfieldSetsAndTheirEntries_AddedReadUpdatedAndDeleted()
        {
            // Two text userfields to place into the set.
            var field = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFS1", dataType = 1 })["id"];
            var other = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFS2", dataType = 1 })["id"];
            // Sets are keyed by id but can also be loaded by name, as the next line checks.
            var setId = (int)Post("UserfieldSets/Add", new { name = "ACSM1", description = "First" })["id"];
            Assert.Equal(setId, (int)Get("UserfieldSets/LoadByCode/ACSM1")["id"]);
            Assert.Equal("ACSM1", (string)Get("UserfieldSets/LoadById/" + setId)["name"]);
            Assert.Contains("ACSM1", Codes(Get("UserfieldSets/LoadAll"), "name"));
            Assert.Equal(new[] { "ACSM1" }, Codes(Post("UserfieldSets/LoadAll", new { filter = "Name == \"ACSM1\"" }), "name"));
            Post("UserfieldSets/Update", new { id = setId, name = "ACSM1", description = "Second" });
            Assert.Equal("Second", (string)Get("UserfieldSets/LoadById/" + setId)["description"]);
            AssertFatal(Post("UserfieldSets/Validate", new { name = "" }), "Name must have a value");
            Assert.True((bool)Get("UserfieldSets/IdExists/" + setId));
            Assert.True((bool)Get("UserfieldSets/CodeExists/ACSM1"));
            Assert.False((bool)Get("UserfieldSets/IsAccountingGlobalSet/" + setId));
            Assert.False((bool)Get("UserfieldSets/IsAnyGlobalSet/" + setId));
            Assert.Equal(3, (int)Get("UserfieldSets/CodeIsInUse/ACSM1")); // exists, not in use

            // The first entry's id is kept to update it; the second entry is added with visibility
            // 1.
            var entry = (int)Post("UserfieldSetEntries/Add", new { setId, userFieldId = field })["id"];
            Post("UserfieldSetEntries/Add", new { setId, userFieldId = other, visibility = 1 });
            // Sorted ids; field was added before other, so its id is lower.
            Assert.Equal(new[] { field, other }, Get("UserfieldSetEntries/UserfieldsInSet/ACSM1").Select(e => (int)e["userFieldId"]).OrderBy(x => x));
            Assert.Equal(1, (int)Get("UserfieldSets/IsUserfieldInSet/" + field)); // a regular set
            // Marks the entry mandatory and changes its visibility; the entry is addressed by its
            // id and set id.
            Post("UserfieldSetEntries/Update", new { id = entry, setId, userFieldId = field, isMandatory = true, visibility = 2 });
            Assert.True((bool)Get("UserfieldSetEntries/UserfieldsInSet/" + setId).Single(e => (int)e["id"] == entry)["isMandatory"]);
            // An unknown set id is named in the message.
            Assert.Contains("Unable to find userfield set with id '-1'", Fails("UserfieldSetEntries/Add", new { setId = -1, userFieldId = field }).Item2);
            // An unknown userfield id is named in the message.
            Assert.Contains("The userfield with id 99999 does not exist.", Fails("UserfieldSetEntries/Add", new { setId, userFieldId = 99999 }).Item2);
            // A userfield that belongs to a set cannot be deleted.
            Assert.Contains("cannot be deleted: userfield sets use it.", Fails("UserfieldDefinitions/Delete/" + field).Item2);
            // A nominal tied to the set by id; its detail analysis fields are the set's two
            // entries.
            Post("Nominals/Add", new { code = "ACNS1", title = "AC analysed", userFieldSetId = setId });
            Assert.Equal(2, Get("UserfieldSets/DetailAnalysisFieldsForNominal/ACNS1").Count());
            // Entries are deleted by set id and userfield id, not by the entry's own id.
            Get($"UserfieldSetEntries/Delete/{setId}/{field}");
            Assert.Equal(new[] { other }, Get("UserfieldSetEntries/UserfieldsInSet/ACSM1").Select(e => (int)e["userFieldId"]));
            // With its only entry gone, the field is in no set and the check answers 0.
            Assert.Equal(0, (int)Get("UserfieldSets/IsUserfieldInSet/" + field));
            // Deleting the same entry again fails.
            Assert.Contains("Unable to find userfield with id", Fails($"UserfieldSetEntries/Delete/{setId}/{field}").Item2);

            // The nominal that names the set is deleted before the set.
            Get("Nominals/Delete/ACNS1");
            Get("UserfieldSets/Delete/" + setId);
            Assert.Contains("could not be found", Fails("UserfieldSets/LoadById/" + setId).Item2);
            // After the set is deleted, listing its fields by name fails with "could not be
            // found".
            Assert.Contains("could not be found", Fails("UserfieldSetEntries/UserfieldsInSet/ACSM1").Item2);
            Assert.Contains("could not be found", Fails("UserfieldSets/Delete/" + setId).Item2);
            Assert.False((bool)Get("UserfieldSets/IdExists/" + setId));

            // The accounting global set is the set named GLOBAL (added only for this check).
            var global = Post("UserfieldSets/Add", new { name = "GLOBAL", description = "AC global" });
            // The accounting global set lookup returns the set just added under the name GLOBAL.
            Assert.Equal((int)global["id"], (int)Get("UserfieldSets/AccountingGlobalSet")["id"]);
            Assert.True((bool)Get("UserfieldSets/IsAccountingGlobalSet/" + (int)global["id"]));
            // Deleting it at once stops a GLOBAL set from lingering in DEMO for later runs.
            Get("UserfieldSets/Delete/" + (int)global["id"]);
        }

        // ---------------------------------------------------------------- document types, statuses, ranges

        [Fact]
        public void DocumentTypesAndStatuses()
        {
            // ACT1 allows input and ACT2 does not; both are written with SQL because no job adds
            // them this way.
            Sql(DocumentTypeSql, "ACT1", "Y", "AC input");
            Sql(DocumentTypeSql, "ACT2", "N", "AC closed");
            // Two statuses, ACS and ACS2, both with COMMITAMOUNT 'N'. ACS serves as the initial
            // detail status of the types added through the API.
            Sql("INSERT INTO MP_DOCSTATUS (POPSTATUS, TITLE, COMMITAMOUNT, ACCRUE_VALUE) VALUES ('ACS', 'AC status', 'N', 0), ('ACS2', 'AC open', 'N', 0)");
            Assert.Equal("AC input", (string)Get("DocumentTypes/LoadByCode/ACT1")["title"]);
            Assert.Equal(new[] { "ACT1", "ACT2" }, Codes(Get("DocumentTypes/LoadAll")).Where(c => c.StartsWith("ACT")));
            // Headers list the same types as LoadAll; both include other tests' types, so they are
            // cut to the ACT prefix.
            Assert.Equal(new[] { "ACT1", "ACT2" }, Codes(Get("DocumentTypes/LoadHeaders")).Where(c => c.StartsWith("ACT")));
            Assert.Equal(new[] { "ACT2" }, Codes(Post("DocumentTypes/Search", new { searchTerm = "AC closed" })));
            Assert.Equal(new[] { "ACT1" }, Codes(Post("DocumentTypes/LoadAll", new { filter = "Code == \"ACT1\"" })));
            Assert.Equal(new[] { "ACT1" }, Codes(Post("DocumentTypes/LoadHeaders", new { filter = "Code == \"ACT1\"" })));
            // The currency rate of a type written this way comes back as 0.
            Assert.Equal(0m, (decimal)Get("DocumentTypes/CurrencyRate/ACT1"));
            Assert.Equal("AC status", (string)Get("DocumentStatuses/LoadByCode/ACS")["title"]);
            Assert.Contains("ACS", Codes(Get("DocumentStatuses/LoadAll")));
            Assert.Equal(new[] { "ACS" }, Codes(Post("DocumentStatuses/LoadAll", new { filter = "Code == \"ACS\"" })));
            Assert.Contains("could not be found", Fails("DocumentStatuses/LoadByCode/ACS9").Item2);

            // A type added through the API, whose initial detail status is ACS from the insert
            // above.
            Post("DocumentTypes/Add", new { code = "ACT3", title = "First", rangeType = "A", initialDetailStatus = "ACS" });
            // Update returns the saved record, so its title shows the change; range type moves
            // from "A" to "R".
            Assert.Equal("Second", (string)Post("DocumentTypes/Update", new { code = "ACT3", title = "Second", rangeType = "R", initialDetailStatus = "ACS" })["title"]);
            Assert.Equal(3, (int)Get("DocumentTypes/Check/ACT3")); // exists, not in use
            // Range type "R" gives sequence type 2.
            Assert.Equal(2, (int)Get("DocumentTypes/SequenceType/ACT3")); // ranged
            Assert.Equal(0, (int)Get("DocumentTypes/SignReversion/ACT3"));
            Assert.False((bool)Get("DocumentTypes/HasTemplate/ACT3"));
            // ACS2 was inserted with COMMITAMOUNT 'N', and IsCommitted answers false for it.
            Assert.False((bool)Get("DocumentTypes/IsCommitted/ACT3/ACS2"));
            AssertFatal(Post("DocumentTypes/Validate", new { code = "", title = "x" }), "Code must have a value");
            Get("DocumentTypes/Delete/ACT3");
            Assert.Contains("could not be found", Fails("DocumentTypes/Delete/ACT3").Item2);
            // After deletion Check answers 0, as for ledgers and accounts.
            Assert.Equal(0, (int)Get("DocumentTypes/Check/ACT3"));
        }

        [Fact]
        public void DocumentTypeRanges()
        {
            // A type's numbers follow its range, which keeps the next one.
            Post("DocumentTypes/Add", new { code = "ACR1", title = "AC range numbered", rangeType = "R" });
            // The range runs from 1000 to 1999, with 1000 as the next number.
            Post("DocumentTypeRanges/Add", new { documentType = "ACR1", firstNumber = 1000, nextNumber = 1000, lastNumber = 1999 });
            // Each call hands out the next number and advances the range: 1000, then 1001.
            Assert.Equal(1000, (int)Get("Documents/NextDocumentNumber/ACR1"));
            Assert.Equal(1001, (int)Get("Documents/NextDocumentNumber/ACR1"));
            // After two numbers were handed out, the stored next number is 1002.
            Assert.Equal(1002, (int)Get("DocumentTypeRanges/LoadAllForDocumentType/ACR1").Single()["nextNumber"]);

            Post("DocumentTypes/Add", new { code = "ACR2", title = "AC ranged", rangeType = "R" });
            // A second range, from 1 to 100, kept by id for update and delete.
            var range = Post("DocumentTypeRanges/Add", new { documentType = "ACR2", firstNumber = 1, nextNumber = 1, lastNumber = 100 });
            // Update returns the saved range, whose next number is now 50.
            Assert.Equal(50, (int)Post("DocumentTypeRanges/Update", new { id = (int)range["id"], documentType = "ACR2", firstNumber = 1, nextNumber = 50, lastNumber = 100 })["nextNumber"]);
            // Ranges are deleted by id together with their document type.
            Post("DocumentTypeRanges/Delete", new { id = (int)range["id"], documentType = "ACR2" });
            Assert.Contains("could not be found", Fails("DocumentTypeRanges/Delete", new { id = (int)range["id"], documentType = "ACR2" }).Item2);
            // A range for an unknown document type is refused with a message.
            Assert.Contains("Unable to find document type", Fails("DocumentTypeRanges/Add", new { documentType = "ACR9", firstNumber = 1, lastNumber = 9 }).Item2);
        }

        // ---------------------------------------------------------------- accounting documents

        [Fact]
        public void Documents_AreReadFromTheCompanyDatabase()
        {
            // A nominal outside any ledger; the lines below name no ledger or account.
            Nominal("ACND1", null);
            // Document 1 has two lines, 10 and −10, and its id is kept. Document 2 has a single
            // line of 5.
            var id = Document("ACE1", 1, new object[] { "ACND1", null, null, 10m, 10m, 0m, "01" }, new object[] { "ACND1", null, null, -10m, -10m, 0m, "01" });
            Document("ACE1", 2, new object[] { "ACND1", null, null, 5m, 5m, 0m, "01" });

            // Loading by id returns the header with its number.
            Assert.Equal(1, (int)Get("Documents/Load/" + id)["number"]);
            Assert.Equal(2, Get("Documents/LoadDetailLines/" + id).Count());
            // Loading lines by type and number returns both values, sorted ascending to −10 and
            // 10.
            Assert.Equal(new[] { -10m, 10m }, Get("Documents/LoadDetailLines/ACE1/1").Select(l => (decimal)l["valueInHomeCurrency"]).OrderBy(v => v));
            // The filter names the line model's document type and number, and only document 2's
            // single line matches.
            Assert.Single(Post("Documents/LoadDetailLines", new { filter = "DocumentType == \"ACE1\" && DocumentNumber == 2" }));
            // LoadAll includes other tests' documents, so it is cut to type ACE1.
            Assert.Equal(new[] { 1, 2 }, Get("Documents/LoadAll").Where(d => (string)d["type"] == "ACE1").Select(d => (int)d["number"]).OrderBy(n => n));
            Assert.Equal(new[] { 2 }, Post("Documents/LoadAll", new { filter = "Type == \"ACE1\" && Number == 2" }).Select(d => (int)d["number"]));
            // The first line's id, to attach a detail userfield to it.
            var lineId = (int)Get("Documents/LoadDetailLines/" + id)[0]["id"];
            var reason = (int)Post("UserfieldDefinitions/Add", new { title = "ACUFE1", dataType = 1 })["id"];
            // Detail userfield values have no endpoint that writes them, so the value is inserted
            // with SQL.
            Sql("INSERT INTO D_DETAIL_USERFIELDS (DETAIL_ID, USERFIELD_ID, USERFIELD_VALUE) VALUES (@p0, @p1, 'AC reason')", lineId, reason);
            // The line's analysis values include the userfield's title and the stored value.
            var analysis = Get("Documents/LoadAnalysisValues/" + lineId).Single();
            Assert.Equal("ACUFE1", (string)analysis["userfieldTitle"]);
            Assert.Equal("AC reason", (string)analysis["value"]);
            // An empty id list is refused with a message.
            Assert.Contains("At least one detail id", Fails("Documents/DetailList", new { detailIds = new int[0] }).Item2);
            // An unknown document number makes Load answer with status 500.
            Assert.Equal(500, Fails("Documents/Load/ACE1/9").Item1);
        }

        [Fact]
        public void Documents_PostUpdateValidateDelete_GoThroughTheLegacyEngine()
        {
            // A type open to input, with ACS as its initial status and range type "A".
            Post("DocumentTypes/Add", new { code = "ACP1", title = "AC posted", rangeType = "A", initialDetailStatus = "ACS", inputAllowed = true });
            Post("Nominals/Add", new { code = "ACNP1", title = "AC posting" });
            // An existing type open to input can be created; an unknown type cannot.
            Assert.True((bool)Get("Documents/CanCreateDocument/ACP1"));
            Assert.False((bool)Get("Documents/CanCreateDocument/ACP9"));
            Assert.Contains("ACP1", Get("Documents/CreatableDocumentTypes").Select(t => (string)t));
            Assert.Equal("ACS", (string)Get("Documents/InitialStatusForType/ACP1"));
            // Two calls in a row hand out consecutive numbers, so each call uses up a number.
            var next = (int)Get("Documents/NextDocumentNumber/ACP1");
            Assert.Equal(next + 1, (int)Get("Documents/NextDocumentNumber/ACP1"));

            // A balanced two-line document (25 and −25) on ACNP1. It is reused for Add and both
            // Validate calls.
            var document = new
            {
                type = "ACP1", documentDate = "2026-01-15", periodCode = "01", yearCode = "AC26",
                detailLines = new[] { new { nominalCode = "ACNP1", valueInHomeCurrency = 25m }, new { nominalCode = "ACNP1", valueInHomeCurrency = -25m } }
            };
            // Add takes the document wrapped in an object under "document".
            var posted = Post("Documents/Add", new { document });
            var number = (int)posted["number"];
            // The posted number lies beyond both numbers handed out above.
            Assert.True(number > next + 1);
            // Update names the document by type and number; the new user field value is returned.
            Assert.Equal("ACU", (string)Post("Documents/Update", new { document = new { type = "ACP1", number, documentDate = "2026-01-16", periodCode = "01", yearCode = "AC26", userField1 = "ACU" } })["userField1"]);
            // Validate takes the document itself, while ValidateWithOptions wraps it together with
            // options.
            Assert.Equal("Ok", (string)Post("Documents/Validate", document)["outcome"]);
            Assert.Equal("Ok", (string)Post("Documents/ValidateWithOptions", new { document, options = new { directAllocation = true } })["outcome"]);
            Assert.True((bool)Post("Documents/UserCanPostToNominal", new { nominalCode = "ACNP1" }));
            // Leaving out the account makes the nominal-account check a bad request (400).
            Assert.Equal(400, Fails("Documents/UserCanPostToNominalAccount", new { nominalCode = "ACNP1" }).Item1); // no account
            // A document with no lines is refused before posting.
            Assert.Contains("details lines must be provided", Fails("Documents/Add", new { document = new { type = "ACP1", detailLines = new object[0] } }).Item2);

            // Documents are deleted by type and number; a second delete fails.
            Get($"Documents/Delete/ACP1/{number}");
            Assert.Contains("could not be found", Fails($"Documents/Delete/ACP1/{number}").Item2);
        }

        [Fact]
        public void Documents_LinesAreAllocatedWhenTheyNetToZero()
        {
            // Period G1 of year AC26, ending 31 January 2026, written with SQL so the posting
            // below has its period.
            Sql("INSERT INTO M_PERIOD (YEARCODE, PERIOD, TITLE, PERIODEND, ACCESS, COMPANYCODE) VALUES ('AC26', 'G1', 'AC allocations', @p0, 0, 'DEMO')", new DateTime(2026, 1, 31));
            Post("DocumentTypes/Add", new { code = "ACG1", title = "AC allocated", rangeType = "A" });
            Post("Nominals/Add", new { code = "ACNG1", title = "AC allocation" });
            Post("Nominals/Add", new { code = "ACNG2", title = "AC unbalanced" });
            // ACNG1 gets 40 and −40, which net to zero. ACNG2 gets 15 on its own, which nets to
            // 15.
            var lines = new[] { new { nominalCode = "ACNG1", valueInHomeCurrency = 40m }, new { nominalCode = "ACNG1", valueInHomeCurrency = -40m },
                                new { nominalCode = "ACNG2", valueInHomeCurrency = 15m } };
            var posted = Post("Documents/Add", new { document = new { type = "ACG1", documentDate = "2026-01-15", periodCode = "G1", yearCode = "AC26", detailLines = lines } });

            // The two ACNG1 lines net to zero, so they are allocated and the call answers true.
            Assert.True((bool)Post("Documents/Allocation", new { documentSelectionCriteria = "ACG1", nominalCode = "ACNG1" }));
            // Run again, nothing open is left on ACNG1, so the answer is false.
            Assert.False((bool)Post("Documents/Allocation", new { documentSelectionCriteria = "ACG1", nominalCode = "ACNG1" })); // already allocated
            Assert.False((bool)Post("Documents/Allocation", new { documentSelectionCriteria = "ACG1", nominalCode = "ACNG2" })); // does not net to zero
            // An unknown detail id answers false. An empty array is a bad request (400).
            Assert.False((bool)Post("Documents/SimpleAllocation", new[] { -1 }));
            Assert.Equal(400, Fails("Documents/SimpleAllocation", new int[0]).Item1);
            // Allocation needs a nominal; leaving it out is a bad request.
            Assert.Equal(400, Fails("Documents/Allocation", new { documentSelectionCriteria = "ACG1" }).Item1); // no nominal
            Assert.Contains("At least one allocation value", Fails("Documents/AdvancedAllocation", new { allocationValues = new object[0] }).Item2);

            // Allocated in part (10 of 15, the rest to be written off), the line keeps the allocated part; the rest stays open.
            var unbalanced = (int)Get($"Documents/LoadDetailLines/{posted["id"]}").Single(l => (decimal)l["valueInHomeCurrency"] == 15m)["id"];
            // Allocates 10 of the 15. The write-off document type is ACG1.
            Assert.True((bool)Post("Documents/AdvancedAllocation", new { allocationValues = new[] { new { detailId = unbalanced, value = 10m } }, allocationWriteOffDocumentType = "ACG1" }));
            // Ordered by value, ACNG2 now has two lines: 5 and 10.
            var parts = Get($"Documents/LoadDetailLines/{posted["id"]}").Where(l => (string)l["nominalCode"] == "ACNG2").OrderBy(l => (decimal)l["valueInHomeCurrency"]).ToList();
            Assert.Equal(new[] { 5m, 10m }, parts.Select(l => (decimal)l["valueInHomeCurrency"]));
            // The 5 part stays open, with allocation number 0.
            Assert.Equal(0, (int)parts[0]["allocationNumber"]);
            // The 10 part carries a non-zero allocation number.
            Assert.NotEqual(0, (int)parts[1]["allocationNumber"]);
        }

        [Fact]
        public void Documents_MoveBetweenPeriods_OutOfHold_AndRepollEvents()
        {
            // Periods 01 (ending 31 January 2026) and 02 (ending 28 February 2026) of year AC26.
            Sql("INSERT INTO M_PERIOD (YEARCODE, PERIOD, TITLE, PERIODEND, ACCESS, COMPANYCODE) VALUES ('AC26', '01', 'AC Jan', @p0, 0, 'DEMO'), ('AC26', '02', 'AC Feb', @p1, 0, 'DEMO')",
                new DateTime(2026, 1, 31), new DateTime(2026, 2, 28));
            Post("DocumentTypes/Add", new { code = "ACH1", title = "AC moved", rangeType = "A" });
            Post("Nominals/Add", new { code = "ACNH1", title = "AC moved" });
            // One line of 1 posted in period 01, kept by number for the moves.
            var posted = Post("Documents/Add", new { document = new { type = "ACH1", documentDate = "2026-01-15", periodCode = "01", yearCode = "AC26",
                detailLines = new[] { new { nominalCode = "ACNH1", valueInHomeCurrency = 1m } } } });
            var number = (int)posted["number"];

            // Moves the document into period 02, which exists.
            Get($"Documents/MoveDocumentIntoPeriod/ACH1/{number}/AC26/02");
            // Period 03 was never inserted, so the move fails and names AC26.03.
            Assert.Contains("The period AC26.03 does not exist", Fails($"Documents/MoveDocumentIntoPeriod/ACH1/{number}/AC26/03").Item2);
            // Moves it back into whatever period the program treats as current.
            Get($"Documents/MoveDocumentIntoCurrentPeriod/ACH1/{number}");
            // An unknown number (−1) is reported as not existing.
            Assert.Contains("does not exist", Fails("Documents/MoveDocumentIntoCurrentPeriod/ACH1/-1").Item2);
            // A document posted normally is not held, so release from hold fails.
            Assert.Contains("is not held", Fails("Documents/MoveDocumentOutOfHold/" + (int)posted["id"]).Item2);
            // Posted with destination "Hold", this document starts out held.
            var held = Post("Documents/Add", new { document = new { type = "ACH1", documentDate = "2026-01-15", periodCode = "01", yearCode = "AC26",
                detailLines = new[] { new { nominalCode = "ACNH1", valueInHomeCurrency = 2m } } }, options = new { postingDestination = "Hold" } });
            // The first release succeeds; the second fails because the document is no longer held.
            Get("Documents/MoveDocumentOutOfHold/" + (int)held["id"]);
            Assert.Contains("is not held", Fails("Documents/MoveDocumentOutOfHold/" + (int)held["id"]).Item2);
            // Repolling events for an unknown document fails with a message.
            Assert.Contains("Unable to find the specified document", Fails("Documents/RepollDocumentEvents/ACH1/-1").Item2);
        }

        // ---------------------------------------------------------------- authorisation

        [Fact]
        public void Authorisation_ChecksTheRequestAndTheDocument()
        {
            // The request is checked before any document is looked up: accept without a status and
            // reject without a reason both answer 400.
            Assert.Equal(400, Fails("Authorisation/AcceptDocument", new { id = 1 }).Item1); // no order-processing status
            Assert.Equal(400, Fails("Authorisation/RejectDocument", new { id = 1, orderProcessingStatus = "ACS" }).Item1); // no reason
            // With the required fields present, document id −1 is looked up and not found, for
            // accept and reject alike.
            Assert.Contains("Unable to locate document with id: -1", Fails("Authorisation/AcceptDocument", new { id = -1, orderProcessingStatus = "ACS" }).Item2);
            Assert.Contains("Unable to locate document with id: -1",
                Fails("Authorisation/RejectDocument", new { id = -1, orderProcessingStatus = "ACS", reason = new { code = "AC" }, comment = "AC" }).Item2);
        }

        [Fact]
        public void Authorisation_AcceptsTheUsersLinesOfAPostedDocument()
        {
            // A type and a nominal added through the API; the nominal's detail status is "Z".
            Post("DocumentTypes/Add", new { code = "ACA1", title = "AC authorised", rangeType = "A" });
            Post("Nominals/Add", new { code = "ACNA1", title = "AC authorisation", detailStatus = "Z" });
            // One line is for the signed-in admin user and one for ACNOBODY.
            var lines = new[] { new { nominalCode = "ACNA1", valueInHomeCurrency = 5m, authorisationUserId = "SUPADMIN" },
                                new { nominalCode = "ACNA1", valueInHomeCurrency = -5m, authorisationUserId = "ACNOBODY" } };
            // Posted with period 01 and year AC26; the returned id is used to accept the document.
            var id = (int)Post("Documents/Add", new { document = new { type = "ACA1", documentDate = "2026-01-15", periodCode = "01", yearCode = "AC26", detailLines = lines } })["id"];

            // Accepts as the admin user, with ACS as the order-processing status.
            var accepted = Post("Authorisation/AcceptDocument", new { id, orderProcessingStatus = "ACS" });
            Assert.Equal(id, (int)accepted["id"]);
            // Only the admin user's line is marked *AUTHORISED*; the other keeps its user, in line
            // order.
            Assert.Equal(new[] { "*AUTHORISED*", "ACNOBODY" }, accepted["details"].Select(d => (string)d["authorisationUserId"]));
            // Each line takes the status of its nominal.
            Assert.All(Get($"Documents/LoadDetailLines/{id}"), l => Assert.Equal("Z", (string)l["status"]));
        }

        // ---------------------------------------------------------------- tax codes

        [Fact]
        public void TaxCodes_AreTheKeysOfTheTaxKeylist_InEachVariant()
        {
            // Two keys of keylist ACTAX: ACS with value 20 and ACZ with value 0.
            Sql("INSERT INTO D_KEYLISTKEY (KEYLIST, KEYLISTKEY, TITLE, KEYLISTVALUE, FOLDER) VALUES ('ACTAX', 'ACS', 'AC standard', 20, 0), ('ACTAX', 'ACZ', 'AC zero', 0, 0)");
            // These parameters point the tax lookups at ACTAX and make ACS the default. They are
            // global settings, so Purchasing and Sales read the same keys below.
            _program.Call(HttpMethod.Post, "API/Parameters/SetString", new { key = "TaxCodeKeylist", value = "ACTAX" }, _token);
            _program.Call(HttpMethod.Post, "API/Parameters/SetString", new { key = "DefaultTaxCode", value = "ACS" }, _token);

            Assert.Equal(new[] { "ACS", "ACZ" }, Codes(Get("Taxes/Codes")));
            // A code's rate is its keylist value, 20 for ACS.
            Assert.Equal(20m, (decimal)Get("Taxes/Codes").Single(c => (string)c["code"] == "ACS")["rate"]);
            Assert.Equal("ACS", (string)Get("Taxes/DefaultCode"));
            Assert.Equal("AC zero", (string)Get("Taxes/Name/ACZ"));
            Assert.Equal(20m, (decimal)Get("Taxes/Rate/ACS"));
            // The Purchasing and Sales routes return the same codes and names as Accounting.
            Assert.Equal(new[] { "ACS", "ACZ" }, Codes(_program.Call(HttpMethod.Get, "API/Purchasing/Taxes/Codes", null, _token)));
            Assert.Equal("AC standard", (string)_program.Call(HttpMethod.Get, "API/Sales/Taxes/Name/ACS", null, _token));
            // An unknown code gives an empty name instead of an error.
            Assert.Equal("", (string)Get("Taxes/Name/ACX"));
        }

        // ---------------------------------------------------------------- attachments

        [Fact]
        public void Attachments_AreUploadedCountedLoadedDownloadedAndDeleted()
        {
            // A temporary directory that can serve as the upload directory.
            var directory = Path.Combine(Path.GetTempPath(), "braremex-ac-attachments");
            Directory.CreateDirectory(directory);
            // Reads the global module setting to see whether an upload directory is already
            // configured.
            var setting = _program.Call(HttpMethod.Post, "API/ModuleSettings/LoadSetting", new { moduleName = "Braremex", settingName = "Global" }, _token);
            // The directory is set only when the setting is not an object or the configured path
            // does not exist. A missing path becomes "", which Directory.Exists reports as false,
            // so a usable configured directory is left alone.
            if (setting.Type != JTokenType.Object || !Directory.Exists((string)setting["general"]?["attachmentUploadDirectory"] ?? ""))
                _program.Call(HttpMethod.Post, "API/ModuleSettings/SaveSetting", new { moduleName = "Braremex", settingName = "Global", value = new { general = new { attachmentUploadDirectory = directory } } }, _token);

            // No parent is looked up, so a number no real record has keeps the counts apart; names of this run keep the files apart.
            var parent = -4711;
            // Eight hex characters of a new Guid make this run's file names unlike any earlier
            // run's.
            var name = "ac" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // All five uploads share one parent number. Each is tagged with the area's attachment
            // type, so counts stay per area.
            var nominalAttachment = Upload("Nominals", name + "-nominal.pdf", parent, "Nominal");
            Upload("Nominals", name + "-nominal2.pdf", parent, "Nominal");
            var accountAttachment = Upload("Accounts", name + "-account.pdf", parent, "Account");
            Upload("Budgets", name + "-budget.pdf", parent, "Budget");
            var documentAttachment = Upload("Documents", name + "-document.pdf", parent, "AccountingDocument");

            // Two nominal attachments, and one each for accounts and budgets.
            Assert.Equal(2, (int)Get($"Nominals/Attachments/Count/{parent}"));
            Assert.Equal(1, (int)Get($"Accounts/Attachments/Count/{parent}"));
            Assert.Equal(1, (int)Get($"Budgets/Attachments/Count/{parent}"));
            // filePath holds the uploaded file name, so both nominal names come back sorted.
            Assert.Equal(new[] { name + "-nominal.pdf", name + "-nominal2.pdf" }, Codes(Get($"Nominals/Attachments/Load/{parent}"), "filePath"));
            Assert.Equal(name + "-account.pdf", (string)Get($"Accounts/Attachments/Load/{parent}").Single()["filePath"]);

            // Downloaded with Send, since the body is the file and not JSON.
            var download = _program.Send(HttpMethod.Get, $"API/Accounting/Accounts/Attachments/Download/{accountAttachment}", token: _token);
            Assert.Equal("attachment", download.Content.Headers.ContentDisposition.DispositionType);
            // The body is exactly the text Upload sent for that file.
            Assert.Equal("AC file " + name + "-account.pdf", download.Content.ReadAsStringAsync().Result);

            // Deleting one nominal attachment and the document attachment leaves counts of 1 and
            // 0.
            Get($"Nominals/Attachments/Delete/{nominalAttachment}");
            Get($"Documents/Attachments/Delete/{documentAttachment}");
            Assert.Equal(1, (int)Get($"Nominals/Attachments/Count/{parent}"));
            Assert.Equal(0, (int)Get($"Documents/Attachments/Count/{parent}"));
            // An account's attachment cannot be deleted through the Budgets route.
            Assert.Contains("Unable to locate attachment", Fails($"Budgets/Attachments/Delete/{accountAttachment}").Item2); // not a budget's
            // An .exe name is refused when the upload is requested, before any file is sent.
            Assert.Contains("Prohibited file extension", Fails("Nominals/Attachments/RequestUpload", new { moduleName = "Accounting", fileName = "ac.exe" }).Item2);
        }

        /// <summary>Requests an upload for the parent and sends the file in one chunk; the attachment's id.</summary>
        private int Upload(string area, string fileName, int parentId, string type)
        {
            // The upload key comes back as a plain JSON string.
            var key = (string)Post(area + "/Attachments/RequestUpload", new { moduleName = "Accounting", fileName, parentId, attachmentType = type, description = "AC" });
            // The file content is "AC file " plus the name, which the download check compares
            // against.
            var bytes = System.Text.Encoding.UTF8.GetBytes("AC file " + fileName);
            // A separate client with cookies turned off, so the session goes only in the header
            // set below.
            using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(_program.Address) })
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StringContent(key), "key");
                // The chunk size is 1048576 bytes, far above the few bytes sent. Chunk 0 is
                // therefore the whole file, and the current chunk size and total size are both its
                // length.
                content.Add(new StringContent("1048576"), "_chunkSize");
                content.Add(new StringContent(bytes.Length.ToString()), "_currentChunkSize");
                content.Add(new StringContent("0"), "_chunkNumber");
                content.Add(new StringContent(bytes.Length.ToString()), "_totalSize");
                content.Add(new ByteArrayContent(bytes), "file", fileName);
                var request = new HttpRequestMessage(HttpMethod.Post, "API/Upload/Attachment") { Content = content };
                // The consumer key header, set the same way for every API request the program
                // fixture sends.
                request.Headers.Add("ConsumerKey", StartedProgram.ConsumerKey);
                // The session token travels as a cookie, in place of the call helpers' token
                // parameter.
                request.Headers.Add("Cookie", "MELRETIXSession=" + _token);
                var response = client.SendAsync(request).Result;
                var text = response.Content.ReadAsStringAsync().Result;
                // On any status but 200 the response text becomes the failure message.
                Assert.True(response.StatusCode == HttpStatusCode.OK, text);
                // The upload answers with JSON whose id is the new attachment's id.
                return (int)JToken.Parse(text)["id"];
            }
        }
    }
}
