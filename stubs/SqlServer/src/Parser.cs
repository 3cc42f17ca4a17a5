// Stands in for SQL Server: splits a T-SQL batch or procedure body into statements (T-SQL needs no semicolons)
// and control-flow blocks (BEGIN…END, IF…ELSE, WHILE, TRY…CATCH).
using System.Collections.Generic;

namespace SqlServerStandIn
{
    class Stmt
    {
        public string Kind = "SIMPLE"; // SIMPLE, IF, WHILE, BLOCK, TRY
        public List<Tok> T;
        public int A, B;
        public Stmt Then, Else;
        public List<Stmt> Body, Catch;
    }

    class Parser
    {
        /// <summary>
        /// GO ends a statement here, though it is a batch separator for client tools and the server
        /// itself rejects it as a syntax error.
        /// </summary>
        static readonly HashSet<string> Starts = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "BEGIN", "RETURN", "EXEC", "EXECUTE",
            "CREATE", "ALTER", "DROP", "TRUNCATE", "USE", "PRINT", "RAISERROR", "THROW", "COMMIT", "ROLLBACK", "SAVE", "GO", "BREAK",
            "CONTINUE", "WITH", "MERGE", "GRANT", "DENY", "REVOKE", "DBCC", "WAITFOR", "CHECKPOINT"
        };

        readonly List<Tok> t;
        readonly int n;
        int p;

        Parser(List<Tok> t, int a, int b) { this.t = t; p = a; n = b; }

        public static List<Stmt> Parse(List<Tok> t, int a, int b) => new Parser(t, a, b).List(false);

        List<Stmt> List(bool block)
        {
            var list = new List<Stmt>();
            while (p < n)
            {
                if (t[p].Kind == K.Semi) { p++; continue; }
                if (block && t[p].Is("END")) break;
                list.Add(One());
            }
            return list;
        }

        void Semis() { while (p < n && t[p].Kind == K.Semi) p++; }

        void Expect(string a, string b)
        {
            Semis();
            if (p + 1 >= n || !t[p].Is(a) || !t[p + 1].Is(b)) throw new SqlError(102, "Incorrect syntax: expected " + a + " " + b + ".", 15);
            p += 2;
        }

        Stmt One()
        {
            var x = t[p];
            if (x.Is("IF") || x.Is("WHILE"))
            {
                int a = ++p;
                p = End(a, true);
                var s = new Stmt { Kind = x.Text.ToUpperInvariant(), T = t, A = a, B = p };
                Semis();
                s.Then = One();
                int save = p;
                Semis();
                if (s.Kind == "IF" && p < n && t[p].Is("ELSE")) { p++; Semis(); s.Else = One(); }
                else p = save;
                return s;
            }
            if (x.Is("BEGIN") && !(p + 1 < n && t[p + 1].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED")))
            {
                if (p + 1 < n && t[p + 1].Is("TRY"))
                {
                    p += 2;
                    var s = new Stmt { Kind = "TRY", T = t, Body = List(true) };
                    Expect("END", "TRY");
                    Expect("BEGIN", "CATCH");
                    s.Catch = List(true);
                    Expect("END", "CATCH");
                    return s;
                }
                p++;
                var body = List(true);
                if (p >= n) throw new SqlError(102, "Incorrect syntax near the end of the batch: BEGIN without END.", 15);
                p++;
                return new Stmt { Kind = "BLOCK", T = t, Body = body };
            }
            int st = p;
            if (IsModule(p)) p = n;
            else p = End(p + 1, false);
            return new Stmt { T = t, A = st, B = p };
        }

        bool IsModule(int k)
        {
            if (!t[k].IsAny("CREATE", "ALTER")) return false;
            k++;
            if (k + 1 < n && t[k].Is("OR") && t[k + 1].Is("ALTER")) k += 2;
            return k < n && t[k].IsAny("PROC", "PROCEDURE", "VIEW", "FUNCTION", "TRIGGER");
        }

        /// <summary>End (exclusive) of the statement or condition that starts at <paramref name="s"/>.</summary>
        int End(int s, bool cond)
        {
            string kind = cond ? "COND" : t[s - 1].Text.ToUpperInvariant();
            int depth = 0, cases = 0;
            bool values = false, select = kind == "SELECT", set = false, main = false;
            bool alterDb = kind == "ALTER" && s < n && t[s].Is("DATABASE");
            for (int i = s; i < n; i++)
            {
                var x = t[i];
                if (x.Kind == K.Open) { depth++; continue; }
                if (x.Kind == K.Close) { depth--; continue; }
                if (depth > 0) continue;
                if (x.Kind == K.Semi) return i;
                if (x.Kind != K.Word) continue;
                if (x.Is("CASE")) { cases++; continue; }
                if (x.Is("END")) { if (cases > 0) { cases--; continue; } return i; }
                if (cases > 0) continue;
                if (x.Is("VALUES")) values = true;
                if (!Starts.Contains(x.Text)) continue;
                if (cond) { if (x.Is("WITH") && !IsCte(i)) continue; return i; }
                string u = x.Text.ToUpperInvariant();
                var prev = t[i - 1];
                string pu = prev.Kind == K.Word ? prev.Text.ToUpperInvariant() : "";
                if (kind == "GRANT" || kind == "DENY" || kind == "REVOKE") continue;
                switch (u)
                {
                    case "SELECT":
                        if (pu == "UNION" || pu == "ALL" || pu == "EXCEPT" || pu == "INTERSECT" || pu == "AS" || pu == "FOR") continue;
                        if (kind == "INSERT" && !values && !select) { select = true; continue; }
                        if (kind == "WITH" && !main) { main = true; kind = u; continue; }
                        return i;
                    case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                        if (pu == "ON" || pu == "FOR" || pu == "AFTER" || prev.Kind == K.Comma) continue;
                        if (kind == "WITH" && !main) { main = true; kind = u; continue; }
                        return i;
                    case "SET":
                        if (kind == "UPDATE" && !set) { set = true; continue; }
                        if (pu == "DELETE" || pu == "UPDATE" || alterDb) continue;
                        return i;
                    case "WITH":
                        if (!IsCte(i)) continue;
                        return i;
                    case "EXEC": case "EXECUTE":
                        if (kind == "INSERT") continue;
                        return i;
                    case "IF":
                        if (pu == "TABLE" || pu == "VIEW" || pu == "PROCEDURE" || pu == "PROC" || pu == "INDEX" || pu == "TYPE" || pu == "DATABASE"
                            || pu == "FUNCTION" || pu == "TRIGGER" || pu == "SCHEMA" || pu == "COLUMN" || pu == "CONSTRAINT") continue;
                        return i;
                    case "DROP":
                        if (kind == "ALTER" && i + 1 < n && t[i + 1].IsAny("COLUMN", "CONSTRAINT")) continue;
                        return i;
                    case "ALTER":
                        if (kind == "ALTER" && i + 1 < n && t[i + 1].Is("COLUMN")) continue;
                        return i;
                    default: return i;
                }
            }
            return n;
        }

        bool IsCte(int i) => i + 2 < n && t[i + 1].IsName && (t[i + 2].Is("AS") || t[i + 2].Kind == K.Open);
    }
}
