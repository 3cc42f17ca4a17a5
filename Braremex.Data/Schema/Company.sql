-- Company database of Braremex (one per company database, e.g. DEMO): the tables of StandardDataContext
-- (Braremex.Data/src/Standard/Mappings, keys as the mappings declare, IDENTITY where EF expects the key to
-- be generated), the budget amounts table D_BUDGET, the table type SOURCEIDS and the stored procedures the
-- code calls.
-- Create the database, then run this script in it:  CREATE DATABASE DEMO;  USE DEMO;
-- Strings the mappings leave unbounded are varchar(max); string key columns are varchar(128); decimals are
-- decimal(18, 2), rates decimal(18, 6).

CREATE TABLE dbo.DD_NOMINALSPLIT (
    ID int IDENTITY(1,1) NOT NULL,
    DETAIL_ID int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    DOCNUM int NOT NULL,
    REFNO int NOT NULL,
    ACCOUNT varchar(max) NULL,
    LEDGER varchar(max) NULL,
    NOMINAL varchar(max) NOT NULL,
    RATE decimal(18, 6) NOT NULL,
    TYPE varchar(max) NULL,
    UPCOUNT int NOT NULL,
    VALUE decimal(18, 2) NOT NULL,
    NOMINAL_ID int NOT NULL,
    ACCOUNT_ID int NOT NULL,
    NOMINAL_DB_ID int NOT NULL,
    AUTHUSER varchar(max) NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_DD_NOMINALSPLIT PRIMARY KEY (ID)
);

CREATE TABLE dbo.DD_STOCKNOMSPLIT (
    Id int IDENTITY(1,1) NOT NULL,
    STOCKTYPE varchar(max) NOT NULL,
    STOCKITEM varchar(max) NOT NULL,
    NOMINAL varchar(max) NOT NULL,
    NOMINAL_ID int NOT NULL,
    NOMINAL_DB_ID int NOT NULL,
    LEDGER varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    ACCOUNT_ID int NOT NULL,
    RATE decimal(18, 6) NOT NULL,
    UPCOUNT int NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    ITEMTYPE varchar(max) NOT NULL,
    CONSTRAINT PK_DD_STOCKNOMSPLIT PRIMARY KEY (Id)
);

CREATE TABLE dbo.DP_DETAILREF (
    REFNOFROM int NOT NULL,
    REFNOTO int NOT NULL,
    LINKQTY decimal(18, 2) NULL,
    CONSTRAINT PK_DP_DETAILREF PRIMARY KEY (REFNOFROM, REFNOTO)
);

CREATE TABLE dbo.DP_DETAILS (
    Id int IDENTITY(1,1) NOT NULL,
    DOC_ID int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    DOCNUM int NOT NULL,
    REFNO int NOT NULL,
    DOCDATE datetime NULL,
    NOMINAL varchar(max) NULL,
    PNOMINAL varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    PACCOUNT varchar(max) NULL,
    BUDGETCODE varchar(max) NULL,
    DESCRIPTION varchar(max) NULL,
    DUEDATE datetime NULL,
    ITEMSPERBATCH decimal(18, 2) NULL,
    PRICEPERBATCH decimal(18, 2) NULL,
    QUANTITY decimal(18, 2) NULL,
    DETAILSTATUS varchar(max) NULL,
    STOCKITEM varchar(max) NULL,
    STOCKTYPE varchar(max) NULL,
    TAXTYPE varchar(max) NULL,
    TOTALCOST decimal(18, 2) NULL,
    UNIT varchar(max) NULL,
    POPSTATUS varchar(max) NULL,
    ACTIONEDQTY decimal(18, 2) NULL,
    DISCOUNTAMOUNT decimal(18, 2) NULL,
    DISCOUNTRATE decimal(18, 6) NULL,
    INPUTDATE datetime NOT NULL,
    INPUTTIME datetime NOT NULL,
    PERSON varchar(max) NULL,
    SHOWPRICES varchar(max) NULL,
    USERFIELD1 varchar(max) NULL,
    USERFIELD2 varchar(max) NULL,
    USERFIELD3 varchar(max) NULL,
    UPCOUNT int NOT NULL,
    USERID varchar(max) NOT NULL,
    VATRATE decimal(18, 6) NULL,
    AUTHUSER varchar(max) NULL,
    COMMID int NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    PERIOD varchar(max) NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    CONSTRAINT PK_DP_DETAILS PRIMARY KEY (Id)
);

CREATE TABLE dbo.DP_DETAIL_USERFIELDS (
    ID int IDENTITY(1,1) NOT NULL,
    DETAIL_ID int NOT NULL,
    USERFIELD_ID int NOT NULL,
    USERFIELD_VALUE varchar(max) NOT NULL,
    CONSTRAINT PK_DP_DETAIL_USERFIELDS PRIMARY KEY (ID)
);

CREATE TABLE dbo.DP_DOCUSERSTATUS (
    SQSUSERGROUP varchar(128) NOT NULL,
    DOCTYPE varchar(128) NOT NULL,
    POPSTATUS varchar(128) NOT NULL,
    VIEWDOC varchar(max) NULL,
    ALLOCATE varchar(max) NULL,
    PRINTDOC varchar(max) NULL,
    BUDGET varchar(max) NULL,
    YTD_BUDGET varchar(max) NOT NULL,
    AMOUNT decimal(18, 2) NOT NULL,
    THRESHOLD decimal(18, 2) NOT NULL,
    CONSTRAINT PK_DP_DOCUSERSTATUS PRIMARY KEY (SQSUSERGROUP, DOCTYPE, POPSTATUS)
);

CREATE TABLE dbo.DP_STOCKITEM (
    STOCKTYPE varchar(128) NOT NULL,
    STOCKITEM varchar(128) NOT NULL,
    ACCOUNT varchar(max) NULL,
    ITEMSPERBATCH decimal(18, 2) NOT NULL,
    LEADTIME decimal(18, 2) NOT NULL,
    LEDGER varchar(max) NULL,
    NOTES varchar(max) NULL,
    ORDERECO decimal(18, 2) NOT NULL,
    ORDERMIN decimal(18, 2) NOT NULL,
    PREFSUPPLIER int NOT NULL,
    PRICE decimal(18, 2) NOT NULL,
    PRODUCTREF varchar(max) NULL,
    PRODUCTTITLE varchar(max) NULL,
    QUANTITY decimal(18, 2) NOT NULL,
    TAXTYPE varchar(max) NULL,
    TITLE varchar(max) NULL,
    UNIT varchar(max) NULL,
    UNITDP int NOT NULL,
    COMMID int NOT NULL,
    CONSTRAINT PK_DP_STOCKITEM PRIMARY KEY (STOCKTYPE, STOCKITEM)
);

CREATE TABLE dbo.DS_DETAILREF (
    REFNOFROM int NOT NULL,
    REFNOTO int NOT NULL,
    LINKQTY decimal(18, 2) NULL,
    CONSTRAINT PK_DS_DETAILREF PRIMARY KEY (REFNOFROM, REFNOTO)
);

CREATE TABLE dbo.DS_DETAILS (
    Id int IDENTITY(1,1) NOT NULL,
    DOC_ID int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    DOCNUM int NOT NULL,
    DOCDATE datetime NULL,
    REFNO int NOT NULL,
    NOMINAL varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    LOCATION varchar(max) NULL,
    AMOUNT decimal(18, 2) NULL,
    DESCRIPTION varchar(max) NULL,
    DUEDATE datetime NULL,
    QUANTITY decimal(18, 2) NULL,
    DETAILSTATUS varchar(max) NULL,
    STOCKITEM varchar(max) NULL,
    STOCKTYPE varchar(max) NULL,
    TAXTYPE varchar(max) NULL,
    TOTALAMOUNT decimal(18, 2) NULL,
    UNIT varchar(max) NULL,
    SOPSTATUS varchar(max) NULL,
    ACTIONEDQTY decimal(18, 2) NULL,
    ALLOCATEDQTY decimal(18, 2) NULL,
    BUDGETCODE varchar(max) NULL,
    DISCOUNTAMOUNT decimal(18, 2) NULL,
    DISCOUNTRATE decimal(18, 6) NULL,
    INPUTDATE datetime NULL,
    INPUTTIME datetime NULL,
    PERSON varchar(max) NULL,
    USERFIELD1 varchar(max) NULL,
    USERFIELD2 varchar(max) NULL,
    USERFIELD3 varchar(max) NULL,
    UPCOUNT int NOT NULL,
    USERID varchar(max) NOT NULL,
    VATRATE decimal(18, 6) NULL,
    AUTHUSER varchar(max) NULL,
    COMMID int NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    PERIOD varchar(max) NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    CONSTRAINT PK_DS_DETAILS PRIMARY KEY (Id)
);

CREATE TABLE dbo.DS_STOCKITEM (
    STOCKTYPE varchar(128) NOT NULL,
    STOCKITEM varchar(128) NOT NULL,
    COMMCODE varchar(max) NULL,
    NETMASS decimal(18, 2) NOT NULL,
    PRICE decimal(18, 2) NOT NULL,
    PROCESSTIME decimal(18, 2) NOT NULL,
    PRODUCTREF varchar(max) NULL,
    QUANTITY decimal(18, 2) NOT NULL,
    SUPPUNITS decimal(18, 2) NOT NULL,
    TAXTYPE varchar(max) NULL,
    TITLE varchar(max) NULL,
    UNIT varchar(max) NULL,
    UNITDP int NOT NULL,
    VOLUME decimal(18, 2) NOT NULL,
    COMMID int NOT NULL,
    CONSTRAINT PK_DS_STOCKITEM PRIMARY KEY (STOCKTYPE, STOCKITEM)
);

