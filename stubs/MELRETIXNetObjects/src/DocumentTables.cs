// Stand-in for the legacy MELRETIXNetObjects engine: writes the documents it saves (header and lines) to the
// session's company database, where the project reads them back, under the ids the engine gives them.
// Accounting documents go to M_DOCUMENT/D_DETAILS; documents with an update count (field 13) are purchasing
// documents (MP_DOCUMENT/DP_DETAILS) when they carry an amount (field 4), else sales documents (MS_DOCUMENT/DS_DETAILS).
// Columns: "COLUMN=n" is field n of the item ([FieldIndex(n)] of the Domain entity, column of its Data mapping),
// "^n" field n of the document, no number none; "!" marks a column that must have a value.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELRETIXNetObjects
{
    internal static class DocumentTables
    {
        private const string Header = "DOCNUM=1! DOCTYPE=2! DOCDATE=5! PERIOD=6! YEARCODE=7! INPUTDATE=8! INPUTTIME=9! USERID=23! USERFIELD1=24 USERFIELD2=25 "
                                      + "USERFIELD3=26 AUTHUSER=29 AUTHSTATUS=30! COMMID=! COMPANYCODE=!";
        private const string Distribution = " NOMINAL=10 REQUIREDDATE=12 UPCOUNT=13! CONTACTCODE=16 LOCATION=19 PERSON=20 SETTLEMENTAMOUNT=21 SOURCEREF=22";
        private const string Line = "DOC_ID=1! DOCTYPE=2! DOCNUM=3! REFNO=4! DESCRIPTION=9 DUEDATE=10 DETAILSTATUS=14 TAXTYPE=17 INPUTDATE=36 INPUTTIME=37 "
                                    + "USERFIELD1=40 USERFIELD2=41 USERFIELD3=42 AUTHUSER=48 YEARCODE=52! PERIOD=53! COMMID=! COMPANYCODE=!";
        private const string DistributionLine = " DOCDATE=^5 QUANTITY=13 STOCKITEM=15 STOCKTYPE=16 UNIT=20 ACTIONEDQTY=27 DISCOUNTAMOUNT=31 DISCOUNTRATE=32 "
                                                + "UPCOUNT=43! USERID=44! VATRATE=45";

        private static readonly Dictionary<string, string> Columns = new Dictionary<string, string>
        {
            ["M_DOCUMENT"] = Header + " CURRENCY=17 PREVIOUSDATE=31 PREVIOUSTIME=32",
            ["D_DETAILS"] = Line + " DOCDATE=^5! NOMINAL=5! LEDGER=6 ACCOUNT=7 DETAILSTATUS=14! ACCCURRENCY=21! DOCCURRENCY=22! VALUE=23! NOMCURRENCY=24! USERVALUE=25! "
                            + "ALLOCATION=29! DISCOUNT=31! HIGHDATE=33 HIGHPERIOD=34 HIGHYEAR=35 INPUTDATE=36! INPUTTIME=37! PAYLIST=38 XACCOUNT=46 XLEDGER=47 TRANSACTIONTYPE=51!",
            ["MP_DOCUMENT"] = Header + Distribution + " AMOUNT=4 POPSTATUS=11 ACCOUNT=14 ADDRESS=15",
            ["DP_DETAILS"] = Line + DistributionLine + " PNOMINAL=5 PACCOUNT=7 ITEMSPERBATCH=11 PRICEPERBATCH=12 TOTALCOST=19 POPSTATUS=26 INPUTDATE=36! INPUTTIME=37! SHOWPRICES=39",
            ["MS_DOCUMENT"] = Header + Distribution + " ACCOUNT=3 SOPSTATUS=11 CURRENCY=17 NOTES=28",
            ["DS_DETAILS"] = Line + DistributionLine + " NOMINAL=5 ACCOUNT=7 AMOUNT=8 TOTALAMOUNT=18 SOPSTATUS=26 ALLOCATEDQTY=28 BUDGETCODE=30"
        };

        /// <summary>The document's table, or with <paramref name="line"/> its lines' table.</summary>
        private static string TableOf(Dictionary<int, object> document, bool line)
        {
            var tables = !Has(document, 13) ? new[] { "M_DOCUMENT", "D_DETAILS" }
                : Has(document, 4) ? new[] { "MP_DOCUMENT", "DP_DETAILS" } : new[] { "MS_DOCUMENT", "DS_DETAILS" };
            return tables[line ? 1 : 0];
        }

        /// <summary>Highest id in the table of a new line, or for a new document in its table and its lines' (so that its
        /// lines follow it).</summary>
        internal static int MaxId(IPSFSession session, Dictionary<int, object> document, bool line) =>
            CUtils.VarAsInt(Run(session, line ? $"SELECT MAX(Id) FROM {TableOf(document, true)}"
                : $"SELECT MAX(Id) FROM (SELECT Id FROM {TableOf(document, false)} UNION ALL SELECT Id FROM {TableOf(document, true)}) AS ids", null, true));

        /// <summary>Writes the document (its header) or line under its id, replacing the row it had.</summary>
        internal static void Write(IPSFSession session, int id, Dictionary<int, object> values, Dictionary<int, object> document, bool line)
        {
            var table = TableOf(document, line);
            var columns = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["Id"] = id };
            foreach (var entry in Columns[table].Split(' ').Select(c => c.Split('=')))
            {
                var field = entry[1].Trim('^', '!');
                var value = field.Length == 0 ? null : (entry[1].StartsWith("^") ? document : values).TryGetValue(int.Parse(field), out var v) ? v : null;
                if (value is DateTime date && date.Year < 1753)
                    value = null;
                columns[entry[0]] = value ?? (entry[1].EndsWith("!") ? Default(entry[0], session) : DBNull.Value);
            }
            var parameters = columns.Select((c, i) => new SqlParameter("@p" + i, c.Value)).ToArray();
            Run(session, $"DELETE FROM {table} WHERE Id = @p0; INSERT INTO {table} ({string.Join(", ", columns.Keys)}) "
                         + $"VALUES ({string.Join(", ", parameters.Select(p => p.ParameterName))})", parameters, false);
        }

        /// <summary>Removes the line, or the document with its lines.</summary>
        internal static void Delete(IPSFSession session, int id, Dictionary<int, object> document, bool line)
        {
            var sql = line ? $"DELETE FROM {TableOf(document, true)} WHERE Id = @p0"
                : $"DELETE FROM {TableOf(document, true)} WHERE DOC_ID = @p0; DELETE FROM {TableOf(document, false)} WHERE Id = @p0";
            Run(session, sql, new[] { new SqlParameter("@p0", id) }, false);
        }

        private static bool Has(Dictionary<int, object> values, int field) => values.TryGetValue(field, out var value) && value != null;

        private static object Default(string column, IPSFSession session)
        {
            switch (column)
            {
                case "COMPANYCODE": return session.Company;
                case "USERID": return session.UserId;
                case "AUTHSTATUS": return "N";
                case "DOCTYPE": case "PERIOD": case "YEARCODE": case "NOMINAL": case "DETAILSTATUS": return string.Empty;
                case "DOCDATE": case "INPUTDATE": return DateTime.Today;
                case "INPUTTIME": return DateTime.Now;
                default: return 0;
            }
        }

        private static object Run(IPSFSession session, string sql, SqlParameter[] parameters, bool scalar)
        {
            using (var dal = new MELRETIXNetDal())
            {
                dal.SetSession(session);
                using (var connection = dal.Open(session.ActiveDatabase))
                using (var command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddRange(parameters ?? new SqlParameter[0]);
                    return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
                }
            }
        }
    }
}
