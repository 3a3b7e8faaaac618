// Stand-in for SQL Server: a small TDS 7.4 server that hands every statement and stored
// procedure call on to PostgreSQL (db/schema.sql) through Npgsql. It speaks only what the
// service's System.Data.SqlClient sends: PRELOGIN without encryption, LOGIN7, SQL batches,
// sp_executesql and stored procedure RPCs.
// Usage: SqlServer [listen port, 1433] [PostgreSQL host:port, else $PGHOST:$PGPORT, 127.0.0.1:5432]
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string pg = args.Length > 1 ? args[1]
    : (Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1") + ":" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
// Listens only on the loopback address, so only local clients can connect. SQL Server can listen
// on any address it is configured for.
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, handing on to PostgreSQL at {pg}");
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => new TdsSession(client, pg).Run()) { IsBackground = true }.Start();
}

class TdsSession
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string pg;
    NpgsqlConnection db;

    public TdsSession(TcpClient client, string pg)
    {
        this.client = client;
        this.stream = client.GetStream();
        this.pg = pg;
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte[] data))
            {
                switch (type)
                {
                    case 0x12: Send(PreLoginReply()); break;
                    case 0x10: if (!Login(data)) return; break;
                    case 0x01: Send(Batch(data)); break;
                    case 0x03: Send(Rpc(data)); break;
                    // An attention message gets only its acknowledging DONE. Requests here always
                    // run to completion before the next message is read, so nothing is cancelled,
                    // whereas SQL Server stops the running request.
                    case 0x06: Send(Done(0xFD, 0x0020, 0)); break;
                    // Any other message type, including transaction manager requests, closes the
                    // session without a reply, whereas SQL Server answers them.
                    default: return;
                }
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException) { }
        finally
        {
            db?.Dispose();
            client.Close();
        }
    }

    // ---- packets ----

    bool ReadMessage(out byte type, out byte[] data)
    {
        var message = new MemoryStream();
        type = 0;
        byte[] header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) { data = null; return false; }
            type = header[0];
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(body)) { data = null; return false; }
            message.Write(body);
            if ((header[1] & 0x01) != 0) break;
        }
        data = message.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(byte[] payload)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int size = Math.Min(PacketSize - 8, payload.Length - offset);
            bool last = offset + size >= payload.Length;
            byte[] packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = id++;
            Array.Copy(payload, offset, packet, 8, size);
            stream.Write(packet);
            offset += size;
        } while (offset < payload.Length);
    }

    // ---- PRELOGIN and LOGIN7 ----

    static byte[] PreLoginReply()
    {
        var w = new TdsWriter();
        // The PRELOGIN reply declares encryption not supported (0x02), so the client never
        // negotiates TLS, although SQL Server can offer or require it.
        byte[][] options = { new byte[] { 15, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Byte((byte)i);
            w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
            w.Byte((byte)(options[i].Length >> 8)); w.Byte((byte)options[i].Length);
            offset += options[i].Length;
        }
        w.Byte(0xFF);
        foreach (byte[] option in options) w.Bytes(option);
        return w.ToArray();
    }

    bool Login(byte[] d)
    {
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(d, at), length = BitConverter.ToUInt16(d, at + 2) * 2;
            byte[] text = new byte[length];
            Array.Copy(d, offset, text, 0, length);
            if (password)
                for (int i = 0; i < text.Length; i++)
                {
                    byte b = (byte)(text[i] ^ 0xA5);
                    text[i] = (byte)((b << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(text);
        }
        string user = Field(40), password = Field(44, true), database = Field(68);
        string[] hostPort = pg.Split(':');
        var w = new TdsWriter();
        try
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = hostPort[0], Port = int.Parse(hostPort[1]), Username = user, Password = password,
                Database = database == "" ? user : database
            };
            db = new NpgsqlConnection(builder.ConnectionString);
            db.Open();
        }
        catch (Exception e)
        {
            Error(w, 18456, "Login failed for user '" + user + "': " + e.Message);
            w.Bytes(Done(0xFD, 0x0002, 0));
            Send(w.ToArray());
            return false;
        }
        // The database change always reports master as the old value.
        EnvChange(w, 1, database, "master");
        w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0);
        // The packet size is fixed at 4096 and announced as such, whatever size the client asked
        // for.
        EnvChange(w, 4, PacketSize.ToString(), PacketSize.ToString());
        var ack = new TdsWriter();
        ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("Microsoft SQL Server"); ack.Bytes(new byte[] { 15, 0, 0, 0 });
        w.Byte(0xAD); w.UShort(ack.Length); w.Bytes(ack.ToArray());
        w.Bytes(Done(0xFD, 0x0000, 0));
        Send(w.ToArray());
        return true;
    }

    static void EnvChange(TdsWriter w, byte type, string newValue, string oldValue)
    {
        w.Byte(0xE3); w.UShort(3 + 2 * (newValue.Length + oldValue.Length));
        w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue);
    }

    // ---- requests ----

    static int SkipHeaders(byte[] d) => BitConverter.ToInt32(d, 0);

    byte[] Batch(byte[] d)
    {
        int at = SkipHeaders(d);
        string sql = Encoding.Unicode.GetString(d, at, d.Length - at);
        var w = new TdsWriter();
        try
        {
            // Only the rewrites in Rewrite are applied. Any other T-SQL reaches PostgreSQL
            // unchanged.
            using var cmd = new NpgsqlCommand(Rewrite(sql), db);
            Execute(cmd, w, 0xFD);
        }
        catch (Exception e)
        {
            // Every failure is sent as error 50000, class 16, state 1, carrying PostgreSQL's
            // message, instead of SQL Server's own error numbers.
            Error(w, 50000, e.Message);
            w.Bytes(Done(0xFD, 0x0002, 0));
        }
        return w.ToArray();
    }

    byte[] Rpc(byte[] d)
    {
        var r = new TdsReader(d, SkipHeaders(d));
        int nameLength = r.UShort();
        string name = nameLength == 0xFFFF ? "#" + r.UShort() : r.Chars(nameLength);
        r.UShort();
        var parameters = new List<RpcParam>();
        while (!r.End) parameters.Add(r.Param());
        var w = new TdsWriter();
        try
        {
            if (name == "#10" || name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                using var cmd = new NpgsqlCommand(Rewrite(parameters[0].Value), db);
                // The second sp_executesql argument, the parameter declarations, is skipped.
                // Values are bound as untyped text for PostgreSQL to infer, rather than with the
                // declared types.
                foreach (RpcParam p in parameters.Skip(2)) cmd.Parameters.Add(Unknown(p.Name, p.Value));
                Execute(cmd, w, 0xFF);
                w.Byte(0x79); w.Int(0);
                w.Bytes(Done(0xFE, 0x0000, 0));
            }
            else
                StoredProcedure(name, parameters, w);
        }
        catch (Exception e)
        {
            Error(w, 50000, e.Message);
            w.Bytes(Done(0xFE, 0x0002, 0));
        }
        return w.ToArray();
    }

    static NpgsqlParameter Unknown(string name, string value) =>
        new NpgsqlParameter(name.TrimStart('@'), NpgsqlDbType.Unknown) { Value = (object)value ?? DBNull.Value };

    // Each result set as COLMETADATA and ROWs with a counted DONE; without one, the rows affected.
    void Execute(NpgsqlCommand cmd, TdsWriter w, byte doneToken)
    {
        using NpgsqlDataReader reader = cmd.ExecuteReader();
        bool results = false;
        do
        {
            if (reader.FieldCount == 0) continue;
            results = true;
            var columns = Enumerable.Range(0, reader.FieldCount).Select(i => Column.Of(reader.GetName(i), reader.GetDataTypeName(i))).ToArray();
            w.Byte(0x81); w.UShort(columns.Length);
            foreach (Column c in columns) { w.Int(0); w.UShort(0x0001); c.TypeInfo(w, true); w.BVarChar(c.Name); }
            long rows = 0;
            while (reader.Read())
            {
                w.Byte(0xD1);
                for (int i = 0; i < columns.Length; i++) columns[i].Value(w, reader.GetValue(i), true);
                rows++;
            }
            w.Bytes(Done(doneToken, 0x0011, rows));
        } while (reader.NextResult());
        if (!results)
            w.Bytes(Done(doneToken, (ushort)(doneToken == 0xFF ? 0x0011 : 0x0010), Math.Max(reader.RecordsAffected, 0), 0x00C3));
        else if (doneToken == 0xFD)
            w.Bytes(Done(0xFD, 0x0000, 0));
    }

    // A stored procedure is the PostgreSQL function of that name: its result row fills the
    // output parameters by name and return_value the RETURN status.
    void StoredProcedure(string name, List<RpcParam> parameters, TdsWriter w)
    {
        var inputs = parameters.Where(p => !p.Output && !p.Default).ToList();
        string sql = "select * from " + name + "(" + string.Join(", ", inputs.Select(p => p.Name.TrimStart('@') + " => @" + p.Name.TrimStart('@'))) + ")";
        using var cmd = new NpgsqlCommand(sql, db);
        foreach (RpcParam p in inputs) cmd.Parameters.Add(Unknown(p.Name, p.Value));
        int status = 0;
        var outputs = new List<(int ordinal, RpcParam param, Column column, object value)>();
        // Only the first row of the function is read, and no result set reaches the client,
        // whereas a SQL Server procedure can return result sets alongside its output parameters.
        using (NpgsqlDataReader reader = cmd.ExecuteReader())
        {
            if (reader.Read())
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string column = reader.GetName(i);
                    if (column == "return_value")
                        status = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));
                    int ordinal = parameters.FindIndex(p => p.Output && p.Name.TrimStart('@').Equals(column, StringComparison.OrdinalIgnoreCase));
                    if (ordinal >= 0)
                        outputs.Add((ordinal, parameters[ordinal], Column.Of(column, reader.GetDataTypeName(i)), reader.GetValue(i)));
                }
        }
        w.Byte(0x79); w.Int(status);
        foreach (var o in outputs.OrderBy(o => o.ordinal))
        {
            w.Byte(0xAC); w.UShort(o.ordinal); w.BVarChar(o.param.Name); w.Byte(0x01); w.Int(0); w.UShort(0x0001);
            o.column.TypeInfo(w, false);
            o.column.Value(w, o.value, false);
        }
        w.Bytes(Done(0xFE, 0x0000, 0));
    }

    // The two T-SQL forms the service uses: top(n) / top n becomes limit n, IsNull( becomes coalesce(.
    static string Rewrite(string sql)
    {
        sql = Regex.Replace(sql, @"\bIsNull\s*\(", "coalesce(", RegexOptions.IgnoreCase);
        Match top = Regex.Match(sql, @"^\s*select\s+top\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
        if (top.Success)
            sql = "select " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " limit " + top.Groups[1].Value;
        return sql;
    }

    // ---- reply tokens ----

    // CurCmd SELECT (0xC1) for result sets: SqlClient leaves their count out of ExecuteNonQuery's result.
    static byte[] Done(byte token, ushort status, long count, ushort curCmd = 0xC1)
    {
        var w = new TdsWriter();
        w.Byte(token); w.UShort(status); w.UShort(curCmd); w.Long(count);
        return w.ToArray();
    }

    static void Error(TdsWriter w, int number, string message)
    {
        var e = new TdsWriter();
        e.Int(number); e.Byte(1); e.Byte(16); e.UsVarChar(message); e.BVarChar("SqlServer"); e.BVarChar(""); e.Int(1);
        w.Byte(0xAA); w.UShort(e.Length); w.Bytes(e.ToArray());
    }

    class Column
    {
        public string Name;
        public byte Type;

        public static Column Of(string name, string pgType)
        {
            // Real, double and numeric values are all sent as float, so SqlClient gets double
            // where SQL Server would give decimal. Dates and timestamps are all sent as datetime,
            // at its 1/300-second precision.
            byte type = pgType switch
            {
                "smallint" or "integer" or "bigint" => 0x26,
                "real" or "double precision" or "numeric" => 0x6D,
                "boolean" => 0x68,
                _ when pgType.StartsWith("timestamp") || pgType == "date" => 0x6F,
                _ => 0xE7
            };
            return new Column { Name = name, Type = type, Small = pgType == "smallint" };
        }

        bool Small;

        // Strings are nvarchar(max) in result sets (PLP values), nvarchar(4000) in output parameters.
        public void TypeInfo(TdsWriter w, bool plp)
        {
            w.Byte(Type);
            switch (Type)
            {
                case 0x26: w.Byte((byte)(Small ? 2 : 4)); break;
                case 0x6D: case 0x6F: w.Byte(8); break;
                case 0x68: w.Byte(1); break;
                // Every string column and parameter carries the same single fixed collation.
                default: w.UShort(plp ? 0xFFFF : 8000); w.Bytes(Collation); break;
            }
        }

        public void Value(TdsWriter w, object value, bool plp)
        {
            bool isNull = value == null || value is DBNull;
            switch (Type)
            {
                case 0x26:
                    if (isNull) w.Byte(0);
                    else if (Small) { w.Byte(2); w.Bytes(BitConverter.GetBytes(Convert.ToInt16(value))); }
                    else { w.Byte(4); w.Int(Convert.ToInt32(value)); }
                    break;
                case 0x6D:
                    if (isNull) w.Byte(0);
                    else { w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); }
                    break;
                case 0x68:
                    if (isNull) w.Byte(0);
                    else { w.Byte(1); w.Byte((byte)((bool)value ? 1 : 0)); }
                    break;
                case 0x6F:
                    if (isNull) { w.Byte(0); break; }
                    DateTime t = value is DateOnly day ? day.ToDateTime(TimeOnly.MinValue) : Convert.ToDateTime(value);
                    w.Byte(8); w.Int((t.Date - Epoch).Days);
                    w.Int((int)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                default:
                    byte[] text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    if (plp)
                    {
                        if (text == null) { w.Long(-1); break; }
                        w.Long(text.Length);
                        if (text.Length > 0) { w.Int(text.Length); w.Bytes(text); }
                        w.Int(0);
                    }
                    else if (text == null) w.UShort(0xFFFF);
                    else { w.UShort(text.Length); w.Bytes(text); }
                    break;
            }
        }
    }
}