CREATE TABLE dbo.D_ACCOUNTUSERFIELDS (
    ACCOUNT_ID int NOT NULL,
    USERFIELD_ID int NOT NULL,
    ID int NOT NULL,
    USERFIELD_VALUE varchar(max) NULL,
    CONSTRAINT PK_D_ACCOUNTUSERFIELDS PRIMARY KEY (ACCOUNT_ID, USERFIELD_ID)
);

CREATE TABLE dbo.D_ACCTKEYS (
    Id int IDENTITY(1,1) NOT NULL,
    LEDGER varchar(max) NOT NULL,
    ACCOUNT varchar(max) NOT NULL,
    KEYNAME varchar(max) NOT NULL,
    KEYVALUE varchar(max) NOT NULL,
    CONSTRAINT PK_D_ACCTKEYS PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_ATTACHMENTS (
    Id int IDENTITY(1,1) NOT NULL,
    OBJ_TYPE tinyint NOT NULL,
    ROW_ID int NOT NULL,
    FILE_PATH varchar(max) NOT NULL,
    DESCRIPTION varchar(max) NULL,
    NOTES varchar(max) NULL,
    CONSTRAINT PK_D_ATTACHMENTS PRIMARY KEY (Id)
);

-- FromCurrencyCode, ToCurrencyCode and DateRange are unconfigured properties of CurrencyRate that EF maps
-- by convention, so its queries select them.
CREATE TABLE dbo.D_CURRENCY (
    Id int IDENTITY(1,1) NOT NULL,
    FromCurrencyCode varchar(max) NULL,
    ToCurrencyCode varchar(max) NULL,
    DateRange varchar(max) NULL,
    CURRENCY varchar(max) NULL,
    STARTDATE datetime NOT NULL,
    RATE decimal(18, 6) NOT NULL,
    RATEDECIMALS smallint NOT NULL,
    CONSTRAINT PK_D_CURRENCY PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_DETAILS (
    Id int IDENTITY(1,1) NOT NULL,
    DOC_ID int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    DOCNUM int NOT NULL,
    DOCDATE datetime NOT NULL,
    REFNO int NOT NULL,
    NOMINAL varchar(max) NOT NULL,
    LEDGER varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    DESCRIPTION varchar(max) NULL,
    DUEDATE datetime NULL,
    DETAILSTATUS varchar(max) NOT NULL,
    TAXTYPE varchar(max) NULL,
    ACCCURRENCY decimal(18, 2) NOT NULL,
    DOCCURRENCY decimal(18, 2) NOT NULL,
    VALUE decimal(18, 2) NOT NULL,
    NOMCURRENCY decimal(18, 2) NOT NULL,
    USERVALUE decimal(18, 2) NOT NULL,
    ALLOCATION int NOT NULL,
    DISCOUNT decimal(18, 2) NOT NULL,
    HIGHDATE datetime NULL,
    HIGHPERIOD varchar(max) NULL,
    HIGHYEAR varchar(max) NULL,
    INPUTDATE datetime NOT NULL,
    INPUTTIME datetime NOT NULL,
    PAYLIST varchar(max) NULL,
    USERFIELD1 varchar(max) NULL,
    USERFIELD2 varchar(max) NULL,
    USERFIELD3 varchar(max) NULL,
    XACCOUNT varchar(max) NULL,
    XLEDGER varchar(max) NULL,
    AUTHUSER varchar(max) NULL,
    COMMID int NOT NULL,
    TRANSACTIONTYPE tinyint NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    PERIOD varchar(max) NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    CONSTRAINT PK_D_DETAILS PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_DETAIL_USERFIELDS (
    ID int IDENTITY(1,1) NOT NULL,
    DETAIL_ID int NOT NULL,
    USERFIELD_ID int NOT NULL,
    USERFIELD_VALUE varchar(max) NOT NULL,
    CONSTRAINT PK_D_DETAIL_USERFIELDS PRIMARY KEY (ID)
);

CREATE TABLE dbo.D_DOCTYPERANGE (
    Id int IDENTITY(1,1) NOT NULL,
    DOCTYPE varchar(max) NULL,
    RANGETYPE varchar(max) NULL,
    DETAILSTATUS varchar(max) NULL,
    CURRENCY varchar(max) NULL,
    ACCESS int NOT NULL,
    FIRSTNUMBER int NOT NULL,
    NEXTNUMBER int NOT NULL,
    LASTNUMBER int NOT NULL,
    COMMID int NOT NULL,
    CONSTRAINT PK_D_DOCTYPERANGE PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_DOCUMENTSECURITY (
    Id int IDENTITY(1,1) NOT NULL,
    USERGROUP varchar(max) NOT NULL,
    DOCUMENT_TYPE varchar(max) NOT NULL,
    UDI varchar(max) NOT NULL,
    ALLOWED_ACCESS int NOT NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_D_DOCUMENTSECURITY PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_INTERIMDET (
    Id int IDENTITY(1,1) NOT NULL,
    DOC_ID int NOT NULL,
    DETAILDATE datetime NOT NULL,
    ACCOUNT_ID int NOT NULL,
    INFO1 varchar(max) NULL,
    INFO2 varchar(max) NULL,
    INFO3 varchar(max) NULL,
    INFO4 varchar(max) NULL,
    QUANTITY decimal(18, 2) NOT NULL,
    ITEMVALUE decimal(18, 2) NOT NULL,
    VATRATE decimal(18, 6) NOT NULL,
    LINETYPE int NOT NULL,
    COMMID int NOT NULL,
    NOMINAL_ID int NOT NULL,
    TAXTYPE varchar(max) NULL,
    CONSTRAINT PK_D_INTERIMDET PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_KEYLISTKEY (
    Id int IDENTITY(1,1) NOT NULL,
    KEYLIST varchar(max) NULL,
    KEYLISTKEY varchar(max) NULL,
    TITLE varchar(max) NULL,
    KEYLISTNUMBER int NULL,
    KEYLISTVALUE decimal(18, 2) NULL,
    KEYLISTTEXT varchar(max) NULL,
    COMPANY_ID int NULL,
    PARENT_NODE_ID int NULL,
    FOLDER bit NOT NULL,
    CONSTRAINT PK_D_KEYLISTKEY PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_KEYVALUES (
    Id int IDENTITY(1,1) NOT NULL,
    KEYNAME varchar(max) NOT NULL,
    KEYVALUE varchar(max) NOT NULL,
    TITLE varchar(max) NULL,
    CONSTRAINT PK_D_KEYVALUES PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_NAMEBANKINFO (
    LEDGER varchar(128) NOT NULL,
    ACCOUNT varchar(128) NOT NULL,
    BANKNAME varchar(max) NULL,
    SORTCODE varchar(max) NULL,
    BANKTYPE varchar(max) NULL,
    ACCOUNTTYPE varchar(max) NULL,
    ACCOUNTNUMBER varchar(max) NULL,
    TITLE varchar(max) NULL,
    USERREF varchar(max) NULL,
    CONSTRAINT PK_D_NAMEBANKINFO PRIMARY KEY (LEDGER, ACCOUNT)
);

CREATE TABLE dbo.D_NAMETERMS (
    Id int IDENTITY(1,1) NOT NULL,
    LEDGER varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    PROFILE varchar(max) NULL,
    TERMS varchar(max) NULL,
    TITLE varchar(max) NULL,
    TERMTYPE varchar(max) NULL,
    TERMMONTHS int NOT NULL,
    TERMDAYS int NOT NULL,
    TERMRATE decimal(18, 6) NOT NULL,
    GRACEPERIOD int NOT NULL,
    WRITEOFFTYPE varchar(max) NULL,
    WRITEOFFVALUE decimal(18, 2) NOT NULL,
    DISCOUNT_NOMINAL varchar(max) NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_D_NAMETERMS PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_NOMANALYSIS (
    ANALYSISCODE int NOT NULL,
    COMPANYCODE varchar(128) NOT NULL,
    ID int NOT NULL,
    TITLE varchar(max) NULL,
    POSFROM int NOT NULL,
    POSTO int NOT NULL,
    NAVIGATE int NOT NULL,
    PROTECTED varchar(max) NULL,
    REQUIRED varchar(max) NULL,
    KEYLIST varchar(max) NULL,
    CONSTRAINT PK_D_NOMANALYSIS PRIMARY KEY (ANALYSISCODE, COMPANYCODE)
);

CREATE TABLE dbo.D_NOMKEYS (
    Id int IDENTITY(1,1) NOT NULL,
    NOMINAL varchar(max) NULL,
    KEYNAME varchar(max) NULL,
    KEYVALUE varchar(max) NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_D_NOMKEYS PRIMARY KEY (Id)
);

CREATE TABLE dbo.D_USERFIELD_SETS (
    Id int IDENTITY(1,1) NOT NULL,
    SET_ID int NOT NULL,
    USERFIELD_ID int NOT NULL,
    MANDATORY bit NOT NULL,
    VISIBILITY tinyint NOT NULL,
    CONSTRAINT PK_D_USERFIELD_SETS PRIMARY KEY (Id)
);

CREATE TABLE dbo.MELRETIX_SETTINGS (
    SETTINGCLASS varchar(50) NOT NULL,
    SETTING varchar(50) NOT NULL,
    COMPANYCODE varchar(12) NOT NULL,
    USERID varchar(24) NOT NULL,
    SETTINGVALUE varchar(2000) NOT NULL,
    CONSTRAINT PK_MELRETIX_SETTINGS PRIMARY KEY (SETTINGCLASS, SETTING, COMPANYCODE, USERID)
);

CREATE TABLE dbo.MP_DOCEVENT (
    DOCTYPE varchar(128) NOT NULL,
    DOCNUM int NOT NULL,
    REFNO int NOT NULL,
    EVENTDATE datetime NOT NULL,
    USERID varchar(128) NOT NULL,
    EVENT varchar(128) NOT NULL,
    DATA1 varchar(max) NULL,
    DATA2 varchar(max) NULL,
    DATA3 varchar(max) NULL,
    CONSTRAINT PK_MP_DOCEVENT PRIMARY KEY (DOCTYPE, DOCNUM, REFNO, EVENTDATE, USERID, EVENT)
);

CREATE TABLE dbo.MP_DOCSTATUS (
    POPSTATUS varchar(128) NOT NULL,
    TITLE varchar(max) NULL,
    SETDETAILS varchar(max) NULL,
    SETDOCUMENT varchar(max) NULL,
    SETLINKED varchar(max) NULL,
    AUTOPRINT varchar(max) NULL,
    COMMITAMOUNT varchar(max) NULL,
    FIXED varchar(max) NULL,
    ADVANCE varchar(max) NULL,
    STOCKLINK varchar(max) NULL,
    DISPUTE varchar(max) NULL,
    ACCRUE_VALUE bit NOT NULL,
    CONSTRAINT PK_MP_DOCSTATUS PRIMARY KEY (POPSTATUS)
);

CREATE TABLE dbo.MP_DOCTYPE (
    DOCTYPE varchar(128) NOT NULL,
    DOCCOUNT int NOT NULL,
    TITLE varchar(max) NOT NULL,
    UFMAP1 int NOT NULL,
    UFMAP2 int NOT NULL,
    UFMAP3 int NOT NULL,
    UFNAME1 varchar(max) NULL,
    UFNAME2 varchar(max) NULL,
    UFNAME3 varchar(max) NULL,
    COMMID int NOT NULL,
    DETAILSTATUS varchar(max) NULL,
    RANGETYPE varchar(max) NULL,
    REVERSAL varchar(max) NULL,
    CONSTRAINT PK_MP_DOCTYPE PRIMARY KEY (DOCTYPE)
);

CREATE TABLE dbo.MP_DOCUMENT (
    Id int IDENTITY(1,1) NOT NULL,
    DOCNUM int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    ACCOUNT varchar(max) NULL,
    AMOUNT decimal(18, 2) NULL,
    DOCDATE datetime NOT NULL,
    PERIOD varchar(max) NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    INPUTDATE datetime NOT NULL,
    INPUTTIME datetime NOT NULL,
    NOMINAL varchar(max) NULL,
    POPSTATUS varchar(max) NULL,
    REQUIREDDATE datetime NULL,
    UPCOUNT int NOT NULL,
    ADDRESS varchar(max) NULL,
    CONTACTCODE varchar(max) NULL,
    LOCATION varchar(max) NULL,
    PERSON varchar(max) NULL,
    SETTLEMENTAMOUNT decimal(18, 2) NULL,
    SOURCEREF varchar(max) NULL,
    SOURCINGCOST decimal(18, 2) NULL,
    USERID varchar(max) NOT NULL,
    USERFIELD1 varchar(max) NULL,
    USERFIELD2 varchar(max) NULL,
    USERFIELD3 varchar(max) NULL,
    COMMID int NOT NULL,
    AUTHUSER varchar(max) NULL,
    AUTHSTATUS varchar(max) NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    CONSTRAINT PK_MP_DOCUMENT PRIMARY KEY (Id)
);

CREATE TABLE dbo.MP_DOCUSER (
    SQSUSERGROUP varchar(128) NOT NULL,
    DOCTYPE varchar(128) NOT NULL,
    ALLOWCREATE varchar(max) NULL,
    INITIALSTATUS varchar(max) NULL,
    CONSTRAINT PK_MP_DOCUSER PRIMARY KEY (SQSUSERGROUP, DOCTYPE)
);

CREATE TABLE dbo.MP_LOCATION (
    Id int IDENTITY(1,1) NOT NULL,
    LOCATION varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    CONTACT varchar(max) NULL,
    DELIVERYADDRESS varchar(max) NULL,
    DELIVERYDETAILS varchar(max) NULL,
    NAME varchar(max) NULL,
    NODE varchar(max) NULL,
    NOMINAL varchar(max) NULL,
    PARENT varchar(max) NULL,
    ROUTE varchar(max) NULL,
    TAXTYPE varchar(max) NULL,
    TITLE varchar(max) NULL,
    VAT_NOMINAL_ID int NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_MP_LOCATION PRIMARY KEY (Id)
);

-- Contacts of purchase and sales locations, which the legacy engine reads (Locations/Contact).
CREATE TABLE dbo.DP_CONTACTS (
    LOCATION varchar(128) NOT NULL,
    CONTACT varchar(128) NOT NULL,
    DEPARTMENT varchar(max) NULL,
    EMAIL varchar(max) NULL,
    FAX varchar(max) NULL,
    FORENAMES varchar(max) NULL,
    OFFICE varchar(max) NULL,
    SALUTATION varchar(max) NULL,
    SURNAME varchar(max) NULL,
    TELEPHONE varchar(max) NULL,
    CONSTRAINT PK_DP_CONTACTS PRIMARY KEY (LOCATION, CONTACT)
);

CREATE TABLE dbo.DS_CONTACTS (
    LOCATION varchar(128) NOT NULL,
    CONTACT varchar(128) NOT NULL,
    DEPARTMENT varchar(max) NULL,
    EMAIL varchar(max) NULL,
    FAX varchar(max) NULL,
    FORENAMES varchar(max) NULL,
    OFFICE varchar(max) NULL,
    SALUTATION varchar(max) NULL,
    SURNAME varchar(max) NULL,
    TELEPHONE varchar(max) NULL,
    CONSTRAINT PK_DS_CONTACTS PRIMARY KEY (LOCATION, CONTACT)
);

CREATE TABLE dbo.MP_STOCKTYPE (
    Id int IDENTITY(1,1) NOT NULL,
    STOCKTYPE varchar(max) NULL,
    ALLOCATEDQTY decimal(18, 2) NOT NULL,
    ALTSTOCKCODE varchar(max) NULL,
    COSTPRICE decimal(18, 2) NOT NULL,
    DESCRIPTION varchar(max) NULL,
    DIMINISHING varchar(max) NULL,
    INSTOCKQTY decimal(18, 2) NOT NULL,
    MAXSTOCK decimal(18, 2) NOT NULL,
    MINSTOCK decimal(18, 2) NOT NULL,
    NAME varchar(max) NULL,
    NODE varchar(max) NULL,
    ORDERMIN decimal(18, 2) NOT NULL,
    PARENT varchar(max) NULL,
    PORDEREDQTY decimal(18, 2) NOT NULL,
    PRINTSTATUS varchar(max) NULL,
    REORDER decimal(18, 2) NOT NULL,
    SECONDCODE varchar(max) NULL,
    SHELFLIFE decimal(18, 2) NOT NULL,
    SORDEREDQTY decimal(18, 2) NOT NULL,
    STDCOSTPRICE1 decimal(18, 2) NOT NULL,
    STDCOSTPRICE2 decimal(18, 2) NOT NULL,
    TAXTYPE varchar(max) NULL,
    TITLE varchar(max) NULL,
    UNIT varchar(max) NULL,
    UNITDP int NOT NULL,
    VATCODE varchar(max) NULL,
    COMMID int NOT NULL,
    USEDATES bit NOT NULL,
    USEBATCH bit NOT NULL,
    CONSTRAINT PK_MP_STOCKTYPE PRIMARY KEY (Id)
);

CREATE TABLE dbo.MS_DOCUMENT (
    Id int IDENTITY(1,1) NOT NULL,
    DOCNUM int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    ACCOUNT varchar(max) NULL,
    DOCDATE datetime NOT NULL,
    PERIOD varchar(max) NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    INPUTDATE datetime NOT NULL,
    INPUTTIME datetime NOT NULL,
    NOMINAL varchar(max) NULL,
    SOPSTATUS varchar(max) NULL,
    REQUIREDDATE datetime NULL,
    UPCOUNT int NOT NULL,
    CONTACTCODE varchar(max) NULL,
    CURRENCY varchar(max) NULL,
    LOCATION varchar(max) NULL,
    PERSON varchar(max) NULL,
    SETTLEMENTAMOUNT decimal(18, 2) NULL,
    SOURCEREF varchar(max) NULL,
    DELIVERYCOST decimal(18, 2) NULL,
    USERID varchar(max) NOT NULL,
    USERFIELD1 varchar(max) NULL,
    USERFIELD2 varchar(max) NULL,
    USERFIELD3 varchar(max) NULL,
    COMMID int NOT NULL,
    NOTES varchar(max) NULL,
    AUTHUSER varchar(max) NULL,
    AUTHSTATUS varchar(max) NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    CONSTRAINT PK_MS_DOCUMENT PRIMARY KEY (Id)
);

CREATE TABLE dbo.MS_LOCATION (
    Id int IDENTITY(1,1) NOT NULL,
    LOCATION varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    CONTACT varchar(max) NULL,
    DELIVERYADDRESS varchar(max) NULL,
    DELIVERYDETAILS varchar(max) NULL,
    NAME varchar(max) NULL,
    NODE varchar(max) NULL,
    NOMINAL varchar(max) NULL,
    PARENT varchar(max) NULL,
    ROUTE varchar(max) NULL,
    TAXTYPE varchar(max) NULL,
    TITLE varchar(max) NULL,
    VAT_NOMINAL_ID int NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_MS_LOCATION PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_ACCOUNT (
    ID int IDENTITY(1,1) NOT NULL,
    LEDGER varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    LEDGER_ID int NOT NULL,
    TITLE varchar(max) NULL,
    TYPE varchar(max) NULL,
    ALLOCATION int NOT NULL,
    DETAILSTATUS varchar(max) NULL,
    EXTERNALALLOC varchar(max) NULL,
    CURRENCY varchar(max) NULL,
    ACCESS int NOT NULL,
    INPUTALLOWED varchar(max) NULL,
    COMMID int NOT NULL,
    ROLE_VIEW varchar(max) NULL,
    ROLE_MODIFY varchar(max) NULL,
    ROLE_POST varchar(max) NULL,
    CONSTRAINT PK_M_ACCOUNT PRIMARY KEY (ID)
);

CREATE TABLE dbo.M_BANKACCT (
    Id int IDENTITY(1,1) NOT NULL,
    BANKACCT varchar(max) NULL,
    TITLE varchar(max) NULL,
    NOMINAL varchar(max) NULL,
    ACCOUNT varchar(max) NULL,
    SORTCODE varchar(max) NULL,
    BALANCE decimal(18, 2) NOT NULL,
    LASTSHEET int NOT NULL,
    BANKTYPE varchar(max) NULL,
    ACCESS int NOT NULL,
    INPUTALLOWED varchar(max) NULL,
    COMMID int NOT NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_M_BANKACCT PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_BUDGET (
    Id int IDENTITY(1,1) NOT NULL,
    BUDGETCODE varchar(max) NULL,
    TITLE varchar(max) NULL,
    ACCESS int NOT NULL,
    TRANSACTIONAL bit NOT NULL,
    CONSTRAINT PK_M_BUDGET PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_BUDPROFILE (
    Id int IDENTITY(1,1) NOT NULL,
    PROFILE varchar(max) NULL,
    TITLE varchar(max) NULL,
    ENTRYMODE varchar(max) NULL,
    CONSTRAINT PK_M_BUDPROFILE PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_COMMENTS (
    COMMID int IDENTITY(1,1) NOT NULL,
    COMMTEXT varchar(max) NOT NULL,
    CONSTRAINT PK_M_COMMENTS PRIMARY KEY (COMMID)
);

CREATE TABLE dbo.M_COMMITMENTS (
    ID int IDENTITY(1,1) NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    DOCNUM int NOT NULL,
    REFNO int NOT NULL,
    NOMINAL varchar(max) NOT NULL,
    ACCOUNT varchar(max) NULL,
    COMMITVAL decimal(18, 2) NOT NULL,
    LEDGER varchar(max) NULL,
    PERIOD varchar(max) NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    NOMINAL_ID int NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    CONSTRAINT PK_M_COMMITMENTS PRIMARY KEY (ID)
);

CREATE TABLE dbo.M_COMPANY (
    ID int IDENTITY(1,1) NOT NULL,
    COMPANYCODE varchar(max) NOT NULL,
    TITLE varchar(max) NOT NULL,
    USE_TAX bit NOT NULL,
    CONSTRAINT PK_M_COMPANY PRIMARY KEY (ID)
);

CREATE TABLE dbo.M_CURRENCY (
    Id int IDENTITY(1,1) NOT NULL,
    CURRENCY varchar(max) NULL,
    TITLE varchar(max) NULL,
    ACCESS int NOT NULL,
    SYMBOL varchar(max) NULL,
    DISPLAYDECIMALS smallint NOT NULL,
    RATEDECIMALS smallint NOT NULL,
    COMMID int NOT NULL,
    CONSTRAINT PK_M_CURRENCY PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_DOCRECUR (
    NAME varchar(128) NOT NULL,
    DOCNUM int NOT NULL,
    ENDDATE datetime NOT NULL,
    INTERVAL int NOT NULL,
    INTERVALTYPE varchar(max) NULL,
    MONTHEND varchar(max) NULL,
    NUMOCCUR int NOT NULL,
    PERIODTYPE int NOT NULL,
    SOURCETYPE varchar(max) NULL,
    STARTDATE datetime NOT NULL,
    TARGETSTATUS varchar(max) NULL,
    TARGETTYPE varchar(max) NULL,
    TITLE varchar(max) NULL,
    CONSTRAINT PK_M_DOCRECUR PRIMARY KEY (NAME)
);

CREATE TABLE dbo.M_DOCTYPE (
    Id int IDENTITY(1,1) NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    ACCESS int NOT NULL,
    CALCDISCOUNTS varchar(max) NOT NULL,
    CURRENCY varchar(max) NULL,
    DETAILSTATUS varchar(max) NOT NULL,
    DOCCOUNT int NOT NULL,
    INPUTALLOWED varchar(max) NOT NULL,
    RANGETYPE varchar(max) NOT NULL,
    REGISTER smallint NOT NULL,
    REVERSAL varchar(max) NOT NULL,
    REVERSALN int NOT NULL,
    SHOWTURNOVER varchar(max) NOT NULL,
    TITLE varchar(max) NOT NULL,
    REGISTERFORM varchar(max) NULL,
    AUTOPRINTUDI int NOT NULL,
    INPUTFORM varchar(max) NULL,
    OUTPUTFORM varchar(max) NULL,
    CHECK_MINIMUM_BALANCE tinyint NOT NULL,
    CHECK_MAXIMUM_BALANCE tinyint NOT NULL,
    COMMID int NOT NULL,
    CONSTRAINT PK_M_DOCTYPE PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_DOCUMENT (
    Id int IDENTITY(1,1) NOT NULL,
    DOCNUM int NOT NULL,
    DOCTYPE varchar(max) NOT NULL,
    DOCDATE datetime NOT NULL,
    PERIOD varchar(max) NOT NULL,
    YEARCODE varchar(max) NOT NULL,
    INPUTDATE datetime NOT NULL,
    INPUTTIME datetime NOT NULL,
    CURRENCY varchar(max) NULL,
    USERID varchar(max) NOT NULL,
    USERFIELD1 varchar(max) NULL,
    USERFIELD2 varchar(max) NULL,
    USERFIELD3 varchar(max) NULL,
    COMMID int NOT NULL,
    AUTHUSER varchar(max) NULL,
    AUTHSTATUS varchar(max) NOT NULL,
    PREVIOUSDATE datetime NULL,
    PREVIOUSTIME datetime NULL,
    COMPANYCODE varchar(max) NOT NULL,
    -- Not mapped in EF: the legacy engine's mark of a document posted to hold (H).
    STATUS varchar(12) NULL,
    CONSTRAINT PK_M_DOCUMENT PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_INTERIMDOC (
    Id int IDENTITY(1,1) NOT NULL,
    TYPE varchar(max) NULL,
    DOCNUM int NOT NULL,
    DOCDATE datetime NOT NULL,
    USERID varchar(max) NULL,
    AUTHUSER varchar(max) NULL,
    AUTHSTATUS varchar(max) NULL,
    INFO1 varchar(max) NULL,
    ACCDOC_ID int NOT NULL,
    CLOSED bit NOT NULL,
    COMMID int NOT NULL,
    NOMINAL_ID int NOT NULL,
    ACCOUNT_ID int NOT NULL,
    CONSTRAINT PK_M_INTERIMDOC PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_KEYLIST (
    KEYLIST varchar(128) NOT NULL,
    TITLE varchar(max) NULL,
    HIERARCHICAL bit NOT NULL,
    CONSTRAINT PK_M_KEYLIST PRIMARY KEY (KEYLIST)
);

CREATE TABLE dbo.M_KEYS (
    Id int IDENTITY(1,1) NOT NULL,
    KEYNAME varchar(max) NOT NULL,
    TITLE varchar(max) NOT NULL,
    KEYLEDGER varchar(max) NOT NULL,
    LEDGER varchar(max) NULL,
    KEYFIELD varchar(max) NULL,
    KEYVALUE varchar(max) NOT NULL,
    KEYENTRIES varchar(max) NOT NULL,
    KEYSTATE varchar(max) NOT NULL,
    CONSTRAINT PK_M_KEYS PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_LEDGER (
    Id int IDENTITY(1,1) NOT NULL,
    LEDGER varchar(12) NOT NULL,
    TITLE varchar(40) NOT NULL,
    TYPE varchar(1) NOT NULL,
    NOMINAL varchar(12) NULL,
    ACCESS int NOT NULL,
    INPUTALLOWED varchar(1) NOT NULL,
    COMMID int NULL,
    ROLE_VIEW varchar(12) NULL,
    ROLE_MODIFY varchar(12) NULL,
    ROLE_POST varchar(12) NULL,
    DETAILSTATUS varchar(1) NOT NULL,
    ROLE_VIEW_ACCOUNT varchar(12) NULL,
    ROLE_MODIFY_ACCOUNT varchar(12) NULL,
    FLAGS int NOT NULL,
    ACCOUNTRANGE varchar(1) NOT NULL,
    FROMACCOUNT varchar(12) NULL,
    TOACCOUNT varchar(12) NULL,
    VATDEFCTRYCODE varchar(2) NULL,
    ADDRESSFORMAT varchar(4) NULL,
    CHANGEREF int NOT NULL,
    EXTERNALALLOC varchar(1) NOT NULL,
    WRITEOFFLIMIT decimal(18, 2) NOT NULL,
    WRITEOFFDOCTYPE varchar(4) NULL,
    CURRDIFFDOCTYPE varchar(4) NULL,
    ADVANCEDSEARCH varchar(1) NOT NULL,
    VALIDATION varchar(256) NULL,
    ACC_DEFAULT_TAB varchar(20) NULL,
    BANK_DETAILS_REQUIRED bit NOT NULL,
    PAYMENT_TERMS_REQUIRED bit NOT NULL,
    CONSTRAINT PK_M_LEDGER PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_LEDGERUSERFIELDS (
    LEDGER_ID int NOT NULL,
    USERFIELD_ID int NOT NULL,
    USERFIELD_POSITION smallint NOT NULL,
    MANDATORY bit NOT NULL,
    CONSTRAINT PK_M_LEDGERUSERFIELDS PRIMARY KEY (LEDGER_ID, USERFIELD_ID)
);

CREATE TABLE dbo.M_NAMEACCOUNT (
    LEDGER varchar(128) NOT NULL,
    ACCOUNT varchar(128) NOT NULL,
    PRENAME varchar(max) NULL,
    ADDRESSNAME varchar(max) NULL,
    ADDRESS1 varchar(max) NULL,
    ADDRESS2 varchar(max) NULL,
    ADDRESS3 varchar(max) NULL,
    POSTTOWN varchar(max) NULL,
    COUNTY varchar(max) NULL,
    POSTCODE1 varchar(max) NULL,
    POSTCODE2 varchar(max) NULL,
    COUNTRY varchar(max) NULL,
    SALUTATION varchar(max) NULL,
    CONTACT varchar(max) NULL,
    TELEPHONE varchar(max) NULL,
    FAXNO varchar(max) NULL,
    TAXNUMBER varchar(max) NULL,
    EMAIL_ADDRESS varchar(max) NULL,
    RSCOMMENT varchar(max) NULL,
    FACTORLEDGER varchar(max) NULL,
    FACTORACCOUNT varchar(max) NULL,
    CREDITLIMIT decimal(18, 2) NULL,
    TAXCTRYCODE varchar(max) NULL,
    ADDRESSFORMAT varchar(max) NULL,
    TURNOVERLIMIT decimal(18, 2) NULL,
    CONSTRAINT PK_M_NAMEACCOUNT PRIMARY KEY (LEDGER, ACCOUNT)
);

CREATE TABLE dbo.M_NOMINAL (
    Id int IDENTITY(1,1) NOT NULL,
    NOMINAL varchar(12) NOT NULL,
    TITLE varchar(40) NOT NULL,
    LEDGER varchar(12) NULL,
    LEDGER_ID int NULL,
    ACCESS int NOT NULL,
    INPUTALLOWED varchar(1) NOT NULL,
    TYPE varchar(1) NOT NULL,
    ALLOCATION int NOT NULL,
    DETAILSTATUS varchar(1) NOT NULL,
    EXTERNALALLOC varchar(1) NOT NULL,
    SHOWUSERVALUE varchar(1) NOT NULL,
    CURRENCY varchar(12) NULL,
    USE_BALANCE_CHECK bit NOT NULL,
    MINIMUM_BALANCE decimal(18, 2) NOT NULL,
    MAXIMUM_BALANCE decimal(18, 2) NOT NULL,
    COMPANYCODE varchar(12) NOT NULL,
    NOMAN1 varchar(8) NULL,
    NOMAN2 varchar(8) NULL,
    NOMAN3 varchar(8) NULL,
    NOMAN4 varchar(8) NULL,
    NOMAN5 varchar(8) NULL,
    NOMAN6 varchar(8) NULL,
    NOMAN7 varchar(8) NULL,
    NOMAN8 varchar(20) NULL,
    NOMAN9 varchar(20) NULL,
    NOMAN10 varchar(20) NULL,
    PROFILE varchar(12) NULL,
    COMMID int NULL,
    ROLE_VIEW varchar(12) NULL,
    ROLE_MODIFY varchar(12) NULL,
    ROLE_ADD_LEDGER varchar(12) NULL,
    ROLE_POST varchar(12) NULL,
    USERFIELD_SET_ID int NULL,
    CONSTRAINT PK_M_NOMINAL PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_PERIOD (
    Id int IDENTITY(1,1) NOT NULL,
    YEARCODE varchar(max) NULL,
    PERIOD varchar(max) NULL,
    TITLE varchar(max) NULL,
    PERIODEND datetime NULL,
    ACCESS int NOT NULL,
    MNEMONIC varchar(max) NULL,
    COMPANYCODE varchar(max) NULL,
    CONSTRAINT PK_M_PERIOD PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_SUBCONTRACT (
    LEDGER varchar(128) NOT NULL,
    ACCOUNT varchar(128) NOT NULL,
    CERTTYPE varchar(max) NULL,
    CERTNUM varchar(max) NULL,
    CERTSTARTDATE datetime NOT NULL,
    CERTEXPDATE datetime NOT NULL,
    PLINSCOMPNAME varchar(max) NULL,
    PLINSPOLICYNUM varchar(max) NULL,
    PLINSAMOUNT decimal(18, 2) NOT NULL,
    PLINSEXPDATE datetime NOT NULL,
    PLINSEVIDENCE varchar(max) NULL,
    ELINSCOMPNAME varchar(max) NULL,
    ELINSPOLICYNUM varchar(max) NULL,
    ELINSAMOUNT decimal(18, 2) NOT NULL,
    ELINSEXPDATE datetime NOT NULL,
    ELINSEVIDENCE varchar(max) NULL,
    RETMETHOD varchar(max) NULL,
    RETRATE decimal(18, 6) NOT NULL,
    RETLIMIT decimal(18, 2) NOT NULL,
    CERTUSER varchar(max) NULL,
    CERTNINUMBER varchar(max) NULL,
    CERTCMPYREG varchar(max) NULL,
    CERTTRADINGNAME varchar(max) NULL,
    CERTACTINGFOR varchar(max) NULL,
    CONSTRAINT PK_M_SUBCONTRACT PRIMARY KEY (LEDGER, ACCOUNT)
);

CREATE TABLE dbo.M_TAXACCOUNT (
    LEDGER varchar(128) NOT NULL,
    ACCOUNT varchar(128) NOT NULL,
    STARTDATE datetime NOT NULL,
    ENDDATE datetime NOT NULL,
    TAXSTATUS varchar(max) NULL,
    AUTOMATIC varchar(max) NULL,
    CONSTRAINT PK_M_TAXACCOUNT PRIMARY KEY (LEDGER, ACCOUNT)
);

CREATE TABLE dbo.M_USERFIELDS (
    Id int IDENTITY(1,1) NOT NULL,
    TITLE varchar(max) NULL,
    DATA_TYPE int NOT NULL,
    KEYLIST varchar(max) NULL,
    DESCRIPTION varchar(max) NULL,
    LEDGER_ID int NULL,
    CONSTRAINT PK_M_USERFIELDS PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_USERFIELD_SETS (
    Id int IDENTITY(1,1) NOT NULL,
    SET_NAME varchar(max) NULL,
    DESCRIPTION varchar(max) NULL,
    CONSTRAINT PK_M_USERFIELD_SETS PRIMARY KEY (Id)
);

CREATE TABLE dbo.M_USERGROUP_ROLES (
    ID int IDENTITY(1,1) NOT NULL,
    USERGROUP varchar(max) NULL,
    ROLE_NAME varchar(max) NULL,
    CONSTRAINT PK_M_USERGROUP_ROLES PRIMARY KEY (ID)
);

CREATE TABLE dbo.PSO_EVENTS (
    Id int IDENTITY(1,1) NOT NULL,
    Date datetime NOT NULL,
    ModuleName varchar(max) NOT NULL,
    UserId varchar(max) NOT NULL,
    Category varchar(max) NOT NULL,
    SubCategory varchar(max) NULL,
    ParentId int NULL,
    ParentKey varchar(max) NULL,
    Data varchar(max) NOT NULL,
    CONSTRAINT PK_PSO_EVENTS PRIMARY KEY (Id)
);

CREATE TABLE dbo.PSO_SETTINGS (
    ModuleName varchar(128) NOT NULL,
    CompanyCode varchar(128) NOT NULL,
    SettingName varchar(128) NOT NULL,
    Value varchar(max) NULL,
    CONSTRAINT PK_PSO_SETTINGS PRIMARY KEY (ModuleName, CompanyCode, SettingName)
);

CREATE TABLE dbo.PSO_USER_SETTINGS (
    ModuleName varchar(128) NOT NULL,
    CompanyCode varchar(128) NOT NULL,
    UserId varchar(128) NOT NULL,
    SettingName varchar(128) NOT NULL,
    Value varchar(max) NULL,
    CONSTRAINT PK_PSO_USER_SETTINGS PRIMARY KEY (ModuleName, CompanyCode, UserId, SettingName)
);

-- Not mapped in EF: the budget amounts MELRETIX_BudgetCheck compares spending with, one row per budget,
-- company, nominal, account (blank for all), year and period; rows with USERFIELD_ID hold the budget of one
-- analysis-field value.
CREATE TABLE dbo.D_BUDGET (
    Id int IDENTITY(1,1) NOT NULL,
    BUDGETCODE varchar(12) NOT NULL,
    COMPANYCODE varchar(12) NOT NULL,
    NOMINAL varchar(12) NOT NULL,
    ACCOUNT varchar(12) NOT NULL DEFAULT '',
    YEARCODE varchar(12) NOT NULL,
    PERIOD varchar(12) NOT NULL,
    USERFIELD_ID int NULL,
    USERFIELD_VALUE varchar(255) NULL,
    AMOUNT decimal(18, 2) NOT NULL,
    CONSTRAINT PK_D_BUDGET PRIMARY KEY (Id)
);
GO

-- Source detail-line ids passed to PSO_DOCUMENT_PROGRESSION_CHECK.
CREATE TYPE dbo.SOURCEIDS AS TABLE (
    ID int NOT NULL
);
GO

-- One row of budget figures for a budget, nominal/account, year and period (BudgetReviewService).
-- With @UserfieldID the figures cover only lines carrying that analysis-field value.
-- Settings (company MELRETIX_SETTINGS, class MELRETIX_BUDCHECK): BUDGET_MODE 'Y' sums the year to date
-- instead of the period; ACCOUNT_ONLY_MODE and INCLUDE_REG are returned as set.
CREATE PROCEDURE dbo.MELRETIX_BudgetCheck
    @Budget nvarchar(50) = NULL,
    @Company nvarchar(50) = NULL,
    @YearCode nvarchar(50) = NULL,
    @Period nvarchar(50) = NULL,
    @Nominal nvarchar(50) = NULL,
    @Account nvarchar(50) = '',
    @UserfieldID int = NULL,
    @UserfieldValue nvarchar(255) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @BudgetMode varchar(10), @AccountOnlyMode varchar(10), @IncludeReg varchar(10);
    SET @BudgetMode = ISNULL((SELECT MAX(SETTINGVALUE) FROM dbo.MELRETIX_SETTINGS
        WHERE SETTINGCLASS = 'MELRETIX_BUDCHECK' AND SETTING = 'BUDGET_MODE' AND COMPANYCODE IN (@Company, '') AND USERID = ''), 'P');
    SET @AccountOnlyMode = ISNULL((SELECT MAX(SETTINGVALUE) FROM dbo.MELRETIX_SETTINGS
        WHERE SETTINGCLASS = 'MELRETIX_BUDCHECK' AND SETTING = 'ACCOUNT_ONLY_MODE' AND COMPANYCODE IN (@Company, '') AND USERID = ''), 'N');
    SET @IncludeReg = ISNULL((SELECT MAX(SETTINGVALUE) FROM dbo.MELRETIX_SETTINGS
        WHERE SETTINGCLASS = 'MELRETIX_BUDCHECK' AND SETTING = 'INCLUDE_REG' AND COMPANYCODE IN (@Company, '') AND USERID = ''), 'N');
    SET @Account = ISNULL(@Account, '');

    DECLARE @BudgetAmount decimal(18, 2), @Actuals decimal(18, 2), @Commitments decimal(18, 2);

    SET @BudgetAmount = ISNULL((SELECT SUM(b.AMOUNT) FROM dbo.D_BUDGET b
        WHERE b.BUDGETCODE = @Budget AND b.COMPANYCODE = @Company AND b.NOMINAL = @Nominal AND b.ACCOUNT = @Account
          AND b.YEARCODE = @YearCode AND (b.PERIOD = @Period OR (@BudgetMode = 'Y' AND b.PERIOD <= @Period))
          AND ((@UserfieldID IS NULL AND b.USERFIELD_ID IS NULL)
               OR (b.USERFIELD_ID = @UserfieldID AND b.USERFIELD_VALUE = @UserfieldValue))), 0);

    SET @Actuals = ISNULL((SELECT SUM(d.VALUE) FROM dbo.D_DETAILS d
        WHERE d.COMPANYCODE = @Company AND d.NOMINAL = @Nominal AND (@Account = '' OR d.ACCOUNT = @Account)
          AND d.YEARCODE = @YearCode AND (d.PERIOD = @Period OR (@BudgetMode = 'Y' AND d.PERIOD <= @Period))
          AND (@UserfieldID IS NULL OR EXISTS (SELECT 1 FROM dbo.D_DETAIL_USERFIELDS u
               WHERE u.DETAIL_ID = d.Id AND u.USERFIELD_ID = @UserfieldID AND u.USERFIELD_VALUE = @UserfieldValue))), 0);

    SET @Commitments = ISNULL((SELECT SUM(c.COMMITVAL) FROM dbo.M_COMMITMENTS c
        WHERE c.COMPANYCODE = @Company AND c.NOMINAL = @Nominal AND (@Account = '' OR c.ACCOUNT = @Account)
          AND c.YEARCODE = @YearCode AND (c.PERIOD = @Period OR (@BudgetMode = 'Y' AND c.PERIOD <= @Period))
          AND (@UserfieldID IS NULL OR EXISTS (SELECT 1 FROM dbo.DP_DETAILS p
               JOIN dbo.DP_DETAIL_USERFIELDS u ON u.DETAIL_ID = p.Id
               WHERE p.DOCTYPE = c.DOCTYPE AND p.DOCNUM = c.DOCNUM AND p.REFNO = c.REFNO
                 AND u.USERFIELD_ID = @UserfieldID AND u.USERFIELD_VALUE = @UserfieldValue))), 0);

    SELECT @Budget AS BUDGETCODE,
           @Company AS COMPANY,
           @Nominal AS NOMINAL,
           @Account AS ACCOUNT,
           @Period AS PERIOD,
           @YearCode AS YEARCODE,
           ISNULL((SELECT MAX(f.DATA_TYPE) FROM dbo.M_USERFIELDS f WHERE f.Id = @UserfieldID), 0) AS UserfieldDataType,
           ISNULL((SELECT MAX(f.TITLE) FROM dbo.M_USERFIELDS f WHERE f.Id = @UserfieldID), '') AS UserfieldTitle,
           ISNULL(@UserfieldValue, '') AS UserfieldValue,
           @Commitments AS Commitments,
           @Actuals AS Actuals,
           @BudgetAmount AS Budget,
           ISNULL((SELECT MAX(n.LEDGER) FROM dbo.M_NOMINAL n WHERE n.NOMINAL = @Nominal AND n.COMPANYCODE = @Company), '') AS LEDGER,
           CAST(@BudgetAmount - @Actuals - @Commitments AS decimal(18, 2)) AS RemainingBudget,
           @AccountOnlyMode AS AccountOnlyMode,
           @BudgetMode AS BudgetMode,
           @IncludeReg AS IncludeReg,
           ISNULL((SELECT MAX(p.TITLE) FROM dbo.M_PERIOD p
               WHERE p.YEARCODE = @YearCode AND p.PERIOD = @Period AND (p.COMPANYCODE = @Company OR p.COMPANYCODE IS NULL)), '') AS TITLE;
END
GO

-- Supplier locations of the session company, a page at a time, ordered by code (PurchaseLocationService).
-- @SearchFilter matches code or title; @ForProgression = 1 keeps the locations whose documents have lines
-- that can progress to @DocumentType (REQ -> PORD -> GRN -> INV, by the line status's ADVANCE).
-- LedgerCode is the ledger of the location's nominal. @SessionGroup and @Security are accepted but, as in
-- the service's own location queries, do not restrict locations.
CREATE PROCEDURE dbo.PSO_LOAD_PURCHASE_LOCATIONS
    @DocumentType nvarchar(4) = NULL,
    @SessionGroup nvarchar(24) = NULL,
    @SessionCompany nvarchar(12) = NULL,
    @Security int = 0,
    @Skip bigint = 0,
    @Take int = 20,
    @ForProgression bit = 0,
    @SearchFilter nvarchar(40) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT l.LOCATION AS CODE, l.TITLE, l.PARENT, l.NAME, l.NODE, l.NOMINAL AS NominalCode, l.ACCOUNT AS AccountCode,
           l.DELIVERYADDRESS, l.CONTACT AS ContactName, l.DELIVERYDETAILS, l.ROUTE, l.COMPANYCODE, l.TAXTYPE,
           ISNULL(l.VAT_NOMINAL_ID, 0) AS VatNominalId, n.LEDGER AS LedgerCode
    FROM dbo.MP_LOCATION l
    LEFT JOIN dbo.M_NOMINAL n ON n.NOMINAL = l.NOMINAL AND n.COMPANYCODE = @SessionCompany
    WHERE (l.COMPANYCODE IS NULL OR l.COMPANYCODE = @SessionCompany)
      AND (ISNULL(@SearchFilter, '') = '' OR l.LOCATION LIKE '%' + @SearchFilter + '%' OR l.TITLE LIKE '%' + @SearchFilter + '%')
      AND (ISNULL(@ForProgression, 0) = 0 OR EXISTS (
            SELECT 1 FROM dbo.MP_DOCUMENT m
            JOIN dbo.DP_DETAILS d ON d.DOC_ID = m.Id
            JOIN dbo.MP_DOCSTATUS s ON s.POPSTATUS = d.POPSTATUS
            WHERE m.LOCATION = l.LOCATION AND d.COMPANYCODE = @SessionCompany AND s.ADVANCE = @DocumentType
              AND d.DOCTYPE = CASE @DocumentType WHEN 'INV' THEN 'GRN' WHEN 'GRN' THEN 'PORD' WHEN 'PORD' THEN 'REQ' ELSE '' END))
    ORDER BY l.LOCATION
    OFFSET ISNULL(@Skip, 0) ROWS FETCH NEXT ISNULL(@Take, 20) ROWS ONLY;
END
GO

-- As PSO_LOAD_PURCHASE_LOCATIONS, limited to the locations whose supplier account has the catalogue item
-- @StockType/@StockItem (DP_STOCKITEM) instead of a search filter.
CREATE PROCEDURE dbo.PSO_LOAD_LOCATIONS_BY_STOCK
    @DocumentType nvarchar(4) = NULL,
    @SessionGroup nvarchar(24) = NULL,
    @SessionCompany nvarchar(12) = NULL,
    @Security int = 0,
    @Skip bigint = 0,
    @Take int = 20,
    @ForProgression bit = 0,
    @StockType nvarchar(24) = NULL,
    @StockItem nvarchar(24) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT l.LOCATION AS CODE, l.TITLE, l.PARENT, l.NAME, l.NODE, l.NOMINAL AS NominalCode, l.ACCOUNT AS AccountCode,
           l.DELIVERYADDRESS, l.CONTACT AS ContactName, l.DELIVERYDETAILS, l.ROUTE, l.COMPANYCODE, l.TAXTYPE,
           ISNULL(l.VAT_NOMINAL_ID, 0) AS VatNominalId, n.LEDGER AS LedgerCode
    FROM dbo.MP_LOCATION l
    LEFT JOIN dbo.M_NOMINAL n ON n.NOMINAL = l.NOMINAL AND n.COMPANYCODE = @SessionCompany
    WHERE (l.COMPANYCODE IS NULL OR l.COMPANYCODE = @SessionCompany)
      AND EXISTS (SELECT 1 FROM dbo.DP_STOCKITEM i
                  WHERE i.STOCKTYPE = @StockType AND i.STOCKITEM = @StockItem AND i.ACCOUNT = l.ACCOUNT)
      AND (ISNULL(@ForProgression, 0) = 0 OR EXISTS (
            SELECT 1 FROM dbo.MP_DOCUMENT m
            JOIN dbo.DP_DETAILS d ON d.DOC_ID = m.Id
            JOIN dbo.MP_DOCSTATUS s ON s.POPSTATUS = d.POPSTATUS
            WHERE m.LOCATION = l.LOCATION AND d.COMPANYCODE = @SessionCompany AND s.ADVANCE = @DocumentType
              AND d.DOCTYPE = CASE @DocumentType WHEN 'INV' THEN 'GRN' WHEN 'GRN' THEN 'PORD' WHEN 'PORD' THEN 'REQ' ELSE '' END))
    ORDER BY l.LOCATION
    OFFSET ISNULL(@Skip, 0) ROWS FETCH NEXT ISNULL(@Take, 20) ROWS ONLY;
END
GO

-- Rebuilds the commitments of every purchasing document: one M_COMMITMENTS row per detail line whose
-- status commits its amount (MP_DOCSTATUS.COMMITAMOUNT = 'Y'), valued at the line's total cost.
CREATE PROCEDURE dbo.PSO_REBUILD_PURCHASING_COMMITMENTS
AS
BEGIN
    DELETE FROM dbo.M_COMMITMENTS
    WHERE DOCTYPE IN ('GRN', 'IDC', 'INV', 'PORD', 'REQ', 'PRTN', 'PCRD');

    INSERT INTO dbo.M_COMMITMENTS (REFNO, DOCNUM, LEDGER, NOMINAL, ACCOUNT, YEARCODE, PERIOD, COMMITVAL, DOCTYPE, NOMINAL_ID, COMPANYCODE)
    SELECT d.REFNO, d.DOCNUM, n.LEDGER, d.PNOMINAL, d.PACCOUNT, d.YEARCODE, d.PERIOD, ISNULL(d.TOTALCOST, 0), d.DOCTYPE,
           ISNULL(n.Id, 0), d.COMPANYCODE
    FROM dbo.DP_DETAILS d
    JOIN dbo.MP_DOCSTATUS s ON s.POPSTATUS = d.POPSTATUS
    LEFT JOIN dbo.M_NOMINAL n ON n.NOMINAL = d.PNOMINAL AND n.COMPANYCODE = d.COMPANYCODE
    WHERE s.COMMITAMOUNT = 'Y' AND d.PNOMINAL IS NOT NULL
      AND d.DOCTYPE IN ('GRN', 'IDC', 'INV', 'PORD', 'REQ', 'PRTN', 'PCRD');
END
GO

-- Rebuilds the commitments of one purchasing document, as PSO_REBUILD_PURCHASING_COMMITMENTS does for all.
CREATE PROCEDURE dbo.PSO_REBUILD_PURCHASING_DOCUMENT_COMMITMENTS
    @DOCTYPE nvarchar(4),
    @DOCNUM int
AS
BEGIN
    DELETE FROM dbo.M_COMMITMENTS
    WHERE DOCTYPE = @DOCTYPE AND DOCNUM = @DOCNUM;

    INSERT INTO dbo.M_COMMITMENTS (REFNO, DOCNUM, LEDGER, NOMINAL, ACCOUNT, YEARCODE, PERIOD, COMMITVAL, DOCTYPE, NOMINAL_ID, COMPANYCODE)
    SELECT d.REFNO, d.DOCNUM, n.LEDGER, d.PNOMINAL, d.PACCOUNT, d.YEARCODE, d.PERIOD, ISNULL(d.TOTALCOST, 0), d.DOCTYPE,
           ISNULL(n.Id, 0), d.COMPANYCODE
    FROM dbo.DP_DETAILS d
    JOIN dbo.MP_DOCSTATUS s ON s.POPSTATUS = d.POPSTATUS
    LEFT JOIN dbo.M_NOMINAL n ON n.NOMINAL = d.PNOMINAL AND n.COMPANYCODE = d.COMPANYCODE
    WHERE s.COMMITAMOUNT = 'Y' AND d.PNOMINAL IS NOT NULL
      AND d.DOCTYPE = @DOCTYPE AND d.DOCNUM = @DOCNUM;
END
GO

-- Copies the header of an accounting document (date, year, period, company) onto those of its detail lines
-- that differ. The rows affected are the lines updated; 0 means there was nothing to repoll.
CREATE PROCEDURE dbo.PSO_REPOLL_ACCOUNTING_DOCUMENT_UPDATES
    @DOCTYPE nvarchar(4),
    @DOCNUM int
AS
BEGIN
    DECLARE @Id int, @DocDate datetime, @YearCode varchar(max), @Period varchar(max), @Company varchar(max);

    SELECT @Id = Id, @DocDate = DOCDATE, @YearCode = YEARCODE, @Period = PERIOD, @Company = COMPANYCODE
    FROM dbo.M_DOCUMENT
    WHERE DOCTYPE = @DOCTYPE AND DOCNUM = @DOCNUM;

    UPDATE dbo.D_DETAILS
    SET DOCDATE = @DocDate, YEARCODE = @YearCode, PERIOD = @Period, COMPANYCODE = @Company
    WHERE DOC_ID = @Id
      AND (DOCDATE <> @DocDate OR YEARCODE <> @YearCode OR PERIOD <> @Period OR COMPANYCODE <> @Company);
END
GO

-- Copies the header of a purchasing document (date, year, period, nominal, supplier account, company) onto
-- those of its detail lines that differ. The rows affected are the lines updated.
CREATE PROCEDURE dbo.PSO_REPOLL_PURCHASING_DOCUMENT_UPDATES
    @DOCTYPE nvarchar(4),
    @DOCNUM int
AS
BEGIN
    DECLARE @Id int, @DocDate datetime, @YearCode varchar(max), @Period varchar(max), @Nominal varchar(max),
            @Account varchar(max), @Company varchar(max);

    SELECT @Id = Id, @DocDate = DOCDATE, @YearCode = YEARCODE, @Period = PERIOD, @Nominal = NOMINAL,
           @Account = ACCOUNT, @Company = COMPANYCODE
    FROM dbo.MP_DOCUMENT
    WHERE DOCTYPE = @DOCTYPE AND DOCNUM = @DOCNUM;

    UPDATE dbo.DP_DETAILS
    SET DOCDATE = @DocDate, YEARCODE = @YearCode, PERIOD = @Period, NOMINAL = @Nominal, ACCOUNT = @Account,
        COMPANYCODE = @Company
    WHERE DOC_ID = @Id
      AND (ISNULL(DOCDATE, '19000101') <> @DocDate OR YEARCODE <> @YearCode OR PERIOD <> @Period
           OR ISNULL(NOMINAL, '') <> ISNULL(@Nominal, '') OR ISNULL(ACCOUNT, '') <> ISNULL(@Account, '')
           OR COMPANYCODE <> @Company);
END
GO

-- Brings the nominal splits of a purchasing document's lines in line with the lines: each split takes
-- its rate (a percentage) of the line's total cost and the line's authorisation user.
CREATE PROCEDURE dbo.PSO_SYNC_DETAIL_CHANGES_TO_SPLITS
    @DOCTYPE nvarchar(4),
    @DOCNUM int
AS
BEGIN
    UPDATE dbo.DD_NOMINALSPLIT
    SET VALUE = ROUND(ISNULL((SELECT d.TOTALCOST FROM dbo.DP_DETAILS d WHERE d.Id = DD_NOMINALSPLIT.DETAIL_ID), 0) * RATE / 100, 2),
        AUTHUSER = (SELECT d.AUTHUSER FROM dbo.DP_DETAILS d WHERE d.Id = DD_NOMINALSPLIT.DETAIL_ID)
    WHERE DOCTYPE = @DOCTYPE AND DOCNUM = @DOCNUM
      AND DETAIL_ID IN (SELECT d.Id FROM dbo.DP_DETAILS d WHERE d.DOCTYPE = @DOCTYPE AND d.DOCNUM = @DOCNUM);
END
GO

-- A document, or a source document of its lines (DP_DETAILREF), that is only partly written off - some
-- lines at status WOFF, others not - gets the document status MIXED.
CREATE PROCEDURE dbo.PSO_APPLY_MIXED_STATUSES_TO_PARTIAL_WRITE_OFF
    @DOCTYPE nvarchar(4),
    @DOCNUM int
AS
BEGIN
    UPDATE dbo.MP_DOCUMENT
    SET POPSTATUS = 'MIXED'
    WHERE (Id IN (SELECT d.DOC_ID FROM dbo.DP_DETAILS d WHERE d.DOCTYPE = @DOCTYPE AND d.DOCNUM = @DOCNUM)
           OR Id IN (SELECT src.DOC_ID FROM dbo.DP_DETAILS src
                     JOIN dbo.DP_DETAILREF r ON r.REFNOFROM = src.REFNO
                     JOIN dbo.DP_DETAILS d ON d.REFNO = r.REFNOTO
                     WHERE d.DOCTYPE = @DOCTYPE AND d.DOCNUM = @DOCNUM))
      AND EXISTS (SELECT 1 FROM dbo.DP_DETAILS w WHERE w.DOC_ID = MP_DOCUMENT.Id AND w.POPSTATUS = 'WOFF')
      AND EXISTS (SELECT 1 FROM dbo.DP_DETAILS o WHERE o.DOC_ID = MP_DOCUMENT.Id AND ISNULL(o.POPSTATUS, '') <> 'WOFF')
      AND ISNULL(POPSTATUS, '') <> 'MIXED';
END
GO

-- Lines of @SourceDocumentType documents of a supplier location that can still progress to
-- @TargetDocumentType: the line status advances to it (MP_DOCSTATUS.ADVANCE) and part of the quantity is not
-- yet linked to a target line (DP_DETAILREF). @CountLines = 1 returns only the number of such lines.
-- @UserId is accepted but does not restrict the lines.
CREATE PROCEDURE dbo.PSO_DETAILS_FOR_PROGRESSION
    @SupplierLocationCode nvarchar(14),
    @SourceDocumentType nvarchar(4),
    @TargetDocumentType nvarchar(4),
    @UserId nvarchar(24) = NULL,
    @CountLines bit = 0
AS
BEGIN
    SET NOCOUNT ON;

    IF @CountLines = 1
    BEGIN
        SELECT COUNT(*)
        FROM dbo.DP_DETAILS d
        JOIN dbo.MP_DOCUMENT m ON m.Id = d.DOC_ID
        JOIN dbo.MP_DOCSTATUS s ON s.POPSTATUS = d.POPSTATUS
        LEFT JOIN (SELECT REFNOFROM, SUM(LINKQTY) AS Progressed FROM dbo.DP_DETAILREF GROUP BY REFNOFROM) p ON p.REFNOFROM = d.REFNO
        WHERE m.LOCATION = @SupplierLocationCode AND d.DOCTYPE = @SourceDocumentType AND s.ADVANCE = @TargetDocumentType
          AND ISNULL(d.QUANTITY, 0) > ISNULL(p.Progressed, 0);
        RETURN;
    END

    SELECT d.Id AS ID, d.UPCOUNT, d.DOCTYPE, d.DOCNUM, d.DETAILSTATUS, d.REFNO, d.DOCDATE, d.YEARCODE, d.PERIOD, d.DUEDATE,
           d.PNOMINAL, n.TITLE AS NOMTITLE, a.TITLE AS ACCTITLE, d.PACCOUNT, d.BUDGETCODE, d.DESCRIPTION,
           d.ITEMSPERBATCH, d.QUANTITY, d.PRICEPERBATCH, d.DISCOUNTRATE, d.DISCOUNTAMOUNT, d.TOTALCOST, d.VATRATE,
           d.POPSTATUS, d.STOCKTYPE, d.STOCKITEM, d.COMMID, d.USERID, d.INPUTDATE, d.INPUTTIME, d.PERSON,
           d.USERFIELD1, d.USERFIELD2, d.USERFIELD3, d.COMPANYCODE, d.ACTIONEDQTY, d.SHOWPRICES, d.TAXTYPE, d.UNIT,
           d.DOC_ID, d.AUTHUSER,
           CAST(ISNULL(p.Progressed, 0) AS decimal(18, 2)) AS TotalProgression,
           CAST(ISNULL(d.QUANTITY, 0) - ISNULL(p.Progressed, 0) AS decimal(18, 2)) AS OutstandingProgression,
           CAST(CASE WHEN ISNULL(d.QUANTITY, 0) = 0 THEN 0
                     ELSE ISNULL(d.TOTALCOST, 0) * (d.QUANTITY - ISNULL(p.Progressed, 0)) / d.QUANTITY END AS decimal(18, 2)) AS OutstandingValue,
           (SELECT MAX(t.DIMINISHING) FROM dbo.MP_STOCKTYPE t WHERE t.STOCKTYPE = d.STOCKTYPE) AS DiminishingMethod,
           m.SOURCEREF AS DocReference,
           c.COMMTEXT AS COMMENT
    FROM dbo.DP_DETAILS d
    JOIN dbo.MP_DOCUMENT m ON m.Id = d.DOC_ID
    JOIN dbo.MP_DOCSTATUS s ON s.POPSTATUS = d.POPSTATUS
    LEFT JOIN (SELECT REFNOFROM, SUM(LINKQTY) AS Progressed FROM dbo.DP_DETAILREF GROUP BY REFNOFROM) p ON p.REFNOFROM = d.REFNO
    LEFT JOIN dbo.M_NOMINAL n ON n.NOMINAL = d.PNOMINAL AND n.COMPANYCODE = d.COMPANYCODE
    LEFT JOIN dbo.M_ACCOUNT a ON a.LEDGER = n.LEDGER AND a.ACCOUNT = d.PACCOUNT
    LEFT JOIN dbo.M_COMMENTS c ON c.COMMID = d.COMMID
    WHERE m.LOCATION = @SupplierLocationCode AND d.DOCTYPE = @SourceDocumentType AND s.ADVANCE = @TargetDocumentType
      AND ISNULL(d.QUANTITY, 0) > ISNULL(p.Progressed, 0)
    ORDER BY d.DOCNUM, d.REFNO;
END
GO

-- The number of the given source detail lines (DP_DETAILS ids) whose quantity is already fully linked to
-- target lines (DP_DETAILREF); more than 0 means the document would progress a line twice.
CREATE PROCEDURE dbo.PSO_DOCUMENT_PROGRESSION_CHECK
    @SOURCEIDS dbo.SOURCEIDS READONLY
AS
BEGIN
    SET NOCOUNT ON;

    SELECT COUNT(*)
    FROM dbo.DP_DETAILS d
    JOIN (SELECT REFNOFROM, SUM(LINKQTY) AS Progressed FROM dbo.DP_DETAILREF GROUP BY REFNOFROM) p ON p.REFNOFROM = d.REFNO
    WHERE d.Id IN (SELECT ID FROM @SOURCEIDS)
      AND p.Progressed >= ISNULL(d.QUANTITY, 0);
END
GO

-- Removes the supplier catalogue (DP_STOCKITEM) of a stock type.
CREATE PROCEDURE dbo.PSO_REMOVE_CATALOGUE
    @STOCKTYPE nvarchar(25)
AS
BEGIN
    DELETE FROM dbo.DP_STOCKITEM
    WHERE STOCKTYPE = @STOCKTYPE;
END
GO

-- Sets a bank account's balance to the sum of the detail lines on its nominal (and account, when the bank
-- account names one) in its company.
CREATE PROCEDURE dbo.MELRETIX_RECALC_BANK_BALANCES
    @Bank_Account nvarchar(24)
AS
BEGIN
    UPDATE dbo.M_BANKACCT
    SET BALANCE = ISNULL((SELECT SUM(d.VALUE) FROM dbo.D_DETAILS d
                          WHERE d.NOMINAL = M_BANKACCT.NOMINAL
                            AND (ISNULL(M_BANKACCT.ACCOUNT, '') = '' OR d.ACCOUNT = M_BANKACCT.ACCOUNT)
                            AND (M_BANKACCT.COMPANYCODE IS NULL OR d.COMPANYCODE = M_BANKACCT.COMPANYCODE)), 0)
    WHERE BANKACCT = @Bank_Account;
END
GO

-- The legacy purchasing settings as (property path of PurchaseSettings, value) rows, for LegacySettingsService
-- (Braremex.Module.Purchasing.Application's Scripts/LegacySettingsScript.sql names this procedure). First the user fields named on the legacy
-- purchasing document types (MP_DOCTYPE.UFNAME1-3 of REQ, PORD, GRN and INV for the Requisition, Order,
-- GoodsReceived and Invoice sections), then the rows of company MELRETIX_SETTINGS class MELRETIX_PURCHASING,
-- whose SETTING is the property path itself (e.g. 'General.DecimalPlaces'), so they apply last.
CREATE PROCEDURE dbo.PSO_LOAD_LEGACY_PURCHASE_SETTINGS
AS
BEGIN
    SET NOCOUNT ON;

    SELECT PropertyName, PropertyValue
    FROM (
        SELECT 1 AS Part,
               u.Section + '.Document.UserField' + u.N + '.' + f.Name AS PropertyName,
               CASE f.Name WHEN 'Title' THEN u.Title WHEN 'IsEnabled' THEN 'True' ELSE 'Text' END AS PropertyValue
        FROM (
            SELECT CASE t.DOCTYPE WHEN 'REQ' THEN 'Requisition' WHEN 'PORD' THEN 'Order'
                                  WHEN 'GRN' THEN 'GoodsReceived' ELSE 'Invoice' END AS Section,
                   n.N,
                   CASE n.N WHEN '1' THEN t.UFNAME1 WHEN '2' THEN t.UFNAME2 ELSE t.UFNAME3 END AS Title
            FROM dbo.MP_DOCTYPE t
            CROSS JOIN (SELECT '1' AS N UNION ALL SELECT '2' UNION ALL SELECT '3') n
            WHERE t.DOCTYPE IN ('REQ', 'PORD', 'GRN', 'INV')
        ) u
        CROSS JOIN (SELECT 'Title' AS Name UNION ALL SELECT 'IsEnabled' UNION ALL SELECT 'Validation.Type') f
        WHERE ISNULL(u.Title, '') <> ''
        UNION ALL
        SELECT 2, SETTING, SETTINGVALUE
        FROM dbo.MELRETIX_SETTINGS
        WHERE SETTINGCLASS = 'MELRETIX_PURCHASING' AND COMPANYCODE = '' AND USERID = ''
    ) s
    ORDER BY Part, PropertyName;
END
GO

-- Seed rows of the legacy engine (stubs/MELRETIXNetObjects), which keeps a database's companies in M_COMPANY
-- and the security roles of its user groups in M_USERGROUP_ROLES: the company DEMO, ID 1.
INSERT INTO dbo.M_COMPANY (COMPANYCODE, TITLE, USE_TAX) VALUES ('DEMO', 'Demo company', 1);
