-- System database (PSFSYSTEM) of Braremex: the tables of MelretixSystemDataContext
-- (Braremex.Data/src/MelretixSystem/Mappings) and M_USERGROUP, which SystemService reads directly.
-- Create the database, then run this script in it:  CREATE DATABASE PSFSYSTEM;  USE PSFSYSTEM;
-- Strings the mappings leave unbounded are varchar(max); string key columns are varchar(128).
-- The legacy engine (stubs/MELRETIXNetObjects) keeps its users, user groups, databases, their access and its
-- global settings here; the seed rows at the end are what it starts with.

CREATE TABLE dbo.MELRETIX_SESSIONS (
    Token varchar(128) NOT NULL,
    Created datetime NOT NULL,
    Expires datetime NOT NULL,
    Server varchar(max) NOT NULL,
    UserID varchar(max) NOT NULL,
    UserGroup varchar(max) NULL,
    UserTitle varchar(max) NOT NULL,
    DatabaseName varchar(max) NOT NULL,
    CompanyCode varchar(max) NOT NULL,
    IPAddress varchar(max) NOT NULL,
    LocationCode varchar(max) NULL,
    IsAdminUser bit NOT NULL,
    IsSuperUser bit NOT NULL,
    CONSTRAINT PK_MELRETIX_SESSIONS PRIMARY KEY (Token)
);

-- The EF key of SystemSetting is (SETTINGCLASS, SETTINGVALUE, USERID); a stored setting is one row per
-- class, setting and user. The engine keeps its global settings here (MELRETIXNetSystem.Settings with no
-- database), the logon-audit flags (class MELRETIX_SYSTEM: AUDITLOGONS, AUDITFAILEDLOGONS, 'Y' or 'N') and the
-- descriptions of security roles (class MELRETIX_SECURITYROLE: SETTING is the role).
CREATE TABLE dbo.MELRETIX_SETTINGS (
    SETTINGCLASS varchar(50) NOT NULL,
    SETTING varchar(50) NOT NULL,
    USERID varchar(24) NOT NULL,
    SETTINGVALUE varchar(2000) NOT NULL,
    CONSTRAINT PK_MELRETIX_SETTINGS PRIMARY KEY (SETTINGCLASS, SETTING, USERID)
);

CREATE TABLE dbo.MELRETIX_TASKS (
    Id int IDENTITY(1,1) NOT NULL,
    USERID varchar(max) NULL,
    TASKDATE datetime NOT NULL,
    TEXT varchar(max) NULL,
    HYPERLINK varchar(max) NULL,
    CONSTRAINT PK_MELRETIX_TASKS PRIMARY KEY (Id)
);

-- The company databases; EVENTENGINE answers MELRETIXNetSystem.IsEventEngineEnabled, and a DISABLED
-- database is not listed and cannot be signed in to.
CREATE TABLE dbo.M_DATABASE (
    Id int IDENTITY(1,1) NOT NULL,
    NAME varchar(max) NOT NULL,
    VERSION smallint NOT NULL,
    TITLE varchar(max) NOT NULL,
    DISABLED bit NOT NULL,
    EVENTENGINE bit NOT NULL,
    CONSTRAINT PK_M_DATABASE PRIMARY KEY (Id)
);

