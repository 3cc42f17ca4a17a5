// Stand-in for the legacy MELRETIXNetObjects engine: the business objects other than documents. Each
// answers from the records stored through the business objects in the session's database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Braremex.Domain.Common;

namespace MELRETIXNetObjects
{
    public interface IPSFBO_Accounts : IPSFBO_Base
    {
        IPSFNetDataItem Account(int accountId);
        IPSFNetDataItem Account(string ledgerCode, string accountCode);
        int AccountId(string ledgerCode, string accountCode, int databaseId);
        string AccountTitle(string ledgerCode, string accountCode);
        IPSFNetDataItem BankAccount(string bankAccountCode);
        bool CanModifyAccountsInLedger(string ledgerCode, bool create);
        IsInUse CheckAccount(int accountId, int databaseId);
        IsInUse CheckAccount(string ledgerCode, string accountCode, int databaseId);
        IsInUse CheckBankAccount(string bankAccountCode);
        bool IsAccountCodeValid(string ledgerCode, string accountCode);
        bool IsAccountInUse(string ledgerCode, string accountCode);
        bool IsAccountUnique(string accountCode);
        IPSFNetDataItem TaxAccount(string nominalCode, DateTime documentDate);
        string TaxAccountCode(string nominalCode, DateTime documentDate, ref string ledgerCode);
        string UserFieldValue(string ledgerCode, string accountCode, string userFieldName);
    }

    public class PSFBO_Accounts : MELRETIXBusinessObjectBase, IPSFBO_Accounts
    {
        public IPSFNetDataItem Account(int accountId) => Find<PSFCI_Account>(r => r.Id == accountId);

        public IPSFNetDataItem Account(string ledgerCode, string accountCode) =>
            Find<PSFCI_Account>(r => Same(r.V(1), ledgerCode) && Same(r.V(2), accountCode));

        /// <summary>Id of the account, or 0. A database id other than int.MinValue must be the session's database.</summary>
        public int AccountId(string ledgerCode, string accountCode, int databaseId)
        {
            if (databaseId != int.MinValue && !IsSessionDatabase(databaseId))
                return 0;
            return (Account(ledgerCode, accountCode) as PSFNetDataItem)?.RowId ?? 0;
        }

        public string AccountTitle(string ledgerCode, string accountCode) => CUtils.DataValueAsStr(Account(ledgerCode, accountCode), 4);

        public IPSFNetDataItem BankAccount(string bankAccountCode) => Find<PSFCI_BankAccount>(r => Same(r.V(1), bankAccountCode));

        /// <summary>The ledger must exist, the group's access level must reach the ledger's (and Update, or Full to
        /// create), and the ledger's modify-account role, if any, must be held.</summary>
        public bool CanModifyAccountsInLedger(string ledgerCode, bool create)
        {
            var ledger = Find<PSFCI_Ledger>(r => Same(r.V(0), ledgerCode));
            if (ledger == null)
                return false;
            var session = RequireSession();
            if (session.IsSuperUser)
                return true;
            var role = CUtils.DataValueAsStr(ledger, 28);
            if (role.Length > 0 && !session.UserHasSecurityRole(role))
                return false;
            return session.GroupAccessLevel >= Math.Max(CUtils.DataValueAsInt(ledger, 4), create ? 3 : 2);
        }

        public IsInUse CheckAccount(int accountId, int databaseId)
        {
            var account = databaseId == int.MinValue || IsSessionDatabase(databaseId) ? Account(accountId) : null;
            return account == null ? IsInUse.DoesNotExist : CheckAccount(CUtils.DataValueAsStr(account, 1), CUtils.DataValueAsStr(account, 2), databaseId);
        }

        /// <summary>An account is in use once a document line posts to it.</summary>
        public IsInUse CheckAccount(string ledgerCode, string accountCode, int databaseId) =>
            InUse(databaseId == int.MinValue || IsSessionDatabase(databaseId) ? Account(ledgerCode, accountCode) : null);

        public IsInUse CheckBankAccount(string bankAccountCode)
        {
            var bank = BankAccount(bankAccountCode);
            return InUse(bank != null, bank != null && CUtils.VarAsDecimal(bank.Value(6)) != 0m);
        }

        /// <summary>A valid code pattern of up to 12 characters, inside the ledger's account range when it has one.</summary>
        public bool IsAccountCodeValid(string ledgerCode, string accountCode)
        {
            var ledger = Find<PSFCI_Ledger>(r => Same(r.V(0), ledgerCode));
            if (ledger == null || !MELRETIXNetSystem.IsCodeValidPattern(accountCode, 12))
                return false;
            var from = CUtils.DataValueAsStr(ledger, 8);
            var to = CUtils.DataValueAsStr(ledger, 9);
            return (from.Length == 0 || string.CompareOrdinal(accountCode, from) >= 0) && (to.Length == 0 || string.CompareOrdinal(accountCode, to) <= 0);
        }

        public bool IsAccountInUse(string ledgerCode, string accountCode) => CheckAccount(ledgerCode, accountCode, int.MinValue) == IsInUse.DefinatelyInUse;

        public bool IsAccountUnique(string accountCode) => !Exists<PSFCI_Account>(r => Same(r.V(2), accountCode));

