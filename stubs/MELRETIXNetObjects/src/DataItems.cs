// Stand-in for the legacy MELRETIXNetObjects engine: data items (records addressed by field index), their lists
// and the enums that name associations and states. Written from the project's call sites.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MELRETIXNetObjects.Constants
{
    public static class PsoDataTypeConstants
    {
        public const int DTPSOASSOC = 1;
        public const int DTPSODETAILANALYSIS = 2;
        public const int DTPSOPRIMARYSPLITS = 3;
    }
}

namespace MELRETIXNetObjects
{
    /// <summary>Association of a data item; names that mean the same association share a value.</summary>
    public enum DataTypes
    {
        PDetail = 1, CI_Details = 1, dtItemDetails = 1, DtPSFCI_PORDDET = 1, dtPSOASSOC = 1,
        dtDetailAnalysis = 2, AnalysisCode = 2,
        DSplit = 3,
        DataType_UserfieldValue = 4, odtUFValues = 4, AccountUserFieldValue = 4,
        DataType_Comms = 5,
        Order = 6,
        BO_LedgerUFDefns = 7,
        CI_AccountTerm = 8,
        DocType_Ranges = 9,
        Index = 10,
        dtNominalIndex = 11,
        PSFCI_IndexValue = 12,
        odtTurnovers = 13,
        UserfieldSetEntry = 14
    }

    /// <summary>State of a data item. Every name the callers use means "stored and usable" (0).</summary>
    public enum DataStates
    {
        Clean = 0, Completed = 0, Created = 0, CS_Exists = 0, Current = 0, DS_EXISTING = 0, DsDataLoaded = 0, dsLoaded = 0,
        dsNormalRow = 0, dsOK = 0, dsOrdinary = 0, dsREAL = 0, dsUnchanged = 0, Existing = 0, NoError = 0, None = 0,
        Normal = 0, odsOK = 0, ReadyForUse = 0, ST_Current = 0, UpdatedOk = 0,
        dsNew = 1,
        dsDeleted = 2
    }

    public interface IPSFNetDataItem
    {
        IPSFSession Session { get; set; }
        bool HasSession { get; }
        DataStates State { get; }
        bool Modified { get; }
        object Value(int fieldIndex);
        void SetValue(int fieldIndex, object value);
        int DataValueAsInt(int fieldIndex);
        string DataValueAsStr(int fieldIndex);
        IPSFNetDataList AssocList(DataTypes dataType);
        IPSFNetDataItem AssocItem(DataTypes dataType);
        void MarkDeleted();
    }

    public interface IPSFNetDataList : IEnumerable
    {
        int Count { get; }
        int PreCount { get; }
        bool Modified { get; }
        IPSFNetDataItem Item(int index);
        IPSFNetDataItem AddNew();
        void Append(IPSFNetDataItem item);
        IPSFNetDataItem FindItem(object fieldIndex, object value);
    }

    /// <summary>How a kind of item holds a list of other items: child fields that equal parent fields, or (no
    /// pairs) the parent's row. Owned lists are saved and deleted with their parent.</summary>
    internal sealed class Assoc
    {
        public Type Child;
        public int[] ChildFields = new int[0];
        public int[] ParentFields = new int[0];
        public int[] InheritChild = new int[0];
        public int[] InheritParent = new int[0];
        public bool Owned = true;
        /// <summary>The parent keeps the child's id (field -2): a record and its comment.</summary>
        public bool ParentHoldsId;
    }

    /// <summary>A record: field values by index, plus the lists associated with it.</summary>
    public abstract class PSFNetDataItem : IPSFNetDataItem
    {
        internal static readonly int[] NoFields = new int[0];
        internal readonly Dictionary<int, object> Fields = new Dictionary<int, object>();
        internal readonly Dictionary<DataTypes, PSFNetDataList> Lists = new Dictionary<DataTypes, PSFNetDataList>();
        internal int RowId;
        /// <summary>The table the record is a row of (null until it is stored), and for a table without an id
        /// column the key it was stored under.</summary>
        internal StoredTable Table;
        internal object[] StoredKey;
        internal bool Deleted;

        /// <summary>Field that holds the generated id, or -1.</summary>
        internal virtual int IdIndex => -1;
        /// <summary>Fields that identify the record; no two stored records share them.</summary>
        internal virtual int[] Keys => NoFields;
        /// <summary>Fields that must be filled before a save.</summary>
        internal virtual int[] Required => Keys;
        /// <summary>Fills generated values of a new record before it is stored.</summary>
        internal virtual void OnInsert(IPSFSession session) { }
        /// <summary>After a new record is stored.</summary>
        internal virtual void OnInserted(IPSFSession session) { }
        /// <summary>After the record is stored (new or changed).</summary>
        internal virtual void OnSaved(IPSFSession session) { }
        /// <summary>After the record's row is removed.</summary>
        internal virtual void OnDeleted(IPSFSession session) { }
        /// <summary>What keeps the stored record from being deleted (the records that use it), or null.</summary>
        internal virtual string UsedBy(IPSFSession session) => null;
        /// <summary>Checks of the kind beyond required fields and keys.</summary>
        internal virtual void Check(IPSFSession session, MELRETIXErrors errors) { }
        /// <summary>Adds to a loaded list the rows the record lists without storing them.</summary>
        internal virtual void Complete(DataTypes dataType, PSFNetDataList list) { }

