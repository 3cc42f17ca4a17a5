// Stands in for SQL Server: splits T-SQL text into tokens for the stand-in's translator and statement parser.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    enum K { Word, Quoted, Var, Str, Num, Hex, Op, Open, Close, Comma, Dot, Semi }

    class Tok
    {
        public K Kind;
        public string Text;
        public bool N;

        public Tok(K kind, string text) { Kind = kind; Text = text; }

        public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] words) { foreach (var w in words) if (Is(w)) return true; return false; }
        public bool IsName => Kind == K.Word || Kind == K.Quoted;
        public bool IsOp(string op) => Kind == K.Op && Text == op;
        public override string ToString() => Kind == K.Str ? "'" + Text + "'" : Kind == K.Quoted ? "[" + Text + "]" : Text;
    }

    static class Lexer
    {
        public static List<Tok> Lex(string s)
        {
            var list = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (i < n && depth > 0);
                    // An unclosed block comment silently swallows the rest of the text here, where
                    // SQL Server reports a missing end comment mark.
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; list.Add(new Tok(K.Str, ReadQuoted(s, ref i, '\'', '\'')) { N = true }); continue; }
                if (c == '\'') { list.Add(new Tok(K.Str, ReadQuoted(s, ref i, '\'', '\''))); continue; }
                if (c == '[') { list.Add(new Tok(K.Quoted, ReadQuoted(s, ref i, '[', ']'))); continue; }
                // Double-quoted text is always an identifier here; SQL Server reads it as a string
                // literal when QUOTED_IDENTIFIER is OFF.
                if (c == '"') { list.Add(new Tok(K.Quoted, ReadQuoted(s, ref i, '"', '"'))); continue; }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i += 2;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    list.Add(new Tok(K.Hex, s.Substring(st, i - st)));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    list.Add(new Tok(K.Num, s.Substring(st, i - st)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int st = i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    var text = s.Substring(st, i - st);
                    list.Add(new Tok(c == '@' ? K.Var : K.Word, text));
                    continue;
                }
                switch (c)
                {
                    case '(': list.Add(new Tok(K.Open, "(")); i++; continue;
                    case ')': list.Add(new Tok(K.Close, ")")); i++; continue;
                    case ',': list.Add(new Tok(K.Comma, ",")); i++; continue;
                    case '.': list.Add(new Tok(K.Dot, ".")); i++; continue;
                    case ';': list.Add(new Tok(K.Semi, ";")); i++; continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : null;
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "+=" || two == "-=" || two == "*=" || two == "/=")
                {
                    list.Add(new Tok(K.Op, two));
                    i += 2;
                    continue;
                }
                list.Add(new Tok(K.Op, c.ToString()));
                i++;
            }
            return list;
        }

        static string ReadQuoted(string s, ref int i, char open, char close)
        {
            var sb = new StringBuilder();
            i++;
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                    i++;
                    return sb.ToString();
                }
                sb.Append(s[i++]);
            }
            throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
        }

        /// <summary>Index of the token closing the parenthesis opened at <paramref name="open"/>.</summary>
        public static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Kind == K.Open) depth++;
                else if (t[i].Kind == K.Close && --depth == 0) return i;
            }
            throw new SqlError(102, "Incorrect syntax near '('.");
        }

        /// <summary>Splits [a,b) at commas outside parentheses.</summary>
        public static List<(int, int)> Split(List<Tok> t, int a, int b)
        {
            var r = new List<(int, int)>();
            int depth = 0, st = a;
            for (int i = a; i < b; i++)
            {
                if (t[i].Kind == K.Open) depth++;
                else if (t[i].Kind == K.Close) depth--;
                else if (t[i].Kind == K.Comma && depth == 0) { r.Add((st, i)); st = i + 1; }
            }
            if (b > st) r.Add((st, b));
            return r;
        }

        public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    }
}
