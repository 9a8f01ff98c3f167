// Part of the SQL Server stand-in: rewrites the T-SQL the program sends into PostgreSQL.
// Names keep the case they were created with and are matched without regard to case, as on
// SQL Server: a name already in the database is written in its stored case, a new one in the
// case it is given; a name that is a PostgreSQL keyword (Name, Value, Comment...) is lower case.
using System.Text;
using Npgsql;

namespace SqlServer;

partial class Session
{
    /// <summary>Kind: w word, q [bracketed] or "quoted" name, s 'string', n number, p punctuation.</summary>
    record struct Tok(char Kind, string Text);

    const string Tables = "(SELECT relname::text AS name, oid::int AS object_id FROM pg_class"
        + " WHERE relkind IN ('r', 'p') AND relnamespace = 'public'::regnamespace) AS tables";
    const string Databases = "(SELECT datname::text AS name, oid::int AS database_id FROM pg_database"
        + " WHERE NOT datistemplate AND datname <> 'postgres') AS databases";
    const string NamesSql = "SELECT relname::text FROM pg_class WHERE relnamespace = 'public'::regnamespace AND relkind IN ('r', 'p', 'v')"
        + " UNION SELECT attname::text FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid"
        + " WHERE c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'p', 'v') AND a.attnum > 0 AND NOT a.attisdropped"
        + " UNION SELECT conname::text FROM pg_constraint WHERE connamespace = 'public'::regnamespace";
    const string ConstraintTable = "SELECT conrelid::regclass::text FROM pg_constraint WHERE lower(conname) = lower($1::name)";
    const string TableName = "SELECT relname::text FROM pg_class WHERE relkind IN ('r', 'p')"
        + " AND relnamespace = 'public'::regnamespace AND lower(relname) = lower($1::name)";
    // bit columns are boolean; SQL Server compares them with 1 and 0 and stores 1 and 0 in them.
    const string BitFromInt = "UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype";

    static HashSet<string> keywords;
    Dictionary<string, string> names;

    /// <summary>The database's names (tables, columns, constraints), found without regard to case.</summary>
    Dictionary<string, string> Names
    {
        get
        {
            if (names == null)
            {
                names = new(StringComparer.OrdinalIgnoreCase);
                foreach (string n in Query(NamesSql)) names.TryAdd(n, n);
            }
            return names;
        }
    }

    List<string> Query(string sql, string arg = null)
    {
        using var command = new NpgsqlCommand(sql, pg, tx);
        if (arg != null) command.Parameters.Add(new NpgsqlParameter { Value = arg });
        using var reader = command.ExecuteReader();
        var list = new List<string>();
        while (reader.Read()) list.Add(reader.GetString(0));
        return list;
    }

    /// <summary>The PostgreSQL text of a batch ("" when nothing is left to run there).</summary>
    string ToPostgres(string sql, Dictionary<string, string> args)
    {
        names = null;
        keywords ??= Query("SELECT word FROM pg_get_keywords()").ToHashSet();
        List<Tok> t = Lex(sql);
        if (Word(t, 0) == "use" && t.Count > 1)
        {
            Use(t[1].Text);
            t.RemoveRange(0, P(t, 2) == ";" ? 3 : 2);
        }
        string w0 = Word(t, 0), w1 = Word(t, 1);
        if (w0 == "create" && w1 == "database")
        {
            // CREATE DATABASE X ON PRIMARY (...) LOG ON (...): the files are PostgreSQL's business.
            using (var command = new NpgsqlCommand("CREATE DATABASE " + Quote(t[2].Text), pg)) command.ExecuteNonQuery();
            using var created = Open(t[2].Text);
            using (var command = new NpgsqlCommand(BitFromInt, created)) command.ExecuteNonQuery();
            return "";
        }
        if ((w0 == "exec" || w0 == "execute") && w1 == "sp_rename")
        {
            var s = t.Where(k => k.Kind == 's').Select(k => k.Text[1..^1].Replace("''", "'")).ToList();
            return Rename(s[0], s[1]);
        }
        if (w0 == "alter" && w1 == "table" && Word(t, 3) == "add" && Word(t, 4) == "constraint" && Word(t, 6) == "default")
        {
            // ADD CONSTRAINT DF__T__C DEFAULT x FOR C -> ALTER COLUMN C SET DEFAULT x
            int f = t.FindLastIndex(k => k.Kind == 'w' && k.Text.Equals("for", StringComparison.OrdinalIgnoreCase));
            t = [.. t.GetRange(0, 3), new('w', "ALTER COLUMN"), .. t.GetRange(f + 1, t.Count - f - 1), new('w', "SET DEFAULT"), .. t.GetRange(7, f - 7)];
        }
        if (w0 == "alter" && w1 == "table" && Word(t, 3) == "drop" && Word(t, 4) == "constraint" && t.Count > 5)
        {
            // A DF__T__C that is no foreign key is the default of column C.
            string prefix = "DF__" + t[2].Text + "__", name = t[5].Text;
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && Query(ConstraintTable, name).Count == 0)
                t = [t[0], t[1], t[2], new('w', "ALTER COLUMN"), new('q', name[prefix.Length..]), new('w', "DROP DEFAULT")];
        }
        if (w0 == "delete" && w1 != "from") t.Insert(1, new('w', "FROM"));