record RpcParam(string Name, bool Output, bool Default, string Value);

class TdsReader
{
    readonly byte[] d;
    int at;

    public TdsReader(byte[] data, int offset) { d = data; at = offset; }

    public bool End => at >= d.Length;
    public byte Byte() => d[at++];
    public int UShort() { int v = BitConverter.ToUInt16(d, at); at += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(d, at); at += 4; return v; }
    public byte[] Bytes(int n) { byte[] b = new byte[n]; Array.Copy(d, at, b, 0, n); at += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

    // One RPC parameter, its value as the text that PostgreSQL converts as SQL Server would.
    public RpcParam Param()
    {
        string name = Chars(Byte());
        byte status = Byte();
        byte type = Byte();
        string value;
        switch (type)
        {
            case 0x26:
                { Byte(); int n = Byte(); value = n == 0 ? null : n switch { 1 => Byte().ToString(), 2 => BitConverter.ToInt16(Bytes(2)).ToString(), 4 => Int().ToString(), _ => BitConverter.ToInt64(Bytes(8)).ToString() }; break; }
            case 0x68:
                { Byte(); int n = Byte(); value = n == 0 ? null : Byte() != 0 ? "1" : "0"; break; }
            case 0x6D:
                {
                    Byte(); int n = Byte();
                    value = n == 0 ? null : n == 4 ? BitConverter.ToSingle(Bytes(4)).ToString("R", CultureInfo.InvariantCulture)
                        : BitConverter.ToDouble(Bytes(8)).ToString("R", CultureInfo.InvariantCulture);
                    break;
                }
            case 0x6A: case 0x6C:
                {
                    Byte(); Byte(); int scale = Byte(); int n = Byte();
                    if (n == 0) { value = null; break; }
                    bool positive = Byte() == 1;
                    string digits = new BigInteger(Bytes(n - 1), isUnsigned: true).ToString().PadLeft(scale + 1, '0');
                    value = scale == 0 ? digits : (digits[..^scale] + "." + digits[^scale..]).TrimEnd('0').TrimEnd('.');
                    if (!positive) value = "-" + value;
                    break;
                }
            case 0x6F:
                {
                    Byte(); int n = Byte();
                    DateTime t = new DateTime(1900, 1, 1);
                    if (n == 8) t = t.AddDays(Int()).AddTicks((long)Math.Round((uint)Int() * (double)TimeSpan.TicksPerSecond / 300));
                    else if (n == 4) t = t.AddDays(UShort()).AddMinutes(UShort());
                    value = n == 0 ? null : t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    break;
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5:
                {
                    int max = UShort();
                    if (type != 0xA5) Bytes(5);
                    byte[] raw = max == 0xFFFF ? Plp() : ShortBytes();
                    value = raw == null ? null
                        : type == 0xA5 ? "\\x" + Convert.ToHexString(raw)
                        : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
                    break;
                }
            default:
                throw new FormatException("TDS type 0x" + type.ToString("X2") + " of parameter " + name + " is not handled");
        }
        return new RpcParam(name, (status & 0x01) != 0, (status & 0x02) != 0, value);
    }

    byte[] ShortBytes()
    {
        int n = UShort();
        return n == 0xFFFF ? null : Bytes(n);
    }

    byte[] Plp()
    {
        long total = BitConverter.ToInt64(d, at); at += 8;
        if (total == -1) return null;
        var chunks = new MemoryStream();
        for (int n = Int(); n > 0; n = Int()) chunks.Write(Bytes(n));
        return chunks.ToArray();
    }
}

class TdsWriter
{
    readonly MemoryStream m = new MemoryStream();

    public int Length => (int)m.Length;
    public byte[] ToArray() => m.ToArray();
    public void Byte(byte b) => m.WriteByte(b);
    public void Bytes(byte[] b) => m.Write(b);
    public void UShort(int v) => m.Write(BitConverter.GetBytes((ushort)v));
    public void Int(int v) => m.Write(BitConverter.GetBytes(v));
    public void Long(long v) => m.Write(BitConverter.GetBytes(v));
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
}
