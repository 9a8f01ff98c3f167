// Stand-in for Microsoft SQL Server, the program's database server, which can't be had here:
// a TDS server on port 1433 for the SqlClient that Mono ships. Logins, databases, storage
// and the SQL engine are the local PostgreSQL's: a login opens a PostgreSQL connection with the
// same user and password, a SQL Server database is the PostgreSQL database of the same name
// (master when the login names none), and each batch runs there once TSql.cs has rewritten it.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServer;

static class Program
{
    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        // Every address of this machine: the program reaches the local server by its machine name
        // too, which Mono resolves to the network address, not to 127.0.0.1.
        var listener = new TcpListener(IPAddress.Any, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on port " + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>An error that reaches the client as a SQL Server ERROR token.</summary>
class SqlError(int number, string message) : Exception(message)
{
    public int Number = number;
}

/// <summary>One client connection: TDS messages in, PostgreSQL work, TDS tokens out.</summary>
partial class Session(TcpClient client)
{
    const int PacketSize = 4096;
    const string ProgName = "SQL Server";
    // Cyrillic_General_CI_AS (LCID 0x419), the collation given to every nvarchar column.
    static readonly byte[] Collation = [0x19, 0x04, 0xD0, 0x00, 0x00];
    static readonly byte[] Version = [10, 50, 0x06, 0x40];

    readonly Stream stream = client.GetStream();
    readonly MemoryStream output = new();
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    string user, password, database;
    long transactionId;

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] data = Read(out byte type);
                try
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(data)) { Flush(); return; } break;
                        case 0x01: int h = R32(data, 0); Execute(Encoding.Unicode.GetString(data, h, data.Length - h), null, 0xFD); break;
                        case 0x03: Rpc(data); break;
                        case 0x0E: TransactionRequest(data); break;
                        // An attention only gets its acknowledgement, and nothing is cancelled
                        // because each batch has run to its end before the next message is read,
                        // whereas SQL Server stops the running request.
                        case 0x06: Done(0xFD, 0x20, 0, 0); break;
                    }
                }
                catch (Exception e) when (e is not IOException)
                {
                    Error(e is SqlError s ? s.Number : 50000, 16, e.Message);
                    Done(0xFD, 2, 0, 0);
                }
                Flush();
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    /// <summary>Reads one message (all its packets); returns its body.</summary>
    byte[] Read(out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            stream.ReadExactly(header);
            if (message.Length == 0) type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    /// <summary>Sends the tokens written so far as one reply of PacketSize packets.</summary>
    void Flush()
    {
        byte[] all = output.ToArray();
        output.SetLength(0);
        byte id = 1;
        for (int at = 0; at < all.Length;)
        {
            int n = Math.Min(PacketSize - 8, all.Length - at);
            var packet = new byte[n + 8];
            packet[0] = 4;
            packet[1] = (byte)(at + n == all.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = id++;
            Array.Copy(all, at, packet, 8, n);
            stream.Write(packet);
            at += n;
        }
    }

    static int R16(byte[] d, int at) => d[at] | d[at + 1] << 8;
    static int R32(byte[] d, int at) => R16(d, at) | R16(d, at + 2) << 16;
    void B(int v) => output.WriteByte((byte)v);
    void U16(int v) { B(v); B(v >> 8); }
    void I32(long v) { U16((int)v); U16((int)(v >> 16)); }
    void I64(long v) { I32(v); I32(v >> 32); }
    void Bytes(byte[] b) => output.Write(b);
    void BStr(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    void Env(int type, string now, string old) { B(0xE3); U16(3 + 2 * (now.Length + old.Length)); B(type); BStr(now); BStr(old); }
    void EnvBin(int type, byte[] now, byte[] old) { B(0xE3); U16(3 + now.Length + old.Length); B(type); B(now.Length); Bytes(now); B(old.Length); Bytes(old); }
    void Done(int token, int status, int command, long count) { B(token); U16(status); U16(command); I64(count); }

    void Error(int number, int severity, string message)
    {
        string server = Environment.MachineName;
        B(0xAA);
        U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
        I32(number); B(1); B(severity);
        U16(message.Length); Bytes(Encoding.Unicode.GetBytes(message));
        // State 1 and line number 1 are always sent, with no procedure name, whereas SQL Server
        // reports the line of the batch where the error arose.
        BStr(server); B(0); I32(1);
    }

    /// <summary>PRELOGIN reply: version 10.50.1600, encryption not supported, no MARS.</summary>
    void PreLogin() => Bytes([0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, .. Version, 0, 0, 2, 0, 0]);

    /// <summary>LOGIN7: PostgreSQL decides whether the user and password are good.</summary>
    bool Login(byte[] d)
    {
        string Field(int at) => Encoding.Unicode.GetString(d, R16(d, at), R16(d, at + 2) * 2);
        user = Field(40);
        var pw = new byte[R16(d, 46) * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int b = d[R16(d, 44) + i] ^ 0xA5;
            pw[i] = (byte)(b << 4 | b >> 4);
        }
        password = Encoding.Unicode.GetString(pw);
        database = Field(68);
        if (database == "") database = "master";
        try
        {
            pg = Open(database);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("login " + user + ": " + e.Message);
            if (e is PostgresException { SqlState: "3D000" })
                Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            Error(18456, 14, $"Login failed for user '{user}'.");
            Done(0xFD, 2, 0, 0);
            return false;
        }
        Env(1, database, "master");
        EnvBin(7, Collation, []);
        B(0xAD); U16(1 + 4 + 1 + 2 * ProgName.Length + 4); B(1); Bytes([0x73, 0x0B, 0x00, 0x03]); BStr(ProgName); Bytes(Version);
        // The packet size the login asks for is not read, and 4096 is always announced and used,
        // whereas SQL Server takes the client's requested size.
        Env(4, PacketSize.ToString(), PacketSize.ToString());
        Done(0xFD, 0, 0, 0);
        return true;
    }

    NpgsqlConnection Open(string db)
    {
        var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
        {
            Host = "localhost", Username = user, Password = password, Database = db, Pooling = false
        }.ConnectionString);
        c.Open();
        return c;
    }

    /// <summary>RPC: sp_executesql with nvarchar parameters, which go into the statement as literals.</summary>
    void Rpc(byte[] d)
    {
        int p = R32(d, 0), n = R16(d, p);
        string proc;
        if (n == 0xFFFF) { proc = R16(d, p + 2) == 10 ? "sp_executesql" : "#" + R16(d, p + 2); p += 4; }
        else { proc = Encoding.Unicode.GetString(d, p + 2, n * 2); p += 2 + n * 2; }
        p += 2;
        var values = new List<KeyValuePair<string, string>>();
        while (p < d.Length)
        {
            string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2 + 1;
            if (d[p] != 0xE7) throw new SqlError(8016, $"Parameter {name}: only nvarchar parameters are supported.");
            int max = R16(d, p + 1);
            p += 8;
            string value = null;
            if (max == 0xFFFF)
            {
                bool isNull = R32(d, p) == -1 && R32(d, p + 4) == -1;
                p += 8;
                if (!isNull)
                {
                    var s = new MemoryStream();
                    for (int c; (c = R32(d, p)) != 0; p += 4 + c) s.Write(d, p + 4, c);
                    p += 4;
                    value = Encoding.Unicode.GetString(s.ToArray());
                }
            }
            else
            {
                int len = R16(d, p);
                p += 2;
                if (len != 0xFFFF) { value = Encoding.Unicode.GetString(d, p, len); p += len; }
            }
            values.Add(new(name, value));
        }
        // Any other procedure, whether known by name or by number, fails with 2812 here, though
        // SQL Server runs its system and user procedures.
        if (proc != "sp_executesql") throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
        var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var v in values.Skip(2)) args[v.Key] = v.Value;
        Execute(values[0].Value, args, 0xFF);
    }

    /// <summary>Transaction manager request: begin, commit or rollback.</summary>
    void TransactionRequest(byte[] d)
    {
        // Only begin (5), commit (7) and rollback (8) are handled here, and the fields after the
        // request type, such as a begin's isolation level, are not read, whereas SQL Server
        // applies them.
        int request = R16(d, R32(d, 0));
        byte[] id = BitConverter.GetBytes(transactionId);
        if (request == 5)
        {
            tx = pg.BeginTransaction();
            EnvBin(8, BitConverter.GetBytes(++transactionId), []);
        }
        else if (request == 7 || request == 8)
        {
            if (tx == null) throw new SqlError(3902, "The transaction request has no corresponding BEGIN TRANSACTION.");
            if (request == 7) tx.Commit(); else tx.Rollback();
            tx = null;
            EnvBin(request == 7 ? 9 : 10, [], id);
        }
        else throw new SqlError(50000, $"Transaction request {request} is not supported.");
        Done(0xFD, 0, 0, 0);
    }

    /// <summary>Runs a batch (done token 0xFD) or the statement of an RPC (0xFF) and sends its results.</summary>
    void Execute(string sql, Dictionary<string, string> args, int done)
    {
        long count = -1;
        try
        {
            string text = ToPostgres(sql, args);
            if (text.Length > 0)
            {
                using var command = new NpgsqlCommand(text, pg, tx) { CommandTimeout = 0 };
                using var reader = command.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0) Result(reader, done == 0xFD ? 0xFD : 0xFF);
                } while (reader.NextResult());
                count = reader.RecordsAffected;
            }
        }
        catch (Exception e) when (e is PostgresException or SqlError)
        {
            Console.Error.WriteLine("error: " + e.Message + " in: " + sql);
            // Every error is sent with severity 16, and with number 50000 unless it is a SqlError,
            // whereas SQL Server sends each message's own number and severity.
            Error(e is SqlError s ? s.Number : 50000, 16, e is PostgresException pe ? pe.MessageText : e.Message);
            if (done == 0xFF) { B(0x79); I32(0); }
            Done(done == 0xFF ? 0xFE : 0xFD, 2, 0, 0);
            return;
        }
        if (done == 0xFF)
        {
            if (count >= 0) Done(0xFF, 0x11, 0xC3, count);
            B(0x79); I32(0);
            Done(0xFE, 0, 0, 0);
        }
        else Done(0xFD, count >= 0 ? 0x10 : 0, count >= 0 ? 0xC3 : 0, Math.Max(count, 0));
    }

    /// <summary>Sends one result set: int, bigint, bit, decimal, float, datetime, the rest as nvarchar(max).</summary>
    void Result(NpgsqlDataReader reader, int done)
    {
        int n = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[n];
            reader.GetValues(row);
            rows.Add(row);
        }
        var types = new Type[n];
        var scales = new int[n];
        var schema = reader.GetColumnSchema();
        B(0x81); U16(n);
        for (int i = 0; i < n; i++)
        {
            Type t = reader.GetFieldType(i);
            I32(0); U16(9);
            if (t == typeof(short) || t == typeof(int) || t == typeof(long)) { B(0x26); B(Size(t)); }
            else if (t == typeof(bool)) { B(0x68); B(1); }
            else if (t == typeof(double) || t == typeof(float)) { B(0x6D); B(t == typeof(float) ? 4 : 8); }
            else if (t == typeof(decimal))
            {
                scales[i] = schema[i].NumericScale ?? rows.Select(r => r[i] is decimal v ? v.Scale : 0).DefaultIfEmpty(0).Max();
                // Precision is always 38 here, whereas SQL Server sends the column's declared
                // precision.
                B(0x6A); B(17); B(38); B(scales[i]);
            }
            else if (t == typeof(DateTime)) { B(0x6F); B(8); }
            else { t = typeof(string); B(0xE7); U16(0xFFFF); Bytes(Collation); }
            types[i] = t;
            BStr(schema[i].ColumnName == "?column?" ? "" : schema[i].ColumnName);
        }
        foreach (object[] row in rows)
        {
            B(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i];
                Type t = types[i];
                if (v is DBNull) { if (t == typeof(string)) I64(-1); else B(0); }
                else if (t == typeof(string))
                {
                    byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    I64(b.Length);
                    if (b.Length > 0) { I32(b.Length); Bytes(b); }
                    I32(0);
                }
                else if (t == typeof(bool)) { B(1); B((bool)v ? 1 : 0); }
                else if (t == typeof(double)) { B(8); Bytes(BitConverter.GetBytes((double)v)); }
                else if (t == typeof(float)) { B(4); Bytes(BitConverter.GetBytes((float)v)); }
                else if (t == typeof(decimal))
                {
                    decimal m = Math.Round((decimal)v, scales[i]);
                    int[] bits = decimal.GetBits(m);
                    var unscaled = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0])
                        * BigInteger.Pow(10, scales[i] - m.Scale);
                    var b = new byte[16];
                    unscaled.TryWriteBytes(b, out _, isUnsigned: true);
                    B(17); B(m < 0 ? 0 : 1); Bytes(b);
                }
                else if (t == typeof(DateTime))
                {
                    var dt = (DateTime)v;
                    if (dt.Kind == DateTimeKind.Utc) dt = dt.ToLocalTime();
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    B(8); I32(days); I32(ticks);
                }
                else
                {
                    long x = Convert.ToInt64(v);
                    B(Size(t));
                    for (int k = 0; k < Size(t); k++) B((int)(x >> 8 * k));
                }
            }
        }
        Done(done, 0x11, 0xC1, rows.Count);
    }

    static int Size(Type t) => t == typeof(short) ? 2 : t == typeof(int) ? 4 : 8;
}