        /// <summary>First account of a ledger controlled by the nominal whose tax dates cover the date, or null.</summary>
        public IPSFNetDataItem TaxAccount(string nominalCode, DateTime documentDate)
        {
            var ledgers = Rows<PSFCI_Ledger>().Where(r => Same(r.V(3), nominalCode)).Select(r => r.S(0)).ToList();
            return FindAll<PSFCI_Account>(r => ledgers.Any(l => Same(r.V(1), l))
                                               && (!(r.V(36) is DateTime start) || start <= documentDate)
                                               && (!(r.V(37) is DateTime end) || end >= documentDate)).FirstOrDefault();
        }

        public string TaxAccountCode(string nominalCode, DateTime documentDate, ref string ledgerCode)
        {
            var account = TaxAccount(nominalCode, documentDate);
            if (account == null)
                return string.Empty;
            ledgerCode = CUtils.DataValueAsStr(account, 1);
            return CUtils.DataValueAsStr(account, 2);
        }

        public string UserFieldValue(string ledgerCode, string accountCode, string userFieldName)
        {
            var userField = Find<PSFCI_UserFieldDefinition>(r => Same(r.V(1), userFieldName));
            var account = Account(ledgerCode, accountCode);
            if (userField == null || account == null)
                return string.Empty;
            return CUtils.DataValueAsStr(account.AssocList(DataTypes.AccountUserFieldValue).FindItem(2, userField.RowId), 8);
        }

        private bool IsSessionDatabase(int databaseId)
        {
            return LegacyData.Database(RequireSession().ServerName, RequireSession().ActiveDatabase)?.Id == databaseId;
        }
    }

    public interface IPSFBO_Budgets : IPSFBO_Base
    {
        IPSFNetDataItem Budget(string budgetCode);
        bool BudgetExists(string budgetCode);
        IsInUse CheckBudgetCode(string budgetCode);
        BudgetStatus CheckDocument(IPSFNetDataItem document);
        IsInUse CheckProfile(string profileCode);
        string DefaultBudget { get; }
        IPSFNetDataItem Profile(string profileCode);
    }

    public class PSFBO_Budgets : MELRETIXBusinessObjectBase, IPSFBO_Budgets
    {
        private const int BudgetCodeField = 30;

        public IPSFNetDataItem Budget(string budgetCode) => Find<PSFCI_Budget>(r => Same(r.V(0), budgetCode));

        public bool BudgetExists(string budgetCode) => Budget(budgetCode) != null;

        /// <summary>A budget is in use once a document line names it.</summary>
        public IsInUse CheckBudgetCode(string budgetCode) =>
            InUse(BudgetExists(budgetCode), Exists<PSFCI_Detail>(r => Same(r.V(BudgetCodeField), budgetCode)));

        /// <summary>Errors when a line of the document names a budget that does not exist, or costs more than is left of
        /// the budget of its nominal, account and period (MELRETIX_BudgetCheck: budget less actuals and commitments); a
        /// line without a budget code is checked against the default budget, else every budget of its nominal.</summary>
        public BudgetStatus CheckDocument(IPSFNetDataItem document)
        {
            var lines = document?.AssocList(DataTypes.PDetail);
            if (lines == null)
                return BudgetStatus.Ok;
            var session = RequireSession();
            foreach (IPSFNetDataItem line in lines)
            {
                var code = CUtils.DataValueAsStr(line, BudgetCodeField);
                if (code.Length > 0 && !BudgetExists(code))
                    return BudgetStatus.Errors;
                var nominal = CUtils.DataValueAsStr(line, 5);
                if (nominal.Length == 0)
                    continue;
                var year = CUtils.DataValueAsStr(line, 52, CUtils.DataValueAsStr(document, 7));
                var period = CUtils.DataValueAsStr(line, 53, CUtils.DataValueAsStr(document, 6));
                var cost = new[] { 19, 18, 23, 22 }.Select(f => line.Value(f)).FirstOrDefault(v => !CUtils.IsEmpty(v));
                var codes = new List<string>();
                if (code.Length == 0)
                    code = DefaultBudget;
                if (code.Length > 0)
                    codes.Add(code);
                else
                    LegacyStore.Read(session, "SELECT DISTINCT BUDGETCODE FROM D_BUDGET WHERE NOMINAL = @nominal AND COMPANYCODE = @company",
                        new[] { new SqlParameter("@nominal", nominal), new SqlParameter("@company", session.Company) }, row => codes.Add(CUtils.VarAsStr(row[0])));
                foreach (var budget in codes)
                {
                    decimal? left = null;
                    LegacyStore.Read(session, "EXEC MELRETIX_BudgetCheck @Budget = @budget, @Company = @company, @YearCode = @year, @Period = @period, @Nominal = @nominal, @Account = @account",
                        new[] { new SqlParameter("@budget", budget), new SqlParameter("@company", session.Company), new SqlParameter("@year", year),
                                new SqlParameter("@period", period), new SqlParameter("@nominal", nominal), new SqlParameter("@account", CUtils.DataValueAsStr(line, 7)) },
                        row => left = CUtils.VarAsDecimal(row[11]) == 0m ? (decimal?)null : CUtils.VarAsDecimal(row[13]));
                    if (left.HasValue && CUtils.VarAsDecimal(cost) > left.Value)
                        return BudgetStatus.Errors;
                }
            }
            return BudgetStatus.Ok;
        }

