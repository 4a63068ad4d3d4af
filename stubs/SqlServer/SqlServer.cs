// Stand-in for Microsoft SQL Server, which can't be had here. It listens on 127.0.0.1 (port 1433
// by default), speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses for this site
// (prelogin, login, SQL batch, sp_executesql) and runs each statement with its parameters in SQLite.
// Usage: mono SqlServer.exe <schema script> <database file> [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

/// <summary>
/// Accepts TDS connections on loopback, one thread per client, and runs each SQL batch or
/// sp_executesql call in a SQLite file under one lock, building that file from the schema script
/// when it is missing.
/// </summary>
[SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
public class GetDate : SqliteFunction
{
    public override object Invoke(object[] args)
    {
        // GETDATE here gives local time as text, whereas SQL Server's GETDATE returns a datetime
        // value.
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
    }
}

static class SqlServer
{
    static string database;
    static readonly object gate = new object();

    static void Main(string[] args)
    {
        database = "Data Source=" + args[1];
        bool isNew = !File.Exists(args[1]);
        SqliteFunction.RegisterFunction(typeof(GetDate));
        if (isNew)
            Execute(File.ReadAllText(args[0]), new Dictionary<string, object>());
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 2 ? int.Parse(args[2]) : 1433);
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)).Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] message;
                while ((message = Receive(stream, out type)) != null)
                {
                    if (type == 0x12) // PRELOGIN: ENCRYPTION = 2, not supported
                        Send(stream, new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                    else if (type == 0x10) // LOGIN7
                        Send(stream, Login());
                    else
                        Send(stream, Answer(type, message));
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    // Reads the packets of one message; null when the client has gone.
    static byte[] Receive(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        do
        {
            type = 0;
            if (!Read(stream, header))
                return null;
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!Read(stream, body))
                return null;
            message.Write(body, 0, body.Length);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static bool Read(Stream stream, byte[] buffer)
    {
        int n = 0;
        while (n < buffer.Length)
        {
            int read = stream.Read(buffer, n, buffer.Length - n);
            if (read == 0)
                return false;
            n += read;
        }
        return true;
    }

    static void Send(Stream stream, byte[] tokens)
    {
        byte[] packet = new byte[tokens.Length + 8];
        packet[0] = 0x04;
        packet[1] = 0x01;
        packet[2] = (byte)(packet.Length >> 8);
        packet[3] = (byte)packet.Length;
        packet[6] = 1;
        tokens.CopyTo(packet, 8);
        stream.Write(packet, 0, packet.Length);
    }

    static byte[] Login()
    {
        var w = new BinaryWriter(new MemoryStream());
        w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }); // ENVCHANGE collation
        byte[] name = Encoding.Unicode.GetBytes("SqlServer stand-in");
        w.Write((byte)0xAD); // LOGINACK
        w.Write((short)(10 + name.Length));
        w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
        w.Write(name);
        w.Write(new byte[] { 1, 0, 0, 0 });
        Done(w, 0, 0);
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    static byte[] Answer(byte type, byte[] message)
    {
        var w = new BinaryWriter(new MemoryStream());
        try
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
            string sql;
            var parameters = new Dictionary<string, object>();
            string name;
            if (type == 0x01) // SQL batch
                sql = Encoding.Unicode.GetString(r.ReadBytes(message.Length - (int)r.BaseStream.Position));
            else if (type == 0x03) // RPC: sp_executesql, options, statement, declarations, parameters
            {
                r.ReadBytes(6);
                sql = (string)ReadParameter(r, out name);
                ReadParameter(r, out name);
                while (r.BaseStream.Position < message.Length)
                {
                    object value = ReadParameter(r, out name);
                    parameters[name] = value;
                }
            }
            else
                throw new NotSupportedException("TDS message type " + type);
            // Only the affected-row count comes back; unlike SQL Server, no columns or rows are
            // sent, so a SELECT gives the client no result set.
            Done(w, 0x10, Execute(sql, parameters));
        }
        catch (Exception e)
        {
            byte[] text = Encoding.Unicode.GetBytes(e.Message);
            w.Write((byte)0xAA); // ERROR
            w.Write((short)(14 + text.Length));
            // Every failure is sent as error 50000, whatever SQLite raised, unlike SQL Server,
            // which reports each error's own number.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((short)(text.Length / 2));
            w.Write(text);
            w.Write((short)0); // server and procedure names
            w.Write(0); // line number
            Done(w, 0x02, 0);
        }
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    static object ReadParameter(BinaryReader r, out string name)
    {
        name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
        r.ReadByte(); // status
        byte type = r.ReadByte();
        // Only this one parameter type is read and any other throws, whereas SQL Server also takes
        // integers, dates and other types.
        if (type != 0xE7)
            throw new NotSupportedException("Parameter type " + type.ToString("X2"));
        ushort max = r.ReadUInt16();
        r.ReadBytes(5); // collation
        if (max != 0xFFFF)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        if (r.ReadUInt64() == ulong.MaxValue) // PLP
            return DBNull.Value;
        var text = new MemoryStream();
        for (int chunk; (chunk = r.ReadInt32()) != 0; )
            text.Write(r.ReadBytes(chunk), 0, chunk);
        return Encoding.Unicode.GetString(text.ToArray());
    }

    static void Done(BinaryWriter w, short status, long rows)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((short)0xC3);
        w.Write(rows);
    }

    static int Execute(string sql, Dictionary<string, object> parameters)
    {
        lock (gate)
            using (var connection = new SqliteConnection(database))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                return command.ExecuteNonQuery();
            }
    }
}
