// Stands in for SQL Server's T-SQL dialect: rewrites the T-SQL that EF6's SqlProviderServices emits, and the raw
// T-SQL the project sends (TOP, UPDATE/DELETE TOP, OUTPUT inserted, IF @@ROWCOUNT = 0 INSERT, WITH (HOLDLOCK),
// GETUTCDATE/DATEADD, APPLY, sp_getapplock, statements without ';'), into PostgreSQL. A tokenizer plus rules.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerOnPostgres
{
    /// <summary>
    /// Rewrite caches each result by fold mode and input text; RewriteCore first tries the
    /// sp_getapplock form, then edits a token list rule by rule, and finally applies the
    /// regex-based read-back and upsert rules to the joined text.
    /// </summary>
    public static class TSqlToPgRewriter
    {
        /// Lower: [Items] -> "items" (PostgreSQL tables/columns created in lower case; raw SQL with bare
        /// identifiers keeps working because PostgreSQL folds those to lower case too).
        /// Preserve: [Items] -> "Items" (tables created with quoted mixed-case names; bare identifiers in raw SQL break).
        public static bool FoldIdentifiersToLower = true;

        private static readonly ConcurrentDictionary<string, string> Cache = new ConcurrentDictionary<string, string>();

        public static string Rewrite(string tsql)
        {
            if (string.IsNullOrEmpty(tsql)) return tsql;
            return Cache.GetOrAdd((FoldIdentifiersToLower ? "L:" : "P:") + tsql, _ => RewriteCore(tsql));
        }

        // ---------------------------------------------------------------- tokens
        private enum K { Ws, Comment, Ident, QIdent, Str, Num, Var, Word, Punct }
        private sealed class T
        {
            public K Kind; public string Text;
            public T(K k, string t) { Kind = k; Text = t; }
            public bool Is(string word) => (Kind == K.Word) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool IsP(string p) => Kind == K.Punct && Text == p;
            public override string ToString() => Text;
        }

        private static List<T> Tokenize(string s)
        {
            var r = new List<T>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int st = i;
                if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; r.Add(new T(K.Ws, s.Substring(st, i - st))); }
                else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; r.Add(new T(K.Comment, s.Substring(st, i - st))); }
                else if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; r.Add(new T(K.Comment, s.Substring(st, i - st))); }
                else if (c == '[')
                {
                    var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == ']') { if (i + 1 < n && s[i + 1] == ']') { sb.Append(']'); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    var name = FoldIdentifiersToLower ? sb.ToString().ToLowerInvariant() : sb.ToString();
                    r.Add(new T(K.Ident, "\"" + name.Replace("\"", "\"\"") + "\""));
                }
                else if (c == '"') { i++; while (i < n) { if (s[i] == '"') { if (i + 1 < n && s[i + 1] == '"') { i += 2; continue; } i++; break; } i++; } r.Add(new T(K.QIdent, s.Substring(st, i - st))); }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') { i++; st = i; }            // N'..' -> '..'
                    i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { i += 2; continue; } i++; break; } i++; }
                    r.Add(new T(K.Str, s.Substring(st, i - st)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.' ||
                           ((s[i] == '+' || s[i] == '-') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
                    r.Add(new T(K.Num, s.Substring(st, i - st)));
                }
                else if (c == '@') { i++; if (i < n && s[i] == '@') i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#')) i++; r.Add(new T(K.Var, s.Substring(st, i - st))); }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#')) i++;
                    r.Add(new T(K.Word, s.Substring(st, i - st)));
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == ">=" || two == "<=" || two == "!=" || two == "::" || two == "||") { i += 2; r.Add(new T(K.Punct, two)); }
                    else { i++; r.Add(new T(K.Punct, c.ToString())); }
                }
            }
            return r;
        }

        private static int Next(List<T> t, int i) { i++; while (i < t.Count && (t[i].Kind == K.Ws || t[i].Kind == K.Comment)) i++; return i; }
        private static int MatchParen(List<T> t, int open)
        {
            int d = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsP("(")) d++;
                else if (t[i].IsP(")") && --d == 0) return i;
            }
            return t.Count - 1;
        }

        // ---------------------------------------------------------------- rules
        private static string RewriteCore(string tsql)
        {
            var appLock = RewriteAppLock(tsql);
            if (appLock != null) return appLock;
            tsql = NormalizeGeneratedKeys(tsql);
            var t = Tokenize(tsql);
            RewriteCasts(t);
            if (!EfGeneratedValues.IsMatch(tsql)) SplitStatements(t);
            RewriteOutput(t);
            RewriteApply(t);
            // now() and LOCALTIMESTAMP give the start time of the current PostgreSQL transaction,
            // so every statement in one transaction sees the same value, unlike SQL Server's
            // GETUTCDATE and GETDATE, which read the clock again for each statement.
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("COUNT_BIG")) t[i].Text = "COUNT";
                else if (t[i].Is("INSERT") && !t[Next(t, i)].Is("INTO")) t[i].Text += " INTO";
                else if (t[i].Is("DELETE") && !t[Next(t, i)].Is("FROM") && !t[Next(t, i)].Is("TOP")) t[i].Text += " FROM";
                else if (t[i].Is("GETUTCDATE") || t[i].Is("SYSUTCDATETIME")) { int o = Next(t, i), c = Next(t, o); if (t[o].IsP("(") && t[c].IsP(")")) { t[i].Text = "(now() AT TIME ZONE 'utc')"; t.RemoveRange(i + 1, c - i); } }
                else if (t[i].Is("GETDATE") || t[i].Is("SYSDATETIME")) { int o = Next(t, i), c = Next(t, o); if (t[o].IsP("(") && t[c].IsP(")")) { t[i].Text = "LOCALTIMESTAMP"; t.RemoveRange(i + 1, c - i); } }
                else if (t[i].Is("NEWID")) t[i].Text = "gen_random_uuid";
                else if (t[i].Is("LEN") && t[Next(t, i)].IsP("(")) t[i].Text = "length";          // NB: T-SQL LEN ignores trailing blanks
                else if (t[i].Is("DATALENGTH") && t[Next(t, i)].IsP("(")) t[i].Text = "octet_length";
            }
            RewriteTop(t);
            RewriteCalls(t);
            RemoveTableHints(t);
            RewriteDmlTop(t);
            var sql = string.Concat(t.Select(x => x.Text));
            return RewriteGeneratedValues(RewriteRowCountUpsert(sql), tsql);
        }

        // cast(1 as bit) -> true, cast(0 as bit) -> false, and T-SQL type names inside CAST(... AS type).
        private static void RewriteCasts(List<T> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("cast")) continue;
                int open = Next(t, i);
                if (open >= t.Count || !t[open].IsP("(")) continue;
                int close = MatchParen(t, open);
                int asIdx = -1, d = 0;
                for (int j = open + 1; j < close; j++)
                {
                    if (t[j].IsP("(")) d++; else if (t[j].IsP(")")) d--;
                    else if (d == 0 && t[j].Is("as")) asIdx = j;
                }
                if (asIdx < 0) continue;
                int typeIdx = Next(t, asIdx);
                var typeName = t[typeIdx].Text.ToLowerInvariant();
                var inner = t.Skip(open + 1).Take(asIdx - open - 1).Where(x => x.Kind != K.Ws).ToList();
                if (typeName == "bit" && inner.Count == 1 && inner[0].Kind == K.Num && (inner[0].Text == "1" || inner[0].Text == "0"))
                {
                    t[i].Text = inner[0].Text == "1" ? "true" : "false";
                    t.RemoveRange(i + 1, close - i);
                    continue;
                }
                // type arguments, e.g. nvarchar(max) / decimal(18,2)
                int argOpen = Next(t, typeIdx);
                bool hasArgs = argOpen < close && t[argOpen].IsP("(");
                string args = hasArgs ? string.Concat(t.Skip(argOpen).Take(MatchParen(t, argOpen) - argOpen + 1).Select(x => x.Text)) : "";
                bool isMax = args.IndexOf("max", StringComparison.OrdinalIgnoreCase) >= 0;
                string mapped = MapType(typeName, args, isMax);
                if (mapped == null) continue;
                int typeEnd = hasArgs ? MatchParen(t, argOpen) : typeIdx;
                t[typeIdx].Text = mapped;
                t.RemoveRange(typeIdx + 1, typeEnd - typeIdx);
            }
        }

        private static string MapType(string type, string args, bool isMax)
        {
            switch (type)
            {
                case "bit": return "boolean";
                // smallint accepts negative values and values above 255, which SQL Server's
                // tinyint rejects.
                case "tinyint": return "smallint";
                // Any precision argument is dropped, so float(24) becomes double precision here,
                // whereas SQL Server stores float(1) through float(24) as real.
                case "float": return "double precision";
                case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
                case "datetimeoffset": return "timestamptz";
                case "uniqueidentifier": return "uuid";
                // A CAST to nvarchar or varchar with no length gives unbounded text here, whereas
                // SQL Server truncates it to a length of 30.
                case "nvarchar": case "varchar": return isMax || args == "" ? "text" : "varchar" + args;
                case "nchar": case "char": return isMax || args == "" ? "text" : "char" + args;
                case "ntext": case "text": case "xml": return "text";
                case "varbinary": case "binary": case "image": return "bytea";
                case "money": case "smallmoney": return "numeric(19,4)";
                default: return null;   // int, bigint, smallint, decimal(p,s), real, date, time ... are valid as-is
            }
        }

        // ---- function calls whose T-SQL shape differs (keyword arguments, argument order); right-to-left so inner calls go first
        private static readonly Dictionary<string, Func<string[], string>> Calls = new Dictionary<string, Func<string[], string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["DATEPART"] = a => a.Length != 2 ? null : DatePart(a[0].ToLowerInvariant(), a[1]),
            ["DATEADD"] = a => a.Length != 3 ? null : DateAdd(a[0].ToLowerInvariant(), a[1], a[2]),
            ["DATEDIFF"] = a => a.Length != 3 ? null : DateDiff(a[0].ToLowerInvariant(), a[1], a[2]),
            ["CHARINDEX"] = a => a.Length == 2 ? $"strpos({a[1]}, {a[0]})"
                : a.Length == 3 ? $"(CASE WHEN strpos(substr({a[1]}, {a[2]}), {a[0]}) = 0 THEN 0 ELSE strpos(substr({a[1]}, {a[2]}), {a[0]}) + ({a[2]}) - 1 END)" : null,
            ["ISNULL"] = a => a.Length == 2 ? $"COALESCE({a[0]}, {a[1]})" : null,
            ["CONVERT"] = a => a.Length < 2 ? null : $"CAST({a[1]} AS {MapTypeText(a[0])})",   // NB: style argument ignored
        };

        private static string DatePart(string unit, string x)
        {
            switch (unit)
            {
                case "year": case "yy": case "yyyy": return $"CAST(date_part('year', {x}) AS int)";
                case "quarter": case "qq": return $"CAST(date_part('quarter', {x}) AS int)";
                case "month": case "mm": case "m": return $"CAST(date_part('month', {x}) AS int)";
                case "dayofyear": case "dy": return $"CAST(date_part('doy', {x}) AS int)";
                case "day": case "dd": case "d": return $"CAST(date_part('day', {x}) AS int)";
                case "weekday": case "dw": return $"(CAST(date_part('dow', {x}) AS int) + 1)";   // assumes DATEFIRST 7
                case "hour": case "hh": return $"CAST(date_part('hour', {x}) AS int)";
                case "minute": case "mi": case "n": return $"CAST(date_part('minute', {x}) AS int)";
                case "second": case "ss": case "s": return $"CAST(floor(date_part('second', {x})) AS int)";
                case "millisecond": case "ms": return $"(CAST(floor(date_part('milliseconds', {x})) AS int) % 1000)";
                default: return null;
            }
        }
        private static string DateAdd(string unit, string n, string x)
        {
            string iv;
            // Only full unit names are matched, so abbreviations SQL Server accepts in DATEADD,
            // such as dd, mm or yy, return null and leave the DATEADD call unrewritten.
            switch (unit)
            {
                case "year": iv = "1 year"; break; case "quarter": iv = "3 months"; break; case "month": iv = "1 month"; break;
                case "week": iv = "7 days"; break; case "day": case "dayofyear": iv = "1 day"; break; case "hour": iv = "1 hour"; break;
                case "minute": iv = "1 minute"; break; case "second": iv = "1 second"; break; case "millisecond": iv = "1 millisecond"; break;
                default: return null;
            }
            return $"({x} + ({n}) * INTERVAL '{iv}')";
        }
        private static string DateDiff(string unit, string a, string b)
        {
            switch (unit)   // T-SQL counts boundaries crossed
            {
                // Like DateAdd, only full unit names are matched, and quarter and week are not
                // handled; SQL Server accepts both, and the abbreviations, in DATEDIFF.
                case "year": return $"CAST(date_part('year', {b}) - date_part('year', {a}) AS int)";
                case "month": return $"CAST((date_part('year', {b}) - date_part('year', {a})) * 12 + date_part('month', {b}) - date_part('month', {a}) AS int)";
                case "day": return $"(CAST({b} AS date) - CAST({a} AS date))";
                case "hour": return $"CAST(EXTRACT(EPOCH FROM date_trunc('hour', {b}) - date_trunc('hour', {a})) / 3600 AS int)";
                case "minute": return $"CAST(EXTRACT(EPOCH FROM date_trunc('minute', {b}) - date_trunc('minute', {a})) / 60 AS int)";
                case "second": return $"CAST(EXTRACT(EPOCH FROM date_trunc('second', {b}) - date_trunc('second', {a})) AS int)";
                default: return null;
            }
        }
        private static string MapTypeText(string typeText)
        {
            var m = Regex.Match(typeText.Trim(), @"^(\w+)\s*(\(.*\))?$");
            if (!m.Success) return typeText;
            var args = m.Groups[2].Value;
            return MapType(m.Groups[1].Value.ToLowerInvariant(), args, args.IndexOf("max", StringComparison.OrdinalIgnoreCase) >= 0) ?? typeText;
        }

        private static void RewriteCalls(List<T> t)
        {
            for (int i = t.Count - 1; i >= 0; i--)
            {
                if (t[i].Kind != K.Word || !Calls.TryGetValue(t[i].Text, out var f)) continue;
                int open = Next(t, i);
                if (open >= t.Count || !t[open].IsP("(")) continue;
                int close = MatchParen(t, open);
                var args = new List<string>(); var cur = new StringBuilder(); int d = 0;
                for (int j = open + 1; j < close; j++)
                {
                    if (t[j].IsP("(")) d++; else if (t[j].IsP(")")) d--;
                    if (d == 0 && t[j].IsP(",")) { args.Add(cur.ToString().Trim()); cur.Clear(); } else cur.Append(t[j].Text);
                }
                args.Add(cur.ToString().Trim());
                var replacement = f(args.ToArray());
                if (replacement == null) continue;
                t.RemoveRange(i + 1, close - i);
                t[i] = new T(K.Word, replacement);
            }
        }

        // FROM t WITH (NOLOCK) -> FROM t
        private static void RemoveTableHints(List<T> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("WITH")) continue;
                int open = Next(t, i);
                if (open >= t.Count || !t[open].IsP("(")) continue;
                // Dropping UPDLOCK, HOLDLOCK or ROWLOCK removes the row and range locks SQL Server
                // would take and hold to the end of the transaction, so the rewritten read takes
                // no such locks.
                int first = Next(t, open);
                if (first < t.Count && (t[first].Is("NOLOCK") || t[first].Is("READUNCOMMITTED") || t[first].Is("ROWLOCK") || t[first].Is("UPDLOCK") || t[first].Is("HOLDLOCK")))
                    t.RemoveRange(i, MatchParen(t, open) - i + 1);
            }
        }

        // SELECT [DISTINCT] TOP (n) ... -> SELECT [DISTINCT] ... LIMIT n  (LIMIT placed at the end of that SELECT's scope)
        private static void RewriteTop(List<T> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int j = Next(t, i);
                if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j = Next(t, j);
                if (j >= t.Count || !t[j].Is("TOP")) continue;
                int a = Next(t, j);
                string limit; int end;
                if (t[a].IsP("(")) { end = MatchParen(t, a); limit = string.Concat(t.Skip(a + 1).Take(end - a - 1).Select(x => x.Text)).Trim(); }
                else { end = a; limit = t[a].Text; }
                int depth = 0, ins = t.Count;
                for (int k = end + 1; k < t.Count; k++)
                {
                    if (t[k].IsP("(")) depth++;
                    else if (t[k].IsP(")")) { if (depth == 0) { ins = k; break; } depth--; }
                    else if (depth == 0 && (t[k].IsP(";") || t[k].Is("UNION") || t[k].Is("EXCEPT") || t[k].Is("INTERSECT"))) { ins = k; break; }
                }
                while (ins > 0 && t[ins - 1].Kind == K.Ws) ins--;   // keep "LIMIT n" next to the last clause
                t.Insert(ins, new T(K.Word, "\nLIMIT " + limit));
                t.RemoveRange(j, end - j + 1);   // drop "TOP (n)"
                if (j < t.Count && t[j].Kind == K.Ws && j > 0 && t[j - 1].Kind == K.Ws) t.RemoveAt(j);
            }
        }

        // EF's "read back server-generated values" patterns -> RETURNING
        //   INSERT [T]([a]) VALUES (@0)  SELECT [Id] FROM [T] WHERE @@ROWCOUNT > 0 AND [Id] = scope_identity()
        //   UPDATE [T] SET ... WHERE (...) SELECT [Computed] FROM [T] WHERE @@ROWCOUNT > 0 AND [Id] = @1
        private static readonly Regex GeneratedValues = new Regex(
            @"^(?<dml>\s*(?:INSERT|UPDATE)\b.*?)\s*\bSELECT\s+(?<cols>.+?)\s+FROM\s+\S+(?:\s+AS\s+\S+)?\s+WHERE\s+@@ROWCOUNT\s*>\s*0\s+AND\s+.+?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private static string RewriteGeneratedValues(string sql, string tsql)
        {
            if (sql.IndexOf("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) < 0) return sql;
            var m = GeneratedValues.Match(sql);
            var orig = GeneratedValues.Match(tsql);
            if (!m.Success || !orig.Success) throw new NotSupportedException("PgShim: unsupported @@ROWCOUNT pattern:\n" + sql);
            // EF reads the returned values BY NAME (case-sensitive, against its metadata), so keep the original spelling.
            var pgCols = m.Groups["cols"].Value.Split(',').Select(c => c.Trim()).ToArray();
            var tsCols = orig.Groups["cols"].Value.Split(',').Select(c => c.Trim().Trim('[', ']')).ToArray();
            var returning = string.Join(", ", pgCols.Select((c, i) => FoldIdentifiersToLower ? c + " AS \"" + tsCols[i] + "\"" : c));
            return m.Groups["dml"].Value.TrimEnd() + "\nRETURNING " + returning;
        }

        // ---------------------------------------------------------------- statement-level rules
        // EF's insert with a store-generated non-integer key:
        //   DECLARE @generated_keys table([Id] uniqueidentifier) INSERT [T](..) OUTPUT inserted.[Id] INTO @generated_keys VALUES (..)
        //   SELECT t.[Id] FROM @generated_keys AS g JOIN [T] AS t ON g.[Id] = t.[Id] WHERE @@ROWCOUNT > 0
        // becomes the plain read-back form (INSERT .. VALUES .. SELECT [Id] FROM [T] WHERE @@ROWCOUNT > 0 AND ..), which ends as RETURNING.
        private static readonly Regex GeneratedKeys = new Regex(
            @"^\s*DECLARE\s+@generated_keys\s+table\s*\(.*?\)\s*(?<ins>INSERT\b.*?)\s*OUTPUT\s+inserted\..*?\s+INTO\s+@generated_keys\s*(?<vals>VALUES\b.*?|DEFAULT\s+VALUES)\s*SELECT\s+(?<cols>.+?)\s+FROM\s+@generated_keys\s+AS\s+g\s+JOIN\s+(?<table>\S+)\s+AS\s+t\b.*?WHERE\s+@@ROWCOUNT\s*>\s*0\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private static string NormalizeGeneratedKeys(string tsql)
        {
            var m = GeneratedKeys.Match(tsql);
            if (!m.Success) return tsql;
            var cols = Regex.Replace(m.Groups["cols"].Value, @"\bt\.", "");
            return $"{m.Groups["ins"].Value}\n{m.Groups["vals"].Value}\nSELECT {cols}\nFROM {m.Groups["table"].Value}\nWHERE @@ROWCOUNT > 0 AND 1 = 1";
        }

        private static readonly Regex EfGeneratedValues = new Regex(@"@@ROWCOUNT\s*>\s*0", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static bool IsAny(T x, params string[] words) => words.Any(x.Is);
        private static int SkipWs(List<T> t, int i) { while (i < t.Count && (t[i].Kind == K.Ws || t[i].Kind == K.Comment)) i++; return i; }
        private static string Text(List<T> t, int from, int to) => string.Concat(t.Skip(from).Take(to - from).Select(x => x.Text)).Trim();
        private static string Bare(string ident) => ident.Trim('"').ToLowerInvariant();

        /// First token index at depth 0 from 'from' on that is one of the words (or ';'), or t.Count.
        private static int FindAtDepth0(List<T> t, int from, params string[] words)
        {
            int d = 0;
            for (int k = from; k < t.Count; k++)
            {
                if (t[k].IsP("(")) d++;
                else if (t[k].IsP(")")) { if (d == 0) return k; d--; }
                else if (d == 0 && (t[k].IsP(";") || IsAny(t[k], words))) return k;
            }
            return t.Count;
        }

        // T-SQL allows statements without ';' ("INSERT ... SELECT ... WHERE x  select * from T"): add the ';'.
        private static void SplitStatements(List<T> t)
        {
            string kind = null; bool seenSelect = false, seenValues = false; int d = 0; T prev = null;
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (x.Kind == K.Ws || x.Kind == K.Comment) continue;
                if (x.IsP("(")) d++; else if (x.IsP(")")) d--;
                else if (d == 0 && (x.IsP(";") || IsAny(x, "BEGIN", "END"))) { kind = null; seenSelect = seenValues = false; }
                else if (d == 0 && IsAny(x, "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "DECLARE", "EXEC", "MERGE"))
                {
                    bool boundary = kind != null && kind != "IF" && kind != "WITH" && !(prev != null && IsAny(prev, "UNION", "ALL", "EXCEPT", "INTERSECT", "THEN", "ELSE"));
                    if (boundary && x.Is("SELECT")) boundary = seenSelect || seenValues || kind == "UPDATE" || kind == "DELETE";
                    if (boundary) { t.Insert(i, new T(K.Punct, ";")); i++; kind = null; seenSelect = seenValues = false; }
                    if (kind == null) kind = x.Text.ToUpperInvariant();
                    if (x.Is("SELECT")) seenSelect = true;
                }
                else if (d == 0 && kind == null && x.Is("WITH")) kind = "WITH";
                else if (d == 0 && x.Is("VALUES")) seenValues = true;
                prev = x;
            }
        }

        // UPDATE ... OUTPUT inserted.a, inserted.b WHERE ...  ->  UPDATE ... WHERE ... RETURNING a AS "a", b AS "b"
        private static void RewriteOutput(List<T> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("OUTPUT")) continue;
                int end = FindAtDepth0(t, i + 1, "WHERE", "VALUES", "SELECT", "FROM", "DEFAULT", "INTO");
                if (end < t.Count && t[end].Is("INTO")) continue;   // OUTPUT ... INTO @table: not supported
                var cols = new List<string>(); var cur = new List<T>();
                void Flush()
                {
                    var sig = cur.Where(c => c.Kind != K.Ws && c.Kind != K.Comment).ToList();
                    if (sig.Count >= 3 && (sig[0].Is("inserted") || sig[0].Is("deleted")) && sig[1].IsP(".")) sig.RemoveRange(0, 2);
                    var col = string.Concat(sig.Select(c => c.Text));
                    cols.Add(sig.Count == 1 && sig[0].Kind == K.Word ? col + " AS \"" + col + "\"" : col);
                    cur.Clear();
                }
                for (int k = i + 1; k < end; k++) { if (t[k].IsP(",")) Flush(); else cur.Add(t[k]); }
                Flush();
                t.RemoveRange(i, end - i);
                int stmtEnd = FindAtDepth0(t, i);
                while (stmtEnd > 0 && t[stmtEnd - 1].Kind == K.Ws) stmtEnd--;
                t.Insert(stmtEnd, new T(K.Word, "\nRETURNING " + string.Join(", ", cols)));
                t.Insert(i, new T(K.Ws, " "));
            }
        }

        // CROSS APPLY (q) AS a -> CROSS JOIN LATERAL (q) AS a;  OUTER APPLY (q) AS a -> LEFT JOIN LATERAL (q) AS a ON true
        private static void RewriteApply(List<T> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("CROSS") && !t[i].Is("OUTER")) continue;
                int a = Next(t, i);
                if (a >= t.Count || !t[a].Is("APPLY")) continue;
                bool outer = t[i].Is("OUTER");
                t[i].Text = outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL";
                t.RemoveRange(i + 1, a - i);
                if (!outer) continue;
                int open = Next(t, i);
                if (open >= t.Count || !t[open].IsP("(")) continue;
                int k = Next(t, MatchParen(t, open));
                if (k < t.Count && t[k].Is("AS")) k = Next(t, k);
                if (k < t.Count) t.Insert(k + 1, new T(K.Word, " ON true"));
            }
        }

        // UPDATE TOP (n) T SET ... WHERE c   -> UPDATE T SET ... WHERE ctid IN (SELECT ctid FROM T WHERE c LIMIT n)
        // DELETE TOP (n) FROM T WHERE c      -> DELETE FROM T WHERE ctid IN (SELECT ctid FROM T WHERE c LIMIT n)
        // DELETE TOP (n) A FROM T A JOIN ... -> DELETE FROM T WHERE ctid IN (SELECT A.ctid FROM T A JOIN ... LIMIT n)
        private static void RewriteDmlTop(List<T> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                bool update = t[i].Is("UPDATE");
                if (!update && !t[i].Is("DELETE")) continue;
                int top = Next(t, i);
                if (top >= t.Count || !t[top].Is("TOP")) continue;
                int a = Next(t, top), end;
                string n;
                if (t[a].IsP("(")) { end = MatchParen(t, a); n = Text(t, a + 1, end); } else { end = a; n = t[a].Text; }
                int stmtEnd = FindAtDepth0(t, end + 1);
                int body = SkipWs(t, end + 1);
                string repl;
                if (update)
                {
                    int set = FindAtDepth0(t, body, "SET"), where = FindAtDepth0(t, set + 1, "WHERE");
                    string table = Text(t, body, set);
                    string cond = where < stmtEnd ? " WHERE " + Text(t, where + 1, stmtEnd) : "";
                    repl = $"UPDATE {table} {Text(t, set, where)} WHERE ctid IN (SELECT ctid FROM {table}{cond} LIMIT {n})";
                }
                else if (t[body].Is("FROM") || FindAtDepth0(t, body, "FROM") >= stmtEnd)
                {
                    if (t[body].Is("FROM")) body = SkipWs(t, body + 1);
                    string table = Text(t, body, FindAtDepth0(t, body, "WHERE"));
                    repl = $"DELETE FROM {table} WHERE ctid IN (SELECT ctid FROM {Text(t, body, stmtEnd)} LIMIT {n})";
                }
                else
                {
                    int from = FindAtDepth0(t, body, "FROM");
                    string target = Text(t, body, from), table = target;
                    for (int k = SkipWs(t, from + 1), d = 0; k < stmtEnd; k++)
                    {
                        if (t[k].IsP("(")) d++; else if (t[k].IsP(")")) d--;
                        if (d != 0 || (t[k].Kind != K.Word && t[k].Kind != K.Ident) || Bare(t[k].Text) != Bare(target)) continue;
                        int p = k - 1; while (p > 0 && t[p].Kind == K.Ws) p--;
                        if (t[p].Is("AS")) { p--; while (p > 0 && t[p].Kind == K.Ws) p--; }
                        if (p > from && (t[p].Kind == K.Word || t[p].Kind == K.Ident) && !IsAny(t[p], "FROM", "JOIN", "ON", "AND", "OR", "WHERE")) { table = t[p].Text; if (p >= 2 && t[p - 1].IsP(".")) table = t[p - 2].Text + "." + table; }
                        break;
                    }
                    repl = $"DELETE FROM {table} WHERE ctid IN (SELECT {target}.ctid FROM {Text(t, from + 1, stmtEnd)} LIMIT {n})";
                }
                t.RemoveRange(i, stmtEnd - i);
                t.Insert(i, new T(K.Word, repl));
            }
        }

        // UPDATE ...; IF @@ROWCOUNT = 0 BEGIN INSERT INTO T (cols) VALUES (vals) END
        //   -> WITH tsql_rowcount AS (UPDATE ... RETURNING 1) INSERT INTO T (cols) SELECT vals WHERE NOT EXISTS (SELECT 1 FROM tsql_rowcount)
        private static readonly Regex RowCountUpsert = new Regex(
            @"^\s*(?<upd>UPDATE\b.*?)\s*;?\s*IF\s+@@ROWCOUNT\s*=\s*0\s*;?\s*(?:BEGIN\s*;?\s*)?(?<head>INSERT\s+INTO\s+[^;]*?\))\s*VALUES\s*\((?<vals>[^;]*)\)\s*;?\s*(?:END\s*;?\s*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private static string RewriteRowCountUpsert(string sql)
        {
            var m = RowCountUpsert.Match(sql);
            return !m.Success ? sql : $"WITH tsql_rowcount AS ({m.Groups["upd"].Value} RETURNING 1)\n{m.Groups["head"].Value} SELECT {m.Groups["vals"].Value} WHERE NOT EXISTS (SELECT 1 FROM tsql_rowcount)";
        }

        // DECLARE @r int; EXEC @r = sp_getapplock @Resource = x, @LockMode = 'Exclusive', @LockOwner = 'Transaction', @LockTimeout = 0; SELECT @r;
        //   -> SELECT CASE WHEN pg_try_advisory_xact_lock(hashtext(x)) THEN 0 ELSE -1 END   (an advisory lock on the resource's hash)
        private static readonly Regex AppLock = new Regex(@"\bEXEC\s+(?:@\w+\s*=\s*)?sp_getapplock\s+(?<args>[^;]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex NamedArg = new Regex(@"@(?<n>\w+)\s*=\s*(?<v>N?'[^']*'|@\w+|-?\d+)", RegexOptions.Compiled);

        private static string RewriteAppLock(string tsql)
        {
            var m = AppLock.Match(tsql);
            if (!m.Success) return null;
            var args = NamedArg.Matches(m.Groups["args"].Value).Cast<Match>()
                .ToDictionary(a => a.Groups["n"].Value.ToLowerInvariant(), a => a.Groups["v"].Value.TrimStart('N', 'n'), StringComparer.Ordinal);
            string Arg(string name, string dflt) => args.TryGetValue(name, out var v) ? v : dflt;
            string key = $"hashtext(CAST({Arg("resource", "''")} AS text))";
            string xact = Arg("lockowner", "'Transaction'").Trim('\'').Equals("Session", StringComparison.OrdinalIgnoreCase) ? "" : "_xact";
            string shared = Arg("lockmode", "'Exclusive'").Trim('\'').StartsWith("Shared", StringComparison.OrdinalIgnoreCase) ? "_shared" : "";
            // Any LockTimeout other than 0 blocks with no time limit and always yields 0, whereas
            // SQL Server honours a positive timeout, returns -1 when it expires, and returns 1
            // when the lock was granted only after waiting.
            return Arg("locktimeout", "-1") == "0"
                ? $"SELECT CASE WHEN pg_try_advisory{xact}_lock{shared}({key}) THEN 0 ELSE -1 END"
                : $"SELECT 0 FROM (SELECT pg_advisory{xact}_lock{shared}({key})) AS tsql_applock";
        }
    }
}