        public IsInUse CheckProfile(string profileCode) => InUse(Profile(profileCode) != null, false);

        public string DefaultBudget => CUtils.VarAsStr(LegacyStore.GetParameter(RequireSession(), LegacyStore.Db(RequireSession()), (int)StringParameters.DefaultBudget));

        public IPSFNetDataItem Profile(string profileCode) => Find<PSFCI_BudgetProfile>(r => Same(r.V(0), profileCode));
    }

    public interface IPSFBO_Currencies : IPSFBO_Base
    {
        IsInUse CheckCurrency(string currencyCode);
        bool CheckDP(string currencyCode, decimal amount);
        IPSFNetDataItem Currency(string currencyCode);
        int CurrencyDP(string currencyCode);
        decimal FromBase(string currencyCode, decimal amount, DateTime effectiveDate, ref decimal errorAmount);
        decimal ToBase(string currencyCode, decimal amount, DateTime effectiveDate, ref decimal errorAmount);
        IPSFNetDataItem Rate(string currencyCode, DateTime date);
        decimal RoundToCurrency(decimal amount, string currencyCode);
    }

    public class PSFBO_Currencies : MELRETIXBusinessObjectBase, IPSFBO_Currencies
    {
        /// <summary>A currency is in use once a document is in it.</summary>
        public IsInUse CheckCurrency(string currencyCode) =>
            InUse(Currency(currencyCode) != null, Exists<PSFCI_Document>(r => Same(r.V(17), currencyCode)));

        public bool CheckDP(string currencyCode, decimal amount) => RoundToCurrency(amount, currencyCode) == amount;

        public IPSFNetDataItem Currency(string currencyCode) => Find<PSFCI_Currency>(r => Same(r.V(1), currencyCode));

        /// <summary>Display decimals of the currency; "" or an unknown code is the home currency (HomeDecimalPlaces, else 2).</summary>
        public int CurrencyDP(string currencyCode)
        {
            var currency = string.IsNullOrEmpty(currencyCode) ? null : Currency(currencyCode);
            if (currency != null && !CUtils.IsEmpty(currency.Value(5)))
                return CUtils.DataValueAsInt(currency, 5);
            var home = LegacyStore.GetParameter(RequireSession(), LegacyStore.Db(RequireSession()), (int)NumericParameters.HomeDecimalPlaces);
            return CUtils.IsEmpty(home) ? 2 : CUtils.VarAsInt(home);
        }

        /// <summary>Home amount to the currency at the rate in force: amount * rate, rounded; the rounding goes to errorAmount.</summary>
        public decimal FromBase(string currencyCode, decimal amount, DateTime effectiveDate, ref decimal errorAmount)
        {
            var exact = amount * RateValue(currencyCode, effectiveDate);
            var rounded = RoundToCurrency(exact, currencyCode);
            errorAmount = exact - rounded;
            return rounded;
        }

        /// <summary>Currency amount to home: amount / rate, rounded to the home currency; the rounding goes to errorAmount.</summary>
        public decimal ToBase(string currencyCode, decimal amount, DateTime effectiveDate, ref decimal errorAmount)
        {
            var exact = amount / RateValue(currencyCode, effectiveDate);
            var rounded = RoundToCurrency(exact, string.Empty);
            errorAmount = exact - rounded;
            return rounded;
        }

        /// <summary>The latest rate of the currency that starts on or before the date.</summary>
        public IPSFNetDataItem Rate(string currencyCode, DateTime date) =>
            FindAll<PSFCI_CurrencyRate>(r => Same(r.V(1), currencyCode) && r.V(2) is DateTime start && start <= date)
                .OrderByDescending(r => (DateTime)r.Value(2)).FirstOrDefault();

        public decimal RoundToCurrency(decimal amount, string currencyCode) => Math.Round(amount, CurrencyDP(currencyCode), MidpointRounding.AwayFromZero);

        private decimal RateValue(string currencyCode, DateTime date)
        {
            var rate = string.IsNullOrEmpty(currencyCode) ? 0m : CUtils.VarAsDecimal(Rate(currencyCode, date)?.Value(3));
            return rate == 0m ? 1m : rate;
        }
    }

    public interface IPSFBO_Indices : IPSFBO_Base
    {
        IPSFNetDataItem Index(string indexCode);
        bool IsClosedSet(string indexName);
        PSFBO_Indices_Base.IndexValueValid ValidateIndexValue(string indexName, string value);
        string ValueTitle(string indexName, string value);
    }

    public class PSFBO_Indices_Base : MELRETIXBusinessObjectBase
    {
        public enum IndexValueValid { iscValid = 0, iscError = 1, iscNotInSet = 2, iscEmpty = 3 }
    }

    public class PSFBO_Indices : PSFBO_Indices_Base, IPSFBO_Indices
    {
        public IPSFNetDataItem Index(string indexCode) => Find<PSFCI_Index>(r => Same(r.V(1), indexCode));

        public bool IsClosedSet(string indexName) => IsClosed(Index(indexName)?.Value(6));

