/*
 * Exposes system-level operations under the System prefix, each forwarded unchanged to an injected
 * system service that the controller disposes along with itself. The operations cover credential
 * checks, user groups and access levels, server and database queries, settings, logon audit flags,
 * user titles, sequence numbers, security roles, and code and IBAN checks. Most queries and
 * several writes use GET with values in route segments. Credentials, settings, new user groups and
 * code validation travel in POST bodies. CurrentUserHasRole is the only action here that checks
 * its own input.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Requests;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("System")]
  public class SolverenSystemController : ApiController
  {
    private readonly ISystemService _systemService;

    public SolverenSystemController(ISystemService systemService)
    {
      _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
    }

    /// <summary>
    /// The service's int result is returned as is; the controller gives the value no meaning of its
    /// own.
    /// </summary>
    [HttpPost]
    [Route("ValidateCredentials")]
    public int ValidateCredentials(Credentials credentials)
    {
      return _systemService.ValidateCredentials(credentials);
    }

    [HttpGet]
    [Route("GetUsersGroup/{userId=}")]
    public string GetUsersGroup(string userId)
    {
      return _systemService.GetUsersGroup(userId);
    }

    [HttpGet]
    [Route("CheckDatabaseAccess/{database=}/{userGroup=}")]
    public AllowedAccess CheckDatabaseAccess(string database, string userGroup)
    {
      return _systemService.DatabaseAccess(database, userGroup);
    }

    /// <summary>
    /// Two overloads share the UserGroupAccessLevel name. Routing picks this one for two segments
    /// and the next for three, where the company is passed on as a third argument.
    /// </summary>
    [HttpGet]
    [Route("UserGroupAccessLevel/{database=}/{userGroup=}")]
    public int UserGroupAccessLevel(string database, string userGroup)
    {
      return _systemService.GroupAccessLevel(database, userGroup);
    }

    [HttpGet]
    [Route("UserGroupAccessLevel/{database=}/{userGroup=}/{company=}")]
    public int UserGroupAccessLevel(string database, string userGroup, string company)
    {
      return _systemService.GroupAccessLevel(database, userGroup, company);
    }

    /// <summary>
    /// The timeout segment has an int constraint, so a non-numeric value does not match this route.
    /// </summary>
    [HttpGet]
    [Route("CheckServerExists/{server=}/{timeoutSecs:int=}")]
    public bool CheckServerExists(string server, int timeoutSecs)
    {
      return _systemService.ServerExists(server, timeoutSecs);
    }

    [HttpGet]
    [Route("GetDatabaseVersion/{database=}")]
    public int GetDatabaseVersion(string database)
    {
      return _systemService.DatabaseVersion(database);
    }

    [HttpGet]
    [Route("IsUserWindowsAuthenticated/{userId=}")]
    public bool IsUserWindowsAuthenticated(string userId)
    {
      return _systemService.IsUserWindowsAuthenticated(userId);
    }

    [HttpGet]
    [Route("CheckUserExists/{userId=}")]
    public bool CheckUserExists(string userId)
    {
      return _systemService.CheckUserExists(userId);
    }

    [HttpGet]
    [Route("CheckUserExistsAndIsActive/{userId=}")]
    public bool CheckUserExistsAndIsActive(string userId)
    {
      return _systemService.CheckUserExistsAndIsActive(userId);
    }

    /// <summary>
    /// Global and database settings share LoadSettingRequest and SaveSettingRequest. Only the route
    /// decides which service method receives the body.
    /// </summary>
    [HttpPost]
    [Route("LoadGlobalSetting")]
    public string LoadGlobalSetting(LoadSettingRequest request)
    {
      return _systemService.LoadGlobalSetting(request);
    }
    
    [HttpPost]
    [Route("LoadDatabaseSetting")]
    public string LoadDatabaseSetting(LoadSettingRequest request)
    {
      return _systemService.LoadDatabaseSetting(request);
    }

    [HttpPost]
    [Route("SaveGlobalSetting")]
    public void SaveGlobalSetting(SaveSettingRequest request)
    {
      _systemService.SaveGlobalSetting(request);
    }

    [HttpPost]
    [Route("SaveDatabaseSetting")]
    public void SaveDatabaseSetting(SaveSettingRequest request)
    {
      _systemService.SaveDatabaseSetting(request);
    }

    [HttpGet]
    [Route("AuditLogons")]
    public bool AuditLogons()
    {
      return _systemService.AuditLogons();
    }
    
    /// <summary>
    /// Flag changes arrive as GET requests with the bool in the route, and Web API binds the
    /// segment text to bool before the call.
    /// </summary>
    [HttpGet]
    [Route("SetAuditLogons/{value=}")]
    public void SetAuditLogons(bool value)
    {
      _systemService.SetAuditLogons(value);
    }

    [HttpGet]
    [Route("AuditFailedLogons")]
    public bool AuditFailedLogons()
    {
      return _systemService.AuditFailedLogons();
    }
    
    [HttpGet]
    [Route("SetAuditFailedLogons/{value=}")]
    public void SetAuditFailedLogons(bool value)
    {
      _systemService.SetAuditFailedLogons(value);
    }

    /// <summary>
    /// The new title comes from a route segment. A title containing a slash would split into an
    /// extra segment and not match this route. The service's bool result is returned.
    /// </summary>
    [HttpGet]
    [Route("ChangeUserTitle/{userId=}/{newTitle=}")]
    public bool ChangeUserTitle(string userId, string newTitle)
    {
      return _systemService.ChangeUserTitle(userId, newTitle);
    }

    [HttpGet]
    [Route("UserTitle/{userId=}")]
    public string UserTitle(string userId)
    {
      return _systemService.UserTitle(userId);
    }

    /// <summary>
    /// Both segments bind to enums, ApplicationModes and TableNames, so the route text must convert
    /// to a member of each enum.
    /// </summary>
    [HttpGet]
    [Route("TableName/{applicationMode=}/{tableName=}")]
    public string TableName(ApplicationModes applicationMode, TableNames tableName)
    {
      return _systemService.TableName(applicationMode, tableName);
    }
    
    [HttpGet]
    [Route("SoftwareBuild")]
    public int SoftwareBuild()
    {
      return _systemService.SoftwareBuild();
    }

    /// <summary>
    /// Without a segment, the parameterless service overload is called. With a segment, the
    /// overload taking the user group is called.
    /// </summary>
    [HttpGet]
    [Route("DatabaseList")]
    public List<Database> DatabaseList()
    {
      return _systemService.DatabaseList();
    }

    [HttpGet]
    [Route("DatabaseList/{userGroup=}")]
    public List<Database> DatabaseList(string userGroup)
    {
      return _systemService.DatabaseList(userGroup);
    }

    [HttpGet]
    [Route("DatabaseFromId/{id:int=}")]
    public string DatabaseFromId(int id)
    {
      return _systemService.DatabaseFromId(id);
    }

    [HttpGet]
    [Route("GetSequenceNumber/{sequenceName=}")]
    public int GetSequenceNumber(string sequenceName)
    {
      return _systemService.GetSequenceNumber(sequenceName);
    }

    /// <summary>
    /// The string segment named sequenceNumber and the int valueToRelease are forwarded in that
    /// order, and the bool comes from the service.
    /// </summary>
    [HttpGet]
    [Route("UndoSequenceNumber/{sequenceNumber=}/{valueToRelease:int=}")]
    public bool UndoSequenceNumber(string sequenceNumber, int valueToRelease)
    {
      return _systemService.UndoSequenceNumber(sequenceNumber, valueToRelease);
    }

    /// <summary>
    /// Unlike the role edits below, which are GET calls built from route segments, a new user group
    /// arrives as a POST body.
    /// </summary>
    [HttpPost]
    [Route("AddUserGroup")]
    public void AddUserGroup(UserGroup userGroup)
    {
      _systemService.AddUserGroup(userGroup);
    }

    [HttpGet]
    [Route("SecurityRoleList")]
    public List<SecurityRole> SecurityRoleList()
    {
      return _systemService.SecurityRoleList();
    }

    [HttpGet]
    [Route("SecurityRoleDescription/{roleName=}")]
    public string SecurityRoleDescription(string roleName)
    {
      return _systemService.SecurityRoleDescription(roleName);
    }

    [HttpGet]
    [Route("SetSecurityRoleDescription/{roleName=}/{description=}")]
    public void SetSecurityRoleDescription(string roleName, string description)
    {
      _systemService.SetSecurityRoleDescription(roleName, description);
    }

    /// <summary>
    /// The routes use UserGroup while the service methods are spelled Usergroup; each route maps to
    /// exactly one service method.
    /// </summary>
    [HttpGet]
    [Route("UserGroupList")]
    public List<UserGroup> UserGroupList()
    {
      return _systemService.UsergroupList();
    }

    [HttpGet]
    [Route("UserGroupRoleList/{userGroup=}")]
    public List<SecurityRole> UserGroupRoleList(string userGroup)
    {
      return _systemService.UsergroupRoleList(userGroup);
    }

    /// <summary>
    /// Role changes on a group are GET calls keyed by database, user group and role name, all taken
    /// from the path.
    /// </summary>
    [HttpGet]
    [Route("AddRoleToGroup/{database=}/{userGroup=}/{roleName=}")]
    public void AddRoleToGroup(string database, string userGroup, string roleName)
    {
      _systemService.AddRoleToGroup(database, userGroup, roleName);
    }

    [HttpGet]
    [Route("RemoveRoleFromGroup/{database=}/{userGroup=}/{roleName=}")]
    public void RemoveRoleFromGroup(string database, string userGroup, string roleName)
    {
      _systemService.RemoveRoleFromGroup(database, userGroup, roleName);
    }

    [HttpPost]
    [Route("IsCodeValid")]
    public bool IsCodeValid(CodeValidationRequest request)
    {
      return _systemService.IsCodeValid(request);
    }

    [HttpGet]
    [Route("IsEventEngineEnabled/{databaseName=}")]
    public bool IsEventEngineEnabled(string databaseName)
    {
      return _systemService.IsEventEngineEnabled(databaseName);
    }

    /// <summary>
    /// The IBAN and mod-97 routes pass the code segment through unchanged. The Fix and Format
    /// routes return the service's string instead of a bool.
    /// </summary>
    [HttpGet]
    [Route("IsIBANValid/{code=}")]
    public bool IsIBANValid(string code)
    {
      return _systemService.IsIBANValid(code);
    }

    [HttpGet]
    [Route("IsValidMod97/{code=}")]
    public bool IsValidMod97(string code)
    {
      return _systemService.IsValidMod97(code);
    }

    [HttpGet]
    [Route("FixIBAN/{code=}")]
    public string FixIBAN(string code)
    {
      return _systemService.FixIBAN(code);
    }

    [HttpGet]
    [Route("FormatIBAN/{code=}")]
    public string FormatIBAN(string code)
    {
      return _systemService.FormatIBAN(code);
    }

    /// <summary>
    /// The empty check runs before the service is asked, so a missing role name becomes an
    /// ArgumentNullException and the service is never called.
    /// </summary>
    [HttpGet]
    [Route("CurrentUserHasRole/{roleName=}")]
    public bool CurrentUserHasRole(string roleName)
    {
      if (string.IsNullOrEmpty(roleName))
      {
        throw new ArgumentNullException(nameof(roleName));
      }

      return _systemService.CurrentUserHasRole(roleName);
    }
    
    /// <summary>
    /// Releases the system service along with the controller; the constructor already guarantees
    /// the field is set.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _systemService?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
