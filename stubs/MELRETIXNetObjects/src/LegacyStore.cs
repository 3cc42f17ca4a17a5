// Stand-in for the legacy MELRETIXNetObjects engine: the record store behind the business objects. As the engine
// it stands for, it keeps every record in the databases (the tables of Tables.cs): what a business object saves is
// a row there, and every load, lookup and check reads those rows, so the program's own reads see the same records.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELRETIXNetObjects
{
    internal static class LegacyStore
    {
        internal sealed class Row
        {
            public int Id;
            public StoredTable Table;
            public object[] Key;
            public Dictionary<int, object> Values;

            public object V(int field) => Values.TryGetValue(field, out var value) ? value : null;
            public string S(int field) => CUtils.VarAsStr(V(field));
        }

        private static readonly object Sync = new object();
        /// <summary>Ids of the rows of tables keyed by their kind's key fields, for the life of the process.</summary>
        private static readonly Dictionary<string, int> Surrogates = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, PSFNetDataItem> Samples = new Dictionary<Type, PSFNetDataItem>();

        internal static string Db(IPSFSession session) => (session?.ActiveDatabase ?? string.Empty).ToUpperInvariant();

        /// <summary>The records of one kind in the session's database (for a kind with a company column, those of the
        /// session's company or of none), as rows (read only).</summary>
        internal static List<Row> RowsOf<T>(IPSFSession session) where T : PSFNetDataItem => RowsOf(typeof(T), session);

        private static List<Row> RowsOf(Type kind, IPSFSession session)
        {
            var rows = new List<Row>();
            if (session == null || Db(session).Length == 0)
                return rows;
            foreach (var table in Tables.Of(kind).Where(t => (ModeFamily(kind, session) ?? t.Family) == t.Family))
            {
                var columns = table.Columns.Where(c => c.HasField && !c.FromDocument).ToList();
                var names = (table.IdColumn == null ? columns.Select(c => c.Name) : new[] { table.IdColumn }.Concat(columns.Select(c => c.Name))).ToList();
                var sql = $"SELECT {string.Join(", ", names)} FROM {table.Source ?? table.Name}"
                          + (table.ByCompany ? " WHERE COMPANYCODE = @company OR COMPANYCODE IS NULL" : string.Empty)
                          + (table.IdColumn == null ? string.Empty : $" ORDER BY {table.IdColumn}");
                var offset = table.IdColumn == null ? 0 : 1;
                Run(session, table.System, sql, new[] { new SqlParameter("@company", session.Company ?? string.Empty) }, reader =>
                {
                    while (reader.Read())
                    {
                        var row = new Row { Table = table, Values = new Dictionary<int, object>() };
                        for (var i = 0; i < columns.Count; i++)
                            if (!reader.IsDBNull(i + offset))
                                row.Values[columns[i].Field] = reader.GetValue(i + offset);
                        if (table.IdColumn != null)
                        {
                            row.Id = Convert.ToInt32(reader.GetValue(0));
                            if (Sample(kind).IdIndex >= 0)
                                row.Values[Sample(kind).IdIndex] = row.Id;
                        }
                        else
                        {
                            row.Key = KeyOf(kind, row.Values);
                            row.Id = Surrogate(table, row.Key);
                        }
                        rows.Add(row);
                    }
                    return null;
                });
            }
            return rows;
        }

        internal static List<T> FindAll<T>(IPSFSession session, Func<Row, bool> match) where T : PSFNetDataItem =>
            RowsOf<T>(session).Where(match).Select(r => (T)Load(typeof(T), r, session)).ToList();

        internal static T Find<T>(IPSFSession session, Func<Row, bool> match) where T : PSFNetDataItem
        {
            var row = RowsOf<T>(session).FirstOrDefault(match);
            return row == null ? null : (T)Load(typeof(T), row, session);
        }

        internal static T FindById<T>(IPSFSession session, int id) where T : PSFNetDataItem => Find<T>(session, r => r.Id == id);

        internal static bool Any<T>(IPSFSession session, Func<Row, bool> match) where T : PSFNetDataItem => RowsOf<T>(session).Any(match);

        internal static IEnumerable<PSFNetDataItem> Children(PSFNetDataItem parent, Assoc assoc) =>
            RowsOf(assoc.Child, parent.Session).Where(r => Matches(r, assoc, f => ParentValue(parent, f))).Select(r => Load(assoc.Child, r, parent.Session)).ToList();

        /// <summary>A field of a parent as its children are bound to it: its id is the id of its stored record.</summary>
        private static object ParentValue(PSFNetDataItem parent, int field) =>
            field == parent.IdIndex && parent.RowId != 0 ? parent.RowId : parent.Value(field);

        private static bool Matches(Row child, Assoc assoc, Func<int, object> parentValue)
        {
            if (assoc.ChildFields.Length == 0)
                return false;
            for (var i = 0; i < assoc.ChildFields.Length; i++)
            {
                var value = parentValue(assoc.ParentFields[i]);
                if (CUtils.IsEmpty(value) || !CUtils.Same(child.V(assoc.ChildFields[i]), value))
                    return false;
            }
            return true;
        }

        private static PSFNetDataItem Load(Type kind, Row row, IPSFSession session)
        {
            var item = (PSFNetDataItem)Activator.CreateInstance(kind, true);
            foreach (var pair in row.Values)
                item.Fields[pair.Key] = pair.Value;
            item.RowId = row.Id;
            item.Table = row.Table;
            item.StoredKey = row.Key;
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
                else if (item.RowId != 0 && item.UsedBy(session) is string user)
                    errors.Add(8, $"{Describe(item)} '{KeyText(item)}' cannot be deleted: {user} use it.");
                return;
            }
            if (!top && item.RowId == 0 && item.IsEmpty)
                return;

            foreach (var field in item.Required.Where(f => CUtils.IsEmpty(item.Value(f))))
                errors.Add(1, $"{Describe(item)}: {FieldName(item, field)} must have a value.");

            var keys = item.Keys;
            if (keys.Length > 0 && keys.All(k => !CUtils.IsEmpty(item.Value(k)))
                && RowsOf(item.GetType(), session).Any(r => r.Id != item.RowId && keys.All(k => CUtils.Same(r.V(k), item.Value(k)))))
                errors.Add(2, $"{Describe(item)} '{KeyText(item)}' already exists.");

            item.Check(session, errors);

            foreach (var list in item.Lists.Values.Where(l => l.Link.Owned))
                foreach (var child in list.All)
                {
                    if (!list.Link.ParentHoldsId)
                        Inherit(child, item, list.Link);
                    Validate(child, session, errors, false);
                }
        }

        /// <summary>Stores a checked record with its owned lists: new records become rows (with their id and generated
        /// values), changed ones update their row, records marked deleted are removed with what they own.</summary>
        internal static void Save(PSFNetDataItem item, IPSFSession session)
        {
            lock (Sync)
                Write(item, session, null, null);
        }

        private static void Write(PSFNetDataItem item, IPSFSession session, PSFNetDataItem parent, Assoc link)
        {
            if (item.Deleted)
            {
                if (item.RowId != 0)
                    Delete(item, session);
                item.State = DataStates.dsDeleted;
                item.Modified = false;
                return;
            }
            if (parent != null)
            {
                // A listed row that was never stored is stored once it is changed.
                if (item.RowId == 0 && (item.IsEmpty || item.State == DataStates.Existing && !item.Modified))
                    return;
                Inherit(item, parent, link);
            }
            // The record's comment is stored first: the record keeps its id.
            foreach (var list in item.Lists.Values.Where(l => l.Link.ParentHoldsId))
            {
                foreach (var comment in list.All.Where(c => c.RowId != 0 || !c.IsEmpty))
                {
                    Write(comment, session, null, null);
                    item.Fields[-2] = comment.Deleted ? 0 : comment.RowId;
                }
                list.Settle();
            }

            var table = item.Table ?? Choose(item, parent, session);
            if (table != null && !table.ReadOnly)
            {
                var document = DocumentValues(item, parent, session);
                if (item.RowId == 0)
                {
                    item.OnInsert(session);
                    var id = table.IdColumn == null ? 0 : NextId(item.GetType(), session);
                    if (table.IdColumn != null && item.IdIndex >= 0)
                        item.Fields[item.IdIndex] = id;
                    var columns = table.Columns.Where(c => !c.ReadOnly).ToDictionary(c => c.Name, c => Value(c, item, document, session, true));
                    if (table.IdColumn != null)
                        columns[table.IdColumn] = id;
                    Execute(session, table.System, $"INSERT INTO {table.Name} ({string.Join(", ", columns.Keys)}) VALUES ({string.Join(", ", columns.Keys.Select(c => "@" + c))})",
                            columns.Select(c => new SqlParameter("@" + c.Key, c.Value)).ToArray());
                    item.Table = table;
                    item.StoredKey = table.IdColumn == null ? KeyOf(item.GetType(), item.Fields) : null;
                    item.RowId = table.IdColumn == null ? Surrogate(table, item.StoredKey) : id;
                    item.OnInserted(session);
                }
                else
                {
                    var columns = table.Columns.Where(c => c.HasField && !c.ReadOnly).ToDictionary(c => c.Name, c => Value(c, item, document, session, false));
                    Execute(session, table.System, $"UPDATE {table.Name} SET {string.Join(", ", columns.Keys.Select(c => $"{c} = @{c}"))} WHERE {Where(item)}",
                            columns.Select(c => new SqlParameter("@" + c.Key, c.Value)).Concat(WhereParameters(item)).ToArray());
                }
            }
            item.OnSaved(session);
            item.State = DataStates.Existing;
            // A line saved on its own stays a change of its document's list until the document is saved.
            item.Modified = item.Modified && parent == null && item is PSFCI_Detail;
            if (item.Session == null)
                item.Session = session;

            foreach (var list in item.Lists.Values.Where(l => l.Link.Owned && !l.Link.ParentHoldsId))
            {
                foreach (var child in list.All.ToList())
                    Write(child, session, item, list.Link);
                list.Settle();
            }
        }

        /// <summary>Removes the record's row, what it owns and its comment.</summary>
        private static void Delete(PSFNetDataItem item, IPSFSession session)
        {
            foreach (var assoc in DataItemKinds.OwnedLinks(item.GetType()))
                foreach (var child in Children(item, assoc))
                    Delete(child, session);
            var table = item.Table;
            if (table == null || table.ReadOnly)
                return;
            Execute(session, table.System, $"DELETE FROM {table.Name} WHERE {Where(item)}", WhereParameters(item).ToArray());
            item.OnDeleted(session);
        }

        /// <summary>Rewrites the row a record keeps in a table beside its own, keyed by the record's keys; with
        /// <paramref name="keep"/> false only removes it.</summary>
        internal static void Replace(PSFNetDataItem item, StoredTable table, IPSFSession session, bool keep = true)
        {
            var columns = table.Columns.ToDictionary(c => c.Name, c => Value(c, item, null, session, true));
            var where = string.Join(" AND ", table.Columns.Where(c => item.Keys.Contains(c.Field)).Select(c => $"{c.Name} = @{c.Name}"));
            Execute(session, table.System, $"DELETE FROM {table.Name} WHERE {where}"
                                           + (keep ? $"; INSERT INTO {table.Name} ({string.Join(", ", columns.Keys)}) VALUES ({string.Join(", ", columns.Keys.Select(c => "@" + c))})" : string.Empty),
                columns.Select(c => new SqlParameter("@" + c.Key, c.Value)).ToArray());
        }

        private static string Where(PSFNetDataItem item)
        {
            var table = item.Table;
            if (table.IdColumn != null)
                return $"{table.IdColumn} = @rowId";
            var keys = Sample(item.GetType()).Keys;
            return string.Join(" AND ", keys.Select((k, i) => $"{table.Columns.First(c => c.Field == k).Name} = @key{i}"));
        }

        private static IEnumerable<SqlParameter> WhereParameters(PSFNetDataItem item) =>
            item.Table.IdColumn != null
                ? new[] { new SqlParameter("@rowId", item.RowId) }
                : item.StoredKey.Select((value, i) => new SqlParameter("@key" + i, value ?? DBNull.Value));

        /// <summary>The value a column is written with: the item's field (or its document's), else for a new row, or a
        /// column that must have one, the column's default.</summary>
        private static object Value(StoredColumn column, PSFNetDataItem item, Dictionary<int, object> document, IPSFSession session, bool insert)
        {
            var value = !column.HasField ? null : column.FromDocument ? (document != null && document.TryGetValue(column.Field, out var v) ? v : null) : item.Value(column.Field);
            if (value is DateTime date && date.Year < 1753)
                value = null;
            if (CUtils.IsEmpty(value) && !(value is string text && text.Length == 0 && column.Default == null))
                return insert || column.Default != null ? Tables.Default(column, session) : DBNull.Value;
            return value is Enum ? Convert.ToInt32(value) : value;
        }

        /// <summary>The table a new record goes to: of its kind's family (a line that of its document, an analysis value
        /// that of its line); null where the family keeps none.</summary>
        private static StoredTable Choose(PSFNetDataItem item, PSFNetDataItem parent, IPSFSession session)
        {
            var tables = Tables.Of(item.GetType());
            if (tables.Length == 1)
                return tables[0];
            int family;
            if (item is PSFCI_Document)
                family = item.Value(13) == null ? 0 : item.Value(4) != null ? 1 : 2;
            else if (item is PSFCI_Detail || item is PSFCI_Analysis)
                family = (parent?.Table ?? (item is PSFCI_Detail ? FindById<PSFCI_Document>(session, CUtils.VarAsInt(item.Value(1)))?.Table
                                                                  : FindById<PSFCI_Detail>(session, CUtils.VarAsInt(item.Value(1)))?.Table))?.Family ?? 0;
            else if (item is PSFCI_DocumentType)
                family = item.Fields.ContainsKey(17) ? 1 : 0;
            else
                family = ModeFamily(item.GetType(), session) ?? 0;
            return tables.FirstOrDefault(t => t.Family == family);
        }

        /// <summary>Locations, their contacts and stock items are read and written in the sales tables where the session
        /// works for sales pages (Json), else in the purchasing ones; null for other kinds.</summary>
        private static int? ModeFamily(Type kind, IPSFSession session) =>
            kind == typeof(PSFCI_Location) || kind == typeof(ContactItem) || kind == typeof(PSFCI_StockItem)
                ? session.AppMode == Braremex.Domain.Common.ApplicationModes.Json ? 2 : 1 : (int?)null;

        /// <summary>The fields of the document a line belongs to (for the columns it repeats); null for other items.</summary>
        private static Dictionary<int, object> DocumentValues(PSFNetDataItem item, PSFNetDataItem parent, IPSFSession session)
        {
            if (!(item is PSFCI_Detail))
                return null;
            return parent is PSFCI_Document ? parent.Fields : FindById<PSFCI_Document>(session, CUtils.VarAsInt(item.Value(1)))?.Fields;
        }

        /// <summary>Next id of a kind: past every id its tables hold or have handed out (their identity), so that its
        /// tables share one series and no id is used twice.</summary>
        private static int NextId(Type kind, IPSFSession session) =>
            Tables.Of(kind).Where(t => t.IdColumn != null && !t.ReadOnly)
                .Select(t => CUtils.VarAsInt(Execute(session, t.System, $"SELECT CASE WHEN IDENT_CURRENT('{t.Name}') > ISNULL(MAX({t.IdColumn}), 0) THEN IDENT_CURRENT('{t.Name}') "
                                                                        + $"ELSE MAX({t.IdColumn}) END FROM {t.Name}", new SqlParameter[0], true)))
                .DefaultIfEmpty(0).Max() + 1;

        private static void Inherit(PSFNetDataItem child, PSFNetDataItem parent, Assoc link)
        {
            for (var i = 0; i < link.ChildFields.Length; i++)
                if (!CUtils.IsEmpty(ParentValue(parent, link.ParentFields[i])))
                    child.SetValue(link.ChildFields[i], ParentValue(parent, link.ParentFields[i]));
            for (var i = 0; i < link.InheritChild.Length; i++)
                if (CUtils.IsEmpty(child.Value(link.InheritChild[i])))
                    child.SetValue(link.InheritChild[i], parent.Value(link.InheritParent[i]));
        }

        private static PSFNetDataItem Sample(Type kind)
        {
            lock (Samples)
            {
                if (!Samples.TryGetValue(kind, out var sample))
                    Samples[kind] = sample = (PSFNetDataItem)Activator.CreateInstance(kind, true);
                return sample;
            }
        }

        private static object[] KeyOf(Type kind, Dictionary<int, object> values)
        {
            var keys = Sample(kind).Keys;
            return (keys.Length > 0 ? keys : values.Keys.OrderBy(k => k).ToArray()).Select(k => values.TryGetValue(k, out var v) ? v : null).ToArray();
        }

        private static int Surrogate(StoredTable table, object[] key)
        {
            var text = table.Name + "|" + string.Join("|", key.Select(k => CUtils.VarAsStr(k).Trim()));
            lock (Surrogates)
            {
                if (!Surrogates.TryGetValue(text, out var id))
                    Surrogates[text] = id = Surrogates.Count + 1;
                return id;
            }
        }

        /// <summary>Next value of a named number sequence of the session's database (kept in its MELRETIX_SETTINGS).</summary>
        internal static int NextSequence(string server, string db, string name)
        {
            lock (Sync)
            {
                var next = CUtils.VarAsInt(LegacyData.Setting(server, db, "SEQUENCES", name, "", "")) + 1;
                LegacyData.SetSetting(server, db, "SEQUENCES", name, "", "", next.ToString());
                return next;
            }
        }

        /// <summary>Gives back the last number of a sequence when it is the one handed out last.</summary>
        internal static bool UndoSequence(string server, string db, string name, int value)
        {
            lock (Sync)
            {
                if (CUtils.VarAsInt(LegacyData.Setting(server, db, "SEQUENCES", name, "", "")) != value)
                    return false;
                LegacyData.SetSetting(server, db, "SEQUENCES", name, "", "", (value - 1).ToString());
                return true;
            }
        }

        /// <summary>Next number of a document type: the next of the first of its ranges that is not used up, else past
        /// both its count (DOCCOUNT) and the numbers already stored; the range or the type keeps the number taken.</summary>
        internal static int NextDocumentNumber(IPSFSession session, string documentType)
        {
            lock (Sync)
            {
                var range = FindAll<PSFCI_DocumentTypeRange>(session, r => CUtils.Same(r.V(5), documentType))
                    .FirstOrDefault(r => Math.Max(r.DataValueAsInt(3), r.DataValueAsInt(2)) <= r.DataValueAsInt(4));
                if (range != null)
                {
                    var number = Math.Max(range.DataValueAsInt(3), range.DataValueAsInt(2));
                    range.SetValue(3, number + 1);
                    Write(range, session, null, null);
                    return number;
                }
                var type = Find<PSFCI_DocumentType>(session, r => CUtils.Same(r.V(0), documentType));
                var next = Math.Max(type?.DataValueAsInt(5) ?? 0, RowsOf<PSFCI_Document>(session).Where(r => CUtils.Same(r.V(2), documentType))
                    .Select(r => CUtils.VarAsInt(r.V(1))).DefaultIfEmpty(0).Max()) + 1;
                if (type != null)
                {
                    type.SetValue(5, next);
                    Write(type, session, null, null);
                }
                return next;
            }
        }

        internal static object GetParameter(IPSFSession session, string db, int id) => LegacyData.Setting(session.ServerName, db, "PARAMETERS", id.ToString(), "", "");

        internal static void SetParameter(IPSFSession session, string db, int id, object value) =>
            LegacyData.SetSetting(session.ServerName, db, "PARAMETERS", id.ToString(), "", "", CUtils.VarAsStr(value));

        /// <summary>Runs a query in the session's company database, handing each row's values on.</summary>
        internal static void Read(IPSFSession session, string sql, SqlParameter[] parameters, Action<object[]> row) =>
            Run(session, false, sql, parameters, reader =>
            {
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    row(values);
                }
                return null;
            });

        internal static object Execute(IPSFSession session, bool system, string sql, SqlParameter[] parameters, bool scalar = false) =>
            Run(session.ServerName, system ? "PSFSYSTEM" : session.ActiveDatabase, sql, parameters, null, scalar);

        private static void Run(IPSFSession session, bool system, string sql, SqlParameter[] parameters, Func<SqlDataReader, object> read) =>
            Run(session.ServerName, system ? "PSFSYSTEM" : session.ActiveDatabase, sql, parameters, read, false);

        /// <summary>Runs the SQL in a database of the server (PSFSYSTEM: the system database).</summary>
        private static object Run(string server, string db, string sql, SqlParameter[] parameters, Func<SqlDataReader, object> read, bool scalar)
        {
            using (var connection = MELRETIXNetDal.Open(server, db))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                if (read != null)
                    using (var reader = command.ExecuteReader())
                        return read(reader);
                var result = scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
                return result is DBNull ? null : result;
            }
        }

        private static string Describe(PSFNetDataItem item) => item.GetType().Name.Replace("PSFCI_", string.Empty);

        private static string KeyText(PSFNetDataItem item) => string.Join("/", item.Keys.Select(k => CUtils.VarAsStr(item.Value(k))));

        private static string FieldName(PSFNetDataItem item, int field)
        {
            var indices = item.GetType().GetNestedType("FieldIndices");
            return (indices != null ? Enum.GetName(indices, field) : null) ?? "field " + field;
        }
    }
}