        /// <summary>iscError for an unknown index, iscEmpty for no value, iscNotInSet for a value missing from a closed set.</summary>
        public IndexValueValid ValidateIndexValue(string indexName, string value)
        {
            var index = Index(indexName);
            if (index == null)
                return IndexValueValid.iscError;
            if (string.IsNullOrWhiteSpace(value))
                return IndexValueValid.iscEmpty;
            if (IsClosed(index.Value(6)) && index.AssocList(DataTypes.PSFCI_IndexValue).FindItem(2, value) == null)
                return IndexValueValid.iscNotInSet;
            return IndexValueValid.iscValid;
        }

        public string ValueTitle(string indexName, string value) =>
            CUtils.DataValueAsStr(Index(indexName)?.AssocList(DataTypes.PSFCI_IndexValue).FindItem(2, value), 3);

        /// <summary>An index's set type (field 6) is "C" for a closed set, "O" for an open one.</summary>
        private static bool IsClosed(object value) => CUtils.VarAsStr(value).Trim().ToUpperInvariant() == "C";

        internal static bool IsYes(object value)
        {
            var text = CUtils.VarAsStr(value).Trim().ToUpperInvariant();
            return text == "Y" || text == "YES" || text == "TRUE" || text == "1";
        }
    }

    public interface IPSFBO_Keylists : IPSFBO_Base
    {
        IsInUse CheckKeylist(string keyListCode);
        IsInUse CheckKeylist(string keyListCode, string keyCode);
        IsInUse CheckKeylist(string keyListCode, string keyCode, int companyId);
        IsInUse CheckKeylist(string keyListCode, string keyCode, int companyId, int parentNodeId);
        IPSFNetDataItem KeyValue(string keyListCode, string keyCode);
        IPSFNetDataItem Keylist(string keyListCode);
        KeyListType KeylistType(string keyListCode);
    }

    public class PSFBO_Keylists_Base : MELRETIXBusinessObjectBase
    {
        public static class KeylistTypes
        {
            public const KeyListType None = KeyListType.DoesNotExist;
            public const KeyListType Normal = KeyListType.Normal;
            public const KeyListType Hierarchical = KeyListType.Hierarchical;
        }
    }

    public class PSFBO_Keylists : PSFBO_Keylists_Base, IPSFBO_Keylists
    {
        /// <summary>A keylist is in use once a userfield definition or a nominal analysis code draws on it.</summary>
        public IsInUse CheckKeylist(string keyListCode) =>
            InUse(Keylist(keyListCode) != null,
                Exists<PSFCI_UserFieldDefinition>(r => Same(r.V(3), keyListCode)) || Exists<PSFCI_NominalAnalysis>(r => Same(r.V(8), keyListCode)));

        public IsInUse CheckKeylist(string keyListCode, string keyCode) => CheckKeylist(keyListCode, keyCode, int.MinValue, int.MinValue);

        public IsInUse CheckKeylist(string keyListCode, string keyCode, int companyId) => CheckKeylist(keyListCode, keyCode, companyId, int.MinValue);

        /// <summary>A key (of the company, when one is given) is in use once an account userfield or a line analysis
        /// value of a userfield on that keylist holds it. Keys carry no parent node, so parentNodeId does not narrow.</summary>
        public IsInUse CheckKeylist(string keyListCode, string keyCode, int companyId, int parentNodeId)
        {
            var key = KeyValue(keyListCode, keyCode);
            var exists = key != null && (companyId == int.MinValue || CUtils.IsEmpty(key.Value(6)) || CUtils.DataValueAsInt(key, 6) == companyId);
            if (!exists)
                return IsInUse.DoesNotExist;
            var userFields = Rows<PSFCI_UserFieldDefinition>().Where(r => Same(r.V(3), keyListCode)).Select(r => r.Id).ToList();
            var used = Exists<PSFCI_AccountUFValue>(r => userFields.Contains(CUtils.VarAsInt(r.V(2))) && Same(r.V(8), keyCode))
                       || Exists<PSFCI_Analysis>(r => userFields.Contains(CUtils.VarAsInt(r.V(2))) && Same(r.V(3), keyCode));
            return used ? IsInUse.DefinatelyInUse : IsInUse.NotInUse;
        }

        public IPSFNetDataItem KeyValue(string keyListCode, string keyCode) =>
            Find<PSFCI_KeylistKey>(r => Same(r.V(0), keyListCode) && Same(r.V(1), keyCode));

        public IPSFNetDataItem Keylist(string keyListCode) => Find<PSFCI_Keylist>(r => Same(r.V(0), keyListCode));

        public KeyListType KeylistType(string keyListCode)
        {
            var keylist = Keylist(keyListCode);
            if (keylist == null)
                return KeylistTypes.None;
            return PSFBO_Indices.IsYes(keylist.Value(2)) ? KeylistTypes.Hierarchical : KeylistTypes.Normal;
        }
    }

    public interface IPSFBO_Ledgers : IPSFBO_Base
    {
        IsInUse CheckLedger(string ledgerCode);
        IsInUse CheckLedger(int ledgerId);
        IPSFNetDataItem Ledger(string ledgerCode);
        IPSFNetDataItem Ledger(int ledgerId);
        string LedgerTitle(string ledgerCode);
        string Type(string ledgerCode);
    }

