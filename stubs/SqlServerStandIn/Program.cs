// Stand-in for SQL Server, which cannot be had here. It speaks only the part of TDS that
// SqlConnection.Open and Close need: PRELOGIN (encryption not supported) and LOGIN7, answered with
// LOGINACK when the user, password and database match its arguments, or with an ERROR otherwise.
// Usage: SqlServerStandIn <port> <user> <password> <database>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, Reply = 0x04;

        private static string _user, _password, _database;

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: SqlServerStandIn <port> <user> <password> <database>");
                Environment.Exit(2);
            }
            _user = args[1];
            _password = args[2];
            _database = args[3];
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine($"Listening on 127.0.0.1,{args[0]}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var (type, data) = ReadMessage(stream);
                        if (type == PreLogin)
                        {
                            WriteMessage(stream, PreLoginReply());
                        }
                        else if (type == Login7)
                        {
                            WriteMessage(stream, LoginReply(data));
                        }
                        // Anything else (queries, attention) is beyond a login stand-in and is ignored.
                    }
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }

        private static (byte type, byte[] data) ReadMessage(Stream stream)
        {
            var data = new MemoryStream();
            byte type, status;
            do
            {
                var header = ReadExactly(stream, 8);
                type = header[0];
                status = header[1];
                var length = (header[2] << 8) | header[3];
                data.Write(ReadExactly(stream, length - 8));
            } while ((status & 0x01) == 0);
            return (type, data.ToArray());
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("connection closed");
                }
                read += n;
            }
            return buffer;
        }

        private static void WriteMessage(Stream stream, byte[] data)
        {
            var length = data.Length + 8;
            // Every reply goes out as a single packet with SPID 0 and packet number 1. A real SQL
            // Server puts the session's SPID in the header and splits replies longer than the
            // negotiated packet size into several packets.
            var header = new byte[] { Reply, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 };
            stream.Write(header);
            stream.Write(data);
        }

        private static byte[] PreLoginReply()
        {
            // Options: VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS, then the terminator.
            var values = new List<byte[]>
            {
                new byte[] { 16, 0, 0, 0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0 }
            };
            var offset = values.Count * 5 + 1;
            var options = new MemoryStream();
            var payload = new MemoryStream();
            for (byte token = 0; token < values.Count; token++)
            {
                options.Write(new byte[] { token, (byte)(offset >> 8), (byte)offset, 0, (byte)values[token].Length });
                payload.Write(values[token]);
                offset += values[token].Length;
            }
            options.WriteByte(0xFF);
            options.Write(payload.ToArray());
            return options.ToArray();
        }

        private static byte[] LoginReply(byte[] login)
        {
            var user = ReadLoginString(login, 40);
            var password = Deobfuscate(login, 44);
            var database = ReadLoginString(login, 68);
            var reply = new MemoryStream();
            ushort doneStatus = 0x0002;
            if (!string.Equals(user, _user, StringComparison.OrdinalIgnoreCase) || password != _password)
            {
                WriteError(reply, 18456, 14, $"Login failed for user '{user}'.");
            }
            else if (!string.Equals(database, _database, StringComparison.OrdinalIgnoreCase))
            {
                WriteError(reply, 4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            }
            else
            {
                var ack = new MemoryStream();
                // The stub always acknowledges TDS 7.4, whatever version the client asked for in
                // LOGIN7. SQL Server answers with the version it negotiated with the client.
                ack.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(ack, "SqlServerStandIn");
                ack.Write(new byte[] { 16, 0, 0, 0 });
                WriteToken(reply, 0xAD, ack.ToArray());
                WriteEnvChange(reply, 1, Encoding.Unicode.GetBytes(database), "master");
                WriteEnvChange(reply, 7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, null);
                // The packet size is reported as 4096 no matter what the client asked for. SQL
                // Server instead confirms the size requested in LOGIN7 when it accepts that size.
                WriteEnvChange(reply, 4, Encoding.Unicode.GetBytes("4096"), "4096");
                doneStatus = 0x0000;
            }
            WriteDone(reply, doneStatus);
            return reply.ToArray();
        }

        // LOGIN7 keeps each string as a 2-byte offset and a 2-byte character count at a fixed place.
        private static string ReadLoginString(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at), length = BitConverter.ToUInt16(login, at + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        // The client swaps the nibbles of each password byte and XORs it with 0xA5; this undoes that.
        private static string Deobfuscate(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at), length = BitConverter.ToUInt16(login, at + 2);
            var bytes = new byte[length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                var b = login[offset + i] ^ 0xA5;
                bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            return Encoding.Unicode.GetString(bytes);
        }

        private static void WriteError(MemoryStream reply, int number, byte severity, string message)
        {
            var error = new MemoryStream();
            error.Write(BitConverter.GetBytes(number));
            error.Write(new byte[] { 1, severity });
            error.Write(BitConverter.GetBytes((ushort)message.Length));
            error.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(error, "SqlServerStandIn");
            WriteBVarChar(error, "");
            error.Write(BitConverter.GetBytes(1));
            WriteToken(reply, 0xAA, error.ToArray());
        }

        private static void WriteEnvChange(MemoryStream reply, byte type, byte[] newValue, string oldValue)
        {
            var change = new MemoryStream();
            change.WriteByte(type);
            change.WriteByte((byte)(type == 7 ? newValue.Length : newValue.Length / 2));
            change.Write(newValue);
            WriteBVarChar(change, oldValue ?? "");
            WriteToken(reply, 0xE3, change.ToArray());
        }

        private static void WriteDone(MemoryStream reply, ushort status)
        {
            reply.WriteByte(0xFD);
            reply.Write(BitConverter.GetBytes(status));
            reply.Write(new byte[10]);
        }

        private static void WriteToken(MemoryStream reply, byte token, byte[] body)
        {
            reply.WriteByte(token);
            reply.Write(BitConverter.GetBytes((ushort)body.Length));
            reply.Write(body);
        }

        private static void WriteBVarChar(MemoryStream stream, string value)
        {
            stream.WriteByte((byte)value.Length);
            stream.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
