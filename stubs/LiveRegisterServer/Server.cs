// Stand-in for SQL Server hosting the LiveRegister database, not a SQL engine and not the vendor's code: speaks enough
// TDS 7.4 on loopback for System.Data.SqlClient (no TLS, SQL logins from the seed) and hands each command to the Store.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LiveRegisterServer;

public sealed class Server : IDisposable
{
    static readonly byte[] Coll = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new(1900, 1, 1);
    readonly Store db;
    readonly List<TcpClient> clients = new();
    TcpListener? listener;

    public Server(string? seedPath = null)
    {
        using var s = seedPath != null ? File.OpenRead(seedPath) : typeof(Server).Assembly.GetManifestResourceStream("seed.json")!;
        db = new Store(new StreamReader(s).ReadToEnd());
    }

    public int Start(int port = 0)
    {
        var l = listener = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var c = l.AcceptTcpClient();
                    c.NoDelay = true; // each packet is written as header then body: no 40 ms wait on delayed ACKs
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start(); // blocking reads: own threads, not the pool
                }
            }
            catch (Exception) { } // listener stopped
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)l.LocalEndpoint).Port;
    }

    public void Stop()
    {
        listener?.Stop();
        listener = null;
        lock (clients) { foreach (var c in clients) c.Close(); clients.Clear(); }
    }

    public void Dispose() => Stop();

    void Serve(TcpClient c)
    {
        try
        {
            using var s = c.GetStream();
            int size = 4096;
            string? login = null;
            while (true)
            {
                var (type, m) = Read(s);
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                if (type == 0x12) PreLogin(w);
                else if (type == 0x10) login = Login(m, w, ref size);
                else if (login == null) return;
                else if (type is 1 or 3) Query(type == 3, m, w, login);
                else if (type == 6) Done(w, 0xFD, 0x20, 0);
                else { Error(w, 50000, 16, $"TDS message type {type} is not supported by the stand-in"); Done(w, 0xFD, 2, 0); }
                Send(s, ms.ToArray(), size);
                if (type == 0x10 && login == null) return;
            }
        }
        catch (Exception) { } // client gone
        finally { lock (clients) clients.Remove(c); c.Close(); }
    }

    // one TDS message: packets up to the one with the EOM bit; RESETCONNECTION and other status bits are ignored
    static (byte, byte[]) Read(Stream s)
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        do
        {
            s.ReadExactly(h);
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            s.ReadExactly(body);
            ms.Write(body);
        } while ((h[1] & 1) == 0);
        return (h[0], ms.ToArray());
    }

    static void Send(Stream s, byte[] data, int size)
    {
        int off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(size - 8, data.Length - off);
            s.Write(new byte[] { 4, (byte)(off + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            s.Write(data, off, n);
            off += n;
        } while (off < data.Length);
    }

    static void PreLogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS off
        var opts = new (byte, byte[])[] { (0, new byte[] { 16, 0, 7, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
        int off = opts.Length * 5 + 1;
        foreach (var (t, d) in opts) { w.Write(new byte[] { t, (byte)(off >> 8), (byte)off, 0, (byte)d.Length }); off += d.Length; }
        w.Write((byte)0xFF);
        foreach (var (_, d) in opts) w.Write(d);
    }

    string? Login(byte[] m, BinaryWriter w, ref int size)
    {
        string Str(int at, bool pwd = false)
        {
            var b = m.AsSpan(BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2).ToArray();
            if (pwd) for (int i = 0; i < b.Length; i++) { var x = b[i] ^ 0xA5; b[i] = (byte)((x << 4 | x >> 4) & 0xFF); }
            return Encoding.Unicode.GetString(b);
        }
        string user = Str(40), database = Str(68);
        if (!db.CheckLogin(user, Str(44, true)))
            Error(w, 18456, 14, $"Login failed for user '{user}'.");
        else if (database != "" && !database.Equals(db.Database, StringComparison.OrdinalIgnoreCase))
            Error(w, 4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
        else
        {
            size = Math.Clamp(BitConverter.ToInt32(m, 8), 512, 32767);
            Env(w, 1, BVar(db.Database), BVar("master"));
            Env(w, 7, new byte[] { 5 }.Concat(Coll).ToArray(), new byte[] { 0 });
            var ack = new byte[] { 1, 0x74, 0, 0, 4 }.Concat(BVar("Microsoft SQL Server")).Concat(new byte[] { 16, 0, 7, 0xD0 }).ToArray();
            w.Write((byte)0xAD);
            w.Write((ushort)ack.Length);
            w.Write(ack);
            Env(w, 4, BVar(size.ToString()), BVar("4096"));
            Done(w, 0xFD, 0, 0);
            return user;
        }
        Done(w, 0xFD, 2, 0);
        return null;
    }

    void Query(bool rpc, byte[] m, BinaryWriter w, string login)
    {
        var r = new Reader(m) { Pos = BitConverter.ToInt32(m, 0) }; // skip ALL_HEADERS
        var ps = new Row();
        string sql;
        try
        {
            if (!rpc) sql = Encoding.Unicode.GetString(m, r.Pos, m.Length - r.Pos);
            else
            {
                // sp_executesql (proc id 10): @stmt, @params, then the values by name
                int n = r.U16();
                // In this stub every RPC is handled as sp_executesql: the procedure name or id is
                // skipped and the first parameter is run as the SQL text, whereas SQL Server runs
                // whichever procedure the request names.
                if (n == 0xFFFF) r.U16(); else r.Pos += n * 2;
                r.Pos += 2;
                var vals = new List<(string, object?)>();
                while (r.Pos < m.Length && m[r.Pos] is not (0x80 or 0xFF)) vals.Add((r.BStr(), r.Value()));
                sql = vals[0].Item2 as string ?? "";
                foreach (var (k, v) in vals.Skip(2)) ps[k.TrimStart('@')] = v;
            }
            var sets = db.Exec(sql, ps, login);
            for (int i = 0; i < sets.Count; i++)
            {
                Write(w, sets[i]);
                Done(w, (byte)(rpc ? 0xFF : 0xFD), (ushort)(0x10 | (rpc || i < sets.Count - 1 ? 1 : 0)), sets[i].Rows.Count, 0xC1);
            }
            if (rpc) { w.Write((byte)0x79); w.Write(0); Done(w, 0xFE, 0, 0); }
            else if (sets.Count == 0) Done(w, 0xFD, 0, 0);
        }
        catch (Exception e)
        {
            w.Flush();
            // Tokens already written for earlier result sets are dropped, so a failing batch
            // returns only the error, whereas SQL Server has usually already sent the results of
            // statements that completed before the failure.
            w.BaseStream.SetLength(0);
            // Every failure comes back as error 50000 with severity 16 and the exception's text,
            // whereas SQL Server gives each kind of error its own number and severity.
            Error(w, 50000, 16, e.Message);
            Done(w, (byte)(rpc ? 0xFE : 0xFD), 2, 0);
        }
    }

    static void Write(BinaryWriter w, ResultSet rs)
    {
        w.Write((byte)0x81);
        w.Write((ushort)rs.Cols.Length);
        foreach (var c in rs.Cols)
        {
            w.Write(0);
            w.Write((ushort)1); // nullable
            if (c.T == 'i') w.Write(new byte[] { 0x26, 4 });
            else if (c.T == 'd') w.Write(new byte[] { 0x6F, 8 });
            else if (c.T == 'b') { w.Write((byte)0xA5); w.Write((ushort)0xFFFF); }
            else { w.Write((byte)(c.T is 'n' or 'N' ? 0xE7 : c.T == 'c' ? 0xAF : 0xA7)); w.Write((ushort)(c.T == 'N' ? 0xFFFF : c.T == 'n' ? c.Len * 2 : c.Len)); w.Write(Coll); }
            w.Write(BVar(c.Name));
        }
        foreach (var row in rs.Rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < rs.Cols.Length; i++)
            {
                var (t, v) = (rs.Cols[i].T, row[i]);
                var text = Convert.ToString(v, CultureInfo.InvariantCulture);
                if (t == 'i' || t == 'd')
                {
                    if (v == null) { w.Write((byte)0); continue; }
                    if (t == 'i') { w.Write((byte)4); w.Write(Convert.ToInt32(v, CultureInfo.InvariantCulture)); continue; }
                    var d = v as DateTime? ?? DateTime.Parse(text!, CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((d.Date - Epoch).Days);
                    w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else if (t is 'b' or 'N')
                {
                    var b = v == null ? null : t == 'N' ? Encoding.Unicode.GetBytes(text!) : v as byte[] ?? Convert.FromBase64String(text!);
                    if (b == null) { w.Write(ulong.MaxValue); continue; }
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                    w.Write(0);
                }
                else if (v == null) w.Write((ushort)0xFFFF);
                else
                {
                    var b = t == 'n' ? Encoding.Unicode.GetBytes(text!) : Encoding.Latin1.GetBytes(text!);
                    w.Write((ushort)b.Length);
                    w.Write(b);
                }
            }
        }
    }

    static byte[] BVar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    static void Env(BinaryWriter w, byte type, byte[] nv, byte[] ov)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + nv.Length + ov.Length));
        w.Write(type);
        w.Write(nv);
        w.Write(ov);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long rows, ushort cmd = 0)
    {
        w.Write(token);
        w.Write(status);
        w.Write(cmd);
        w.Write(rows);
    }

    static void Error(BinaryWriter w, int number, byte cls, string msg)
    {
        var body = BitConverter.GetBytes(number).Concat(new byte[] { 1, cls }).Concat(BitConverter.GetBytes((ushort)msg.Length)).Concat(Encoding.Unicode.GetBytes(msg))
            .Concat(BVar("LiveRegister")).Concat(new byte[] { 0 }).Concat(BitConverter.GetBytes(0)).ToArray();
        w.Write((byte)0xAA);
        w.Write((ushort)body.Length);
        w.Write(body);
    }

    // RPC parameter reader: TYPE_INFO + value for the types SqlClient sends for this application's parameters
    class Reader
    {
        readonly byte[] m;
        public int Pos;
        public Reader(byte[] m) => this.m = m;
        public int U16() { Pos += 2; return BitConverter.ToUInt16(m, Pos - 2); }
        int I32() { Pos += 4; return BitConverter.ToInt32(m, Pos - 4); }
        byte[] Take(int n) { Pos += n; return m[(Pos - n)..Pos]; }
        public string BStr() { var s = Encoding.Unicode.GetString(Take(m[Pos++] * 2)); Pos++; return s; } // name + status flags

        public object? Value()
        {
            byte t = m[Pos++];
            if (t is 0x26 or 0x6F or 0x68)
            {
                Pos++;
                var v = Take(m[Pos++]);
                if (v.Length == 0) return null;
                if (t == 0x68) return v[0] != 0;
                if (t == 0x6F) return Epoch.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(BitConverter.ToUInt32(v, 4) / 0.3);
                return v.Length switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => (object)BitConverter.ToInt64(v) };
            }
            byte[]? b;
            if (t == 0x63) // NTEXT: how SqlClient sends a long @stmt
            {
                Pos += 9;
                int n = I32();
                b = n == -1 ? null : Take(n);
            }
            else if (t is 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD)
            {
                int max = U16();
                if (t is not (0xA5 or 0xAD)) Pos += 5;
                if (max != 0xFFFF) { int n = U16(); b = n == 0xFFFF ? null : Take(n); }
                else if (BitConverter.ToUInt64(m, Pos) == ulong.MaxValue) { Pos += 8; b = null; }
                else
                {
                    Pos += 8;
                    var ms = new MemoryStream();
                    for (int n; (n = I32()) != 0;) ms.Write(Take(n));
                    b = ms.ToArray();
                }
            }
            else throw new NotSupportedException($"Parameter TDS type 0x{t:X2} is not supported by the stand-in");
            if (b == null) return null;
            return t is 0xE7 or 0xEF or 0x63 ? Encoding.Unicode.GetString(b) : t is 0xA7 or 0xAF ? Encoding.Latin1.GetString(b) : b;
        }
    }
}

internal static class Program
{
    static void Main(string[] args)
    {
        var server = new Server(args.Length > 1 ? args[1] : null);
        var port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine($"LiveRegister SQL Server stand-in listening on 127.0.0.1,{port} (Ctrl+C stops it)");
        Thread.Sleep(Timeout.Infinite);
    }
}
