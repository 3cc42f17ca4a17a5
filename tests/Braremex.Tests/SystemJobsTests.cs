/*
 * Drives the session, licensing, settings, company, user, upload and other system routes through
 * HTTP, as a client would, and checks the JSON each one answers. Every test signs in through
 * helpers that open a fresh session per call, and sends requests through the shared
 * StartedProgram. Refused requests go through Fails, which checks the status code and part of the
 * message instead of asserting success. All classes of the "program" collection share one program
 * and its databases, so tests add rows under their own codes and look for them with Contains,
 * filters or Single instead of exact totals. Where a test changes state that others read (event
 * engine flag, audit flags, upload directory), it ends by putting the value back. A few steps read
 * or write tables straight with SQL, to seed what no route writes or to check the stored row.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Braremex.Domain.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>
    /// The session, licensing, framework and system administration jobs, as a client runs them.
    /// SYUSER and SYEXPIRED are seed rows of the system database (System.sql); every other code made here starts with SY.
    /// Users, groups, databases and companies are gone through with the API; SQL puts in only what no action writes.
    /// </summary>
    [Collection("program")]
    public class SystemJobsTests
    {
        /// <summary>
        /// The one program of the collection, handed in by xUnit through the constructor; rows
        /// written here stay for later tests and other classes.
        /// </summary>
        private readonly StartedProgram _program;

        public SystemJobsTests(StartedProgram program) => _program = program;

        /// <summary>
        /// Each call logs in again and answers a new token, so a test that ends one session can
        /// still get a working one from the next call.
        /// </summary>
        private string Admin() => _program.Login("SUPADMIN", "Supadmin1");

        /// <summary>
        /// SYUSER is a seed row of the system database in the USERS group; like Admin, every call
        /// opens a new session.
        /// </summary>
        private string User() => _program.Login("SYUSER", "Syuser1");

        /// <summary>
        /// Call asserts a success status and answers null for an empty body, which is how routes
        /// with no result are checked.
        /// </summary>
        private JToken Get(string path, string token) => _program.Call(HttpMethod.Get, "API/" + path, null, token);

        /// <summary>
        /// The body is sent as JSON unless it is already a string; a null token sends no session
        /// cookie, for routes that need none.
        /// </summary>
        private JToken Post(string path, object body, string token) => _program.Call(HttpMethod.Post, "API/" + path, body, token);

        /// <summary>Sends a request that must fail with that status and a message containing the text given.</summary>
        private void Fails(HttpStatusCode status, string message, HttpMethod method, string path, object body, string token)
        {
            // Send does not assert success, so the refused answer can be read here.
            var response = _program.Send(method, "API/" + path, body, token);
            Assert.Equal(status, response.StatusCode);
            // Only part of the message must match; an empty message checks the status alone.
            Assert.Contains(message, response.Content.ReadAsStringAsync().Result);
        }

        private int Id(string database, string sql, string code) => _program.Scalar(database, sql, code);

        [Fact]
        public void Logout_EndsTheSessionThatVerifiedBefore()
        {
            var token = User();
            // A live session is verified with an empty success body, so Call answers null.
            Assert.Null(Get("Authentication/VerifySessionToken", token));
            Get("Authentication/Logout", token);
            // After Logout the same token is unknown to the server and is refused with 401.
            Fails(HttpStatusCode.Unauthorized, "Unable to locate a session", HttpMethod.Get, "Authentication/VerifySessionToken", null, token);
        }

        [Fact]
        public void ChangePassword_ReplacesAnExpiredPasswordWhenOldAndNewOnesAreRight()
        {
            var login = new { username = "SYEXPIRED", password = "Syexpired1", database = "DEMO", company = "DEMO" };
            var expired = _program.Send(HttpMethod.Post, "API/Authentication/Login", login);
            // An expired password makes Login answer 400 with a JSON body flagged passwordExpired
            // instead of a token.
            Assert.Equal(HttpStatusCode.BadRequest, expired.StatusCode);
            Assert.True((bool)JToken.Parse(expired.Content.ReadAsStringAsync().Result)["passwordExpired"]);

            // These calls carry no token, as the expired user cannot sign in. The refusals come
            // before the change, so the old password is still the valid one for each of them.
            Fails(HttpStatusCode.InternalServerError, "The new passwords do not match", HttpMethod.Post, "System/ChangePassword",
                new { userName = "SYEXPIRED", oldPassword = "Syexpired1", newPassword = "Syexp2", newPasswordRepeated = "Syexp3" }, null);
            Fails(HttpStatusCode.InternalServerError, "The specified old password is invalid", HttpMethod.Post, "System/ChangePassword",
                new { userName = "SYEXPIRED", oldPassword = "wrong", newPassword = "Syexp2", newPasswordRepeated = "Syexp2" }, null);
            // An empty userName is stopped by validation with 400, before any password check,
            // which answers 500.
            Fails(HttpStatusCode.BadRequest, "UserName cannot be empty", HttpMethod.Post, "System/ChangePassword",
                new { userName = "", oldPassword = "Syexpired1", newPassword = "Syexp2", newPasswordRepeated = "Syexp2" }, null);
            Post("System/ChangePassword", new { userName = "SYEXPIRED", oldPassword = "Syexpired1", newPassword = "Syexp2", newPasswordRepeated = "Syexp2" }, null);

            // The new password now signs in, and the old login body from above no longer does.
            Assert.NotEmpty(_program.Login("SYEXPIRED", "Syexp2"));
            Assert.False(_program.Send(HttpMethod.Post, "API/Authentication/Login", login).IsSuccessStatusCode);
        }

        [Fact]
        public void ChangeConnection_SwitchesToACompanyTheUserGroupMayUse()
        {
            // The test relies on a newly added company being open to the USERS group, as the
            // CheckAccess test also shows.
            Post("Companies/Add", new { code = "SYCC1", title = "SY connection company" }, Admin());
            var token = User();

            // The change is kept with the session on the server: Session/Info on the same token
            // reports the new company.
            var session = Post("Session/ChangeConnection", new { database = "DEMO", companyCode = "SYCC1" }, token);
            Assert.Equal("SYCC1", (string)session["companyCode"]);
            Assert.Equal("SYCC1", (string)Get("Session/Info", token)["companyCode"]);
            Fails(HttpStatusCode.InternalServerError, "You do not have access to the company 'SYNONE'", HttpMethod.Post, "Session/ChangeConnection",
                new { database = "DEMO", companyCode = "SYNONE" }, token);
            // A missing companyCode fails validation with 400; an unknown one passes it and is
            // refused later with 500.
            Fails(HttpStatusCode.BadRequest, "companyCode cannot be empty", HttpMethod.Post, "Session/ChangeConnection", new { database = "DEMO" }, token);
        }

        [Fact]
        public void Company_EnteredAndLeftByItsUser_IsDeleted()
        {
            var admin = Admin();
            Post("Companies/Add", new { code = "SYCL1", title = "SY left company" }, admin);
            var token = User();
            // The user enters the company, reads Info there, goes back to DEMO and logs out; only
            // after all that does the admin delete it.
            Post("Session/ChangeConnection", new { database = "DEMO", companyCode = "SYCL1" }, token);
            Get("Session/Info", token);
            Post("Session/ChangeConnection", new { database = "DEMO", companyCode = "DEMO" }, token);
            Get("Authentication/Logout", token);

            Get("Companies/Delete/SYCL1", admin);
            // The second delete failing shows that the first one removed the company.
            Fails(HttpStatusCode.InternalServerError, "The company 'SYCL1' does not exist.", HttpMethod.Get, "Companies/Delete/SYCL1", null, admin);
        }

        [Fact]
        public void ActiveUsers_AreListedAndEndedByAnAdminOnly()
        {
            // The user signs in first, so that its session is among those listed.
            var user = User();
            var admin = Admin();

            var active = Get("Session/GetActiveUsers", admin).Single(s => (string)s["userId"] == "SYUSER");
            // The listed session answers no token field.
            Assert.Null(active["token"]);
            Fails(HttpStatusCode.InternalServerError, "only available for admins", HttpMethod.Get, "Session/GetActiveUsers", null, user);
            // Both the listing and the ending of sessions refuse a non-admin with 500, whatever
            // user is named.
            Fails(HttpStatusCode.InternalServerError, "only available for admins", HttpMethod.Get, "Session/InvalidateUserSession/SUPADMIN", null, user);

            Get("Session/InvalidateUserSession/SYUSER", admin);
            Assert.DoesNotContain(Get("Session/GetActiveUsers", admin), s => (string)s["userId"] == "SYUSER");
            // After the ending, SYUSER is gone from the list and its earlier token is refused with
            // 401.
            Fails(HttpStatusCode.Unauthorized, "Unable to locate a session", HttpMethod.Get, "Session/Info", null, user);
        }

        [Fact]
        public void Licences_AreShownAnonymously_AndNoKeyOrNamedUserIsTakenWithoutALicence()
        {
            // The licence list answers an array even with no token.
            Assert.IsType<JArray>(Get("Licencing/Licences", null));
            Fails(HttpStatusCode.InternalServerError, "Invalid licence key.", HttpMethod.Post, "Licencing/RedeemLicence", new { licenceKey = "SY-NOT-A-KEY" }, null);
            Fails(HttpStatusCode.BadRequest, "LicenceKey cannot be empty", HttpMethod.Post, "Licencing/RedeemLicence", new { licenceKey = "" }, null);

            var named = new { moduleName = "Braremex.Module.Purchasing", namedUsers = new[] { "SYUSER" } };
            Fails(HttpStatusCode.InternalServerError, "only available for admins", HttpMethod.Post, "Licencing/UpdateNamedUsers", named, User());
            // Order matters: the non-admin is stopped by the admin check first; the admin gets
            // past it and is refused because no licence exists for the module.
            Fails(HttpStatusCode.InternalServerError, "There is no licence for module: Braremex.Module.Purchasing", HttpMethod.Post, "Licencing/UpdateNamedUsers", named, Admin());
        }

        [Fact]
        public void PluginModules_HeadersNameEveryModuleWithItsVersion()
        {
            // The list itself follows the licences (PurchasingModuleJobsTests); the headers are not filtered.
            Assert.Contains(Get("PluginModules/LoadHeaders", User()), h => (string)h["name"] == "Braremex.Module.Purchasing" && (string)h["version"] == "1.0.0.0");
        }

        [Fact]
        public void ModuleSettings_SharedOnesAreSavedByAnAdminAndLoadedBack()
        {
            var admin = Admin();
            // The second save has the same module and name, so it replaces the first.
            Post("ModuleSettings/SaveSetting", new { moduleName = "SYMOD", settingName = "SYSHARED", value = new { a = 1, b = new[] { 1, 2 } } }, admin);
            Post("ModuleSettings/SaveSetting", new { moduleName = "SYMOD", settingName = "SYSHARED", value = new { a = 2, b = new[] { 3 } } }, admin);

            var user = User();
            // The load must equal exactly the second value, with b holding only 3, so nothing of
            // the first save is left; a plain user may read a shared setting.
            Assert.Equal(JToken.FromObject(new { a = 2, b = new[] { 3 } }), Post("ModuleSettings/LoadSetting", new { moduleName = "SYMOD", settingName = "SYSHARED" }, user));
            Fails(HttpStatusCode.InternalServerError, "only available for admins", HttpMethod.Post, "ModuleSettings/SaveSetting",
                new { moduleName = "SYMOD", settingName = "SYSHARED", value = 3 }, user);
            // An empty setting name fails validation with 400 before any lookup.
            Fails(HttpStatusCode.BadRequest, "SettingName cannot be empty", HttpMethod.Post, "ModuleSettings/LoadSetting", new { moduleName = "SYMOD", settingName = "" }, user);
        }

        [Fact]
        public void ModuleSettings_PerUserOnesAreKeptApart_AndOnlyAnAdminTouchesAnotherUsers()
        {
            var admin = Admin();
            // The admin writes the same module and setting name once for SYUSER and once for
            // itself; values are kept per user.
            Post("ModuleSettings/SaveSettingForUser", new { moduleName = "SYMOD", settingName = "SYUSERSET", userName = "SYUSER", value = "from admin" }, admin);
            Post("ModuleSettings/SaveSettingForCurrentUser", new { moduleName = "SYMOD", settingName = "SYUSERSET", value = "admin's own" }, admin);

            var user = User();
            // SYUSER loads what the admin saved for it, not the admin's own value.
            Assert.Equal("from admin", (string)Post("ModuleSettings/LoadSettingForCurrentUser", new { moduleName = "SYMOD", settingName = "SYUSERSET" }, user));
            Post("ModuleSettings/SaveSettingForCurrentUser", new { moduleName = "SYMOD", settingName = "SYUSERSET", value = "mine" }, user);
            // A plain user may name itself in LoadSettingForUser and reads the value it just
            // saved.
            Assert.Equal("mine", (string)Post("ModuleSettings/LoadSettingForUser", new { moduleName = "SYMOD", settingName = "SYUSERSET", userName = "SYUSER" }, user));
            Fails(HttpStatusCode.InternalServerError, "Only admins and superusers can load settings for other users", HttpMethod.Post, "ModuleSettings/LoadSettingForUser",
                new { moduleName = "SYMOD", settingName = "SYUSERSET", userName = "SUPADMIN" }, user);
            Fails(HttpStatusCode.InternalServerError, "Only admins and superusers can save settings for other users", HttpMethod.Post, "ModuleSettings/SaveSettingForUser",
                new { moduleName = "SYMOD", settingName = "SYUSERSET", userName = "SUPADMIN", value = 1 }, user);
            // The admin's own value is untouched by the user's save under the same names.
            Assert.Equal("admin's own", (string)Post("ModuleSettings/LoadSettingForUser", new { moduleName = "SYMOD", settingName = "SYUSERSET", userName = "SUPADMIN" }, admin));
        }

        [Fact]
        public void Events_AreAddedForTheSessionUserAndLoadedWithAFilter()
        {
            var token = User();
            // No userId is sent; the session user is recorded. One event has a parentKey, the
            // other a parentId, and data may be any JSON value.
            Post("Events/Add", new { date = new DateTime(2026, 12, 1, 10, 0, 0), moduleName = "SYEVENTS", category = "SYCAT", subCategory = "one", parentKey = "SYKEY1", data = new { x = 1 } }, token);
            Post("Events/Add", new { date = new DateTime(2026, 12, 2, 10, 0, 0), moduleName = "SYEVENTS", category = "SYCAT", parentId = 42, data = new[] { 1, 2 } }, token);

            // The filter is an expression over event fields and the order puts the higher Id
            // first, so the later event (parentId 42) comes first, even when loaded by the admin.
            var events = Post("Events/Load", new { filter = "ModuleName == \"SYEVENTS\"", order = "Id desc" }, Admin());
            // An event without a parentId answers null there, so the ?? falls back to its
            // parentKey.
            Assert.Equal(new[] { "42", "SYKEY1" }, events.Select(e => (string)e["parentId"] ?? (string)e["parentKey"]));
            Assert.All(events, e => Assert.Equal("SYUSER", (string)e["userId"]));
            // The object sent as data comes back as an object, readable by field.
            Assert.Equal(1, (int)events[1]["data"]["x"]);
            // An event with neither parentId nor parentKey is refused.
            Fails(HttpStatusCode.InternalServerError, "An event requires a parentId or a parentKey", HttpMethod.Post, "Events/Add",
                new { date = DateTime.Today, moduleName = "SYEVENTS", category = "SYCAT", data = 1 }, token);
            // A filter naming an unknown field is refused as invalid load options.
            Fails(HttpStatusCode.InternalServerError, "The load options provided are invalid.", HttpMethod.Post, "Events/Load", new { filter = "NoSuchField == 1" }, token);
        }

        [Fact]
        public void Gainsight_TagAndTrackingComeFromTheGlobalSettings()
        {
            var admin = Admin();
            // Global settings are keyed by a class and a setting name.
            Post("System/SaveGlobalSetting", new { settingClass = "GAINSIGHT", setting = "TAG", value = "SY-TAG-1" }, admin);
            Post("System/SaveGlobalSetting", new { settingClass = "GLOBAL", setting = "CUSTOMER_NAME", value = "SY Customer" }, admin);

            // The tag is read with no token.
            Assert.Equal("SY-TAG-1", (string)Get("Gainsight/Tag", null));
            var tracking = Get("Gainsight/Tracking", User());
            // The product name is not set by this test; it is expected as a fixed value.
            Assert.Equal("Northwind Procurement", (string)tracking["globalContext"]["product"]);
            // The customer name comes from the GLOBAL class setting saved above.
            Assert.Equal("SY Customer", (string)tracking["accountIdentity"]["customerName"]);
        }

        [Fact]
        public void Companies_AreAddedListedLoadedSearchedAndDeleted()
        {
            var admin = Admin();
            Post("Companies/Add", new { code = "SYCA1", title = "SY alpha" }, admin);
            Post("Companies/Add", new { code = "SYCA2", title = "SY beta" }, admin);
            // The ID is read from the stored row, so that LoadById is tried with the database's
            // own key.
            var id = Id("DEMO", "SELECT ID FROM M_COMPANY WHERE COMPANYCODE = @p0", "SYCA2");
            Fails(HttpStatusCode.InternalServerError, "The company 'SYCA2' already exists.", HttpMethod.Post, "Companies/Add", new { code = "SYCA2", title = "SY beta" }, admin);
            // An empty title fails validation with 400, while a duplicate code is refused later
            // with 500.
            Fails(HttpStatusCode.BadRequest, "Title cannot be empty", HttpMethod.Post, "Companies/Add", new { code = "SYCA3", title = "" }, admin);

            Assert.Contains(Get("Companies/LoadAll", admin), c => (string)c["code"] == "SYCA1" && (string)c["title"] == "SY alpha");
            // With a database and a user group, LoadAll keeps only the companies that group may
            // use; an unknown group gets none.
            Assert.Contains(Post("Companies/LoadAll", new { database = "DEMO", userGroup = "USERS" }, admin), c => (string)c["code"] == "SYCA2");
            Assert.Empty(Post("Companies/LoadAll", new { database = "DEMO", userGroup = "SYNOGROUP" }, admin));
            // LoadHeaders takes an options body; an empty one lists every company.
            Assert.Contains(Post("Companies/LoadHeaders", new { }, admin), h => (string)h["code"] == "SYCA2");
            Assert.Equal(new[] { "SYCA2" }, Post("Companies/Search", new { searchTerm = "SY beta" }, admin).Select(h => (string)h["code"]));
            // With codeOnly the term is matched against codes, and "SY beta" is only a title, so
            // nothing is found.
            Assert.Empty(Post("Companies/Search", new { searchTerm = "SY beta", codeOnly = true }, admin));
            // Loading by ID does not need an admin.
            var loaded = Get("Companies/LoadById/" + id, User());
            Assert.Equal(new[] { "SYCA2", "SY beta" }, new[] { (string)loaded["code"], (string)loaded["title"] });

            Get("Companies/Delete/SYCA2", admin);
            Assert.DoesNotContain(Get("Companies/LoadHeaders", admin), h => (string)h["code"] == "SYCA2");
            // After the delete, the headers, LoadById, and a second delete all show the company is
            // gone.
            Fails(HttpStatusCode.InternalServerError, $"Unable to locate the company with ID '{id}'", HttpMethod.Get, "Companies/LoadById/" + id, null, admin);
            Fails(HttpStatusCode.InternalServerError, "The company 'SYCA2' does not exist.", HttpMethod.Get, "Companies/Delete/SYCA2", null, admin);
            // DEMO is the company of the admin's session, so it cannot be deleted.
            Fails(HttpStatusCode.InternalServerError, "Unable to delete the active company", HttpMethod.Get, "Companies/Delete/DEMO", null, admin);
        }

        [Fact]
        public void Companies_DefaultCompanyStatusAndAccessAreChecked()
        {
            var admin = Admin();
            Post("Companies/Add", new { code = "SYCD1", title = "SY unused company" }, admin);

            Assert.Equal("DEMO", (string)Get("Companies/DefaultCompany/DEMO/SYUSER", admin));
            // An unknown user answers an empty string rather than an error.
            Assert.Equal("", (string)Get("Companies/DefaultCompany/DEMO/SYNOUSER", admin));
            // Enum values are compared as numbers, since the JSON carries the int. DEMO has
            // sessions on it, SYCD1 was just added, SYNONE was never added.
            Assert.Equal((int)CompanyStatus.InUse, (int)Get("Companies/Check/DEMO", admin));
            Assert.Equal((int)CompanyStatus.NotInUse, (int)Get("Companies/Check/SYCD1", admin));
            Assert.Equal((int)CompanyStatus.DoesNotExist, (int)Get("Companies/Check/SYNONE", admin));
            Assert.Equal((int)AllowedAccess.UpdateAccess, (int)Get("Companies/CheckAccess/DEMO/SYCD1/USERS", admin));
            // For a company that does not exist, the access check answers NotSet.
            Assert.Equal((int)AllowedAccess.NotSet, (int)Get("Companies/CheckAccess/DEMO/SYNONE/USERS", admin));
        }

        [Fact]
        public void Users_TheSeededSuperUserIsListedSearchedLoadedAndSignsIn()
        {
            var token = Admin();
            // Single fails the test if SUPADMIN is missing or listed twice.
            var all = Get("System/Users/LoadAll", token).Single(u => (string)u["username"] == "SUPADMIN");
            var byCode = Get("System/Users/LoadByCode/SUPADMIN", token);
            Assert.Equal("System administrator", (string)byCode["title"]);
            Assert.Equal((int)all["id"], (int)byCode["id"]);
            Assert.Equal("SUPADMIN", (string)Get("System/Users/LoadById/" + (int)byCode["id"], token)["username"]);
            // The filter combines a comparison with the boolean field IsActive.
            Assert.Equal("SUPADMIN", (string)Post("System/Users/LoadAll", new { filter = "Username == \"SUPADMIN\" && IsActive" }, token).Single()["username"]);
            Assert.Contains(Get("System/Users/LoadHeaders", token), h => (string)h["code"] == "SUPADMIN");
            Assert.Equal(new[] { "SUPADMIN" }, Post("System/Users/Search", new { searchTerm = "System administrator" }, token).Select(h => (string)h["code"]));
            Assert.Equal("SUPADMIN", (string)Get("Session/Info", token)["userId"]);

            Fails(HttpStatusCode.InternalServerError, "The user with name 'SYNOUSER' could not be found.", HttpMethod.Get, "System/Users/LoadByCode/SYNOUSER", null, token);
            // An unknown filter field is refused here as in the event load.
            Fails(HttpStatusCode.InternalServerError, "The load options provided are invalid.", HttpMethod.Post, "System/Users/LoadAll", new { filter = "NoSuchField == 1" }, token);
        }

        [Fact]
        public void System_ChecksCredentialsAndUserIdentity()
        {
            var token = Admin();
            // The route answers a number, not a flag: 3 for the right password and 0 for a wrong
            // one.
            Assert.Equal(3, (int)Post("System/ValidateCredentials", new { userName = "SYUSER", password = "Syuser1" }, token));
            Assert.Equal(0, (int)Post("System/ValidateCredentials", new { userName = "SYUSER", password = "wrong" }, token));
            // A missing userName fails validation with 400, and the message names the field.
            Fails(HttpStatusCode.BadRequest, "UserName", HttpMethod.Post, "System/ValidateCredentials", new { password = "Syuser1" }, token);

            Assert.Equal("USERS", (string)Get("System/GetUsersGroup/SYUSER", token));
            Assert.False((bool)Get("System/IsUserWindowsAuthenticated/SYUSER", token));
            Assert.True((bool)Get("System/CheckUserExists/SYUSER", token));
            Assert.False((bool)Get("System/CheckUserExists/SYNOUSER", token));
            Assert.True((bool)Get("System/CheckUserExistsAndIsActive/SYUSER", token));

            // The %20 arrives as a space. The new title stays on SYUSER for all later tests
            // sharing the program.
            Assert.True((bool)Get("System/ChangeUserTitle/SYUSER/SY%20renamed", token));
            Assert.Equal("SY renamed", (string)Get("System/UserTitle/SYUSER", token));
            Assert.Equal("SY renamed", (string)Get("System/Users/LoadByCode/SYUSER", token)["title"]);
            // For an unknown user the change answers false rather than an error.
            Assert.False((bool)Get("System/ChangeUserTitle/SYNOUSER/x", token));
        }

        [Fact]
        public void System_DescribesDatabasesAndTheServer()
        {
            var token = User();
            // DatabaseFromId/1 maps that ID back to the name.
            Assert.Contains(Get("System/DatabaseList", token), d => (string)d["name"] == "DEMO" && (int)d["id"] == 1);
            Assert.Contains(Get("System/DatabaseList/USERS", token), d => (string)d["name"] == "DEMO");
            // A group with no database access gets an empty list.
            Assert.Empty(Get("System/DatabaseList/SYNOGROUP", token));
            Assert.Equal("DEMO", (string)Get("System/DatabaseFromId/1", token));
            Assert.Equal(1, (int)Get("System/GetDatabaseVersion/DEMO", token));
            Assert.Equal((int)AllowedAccess.UpdateAccess, (int)Get("System/CheckDatabaseAccess/DEMO/USERS", token));
            // The server name is the one the fixture wrote into the settings, the loopback host
            // with its chosen port.
            Assert.True((bool)Get($"System/CheckServerExists/{_program.ServerName}/5", token));
            Assert.Equal(1, (int)Get("System/SoftwareBuild", token));
            // A module and entity name map to the table that stores them.
            Assert.Equal("MP_DOCUMENT", (string)Get("System/TableName/Purchasing/Documents", token));

            // No action writes M_DATABASE.EVENTENGINE.
            Assert.False((bool)Get("System/IsEventEngineEnabled/DEMO", token));
            // The flag is written straight in the system database, since no route sets it; the
            // answer changing right after shows it is read from the row each time.
            _program.Sql("PSFSYSTEM", "UPDATE M_DATABASE SET EVENTENGINE = 1 WHERE NAME = 'DEMO'");
            try
            {
                Assert.True((bool)Get("System/IsEventEngineEnabled/DEMO", token));
            }
            finally
            {
                // The finally puts the flag back even when the assertion fails, so later tests on
                // DEMO see it off again.
                _program.Sql("PSFSYSTEM", "UPDATE M_DATABASE SET EVENTENGINE = 0 WHERE NAME = 'DEMO'");
            }
            Assert.False((bool)Get("System/IsEventEngineEnabled/DEMO", token));
        }

        [Fact]
        public void System_KeepsUserGroupsRolesAndAccessLevels()
        {
            var admin = Admin();
            // The expiry values come back as numbers and are compared as text through the string
            // cast.
            Post("System/AddUserGroup", new { code = "SYGRP1", title = "SY added group", passwordExpiry = 30, passwordWarningExpiry = 5 }, admin);
            var group = Get("System/UserGroupList", admin).Single(g => (string)g["code"] == "SYGRP1");
            Assert.Equal(new[] { "SY added group", "30", "5" }, new[] { (string)group["title"], (string)group["passwordExpiry"], (string)group["passwordWarningExpiry"] });
            // The ID in the list is the one stored in the M_USERGROUP row.
            Assert.Equal(Id("PSFSYSTEM", "SELECT ID FROM M_USERGROUP WHERE USERGROUP = @p0", "SYGRP1"), (int)group["id"]);
            // A new group has select access to DEMO, while USERS has update access for company
            // DEMO and 0 for an unknown company.
            Assert.Equal((int)AllowedAccess.SelectAccess, (int)Get("System/UserGroupAccessLevel/DEMO/SYGRP1", admin));
            Assert.Equal((int)AllowedAccess.UpdateAccess, (int)Get("System/UserGroupAccessLevel/DEMO/USERS/DEMO", admin));
            Assert.Equal(0, (int)Get("System/UserGroupAccessLevel/DEMO/USERS/SYNONE", admin));
            Fails(HttpStatusCode.InternalServerError, "The user group 'SYGRP1' already exists.", HttpMethod.Post, "System/AddUserGroup", new { code = "SYGRP1", title = "again" }, admin);

            // SYROLE was not added before; adding it to a group is enough for it to appear in the
            // role lists.
            Get("System/AddRoleToGroup/DEMO/USERS/SYROLE", admin);
            Get("System/SetSecurityRoleDescription/SYROLE/SY%20role", admin);
            Assert.Equal("SY role", (string)Get("System/SecurityRoleDescription/SYROLE", admin));
            Assert.Contains(Get("System/SecurityRoleList", admin), r => (string)r["name"] == "SYROLE");
            Assert.Contains(Get("System/UserGroupRoleList/USERS", admin), r => (string)r["name"] == "SYROLE");
            // A fresh SYUSER session has the role, because its group USERS now holds it.
            Assert.True((bool)Get("System/CurrentUserHasRole/SYROLE", User()));

            Get("System/RemoveRoleFromGroup/DEMO/USERS/SYROLE", admin);
            // Removing the role from the group takes it from the next session of the user.
            Assert.False((bool)Get("System/CurrentUserHasRole/SYROLE", User()));
            Fails(HttpStatusCode.InternalServerError, "The user group 'SYNOGROUP' does not exist.", HttpMethod.Get, "System/AddRoleToGroup/DEMO/SYNOGROUP/SYROLE", null, admin);
        }

        [Fact]
        public void Store_IsTheDatabases_WhatTheApiWritesIsARowAndARowIsWhatTheApiReads()
        {
            var admin = Admin();
            // The company route writes one row to M_COMPANY of the DEMO database, with its code
            // and title.
            Post("Companies/Add", new { code = "SYROW1", title = "SY row company" }, admin);
            Assert.Equal(1, _program.Scalar("DEMO", "SELECT COUNT(*) FROM M_COMPANY WHERE COMPANYCODE = 'SYROW1' AND TITLE = 'SY row company'"));
            // The password is kept as its SHA-256 (of Supadmin1), not as text.
            Assert.Equal(1, _program.Scalar("PSFSYSTEM", "SELECT COUNT(*) FROM M_USER WHERE USERID = 'SUPADMIN' AND PWHASH = @p0",
                "625e4932733cb7b8afde4d36c3c5e97bfcec265a4203ac1178c8155f112e600d"));

            Assert.False((bool)Get("System/CheckUserExists/SYROWUSER", admin));
            // A user row put straight into M_USER is seen by the API at once, with its group read
            // through GROUP_ID.
            _program.Sql("PSFSYSTEM", "INSERT INTO M_USER (USERID, GROUP_ID, TITLE, WINAUTH, ACTIVE) VALUES ('SYROWUSER', 2, 'SY row user', 0, 1)");
            Assert.True((bool)Get("System/CheckUserExists/SYROWUSER", admin));
            Assert.Equal("USERS", (string)Get("System/GetUsersGroup/SYROWUSER", admin));
        }

        [Fact]
        public void System_SavesSettingsAndLogonAuditingFlags()
        {
            var token = Admin();
            // A database setting is keyed by database, class, setting and company; a global one
            // only by class and setting.
            Post("System/SaveDatabaseSetting", new { database = "DEMO", settingClass = "SYCLASS", setting = "SYDBSET", company = "DEMO", value = "db value" }, token);
            Post("System/SaveGlobalSetting", new { settingClass = "SYCLASS", setting = "SYGLOBAL", value = "global value" }, token);
            Assert.Equal("db value", (string)Post("System/LoadDatabaseSetting", new { database = "DEMO", settingClass = "SYCLASS", setting = "SYDBSET", company = "DEMO" }, token));
            Assert.Equal("global value", (string)Post("System/LoadGlobalSetting", new { settingClass = "SYCLASS", setting = "SYGLOBAL" }, token));
            // Leaving out the company fails validation with 400.
            Fails(HttpStatusCode.BadRequest, "Company cannot be empty", HttpMethod.Post, "System/LoadDatabaseSetting", new { database = "DEMO", settingClass = "SYCLASS", setting = "SYDBSET" }, token);

            // Each flag is set, read back as true, then set to false, so both end off for other
            // tests.
            Get("System/SetAuditLogons/true", token);
            Get("System/SetAuditFailedLogons/true", token);
            Assert.True((bool)Get("System/AuditLogons", token));
            Assert.True((bool)Get("System/AuditFailedLogons", token));
            Get("System/SetAuditLogons/false", token);
            Get("System/SetAuditFailedLogons/false", token);
            Assert.False((bool)Get("System/AuditLogons", token));
            Assert.False((bool)Get("System/AuditFailedLogons", token));
        }

        [Fact]
        public void System_HandsOutAndReleasesSequenceNumbers_AndChecksCodes()
        {
            var token = User();
            // Each call hands out the next number of the named sequence, one more than the last.
            var first = (int)Get("System/GetSequenceNumber/SYSEQ", token);
            Assert.Equal(first + 1, (int)Get("System/GetSequenceNumber/SYSEQ", token));
            // Only the number handed out last can be given back: undoing the older one answers
            // false, undoing the newer one answers true and the next call hands it out again.
            Assert.False((bool)Get($"System/UndoSequenceNumber/SYSEQ/{first}", token));
            Assert.True((bool)Get($"System/UndoSequenceNumber/SYSEQ/{first + 1}", token));
            Assert.Equal(first + 1, (int)Get("System/GetSequenceNumber/SYSEQ", token));

            // Upper-case letters, digits, underscore and hyphen pass within 2 to 12 characters;
            // lower case with a space does not.
            Assert.True((bool)Post("System/IsCodeValid", new { code = "SY_CODE-1", minimumLength = 2, maximumLength = 12 }, token));
            Assert.False((bool)Post("System/IsCodeValid", new { code = "sy code", minimumLength = 2, maximumLength = 12 }, token));
            // A secondaryRegex must match too: SYA1 has a letter after SY, so the pattern refuses
            // it.
            Assert.False((bool)Post("System/IsCodeValid", new { code = "SYA1", minimumLength = 2, maximumLength = 12, secondaryRegex = "^SY[0-9]+$" }, token));
            // An empty code fails validation with 400.
            Fails(HttpStatusCode.BadRequest, "Code cannot be empty", HttpMethod.Post, "System/IsCodeValid", new { code = "" }, token);

            Assert.True((bool)Get("System/IsIBANValid/GB82WEST12345698765432", token));
            // The second IBAN differs from the valid one only in its last digit, so its check
            // fails.
            Assert.False((bool)Get("System/IsIBANValid/GB82WEST12345698765433", token));
            Assert.True((bool)Get("System/IsValidMod97/3214282912345698765432161182", token));
            // FixIBAN upper-cases the value and drops spaces and hyphens.
            Assert.Equal("GB82WEST1234", (string)Get("System/FixIBAN/gb82%20west-1234", token));
            // FormatIBAN splits the value into groups of four, leaving the rest in a short last
            // group.
            Assert.Equal("GB82 WEST 1234 5698 7654 32", (string)Get("System/FormatIBAN/GB82WEST12345698765432", token));
        }

        [Fact]
        public void Parameters_AreSetAdjustedAndRead()
        {
            var token = Admin();
            Post("Parameters/SetNumeric", new { key = "LastCommentId", database = "DEMO", value = 40 }, token);
            // The adjustment is added to the stored value: 40 + 2 gives the 42 read below.
            Post("Parameters/AdjustNumeric", new { key = "LastCommentId", database = "DEMO", adjustment = 2 }, token);
            Post("Parameters/SetString", new { key = "SalesLedger", database = "DEMO", value = "SYL" }, token);

            Assert.Equal(42, (int)Post("Parameters/Numeric", new { key = "LastCommentId", database = "DEMO" }, token));
            Assert.Equal("SYL", (string)Post("Parameters/String", new { key = "SalesLedger", database = "DEMO" }, token));
        }

        [Fact]
        public void Tasks_AreAddedLoadedUpdatedValidatedAndDeleted()
        {
            // A task put straight into the table is dated a day before the two added below, so
            // ordering by TaskDate lists it first.
            _program.Sql("PSFSYSTEM", "INSERT INTO MELRETIX_TASKS (USERID, TASKDATE, TEXT) VALUES (@p0, @p1, @p2)", "SYTASKS", new DateTime(2026, 12, 19, 9, 0, 0), "SY from the table");
            var token = Admin();
            var first = Post("Tasks/Add", new { userId = "SYTASKS", taskDate = new DateTime(2026, 12, 20, 9, 0, 0), text = "SY one", hyperlink = "http://sy/1" }, token);
            var second = Post("Tasks/Add", new { userId = "SYTASKS", taskDate = new DateTime(2026, 12, 21, 9, 0, 0), text = "SY two" }, token);

            var filter = new { filter = "UserId == \"SYTASKS\"", order = "TaskDate" };
            Assert.Equal(new[] { "SY from the table", "SY one", "SY two" }, Post("Tasks/LoadAll", filter, token).Select(t => (string)t["text"]));

            // Update takes the task's id with all its fields, not only the changed text.
            Post("Tasks/Update", new { id = (int)first["id"], userId = "SYTASKS", taskDate = new DateTime(2026, 12, 22, 9, 0, 0), text = "SY one changed" }, token);
            Assert.Equal("SY one changed", (string)Get("Tasks/LoadById/" + (int)first["id"], token)["text"]);
            // Validate answers an outcome instead of failing the request, Ok for a complete task.
            Assert.Equal("Ok", (string)Post("Tasks/Validate", new { userId = "SYTASKS", taskDate = DateTime.Today, text = "SY check" }, token)["outcome"]);
            var refused = Post("Tasks/Validate", new { }, token); // a task needs its user and its date
            Assert.Equal("FatalError", (string)refused["outcome"]);
            // The messages are sorted because their order is not fixed.
            Assert.Equal(new[] { "Task: TaskDate must have a value.", "Task: UserId must have a value." }, refused["errors"].Select(e => (string)e["message"]).OrderBy(m => m));

            Get("Tasks/Delete/" + (int)second["id"], token);
            Assert.Equal(new[] { "SY from the table", "SY one changed" }, Post("Tasks/LoadAll", filter, token).Select(t => (string)t["text"]));
            // After the delete, both loading and deleting that ID again are refused as not found.
            Fails(HttpStatusCode.InternalServerError, "could not be found", HttpMethod.Get, "Tasks/LoadById/" + (int)second["id"], null, token);
            Fails(HttpStatusCode.InternalServerError, "could not be found", HttpMethod.Get, "Tasks/Delete/" + (int)second["id"], null, token);
        }

        /// <summary>Runs an upload with the upload directory set to a folder of its own, then puts the setting back.</summary>
        private void WithUploadDirectory(string token, Action<string> upload)
        {
            // The whole Global setting of the Braremex module is read first, so that it can be
            // saved back unchanged.
            var setting = new { moduleName = "Braremex", settingName = "Global" };
            var before = Post("ModuleSettings/LoadSetting", setting, token);
            var directory = Path.Combine(Path.GetTempPath(), "sy-uploads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                // The saved value holds only the upload directory; SaveSetting needs an admin
                // token.
                Post("ModuleSettings/SaveSetting", new { setting.moduleName, setting.settingName, value = new { general = new { attachmentUploadDirectory = directory } } }, token);
                upload(directory);
            }
            finally
            {
                // In the finally, the earlier setting is restored and the folder removed even when
                // the upload fails.
                Post("ModuleSettings/SaveSetting", new { setting.moduleName, setting.settingName, value = before }, token);
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void Upload_File_IsSentInChunksAndStoredUnderItsModule()
        {
            var token = Admin();
            WithUploadDirectory(token, directory =>
            {
                // RequestUpload answers the key that every chunk of this file must carry.
                var key = (string)Post("Upload/RequestUpload", new { moduleName = "SYMOD", directoryPath = "sy", fileName = "sy-file.csv" }, token);
                // Chunk 0 holds 12 of the 24 bytes; a chunk that does not finish the file answers
                // 204.
                Assert.Equal(HttpStatusCode.NoContent, _program.SendChunk("File", token, key, 0, 12, 24, "sy-file.csv", "a,b,c\n1,2,3\n").StatusCode);
                // Size reports the bytes received so far for the key.
                Assert.Equal(12, (long)Get("Upload/Size/" + key, token));
                Assert.Equal(HttpStatusCode.NoContent, _program.SendChunk("File", token, key, 1, 12, 24, "sy-file.csv", "4,5,6\n7,8,9\n").StatusCode);

                // Once all 24 bytes are in, the file is written under the module name and the
                // requested directory path.
                Assert.Equal("a,b,c\n1,2,3\n4,5,6\n7,8,9\n", File.ReadAllText(Path.Combine(directory, "SYMOD", "sy", "sy-file.csv")));
                // After the file is complete, the key reports a size of 0.
                Assert.Equal(0, (long)Get("Upload/Size/" + key, token));
                // A prohibited extension is refused when the upload is requested, before any bytes
                // are sent.
                Fails(HttpStatusCode.InternalServerError, "Prohibited file extension", HttpMethod.Post, "Upload/RequestUpload", new { moduleName = "SYMOD", fileName = "sy.exe" }, token);
                // A JSON body instead of multipart form data is refused with 415.
                Fails(HttpStatusCode.UnsupportedMediaType, "", HttpMethod.Post, "Upload/File", new { key }, token);
            });
        }

        [Fact]
        public void Upload_Attachment_IsStoredAsAnAttachmentRecord()
        {
            var token = Admin();
            WithUploadDirectory(token, directory =>
            {
                var key = (string)Post("Upload/RequestUpload", new { moduleName = "SYMOD", fileName = "sy-att.pdf", description = "SY attachment", parentId = 5, attachmentType = 1 }, token);
                // The single chunk is the whole 14-byte file, so this one post completes the
                // upload and answers the stored record.
                var attachment = _program.SendChunk("Attachment", token, key, 0, 14, 14, "sy-att.pdf", "%PDF-1.4 hello");
                var stored = JToken.Parse(attachment.Content.ReadAsStringAsync().Result);

                // filePath holds only the file name, and with no directoryPath the file lands
                // straight under the module folder.
                Assert.Equal("sy-att.pdf", (string)stored["filePath"]);
                Assert.Equal("SY attachment", (string)stored["description"]);
                Assert.True((int)stored["id"] > 0);
                Assert.True(File.Exists(Path.Combine(directory, "SYMOD", "sy-att.pdf")));
                // The Temp folder under the upload directory is left with no files once the upload
                // is complete.
                Assert.Empty(Directory.GetFiles(Path.Combine(directory, "Temp")));
                // Sending the same chunk again with the used key is refused with 500.
                Assert.Equal(HttpStatusCode.InternalServerError, _program.SendChunk("Attachment", token, key, 0, 14, 14, "sy-att.pdf", "%PDF-1.4 hello").StatusCode);
            });
        }
    }
}
