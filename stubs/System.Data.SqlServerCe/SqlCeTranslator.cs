// Part of the SQL Server Compact replacement (see SqlCeConnection.cs). Maps the T-SQL of SQL
// Server Compact that the project and LINQ to SQL send to SQLite:
//   integer IDENTITY primary key   -> INTEGER PRIMARY KEY AUTOINCREMENT
//   ALTER TABLE .. ADD/DROP CONSTRAINT -> the table rebuilt from its CREATE text
//   CONVERT(type, x), @@IDENTITY   -> CAST(x AS type), last_insert_rowid()
//   TOP (n)                        -> LIMIT n at the end of the same SELECT
//   OUTER/CROSS APPLY (one-row SELECT) AS [tN] -> a scalar subquery wherever [tN].[col] is read
//   a + b where a or b is a string -> a || b
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    static class SqlCeTranslator
    {
        static readonly Regex Identity = new Regex(@"\binteger\s+IDENTITY\s+primary\s+key\b", RegexOptions.IgnoreCase);
        static readonly Regex Token = new Regex(@"\s+|'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|[@#$\w]+|.", RegexOptions.Singleline);

        public static string Translate(string sql, Func<string, bool> isStringParameter)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }
            sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            List<string> tokens = Token.Matches(sql).Cast<Match>().Select(m => m.Value).ToList();
            if (!tokens.Any(t => Is(t, "CONVERT") || Is(t, "@@IDENTITY") || Is(t, "TOP") || Is(t, "APPLY") || t == "+"))
            {
                return sql;
            }
            ReplaceConvert(tokens);
            ReplaceApply(tokens);
            ReplaceTop(tokens);
            ReplaceConcatenation(tokens, isStringParameter);
            return string.Concat(tokens);
        }

        static bool Is(string token, string keyword)
        {
            return string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);
        }

        static bool IsSpace(string token)
        {
            return token.Length > 0 && char.IsWhiteSpace(token[0]);
        }

        static int Next(List<string> tokens, int i)
        {
            i++;
            while (i < tokens.Count && IsSpace(tokens[i])) i++;
            return i;
        }

        static int Previous(List<string> tokens, int i)
        {
            i--;
            while (i >= 0 && IsSpace(tokens[i])) i--;
            return i;
        }

        /// <summary>Index of the parenthesis that closes the one at open.</summary>
        static int Closing(List<string> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                if (tokens[i] == "(") depth++;
                else if (tokens[i] == ")" && --depth == 0) return i;
            }
            throw new SqlCeException("Unbalanced parentheses in SQL.", SqlCeConnection.ENGINE_ERROR);
        }

        /// <summary>Index of the parenthesis that opens the one at close.</summary>
        static int Opening(List<string> tokens, int close)
        {
            int depth = 0;
            for (int i = close; i >= 0; i--)
            {
                if (tokens[i] == ")") depth++;
                else if (tokens[i] == "(" && --depth == 0) return i;
            }
            throw new SqlCeException("Unbalanced parentheses in SQL.", SqlCeConnection.ENGINE_ERROR);
        }

        /// <summary>First index at or after start on the same level that is token, or -1.</summary>
        static int FindOnLevel(List<string> tokens, int start, int end, string token)
        {
            for (int i = start; i < end; i++)
            {
                if (tokens[i] == "(") i = Closing(tokens, i);
                else if (Is(tokens[i], token)) return i;
            }
            return -1;
        }

        static void ReplaceConvert(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (Is(tokens[i], "@@IDENTITY"))
                {
                    tokens[i] = "last_insert_rowid()";
                }
                int open = Next(tokens, i);
                if (!Is(tokens[i], "CONVERT") || open >= tokens.Count || tokens[open] != "(")
                {
                    continue;
                }
                int close = Closing(tokens, open);
                int comma = FindOnLevel(tokens, open + 1, close, ",");
                string type = string.Concat(tokens.GetRange(open + 1, comma - open - 1)).Trim();
                List<string> value = tokens.GetRange(comma + 1, close - comma - 1);
                string target = SqliteType(type);
                var replacement = new List<string>();
                if (target == null)
                {
                    replacement.Add("(");
                    replacement.AddRange(value);
                    replacement.Add(")");
                }
                else
                {
                    replacement.Add("CAST(");
                    replacement.AddRange(value);
                    replacement.Add(" AS " + target + ")");
                }
                tokens.RemoveRange(i, close - i + 1);
                tokens.InsertRange(i, replacement);
            }
        }

        /// <summary>The SQLite type of a CE type; null where the value stays as it is (dates are text).</summary>
        static string SqliteType(string ceType)
        {
            string name = ceType.Split('(')[0].Trim().ToUpperInvariant();
            switch (name)
            {
                case "INT":
                case "INTEGER":
                case "BIGINT":
                case "SMALLINT":
                case "TINYINT":
                case "BIT":
                    return "INTEGER";
                // DECIMAL, NUMERIC and MONEY become REAL, a binary floating-point type, where SQL
                // Server Compact keeps exact decimal values.
                case "FLOAT":
                case "REAL":
                case "DECIMAL":
                case "NUMERIC":
                case "MONEY":
                    return "REAL";
                // CONVERT(datetime, x) leaves x as it is, so a string stays a string, where SQL
                // Server Compact returns a datetime.
                case "DATETIME":
                    return null;
                default:
                    return "TEXT";
            }
        }

        static void ReplaceTop(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                int open = Next(tokens, i);
                if (!Is(tokens[i], "TOP") || open >= tokens.Count || tokens[open] != "(")
                {
                    continue;
                }
                int close = Closing(tokens, open);
                string count = string.Concat(tokens.GetRange(open + 1, close - open - 1));
                int end = close + 1;
                while (end < tokens.Count && tokens[end] != ")")
                {
                    if (tokens[end] == "(") end = Closing(tokens, end);
                    end++;
                }
                tokens.Insert(end, " LIMIT " + count + " ");
                tokens.RemoveRange(i, close - i + 1);
            }
        }

        /// <summary>
        /// SQLite has no APPLY. A one-row APPLY (aggregates only, or TOP (1)) becomes a scalar
        /// subquery wherever its columns are read; any other APPLY becomes a join of its FROM
        /// part on its WHERE condition, its columns read from the joined tables.
        /// </summary>
        static void ReplaceApply(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                int apply = Next(tokens, i);
                if (!(Is(tokens[i], "OUTER") || Is(tokens[i], "CROSS")) || apply >= tokens.Count || !Is(tokens[apply], "APPLY"))
                {
                    continue;
                }
                bool outer = Is(tokens[i], "OUTER");
                int open = Next(tokens, apply);
                int close = Closing(tokens, open);
                int alias = Next(tokens, Next(tokens, close));
                List<string> select = tokens.GetRange(open + 1, close - open - 1);
                string name = tokens[alias];
                tokens.RemoveRange(i, alias - i + 1);
                List<List<string>> items = SelectItems(select);
                if (Is(select[Next(select, Next(select, -1))], "TOP") || items.All(IsAggregate))
                {
                    ReplaceColumnReferences(tokens, name, column => Parenthesized(SelectOnly(select, items, column)));
                }
                else
                {
                    int from = FindOnLevel(select, 0, select.Count, "FROM");
                    int where = FindOnLevel(select, from, select.Count, "WHERE");
                    int order = FindOnLevel(select, from, select.Count, "ORDER");
                    int end = order < 0 ? select.Count : order;
                    List<string> condition = where < 0 ? new List<string> { "1 = 1" } : select.GetRange(where + 1, end - where - 1);
                    var join = new List<string> { outer ? " LEFT OUTER JOIN (" : " INNER JOIN (" };
                    join.AddRange(select.GetRange(from + 1, (where < 0 ? end : where) - from - 1));
                    join.Add(") ON ");
                    join.AddRange(condition);
                    join.Add(" ");
                    tokens.InsertRange(i, join);
                    ReplaceColumnReferences(tokens, name, column =>
                    {
                        List<string> item = Expression(items.First(it => ItemName(it) == column));
                        if (item.Count == 3 && item[1] == ".")
                        {
                            return Parenthesized(item);
                        }
                        var guarded = new List<string> { "(CASE WHEN (" };
                        guarded.AddRange(condition);
                        guarded.Add(") THEN (");
                        guarded.AddRange(item);
                        guarded.Add(") END)");
                        return guarded;
                    });
                }
                i = -1;
            }
        }

        static List<string> Parenthesized(List<string> inner)
        {
            var result = new List<string> { "(" };
            result.AddRange(inner);
            result.Add(")");
            return result;
        }

        /// <summary>Replaces each [alias].[column] with what replacement gives for the column.</summary>
        static void ReplaceColumnReferences(List<string> tokens, string alias, Func<string, List<string>> replacementOf)
        {
            for (int i = 0; i + 2 < tokens.Count; i++)
            {
                if (tokens[i] != alias || tokens[i + 1] != ".")
                {
                    continue;
                }
                string column = tokens[i + 2];
                var replacement = replacementOf(column);
                int after = Next(tokens, i + 2);
                if ((after >= tokens.Count || tokens[after] == "," || Is(tokens[after], "FROM")) && IsInSelectList(tokens, i))
                {
                    replacement.Add(" AS " + column);
                }
                tokens.RemoveRange(i, 3);
                tokens.InsertRange(i, replacement);
                i += replacement.Count - 1;
            }
        }

        static bool IsInSelectList(List<string> tokens, int position)
        {
            for (int i = position - 1; i >= 0; i--)
            {
                if (tokens[i] == ")") i = Opening(tokens, i);
                else if (tokens[i] == "(") return false;
                else if (Is(tokens[i], "SELECT")) return true;
                else if (Is(tokens[i], "FROM") || Is(tokens[i], "WHERE") || Is(tokens[i], "ON") || Is(tokens[i], "BY")) return false;
            }
            return false;
        }

        /// <summary>The items of the select list, each without its separating comma.</summary>
        static List<List<string>> SelectItems(List<string> select)
        {
            int first = Next(select, Next(select, -1));
            if (Is(select[first], "TOP"))
            {
                first = Next(select, Closing(select, Next(select, first)));
            }
            int from = FindOnLevel(select, first, select.Count, "FROM");
            var items = new List<List<string>>();
            int itemStart = first;
            for (int i = first; i <= from; i++)
            {
                if (i < from && select[i] == "(") i = Closing(select, i);
                else if (i == from || select[i] == ",")
                {
                    items.Add(select.GetRange(itemStart, i - itemStart).Where(t => !IsSpace(t)).ToList());
                    itemStart = i + 1;
                }
            }
            return items;
        }

        static bool IsAggregate(List<string> item)
        {
            return new[] { "COUNT", "SUM", "MIN", "MAX", "AVG" }.Any(f => Is(item[0], f));
        }

        static string ItemName(List<string> item)
        {
            return item[item.Count - 1];
        }

        /// <summary>The item without its AS alias.</summary>
        static List<string> Expression(List<string> item)
        {
            return item.Count > 2 && Is(item[item.Count - 2], "AS") ? item.GetRange(0, item.Count - 2) : item;
        }

        /// <summary>The applied SELECT with only the item named column left in its select list.</summary>
        static List<string> SelectOnly(List<string> select, List<List<string>> items, string column)
        {
            if (items.Count == 1)
            {
                return new List<string>(select);
            }
            int first = Next(select, Next(select, -1));
            if (Is(select[first], "TOP"))
            {
                first = Next(select, Closing(select, Next(select, first)));
            }
            int from = FindOnLevel(select, first, select.Count, "FROM");
            var result = select.GetRange(0, first);
            foreach (string token in items.First(it => ItemName(it) == column))
            {
                result.Add(token);
                result.Add(" ");
            }
            result.AddRange(select.GetRange(from, select.Count - from));
            return result;
        }

        static void ReplaceConcatenation(List<string> tokens, Func<string, bool> isStringParameter)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] != "+")
                {
                    continue;
                }
                int left = Previous(tokens, i);
                int right = Next(tokens, i);
                if ((left >= 0 && IsString(tokens, left, false, isStringParameter))
                    || (right < tokens.Count && IsString(tokens, right, true, isStringParameter)))
                {
                    tokens[i] = "||";
                }
            }
        }

        /// <summary>
        /// A + becomes || only next to a string literal, a parameter that isStringParameter
        /// accepts, or a parenthesized group holding || or an AS TEXT cast; two string columns
        /// joined by + keep the +, which SQLite evaluates as numeric addition, where SQL Server
        /// Compact concatenates them.
        /// </summary>
        static bool IsString(List<string> tokens, int i, bool forward, Func<string, bool> isStringParameter)
        {
            string token = tokens[i];
            if (token.StartsWith("'") || (token.StartsWith("@") && isStringParameter(token)))
            {
                return true;
            }
            if (token != (forward ? "(" : ")"))
            {
                return false;
            }
            int open = forward ? i : Opening(tokens, i);
            int close = forward ? Closing(tokens, i) : i;
            for (int j = open + 1; j < close; j++)
            {
                if (tokens[j] == "(") j = Closing(tokens, j);
                else if (tokens[j] == "||" || tokens[j].EndsWith(" AS TEXT)")) return true;
            }
            return false;
        }

        /// <summary>
        /// SQLite can't add or drop a constraint of a table: the table is rebuilt from its CREATE
        /// text with the constraint appended or left out, as SQLite's documentation describes.
        /// </summary>
        public static void AlterConstraint(SqliteConnection connection, string table, bool add, string name, string definition)
        {
            string create;
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE";
                command.Parameters.AddWithValue("@name", table);
                create = Convert.ToString(command.ExecuteScalar());
            }
            List<string> tokens = Token.Matches(create).Cast<Match>().Select(m => m.Value).ToList();
            int open = tokens.IndexOf("(");
            int close = Closing(tokens, open);
            var parts = new List<string>();
            int start = open + 1;
            for (int i = start; i <= close; i++)
            {
                if (i < close && tokens[i] == "(") i = Closing(tokens, i);
                else if (i == close || tokens[i] == ",")
                {
                    parts.Add(string.Concat(tokens.GetRange(start, i - start)).Trim());
                    start = i + 1;
                }
            }
            Regex named = new Regex(@"^constraint\s+" + Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase);
            bool exists = parts.Any(p => named.IsMatch(p));
            if (add == exists)
            {
                throw new SqlCeException(string.Format("Constraint {0} {1} on table {2}.", name, add ? "already exists" : "does not exist", table), SqlCeConnection.ENGINE_ERROR);
            }
            parts = parts.Where(p => !named.IsMatch(p)).ToList();
            if (add)
            {
                parts.Add("constraint " + name + " " + definition);
            }
            string temporary = "__rebuild_" + table;
            var sql = new StringBuilder();
            sql.AppendFormat("CREATE TABLE [{0}] (\n{1})", temporary, string.Join(",\n", parts));
            Execute(connection, "PRAGMA foreign_keys = OFF");
            try
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    Execute(connection, sql.ToString());
                    Execute(connection, string.Format("INSERT INTO [{0}] SELECT * FROM [{1}]", temporary, table));
                    Execute(connection, string.Format("DROP TABLE [{0}]", table));
                    Execute(connection, string.Format("ALTER TABLE [{0}] RENAME TO [{1}]", temporary, table));
                    using (SqliteCommand check = connection.CreateCommand())
                    {
                        check.CommandText = string.Format("PRAGMA foreign_key_check([{0}])", table);
                        using (SqliteDataReader violations = check.ExecuteReader())
                        {
                            if (violations.Read())
                            {
                                throw new SqlCeException(string.Format("Constraint {0} is violated by rows of table {1}.", name, table), SqlCeConnection.ENGINE_ERROR);
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            finally
            {
                Execute(connection, "PRAGMA foreign_keys = ON");
            }
        }

        static void Execute(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
