// Stand-in for SQL Server holding Remember_v's database (src/Remember.sql), for machines where no
// SQL Server can be had. It listens on the loopback addresses at port 1433, speaks just enough of
// SQL Server's wire protocol (TDS 7.4, no encryption) for System.Data.SqlClient, and serves the
// stored procedures Ins, DelRowNum, Update, Read and Count over an in-memory table whose NumberID
// is an identity from 1. Any login is taken; the table lives as long as the server.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class Server : IDisposable
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    readonly List<object?[]> rows = new(); // NumberID, TextRemm, DateITime
    int lastId;
    readonly List<TcpListener> listeners = new();
    readonly List<TcpClient> clients = new();

    public static void Main()
    {
        using var server = new Server();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1 and ::1, port 1433. Ctrl+C stops it.");
        Thread.Sleep(Timeout.Infinite);
    }

    public Server()
    {
        foreach (var address in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
        {
            var listener = new TcpListener(address, 1433);
            listener.Start();
            listeners.Add(listener);
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }
    }

    public void Dispose()
    {
        lock (clients)
        {
            listeners.ForEach(l => l.Stop());
            clients.ForEach(c => c.Close());
        }
    }

    void Accept(TcpListener listener)
    {
        try
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { } // stopped
    }

    void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var header = new byte[8];
            try
            {
                while (true)
                {
                    // A message is one or more packets; bit 0 of the status marks the last one.
                    var message = new MemoryStream();
                    do
                    {
                        stream.ReadExactly(header);
                        var body = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(body);
                        message.Write(body);
                    } while ((header[1] & 1) == 0);
                    Send(stream, Answer(header[0], message.ToArray()));
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException) { }
        }
    }

    static void Send(Stream stream, byte[] payload)
    {
        // Replies are cut into packets of at most 4096 bytes and written in one call.
        var output = new MemoryStream();
        int offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(4096 - 8, payload.Length - offset);
            bool last = offset + n == payload.Length;
            output.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 });
            output.Write(payload, offset, n);
            offset += n;
        } while (offset < payload.Length);
        stream.Write(output.ToArray());
    }

    byte[] Answer(byte type, byte[] message)
    {
        var reply = new MemoryStream();
        var w = new BinaryWriter(reply, Encoding.Unicode);
        switch (type)
        {
            case 0x12: // PRELOGIN: VERSION 16.0, ENCRYPTION not supported
                w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                break;
            case 0x10: // LOGIN7
                var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
                w.Write((byte)0xAD); // LOGINACK
                w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
                w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                w.Write((byte)(name.Length / 2));
                w.Write(name);
                w.Write(new byte[] { 16, 0, 0, 0 });
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5 }); // ENVCHANGE: SQL collation
                w.Write(Collation);
                w.Write((byte)0);
                Done(w, 0xFD, 0, 0);
                break;
            case 0x03: // RPC
                try
                {
                    lock (rows) Call(w, message);
                }
                catch (Exception e)
                {
                    reply.SetLength(0);
                    Error(w, e.Message);
                    Done(w, 0xFE, 0x02, 0);
                }
                break;
            default:
                // Any message that is not a stored-procedure call, including a plain SQL batch,
                // gets only this error. SQL Server runs such batches.
                Error(w, $"The stand-in serves stored procedures only, not message type 0x{type:X2}.");
                Done(w, 0xFD, 0x02, 0);
                break;
        }
        w.Flush();
        return reply.ToArray();
    }

    void Call(BinaryWriter w, byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0); // skips ALL_HEADERS
        int length = BitConverter.ToUInt16(m, p);
        string procedure = Encoding.Unicode.GetString(m, p + 2, 2 * length);
        p += 2 + 2 * length + 2; // name, option flags
        var args = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        while (p < m.Length)
        {
            string name = Encoding.Unicode.GetString(m, p + 1, 2 * m[p]);
            p += 1 + 2 * m[p] + 1; // name, status
            byte type = m[p++];
            switch (type)
            {
                case 0x26: // INTN
                    args[name] = m[p + 1] == 0 ? null : BitConverter.ToInt32(m, p + 2);
                    p += 2 + m[p + 1];
                    break;
                case 0xE7: // NVARCHAR: max length, collation, byte count, UTF-16LE
                    int bytes = BitConverter.ToUInt16(m, p + 7);
                    p += 9;
                    args[name] = bytes == 0xFFFF ? null : Encoding.Unicode.GetString(m, p, bytes);
                    p += bytes == 0xFFFF ? 0 : bytes;
                    break;
                case 0x6F: // DATETIMN: days since 1900-01-01, 1/300 s since midnight
                    args[name] = m[p + 1] == 0 ? null
                        : Epoch.AddDays(BitConverter.ToInt32(m, p + 2)).AddTicks(BitConverter.ToUInt32(m, p + 6) * 100000L / 3);
                    p += 2 + m[p + 1];
                    break;
                default:
                    // Only int, nvarchar and datetime parameters are read, and any other type
                    // fails the whole call. SQL Server accepts the other TDS parameter types as
                    // well.
                    throw new InvalidOperationException($"Parameter {name} has type 0x{type:X2}, which the stand-in does not take.");
            }
        }

        object? Arg(string name) => args.TryGetValue(name, out var value) ? value
            : throw new InvalidOperationException($"Procedure or function '{procedure}' expects parameter '{name}', which was not supplied.");
        List<object?[]> Rows(object? id) => rows.FindAll(r => Equals(r[0], id));

        // Procedures are matched by bare name only, so a call to "dbo.Ins" ends in the not-found
        // error. SQL Server resolves such a schema-qualified name to the procedure.
        switch (procedure.ToLowerInvariant())
        {
            case "ins":
                rows.Add(new[] { ++lastId, Arg("@TextRemm"), Arg("@DateITime") });
                Done(w, 0xFE, 0x10, 1);
                break;
            case "delrownum":
                var gone = Rows(Arg("@NumberID"));
                rows.RemoveAll(gone.Contains);
                Done(w, 0xFE, 0x10, gone.Count);
                break;
            case "update":
                var hit = Rows(Arg("@NumberID"));
                var (text, time) = (Arg("@TextRemm"), Arg("@DateITime"));
                hit.ForEach(r => { r[1] = text; r[2] = time; });
                Done(w, 0xFE, 0x10, hit.Count);
                break;
            case "read":
                w.Write((byte)0x81); // COLMETADATA
                w.Write((ushort)3);
                Column(w, 0x10, 0x38, "NumberID");
                Column(w, 0x01, 0xE7, "TextRemm");
                Column(w, 0x01, 0x6F, "DateITime");
                foreach (var r in rows)
                {
                    w.Write((byte)0xD1); // ROW
                    w.Write((int)r[0]!);
                    if (r[1] is string s) { w.Write((ushort)(2 * s.Length)); w.Write(s.ToCharArray()); }
                    else w.Write(ushort.MaxValue);
                    if (r[2] is DateTime d)
                    {
                        w.Write((byte)8);
                        w.Write((d.Date - Epoch).Days);
                        w.Write((uint)((d.TimeOfDay.Ticks * 3 + 50000) / 100000));
                    }
                    else w.Write((byte)0);
                }
                Done(w, 0xFE, 0x10, rows.Count);
                break;
            case "count":
                w.Write(new byte[] { 0x81, 1, 0 });
                Column(w, 0x00, 0x38, "");
                w.Write((byte)0xD1);
                w.Write(rows.Count);
                Done(w, 0xFE, 0x10, 1);
                break;
            default:
                throw new InvalidOperationException($"Could not find stored procedure '{procedure}'.");
        }
    }

    static void Column(BinaryWriter w, ushort flags, byte type, string name)
    {
        w.Write(0); // user type
        w.Write(flags);
        w.Write(type);
        if (type == 0xE7) { w.Write((ushort)1000); w.Write(Collation); } // nvarchar(500)
        if (type == 0x6F) w.Write((byte)8);
        w.Write((byte)name.Length);
        w.Write(name.ToCharArray());
    }

    static void Done(BinaryWriter w, byte token, ushort status, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    static void Error(BinaryWriter w, string message)
    {
        var server = "localhost";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
        // Every error is sent as number 50000, state 1, class 16. SQL Server gives each error its
        // own number, for example 2812 for a missing stored procedure or 201 for a parameter that
        // was not supplied.
        w.Write(50000); // number
        w.Write((byte)1); // state
        w.Write((byte)16); // class
        w.Write((ushort)message.Length);
        w.Write(message.ToCharArray());
        w.Write((byte)server.Length);
        w.Write(server.ToCharArray());
        w.Write((byte)0); // procedure
        w.Write(0); // line
    }
}
