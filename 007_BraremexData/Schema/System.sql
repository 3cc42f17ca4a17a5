-- System database (PSFSYSTEM) of Braremex: the tables of MelretixSystemDataContext
-- (007_BraremexData/src/MelretixSystem/Mappings) and M_USERGROUP, which SystemService reads directly.
-- Create the database, then run this script in it:  CREATE DATABASE PSFSYSTEM;  USE PSFSYSTEM;
-- Strings the mappings leave unbounded are varchar(max); string key columns are varchar(128).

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
-- class, setting and user.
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

CREATE TABLE dbo.M_DATABASE (
    Id int IDENTITY(1,1) NOT NULL,
    NAME varchar(max) NOT NULL,
    VERSION smallint NOT NULL,
    TITLE varchar(max) NOT NULL,
    DISABLED bit NOT NULL,
    EVENTENGINE bit NOT NULL,
    CONSTRAINT PK_M_DATABASE PRIMARY KEY (Id)
);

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
    CONSTRAINT PK_M_USER PRIMARY KEY (Id)
);

-- Not mapped in EF: read by SystemService.UsergroupList (SELECT ID, USERGROUP, TITLE, PWEXP, WARNEXPIRY).
-- M_USER.GROUP_ID and M_DATABASEACCESS.GROUP_ID hold its ID.
CREATE TABLE dbo.M_USERGROUP (
    ID int IDENTITY(1,1) NOT NULL,
    USERGROUP varchar(24) NOT NULL,
    TITLE varchar(40) NOT NULL,
    PWEXP int NOT NULL DEFAULT 0,
    WARNEXPIRY int NOT NULL DEFAULT 0,
    CONSTRAINT PK_M_USERGROUP PRIMARY KEY (ID)
);