        // A word that qualifies a name (dO.ID) is a name, also where it is defined (AS dO), even when
        // PostgreSQL reserves it.
        var qualifiers = t.Where((k, i) => k.Kind == 'w' && P(t, i + 1) == ".").Select(k => k.Text.ToLowerInvariant()).ToHashSet();
        var o = new StringBuilder();
        var closing = new Dictionary<int, string>();
        for (int i = 0; i < t.Count; i++)
        {
            // GETDATE() becomes LOCALTIMESTAMP below. In PostgreSQL that keeps the time the
            // transaction started, unlike SQL Server's GETDATE, which reads the clock at each
            // call.
            string w = Word(t, i), s = t[i].Text;
            if (t[i].Kind == 'q') s = Name(s);
            else if (closing.TryGetValue(i, out string c)) s = c;
            else if (w == null || w.Contains(' ')) { }
            else if (w == "@@identity") s = "CAST(lastval() AS numeric(38, 0))";
            else if (w[0] == '@')
            {
                if (args != null && args.TryGetValue(w, out string v)) s = v == null ? "NULL" : "'" + v.Replace("'", "''") + "'";
            }
            else if (w == "getdate" && P(t, i + 1) == "(" && P(t, i + 2) == ")") { s = "LOCALTIMESTAMP"; i += 2; }
            else if (w == "identity")
            {
                s = "GENERATED BY DEFAULT AS IDENTITY";
                if (P(t, i + 1) == "(" && P(t, i + 3) == "," && P(t, i + 5) == ")")
                {
                    s += $" (START WITH {t[i + 2].Text} INCREMENT BY {t[i + 4].Text})";
                    i += 5;
                }
            }
            else if (w == "datetime") s = "timestamp";
            else if (w == "bit") s = "boolean";
            else if (w == "ntext") s = "text";
            else if ((w == "nvarchar" || w == "varchar") && P(t, i + 1) == "(" && Word(t, i + 2) == "max") { s = "text"; i += 3; }
            else if (w == "nvarchar") s = "varchar";
            else if (w == "foreign" && Word(t, i + 1) == "key" && Word(t, i + 2) == "references") { s = ""; i++; }
            else if (P(t, i + 1) == "." && Word(t, i + 2) == "sys") { s = ""; i++; }
            else if (w == "sys" && P(t, i + 1) == "." && Word(t, i + 2) == "tables") { s = Tables; i += 2; }
            else if (w == "sys" && P(t, i + 1) == "." && Word(t, i + 2) == "databases") { s = Databases; i += 2; }
            else if (w == "has_dbaccess" && P(t, i + 1) == "(")
            {
                s = "(CASE WHEN has_database_privilege";
                for (int depth = 0, j = i + 1; j < t.Count; j++)
                {
                    depth += P(t, j) == "(" ? 1 : P(t, j) == ")" ? -1 : 0;
                    if (depth == 0) { closing[j] = ", 'CONNECT') THEN 1 ELSE 0 END)"; break; }
                }
            }
            else if (keywords.Contains(w) && !qualifiers.Contains(w)) { }
            else if (P(t, i + 1) == "(" && Word(t, i - 1) is not ("table" or "into" or "references") && !Names.ContainsKey(s)) { }
            else s = Name(s);
            if (s.Length > 0 && o.Length > 0 && s != "." && o[^1] != '.') o.Append(' ');
            o.Append(s);
        }
        return o.ToString();
    }

    /// <summary>EXEC sp_rename of a table, of 'T.[column]' or of a constraint.</summary>
    string Rename(string old, string now)
    {
        int dot = old.IndexOf('.');
        if (dot > 0)
            return $"ALTER TABLE {Name(old[..dot].Trim('[', ']'))} RENAME COLUMN {Name(old[(dot + 1)..].Trim('[', ']'))} TO {Name(now)}";
        List<string> table = Query(ConstraintTable, old);
        if (table.Count > 0) return $"ALTER TABLE {table[0]} RENAME CONSTRAINT {Name(old)} TO {Name(now)}";
        // A DF__ name that is neither a constraint nor a table is not renamed at all here (the
        // batch is empty), unlike SQL Server, where sp_rename renames the default constraint
        // itself.
        if (Query(TableName, old).Count > 0) return $"ALTER TABLE {Name(old)} RENAME TO {Name(now)}";
        // A DF__ name that is no foreign key is a default, which goes with its column.
        if (old.StartsWith("DF__", StringComparison.OrdinalIgnoreCase)) return "";
        throw new SqlError(15248, $"Either the parameter @objname is ambiguous or the claimed @objtype (null) is wrong: '{old}'.");
    }

    void Use(string name)
    {
        NpgsqlConnection c;
        try
        {
            c = Open(name);
        }
        catch (PostgresException e) when (e.SqlState == "3D000")
        {
            throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        }
        pg.Dispose();
        pg = c;
        Env(1, name, database);
        database = name;
    }

    string Name(string name)
    {
        if (Names.TryGetValue(name, out string stored)) return Quote(stored);
        return Quote(keywords.Contains(name.ToLowerInvariant()) ? name.ToLowerInvariant() : name);
    }

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    static string Word(List<Tok> t, int i) => i >= 0 && i < t.Count && t[i].Kind == 'w' ? t[i].Text.ToLowerInvariant() : null;

    static string P(List<Tok> t, int i) => i < t.Count && t[i].Kind == 'p' ? t[i].Text : null;

    static List<Tok> Lex(string s)
    {
        var t = new List<Tok>();
        for (int i = 0; i < s.Length;)
        {
            char c = s[i];
            int j = i + 1;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && j < s.Length && s[j] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && j < s.Length && s[j] == '*') { int e = s.IndexOf("*/", j); i = e < 0 ? s.Length : e + 2; continue; }
            if ((c == 'N' || c == 'n') && j < s.Length && s[j] == '\'') { i++; continue; }
            if (c == '\'')
            {
                while (j < s.Length && (s[j] != '\'' || j + 1 < s.Length && s[j + 1] == '\'')) j += s[j] == '\'' ? 2 : 1;
                t.Add(new('s', s[i..Math.Min(j + 1, s.Length)]));
            }
            else if (c == '[' || c == '"')
            {
                j = s.IndexOf(c == '[' ? ']' : '"', j);
                if (j < 0) j = s.Length;
                t.Add(new('q', s[(i + 1)..j]));
            }
            else if (char.IsLetter(c) || c is '_' or '@' or '#')
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '@' or '#' or '$')) j++;
                t.Add(new('w', s[i..j]));
                j--;
            }
            else if (char.IsDigit(c))
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '.')) j++;
                t.Add(new('n', s[i..j]));
                j--;
            }
            else if (j < s.Length && s.Substring(i, 2) is "<>" or "!=" or "<=" or ">=")
                t.Add(new('p', s.Substring(i, 2)));
            else
            {
                t.Add(new('p', c.ToString()));
                j = i;
            }
            i = j + 1;
        }
        return t;
    }
}