-- The access of a user group (GROUP_ID = M_USERGROUP.ID) to a database (DATABASE_ID = M_DATABASE.Id):
-- ALLOWED_ACCESS answers GetAllowedAccess and ACCESS_LEVEL GetGroupAccessLevel (0 none, 1 select, 2 update,
-- 3 full). A row whose APPLICATION is '' holds for every application; one naming the application wins over it.
-- No row: no access.
CREATE TABLE dbo.M_DATABASEACCESS (
    Id int IDENTITY(1,1) NOT NULL,
    DATABASE_ID int NOT NULL,
    GROUP_ID int NOT NULL,
    APPLICATION varchar(max) NOT NULL,
    ACCESS_LEVEL int NOT NULL,
    ALLOWED_ACCESS int NOT NULL,
    CONSTRAINT PK_M_DATABASEACCESS PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_USER (
    Id int IDENTITY(1,1) NOT NULL,
    USERID varchar(max) NOT NULL,
    GROUP_ID int NOT NULL,
    TITLE varchar(max) NOT NULL,
    EMAILADDR varchar(max) NULL,
    WINAUTH bit NOT NULL,
    ACTIVE bit NOT NULL,
    -- Not mapped in EF; kept by the engine for sign-in and password changes. PWHASH is the SHA-256 of the
    -- password (UTF-8) in lower-case hex; '' lets nobody in. The password is expired when PWEXPIRED is set
    -- (it must be changed) or when PWCHANGED is older than the PWEXP days of the user's group (0 = never).
    -- DEFCOMPANY is the company the user signs in to when none is preferred.
    PWHASH varchar(64) NOT NULL DEFAULT '',
    PWCHANGED datetime NULL,
    PWEXPIRED bit NOT NULL DEFAULT 0,
    DEFCOMPANY varchar(12) NOT NULL DEFAULT '',
    CONSTRAINT PK_M_USER PRIMARY KEY (Id)
);

-- Not mapped in EF: read by SystemService.UsergroupList (SELECT ID, USERGROUP, TITLE, PWEXP, WARNEXPIRY).
-- M_USER.GROUP_ID and M_DATABASEACCESS.GROUP_ID hold its ID. PWEXP: days a password lasts (0 = for ever);
-- WARNEXPIRY: days of warning before; ADMIN: the group's users are administrators.
CREATE TABLE dbo.M_USERGROUP (
    ID int IDENTITY(1,1) NOT NULL,
    USERGROUP varchar(24) NOT NULL,
    TITLE varchar(40) NOT NULL,
    PWEXP int NOT NULL DEFAULT 0,
    WARNEXPIRY int NOT NULL DEFAULT 0,
    ADMIN bit NOT NULL DEFAULT 0,
    CONSTRAINT PK_M_USERGROUP PRIMARY KEY (ID)
);

-- Seed rows: what the legacy engine starts with. The tables are new, so the ids are 1, 2, … in this order
-- (groups ADMIN 1 and USERS 2, database DEMO 1, users SUPADMIN 1 … SYEXPIRED 4). Passwords: SUPADMIN Supadmin1,
-- DEMO Demo1, SYUSER Syuser1, SYEXPIRED Syexpired1 (expired: it must be changed before signing in).
INSERT INTO dbo.M_USERGROUP (USERGROUP, TITLE, PWEXP, WARNEXPIRY, ADMIN) VALUES
    ('ADMIN', 'Administrators', 0, 0, 1),
    ('USERS', 'Users', 90, 10, 0);

INSERT INTO dbo.M_DATABASE (NAME, VERSION, TITLE, DISABLED, EVENTENGINE) VALUES ('DEMO', 1, 'Demo database', 0, 0);

INSERT INTO dbo.M_DATABASEACCESS (DATABASE_ID, GROUP_ID, APPLICATION, ACCESS_LEVEL, ALLOWED_ACCESS) VALUES
    (1, 1, '', 3, 3),
    (1, 2, '', 2, 2);

INSERT INTO dbo.M_USER (USERID, GROUP_ID, TITLE, EMAILADDR, WINAUTH, ACTIVE, PWHASH, PWCHANGED, PWEXPIRED, DEFCOMPANY) VALUES
    ('SUPADMIN', 1, 'System administrator', NULL, 0, 1, '625e4932733cb7b8afde4d36c3c5e97bfcec265a4203ac1178c8155f112e600d', GETDATE(), 0, 'DEMO'),
    ('DEMO', 2, 'Demo user', NULL, 0, 1, 'da5ef8c5467b0df0b0569896ce94471be3b55918eebc7373259c30aae8ff8e60', GETDATE(), 0, 'DEMO'),
    ('SYUSER', 2, 'System jobs user', NULL, 0, 1, 'b31f291e1f3ec156da5ea5bfcb244ca7540d009c924959cc6137f63a4e504482', GETDATE(), 0, 'DEMO'),
    ('SYEXPIRED', 2, 'System jobs expired user', NULL, 0, 1, '7f7dddd23a705d28edc7cb10d2aa32f5af9e91432a2f4440be63002dd8dd3463', GETDATE(), 1, 'DEMO');

INSERT INTO dbo.MELRETIX_SETTINGS (SETTINGCLASS, SETTING, USERID, SETTINGVALUE) VALUES
    ('MELRETIX_SYSTEM', 'AUDITLOGONS', '', 'N'),
    ('MELRETIX_SYSTEM', 'AUDITFAILEDLOGONS', '', 'N');
