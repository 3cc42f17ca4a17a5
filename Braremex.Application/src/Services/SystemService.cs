/*
 * Checks arguments and forwards calls to the injected IPSFNetSystem business object. Most calls
 * get the session's ServerName added, and a few also get its ActiveDatabase. A missing request
 * object raises ArgumentNullException, and blank strings raise EmptyArgumentException, before
 * anything reaches the server. List methods take the DataSet from the business object and build
 * domain objects from the named columns of its first table. UsergroupList is the exception: it
 * builds its own SELECT and reads it through MELRETIXNetDal bound to the same session. The two
 * dependencies are fixed at construction and shared by every call, and Dispose releases the
 * session.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using Braremex.Domain.Requests;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using data = System.Data;
using MELRETIXNetObjects;
using Braremex.Application.Common;
using Braremex.Domain.Common;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The two injected references are the only state, so methods can be called in any order;
    /// Dispose releases the session that nearly every method reads, so it belongs at the end of the
    /// service's use.
    /// </summary>
    public class SystemService : ISystemService, IDisposable
    {
        /// <summary>
        /// Supplies ServerName and ActiveDatabase for forwarded calls and answers
        /// CurrentUserHasRole itself; Dispose disposes it, so handing a session to this constructor
        /// hands over its lifetime too.
        /// </summary>
        private readonly IPSFSession _session;
        /// <summary>
        /// Does the actual work for almost every method; the Dispose methods below do not touch it.
        /// </summary>
        private readonly IPSFNetSystem _businessObject;

        public SystemService(IPSFSession session, IPSFNetSystem businessObject)
        {
            // Both dependencies are required; a null for either fails construction at once instead
            // of on the first forwarded call.
            _session = session ?? throw new ArgumentNullException("session");
            _businessObject = businessObject ?? throw new ArgumentNullException("businessObject");
        }

        /// <summary>
        /// Expression-bodied, so Log.CreateFor runs again on every access; each Log.Debug or
        /// Log.Verbose call below gets its logger through a fresh call.
        /// </summary>
        private Log Log => Log.CreateFor<SystemService>();

        /// <summary>
        /// Validate the credentials to authenticate
        /// </summary>
        /// <param name="credentials">credentials</param>
        /// <returns>Valid code as integer</returns>
        public int ValidateCredentials(Credentials credentials)
        {
            // Checks run in the order null, UserName, Password, so a request with both fields
            // blank reports UserName; whitespace-only values such as "  " count as blank.
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            if (string.IsNullOrWhiteSpace(credentials.UserName))
            {
                throw new EmptyArgumentException("UserName is a required field");
            }

            if (string.IsNullOrWhiteSpace(credentials.Password))
            {
                throw new EmptyArgumentException("Password is a required field");
            }

            // The integer from ValidateUserPassword is returned unchanged; no code is mapped or
            // checked here.
            return _businessObject.ValidateUserPassword(_session.ServerName, credentials.UserName, credentials.Password);
        }

        /// <summary>
        /// Get all user groups
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>Users usergroup</returns>
        public string GetUsersGroup(string userId)
        {
            // Null, empty and whitespace-only ids are all rejected before the server is contacted.
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }
            return _businessObject.GetUsersGroup(_session.ServerName, userId);
        }

        /// <summary>
        /// Get database access level for a given user group
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="userGroup">userGroup</param>
        /// <returns>Allowed access</returns>
        public AllowedAccess DatabaseAccess(string database, string userGroup)
        {
            // DatabaseAccess and the two-argument GroupAccessLevel send an empty company, while
            // the three-argument overload below requires one; all three send the same application
            // name constant.
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }

            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            // The last argument is the company; string.Empty here means no company is named.
            return _businessObject.GetAllowedAccess(_session.ServerName, database, AppConstants.MelretixApplicationName, userGroup, string.Empty);
        }

        /// <summary>
        /// Get group access level for a database
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="userGroup">userGroup</param>
        /// <returns>Access level</returns>
        public int GroupAccessLevel(string database, string userGroup)
        {
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }

            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            // Same arguments as DatabaseAccess, but the call returns an integer level instead of
            // an AllowedAccess value.
            return _businessObject.GetGroupAccessLevel(_session.ServerName, database, AppConstants.MelretixApplicationName, userGroup, string.Empty);
        }

        /// <summary>
        /// Get group access level for a database/company
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="userGroup">userGroup</param>
        /// <param name="company">company</param>
        /// <returns>Access level</returns>
        public int GroupAccessLevel(string database, string userGroup, string company)
        {
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }

            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            if (string.IsNullOrWhiteSpace(company))
            {
                throw new EmptyArgumentException("company");
            }

            // Same call as the two-argument overload, with the checked company in place of
            // string.Empty.
            return _businessObject.GetGroupAccessLevel(_session.ServerName, database, AppConstants.MelretixApplicationName, userGroup, company);
        }

        /// <summary>
        /// Check server exists
        /// </summary>
        /// <param name="server">server</param>
        /// <param name="timeoutSecs">timeoutSecs</param>
        /// <returns>If server exists</returns>
        public bool ServerExists(string server, int timeoutSecs)
        {
            // Unlike most methods this uses the server name given by the caller, not the
            // session's, so it can probe a server other than the one the session is bound to;
            // timeoutSecs is passed on without a range check, including zero or negative values.
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new EmptyArgumentException("server");
            }

            return _businessObject.ServerExists(server, timeoutSecs);
        }

        /// <summary>
        /// Get database version
        /// </summary>
        /// <param name="database">database</param>
        /// <returns>database version</returns>
        public int DatabaseVersion(string database)
        {
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }

            // Starts at 0 because a ref argument must be definitely assigned before the call.
            int databaseId = 0;
            // The database id is written back through the ref argument but is not returned; only
            // the version number leaves this method.
            return _businessObject.GetDatabaseVersion(_session.ServerName, database, ref databaseId);
        }

        /// <summary>
        /// Checks if a user is windows authenticated
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>true if windows authenticated</returns>
        public bool IsUserWindowsAuthenticated(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }

            // The result comes straight from UserIsWA for the session's server; a user that does
            // not exist is not treated specially here.
            return _businessObject.UserIsWA(_session.ServerName, userId);
        }

        /// <summary>
        /// Check if user exists
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>true if exists</returns>
        public bool CheckUserExists(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }

            // The flag is the only difference from CheckUserExistsAndIsActive below: true here,
            // false there; both methods otherwise check and forward in the same way.
            return _businessObject.UserExists(_session.ServerName, userId, true);
        }

        /// <summary>
        /// Check if user exists and is active
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>true if exists and is active</returns>
        public bool CheckUserExistsAndIsActive(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }

            return _businessObject.UserExists(_session.ServerName, userId, false);
        }

        /// <summary>
        /// Load a global setting value
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>Setting value</returns>
        public string LoadGlobalSetting(LoadSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (string.IsNullOrWhiteSpace(request.SettingClass))
            {
                throw new EmptyArgumentException("SettingClass");
            }

            if (string.IsNullOrWhiteSpace(request.Setting))
            {
                throw new EmptyArgumentException("Setting");
            }

            // A null UserId is sent as string.Empty. Database and company are also sent empty,
            // which is what separates a global setting from a database setting in
            // LoadDatabaseSetting.
            var userId = request.UserId ?? string.Empty;
            return _businessObject.Settings(_session.ServerName, string.Empty, request.SettingClass, request.Setting, string.Empty, userId);
        }

        /// <summary>
        /// Load a database setting value
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>Setting value</returns>
        public string LoadDatabaseSetting(LoadSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Checks run in the order Database, Company, SettingClass, Setting, and the first
            // blank one is the one reported.
            if (string.IsNullOrWhiteSpace(request.Database))
            {
                throw new EmptyArgumentException("Database");
            }

            if (string.IsNullOrWhiteSpace(request.Company))
            {
                throw new EmptyArgumentException("Company");
            }

            if (string.IsNullOrWhiteSpace(request.SettingClass))
            {
                throw new EmptyArgumentException("SettingClass");
            }

            if (string.IsNullOrWhiteSpace(request.Setting))
            {
                throw new EmptyArgumentException("Setting");
            }

            var userId = request.UserId ?? string.Empty;
            // Database and company are passed through here; UserId gets the same null-to-empty
            // handling as in the global load.
            return _businessObject.Settings(_session.ServerName, request.Database, request.SettingClass, request.Setting, request.Company, userId);
        }

        /// <summary>
        /// Save a global setting value
        /// </summary>
        /// <param name="request">request</param>
        public void SaveGlobalSetting(SaveSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (string.IsNullOrWhiteSpace(request.SettingClass))
            {
                throw new EmptyArgumentException("SettingClass");
            }

            if (string.IsNullOrWhiteSpace(request.Setting))
            {
                throw new EmptyArgumentException("Setting");
            }

            var userId = request.UserId ?? string.Empty;
            // Value is not checked and is passed as given, including null or empty; the argument
            // order matches LoadGlobalSetting with Value appended.
            _businessObject.SetSettings(_session.ServerName, string.Empty, request.SettingClass, request.Setting, string.Empty, userId, request.Value);
        }

        /// <summary>
        /// Save a database setting value
        /// </summary>
        /// <param name="request">request</param>
        public void SaveDatabaseSetting(SaveSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (string.IsNullOrWhiteSpace(request.Database))
            {
                throw new EmptyArgumentException("Database");
            }

            if (string.IsNullOrWhiteSpace(request.Company))
            {
                throw new EmptyArgumentException("Company");
            }

            if (string.IsNullOrWhiteSpace(request.SettingClass))
            {
                throw new EmptyArgumentException("SettingClass");
            }

            if (string.IsNullOrWhiteSpace(request.Setting))
            {
                throw new EmptyArgumentException("Setting");
            }

            var userId = request.UserId ?? string.Empty;
            // Same argument order as LoadDatabaseSetting with Value appended; Value again goes
            // through unchecked.
            _businessObject.SetSettings(_session.ServerName, request.Database, request.SettingClass, request.Setting, request.Company, userId, request.Value);
        }

        /// <summary>
        /// Is auditing logon activity enabled
        /// </summary>
        /// <returns>true is enabled</returns>
        public bool AuditLogons()
        {
            // Takes no arguments to check; the flag is read for the session's server only.
            return _businessObject.AuditLogons(_session.ServerName);
        }

        /// <summary>
        /// Set auditing logon activity
        /// </summary>
        /// <param name="value">value</param>
        public void SetAuditLogons(bool value)
        {
            // Writes the flag for the session's server; either true or false is accepted.
            _businessObject.SetAuditLogons(_session.ServerName, value);
        }

        /// <summary>
        /// Is auditing failed logon activity enabled
        /// </summary>
        /// <returns>true if enabled</returns>
        public bool AuditFailedLogons()
        {
            // A separate business-object call from AuditLogons, so the two flags are read
            // independently.
            return _businessObject.AuditFailedLogons(_session.ServerName);
        }

        /// <summary>
        /// Set auditing failed logon activity
        /// </summary>
        /// <param name="value">value</param>
        public void SetAuditFailedLogons(bool value)
        {
            _businessObject.SetAuditFailedLogons(_session.ServerName, value);
        }

        /// <summary>
        /// Change a users title
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="newTitle">newTitle</param>
        /// <returns>true if successful</returns>
        public bool ChangeUserTitle(string userId, string newTitle)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }

            if (string.IsNullOrWhiteSpace(newTitle))
            {
                throw new EmptyArgumentException("newTitle");
            }

            // Both the id and the new title must be non-blank; the bool comes from ChangeUserTitle
            // unchanged.
            return _businessObject.ChangeUserTitle(_session.ServerName, userId, newTitle);
        }

        /// <summary>
        /// Get user title
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>User title</returns>
        public string UserTitle(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }

            return _businessObject.GetUserTitle(_session.ServerName, userId);
        }

        /// <summary>
        /// Get table name
        /// </summary>
        /// <param name="applicationMode">applicationMode</param>
        /// <param name="tableName">tableName</param>
        /// <returns>Table name</returns>
        public string TableName(ApplicationModes applicationMode, TableNames tableName)
        {
            // Enum arguments need no blank check and go straight through; no server name is
            // involved.
            return _businessObject.TableName(applicationMode, tableName);
        }

        /// <summary>
        /// Get software build
        /// </summary>
        /// <returns>Software build</returns>
        public int SoftwareBuild()
        {
            // Read from a property of the business object; the session is not used.
            return _businessObject.SoftwareBuild;
        }

        /// <summary>
        /// Get all databases
        /// </summary>
        /// <returns>List of databases</returns>
        public List<Database> DatabaseList()
        {
            Log.Debug("Loading all databases");
            data.DataSet result;

            // Any exception from the business object is wrapped in FrameworkException with the
            // original kept as the inner exception, so callers see one exception type for a failed
            // load.
            try
            {
                result = _businessObject.DatabaseList(_session.ServerName, AppConstants.MelretixApplicationName);
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to load databases", ex);
            }

            // A null DataSet or one with no tables also fails, without an inner exception, so no
            // result is built from a missing table.
            if (result == null || result.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load databases");
            }

            // Only the first table is read. Field<int> on ID throws InvalidCastException if the
            // column holds DBNull, while NAME and TITLE come back as null strings; e.g. ID 3, NAME
            // "SALES", TITLE null gives Id 3, Name "SALES", Title null.
            return result.Tables[0].ToList(row => new Database
            {
                Id = row.Field<int>("ID"),
                Name = row.Field<string>("NAME"),
                Title = row.Field<string>("TITLE")
            });
        }

        /// <summary>
        /// Get usergroup databases
        /// </summary>
        /// <param name="userGroup">userGroup</param>
        /// <returns>List of databases</returns>
        public List<Database> DatabaseList(string userGroup)
        {
            // A blank group is rejected before any logging or server call.
            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            Log.Debug("Loading all databases");
            data.DataSet result;

            try
            {
                // Same shape as the parameterless overload, with the group as an extra argument;
                // the wrapping, the empty-result check and the mapping below are identical.
                result = _businessObject.DatabaseList(_session.ServerName, AppConstants.MelretixApplicationName, userGroup);
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to load databases", ex);
            }

            if (result == null || result.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load databases");
            }

            return result.Tables[0].ToList(row => new Database
            {
                Id = row.Field<int>("ID"),
                Name = row.Field<string>("NAME"),
                Title = row.Field<string>("TITLE")
            });
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <returns>List of users</returns>
        public List<User> AllUsersList()
        {
            Log.Debug("Loading all users");
            // Unlike DatabaseList, this call has no try/catch, so an exception from UserList
            // reaches the caller unwrapped; only a null or tableless result becomes
            // FrameworkException.
            data.DataSet result = _businessObject.UserList(_session.ServerName);

            if (result == null || result.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load users");
            }

            // ACTIVE is read per row, so this list can include inactive users. ID, GROUP_ID and
            // ACTIVE are value types, so a DBNull in any of them makes Field throw.
            return result.Tables[0].ToList(row => new User
            {
                Id = row.Field<int>("ID"),
                Username = row.Field<string>("USERID"),
                UsergroupId = row.Field<int>("GROUP_ID"),
                Title = row.Field<string>("TITLE"),
                IsActive = row.Field<bool>("ACTIVE")
            });
        }

        /// <summary>
        /// Get only active users
        /// </summary>
        /// <returns>List of users</returns>
        public List<User> ActiveUsersList()
        {
            Log.Debug("Loading active users");
            // The extra true argument is the only difference from AllUsersList's call.
            data.DataSet result = _businessObject.UserList(_session.ServerName, true);

            if (result == null || result.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load users");
            }

            // IsActive is set to true for every row instead of being read, so this mapping does
            // not need an ACTIVE column in the result.
            return result.Tables[0].ToList(row => new User
            {
                Id = row.Field<int>("ID"),
                Username = row.Field<string>("USERID"),
                UsergroupId = row.Field<int>("GROUP_ID"),
                Title = row.Field<string>("TITLE"),
                IsActive = true
            });
        }

        /// <summary>
        /// Get database from id
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>Database</returns>
        public string DatabaseFromId(int id)
        {
            // The id is passed without a range check, so zero or negative values go to the server
            // as given.
            return _businessObject.DatabaseFromId(_session.ServerName, id);
        }

        /// <summary>
        /// Get next number in sequence
        /// </summary>
        /// <param name="sequenceName">sequenceName</param>
        /// <returns>Next number in sequence</returns>
        public int GetSequenceNumber(string sequenceName)
        {
            // Null, empty and whitespace names such as "  " are all sent as string.Empty and so
            // name the same sequence; the database is always the session's ActiveDatabase, not a
            // parameter.
            string sequence = string.IsNullOrWhiteSpace(sequenceName) ? string.Empty : sequenceName;
            return _businessObject.GetSequenceNumber(_session.ServerName, _session.ActiveDatabase, sequence);
        }

        /// <summary>
        /// Undo sequence number
        /// </summary>
        /// <param name="sequenceName">sequenceName</param>
        /// <param name="valueToRelease">valueToRelease</param>
        /// <returns>true is successful</returns>
        public bool UndoSequenceNumber(string sequenceName, int valueToRelease)
        {
            string sequence = string.IsNullOrWhiteSpace(sequenceName) ? string.Empty : sequenceName;
            // Uses the same name handling and active database as GetSequenceNumber, so a blank
            // name here targets the same sequence as a blank name there; valueToRelease is not
            // checked.
            return _businessObject.UndoSequenceNumber(_session.ServerName, _session.ActiveDatabase, sequence, valueToRelease);
        }

        /// <summary>
        /// Add a user
        /// </summary>
        /// <param name="request">request</param>
        public void AddUser(AddUserRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Checks run in the order Code, Title, Password, UserGroup, and the first blank one is
            // reported.
            if (string.IsNullOrWhiteSpace(request.Code))
            {
                throw new EmptyArgumentException("Code");
            }

            if (string.IsNullOrWhiteSpace(request.Title))
            {
                throw new EmptyArgumentException("Title");
            }

            if (string.IsNullOrWhiteSpace(request.Password))
            {
                throw new EmptyArgumentException("Password");
            }

            if (string.IsNullOrWhiteSpace(request.UserGroup))
            {
                throw new EmptyArgumentException("UserGroup");
            }

            // A password is required even when IsWindowsAuthenticated is true, because the checks
            // above do not look at that flag; the trailing constant is passed unchanged.
            _businessObject.AddUser(_session.ServerName, request.Code, request.Title, request.Password, request.UserGroup,
                request.IsWindowsAuthenticated, AppConstants.Magic2);
        }

        /// <summary>
        /// Add a new usergroup
        /// </summary>
        /// <param name="usergroup">usergroup</param>
        public void AddUserGroup(UserGroup usergroup)
        {
            if (usergroup == null)
            {
                throw new ArgumentNullException("usergroup");
            }

            if (string.IsNullOrWhiteSpace(usergroup.Code))
            {
                throw new EmptyArgumentException("Code");
            }

            if (string.IsNullOrWhiteSpace(usergroup.Title))
            {
                throw new EmptyArgumentException("Title");
            }

            // PasswordExpiry and PasswordWarningExpiry go through without range checks, and the
            // group's Id is not sent; the same trailing constant as AddUser is appended.
            _businessObject.AddUserGroup(_session.ServerName, usergroup.Code, usergroup.Title, usergroup.PasswordExpiry, usergroup.PasswordWarningExpiry, AppConstants.Magic2);
        }

        /// <summary>
        /// Get all security roles
        /// </summary>
        /// <returns>List of security roles</returns>
        public List<SecurityRole> SecurityRoleList()
        {
            Log.Debug("Loading security roles");
            // No try/catch here, so as in AllUsersList an exception from SecurityRoleList reaches
            // the caller unwrapped.
            data.DataSet result = _businessObject.SecurityRoleList(_session.ServerName);

            if (result == null || result.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load security roles");
            }

            // ROLE and DESCRIPTION map to Name and Description; a DBNull in either becomes a null
            // string rather than an error.
            return result.Tables[0].ToList(row => new SecurityRole
            {
                Name = row.Field<string>("ROLE"),
                Description = row.Field<string>("DESCRIPTION")
            });
        }

        /// <summary>
        /// Gets the description for a security role
        /// </summary>
        /// <param name="roleName">roleName</param>
        /// <returns>Description of the role</returns>
        public string SecurityRoleDescription(string roleName)
        {
            if (string.IsNullOrWhiteSpace(roleName))
            {
                throw new EmptyArgumentException("roleName");
            }

            // A blank role name is rejected before the lookup; the description comes back as
            // returned by the business object.
            return _businessObject.SecurityRoleDescription(_session.ServerName, roleName);
        }

        /// <summary>
        /// Sets the description of a security role
        /// </summary>
        /// <param name="roleName">roleName</param>
        /// <param name="description">description</param>
        public void SetSecurityRoleDescription(string roleName, string description)
        {
            if (string.IsNullOrWhiteSpace(roleName))
            {
                throw new EmptyArgumentException("roleName");
            }

            // A blank description is rejected, so this method cannot set a description to empty or
            // whitespace.
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new EmptyArgumentException("description");
            }

            _businessObject.SetSecurityRoleDescription(_session.ServerName, roleName, description);
        }

        /// <summary>
        /// Gets all the usergroups
        /// </summary>
        /// <returns>List of usergroups</returns>
        public List<UserGroup> UsergroupList()
        {
            Log.Debug("Loading usergroups");
            List<UserGroup> userGroups;

            // The statement lists five columns of M_USERGROUP and no filter, so every row of the
            // table is returned.
            using (MelretixSqlHelper sqlSelect = new MelretixSqlHelper("PSFSYSTEM"))
            {
                sqlSelect.AddStatement(MelretixSqlHelper.TypeOfStatement.Select);
                sqlSelect.AddField("ID");
                sqlSelect.AddField("USERGROUP");
                sqlSelect.AddField("TITLE");
                sqlSelect.AddField("PWEXP");
                sqlSelect.AddField("WARNEXPIRY");
                sqlSelect.AddTable("M_USERGROUP");

                // The DAL gets the session before the reader is opened; the nested using blocks
                // dispose the reader, then the DAL, then the helper, after the list has been
                // built.
                using (MELRETIXNetDal sqlDal = new MELRETIXNetDal())
                {
                    sqlDal.SetSession(_session);
                    using (SqlDataReader sqlReader = sqlDal.GetDatareader(sqlSelect))
                    {
                        // The list is built inside the reader's using block, so all rows are read
                        // before it closes. Each value goes through ToString, so a DBNull becomes
                        // "": the text columns then give "" instead of null, and
                        // Convert.ToInt32("") throws FormatException. A PWEXP of 90 comes back as
                        // 90.
                        userGroups = sqlReader.ToList(record => new UserGroup
                        {
                            Id = Convert.ToInt32(record["ID"].ToString()),
                            Code = record["USERGROUP"].ToString(),
                            Title = record["TITLE"].ToString(),
                            PasswordExpiry = Convert.ToInt32(record["PWEXP"].ToString()),
                            PasswordWarningExpiry = Convert.ToInt32(record["WARNEXPIRY"].ToString())
                        });
                    }
                }
            }

            return userGroups;
        }

        /// <summary>
        /// Get usergroup security roles
        /// </summary>
        /// <param name="userGroup">userGroup</param>
        /// <returns>List of security roles</returns>
        public List<SecurityRole> UsergroupRoleList(string userGroup)
        {
            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            Log.Debug("Loading usergroup roles");
            // Roles are read for the session's ActiveDatabase, while AddRoleToGroup and
            // RemoveRoleFromGroup take the database as an argument.
            data.DataSet result = _businessObject.UsergroupRoleList(_session.ServerName, _session.ActiveDatabase, userGroup);

            if (result == null || result.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load usergroup roles");
            }

            return result.Tables[0].ToList(row => new SecurityRole
            {
                Name = row.Field<string>("ROLE"),
                Description = row.Field<string>("DESCRIPTION")
            });
        }

        /// <summary>
        /// Add a security role to usergroup
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="userGroup">userGroup</param>
        /// <param name="role">role</param>
        public void AddRoleToGroup(string database, string userGroup, string role)
        {
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }

            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            if (string.IsNullOrWhiteSpace(role))
            {
                throw new EmptyArgumentException("role");
            }

            // All three values must be non-blank; nothing here checks that the role exists or
            // whether the group already holds it.
            _businessObject.AddRoleToGroup(_session.ServerName, database, userGroup, role);
        }

        /// <summary>
        /// Remove a security role from usergroup
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="userGroup">userGroup</param>
        /// <param name="role">role</param>
        public void RemoveRoleFromGroup(string database, string userGroup, string role)
        {
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }

            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            if (string.IsNullOrWhiteSpace(role))
            {
                throw new EmptyArgumentException("role");
            }

            // Same checks and argument order as AddRoleToGroup.
            _businessObject.RemoveRoleFromGroup(_session.ServerName, database, userGroup, role);
        }

        /// <summary>
        /// Checks if a code is valid
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>true if is valid</returns>
        public bool IsCodeValid(CodeValidationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (string.IsNullOrWhiteSpace(request.Code))
            {
                throw new EmptyArgumentException("Code");
            }

            // A null SecondaryRegex is sent as string.Empty; MinimumLength and MaximumLength are
            // passed unchecked, even when the minimum exceeds the maximum.
            var secondaryRegex = request.SecondaryRegex ?? string.Empty;
            return _businessObject.IsCodeValidPattern(request.Code, request.MinimumLength, request.MaximumLength, secondaryRegex);
        }

        /// <summary>
        /// Is event engine enabled
        /// </summary>
        /// <param name="databaseName">databaseName</param>
        /// <returns>true if is enabled</returns>
        public bool IsEventEngineEnabled(string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new EmptyArgumentException("databaseName");
            }

            // Whether the engine is enabled is asked for the named database, not the session's
            // ActiveDatabase.
            return _businessObject.IsEventEngineEnabled(_session.ServerName, databaseName);
        }

        /// <summary>
        /// Validate an IBAN
        /// </summary>
        /// <param name="codeToValidate">codeToValidate</param>
        /// <returns>true if is valid</returns>
        public bool IsIBANValid(string codeToValidate)
        {
            // The IBAN and mod97 methods take no server name and pass only the text to the
            // business object.
            if (string.IsNullOrWhiteSpace(codeToValidate))
            {
                throw new EmptyArgumentException("codeToValidate");
            }

            return _businessObject.ValidateIBAN(codeToValidate);
        }

        /// <summary>
        /// Validate mod97
        /// </summary>
        /// <param name="textToValidate">textToValidate</param>
        /// <returns>true if is valid</returns>
        public bool IsValidMod97(string textToValidate)
        {
            if (string.IsNullOrWhiteSpace(textToValidate))
            {
                throw new EmptyArgumentException("textToValidate");
            }

            // A blank text is rejected; any other text is handed on as given.
            return _businessObject.ValidateMod97(textToValidate);
        }

        /// <summary>
        /// Fix an IBAN
        /// </summary>
        /// <param name="codeToFix">codeToFix</param>
        /// <returns>Fixed IBAN</returns>
        public string FixIBAN(string codeToFix)
        {
            if (string.IsNullOrWhiteSpace(codeToFix))
            {
                throw new EmptyArgumentException("codeToFix");
            }

            // Returns whatever FixIBAN produces.
            return _businessObject.FixIBAN(codeToFix);
        }

        /// <summary>
        /// Format an IBAN
        /// </summary>
        /// <param name="codeToFormat">codeToFormat</param>
        /// <returns>Formatted IBAN</returns>
        public string FormatIBAN(string codeToFormat)
        {
            if (string.IsNullOrWhiteSpace(codeToFormat))
            {
                throw new EmptyArgumentException("codeToFormat");
            }

            // Returns whatever FormatIBAN produces.
            return _businessObject.FormatIBAN(codeToFormat);
        }

        /// <summary>
        /// This method is reserved
        /// </summary>
        /// <param name="key1">key1</param>
        /// <param name="key2">key2</param>
        /// <param name="key3">key3</param>
        public string Reserved1(int key1, string key2, int key3)
        {
            // key1 and key3 must both equal their constants, or FrameworkException is thrown and
            // the business object is never called; key2 is not checked and is passed as given.
            if (key1 != AppConstants.Magic || key3 != AppConstants.Magic2)
            {
                throw new FrameworkException("Reserved for future use");
            }

            return _businessObject.Reserved1(key1, key2, key3);
        }

        /// <summary>
        /// This method is reserved
        /// </summary>
        /// <param name="key1">key1</param>
        /// <param name="key2">key2</param>
        /// <param name="key3">key3</param>
        public string Reserved2(int key1, string key2, int key3)
        {
            if (key1 != AppConstants.Magic || key3 != AppConstants.Magic2)
            {
                throw new FrameworkException("Reserved for future use");
            }

            // Same check and the same argument order as Reserved1.
            return _businessObject.Reserved2(key1, key2, key3);
        }

        /// <summary>
        /// Does a user have a security role
        /// </summary>
        /// <param name="roleName">roleName</param>
        /// <returns>true if user has role</returns>
        public bool CurrentUserHasRole(string roleName)
        {
            // Uses IsNullOrEmpty, so whitespace-only names such as " " are passed on. An empty
            // string raises ArgumentNullException, not the EmptyArgumentException used elsewhere.
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            // Answered by the session itself rather than the business object, so no server name is
            // passed.
            return _session.UserHasSecurityRole(roleName);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The public method runs the shared cleanup with disposing set to true and then
            // suppresses finalization of this object.
            Log.Verbose("Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // With disposing false nothing is released. There is no flag, so a second Dispose call
            // disposes the session again.
            if (disposing)
            {
                Log.Verbose("Disposing session");
                // Disposes only the session.
                _session?.Dispose();
            }
        }
    }
}