    public class PSFBO_Ledgers : MELRETIXBusinessObjectBase, IPSFBO_Ledgers
    {
        /// <summary>A ledger is in use once it has accounts or nominals.</summary>
        public IsInUse CheckLedger(string ledgerCode) => InUse(Ledger(ledgerCode));

        public IsInUse CheckLedger(int ledgerId)
        {
            var ledger = Ledger(ledgerId);
            return ledger == null ? IsInUse.DoesNotExist : CheckLedger(CUtils.DataValueAsStr(ledger, 0));
        }

        public IPSFNetDataItem Ledger(string ledgerCode) => Find<PSFCI_Ledger>(r => Same(r.V(0), ledgerCode));

        public IPSFNetDataItem Ledger(int ledgerId) => Find<PSFCI_Ledger>(r => r.Id == ledgerId);

        public string LedgerTitle(string ledgerCode) => CUtils.DataValueAsStr(Ledger(ledgerCode), 1);

        public string Type(string ledgerCode) => CUtils.DataValueAsStr(Ledger(ledgerCode), 2);
    }

    public interface IPSFBO_Locations : IPSFBO_Base
    {
        IPSFNetDataItem Contact(string locationCode, string contactCode);
        IPSFNetDataItem Location(string locationCode);
        string LocnFromAccount(string ledgerCode, string accountCode);
    }

    public class PSFBO_Locations : MELRETIXBusinessObjectBase, IPSFBO_Locations
    {
        public IPSFNetDataItem Contact(string locationCode, string contactCode) =>
            Find<ContactItem>(r => Same(r.V(0), locationCode) && Same(r.V(1), contactCode));

        public IPSFNetDataItem Location(string locationCode) => Find<PSFCI_Location>(r => Same(r.V(1), locationCode));

        /// <summary>Code of the first location that names the account, or "".</summary>
        public string LocnFromAccount(string ledgerCode, string accountCode) =>
            Rows<PSFCI_Location>().FirstOrDefault(r => Same(r.V(2), accountCode))?.S(1) ?? string.Empty;
    }

    public interface IPSFBO_Misc : IPSFBO_Base
    {
        IPSFNetDataList GetDetailAnalysisFieldsForNominal(string nominalCode);
        int GetUserfieldId(string title);
        bool IsAnyGlobalUserfieldSet(int id);
        bool IsTheGlobalUserfieldSet(int id);
        IsInUse IsUserfieldSetInUse(int id, bool fullCheck);
        IsInUse IsUserfieldSetInUse(string setName, bool fullCheck);
        IPSFNetDataItem Task(int id);
        IPSFNetDataItem UserfieldDefinition(int id);
        UserfieldSetMembership UserfieldIsInSet(int userfieldId);
        IPSFNetDataItem UserfieldSet(int id);
        IPSFNetDataItem UserfieldSet();
    }

    public class PSFBO_Misc_Base : MELRETIXBusinessObjectBase
    {
        [Flags]
        public enum UserfieldSetMembership { None = 0, RegularSet = 1, GlobalAccountingSet = 2, GlobalPurchasingSet = 4 }

        /// <summary>Name of the userfield set that is the (accounting) global set.</summary>
        internal const string GlobalSetName = "GLOBAL";
        /// <summary>Name of the userfield set that is the purchasing global set.</summary>
        internal const string GlobalPurchasingSetName = "GLOBAL_PURCHASING";

        public UserfieldSetMembership UserfieldIsInSet(int userfieldId) => (UserfieldSetMembership)Membership(userfieldId);

        private protected int Membership(int userfieldId)
        {
            var sets = Rows<PSFCI_UserfieldSet>().ToDictionary(r => r.Id, r => r.S(1));
            var flags = 0;
            foreach (var entry in Rows<PSFCI_UserfieldSetEntry>().Where(r => CUtils.VarAsInt(r.V(2)) == userfieldId))
                if (sets.TryGetValue(CUtils.VarAsInt(entry.V(1)), out var name))
                    flags |= Same(name, GlobalSetName) ? 2 : Same(name, GlobalPurchasingSetName) ? 4 : 1;
            return flags;
        }
    }

    public class PSFBO_Misc : PSFBO_Misc_Base, IPSFBO_Misc
    {
        /// <summary>Entries of the userfield set the nominal names (empty when it names none).</summary>
        public IPSFNetDataList GetDetailAnalysisFieldsForNominal(string nominalCode)
        {
            var nominal = Find<PSFCI_Nominal>(r => Same(r.V(1), nominalCode));
            var set = nominal == null || CUtils.IsEmpty(nominal.Value(33)) ? null : UserfieldSet(CUtils.DataValueAsInt(nominal, 33));
            return set?.AssocList(DataTypes.UserfieldSetEntry)
                   ?? new PSFNetDataList(typeof(PSFCI_UserfieldSetEntry), RequireSession(), new Assoc { Child = typeof(PSFCI_UserfieldSetEntry), Owned = false });
        }

        /// <summary>Id of the userfield with that title, or 0.</summary>
        public int GetUserfieldId(string title) => Rows<PSFCI_UserFieldDefinition>().FirstOrDefault(r => Same(r.V(1), title))?.Id ?? 0;

