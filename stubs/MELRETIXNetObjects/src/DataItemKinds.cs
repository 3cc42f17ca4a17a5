// Stand-in for the legacy MELRETIXNetObjects engine: the kinds of data item. Field numbers follow the
// [FieldIndex(n)] attributes of the Braremex.Domain entities that the project maps onto each kind.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELRETIXNetObjects
{
    public class PSFCI_Account : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, LedgerCode = 1, Code = 2, LedgerId = 3, Title = 4, TaxStartDate = 36, TaxEndDate = 37, RolePost = 42 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1, 2);

        /// <summary>An account belongs to a ledger that exists.</summary>
        internal override void Check(IPSFSession session, MELRETIXErrors errors)
        {
            if (!CUtils.IsEmpty(Value(1)) && !LegacyStore.Any<PSFCI_Ledger>(session, r => CUtils.Same(r.V(0), Value(1))))
                errors.Add(5, $"The ledger '{DataValueAsStr(1)}' does not exist.");
        }

        internal override string UsedBy(IPSFSession session) =>
            LegacyStore.Any<PSFCI_Detail>(session, r => CUtils.Same(r.V(7), Value(2)) && (CUtils.IsEmpty(r.V(6)) || CUtils.Same(r.V(6), Value(1)))) ? "posted lines" : null;

        /// <summary>An account lists a value for each userfield of its ledger (M_LEDGERUSERFIELDS): its stored one, else an
        /// empty one, stored once it is set.</summary>
        internal override void Complete(DataTypes dataType, PSFNetDataList list)
        {
            var ledger = RowId == 0 || dataType != DataTypes.AccountUserFieldValue ? null : LegacyStore.Find<PSFCI_Ledger>(Session, r => CUtils.Same(r.V(0), Value(1)));
            if (ledger == null)
                return;
            foreach (var link in LegacyStore.RowsOf<PSFCI_LedgerUFDefn>(Session).Where(r => CUtils.VarAsInt(r.V(0)) == ledger.RowId && list.FindItem(2, r.V(1)) == null))
            {
                var value = (PSFNetDataItem)list.AddNew();
                value.Fields[0] = RowId;
                value.Fields[1] = ledger.RowId;
                value.Fields[2] = link.V(1);
                value.State = DataStates.Existing;
            }
        }

        /// <summary>The account keeps the id of the ledger it names (LEDGER_ID), and its name, address and bank details in
        /// their rows; an account with tax dates is a tax account: its dates are the row of M_TAXACCOUNT.</summary>
        internal override void OnSaved(IPSFSession session)
        {
            foreach (var part in Tables.AccountParts)
                LegacyStore.Replace(this, part, session);
            var ledger = LegacyStore.Find<PSFCI_Ledger>(session, r => CUtils.Same(r.V(0), Value(1)));
            if (ledger != null && !CUtils.Same(Value(3), ledger.RowId))
            {
                SetValue(3, ledger.RowId);
                LegacyStore.Execute(session, false, "UPDATE M_ACCOUNT SET LEDGER_ID = @ledgerId WHERE ID = @id",
                    new[] { new SqlParameter("@ledgerId", ledger.RowId), new SqlParameter("@id", RowId) });
            }
            if (!(Value(36) is DateTime start) || !(Value(37) is DateTime end) || start.Year < 1753 || end.Year < 1753)
                return;
            LegacyStore.Execute(session, false, "DELETE FROM M_TAXACCOUNT WHERE LEDGER = @ledger AND ACCOUNT = @account; "
                                                + "INSERT INTO M_TAXACCOUNT (LEDGER, ACCOUNT, STARTDATE, ENDDATE) VALUES (@ledger, @account, @start, @end)",
                new[] { new SqlParameter("@ledger", DataValueAsStr(1)), new SqlParameter("@account", DataValueAsStr(2)), new SqlParameter("@start", start), new SqlParameter("@end", end) });
        }

        internal override void OnDeleted(IPSFSession session)
        {
            foreach (var part in Tables.AccountParts)
                LegacyStore.Replace(this, part, session, false);
            LegacyStore.Execute(session, false, "DELETE FROM M_TAXACCOUNT WHERE LEDGER = @ledger AND ACCOUNT = @account",
                new[] { new SqlParameter("@ledger", DataValueAsStr(1)), new SqlParameter("@account", DataValueAsStr(2)) });
        }
    }

    public class PSFCI_AccountIndex : PSFNetDataItem
    {
        public const int FldId = 0;
        public enum FieldIndices { Id = 0, LedgerCode = 1, AccountCode = 2, IndexCode = 3, Value = 4 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1, 2, 3);
        internal override int[] Required => F(3);

        /// <summary>The index exists, and a closed set's value is one of its values (as the indices answer).</summary>
        internal override void Check(IPSFSession session, MELRETIXErrors errors)
        {
            if (CUtils.IsEmpty(Value(3)))
                return;
            using (var indices = new PSFBO_Indices())
            {
                indices.SetSession(session);
                var valid = indices.ValidateIndexValue(DataValueAsStr(3), DataValueAsStr(4));
                if (valid == PSFBO_Indices.IndexValueValid.iscError)
                    errors.Add(5, $"The index '{DataValueAsStr(3)}' does not exist.");
                else if (valid == PSFBO_Indices.IndexValueValid.iscNotInSet)
                    errors.Add(6, $"'{DataValueAsStr(4)}' is not a value of the index '{DataValueAsStr(3)}'.");
            }
        }
    }

    public class PSFCI_AccountTerm : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, LedgerCode = 1, AccountCode = 2 }
        internal override int IdIndex => 0;
    }

    public class PSFCI_AccountTurnover : PSFNetDataItem
    {
        public enum FieldIndices { LedgerCode = 0, AccountCode = 1, YearCode = 2 }
        internal override int[] Keys => F(0, 1, 2);
        internal override int[] Required => F(2);
    }

    public class PSFCI_AccountUFValue : PSFNetDataItem
    {
        public enum FieldIndices { eUFVAccountId = 0, eUFVLedgerId = 1, eUFVUserFieldId = 2, eUFVData = 8 }
        internal override int[] Keys => F(0, 2);
        internal override int[] Required => F(2);
    }

    public class PSFCI_Analysis : PSFNetDataItem
    {
        public enum FieldIndices { ID = 0, DetailID = 1, UserfieldID = 2, AnalysisValue = 3 }
        internal override int IdIndex => 0;
        internal override int[] Required => F(2);
    }

    public class PSFCI_BankAccount : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, Title = 2 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);
    }

    public class PSFCI_Budget : PSFNetDataItem
    {
        public enum FieldIndices { Code = 0, Title = 1, Id = 4 }
        internal override int IdIndex => 4;
        internal override int[] Keys => F(0);
    }

    public class PSFCI_BudgetProfile : PSFNetDataItem
    {
        internal override int[] Keys => F(0);
    }

    public class PSFCI_Currency : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, Title = 2, DisplayDecimals = 5 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);
    }

    public class PSFCI_CurrencyRate : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, CurrencyCode = 1, StartDate = 2, Rate = 3 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1, 2);
    }

    public class PSFCI_Detail : PSFNetDataItem
    {
        public enum FieldIndices
        {
            ItemGUID = 0, GUID = 1, DocType = 2, OrderNo = 3, GREFNUM = 4, DAcNominal = 5, DAcLedger = 6, DAcAccount = 7,
            Status = 14, ValueHome = 23, OrdProcStat = 26, Allocation = 29, UserId = 44, AuthUser = 48, PROCDETREF = 50
        }
        internal override int IdIndex => 0;

        internal override void OnInsert(IPSFSession session)
        {
            if (CUtils.VarAsInt(Value(4)) == 0)
                SetValue(4, LegacyStore.NextSequence(session.ServerName, LegacyStore.Db(session), "REFNO"));
            // A line without a ledger posts to the ledger of its nominal.
            if (CUtils.IsEmpty(Value(6)) && !CUtils.IsEmpty(Value(5)))
                SetValue(6, LegacyStore.Find<PSFCI_Nominal>(session, r => CUtils.Same(r.V(1), Value(5)))?.Value(3));
            if (CUtils.IsEmpty(Value(44)) && session != null)
                SetValue(44, session.UserId);
            // A line without a status takes its type's initial detail status.
            if (CUtils.IsEmpty(Value(14)))
                SetValue(14, LegacyStore.Find<PSFCI_DocumentType>(session, r => CUtils.Same(r.V(0), Value(2)))?.Value(4));
        }
    }

    public class PSFCI_DSplit : PSFNetDataItem
    {
        public enum FieldIndices { ID = 0, DetailID = 1, AuthUser = 15 }
        internal override int IdIndex => 0;
    }

    public class PSFCI_Document : PSFNetDataItem
    {
        public enum FieldIndices { ID = 0, OrderNo = 1, DocType = 2, Amount = 4, Period = 6, Year = 7, InputDate = 8, InputTime = 9, Status = 11, UserId = 23, AuthUser = 29, OrderProcStatus = 30 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(2, 1);
        internal override int[] Required => F(2);

        internal override void OnInsert(IPSFSession session)
        {
            var type = CUtils.VarAsStr(Value(2));
            if (CUtils.IsEmpty(Value(1)))
                SetValue(1, LegacyStore.NextDocumentNumber(session, type));
            if (CUtils.IsEmpty(Value(8)) || Value(8) is DateTime date && date.Year < 1753)
                SetValue(8, DateTime.Today);
            if (CUtils.IsEmpty(Value(9)) || Value(9) is DateTime time && time.Year < 1753)
                SetValue(9, DateTime.Now);
            if (CUtils.IsEmpty(Value(23)) && session != null)
                SetValue(23, session.UserId);
        }

        /// <summary>A purchasing document is created with its "ADD" event (by the user who saved it).</summary>
        internal override void OnInserted(IPSFSession session)
        {
            if (Table.Family != 1)
                return;
            var entry = new DocumentEventItem { Session = session };
            entry.SetValue(0, Value(2));
            entry.SetValue(1, Value(1));
            entry.SetValue(2, "ADD");
            LegacyStore.Save(entry, session);
        }

        /// <summary>As saving needs: the type exists, the period (when given) exists, and so does each line's nominal.</summary>
        internal override void Check(IPSFSession session, MELRETIXErrors errors)
        {
            var type = DataValueAsStr(2);
            if (type.Length > 0 && !LegacyStore.Any<PSFCI_DocumentType>(session, r => CUtils.Same(r.V(0), type)))
                errors.Add(5, $"The document type '{type}' does not exist.");
            var year = DataValueAsStr(7);
            var period = DataValueAsStr(6);
            if (year.Length > 0 && period.Length > 0 && !LegacyStore.Any<PSFCI_Period>(session, r => CUtils.Same(r.V(1), year) && CUtils.Same(r.V(2), period)))
                errors.Add(6, $"The period {year}.{period} does not exist.");
            foreach (PSFNetDataItem line in AssocList(DataTypes.PDetail))
            {
                var nominal = line.DataValueAsStr(5);
                if (nominal.Length > 0 && !LegacyStore.Any<PSFCI_Nominal>(session, r => CUtils.Same(r.V(1), nominal)))
                    errors.Add(7, $"The nominal '{nominal}' does not exist.");
            }
        }
    }

    public class PSFCI_DocumentStatus : PSFNetDataItem
    {
        public enum FieldIndices { Code = 0, Title = 1, CommitAmount = 6 }
        internal override int[] Keys => F(0);
    }

    public class PSFCI_DocumentType : PSFNetDataItem
    {
        public enum FieldIndices { Code = 0, AccessLevel = 1, InitialDetailStatus = 4, RangeType = 7, ReversalType = 9 }
        internal override int[] Keys => F(0);

        internal override string UsedBy(IPSFSession session) => LegacyStore.Any<PSFCI_Document>(session, r => CUtils.Same(r.V(2), Value(0))) ? "documents" : null;
    }

    /// <summary>A range of document numbers: 2 first, 3 next, 4 last number, 5 document type.</summary>
    public class PSFCI_DocumentTypeRange : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0 }
        internal override int IdIndex => 0;
    }

    public class PSFCI_Index : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, Title = 2, IsClosedSet = 6 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);

        internal override string UsedBy(IPSFSession session) =>
            LegacyStore.Any<PSFCI_IndexValue>(session, r => CUtils.Same(r.V(1), Value(1))) ? "its values"
            : LegacyStore.Any<PSFCI_AccountIndex>(session, r => CUtils.Same(r.V(3), Value(1))) ? "account indices" : null;
    }

    public class PSFCI_IndexValue : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, IndexCode = 1, ValueCode = 2, Title = 3 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1, 2);

        /// <summary>A value belongs to an index that exists.</summary>
        internal override void Check(IPSFSession session, MELRETIXErrors errors)
        {
            if (!CUtils.IsEmpty(Value(1)) && !LegacyStore.Any<PSFCI_Index>(session, r => CUtils.Same(r.V(1), Value(1))))
                errors.Add(5, $"The index '{DataValueAsStr(1)}' does not exist.");
        }
    }

    public class PSFCI_InterimDocument : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, DocumentType = 1 }
        internal override int IdIndex => 0;
        internal override int[] Required => F(1);
    }

    public class PSFCI_Keylist : PSFNetDataItem
    {
        public enum FieldIndices { Code = 0, Title = 1, IsHierarchical = 2 }
        internal override int[] Keys => F(0);
    }

    public class PSFCI_KeylistKey : PSFNetDataItem
    {
        public enum FieldIndices { KeyListCode = 0, Code = 1, Title = 2, DecimalValue = 4, CompanyId = 6, Id = 7 }
        internal override int IdIndex => 7;
        internal override int[] Keys => F(0, 1);
    }

    public class PSFCI_Ledger : PSFNetDataItem
    {
        public enum FieldIndices { Code = 0, Title = 1, Type = 2, NominalCode = 3, AccessLevel = 4, Id = 18 }
        internal override int IdIndex => 18;
        internal override int[] Keys => F(0);

        internal override string UsedBy(IPSFSession session) =>
            LegacyStore.Any<PSFCI_Account>(session, r => CUtils.Same(r.V(1), Value(0))) ? "its accounts"
            : LegacyStore.Any<PSFCI_Nominal>(session, r => CUtils.Same(r.V(3), Value(0))) ? "its nominals" : null;
    }

    public class PSFCI_LedgerUFDefn : PSFNetDataItem
    {
        public enum FieldIndices { LedgerId = 0, UserFieldId = 1 }
        internal override int[] Keys => F(0, 1);
        internal override int[] Required => F(1);
    }

    public class PSFCI_Location : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, AccountCode = 2 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);
    }

    public class PSFCI_Nominal : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, Title = 2, OrdProcStat = 9, RolePost = 32, UserFieldSetId = 33 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);

        internal override string UsedBy(IPSFSession session) =>
            LegacyStore.Any<PSFCI_Detail>(session, r => r.Table.Family == 0 && CUtils.Same(r.V(5), Value(1))) ? "posted lines"
            : CUtils.VarAsInt(LegacyStore.Execute(session, false, "SELECT COUNT(*) FROM M_COMMITMENTS WHERE NOMINAL_ID = @id", new[] { new SqlParameter("@id", RowId) }, true)) > 0
                ? "commitments" : null;
    }

    public class PSFCI_NominalAnalysis : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, Title = 2, KeyListCode = 8 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);
    }

    public class PSFCI_NominalIndex : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, NominalCode = 1, IndexCode = 2, Value = 3 }
        internal override int IdIndex => 0;
        internal override int[] Required => F(2);
    }

    public class PSFCI_Period : PSFNetDataItem
    {
        public enum FieldIndices { PeriodId = 0, Year = 1, ID = 2, Title = 3, PeriodEnd = 4, AccessLevel = 5 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1, 2);
    }

    public class PSFCI_RecurringDocument : PSFNetDataItem
    {
        public enum FieldIndices { Name = 0, SourceDocumentType = 8 }
        internal override int[] Keys => F(0);
    }

    public class PSFCI_StockItem : PSFNetDataItem
    {
        public enum FieldIndices { Code = 0, Type = 1, AccountCode = 2, ItemsPerBatch = 4, LedgerCode = 6, Unit = 20 }
        internal override int[] Keys => F(1, 0);
    }

    public class PSFCI_StockType : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Code = 1, Unit = 24 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);
    }

    public class PSFCI_Task : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, UserId = 1, TaskDate = 2 }
        internal override int IdIndex => 0;
        /// <summary>A task is a user's, on a date (MELRETIX_TASKS.TASKDATE is NOT NULL).</summary>
        internal override int[] Required => F(1, 2);

        /// <summary>A date before 1753 (an unset DateTime) cannot be stored: the task has no date.</summary>
        internal override void Check(IPSFSession session, MELRETIXErrors errors)
        {
            if (Value(2) is DateTime date && date.Year < 1753)
                errors.Add(1, "Task: TaskDate must have a value.");
        }
    }

    public class PSFCI_UserFieldDefinition : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Title = 1 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);

        internal override string UsedBy(IPSFSession session) =>
            LegacyStore.Any<PSFCI_UserfieldSetEntry>(session, r => CUtils.VarAsInt(r.V(2)) == RowId) ? "userfield sets"
            : LegacyStore.Any<PSFCI_LedgerUFDefn>(session, r => CUtils.VarAsInt(r.V(1)) == RowId) ? "ledgers"
            : LegacyStore.Any<PSFCI_AccountUFValue>(session, r => CUtils.VarAsInt(r.V(2)) == RowId) ? "account values" : null;
    }

    public class PSFCI_UserfieldSet : PSFNetDataItem
    {
        public enum FieldIndices { Id = 0, Name = 1 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1);

        internal override string UsedBy(IPSFSession session) => LegacyStore.Any<PSFCI_Nominal>(session, r => CUtils.VarAsInt(r.V(33)) == RowId) ? "nominals" : null;
    }

    public class PSFCI_UserfieldSetEntry : PSFNetDataItem
    {
        public enum FieldIndices { ID = 0, SetID = 1, UserfieldID = 2 }
        internal override int IdIndex => 0;
        internal override int[] Keys => F(1, 2);
        internal override int[] Required => F(2);

        /// <summary>The entry's userfield exists.</summary>
        internal override void Check(IPSFSession session, MELRETIXErrors errors)
        {
            if (!CUtils.IsEmpty(Value(2)) && !LegacyStore.Any<PSFCI_UserFieldDefinition>(session, r => r.Id == DataValueAsInt(2)))
                errors.Add(5, $"The userfield with id {DataValueAsInt(2)} does not exist.");
        }
    }

    /// <summary>Comment of a record (AssocItem(DataType_Comms)): 0 id, 1 text.</summary>
    internal sealed class CommentItem : PSFNetDataItem
    {
        internal override int IdIndex => 0;
    }

    /// <summary>Contact of a location: 0 location code, 1 contact code.</summary>
    internal sealed class ContactItem : PSFNetDataItem
    {
        internal override int[] Keys => F(0, 1);
    }

    /// <summary>Which lists each kind of item has.</summary>
    internal static class DataItemKinds
    {
        private static readonly Dictionary<Tuple<Type, DataTypes>, Assoc> Links = new Dictionary<Tuple<Type, DataTypes>, Assoc>();

        static DataItemKinds()
        {
            Add<PSFCI_Document, PSFCI_Detail>(DataTypes.PDetail, new[] { 1, 2, 3 }, new[] { 0, 2, 1 }, inheritChild: new[] { 52, 53 }, inheritParent: new[] { 7, 6 });
            Add<PSFCI_Detail, PSFCI_Analysis>(DataTypes.AnalysisCode, new[] { 1 }, new[] { 0 });
            Add<PSFCI_Detail, PSFCI_DSplit>(DataTypes.DSplit, new[] { 1 }, new[] { 0 }, inheritChild: new[] { 2, 3, 4 }, inheritParent: new[] { 2, 3, 4 });
            // Lines this line was progressed into, and the document the line belongs to: read-only views.
            Add<PSFCI_Detail, PSFCI_Detail>(DataTypes.PDetail, new[] { 50 }, new[] { 0 }, owned: false);
            Add<PSFCI_Detail, PSFCI_Document>(DataTypes.Order, new[] { 0 }, new[] { 1 }, owned: false);
            Add<PSFCI_Account, PSFCI_AccountUFValue>(DataTypes.AccountUserFieldValue, new[] { 0 }, new[] { 0 });
            Add<PSFCI_Account, PSFCI_AccountTerm>(DataTypes.CI_AccountTerm, new[] { 1, 2 }, new[] { 1, 2 });
            Add<PSFCI_Account, PSFCI_AccountIndex>(DataTypes.Index, new[] { 1, 2 }, new[] { 1, 2 });
            Add<PSFCI_Account, PSFCI_AccountTurnover>(DataTypes.odtTurnovers, new[] { 0, 1 }, new[] { 1, 2 });
            Add<PSFCI_Ledger, PSFCI_LedgerUFDefn>(DataTypes.BO_LedgerUFDefns, new[] { 0 }, new[] { 18 });
            Add<PSFCI_DocumentType, PSFCI_DocumentTypeRange>(DataTypes.DocType_Ranges, new[] { 5 }, new[] { 0 });
            Add<PSFCI_Nominal, PSFCI_NominalIndex>(DataTypes.dtNominalIndex, new[] { 1 }, new[] { 1 });
            Add<PSFCI_Index, PSFCI_IndexValue>(DataTypes.PSFCI_IndexValue, new[] { 1 }, new[] { 1 });
            Add<PSFCI_UserfieldSet, PSFCI_UserfieldSetEntry>(DataTypes.UserfieldSetEntry, new[] { 1 }, new[] { 0 });
        }

        private static void Add<TParent, TChild>(DataTypes type, int[] childFields, int[] parentFields, bool owned = true,
            int[] inheritChild = null, int[] inheritParent = null)
        {
            Links[Tuple.Create(typeof(TParent), type)] = new Assoc
            {
                Child = typeof(TChild),
                ChildFields = childFields ?? PSFNetDataItem.NoFields,
                ParentFields = parentFields ?? PSFNetDataItem.NoFields,
                InheritChild = inheritChild ?? PSFNetDataItem.NoFields,
                InheritParent = inheritParent ?? PSFNetDataItem.NoFields,
                Owned = owned
            };
        }

        private static readonly Assoc Comment = new Assoc { Child = typeof(CommentItem), ChildFields = new[] { 0 }, ParentFields = new[] { -2 }, ParentHoldsId = true };

        internal static Assoc Link(Type parent, DataTypes type)
        {
            if (type == DataTypes.DataType_Comms && parent != typeof(CommentItem))
                return Comment;
            return Links.TryGetValue(Tuple.Create(parent, type), out var assoc) ? assoc : null;
        }

        /// <summary>Owned lists of a kind (deleted with the record).</summary>
        internal static IEnumerable<Assoc> OwnedLinks(Type parent)
        {
            foreach (var pair in Links)
                if (pair.Key.Item1 == parent && pair.Value.Owned)
                    yield return pair.Value;
            if (parent != typeof(CommentItem))
                yield return Comment;
        }
    }
}
