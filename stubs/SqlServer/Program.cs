// A stand-in for SQL Server, for BelvaLix.Membership's tests and example site. It is not SQL Server: it
// listens on 127.0.0.1, speaks the part of TDS 7.4 that System.Data.SqlClient uses (no TLS, any login is
// accepted) and does the work on an in-memory SQLite database that runs the project's own T-SQL schema.
// Usage: dotnet SqlServer.dll <schema.sql> <port>
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Engine engine = new Engine(File.ReadAllText(args[0]));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[1]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, engine)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, Engine engine)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = Read(stream, out type)) != null)
                    {
                        Tokens reply = new Tokens();
                        switch (type)
                        {
                            case 0x12: reply.PreLogin(); break;
                            // The LOGIN7 body is not read, so the client's database and packet
                            // size are ignored and LoginAck's fixed values come back, whereas SQL
                            // Server switches to the requested database or refuses the login.
                            case 0x10: reply.LoginAck(); break;
                            case 0x01: engine.Batch(message, reply); break;
                            case 0x03: engine.Rpc(message, reply); break;
                            case 0x06: reply.Done(0xFD, 0x20, 0); break;
                            // Any other message type, such as the transaction manager requests
                            // that SqlClient's BeginTransaction sends, closes the connection
                            // without a reply, whereas SQL Server answers them.
                            default: return;
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads one message, packet by packet, until a packet's status has 0x01 (end of message).</summary>
        private static byte[] Read(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(stream, header)) { return null; }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!Fill(stream, body)) { return null; }
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool Fill(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) { return false; }
            }
            return true;
        }

        /// <summary>Sends a reply as type 0x04 packets of at most 4096 bytes.</summary>
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(4096 - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
        }
    }

    /// <summary>The column and parameter types this stand-in sends: INTN, BITN, DATETIMN and NVARCHAR(MAX).</summary>
    public enum SqlType { Int, Bit, DateTime, NVarChar }

    /// <summary>Writes the tokens of a reply (MS-TDS 2.2.7), little-endian.</summary>
    public class Tokens
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter w;

        public Tokens() { w = new BinaryWriter(buffer, Encoding.Unicode); }

        public byte[] ToArray() { return buffer.ToArray(); }

        /// <summary>PRELOGIN answer: VERSION, ENCRYPTION = not supported, INSTOPT, THREADID (empty), MARS off.</summary>
        public void PreLogin()
        {
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write(new byte[] { (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options) { w.Write(option); }
        }

        /// <summary>LOGIN7 answer: database, collation and packet size changes, LOGINACK, DONE.</summary>
        public void LoginAck()
        {
            EnvChange(1, BVarChar("Membership"), BVarChar(""));
            EnvChange(7, Concat(new byte[] { 5 }, Collation), new byte[] { 0 });
            EnvChange(4, BVarChar("4096"), BVarChar("4096"));
            byte[] ack = Concat(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }, BVarChar("SQL Server stand-in"), new byte[] { 16, 0, 0, 0 });
            w.Write((byte)0xAD);
            w.Write((ushort)ack.Length);
            w.Write(ack);
            Done(0xFD, 0, 0);
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        public void Done(byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        public void ColumnMetadata(string[] names, SqlType[] types)
        {
            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                TypeInfo(types[i]);
                w.Write(BVarChar(names[i]));
            }
        }

        public void Row(object[] values, SqlType[] types)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < values.Length; i++) { Value(types[i], values[i]); }
        }

        public void ReturnStatus(int status)
        {
            w.Write((byte)0x79);
            w.Write(status);
        }

        public void ReturnValue(int ordinal, string name, SqlType type, object value)
        {
            w.Write((byte)0xAC);
            w.Write((ushort)ordinal);
            w.Write(BVarChar(name));
            w.Write((byte)0x01);
            w.Write(0u);
            w.Write((ushort)0x0001);
            TypeInfo(type);
            Value(type, value);
        }

        public void Error(int number, string message)
        {
            // Every error is sent with state 1 and severity 16, whatever its number, while SQL
            // Server's severity varies with the error.
            byte[] body = Concat(BitConverter.GetBytes(number), new byte[] { 1, 16 },
                BitConverter.GetBytes((ushort)message.Length), Encoding.Unicode.GetBytes(message),
                BVarChar("stand-in"), BVarChar(""), BitConverter.GetBytes(1));
            w.Write((byte)0xAA);
            w.Write((ushort)body.Length);
            w.Write(body);
        }

        private void TypeInfo(SqlType type)
        {
            switch (type)
            {
                case SqlType.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case SqlType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                case SqlType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
        }

        private void Value(SqlType type, object value)
        {
            if (value == null)
            {
                if (type == SqlType.NVarChar) { w.Write(ulong.MaxValue); } else { w.Write((byte)0); }
                return;
            }
            switch (type)
            {
                case SqlType.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
                case SqlType.Bit: w.Write((byte)1); w.Write((byte)(Convert.ToInt64(value) != 0 ? 1 : 0)); break;
                case SqlType.DateTime:
                    DateTime time = value as DateTime? ?? DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                default:
                    // Any column type other than the three above goes out as NVARCHAR(MAX) text,
                    // so a bigint or real value reaches the client as a string, where SQL Server
                    // sends its own type.
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ulong)text.Length);
                    if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
                    w.Write(0);
                    break;
            }
        }

        private static byte[] BVarChar(string s)
        {
            return Concat(new byte[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