        public bool IsAnyGlobalUserfieldSet(int id) =>
            Exists<PSFCI_UserfieldSet>(r => r.Id == id && (Same(r.V(1), GlobalSetName) || Same(r.V(1), GlobalPurchasingSetName)));

        public bool IsTheGlobalUserfieldSet(int id) => Exists<PSFCI_UserfieldSet>(r => r.Id == id && Same(r.V(1), GlobalSetName));

        /// <summary>DoesNotExist for an unknown set; without the full check an existing set is PossiblyInUse; with it, a
        /// set is in use once a nominal names it.</summary>
        public IsInUse IsUserfieldSetInUse(int id, bool fullCheck)
        {
            var set = UserfieldSet(id);
            if (set == null)
                return IsInUse.DoesNotExist;
            return fullCheck ? InUse(set) : IsInUse.PossiblyInUse;
        }

        public IsInUse IsUserfieldSetInUse(string setName, bool fullCheck)
        {
            var set = Rows<PSFCI_UserfieldSet>().FirstOrDefault(r => Same(r.V(1), setName));
            return set == null ? IsInUse.DoesNotExist : IsUserfieldSetInUse(set.Id, fullCheck);
        }

        public IPSFNetDataItem Task(int id) => Find<PSFCI_Task>(r => r.Id == id);

        public IPSFNetDataItem UserfieldDefinition(int id) => Find<PSFCI_UserFieldDefinition>(r => r.Id == id);

        public new Braremex.Domain.Common.UserfieldSetMembership UserfieldIsInSet(int userfieldId) =>
            (Braremex.Domain.Common.UserfieldSetMembership)Membership(userfieldId);

        public IPSFNetDataItem UserfieldSet(int id) => Find<PSFCI_UserfieldSet>(r => r.Id == id);

        /// <summary>The global set: the set named GLOBAL.</summary>
        public IPSFNetDataItem UserfieldSet() => Find<PSFCI_UserfieldSet>(r => Same(r.V(1), GlobalSetName));
    }

    public interface IPSFBO_Nominals : IPSFBO_Base
    {
        IPSFNetDataItem AnalysisCode(int code);
        string AnalysisCodeTitle(int index);
        string AnalysisKeyTitle(int index, string keyValue);
        DataSet AnalysisKeys(int index);
        IPSFNetDataItem Nominal(string nominalCode);
    }

    public class PSFBO_Nominals_Base : MELRETIXBusinessObjectBase
    {
        public IPSFNetDataItem Nominal(string nominalCode) => Find<PSFCI_Nominal>(r => Same(r.V(1), nominalCode));
    }

    public class PSFBO_Nominals : PSFBO_Nominals_Base, IPSFBO_Nominals
    {
        public IPSFNetDataItem AnalysisCode(int code) => Find<PSFCI_NominalAnalysis>(r => CUtils.VarAsInt(r.V(1)) == code);

        public string AnalysisCodeTitle(int index) => CUtils.DataValueAsStr(AnalysisCode(index), 2);

        public string AnalysisKeyTitle(int index, string keyValue) =>
            Keys(index).FirstOrDefault(r => Same(r.V(1), keyValue))?.S(2) ?? string.Empty;

        /// <summary>KEYVAL, DESCRIPTION: the keys of the keylist the analysis code draws on.</summary>
        public DataSet AnalysisKeys(int index)
        {
            var table = new DataTable("KEYS");
            table.Columns.Add("KEYVAL", typeof(string));
            table.Columns.Add("DESCRIPTION", typeof(string));
            foreach (var key in Keys(index))
                table.Rows.Add(key.S(1), key.S(2));
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        private List<LegacyStore.Row> Keys(int index)
        {
            var keylist = CUtils.DataValueAsStr(AnalysisCode(index), 8);
            return keylist.Length == 0 ? new List<LegacyStore.Row>() : Rows<PSFCI_KeylistKey>().Where(r => Same(r.V(0), keylist)).ToList();
        }
    }

    public interface IPSFBO_Params : IPSFBO_Base
    {
        int GetNumericParam(NumericParameters parameter, string database);
        string GetStringParam(StringParameters parameter, string database);
        void IncrementNumericParam(NumericParameters parameter, int adjustment, string database);
        void SetNumericParam(NumericParameters parameter, int value, string database);
        void SetStringParam(StringParameters parameter, string value, string database);
    }

    /// <summary>Parameters of a database, by number; database "" is the session's.</summary>
    public class PSFBO_Params : MELRETIXBusinessObjectBase, IPSFBO_Params
    {
        public int GetNumericParam(NumericParameters parameter, string database) => CUtils.VarAsInt(LegacyStore.GetParameter(RequireSession(), Db(database), (int)parameter));

        public string GetStringParam(StringParameters parameter, string database) => CUtils.VarAsStr(LegacyStore.GetParameter(RequireSession(), Db(database), (int)parameter));

        public void IncrementNumericParam(NumericParameters parameter, int adjustment, string database)
        {
            lock (LegacyData.Sync)
                SetNumericParam(parameter, GetNumericParam(parameter, database) + adjustment, database);
        }

        public void SetNumericParam(NumericParameters parameter, int value, string database) => LegacyStore.SetParameter(RequireSession(), Db(database), (int)parameter, value);

