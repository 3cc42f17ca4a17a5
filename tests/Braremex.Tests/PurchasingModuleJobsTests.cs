/*
 * Drives the purchasing plug-in's routes through the started program as SUPADMIN, against rows
 * that Seed writes straight into the company database DEMO plus a few it adds through the host's
 * API. Every test gets a new instance that logs in again, while the seed goes to Once under the
 * class name, so all tests share its rows. Answers are read as parsed JSON, and failures are
 * checked through Error. Tests that change shared rows or settings put them back in a finally
 * block, so the other tests still see the seeded state.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>The purchasing plug-in module through the started program, as SUPADMIN.</summary>
    [Collection("program")]
    public class PurchasingModuleJobsTests
    {
        /// <summary>
        /// Route prefix of the module. Get, Post and Error prepend it, while calls to host routes
        /// spell out their full path.
        /// </summary>
        private const string P = "API/purchasing/";
        private readonly StartedProgram _program;
        private readonly string _token;

        /// <summary>
        /// xUnit makes a new instance for each test, so the login runs every time. The seed is
        /// handed to Once keyed by this class name, because many of its INSERTs, such as the
        /// M_USERFIELDS and M_KEYLIST rows, carry no guard against an earlier run.
        /// </summary>
        public PurchasingModuleJobsTests(StartedProgram program)
        {
            _program = program;
            _token = program.Login("SUPADMIN", "Supadmin1");
            program.Once(nameof(PurchasingModuleJobsTests), Seed);
        }

        /// <summary>
        /// Both return the parsed JSON answer of a module route called with the SUPADMIN token.
        /// </summary>
        private JToken Get(string path) => _program.Call(HttpMethod.Get, P + path, token: _token);
        private JToken Post(string path, object body) => _program.Call(HttpMethod.Post, P + path, body, _token);

        /// <summary>
        /// Module failures are expected as status 500 with the message in the body. The body text
        /// is returned so the caller can look for the message with Assert.Contains.
        /// </summary>
        private string Error(HttpMethod method, string path, object body = null)
        {
            var response = _program.Send(method, P + path, body, _token);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private int Id(string sql, params object[] parameters) => _program.Scalar("DEMO", sql, parameters);

        /// <summary>
        /// Row ids are assigned by the database, so documents are found by type and number and
        /// lines by the reference numbers the seed fixes.
        /// </summary>
        private int DocumentId(string type, int number) => Id("SELECT Id FROM MP_DOCUMENT WHERE DOCTYPE = @p0 AND DOCNUM = @p1", type, number);
        private int LineId(int referenceNumber) => Id("SELECT Id FROM DP_DETAILS WHERE REFNO = @p0", referenceNumber);

        /// <summary>
        /// Document settings the validator accepts. Each parameter lets a test swap in one value: 3
        /// or 5 decimal places, an http rather than https reporting URL, or an invoice document
        /// type other than the seeded PLPI.
        /// </summary>
        private static object Settings(int decimalPlaces = 2, string reportingUrl = "https://reports.example/pl", string invoiceDocument = "PLPI") => new
        {
            general = new { taxCodesKeylist = new { code = "PLTAX" }, defaultTaxRate = new { code = "PLS" }, discountMode = 0, decimalPlaces, reportingUrl },
            requisition = new { }, order = new { }, whiteLabels = new { },
            goodsReceived = new { document = new { userField1 = new { isEnabled = true, title = "PL ref", validation = new { type = "Text" } } } },
            invoice = new { invoiceDocument = new { code = invoiceDocument }, document = UserFields, details = UserFields },
            authorisation = new { acceptedStatus = new { req = "A", pord = "A" } }
        };

        /// <summary>
        /// One user field layout, used by both the invoice's document and its details. Field 1 is
        /// enabled with a text rule and carried forward, and fields 2 and 3 are off.
        /// </summary>
        private static readonly object UserFields = new
        {
            userField1 = new { isEnabled = true, title = "PL project", validation = new { type = "Text" }, carryForward = true },
            userField2 = new { isEnabled = false }, userField3 = new { isEnabled = false }
        };

        /// <summary>Year and period codes of the month <paramref name="months"/> from now (periods are months here).</summary>
        private static (string Year, string Period, string End) Month(int months)
        {
            // Starting from the first of the current month means AddMonths never clips a month
            // end. For months = -1 it takes the first of last month, and End is the first of the
            // month after it less one day, which is last month's last day.
            var first = new System.DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1).AddMonths(months);
            return (first.ToString("yyyy"), first.ToString("MM"), first.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"));
        }

        /// <summary>The input the jobs read, in the company database DEMO.</summary>
        private void Seed()
        {
            // Local helper for plain statements in DEMO. The seed mixes these with host API calls
            // where the host must create the record itself.
            void Sql(string sql, params object[] parameters) => _program.Sql("DEMO", sql, parameters);

            // The reason userfield is shared with the host's rejections (titles compare without case): made once, given the key list.
            Sql("INSERT INTO M_USERFIELDS (TITLE, DATA_TYPE) SELECT 'DAF_Reason', 0 WHERE NOT EXISTS (SELECT 1 FROM M_USERFIELDS WHERE TITLE = 'DAF_Reason')");
            Sql("UPDATE M_USERFIELDS SET KEYLIST = 'PLREASON' WHERE TITLE = 'DAF_REASON'");
            // The analysis fields that the nominal's set refers to. Their titles carry the DAF_
            // prefix, which the analysis-field route is expected to drop, returning PLPROJ and
            // PLAREA.
            Sql("INSERT INTO M_USERFIELDS (TITLE, DATA_TYPE) VALUES ('DAF_PLPROJ', 1), ('DAF_PLAREA', 1)");
            Sql("INSERT INTO M_KEYLIST (KEYLIST, TITLE, HIERARCHICAL) VALUES ('PLREASON', 'PL reasons', 0)");
            // PLR3 sits in another key list, so only PLR1 and PLR2 are expected as rejection
            // reasons.
            Sql("INSERT INTO D_KEYLISTKEY (KEYLIST, KEYLISTKEY, TITLE, FOLDER) VALUES ('PLREASON', 'PLR1', 'Too dear', 0), ('PLREASON', 'PLR2', 'Not needed', 0), ('PLOTHER', 'PLR3', 'Other list', 0)");
            // Nominal PLNOM with an analysis set: PLPROJ (mandatory) and PLAREA.
            Sql("INSERT INTO D_USERFIELD_SETS (SET_ID, USERFIELD_ID, MANDATORY, VISIBILITY) SELECT 8801, Id, CASE TITLE WHEN 'DAF_PLPROJ' THEN 1 ELSE 0 END, 0 FROM M_USERFIELDS WHERE TITLE IN ('DAF_PLPROJ', 'DAF_PLAREA')");
            // The set 8801, written just before, links PLNOM to both fields, with PLPROJ marked
            // mandatory and PLAREA not.
            Sql("INSERT INTO M_NOMINAL (NOMINAL, TITLE, ACCESS, INPUTALLOWED, TYPE, ALLOCATION, DETAILSTATUS, EXTERNALALLOC, SHOWUSERVALUE, USE_BALANCE_CHECK, MINIMUM_BALANCE, MAXIMUM_BALANCE, COMPANYCODE, USERFIELD_SET_ID) " +
                "VALUES ('PLNOM', 'PL nominal', 0, 'Y', 'P', 0, 'O', 'N', 'N', 0, 0, 0, 'DEMO', 8801)");
            // The order below takes this comment's id with MAX, so an identical text already in
            // the table still yields a single value.
            Sql("INSERT INTO M_COMMENTS (COMMTEXT) VALUES ('PL order comment')");
            Sql("INSERT INTO MS_LOCATION (LOCATION, TITLE, COMPANYCODE) VALUES ('PLDEL', 'PL delivery', 'DEMO')");

            // Order PORD 8001 (two lines) and invoice INV 8002 (one line), linked 88002 -> 88011 -> accounting line 98102.
            Sql("INSERT INTO MP_DOCUMENT (DOCNUM, DOCTYPE, ACCOUNT, AMOUNT, DOCDATE, PERIOD, YEARCODE, INPUTDATE, INPUTTIME, POPSTATUS, REQUIREDDATE, UPCOUNT, LOCATION, SOURCEREF, USERID, USERFIELD1, COMMID, AUTHSTATUS, COMPANYCODE) " +
                "VALUES (8001, 'PORD', 'PLSUP', 30, '2026-12-01', '12', '2026', '2026-12-01', '2026-12-01', 'O', '2026-12-20', 0, 'PLDEL', 'PL-REF-1', 'SUPADMIN', 'PL-UF1', (SELECT MAX(COMMID) FROM M_COMMENTS WHERE COMMTEXT = 'PL order comment'), 'N', 'DEMO'), " +
                "(8002, 'INV', 'PLSUP', 60, '2026-12-02', '12', '2026', '2026-12-02', '2026-12-02', 'O', NULL, 0, NULL, 'PL-REF-2', 'SUPADMIN', NULL, 0, 'N', 'DEMO')");
            // One statement serves all three lines. Its parameters are document id, type, number,
            // reference, quantity and total cost. The first order line has quantity 2 and no
            // onward link, while the second has quantity 4 linked onward in full; the draft and
            // forwarded-status tests depend on that difference.
            var line = "INSERT INTO DP_DETAILS (DOC_ID, DOCTYPE, DOCNUM, REFNO, PNOMINAL, PACCOUNT, DESCRIPTION, QUANTITY, DETAILSTATUS, TOTALCOST, TAXTYPE, INPUTDATE, INPUTTIME, UPCOUNT, USERID, COMMID, YEARCODE, PERIOD, COMPANYCODE) " +
                       "VALUES (@p0, @p1, @p2, @p3, 'PLNOM', 'PLA', 'PL line', @p4, 'O', @p5, 'S', '2026-12-01', '2026-12-01', 0, 'SUPADMIN', 0, '2026', '12', 'DEMO')";
            Sql(line, DocumentId("PORD", 8001), "PORD", 8001, 88001, 2, 10);
            Sql(line, DocumentId("PORD", 8001), "PORD", 8001, 88002, 4, 20);
            Sql(line, DocumentId("INV", 8002), "INV", 8002, 88011, 4, 60);
            Sql("INSERT INTO DP_DETAILREF (REFNOFROM, REFNOTO, LINKQTY) VALUES (88002, 88011, 4), (88011, 98102, 4)");
            Sql("INSERT INTO DP_DETAIL_USERFIELDS (DETAIL_ID, USERFIELD_ID, USERFIELD_VALUE) SELECT @p0, Id, 'P-42' FROM M_USERFIELDS WHERE TITLE = 'DAF_PLPROJ'", LineId(88001));
            // Two attachments with object type 5 on the invoice's row. The attachment test counts
            // copies of them with object type 4 on the accounting document.
            Sql("INSERT INTO D_ATTACHMENTS (OBJ_TYPE, ROW_ID, FILE_PATH, DESCRIPTION) VALUES (5, @p0, '/tmp/pl-1.pdf', 'PL attachment 1'), (5, @p0, '/tmp/pl-2.pdf', 'PL attachment 2')", DocumentId("INV", 8002));

            // The accounting document PLPI 8101 behind the invoice: control, net, tax (on the parameter nominal PLVAT), net.
            Sql("INSERT INTO M_DOCTYPE (DOCTYPE, ACCESS, CALCDISCOUNTS, DETAILSTATUS, DOCCOUNT, INPUTALLOWED, RANGETYPE, REGISTER, REVERSAL, REVERSALN, SHOWTURNOVER, TITLE, AUTOPRINTUDI, CHECK_MINIMUM_BALANCE, CHECK_MAXIMUM_BALANCE, COMMID) " +
                "VALUES ('PLPI', 0, 'N', 'O', 0, 'Y', 'C', 0, 'N', 0, 'N', 'PL purchase invoice', 0, 0, 0, 0)");
            // The PLPI header must exist before its lines, whose DOC_ID is looked up from it
            // further down.
            Sql("INSERT INTO M_DOCUMENT (DOCNUM, DOCTYPE, DOCDATE, PERIOD, YEARCODE, INPUTDATE, INPUTTIME, USERID, COMMID, AUTHSTATUS, COMPANYCODE) VALUES (8101, 'PLPI', '2026-12-02', '12', '2026', '2026-12-02', '2026-12-02', 'SUPADMIN', 0, 'N', 'DEMO')");
            // The ledger and the supplier account go through the host API rather than SQL. The
            // account's address name is what the accounting display shows as the control account.
            _program.Call(HttpMethod.Post, "API/Accounting/Ledgers/Add", new { code = "PLL", title = "PL suppliers", type = "P" }, _token);
            _program.Call(HttpMethod.Post, "API/Accounting/Accounts/Add", new { ledgerCode = "PLL", code = "PLSUP", title = "PL supplier", addressName = "PL supplier" }, _token);
            // Parameter accounts keep their values in user fields. VATINPUTREG names the tax
            // nominal PLVAT and wfselfappr holds No. The second row is written in lower case, and
            // the quick authorisation test renames its account to take the setting away.
            Sql("INSERT INTO M_USERFIELDS (TITLE, DATA_TYPE) VALUES ('Parameter Nominal', 1), ('Parameter Text', 1)");
            Sql("INSERT INTO M_ACCOUNT (LEDGER, ACCOUNT, LEDGER_ID, TITLE, ALLOCATION, ACCESS, COMMID) VALUES ('PARAMETERS', 'VATINPUTREG', 0, 'VAT input', 0, 0, 0), ('parameters', 'wfselfappr', 0, 'Self approval', 0, 0, 0)");
            Sql("INSERT INTO D_ACCOUNTUSERFIELDS (ACCOUNT_ID, USERFIELD_ID, ID, USERFIELD_VALUE) SELECT a.ID, f.Id, a.ID, CASE f.TITLE WHEN 'Parameter Nominal' THEN 'PLVAT' ELSE 'No' END FROM M_ACCOUNT a " +
                "JOIN M_USERFIELDS f ON (a.ACCOUNT = 'VATINPUTREG' AND f.TITLE = 'Parameter Nominal') OR (a.ACCOUNT = 'wfselfappr' AND f.TITLE = 'Parameter Text')");
            // Worked totals: net 60 + 40 = 100 and tax 20, balanced by the control line of -120 on
            // the supplier. So the display test expects 100, 20 and 120, with only the two net
            // lines as detail lines.
            Sql("INSERT INTO D_DETAILS (DOC_ID, DOCTYPE, DOCNUM, DOCDATE, REFNO, NOMINAL, LEDGER, ACCOUNT, DESCRIPTION, DETAILSTATUS, ACCCURRENCY, DOCCURRENCY, VALUE, NOMCURRENCY, USERVALUE, ALLOCATION, DISCOUNT, INPUTDATE, INPUTTIME, COMMID, TRANSACTIONTYPE, YEARCODE, PERIOD, COMPANYCODE) " +
                "SELECT @p0, 'PLPI', 8101, '2026-12-02', r, n, l, a, d, s, 0, 0, v, 0, 0, 0, 0, '2026-12-02', '2026-12-02', 0, 0, '2026', '12', 'DEMO' FROM (" +
                "SELECT 98101 AS r, 'PLCRED' AS n, 'PLL' AS l, 'PLSUP' AS a, 'PL-INV-REF' AS d, 'P' AS s, -120 AS v UNION ALL SELECT 98102, 'PLNOM', NULL, NULL, 'net 1', 'O', 60 " +
                "UNION ALL SELECT 98103, 'PLVAT', NULL, NULL, 'tax', 'O', 20 UNION ALL SELECT 98104, 'PLNOM', NULL, NULL, 'net 2', 'O', 40) t",
                Id("SELECT Id FROM M_DOCUMENT WHERE DOCTYPE = 'PLPI' AND DOCNUM = 8101"));

            // What group ADMIN may do with the types PLRQ, PLPO and INV, with the budget checks of their statuses.
            Sql("INSERT INTO MP_DOCUSER (SQSUSERGROUP, DOCTYPE, ALLOWCREATE, INITIALSTATUS) VALUES ('ADMIN', 'PLRQ', 'Y', 'O'), ('ADMIN', 'PLPO', 'N', 'O')");
            // Guarded with NOT EXISTS, like the INV status row below, so an existing ADMIN row for
            // INV in DEMO is left as it is rather than doubled.
            Sql("INSERT INTO MP_DOCUSER (SQSUSERGROUP, DOCTYPE, ALLOWCREATE, INITIALSTATUS) SELECT 'ADMIN', 'INV', 'Y', 'O' WHERE NOT EXISTS (SELECT 1 FROM MP_DOCUSER WHERE SQSUSERGROUP = 'ADMIN' AND DOCTYPE = 'INV')");
            // PLRQ status O has budget role E and status C has C; these are the statuses the
            // budget check is run with. PLPO's rows have role N, and its status X has VIEWDOC N.
            Sql("INSERT INTO DP_DOCUSERSTATUS (SQSUSERGROUP, DOCTYPE, POPSTATUS, VIEWDOC, ALLOCATE, BUDGET, YTD_BUDGET, AMOUNT, THRESHOLD) VALUES " +
                "('ADMIN', 'PLRQ', 'O', 'A', 'Y', 'E', 'N', 0, 0), ('ADMIN', 'PLRQ', 'C', 'V', 'N', 'C', 'N', 0, 0), ('ADMIN', 'PLPO', 'O', 'V', 'N', 'N', 'N', 0, 0), ('ADMIN', 'PLPO', 'X', 'N', 'N', 'N', 'N', 0, 0)");
            Sql("INSERT INTO DP_DOCUSERSTATUS (SQSUSERGROUP, DOCTYPE, POPSTATUS, VIEWDOC, ALLOCATE, BUDGET, YTD_BUDGET, AMOUNT, THRESHOLD) SELECT 'ADMIN', 'INV', 'O', 'A', 'Y', 'N', 'N', 0, 0 " +
                "WHERE NOT EXISTS (SELECT 1 FROM DP_DOCUSERSTATUS WHERE SQSUSERGROUP = 'ADMIN' AND DOCTYPE = 'INV' AND POPSTATUS = 'O')");
            // PLNOM/PLA has 100 for the seeded period and PLNOM2 with an empty account has 500.
            // These are the two budget lines the review reports.
            Sql("INSERT INTO D_BUDGET (BUDGETCODE, COMPANYCODE, NOMINAL, ACCOUNT, YEARCODE, PERIOD, AMOUNT) VALUES ('PLBUD', 'DEMO', 'PLNOM', 'PLA', '2026', '12', 100), ('PLBUD', 'DEMO', 'PLNOM2', '', '2026', '12', 500)");
            // A budget of 50 for the cost centre PLCC1 (an account-from-ledger analysis field) within PLNOM / PLA.
            Sql("INSERT INTO M_USERFIELDS (TITLE, DATA_TYPE) VALUES ('DAF_PLCC', 7)");
            // The cost-centre budget is keyed by the field's id and value, so only a line whose
            // analysis value is PLCC1 counts against its 50.
            Sql("INSERT INTO D_BUDGET (BUDGETCODE, COMPANYCODE, NOMINAL, ACCOUNT, YEARCODE, PERIOD, USERFIELD_ID, USERFIELD_VALUE, AMOUNT) SELECT 'PLBUD', 'DEMO', 'PLNOM', 'PLA', '2026', '12', Id, 'PLCC1', 50 FROM M_USERFIELDS WHERE TITLE = 'DAF_PLCC'");

            // Last, this and next month as periods; the supplier PLSUP (creditors PLCRED) with its tax nominal PLVAT; the order PLPO 8003 to copy,
            // whose type the legacy engine is given through the host.
            for (var m = -1; m <= 1; m++)
                Sql("INSERT INTO M_PERIOD (YEARCODE, PERIOD, TITLE, PERIODEND, ACCESS, COMPANYCODE) SELECT @p0, @p1, 'PL period', @p2, 0, 'DEMO' " +
                    "WHERE NOT EXISTS (SELECT 1 FROM M_PERIOD WHERE YEARCODE = @p0 AND PERIOD = @p1)", Month(m).Year, Month(m).Period, Month(m).End);
            // PLVAT must exist before the supplier location, which stores its id. PLCRED is tied
            // to ledger PLL, so the posted control line on it finds the PLSUP account there.
            _program.Call(HttpMethod.Post, "API/Accounting/Nominals/Add", new { code = "PLVAT", title = "PL tax" }, _token);
            _program.Call(HttpMethod.Post, "API/Accounting/Nominals/Add", new { code = "PLCRED", title = "PL creditors", ledgerCode = "PLL" }, _token);
            // The supplier location gives the creditors nominal, the account and the tax nominal's
            // id.
            Sql("INSERT INTO MP_LOCATION (LOCATION, TITLE, NOMINAL, ACCOUNT, COMPANYCODE, VAT_NOMINAL_ID) VALUES ('PLSUP', 'PL supplier', 'PLCRED', 'PLSUP', 'DEMO', @p0)",
                Id("SELECT Id FROM M_NOMINAL WHERE NOMINAL = 'PLVAT'"));
            // An older, already authorised order. Its user DEMO and authoriser *AUTH are the
            // values the copy test expects to be replaced by the caller and an empty authoriser.
            Sql("INSERT INTO MP_DOCUMENT (DOCNUM, DOCTYPE, ACCOUNT, DOCDATE, PERIOD, YEARCODE, INPUTDATE, INPUTTIME, UPCOUNT, SOURCEREF, USERID, COMMID, AUTHUSER, AUTHSTATUS, COMPANYCODE) " +
                "VALUES (8003, 'PLPO', 'PLSUP', '2026-11-02', '11', '2026', '2026-11-02', '2026-11-02', 0, 'PL-OLD', 'DEMO', 0, '*AUTH', 'A', 'DEMO')");
            Sql("INSERT INTO DP_DETAILS (DOC_ID, DOCTYPE, DOCNUM, REFNO, PNOMINAL, PACCOUNT, DESCRIPTION, QUANTITY, TOTALCOST, TAXTYPE, INPUTDATE, INPUTTIME, UPCOUNT, USERID, AUTHUSER, COMMID, YEARCODE, PERIOD, COMPANYCODE) " +
                "SELECT @p0, 'PLPO', 8003, r, 'PLNOM', 'PLA', 'PL copy line', 1, v, 'S', '2026-11-02', '2026-11-02', 0, 'DEMO', '*AUTH', 0, '2026', '11', 'DEMO' FROM (SELECT 88021 AS r, 5 AS v UNION ALL SELECT 88022, 7) t",
                DocumentId("PLPO", 8003));
            _program.Call(HttpMethod.Post, "API/Purchasing/DocumentTypes/Add", new { code = "PLPO", title = "PL order" }, _token);
            // Unlike PLPO, these types are added with Send and their answers are left unread, so
            // an add the host refuses does not stop the seed.
            foreach (var type in new[] { "PORD", "PLRQ", "INV" })
                _program.Send(HttpMethod.Post, "API/Purchasing/DocumentTypes/Add", new { code = type, title = "PL " + type }, _token);

            // Saved last, once the PLPI type it names as invoice document exists.
            Post("Settings/SaveDocumentSettings", Settings());
        }

        [Fact]
        public void ModuleList_FollowsTheLicencesAndModuleRoutesAreLicenceChecked()
        {
            // The DEMO user is expected to lack the purchasing licence. The module is left out of
            // its list, and a module route answers it with 401 and the licence message, while
            // SUPADMIN gets 200.
            var demo = _program.Login("DEMO", "Demo1");
            Assert.DoesNotContain(_program.Call(HttpMethod.Get, "API/PluginModules/GetAll", token: demo), m => (string)m["urlPrefix"] == "purchasing");
            var module = _program.Call(HttpMethod.Get, "API/PluginModules/GetAll", token: _token).Single(m => (string)m["urlPrefix"] == "purchasing");
            Assert.Equal("Braremex.Module.Purchasing", (string)module["angularModuleName"]);

            var refused = _program.Send(HttpMethod.Get, P + "RejectionKeyListKeys/LoadAll", token: demo);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Contains("does not have a licence for the module 'Braremex.Module.Purchasing'", refused.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.OK, _program.Send(HttpMethod.Get, P + "RejectionKeyListKeys/LoadAll", token: _token).StatusCode);
        }

        [Fact]
        public void RejectionReasons_AreTheKeysOfTheReasonUserfieldsKeyList()
        {
            // Sorted before comparing, since no order is asserted. PLR3 is missing because it
            // belongs to PLOTHER, not to the reason field's list.
            Assert.Equal(new[] { "PLR1", "PLR2" }, Get("RejectionKeyListKeys/LoadAll").Select(k => (string)k["code"]).OrderBy(c => c));

            // Taking the key list off the reason field makes the route fail with a 500. The
            // finally block puts it back so later tests still see the reasons.
            _program.Sql("DEMO", "UPDATE M_USERFIELDS SET KEYLIST = NULL WHERE TITLE = 'DAF_REASON'");
            try
            {
                Assert.Contains("does not have a Key List Code", Error(HttpMethod.Get, "RejectionKeyListKeys/LoadAll"));
            }
            finally
            {
                _program.Sql("DEMO", "UPDATE M_USERFIELDS SET KEYLIST = 'PLREASON' WHERE TITLE = 'DAF_REASON'");
            }
        }

        [Fact]
        public void Drafts_AreKeptPerTypeUntilLoadedAndDropProgressedLines()
        {
            // Line 88002 is fully progressed (4 of 4 linked on), so loading the draft drops it.
            Post("Drafts/Save", new { type = "REQ", sourceReference = "PL-DRAFT", detailLines = new object[] { new { id = 0, description = "new" }, new { id = LineId(88002) } } });
            // A draft of a second type, to show drafts are kept per type and only the REQ one is
            // consumed below.
            Post("Drafts/Save", new { type = "PORD", sourceReference = "PL-DRAFT-PORD", detailLines = new object[0] });

            // Loading gives back the REQ draft with the progressed line dropped and linesRemoved
            // set. Loading again gives null, so a draft is handed out once.
            var draft = Get("Drafts/Load/REQ");
            Assert.Equal("PL-DRAFT", (string)draft["sourceReference"]);
            Assert.Equal("new", (string)draft["detailLines"].Single()["description"]);
            Assert.True((bool)draft["linesRemoved"]);
            Assert.Equal(JTokenType.Null, Get("Drafts/Load/REQ").Type);

            // Delete removes the PORD draft, and an unknown type such as PLX is refused.
            Get("Drafts/Delete/PORD");
            Assert.Equal(JTokenType.Null, Get("Drafts/Load/PORD").Type);
            Assert.Contains("Document type provided is invalid", Error(HttpMethod.Get, "Drafts/Load/PLX"));
        }

        [Fact]
        public void Settings_AreSavedOnlyWhenTheirValidatorPasses()
        {
            // Saved with 3 places and read back through the host's module settings route. Then 5
            // places, an http URL, and an object with only a general section are each refused.
            Post("Settings/SaveDocumentSettings", Settings(decimalPlaces: 3));
            var saved = _program.Call(HttpMethod.Post, "API/ModuleSettings/LoadSetting", new { moduleName = "purchasing", settingName = "PurchasingSettings" }, _token);
            Assert.Equal(3, (int)saved["general"]["decimalPlaces"]);
            Assert.Contains("Settings are invalid", Error(HttpMethod.Post, "Settings/SaveDocumentSettings", Settings(decimalPlaces: 5)));
            Assert.Contains("Settings are invalid", Error(HttpMethod.Post, "Settings/SaveDocumentSettings", Settings(reportingUrl: "http://reports.example/pl")));
            Assert.Contains("Settings are invalid", Error(HttpMethod.Post, "Settings/SaveDocumentSettings", new { general = new { decimalPlaces = 2 } }));
            // Restores the defaults so other tests see the seeded settings.
            Post("Settings/SaveDocumentSettings", Settings());

            // The default cost-centre account must belong to the default ledger, so PLX in place
            // of PLL is refused, and the saved afterDocPost stays.
            Post("Settings/SaveUserSettings", new { afterDocPost = "PLNEW", defaultCostCentreLedger = new { code = "PLL" }, defaultCostCentreAccount = new { ledgerCode = "PLL", code = "PLA" } });
            Assert.Contains("User settings are invalid", Error(HttpMethod.Post, "Settings/SaveUserSettings",
                new { afterDocPost = "PLNEW", defaultCostCentreLedger = new { code = "PLL" }, defaultCostCentreAccount = new { ledgerCode = "PLX", code = "PLA" } }));
            var user = _program.Call(HttpMethod.Post, "API/ModuleSettings/LoadSettingForCurrentUser", new { moduleName = "purchasing", settingName = "userSettings" }, _token);
            Assert.Equal("PLNEW", (string)user["afterDocPost"]);

            // A search entry with an empty title and an authorisation entry without criteria are
            // each refused. The two search favourites saved first are still read back afterwards.
            Post("Settings/SaveFavourites", new { search = new[] { new { title = "PL one", criteria = new { } }, new { title = "PL two", criteria = new { } } }, authorisation = new[] { new { title = "PL auth", criteria = new { } } } });
            Assert.Contains("Search favourites are invalid", Error(HttpMethod.Post, "Settings/SaveFavourites", new { search = new[] { new { title = "PL one", criteria = new { } }, new { title = "", criteria = new { } } } }));
            Assert.Contains("Authorisation favourites are invalid", Error(HttpMethod.Post, "Settings/SaveFavourites", new { authorisation = new[] { new { title = "PL auth" } } }));
            var favourites = _program.Call(HttpMethod.Post, "API/ModuleSettings/LoadSettingForCurrentUser", new { moduleName = "purchasing", settingName = "favourites" }, _token);
            Assert.Equal(new[] { "PL one", "PL two" }, favourites["search"].Select(f => (string)f["title"]));
        }

        [Fact]
        public void LegacySettings_ComeFromTheProcedure()
        {
            // Rows with blank company and user codes in the legacy settings table. The load route
            // is expected to build the new settings shape from them, with useMelretixWorkflow true
            // although no row sets it.
            _program.Sql("DEMO", "INSERT INTO MELRETIX_SETTINGS (SETTINGCLASS, SETTING, SETTINGVALUE, COMPANYCODE, USERID) VALUES " +
                                 "('MELRETIX_PURCHASING', 'General.DecimalPlaces', '3', '', ''), ('MELRETIX_PURCHASING', 'Invoice.BarcodeUrl', 'https://pl.example/bc', '', ''), " +
                                 "('MELRETIX_PURCHASING', 'Order.Details.UserField2.Validation.Type', 'PLKEYS', '', '')");
            var settings = Get("LegacySettings/Load");
            Assert.Equal(3, (int)settings["general"]["decimalPlaces"]);
            Assert.Equal("https://pl.example/bc", (string)settings["invoice"]["barcodeUrl"]);
            Assert.True((bool)settings["authorisation"]["useMelretixWorkflow"]);
            // A validation type other than Text names a key list.
            var validation = settings["order"]["details"]["userField2"]["validation"];
            Assert.Equal("KeyListKey", (string)validation["type"]);
            Assert.Equal("PLKEYS", (string)validation["value"]["code"]);
        }

        [Fact]
        public void DocumentAccess_FollowsTheGroupsRolesAndFindsForwardedLines()
        {
            // Follows the seeded group rows: PLRQ may be created and amended, PLPO neither. PLRQ
            // lists only status O, not C; O's row has VIEWDOC A where C's has V.
            var access = Get("DocumentAccess/Available");
            var request = access.Single(a => (string)a["documentType"] == "PLRQ");
            Assert.True((bool)request["creatable"]);
            Assert.True((bool)request["amendable"]);
            Assert.Equal(new[] { "O" }, request["availableStatusList"].Select(s => (string)s));
            var order = access.Single(a => (string)a["documentType"] == "PLPO");
            Assert.False((bool)order["creatable"]);
            Assert.False((bool)order["amendable"]);
            // INV stays creatable only while the settings' invoice document type (PLPI) exists.
            Assert.True((bool)access.Single(a => (string)a["documentType"] == "INV")["creatable"]);
            // Points the invoice document at a type that does not exist. The finally block
            // restores it so later tests can still post invoices.
            Post("Settings/SaveDocumentSettings", Settings(invoiceDocument: "PLXX"));
            try
            {
                Assert.False((bool)Get("DocumentAccess/Available").Single(a => (string)a["documentType"] == "INV")["creatable"]);
            }
            finally
            {
                Post("Settings/SaveDocumentSettings", Settings());
            }

            Assert.Equal(new[] { LineId(88002) }, Get("DocumentAccess/CheckForwardedStatus/" + DocumentId("PORD", 8001)).Select(i => (int)i));
        }

        [Fact]
        public void DetailLines_LinksAndAnalysisFields()
        {
            // Starting at the order line, the chain follows DP_DETAILREF through the invoice line
            // to the accounting line, in that order.
            var links = Get("DetailLine/LoadLinks/88002");
            Assert.Equal(new[] { "PORD", "INV", "PLPI" }, links.Select(l => (string)l["detailLine"]["documentType"]));
            Assert.Equal(new[] { 88002, 88011, 98102 }, links.Select(l => (int)l["detailLine"]["referenceNumber"]));

            // The path gives the nominal, a false flag and the line id. Fields come in the set's
            // order with the DAF_ prefix dropped, the value is read from the line, and PLPROJ is
            // marked required.
            var fields = Get("DetailLine/AnalysisFields/PLNOM/false/" + LineId(88001));
            Assert.Equal(new[] { "PLPROJ", "PLAREA" }, fields.Select(f => (string)f["userfieldTitle"]));
            Assert.Equal("P-42", (string)fields[0]["value"]);
            Assert.True((bool)fields[0]["required"]);

            var all = Post("DetailLine/GetAllAnalysisFields", new[] { LineId(88001), LineId(88002), 999999 });
            Assert.Equal(new[] { LineId(88001), LineId(88002) }, all.Select(l => (int)l["detailLineId"]));
            Assert.Equal("P-42", (string)all[0]["detailLineAnalysisFields"][0]["value"]);
            Assert.Null(all[1]["detailLineAnalysisFields"][0]["value"]);

            // An unknown nominal is refused even when no line id is given.
            Assert.Contains("Cannot find the nominal", Error(HttpMethod.Get, "DetailLine/AnalysisFields/PLNONE/false"));
        }

        [Fact]
        public void CarryForward_TakesTheHeaderOfTheOneEarlierDocument()
        {
            var order = DocumentId("PORD", 8001);
            // A duplicate id and an id of 0 still leave one earlier document, so its reference,
            // user field, delivery location and comment are taken over.
            var details = Post("CarryForward/Calculate", new[] { new { documentId = order }, new { documentId = order }, new { documentId = 0 } });
            Assert.Equal("PL-REF-1", (string)details["reference"]);
            Assert.Equal("PL-UF1", (string)details["userField1"]);
            Assert.Equal("PLDEL", (string)details["deliveryLocation"]["code"]);
            Assert.Equal("PL order comment", (string)details["comment"]["text"]);

            // With two different documents, the reference, which differs between them, is cleared,
            // yet a required date is still returned.
            var mixed = Post("CarryForward/Calculate", new[] { new { documentId = order }, new { documentId = DocumentId("INV", 8002) } });
            Assert.Null(mixed["reference"]);
            Assert.NotNull(mixed["requiredDate"]);
        }

        [Fact]
        public void AccountingDocumentBehindAnInvoice_IsFoundAndTotalled()
        {
            // Expected to be the id of the PLPI 8101 header behind invoice 8002.
            var accountingId = Get("AccountingDocumentDisplay/LoadReferenceId/" + DocumentId("INV", 8002)).ToObject<int>();
            Assert.Equal(Id("SELECT Id FROM M_DOCUMENT WHERE DOCTYPE = 'PLPI' AND DOCNUM = 8101"), accountingId);

            var display = Get("AccountingDocumentDisplay/Load/PLPI/8101");
            Assert.Equal(100m, (decimal)display["totalNet"]);
            Assert.Equal(20m, (decimal)display["totalVat"]);
            Assert.Equal(120m, (decimal)display["totalValue"]);
            Assert.Equal("PL supplier", (string)display["controlAccount"]["addressName"]);
            Assert.Equal("PL-INV-REF", (string)display["reference"]);
            Assert.Equal(new[] { "net 1", "net 2" }, display["document"]["detailLines"].Select(l => (string)l["description"]));
            // An unknown number fails with the type and number joined by a dot.
            Assert.Contains("Could not find 'PLPI.8999'", Error(HttpMethod.Get, "AccountingDocumentDisplay/Load/PLPI/8999"));
        }

        [Fact]
        public void InvoiceAttachments_AreCarriedToTheAccountingDocument()
        {
            var accountingId = Id("SELECT Id FROM M_DOCUMENT WHERE DOCTYPE = 'PLPI' AND DOCNUM = 8101");
            // The invoice's two attachments are copied with object type 4 under the accounting
            // document's id. An order given as the source is refused.
            Get($"Invoice/CarryForwardAttachments/{DocumentId("INV", 8002)}/{accountingId}");
            Assert.Equal(2, Id("SELECT COUNT(*) FROM D_ATTACHMENTS WHERE OBJ_TYPE = 4 AND ROW_ID = @p0 AND DESCRIPTION LIKE 'PL attachment %'", accountingId));
            Assert.Contains("Cannot progress attachments for type: PORD", Error(HttpMethod.Get, $"Invoice/CarryForwardAttachments/{DocumentId("PORD", 8001)}/{accountingId}"));
        }

        [Fact]
        public void Budget_ReviewCheckAndStatusRole()
        {
            // The cost-centre field's id, so the first line can carry PLCC1 as its analysis value.
            var costCentre = Id("SELECT Id FROM M_USERFIELDS WHERE TITLE = 'DAF_PLCC'");
            // Only the first line's cost varies. With the fixed 20 on the same PLNOM/PLA and 30 on
            // PLNOM2, a first cost of 70 gives 90 against 100, while 90 gives 110, which is over
            // budget.
            object Document(string status, decimal first, string centre = "") => new
            {
                type = "PLRQ", orderProcessingStatus = status, yearCode = "2026", periodCode = "12",
                detailLines = new object[]
                {
                    new { budgetCode = "PLBUD", nominalCode = "PLNOM", accountCode = "PLA", totalCost = first, detailAnalysisFields = new[] { new { userFieldId = costCentre, value = centre } } },
                    new { budgetCode = "PLBUD", nominalCode = "PLNOM", accountCode = "PLA", totalCost = 20m },
                    new { budgetCode = "PLBUD", nominalCode = "PLNOM2", totalCost = 30m }
                }
            };

            var review = Post("BudgetReview/ReviewBudget", Document("O", 70m));
            Assert.False((bool)review["overBudget"]);
            // Spent is summed per budget line (70 + 20 = 90, and 30), while remainingBudget is
            // expected to show the full amounts 100 and 500.
            Assert.Equal(new[] { 90m, 30m }, review["budgetDetails"].Select(b => (decimal)b["spent"]));
            Assert.Equal(new[] { 100m, 500m }, review["budgetDetails"].Select(b => (decimal)b["remainingBudget"]));
            Assert.True((bool)Post("BudgetReview/ReviewBudget", Document("O", 90m))["overBudget"]);
            // Within the nominal's budget, but 70 on the cost centre's 50.
            var centre = Post("BudgetReview/ReviewBudget", Document("O", 70m, "PLCC1"));
            Assert.True((bool)centre["overBudget"]);
            Assert.True((bool)centre["hasDafs"]);
            // The cost centre's entry shows 50 remaining against 70 spent, so the difference is
            // -20.
            Assert.Equal(-20m, (decimal)centre["budgetDetails"][0]["dafBudgetDetails"].Single()["remainingBudget"] - (decimal)centre["budgetDetails"][0]["dafBudgetDetails"].Single()["spent"]);

            // Over budget: the status role's "E" makes it an error, "C" a warning; within budget it is fine.
            Assert.Equal(2, (int)Post("BudgetReview/CheckBudget", Document("O", 90m)));
            Assert.Equal(1, (int)Post("BudgetReview/CheckBudget", Document("C", 90m)));
            Assert.Equal(0, (int)Post("BudgetReview/CheckBudget", Document("O", 70m)));

            // Expected true for PLRQ and false for PLPO at status O, in line with the E and N
            // budget roles seeded for ADMIN.
            Assert.True((bool)Post("BudgetReview/CheckDocumentStatusRole", new { documentType = "PLRQ", status = "O", userGroup = "ADMIN" }));
            Assert.False((bool)Post("BudgetReview/CheckDocumentStatusRole", new { documentType = "PLPO", status = "O", userGroup = "ADMIN" }));
        }

        [Fact]
        public void Copy_MakesAnUnnumberedDraftInTheLatestPeriod()
        {
            // Copied as a requisition: the group may create PLRQ, not PLPO (MP_DOCUSER).
            var copy = Post("PurchaseDocument/Copy", new { id = DocumentId("PLPO", 8003), type = "PLRQ", number = 8003, accountCode = "PLSUP", sourceReference = "PL-OLD", authorisationStatus = "A" });
            // The copy keeps the lines and their reference numbers but drops the number and source
            // reference. It takes the caller as user on the header and every line, clears the
            // authoriser, and uses the period the answer reports.
            var document = copy["document"];
            Assert.Null(document["number"]);
            Assert.Null(document["sourceReference"]);
            Assert.Equal("SUPADMIN", (string)document["userId"]);
            Assert.Equal((string)copy["period"]["code"], (string)document["periodCode"]);
            Assert.Equal("PL supplier", (string)copy["supplier"]["title"]);
            Assert.Equal(new[] { 88021, 88022 }, document["detailLines"].Select(l => (int)l["referenceNumber"]));
            Assert.All(document["detailLines"], l => Assert.Equal("SUPADMIN", (string)l["userId"]));
            Assert.All(document["detailLines"], l => Assert.Null(l["authorisationUserId"]));

            // Copying as PLPO is refused because ADMIN's MP_DOCUSER row for that type does not
            // allow creation.
            Assert.Contains("not permitted to create documents of type: 'PLPO'", Error(HttpMethod.Post, "PurchaseDocument/Copy", new { id = DocumentId("PLPO", 8003), type = "PLPO" }));
        }

        /// <summary>
        /// An invoice with two lines of 100 and 50 at 20% tax in the given month. With tax added
        /// that is 120 + 60 = 180, the total the posting test reads from the accounting display.
        /// </summary>
        private object Invoice(int number, (string Year, string Period, string End) period, string type = "INV") => new
        {
            document = new
            {
                type, number, documentDate = period.End, yearCode = period.Year, periodCode = period.Period, accountCode = "PLSUP", sourceReference = "PL-INV",
                detailLines = new[] { 100, 50 }.Select(cost => new { nominalCode = "PLNOM", accountCode = "PLA", quantity = 1, totalCost = cost, taxCode = "S", taxRate = 20, yearCode = period.Year, periodCode = period.Period })
            }
        };

        [Fact]
        public void Invoice_IsPostedWithItsAccountingDocumentButNotIntoAFuturePeriod()
        {
            // Last month is open to posting: the invoice and its PLPI accounting document both
            // take number 8301 and last month's period.
            var posted = Post("Invoice/PostInvoice", Invoice(8301, Month(-1)));
            // Errors may be missing or an empty list. The whole answer is passed as the failure
            // message.
            Assert.True(posted["errors"] == null || !posted["errors"].HasValues, posted.ToString());
            Assert.Equal("INV", (string)posted["purchasingDocumentType"]);
            Assert.Equal("PLPI", (string)posted["accountingDocumentType"]);
            Assert.Equal(8301, (int)posted["purchasingDocumentNumber"]);
            Assert.Equal(8301, (int)posted["accountingDocumentNumber"]);
            Assert.Equal(Month(-1).Period, (string)posted["accountingPeriodCode"]);
            // The invoice's lines are linked to those of its accounting document.
            var invoiceId = DocumentId("INV", 8301);
            // Its control line posts to the ledger of the creditors nominal, where the supplier's account is found.
            var display = Get("AccountingDocumentDisplay/Load/PLPI/8301");
            Assert.Equal(180m, (decimal)display["totalValue"]);
            Assert.Equal("PL supplier", (string)display["controlAccount"]["addressName"]);
            Assert.Equal(Id("SELECT Id FROM M_DOCUMENT WHERE DOCTYPE = 'PLPI' AND DOCNUM = 8301"), (int)Get($"AccountingDocumentDisplay/LoadReferenceId/{invoiceId}"));
            // The invoice's lowest line reference starts a link chain, which must reach a PLPI
            // line.
            var links = Get($"DetailLine/LoadLinks/{Id("SELECT MIN(REFNO) FROM DP_DETAILS WHERE DOC_ID = @p0", invoiceId)}");
            Assert.Contains(links, l => (string)l["detailLine"]["documentType"] == "PLPI");

            // A blank type comes back as a validation error inside the answer, not as a 500. A
            // period next month, however, makes the post fail outright.
            Assert.Equal("Document: DocType must have a value.", (string)Post("Invoice/PostInvoice", Invoice(8302, Month(-1), type: ""))["errors"].Single()["message"]);
            Assert.Contains("Posting to future periods is not allowed.", Error(HttpMethod.Post, "Invoice/PostInvoice", Invoice(8303, Month(1))));
        }

        [Fact]
        public void WriteOff_PostsTheWriteOffDocument()
        {
            // Two lines of 5 each, sourced from the copy order's lines, so the written-off amount
            // is 10.
            var lines = new[] { 88021, 88022 }.Select(r => new { nominalCode = "PLNOM", accountCode = "PLA", quantity = 1, totalCost = 5, taxCode = "S", taxRate = 0, sourceDetailId = LineId(r) }).ToArray();
            var document = new { type = "PLPO", number = 8401, documentDate = Month(0).End, yearCode = Month(0).Year, periodCode = Month(0).Period, accountCode = "PLSUP", detailLines = lines };
            // Each detail pairs the source order with one of its lines.
            var written = Post("DetailLine/WriteOffDetailLines", new { document, details = lines.Select(l => new { documentId = DocumentId("PLPO", 8003), detailId = l.sourceDetailId }) });
            Assert.Equal(8401, (int)written["number"]);
            Assert.Equal(10m, (decimal)written["amount"]);
            Assert.Equal("SUPADMIN", (string)written["person"]);

            // A document with no detail lines is refused.
            Assert.Contains("The document details lines must be provided", Error(HttpMethod.Post, "DetailLine/WriteOffDetailLines", new { document = new { type = "PLPO", detailLines = new object[0] } }));
        }

        [Fact]
        public void QuickAuthorisation_ValidatesThenAcceptsAnOrder()
        {
            // The order is posted to the legacy engine, which writes it into DEMO.
            var lines = new[] { "SUPADMIN", "ADMIN" };
            // Created through the host's documents route, whose answer gives the new id. Its two
            // lines have different authorisers and status PLAW.
            var id = (int)_program.Call(HttpMethod.Post, "API/Purchasing/Documents/Add", new
            {
                document = new
                {
                    type = "PORD", number = 8501, documentDate = Month(0).End, yearCode = Month(0).Year, periodCode = Month(0).Period,
                    detailLines = lines.Select(a => new { quantity = 1, totalCost = 10, taxRate = 20, authorisationUserId = a, orderProcessingStatus = "PLAW" })
                }
            }, _token)["id"];
            Assert.Equal(8501, (int)Get("quickauth/Validate/" + id)["number"]);
            // Validate loads the document by id, and an unknown id fails with the load message.
            Assert.Contains("could not be loaded", Error(HttpMethod.Get, "quickauth/Validate/999999"));
            // Self-approval is "No", and SUPADMIN made order 8001: an admin may still act on it; without the setting there is no check.
            Assert.Equal(8001, (int)Get("quickauth/Validate/" + DocumentId("PORD", 8001))["number"]);
            _program.Sql("DEMO", "UPDATE M_ACCOUNT SET ACCOUNT = 'plselfappr' WHERE ACCOUNT = 'wfselfappr'");
            try
            {
                Assert.Equal(8001, (int)Get("quickauth/Validate/" + DocumentId("PORD", 8001))["number"]);
            }
            finally
            {
                _program.Sql("DEMO", "UPDATE M_ACCOUNT SET ACCOUNT = 'wfselfappr' WHERE ACCOUNT = 'plselfappr'");
            }

            // Accept sets the order to A and marks every line's authoriser as *AUTHORISED*.
            var accepted = Post("quickauth/Authorise", new { documentId = id, type = "Accept" });
            Assert.Equal("A", (string)accepted["orderProcessingStatus"]);
            Assert.All(accepted["details"], l => Assert.Equal("*AUTHORISED*", (string)l["authorisationUserId"]));

            // Called before the reject below, with the same program and token.
            PurchasingSalesJobsTests.RejectionAnalysis(_program, _token);
            var order = _program.Call(HttpMethod.Post, "API/Purchasing/Documents/Add", new
            {
                document = new { type = "PORD", number = 8502, documentDate = Month(0).End, yearCode = Month(0).Year, periodCode = Month(0).Period,
                    detailLines = new[] { new { quantity = 1, totalCost = 10, taxRate = 20, authorisationUserId = "SUPADMIN", orderProcessingStatus = "PLAW" } } }
            }, _token);
            // The reject carries a reason from the seeded reason list, and the order ends as
            // REJECTED.
            var rejected = Post("quickauth/Authorise", new { documentId = (int)order["id"], type = "Reject", reason = new { code = "PLR1", title = "PL reason" } });
            Assert.Equal("REJECTED", (string)rejected["orderProcessingStatus"]);

            // A numeric authorisation type is refused, and so is a document of type PLPO.
            Assert.Contains("Authorisation type is invalid", Error(HttpMethod.Post, "quickauth/Authorise", new { documentId = id, type = 7 }));
            // Only requisitions and orders are accepted this way.
            Assert.Contains("Document type is invalid", Error(HttpMethod.Post, "quickauth/Authorise", new { documentId = DocumentId("PLPO", 8003), type = "Accept" }));
        }
    }
}
