// Stand-in for the legacy MELRETIXNetObjects engine: where each kind of data item is kept. Every kind is a table
// of the company database (tasks: of the system database), as the program's own mappings read it (Braremex.Data's
// Mappings, with the [FieldIndex] numbers of Braremex.Domain's entities). A kind kept in several tables has one table a
// family: 0 accounting (M_/D_), 1 purchasing (MP_/DP_), 2 sales (MS_/DS_).
// Columns: "COLUMN=n" is field n of the item, "COLUMN=^n" field n of the document a line belongs to, no number
// none; ":value" is what a new row gets when the field is empty ('' empty text, today, now, user, company, or
// the literal). Field -2 holds the id of the record's comment (M_COMMENTS.COMMID).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELRETIXNetObjects
{
    internal sealed class StoredColumn
    {
        public string Name;
        public int Field = int.MinValue;
        public bool FromDocument;
        /// <summary>Read from the table's source only, never written.</summary>
        public bool ReadOnly;
        public string Default;
        public bool HasField => Field != int.MinValue;
    }

    internal sealed class StoredTable
    {
        public string Name;
        public int Family;
        public bool System;
        /// <summary>Column of the row's id; null for a table keyed by the kind's key fields.</summary>
        public string IdColumn;
        /// <summary>What is read instead of the table, or null; a table with a source but no columns to write is read only.</summary>
        public string Source;
        public bool ReadOnly => Source != null && Columns.All(c => c.ReadOnly || !c.HasField);
        public StoredColumn[] Columns;
        public bool ByCompany => Columns.Any(c => c.Name == "COMPANYCODE");
    }

    internal static class Tables
    {
        private const string Header = "DOCNUM=1:0 DOCTYPE=2:'' DOCDATE=5:today PERIOD=6:'' YEARCODE=7:'' INPUTDATE=8:today INPUTTIME=9:now USERID=23:user "
                                      + "USERFIELD1=24 USERFIELD2=25 USERFIELD3=26 AUTHUSER=29 AUTHSTATUS=30:N COMMID=-2:0 COMPANYCODE=:company";
        private const string Distribution = " NOMINAL=10 REQUIREDDATE=12 UPCOUNT=13:0 CONTACTCODE=16 LOCATION=19 PERSON=20 SETTLEMENTAMOUNT=21 SOURCEREF=22";
        private const string Line = "DOC_ID=1:0 DOCTYPE=2:'' DOCNUM=3:0 REFNO=4:0 DESCRIPTION=9 DUEDATE=10 TAXTYPE=17 INPUTDATE=36:today INPUTTIME=37:now "
                                    + "USERFIELD1=40 USERFIELD2=41 USERFIELD3=42 AUTHUSER=48 YEARCODE=52:'' PERIOD=53:'' COMMID=-2:0 COMPANYCODE=:company";
        private const string DistributionLine = " DOCDATE=^5 QUANTITY=13 STOCKITEM=15 STOCKTYPE=16 UNIT=20 ACTIONEDQTY=27 DISCOUNTAMOUNT=31 DISCOUNTRATE=32 "
                                                + "UPCOUNT=43:0 USERID=44:user VATRATE=45 DETAILSTATUS=14";
        private const string Location = "LOCATION=1 ACCOUNT=2 CONTACT=3 DELIVERYADDRESS=4 DELIVERYDETAILS=5 NAME=6 NODE=7 NOMINAL=8 PARENT=9 ROUTE=10 TAXTYPE=11 "
                                        + "TITLE=12 VAT_NOMINAL_ID=13 COMPANYCODE=:company";
        private const string Contact = "LOCATION=0:'' CONTACT=1:'' DEPARTMENT=2 EMAIL=3 FAX=4 FORENAMES=5 OFFICE=6 SALUTATION=7 SURNAME=8 TELEPHONE=9";
        private const string Analysis = "DETAIL_ID=1:0 USERFIELD_ID=2:0 USERFIELD_VALUE=3:''";

        private static readonly Dictionary<Type, StoredTable[]> Kinds = new Dictionary<Type, StoredTable[]>();

        /// <summary>The rows an account keeps beside its own: its name and address, and its bank details.</summary>
        internal static readonly StoredTable[] AccountParts =
        {
            T("M_NAMEACCOUNT", null, "LEDGER=1 ACCOUNT=2 PRENAME=13 ADDRESSNAME=14 ADDRESS1=15 ADDRESS2=16 ADDRESS3=17 POSTTOWN=18 COUNTY=19 POSTCODE1=20 "
                                     + "POSTCODE2=21 COUNTRY=22 TELEPHONE=23 FAXNO=24 TAXNUMBER=25 CONTACT=26 SALUTATION=27 RSCOMMENT=28 FACTORLEDGER=29 "
                                     + "FACTORACCOUNT=30 CREDITLIMIT=31 TAXCTRYCODE=32 ADDRESSFORMAT=33 TURNOVERLIMIT=34 EMAIL_ADDRESS=35"),
            T("D_NAMEBANKINFO", null, "LEDGER=1 ACCOUNT=2 BANKNAME=43 SORTCODE=44 BANKTYPE=45 ACCOUNTTYPE=46 ACCOUNTNUMBER=47 TITLE=48 USERREF=49")
        };

        static Tables()
        {
            // An account with its name and address, its bank details and the dates of its tax account (M_NAMEACCOUNT,
            // D_NAMEBANKINFO and M_TAXACCOUNT, keyed by ledger and account, written by PSFCI_Account.OnSaved).
            var account = T("M_ACCOUNT", "ID", "LEDGER=1 ACCOUNT=2 LEDGER_ID=3:0 TITLE=4 TYPE=5 ALLOCATION=6:0 DETAILSTATUS=7 EXTERNALALLOC=8 CURRENCY=9 "
                                               + "ACCESS=10:0 INPUTALLOWED=11 COMMID=-2:0 ROLE_VIEW=40 ROLE_MODIFY=41 ROLE_POST=42 ~TAXSTART=36 ~TAXEND=37");
            var parts = AccountParts.SelectMany(p => p.Columns.Where(c => c.Field > 2).Select(c => new { p.Name, Column = c })).ToList();
            account.Columns = account.Columns.Concat(parts.Select(p => new StoredColumn { Name = p.Name + "_" + p.Column.Name, Field = p.Column.Field, ReadOnly = true })).ToArray();
            account.Source = "(SELECT a.*, t.STARTDATE AS TAXSTART, t.ENDDATE AS TAXEND" + string.Concat(parts.Select(p => $", {p.Name}.{p.Column.Name} AS {p.Name}_{p.Column.Name}"))
                             + " FROM M_ACCOUNT a LEFT JOIN M_TAXACCOUNT t ON t.LEDGER = a.LEDGER AND t.ACCOUNT = a.ACCOUNT"
                             + string.Concat(AccountParts.Select(p => $" LEFT JOIN {p.Name} ON {p.Name}.LEDGER = a.LEDGER AND {p.Name}.ACCOUNT = a.ACCOUNT")) + ") AS accounts";
            Map<PSFCI_Account>(account);
            Map<PSFCI_AccountIndex>(T("D_ACCTKEYS", "Id", "LEDGER=1:'' ACCOUNT=2:'' KEYNAME=3:'' KEYVALUE=4:''"));
            Map<PSFCI_AccountTerm>(T("D_NAMETERMS", "Id", "LEDGER=1 ACCOUNT=2 PROFILE=3 TERMS=4 TITLE=5 TERMTYPE=6 TERMMONTHS=7:0 TERMDAYS=8:0 TERMRATE=9:0 "
                                                         + "GRACEPERIOD=10:0 WRITEOFFTYPE=11 WRITEOFFVALUE=12:0 DISCOUNT_NOMINAL=13 COMPANYCODE=:company"));
            // An account's turnover in a year: the sums of its posted lines.
            Map<PSFCI_AccountTurnover>(new StoredTable
            {
                Name = "D_DETAILS", Columns = Parse("~LEDGER=0 ~ACCOUNT=1 ~YEARCODE=2 ~ACCCURRENCY=4 ~USERVALUE=5"),
                Source = "(SELECT LEDGER, ACCOUNT, YEARCODE, SUM(ACCCURRENCY) AS ACCCURRENCY, SUM(USERVALUE) AS USERVALUE FROM D_DETAILS "
                         + "WHERE ACCOUNT IS NOT NULL GROUP BY LEDGER, ACCOUNT, YEARCODE) AS turnovers"
            });
            Map<PSFCI_AccountUFValue>(T("D_ACCOUNTUSERFIELDS", "ID", "ACCOUNT_ID=0:0 USERFIELD_ID=2:0 USERFIELD_VALUE=8"));
            // Sales lines have no table of analysis values.
            Map<PSFCI_Analysis>(T("D_DETAIL_USERFIELDS", "ID", Analysis), T("DP_DETAIL_USERFIELDS", "ID", Analysis, 1));
            Map<PSFCI_BankAccount>(T("M_BANKACCT", "Id", "BANKACCT=1 TITLE=2 NOMINAL=3 ACCOUNT=4 SORTCODE=5 BALANCE=6:0 LASTSHEET=7:0 BANKTYPE=8 ACCESS=9:0 "
                                                         + "INPUTALLOWED=10 COMMID=-2:0 COMPANYCODE=:company"));
            Map<PSFCI_Budget>(T("M_BUDGET", "Id", "BUDGETCODE=0 TITLE=1 ACCESS=2:0 TRANSACTIONAL=3:0"));
            Map<PSFCI_BudgetProfile>(T("M_BUDPROFILE", "Id", "PROFILE=0 TITLE=1 ENTRYMODE=2"));
            Map<PSFCI_Currency>(T("M_CURRENCY", "Id", "CURRENCY=1 TITLE=2 ACCESS=3:0 SYMBOL=4 DISPLAYDECIMALS=5:0 RATEDECIMALS=6:0 COMMID=-2:0"));
            Map<PSFCI_CurrencyRate>(T("D_CURRENCY", "Id", "CURRENCY=1 STARTDATE=2:today RATE=3:0 RATEDECIMALS=4:0"));
            Map<PSFCI_Detail>(
                T("D_DETAILS", "Id", Line + " DOCDATE=^5:today NOMINAL=5:'' LEDGER=6 ACCOUNT=7 DETAILSTATUS=14:'' ACCCURRENCY=21:0 DOCCURRENCY=22:0 VALUE=23:0 "
                                     + "NOMCURRENCY=24:0 USERVALUE=25:0 ALLOCATION=29:0 DISCOUNT=31:0 HIGHDATE=33 HIGHPERIOD=34 HIGHYEAR=35 PAYLIST=38 "
                                     + "XACCOUNT=46 XLEDGER=47 TRANSACTIONTYPE=51:0"),
                T("DP_DETAILS", "Id", Line + DistributionLine + " PNOMINAL=5 PACCOUNT=7 ITEMSPERBATCH=11 PRICEPERBATCH=12 TOTALCOST=19 POPSTATUS=26 SHOWPRICES=39", 1),
                T("DS_DETAILS", "Id", Line + DistributionLine + " NOMINAL=5 ACCOUNT=7 AMOUNT=8 TOTALAMOUNT=18 SOPSTATUS=26 ALLOCATEDQTY=28 BUDGETCODE=30", 2));
            Map<PSFCI_DSplit>(T("DD_NOMINALSPLIT", "ID", "DETAIL_ID=1:0 DOCTYPE=2:'' DOCNUM=3:0 REFNO=4:0 ACCOUNT=5 LEDGER=6 NOMINAL=7:'' RATE=8:0 TYPE=9 "
                                                       + "UPCOUNT=10:0 VALUE=11:0 NOMINAL_ID=12:0 ACCOUNT_ID=13:0 NOMINAL_DB_ID=14:0 AUTHUSER=15 COMPANYCODE=:company"));
            Map<PSFCI_Document>(
                T("M_DOCUMENT", "Id", Header + " CURRENCY=17 PREVIOUSDATE=31 PREVIOUSTIME=32 STATUS=11"),
                T("MP_DOCUMENT", "Id", Header + Distribution + " AMOUNT=4 POPSTATUS=11 ACCOUNT=14 ADDRESS=15", 1),
                T("MS_DOCUMENT", "Id", Header + Distribution + " ACCOUNT=3 SOPSTATUS=11 CURRENCY=17 NOTES=28", 2));
            Map<PSFCI_DocumentStatus>(T("MP_DOCSTATUS", null, "POPSTATUS=0:'' TITLE=1 SETDETAILS=2 SETDOCUMENT=3 SETLINKED=4 AUTOPRINT=5 COMMITAMOUNT=6 FIXED=7 "
                                                              + "ADVANCE=8 STOCKLINK=9 DISPUTE=10 ACCRUE_VALUE=11:0"));
            // Accounting document types, and those of purchasing and sales (which share MP_DOCTYPE).
            Map<PSFCI_DocumentType>(
                T("M_DOCTYPE", "Id", "DOCTYPE=0:'' ACCESS=1:0 CALCDISCOUNTS=2:'' CURRENCY=3 DETAILSTATUS=4:'' DOCCOUNT=5:0 INPUTALLOWED=6:'' RANGETYPE=7:'' "
                                     + "REGISTER=8:0 REVERSAL=9:'' REVERSALN=10:0 SHOWTURNOVER=11:'' TITLE=12:'' REGISTERFORM=13 AUTOPRINTUDI=14:0 "
                                     + "INPUTFORM=15 OUTPUTFORM=16 CHECK_MINIMUM_BALANCE=23:0 CHECK_MAXIMUM_BALANCE=24:0 COMMID=-2:0"),
                T("MP_DOCTYPE", null, "DOCTYPE=0:'' DETAILSTATUS=4 DOCCOUNT=5:0 RANGETYPE=7 REVERSAL=9 TITLE=12:'' UFMAP1=17:0 UFMAP2=18:0 UFMAP3=19:0 UFNAME1=20 UFNAME2=21 UFNAME3=22 COMMID=-2:0", 1));
            Map<PSFCI_DocumentTypeRange>(T("D_DOCTYPERANGE", "Id", "DOCTYPE=5 ACCESS=1:0 FIRSTNUMBER=2:0 NEXTNUMBER=3:0 LASTNUMBER=4:0 COMMID=:0"));
            Map<PSFCI_Index>(T("M_KEYS", "Id", "KEYNAME=1:'' TITLE=2:'' KEYLEDGER=3:'' LEDGER=4 KEYFIELD=5 KEYVALUE=6:'' KEYENTRIES=7:'' KEYSTATE=8:''"));
            Map<PSFCI_IndexValue>(T("D_KEYVALUES", "Id", "KEYNAME=1:'' KEYVALUE=2:'' TITLE=3"));
            Map<PSFCI_InterimDocument>(T("M_INTERIMDOC", "Id", "TYPE=1 DOCNUM=2:0 DOCDATE=3:today USERID=4 AUTHUSER=5 AUTHSTATUS=6 INFO1=7 ACCDOC_ID=8:0 "
                                                               + "CLOSED=9:0 COMMID=-2:0 NOMINAL_ID=11:0 ACCOUNT_ID=12:0"));
            Map<PSFCI_Keylist>(T("M_KEYLIST", null, "KEYLIST=0:'' TITLE=1 HIERARCHICAL=2:0"));
            Map<PSFCI_KeylistKey>(T("D_KEYLISTKEY", "Id", "KEYLIST=0 KEYLISTKEY=1 TITLE=2 KEYLISTNUMBER=3 KEYLISTVALUE=4 KEYLISTTEXT=5 COMPANY_ID=6 FOLDER=:0"));
            Map<PSFCI_Ledger>(T("M_LEDGER", "Id", "LEDGER=0:'' TITLE=1:'' TYPE=2:'' NOMINAL=3 ACCESS=4:0 DETAILSTATUS=5:'' INPUTALLOWED=6:N ACCOUNTRANGE=7:'' "
                                                   + "FROMACCOUNT=8 TOACCOUNT=9 VATDEFCTRYCODE=10 ADDRESSFORMAT=11 CHANGEREF=12:0 EXTERNALALLOC=13:N WRITEOFFLIMIT=14:0 "
                                                   + "WRITEOFFDOCTYPE=15 CURRDIFFDOCTYPE=16 ADVANCEDSEARCH=17:N FLAGS=19:0 VALIDATION=21 ACC_DEFAULT_TAB=22 "
                                                   + "BANK_DETAILS_REQUIRED=23:0 PAYMENT_TERMS_REQUIRED=24:0 ROLE_VIEW=25 ROLE_MODIFY=26 ROLE_VIEW_ACCOUNT=27 "
                                                   + "ROLE_MODIFY_ACCOUNT=28 ROLE_POST=29 COMMID=-2"));
            Map<PSFCI_LedgerUFDefn>(T("M_LEDGERUSERFIELDS", null, "LEDGER_ID=0:0 USERFIELD_ID=1:0 USERFIELD_POSITION=2:0 MANDATORY=3:0"));
            Map<PSFCI_Location>(T("MP_LOCATION", "Id", Location, 1), T("MS_LOCATION", "Id", Location, 2));
            Map<PSFCI_Nominal>(T("M_NOMINAL", "Id", "NOMINAL=1:'' TITLE=2:'' LEDGER=3 LEDGER_ID=4 ACCESS=5:0 INPUTALLOWED=6:N TYPE=7:'' ALLOCATION=8:0 "
                                                     + "DETAILSTATUS=9:'' EXTERNALALLOC=10:N SHOWUSERVALUE=11:N CURRENCY=12 USE_BALANCE_CHECK=13:0 "
                                                     + "MINIMUM_BALANCE=14:0 MAXIMUM_BALANCE=15:0 COMPANYCODE=16:company NOMAN1=17 NOMAN2=18 NOMAN3=19 NOMAN4=20 "
                                                     + "NOMAN5=21 NOMAN6=22 NOMAN7=23 NOMAN8=24 NOMAN9=25 NOMAN10=26 PROFILE=27 ROLE_VIEW=29 ROLE_MODIFY=30 "
                                                     + "ROLE_ADD_LEDGER=31 ROLE_POST=32 USERFIELD_SET_ID=33 COMMID=-2"));
            Map<PSFCI_NominalAnalysis>(T("D_NOMANALYSIS", "ID", "ANALYSISCODE=1:0 TITLE=2 POSFROM=3:0 POSTO=4:0 NAVIGATE=5:0 PROTECTED=6 REQUIRED=7 KEYLIST=8 "
                                                                + "COMPANYCODE=:company"));
            Map<PSFCI_NominalIndex>(T("D_NOMKEYS", "Id", "NOMINAL=1 KEYNAME=2 KEYVALUE=3 COMPANYCODE=:company"));
            Map<PSFCI_Period>(T("M_PERIOD", "Id", "YEARCODE=1 PERIOD=2 TITLE=3 PERIODEND=4 ACCESS=5:0 MNEMONIC=6 COMPANYCODE=:company"));
            Map<PSFCI_RecurringDocument>(T("M_DOCRECUR", null, "NAME=0:'' DOCNUM=1:0 ENDDATE=2:today INTERVAL=3:0 INTERVALTYPE=4 MONTHEND=5 NUMOCCUR=6:0 "
                                                               + "PERIODTYPE=7:0 SOURCETYPE=8 STARTDATE=9:today TARGETSTATUS=10 TARGETTYPE=11 TITLE=12"));
            // The purchase catalogue, and the sales items.
            Map<PSFCI_StockItem>(
                T("DP_STOCKITEM", null, "STOCKTYPE=1:'' STOCKITEM=0:'' ACCOUNT=2 ITEMSPERBATCH=4:0 LEDGER=6 UNIT=20 LEADTIME=:0 ORDERECO=:0 ORDERMIN=:0 "
                                        + "PREFSUPPLIER=:0 PRICE=:0 QUANTITY=:0 UNITDP=:0 COMMID=:0", 1),
                T("DS_STOCKITEM", null, "STOCKTYPE=1:'' STOCKITEM=0:'' UNIT=20 NETMASS=:0 PRICE=:0 PROCESSTIME=:0 QUANTITY=:0 SUPPUNITS=:0 UNITDP=:0 VOLUME=:0 COMMID=:0", 2));
            Map<PSFCI_StockType>(T("MP_STOCKTYPE", "Id", "STOCKTYPE=1 UNIT=24 ALLOCATEDQTY=:0 COSTPRICE=:0 INSTOCKQTY=:0 MAXSTOCK=:0 MINSTOCK=:0 ORDERMIN=:0 "
                                                         + "PORDEREDQTY=:0 REORDER=:0 SHELFLIFE=:0 SORDEREDQTY=:0 STDCOSTPRICE1=:0 STDCOSTPRICE2=:0 UNITDP=:0 "
                                                         + "COMMID=:0 USEDATES=:0 USEBATCH=:0"));
            Map<PSFCI_Task>(new StoredTable { Name = "MELRETIX_TASKS", IdColumn = "Id", System = true, Columns = Parse("USERID=1 TASKDATE=2 TEXT=3 HYPERLINK=4") });
            Map<PSFCI_UserFieldDefinition>(T("M_USERFIELDS", "Id", "TITLE=1 DATA_TYPE=2:0 KEYLIST=3 DESCRIPTION=4 LEDGER_ID=5"));
            Map<PSFCI_UserfieldSet>(T("M_USERFIELD_SETS", "Id", "SET_NAME=1 DESCRIPTION=2"));
            Map<PSFCI_UserfieldSetEntry>(T("D_USERFIELD_SETS", "Id", "SET_ID=1:0 USERFIELD_ID=2:0 MANDATORY=3:0 VISIBILITY=4:0"));
            Map<CommentItem>(T("M_COMMENTS", "COMMID", "COMMTEXT=1:''"));
            Map<ContactItem>(T("DP_CONTACTS", null, Contact, 1), T("DS_CONTACTS", null, Contact, 2));
            Map<DocumentEventItem>(T("MP_DOCEVENT", null, "DOCTYPE=0:'' DOCNUM=1:0 REFNO=8:0 EVENTDATE=7:now USERID=6:user EVENT=2:'' DATA1=3 DATA2=4 DATA3=5"));
        }

        private static void Map<T>(params StoredTable[] tables) => Kinds[typeof(T)] = tables;

        private static StoredTable T(string name, string idColumn, string columns, int family = 0) =>
            new StoredTable { Name = name, IdColumn = idColumn, Family = family, Columns = Parse(columns) };

        private static StoredColumn[] Parse(string columns) =>
            columns.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(entry =>
            {
                var parts = entry.Split('=');
                var value = parts[1].Split(new[] { ':' }, 2);
                var column = new StoredColumn { Name = parts[0].TrimStart('~'), ReadOnly = parts[0].StartsWith("~"), FromDocument = value[0].StartsWith("^"), Default = value.Length > 1 ? value[1] : null };
                if (value[0].Trim('^').Length > 0)
                    column.Field = int.Parse(value[0].Trim('^'));
                return column;
            }).ToArray();

        internal static StoredTable[] Of(Type kind) =>
            Kinds.TryGetValue(kind, out var tables) ? tables : throw new MelretixExceptionBase($"The stand-in keeps no {kind.Name}.");

        /// <summary>What a column without a value gets in a new row.</summary>
        internal static object Default(StoredColumn column, IPSFSession session)
        {
            switch (column.Default)
            {
                case null: return DBNull.Value;
                case "''": return string.Empty;
                case "today": return DateTime.Today;
                case "now": return DateTime.Now;
                case "user": return session.UserId;
                case "company": return session.Company;
                default: return int.TryParse(column.Default, out var number) ? (object)number : column.Default;
            }
        }
    }
}