        public void SetStringParam(StringParameters parameter, string value, string database) => LegacyStore.SetParameter(RequireSession(), Db(database), (int)parameter, value ?? string.Empty);

        private string Db(string database) => string.IsNullOrEmpty(database) ? LegacyStore.Db(RequireSession()) : LegacyData.Upper(database);
    }

    public interface IPSFBO_Periods : IPSFBO_Base
    {
        PeriodTypes CheckPeriod(string yearCode, string periodCode, bool applyUserRestrictions);
        ComparisonResult Compare(string yearCode1, string periodCode1, string yearCode2, string periodCode2);
        bool DateInPeriod(string yearCode, string periodCode, DateTime date, bool allowBeforePeriodStart, bool allowAfterPeriodEnd);
        IPSFNetDataItem LatestPeriod(DateTime date, bool applyUserRestriction);
        IPSFNetDataItem Period(int id);
        IPSFNetDataItem Period(string yearCode, string periodCode);
        bool PeriodIsActive(string yearCode, string periodCode);
        string PeriodSecFilter();
        IPSFNetDataItem RegisterPeriod(bool forceToExist = false);
        IPSFNetDataItem TodaysPeriod(bool applyUserRestriction);
    }

    /// <summary>Periods: 1 year code, 2 period code, 4 period end, 5 access level. A period without an end is the register.</summary>
    public class PSFBO_Periods_Base : MELRETIXBusinessObjectBase
    {
        /// <summary>The first normal period ending on or after the date (else the last one); null when there are none.</summary>
        public IPSFNetDataItem LatestPeriod(DateTime date, bool applyUserRestriction)
        {
            var periods = NormalPeriods(applyUserRestriction);
            var row = periods.FirstOrDefault(r => (DateTime)r.V(4) >= date.Date) ?? periods.LastOrDefault();
            return row == null ? null : Find<PSFCI_Period>(r => r.Id == row.Id);
        }

        private protected List<LegacyStore.Row> NormalPeriods(bool applyUserRestriction)
        {
            var level = RequireSession().GroupAccessLevel;
            return Rows<PSFCI_Period>().Where(r => r.V(4) is DateTime && (!applyUserRestriction || CUtils.VarAsInt(r.V(5)) <= level))
                .OrderBy(r => (DateTime)r.V(4)).ToList();
        }
    }

    public class PSFBO_Periods : PSFBO_Periods_Base, IPSFBO_Periods
    {
        private const string RegisterCode = "REG";

        public PeriodTypes CheckPeriod(string yearCode, string periodCode, bool applyUserRestrictions)
        {
            var period = Period(yearCode, periodCode);
            if (period == null || (applyUserRestrictions && CUtils.DataValueAsInt(period, 5) > RequireSession().GroupAccessLevel))
                return PeriodTypes.DoesNotExist;
            return period.Value(4) is DateTime ? PeriodTypes.Normal : PeriodTypes.Register;
        }

        public ComparisonResult Compare(string yearCode1, string periodCode1, string yearCode2, string periodCode2)
        {
            var result = string.CompareOrdinal(LegacyData.Upper(yearCode1), LegacyData.Upper(yearCode2));
            if (result == 0)
                result = string.CompareOrdinal(LegacyData.Upper(periodCode1), LegacyData.Upper(periodCode2));
            return result < 0 ? ComparisonResult.FirstIsLesser : result > 0 ? ComparisonResult.FirstIsGreater : ComparisonResult.Equal;
        }

        /// <summary>A period runs from the day after the previous period's end to its own end.</summary>
        public bool DateInPeriod(string yearCode, string periodCode, DateTime date, bool allowBeforePeriodStart, bool allowAfterPeriodEnd)
        {
            var periods = NormalPeriods(false);
            var index = periods.FindIndex(r => Same(r.V(1), yearCode) && Same(r.V(2), periodCode));
            if (index < 0)
                return false;
            var end = (DateTime)periods[index].V(4);
            var start = index > 0 ? ((DateTime)periods[index - 1].V(4)).AddDays(1) : DateTime.MinValue;
            return (allowBeforePeriodStart || date.Date >= start) && (allowAfterPeriodEnd || date.Date <= end);
        }

        public IPSFNetDataItem Period(int id) => Find<PSFCI_Period>(r => r.Id == id);

        public IPSFNetDataItem Period(string yearCode, string periodCode) =>
            Find<PSFCI_Period>(r => Same(r.V(1), yearCode) && Same(r.V(2), periodCode));

        /// <summary>The period (or, for period "", any period of the year) exists and the group's level reaches its access level.</summary>
        public bool PeriodIsActive(string yearCode, string periodCode)
        {
            var level = RequireSession().GroupAccessLevel;
            return Exists<PSFCI_Period>(r => Same(r.V(1), yearCode) && (string.IsNullOrEmpty(periodCode) || Same(r.V(2), periodCode))
                                             && CUtils.VarAsInt(r.V(5)) <= level);
        }

        /// <summary>Filter on the period table for the periods the session's group may use.</summary>
        public string PeriodSecFilter() => $"ACCESS <= {RequireSession().GroupAccessLevel}";