        public IPSFSession Session { get; set; }
        public bool HasSession => Session != null;
        public DataStates State { get; internal set; } = DataStates.dsNew;
        public bool Modified { get; internal set; }

        public object Value(int fieldIndex)
        {
            return Fields.TryGetValue(fieldIndex, out var value) ? value : null;
        }

        public void SetValue(int fieldIndex, object value)
        {
            // int.MinValue and DBNull both mean "no value".
            if (value is DBNull || (value is int number && number == int.MinValue))
                value = null;
            if (Equals(Value(fieldIndex), value))
                return;
            Fields[fieldIndex] = value;
            Modified = true;
        }

        public int DataValueAsInt(int fieldIndex) => CUtils.VarAsInt(Value(fieldIndex));

        public string DataValueAsStr(int fieldIndex) => CUtils.VarAsStr(Value(fieldIndex));

        public IPSFNetDataList AssocList(DataTypes dataType)
        {
            if (Lists.TryGetValue(dataType, out var list))
                return list;
            var assoc = DataItemKinds.Link(GetType(), dataType);
            if (assoc == null)
                return null;
            list = new PSFNetDataList(assoc.Child, Session, assoc);
            if (RowId != 0 || !assoc.Owned)
                list.Load(LegacyStore.Children(this, assoc));
            Complete(dataType, list);
            Lists[dataType] = list;
            return list;
        }

        public IPSFNetDataItem AssocItem(DataTypes dataType)
        {
            var list = (PSFNetDataList)AssocList(dataType);
            if (list == null)
                return null;
            if (list.Count == 0 && list.Link.Owned && HasSession)
                list.AddNew();
            return list.Item(0);
        }

        public void MarkDeleted()
        {
            Deleted = true;
            Modified = true;
        }

        internal bool IsEmpty => Fields.Values.All(CUtils.IsEmpty);

        internal static int[] F(params int[] fields) => fields;
    }

    public class PSFNetDataList : IPSFNetDataList
    {
        private readonly List<PSFNetDataItem> _items = new List<PSFNetDataItem>();
        private readonly Type _itemType;
        private readonly IPSFSession _session;
        internal readonly Assoc Link;

        internal PSFNetDataList(Type itemType, IPSFSession session, Assoc link)
        {
            _itemType = itemType;
            _session = session;
            Link = link;
        }

        internal IEnumerable<PSFNetDataItem> All => _items;
        private IEnumerable<PSFNetDataItem> Live => _items.Where(i => !i.Deleted);

        internal void Load(IEnumerable<PSFNetDataItem> items)
        {
            _items.AddRange(items);
            PreCount = _items.Count;
        }

        /// <summary>After a save: drops deleted items and counts the rest as loaded.</summary>
        internal void Settle()
        {
            _items.RemoveAll(i => i.Deleted);
            PreCount = _items.Count;
        }

        public int Count => Live.Count();
        public int PreCount { get; private set; }
        public bool Modified => _items.Any(i => i.Modified || i.RowId == 0);

        public IPSFNetDataItem Item(int index) => Live.ElementAtOrDefault(index);

        public IPSFNetDataItem AddNew()
        {
            var item = (PSFNetDataItem)Activator.CreateInstance(_itemType, true);
            item.Session = _session;
            _items.Add(item);
            return item;
        }

        public void Append(IPSFNetDataItem item)
        {
            if (!(item is PSFNetDataItem dataItem))
                throw new ArgumentException("Only data items of this library can be appended.", nameof(item));
            _items.Add(dataItem);
        }

        public IPSFNetDataItem FindItem(object fieldIndex, object value)
        {
            var index = Convert.ToInt32(fieldIndex, CultureInfo.InvariantCulture);
            return Live.FirstOrDefault(i => CUtils.Same(i.Value(index), value));
        }

        public IEnumerator GetEnumerator() => Live.ToList().GetEnumerator();
    }

    /// <summary>A collection of documents saved together (PSFBO_Documents.UpdateData).</summary>
    public class PSFCL_Documents : PSFNetDataList
    {
        public PSFCL_Documents() : base(typeof(PSFCI_Document), null, new Assoc { Child = typeof(PSFCI_Document), Owned = false })
        {
        }

        public IPSFSession Session { get; set; }

        /// <summary>Selection the collection was started with; "1=0" starts it empty.</summary>
        public string Key { get; set; }
    }
}
