// Stand-in for the legacy MELRETIXNetObjects engine: the in-memory record store behind the business objects.
// Records live for the life of the process, per company database (the session's ActiveDatabase).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELRETIXNetObjects
{
    internal static class LegacyStore
    {
        internal sealed class Row
        {
            public int Id;
            public Type Kind;
            public string Db;
            public int ParentId;
            public Dictionary<int, object> Values;

            public object V(int field) => Values.TryGetValue(field, out var value) ? value : null;
            public string S(int field) => CUtils.VarAsStr(V(field));
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<int, Row> Rows = new Dictionary<int, Row>();
        private static readonly Dictionary<string, int> Sequences = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, object> Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static int _lastRowId;

        internal static string Db(IPSFSession session) => (session?.ActiveDatabase ?? string.Empty).ToUpperInvariant();

        /// <summary>Stored records of one kind in the session's database, as rows (read only).</summary>
        internal static List<Row> RowsOf<T>(IPSFSession session) where T : PSFNetDataItem
        {
            var db = Db(session);
            if (typeof(T) == typeof(PSFCI_Period))
                TakeIn(session, db, typeof(T), "M_PERIOD", new[] { "YEARCODE", "PERIOD", "TITLE", "PERIODEND", "ACCESS" }, new[] { 1, 2, 3, 4, 5 }, 2, 0, false);
            else if (typeof(T) == typeof(PSFCI_StockType))
                TakeIn(session, db, typeof(T), "MP_STOCKTYPE", new[] { "STOCKTYPE", "UNIT" }, new[] { 1, 24 }, 1, 0, true);
            else if (typeof(T) == typeof(PSFCI_StockItem))
                // The purchase catalogue (DP_STOCKITEM), and the sales items (DS_STOCKITEM) it does not hold.
                TakeIn(session, db, typeof(T), "(SELECT STOCKTYPE, STOCKITEM, ACCOUNT, ITEMSPERBATCH, LEDGER, UNIT FROM DP_STOCKITEM UNION ALL "
                       + "SELECT s.STOCKTYPE, s.STOCKITEM, NULL, NULL, NULL, s.UNIT FROM DS_STOCKITEM s WHERE NOT EXISTS (SELECT 1 FROM DP_STOCKITEM p "
                       + "WHERE p.STOCKTYPE = s.STOCKTYPE AND p.STOCKITEM = s.STOCKITEM)) AS items",
                       new[] { "STOCKTYPE", "STOCKITEM", "ACCOUNT", "ITEMSPERBATCH", "LEDGER", "UNIT" }, new[] { 1, 0, 2, 4, 6, 20 }, 2, -1, true);
            else if (typeof(T) == typeof(ContactItem))
                TakeIn(session, db, typeof(T), "(SELECT * FROM DP_CONTACTS UNION ALL SELECT * FROM DS_CONTACTS) AS contacts",
                       new[] { "LOCATION", "CONTACT", "DEPARTMENT", "EMAIL", "FAX", "FORENAMES", "OFFICE", "SALUTATION", "SURNAME", "TELEPHONE" },
                       Enumerable.Range(0, 10).ToArray(), 2, -1, true);
            else if (typeof(T) == typeof(PSFCI_DocumentStatus))
                TakeIn(session, db, typeof(T), "MP_DOCSTATUS", new[] { "POPSTATUS", "TITLE", "COMMITAMOUNT" }, new[] { 0, 1, 6 }, 1, -1, true);
            else if (typeof(T) == typeof(PSFCI_AccountTurnover))
                // An account's turnover in a year: the sums of its posted lines.
                TakeIn(session, db, typeof(T), "(SELECT LEDGER, ACCOUNT, YEARCODE, SUM(ACCCURRENCY) AS ACCCURRENCY, SUM(USERVALUE) AS USERVALUE "
                       + "FROM D_DETAILS WHERE ACCOUNT IS NOT NULL GROUP BY LEDGER, ACCOUNT, YEARCODE) AS turnovers",
                       new[] { "LEDGER", "ACCOUNT", "YEARCODE", "ACCCURRENCY", "USERVALUE" }, new[] { 0, 1, 2, 4, 5 }, 3, -1, true);
            if (typeof(T) == typeof(PSFCI_KeylistKey))
                TakeInKeylistKeys(session, db);
            lock (Sync)
                return Rows.Values.Where(r => r.Kind == typeof(T) && r.Db == db).OrderBy(r => r.Id).ToList();
        }

        /// <summary>Kinds the engine reads from the company database: its rows (for periods, those of the session's
        /// company or of none) are taken into the store by key (the first fields listed), keeping the ids of those
        /// already there; with <paramref name="mirror"/>, stored rows no longer in the table are dropped.</summary>
        private static void TakeIn(IPSFSession session, string db, Type kind, string table, string[] columns, int[] fields, int keyCount, int idIndex, bool mirror)
        {
            if (session == null || db.Length == 0)
                return;
            var found = new List<object[]>();
            var byCompany = kind == typeof(PSFCI_Period);
            using (var dal = new MELRETIXNetDal())
            using (var sql = new MelretixSqlHelper(db))
            {
                dal.SetSession(session);
                sql.AddStatement(MelretixSqlHelper.TypeOfStatement.Select);
                foreach (var column in byCompany ? columns.Concat(new[] { "COMPANYCODE" }) : columns)
                    sql.AddField(column);
                sql.AddTable(table);
                using (var reader = dal.GetDatareader(sql))
                    while (reader.Read())
                        if (!byCompany || reader.IsDBNull(columns.Length) || CUtils.Same(reader.GetValue(columns.Length), session.Company))
                            found.Add(Enumerable.Range(0, columns.Length).Select(reader.GetValue).ToArray());
            }
            lock (Sync)
            {
                var stored = Rows.Values.Where(r => r.Kind == kind && r.Db == db).ToList();
                foreach (var values in found)
                {
                    var row = stored.FirstOrDefault(r => Enumerable.Range(0, keyCount).All(i => CUtils.Same(r.V(fields[i]), values[i])));
                    if (row == null)
                    {
                        row = new Row { Id = ++_lastRowId, Kind = kind, Db = db, Values = new Dictionary<int, object>() };
                        if (idIndex >= 0)
                            row.Values[idIndex] = row.Id;
                        Rows[row.Id] = row;
                    }
                    stored.Remove(row);
                    for (var i = 0; i < fields.Length; i++)
                        if (values[i] is DBNull) row.Values.Remove(fields[i]);
                        else row.Values[fields[i]] = values[i];
                }
                if (mirror)
                    foreach (var row in stored)
                        Rows.Remove(row.Id);
            }
        }

        /// <summary>Keylist keys are the company database's D_KEYLISTKEY rows (0 keylist, 1 key, 2 title, 3 number,
        /// 4 value, 5 text, 6 company id, 7 id).</summary>
        private static void TakeInKeylistKeys(IPSFSession session, string db) =>
            TakeIn(session, db, typeof(PSFCI_KeylistKey), "D_KEYLISTKEY", new[] { "KEYLIST", "KEYLISTKEY", "TITLE", "KEYLISTNUMBER", "KEYLISTVALUE", "KEYLISTTEXT", "COMPANY_ID" },
                   new[] { 0, 1, 2, 3, 4, 5, 6 }, 2, 7, false);

        internal static List<T> FindAll<T>(IPSFSession session, Func<Row, bool> match) where T : PSFNetDataItem
        {
            return RowsOf<T>(session).Where(match).Select(r => (T)Load(r, session)).ToList();
        }

        internal static T Find<T>(IPSFSession session, Func<Row, bool> match) where T : PSFNetDataItem
        {
            var row = RowsOf<T>(session).FirstOrDefault(match);
            return row == null ? null : (T)Load(row, session);
        }

        internal static T FindById<T>(IPSFSession session, int id) where T : PSFNetDataItem => Find<T>(session, r => r.Id == id);

        internal static bool Any<T>(IPSFSession session, Func<Row, bool> match) where T : PSFNetDataItem => RowsOf<T>(session).Any(match);

        internal static IEnumerable<PSFNetDataItem> Children(PSFNetDataItem parent, Assoc assoc)
        {
            var db = parent.RowId != 0 ? RowDb(parent.RowId) ?? Db(parent.Session) : Db(parent.Session);
            if (assoc.Child == typeof(PSFCI_AccountTurnover))
                RowsOf<PSFCI_AccountTurnover>(parent.Session);
            List<Row> rows;
            lock (Sync)
                rows = Rows.Values.Where(r => r.Kind == assoc.Child && r.Db == db && Matches(r, assoc, parent.Value, parent.RowId))
                    .OrderBy(r => r.Id).ToList();
            return rows.Select(r => Load(r, parent.Session)).ToList();
        }

        private static string RowDb(int rowId)
        {
            lock (Sync)
                return Rows.TryGetValue(rowId, out var row) ? row.Db : null;
        }

        private static bool Matches(Row child, Assoc assoc, Func<int, object> parentValue, int parentRowId)
        {
            if (assoc.ChildFields.Length == 0)
                return parentRowId != 0 && child.ParentId == parentRowId;
            for (var i = 0; i < assoc.ChildFields.Length; i++)
            {
                var value = parentValue(assoc.ParentFields[i]);
                if (CUtils.IsEmpty(value) || !CUtils.Same(child.V(assoc.ChildFields[i]), value))
                    return false;
            }
            return true;
        }

        private static PSFNetDataItem Load(Row row, IPSFSession session)
        {
            var item = (PSFNetDataItem)Activator.CreateInstance(row.Kind, true);
            foreach (var pair in row.Values)
                item.Fields[pair.Key] = pair.Value;
            item.RowId = row.Id;
            item.ParentRowId = row.ParentId;
            item.State = DataStates.Existing;
            item.Session = session;
            return item;
        }

        /// <summary>Checks a record and the lists it carries; the messages go to <paramref name="errors"/>.</summary>
        internal static void Validate(PSFNetDataItem item, IPSFSession session, MELRETIXErrors errors, bool top = true)
        {
            if (item.Deleted)
            {
                if (top && item.RowId == 0)
                    errors.Add(3, $"{Describe(item)} cannot be deleted: it has not been saved.");
                return;
            }
            if (!top && item.RowId == 0 && item.IsEmpty)
                return;

            foreach (var field in item.Required.Where(f => CUtils.IsEmpty(item.Value(f))))
                errors.Add(1, $"{Describe(item)}: {FieldName(item, field)} must have a value.");

            var keys = item.Keys;
            if (keys.Length > 0 && keys.All(k => !CUtils.IsEmpty(item.Value(k))))
            {
                var db = Db(session);
                bool duplicate;
                lock (Sync)
                    duplicate = Rows.Values.Any(r => r.Kind == item.GetType() && r.Db == db && r.Id != item.RowId
                                                     && keys.All(k => CUtils.Same(r.V(k), item.Value(k))));
                if (duplicate)
                    errors.Add(2, $"{Describe(item)} '{string.Join("/", keys.Select(k => CUtils.VarAsStr(item.Value(k))))}' already exists.");
            }

            foreach (var list in item.Lists.Values.Where(l => l.Link.Owned))
                foreach (var child in list.All)
                {
                    Inherit(child, item, list.Link);
                    Validate(child, session, errors, false);
                }
        }

        /// <summary>Stores a checked record with its owned lists: new records get their id (and generated values),
        /// records marked deleted are removed with what they own.</summary>
        internal static void Save(PSFNetDataItem item, IPSFSession session)
        {
            lock (Sync)
                Write(item, Db(session), session, null, null);
        }

        private static void Write(PSFNetDataItem item, string db, IPSFSession session, PSFNetDataItem parent, Assoc link)
        {
            if (item.Deleted)
            {
                if (item.RowId != 0)
                {
                    var document = DocumentOf(item);
                    if (document != null)
                        DocumentTables.Delete(session, item.RowId, document, item is PSFCI_Detail);
                    Remove(item.RowId);
                }
                item.State = DataStates.dsDeleted;
                item.Modified = false;
                return;
            }
            if (parent != null)
            {
                if (item.RowId == 0 && item.IsEmpty)
                    return;
                Inherit(item, parent, link);
                if (link.ChildFields.Length == 0)
                    item.ParentRowId = parent.RowId;
            }
            if (item.RowId == 0)
            {
                // Documents and their lines take ids past those already in their table of the company database.
                var document = DocumentOf(item);
                if (document != null)
                    _lastRowId = Math.Max(_lastRowId, DocumentTables.MaxId(session, document, item is PSFCI_Detail));
                item.RowId = ++_lastRowId;
                item.OnInsert(db, session);
            }
            if (item.IdIndex >= 0)
                item.Fields[item.IdIndex] = item.RowId;

            Rows[item.RowId] = new Row
            {
                Id = item.RowId, Kind = item.GetType(), Db = db, ParentId = item.ParentRowId,
                Values = new Dictionary<int, object>(item.Fields)
            };
            var stored = DocumentOf(item);
            if (stored != null)
                DocumentTables.Write(session, item.RowId, item.Fields, stored, item is PSFCI_Detail);
            item.State = DataStates.Existing;
            item.Modified = false;
            if (item.Session == null)
                item.Session = session;

            foreach (var list in item.Lists.Values.Where(l => l.Link.Owned))
            {
                foreach (var child in list.All.ToList())
                    Write(child, db, session, item, list.Link);
                list.Settle();
            }
        }

        /// <summary>The fields of the document a document or document line belongs to; null for other items.</summary>
        private static Dictionary<int, object> DocumentOf(PSFNetDataItem item)
        {
            if (item is PSFCI_Document)
                return item.Fields;
            return item is PSFCI_Detail && Rows.TryGetValue(CUtils.VarAsInt(item.Value(1)), out var row) && row.Kind == typeof(PSFCI_Document) ? row.Values : null;
        }

        private static void Inherit(PSFNetDataItem child, PSFNetDataItem parent, Assoc link)
        {
            for (var i = 0; i < link.ChildFields.Length; i++)
                if (!CUtils.IsEmpty(parent.Value(link.ParentFields[i])))
                    child.SetValue(link.ChildFields[i], parent.Value(link.ParentFields[i]));
            for (var i = 0; i < link.InheritChild.Length; i++)
                if (CUtils.IsEmpty(child.Value(link.InheritChild[i])))
                    child.SetValue(link.InheritChild[i], parent.Value(link.InheritParent[i]));
        }

        private static void Remove(int rowId)
        {
            if (!Rows.TryGetValue(rowId, out var row))
                return;
            Rows.Remove(rowId);
            foreach (var assoc in DataItemKinds.OwnedLinks(row.Kind))
                foreach (var child in Rows.Values.Where(r => r.Kind == assoc.Child && r.Db == row.Db && Matches(r, assoc, row.V, row.Id)).ToList())
                    Remove(child.Id);
        }

        /// <summary>Next value of a named number sequence of a database.</summary>
        internal static int NextSequence(string db, string name)
        {
            lock (Sync)
            {
                var key = db + "|" + name;
                Sequences.TryGetValue(key, out var last);
                Sequences[key] = last + 1;
                return last + 1;
            }
        }

        /// <summary>Gives back the last number of a sequence when it is the one handed out last.</summary>
        internal static bool UndoSequence(string db, string name, int value)
        {
            lock (Sync)
            {
                var key = db + "|" + name;
                if (!Sequences.TryGetValue(key, out var last) || last != value)
                    return false;
                Sequences[key] = last - 1;
                return true;
            }
        }

        /// <summary>Next document number of a type: past both the sequence and the numbers already stored.</summary>
        internal static int NextDocumentNumber(string db, string documentType)
        {
            lock (Sync)
            {
                var key = db + "|DOCNUM:" + documentType;
                Sequences.TryGetValue(key, out var last);
                var stored = Rows.Values.Where(r => r.Kind == typeof(PSFCI_Document) && r.Db == db && CUtils.Same(r.V(2), documentType))
                    .Select(r => CUtils.VarAsInt(r.V(1))).DefaultIfEmpty(0).Max();
                var next = Math.Max(last, stored) + 1;
                Sequences[key] = next;
                return next;
            }
        }

        internal static object GetParameter(string db, int id)
        {
            lock (Sync)
                return Parameters.TryGetValue(db + "|" + id, out var value) ? value : null;
        }

        internal static void SetParameter(string db, int id, object value)
        {
            lock (Sync)
                Parameters[db + "|" + id] = value;
        }

        private static string Describe(PSFNetDataItem item) => item.GetType().Name.Replace("PSFCI_", string.Empty);

        private static string FieldName(PSFNetDataItem item, int field)
        {
            var indices = item.GetType().GetNestedType("FieldIndices");
            return (indices != null ? Enum.GetName(indices, field) : null) ?? "field " + field;
        }
    }
}