        /// <summary>The register period; with forceToExist one is made (year of the latest period, code REG) when missing.</summary>
        public IPSFNetDataItem RegisterPeriod(bool forceToExist = false)
        {
            var register = Find<PSFCI_Period>(r => !(r.V(4) is DateTime));
            if (register != null || !forceToExist)
                return register;
            var period = new PSFCI_Period { Session = RequireSession() };
            var latest = NormalPeriods(false).LastOrDefault();
            period.SetValue(1, latest?.S(1) ?? DateTime.Today.Year.ToString());
            period.SetValue(2, RegisterCode);
            period.SetValue(5, 0);
            return UpdateData(period) == StatusUpdateResult.FUR_Success ? period : null;
        }

        public IPSFNetDataItem TodaysPeriod(bool applyUserRestriction) => LatestPeriod(DateTime.Today, applyUserRestriction);
    }

    public interface IPSFBO_Stock : IPSFBO_Base
    {
        bool ItemExists(string stockTypeCode, string stockItemCode);
        string ItemFromType(string stockTypeCode, string ledgerCode, string accountCode);
        decimal ItemsPerBatch(string stockTypeCode);
        decimal ItemsPerBatch(string stockTypeCode, string stockItemCode);
        bool TypeExists(string stockTypeCode);
        string Unit(string stockTypeCode);
        string Unit(string stockTypeCode, string stockItemCode);
    }

    public class PSFBO_Stock : MELRETIXBusinessObjectBase, IPSFBO_Stock
    {
        public bool ItemExists(string stockTypeCode, string stockItemCode) => Item(stockTypeCode, stockItemCode) != null;

        /// <summary>Code of the first item of the type bought from that ledger account ("" "" = any), or "".</summary>
        public string ItemFromType(string stockTypeCode, string ledgerCode, string accountCode) =>
            Rows<PSFCI_StockItem>().FirstOrDefault(r => Same(r.V(1), stockTypeCode)
                                                        && (string.IsNullOrEmpty(ledgerCode) || Same(r.V(6), ledgerCode))
                                                        && (string.IsNullOrEmpty(accountCode) || Same(r.V(2), accountCode)))?.S(0) ?? string.Empty;

        /// <summary>Items per batch of the type's first item (1 when not set).</summary>
        public decimal ItemsPerBatch(string stockTypeCode) =>
            PerBatch(Rows<PSFCI_StockItem>().FirstOrDefault(r => Same(r.V(1), stockTypeCode))?.V(4));

        public decimal ItemsPerBatch(string stockTypeCode, string stockItemCode) => PerBatch(Item(stockTypeCode, stockItemCode)?.Value(4));

        public bool TypeExists(string stockTypeCode) => Exists<PSFCI_StockType>(r => Same(r.V(1), stockTypeCode));

        public string Unit(string stockTypeCode) => Rows<PSFCI_StockType>().FirstOrDefault(r => Same(r.V(1), stockTypeCode))?.S(24) ?? string.Empty;

        /// <summary>The item's unit, else its type's.</summary>
        public string Unit(string stockTypeCode, string stockItemCode)
        {
            var unit = CUtils.DataValueAsStr(Item(stockTypeCode, stockItemCode), 20);
            return unit.Length > 0 ? unit : Unit(stockTypeCode);
        }

        private IPSFNetDataItem Item(string type, string code) => Find<PSFCI_StockItem>(r => Same(r.V(1), type) && Same(r.V(0), code));

        private static decimal PerBatch(object value)
        {
            var perBatch = CUtils.VarAsDecimal(value);
            return perBatch > 0m ? perBatch : 1m;
        }
    }

    public interface IPSFBO_Taxes : IPSFBO_Base
    {
        DataSet Codes();
        string DefaultCode();
        string Name(string taxCode);
        decimal Rate(string taxCode);
    }

    /// <summary>Tax codes are the keys of the keylist named by the TaxCodeKeylist parameter: code, title, rate (decimal value).</summary>
    public class PSFBO_Taxes : MELRETIXBusinessObjectBase, IPSFBO_Taxes
    {
        public DataSet Codes()
        {
            var table = new DataTable("TAXCODES");
            table.Columns.Add("CODE", typeof(string));
            table.Columns.Add("TITLE", typeof(string));
            table.Columns.Add("RATE", typeof(decimal));
            foreach (var key in Keys())
                table.Rows.Add(key.S(1), key.S(2), CUtils.VarAsDecimal(key.V(4)));
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        public string DefaultCode() => CUtils.VarAsStr(LegacyStore.GetParameter(RequireSession(), LegacyStore.Db(RequireSession()), (int)StringParameters.DefaultTaxCode));

        public string Name(string taxCode) => Keys().FirstOrDefault(r => Same(r.V(1), taxCode))?.S(2) ?? string.Empty;

        public decimal Rate(string taxCode) => CUtils.VarAsDecimal(Keys().FirstOrDefault(r => Same(r.V(1), taxCode))?.V(4));

        private List<LegacyStore.Row> Keys()
        {
            var keylist = CUtils.VarAsStr(LegacyStore.GetParameter(RequireSession(), LegacyStore.Db(RequireSession()), (int)StringParameters.TaxCodeKeylist));
            return keylist.Length == 0 ? new List<LegacyStore.Row>() : Rows<PSFCI_KeylistKey>().Where(r => Same(r.V(0), keylist)).ToList();
        }
    }
}
