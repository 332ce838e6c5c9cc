// Stand-in for SQL Server, for development and tests only: a small TDS server on 127.0.0.1:1433
// that takes what Mono's SqlClient sends and runs the SQL on one in-memory SQLite database.
// It runs the .sql files named on its command line at start.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
var db = new SqliteConnection("Data Source=:memory:;Foreign Keys=True");
db.Open();
foreach (var file in args)
    foreach (var batch in Regex.Split(File.ReadAllText(file), @"^GO\s*$", RegexOptions.Multiline))
        if (!Regex.IsMatch(batch, @"^\s*(CREATE DATABASE|USE\b|$)"))
            Command(batch, new()).ExecuteNonQuery();
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client.GetStream())) { IsBackground = true }.Start();
}

void Serve(NetworkStream s)
{
    using var _ = s;
    while (true)
    {
        // A message: packets up to the one with the status bit 0x01
        var msg = new MemoryStream();
        int type = 0, status = 0;
        while ((status & 1) == 0)
        {
            var head = new byte[8];
            if (s.ReadAtLeast(head, 8, false) < 8) return;
            type = head[0]; status = head[1];
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            s.ReadExactly(body);
            msg.Write(body);
        }
        var r = new BinaryReader(new MemoryStream(msg.ToArray()), Encoding.Unicode);
        var o = new MemoryStream();
        var w = new BinaryWriter(o, Encoding.Unicode);
        // Every client shares this one SQLite connection and is served one message at a time, so a
        // transaction begun on one connection also takes in other connections' statements, unlike
        // SQL Server, where each session has its own transaction.
        lock (db)
        {
            if (type == 0x12) PreLogin(w);
            else if (type == 0x10)
            {
                // Any login is answered with success without reading the user name or password,
                // whereas SQL Server checks them and can refuse the login.
                Token(w, 0xE3, [7, 5, .. collation, 0]);
                var name = Encoding.Unicode.GetBytes("SQL Server");
                Token(w, 0xAD, [1, 0x74, 0, 0, 4, (byte)(name.Length / 2), .. name, 0x0A, 0x32, 0x06, 0x40]);
                Done(w, 0xFD, 0, 0);
            }
            else
            {
                r.ReadBytes(r.ReadInt32() - 4);
                if (type == 0x01) Execute(w, new string(r.ReadChars((int)(r.BaseStream.Length - r.BaseStream.Position) / 2)), new(), 0xFD);
                else if (type == 0x03) Rpc(r, w);
                else if (type == 0x0E)
                {
                    var request = r.ReadUInt16();
                    // Only begin and commit requests are told apart; any other transaction
                    // request, a savepoint included, becomes ROLLBACK here, while SQL Server
                    // handles each kind separately.
                    Command(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", new()).ExecuteNonQuery();
                    Done(w, 0xFD, 0, 0);
                }
            }
        }
        // Reply packets of 4096 bytes at the most
        var reply = o.ToArray();
        for (int at = 0, id = 1; at < reply.Length; at += 4088, id++)
        {
            int n = Math.Min(4088, reply.Length - at);
            s.Write([4, (byte)(at + n == reply.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0]);
            s.Write(reply, at, n);
        }
    }
}

void PreLogin(BinaryWriter w)
{
    // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
    byte[][] options = { new byte[] { 10, 50, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
    int offset = options.Length * 5 + 1;
    for (int i = 0; i < options.Length; offset += options[i].Length, i++)
        w.Write([(byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
    w.Write((byte)0xFF);
    foreach (var option in options) w.Write(option);
}

void Rpc(BinaryReader r, BinaryWriter w)
{
    // sp_executesql: the statement, the declarations, then the values
    r.ReadBytes(6);
    string sql = null;
    var values = new Dictionary<string, object>();
    for (int i = 0; r.BaseStream.Position < r.BaseStream.Length; i++)
    {
        var name = new string(r.ReadChars(r.ReadByte()));
        r.ReadByte();
        object value;
        switch (r.ReadByte())
        {
            case 0x26:
                r.ReadByte();
                int size = r.ReadByte();
                value = size == 0 ? null : size == 8 ? r.ReadInt64() : r.ReadInt32();
                break;
            case 0xE7:
                var max = r.ReadUInt16();
                r.ReadBytes(5);
                value = max == 0xFFFF ? Plp(r) : (r.ReadUInt16() is var length && length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length)));
                break;
            case 0x2A:
                r.ReadByte();
                var bytes = r.ReadBytes(r.ReadByte());
                value = bytes.Length == 0 ? null : DateTime.MinValue.AddDays(Little(bytes, 5, 3)).AddTicks(Little(bytes, 0, 5)).ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                break;
            case 0x29:
                r.ReadByte();
                var time = r.ReadBytes(r.ReadByte());
                value = time.Length == 0 ? null : TimeSpan.FromTicks(Little(time, 0, 5)).ToString(@"hh\:mm\:ss\.fffffff");
                break;
            case var unknown:
                // Parameters of any other TDS type throw here, whereas SQL Server accepts many
                // more types.
                throw new NotSupportedException("TDS type " + unknown);
        }
        if (i == 0) sql = (string)value;
        else if (i > 1) values[name] = value;
    }
    Execute(w, sql, values, 0xFE);
}

string Plp(BinaryReader r)
{
    if (r.ReadUInt64() == ulong.MaxValue) return null;
    var text = new MemoryStream();
    for (uint chunk; (chunk = r.ReadUInt32()) > 0;) text.Write(r.ReadBytes((int)chunk));
    return Encoding.Unicode.GetString(text.ToArray());
}

long Little(byte[] bytes, int start, int count)
{
    long n = 0;
    for (int i = count - 1; i >= 0; i--) n = n << 8 | bytes[start + i];
    return n;
}

SqliteCommand Command(string sql, Dictionary<string, object> values)
{
    // T-SQL as EF6 and the schema write it, in SQLite's words
    sql = sql.Replace("[dbo].", "").Replace("@@ROWCOUNT", "changes()").Replace("scope_identity()", "last_insert_rowid()");
    sql = Regex.Replace(sql, @"\bINSERT \[", "INSERT INTO [");
    sql = Regex.Replace(sql, @"\bDELETE \[", "DELETE FROM [");
    sql = Regex.Replace(sql, @"(?<=INSERT[^;]*\n)SELECT", ";SELECT");
    sql = sql.Replace("int IDENTITY(1,1) PRIMARY KEY", "INTEGER PRIMARY KEY AUTOINCREMENT");
    var top = Regex.Match(sql, @"TOP \((\d+)\) ");
    if (top.Success) sql = sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
    var command = db.CreateCommand();
    command.CommandText = sql;
    foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
    return command;
}

void Execute(BinaryWriter w, string sql, Dictionary<string, object> values, byte end)
{
    var o = new MemoryStream();
    var t = new BinaryWriter(o, Encoding.Unicode);
    try
    {
        using var reader = Command(sql, values).ExecuteReader();
        do
        {
            if (reader.FieldCount == 0) continue;
            // Each column's TDS type (datetime2, time, int, nvarchar) comes from its declared type in SQLite
            var types = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToUpperInvariant() switch
            {
                var d when d.Contains("DATE") => 0x2A,
                var d when d.Contains("TIME") => 0x29,
                var d when d.Contains("INT") => 0x26,
                _ => 0xE7
            }).ToArray();
            t.Write((byte)0x81); t.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                t.Write(0); t.Write((ushort)1);
                t.Write(types[i] == 0x26 ? [0x26, 4] : types[i] == 0xE7 ? [0xE7, 0x40, 0x1F, .. collation] : new byte[] { (byte)types[i], 7 });
                t.Write((byte)reader.GetName(i).Length); t.Write(reader.GetName(i).ToCharArray());
            }
            long rows = 0;
            for (; reader.Read(); rows++)
            {
                t.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    var value = reader.GetValue(i);
                    if (value is DBNull)
                    {
                        if (types[i] == 0xE7) t.Write((ushort)0xFFFF);
                        else t.Write((byte)0);
                    }
                    else if (types[i] == 0x2A)
                    {
                        var date = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                        t.Write((byte)8);
                        t.Write(BitConverter.GetBytes(date.TimeOfDay.Ticks), 0, 5);
                        t.Write(BitConverter.GetBytes((int)(date.Date - DateTime.MinValue).TotalDays), 0, 3);
                    }
                    else if (types[i] == 0x29)
                    {
                        t.Write((byte)5);
                        t.Write(BitConverter.GetBytes(TimeSpan.Parse((string)value, CultureInfo.InvariantCulture).Ticks), 0, 5);
                    }
                    else if (types[i] == 0x26)
                    {
                        t.Write((byte)4);
                        t.Write(Convert.ToInt32(value));
                    }
                    else
                    {
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        t.Write((ushort)text.Length); t.Write(text);
                    }
                }
            }
            Done(t, 0xFD, 0x11, rows);
        } while (reader.NextResult());
        if (o.Length == 0) Done(t, 0xFD, 0x11, reader.RecordsAffected);
        w.Write(o.ToArray());
        Done(w, end, 0, 0);
    }
    catch (SqliteException e)
    {
        // SQLite's constraint failures as SQL Server's error numbers
        var (number, level) = e.SqliteExtendedErrorCode switch { 1555 => (2627, 14), 2067 => (2601, 14), 787 => (547, 16), 1299 => (515, 16), _ => (50000, 16) };
        // Errors other than these four constraint failures all come back as number 50000 with
        // SQLite's text, whereas SQL Server gives each error its own number and message.
        var error = new MemoryStream();
        var x = new BinaryWriter(error, Encoding.Unicode);
        x.Write(number); x.Write([1, (byte)level]);
        x.Write((ushort)e.Message.Length); x.Write(e.Message.ToCharArray());
        x.Write([0, 0]); x.Write(1);
        Token(w, 0xAA, error.ToArray());
        Done(w, end, 2, 0);
    }
}

void Token(BinaryWriter w, byte type, byte[] body)
{
    w.Write(type); w.Write((ushort)body.Length); w.Write(body);
}

void Done(BinaryWriter w, byte type, ushort status, long count)
{
    w.Write(type); w.Write(status); w.Write((ushort)0); w.Write(count);
}
