// Stand-in for SQL Server (see Program.cs): the TDS side, one thread a client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GalraZo.Stubs.SqlServer
{
    public sealed class SqlServerStandIn
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const int MaxPacket = 4096;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort SpExecuteSql = 10;

        private readonly TcpListener _listener;
        private readonly SqliteEngine _engine = new SqliteEngine();

        private SqlServerStandIn(int port, IEnumerable<string> scripts)
        {
            foreach (string script in scripts)
                _engine.RunScript(File.ReadAllText(script));
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Runs the scripts, then serves clients on 127.0.0.1:port in the background.</summary>
        public static SqlServerStandIn Start(int port, IEnumerable<string> scripts)
        {
            SqlServerStandIn server = new SqlServerStandIn(port, scripts);
            server._listener.Start();
            new Thread(server.AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
            return server;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TDS client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                        Send(stream, Answer(type, message));
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        private byte[] Answer(byte type, byte[] message)
        {
            TokenWriter w = new TokenWriter();
            switch (type)
            {
                case PreLogin:
                    return PreLoginAnswer();
                // The login message is never read, so any user name and password are accepted,
                // whereas SQL Server checks them and refuses a failed login.
                case Login7:
                    // ENVCHANGE 7, the collation: without it SqlClient cannot send string parameters
                    w.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(TokenWriter.Collation).Byte(0);
                    byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
                    // LOGINACK: the T-SQL interface, TDS 7.4, the server's name and version
                    w.Byte(0xAD).UShort((ushort)(1 + 4 + 1 + name.Length + 4)).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 4 });
                    // Always reports version 16.0, whatever a client asks; SQL Server reports its
                    // own version.
                    w.Byte((byte)(name.Length / 2)).Bytes(name).Bytes(new byte[] { 16, 0, 0, 0 });
                    w.Done(0xFD, 0, 0);
                    return w.ToArray();
                case SqlBatch:
                    WriteOutcome(w, _engine.Execute(BatchText(message), null), false);
                    return w.ToArray();
                case Rpc:
                    string statement;
                    List<SqliteEngine.Parameter> parameters;
                    try
                    {
                        statement = ReadRpc(message, out parameters);
                    }
                    catch (NotSupportedException e)
                    {
                        WriteOutcome(w, SqliteEngine.Outcome.Failed(e.Message), true);
                        return w.ToArray();
                    }
                    WriteOutcome(w, _engine.Execute(statement, parameters), true);
                    return w.ToArray();
                case Attention:
                    // Answered at once without cancelling anything, because each request has
                    // already finished before the next message is read; SQL Server stops the
                    // running request.
                    w.Done(0xFD, DoneAttention, 0);
                    return w.ToArray();
                default:
                    WriteOutcome(w, SqliteEngine.Outcome.Failed("The stand-in does not take TDS messages of type " + type + "."), false);
                    return w.ToArray();
            }
        }

        /// <summary>
        /// Answers encryption as not supported, so a client that requires encryption cannot
        /// connect, while SQL Server can encrypt the connection.
        /// </summary>
        private static byte[] PreLoginAnswer()
        {
            // options: version, encryption (2: not supported), instance (0: valid), thread id, MARS (off)
            byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            TokenWriter w = new TokenWriter();
            int offset = values.Length * 5 + 1;
            for (int option = 0; option < values.Length; option++)
            {
                w.Byte((byte)option).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte(0).Byte((byte)values[option].Length);
                offset += values[option].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] value in values)
                w.Bytes(value);
            return w.ToArray();
        }

        private static void WriteOutcome(TokenWriter w, SqliteEngine.Outcome outcome, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            if (outcome.Error != null)
            {
                w.Error(outcome.ErrorNumber, outcome.Error);
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0);
                return;
            }
            foreach (SqliteEngine.ResultSet set in outcome.Sets)
            {
                w.Columns(set);
                foreach (object[] row in set.Rows)
                    w.Row(set, row);
                w.Done(done, DoneCount | DoneMore, set.Rows.Count);
            }
            if (rpc)
            {
                if (outcome.Sets.Count == 0 && outcome.RecordsAffected >= 0)
                    w.Done(done, DoneCount | DoneMore, outcome.RecordsAffected);
                w.Byte(0x79).Int(0);
                w.Done(0xFE, 0, 0);
            }
            else
            {
                w.Done(0xFD, outcome.Sets.Count == 0 && outcome.RecordsAffected >= 0 ? DoneCount : (ushort)0, Math.Max(outcome.RecordsAffected, 0));
            }
        }

        private static string BatchText(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            return Encoding.Unicode.GetString(message, headers, message.Length - headers);
        }

        /// <summary>
        /// An RPC request: sp_executesql with its statement, its declarations and the values.
        /// </summary>
        private static string ReadRpc(byte[] message, out List<SqliteEngine.Parameter> parameters)
        {
            TdsReader r = new TdsReader(message, BitConverter.ToInt32(message, 0));
            ushort nameLength = r.UShort();
            // Only sp_executesql runs here; SQL Server also runs other procedures by name.
            if (nameLength != 0xFFFF || r.UShort() != SpExecuteSql)
                throw new NotSupportedException("The stand-in runs no stored procedure but sp_executesql.");
            r.UShort();
            string statement = (string)r.Parameter().Value;
            parameters = new List<SqliteEngine.Parameter>();
            if (r.More)
                r.Parameter();
            while (r.More)
                parameters.Add(r.Parameter());
            return statement;
        }

        private static byte[] ReadMessage(NetworkStream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(stream, body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static bool ReadFully(NetworkStream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private static void Send(NetworkStream stream, byte[] payload)
        {
            byte packetId = 1;
            int position = 0;
            do
            {
                int size = Math.Min(MaxPacket - 8, payload.Length - position);
                bool last = position + size == payload.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = TabularResult;
                packet[1] = last ? (byte)1 : (byte)0;
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, position, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                position += size;
            }
            while (position < payload.Length);
        }
    }
}
