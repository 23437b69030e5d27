// Stand-in for SQL Server: the part of TDS 7.4 that SqlClient uses, answering every batch from
// the answer files. It executes no T-SQL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private const byte PacketBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06, PacketLogin = 0x10, PacketPrelogin = 0x12;
        private const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        private readonly AnswerBook _Answers;
        private readonly TcpListener _Listener;

        public int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        public TdsServer(AnswerBook Answers, int Port)
        {
            _Answers = Answers;
            _Listener = new TcpListener(IPAddress.Loopback, Port);
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient Client;
                    try { Client = _Listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    catch (ObjectDisposedException) { return; }
                    new Thread(() => Serve(Client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private class Session
        {
            public Stream Stream;
            public int PacketSize = 4096;
            /// <summary>
            /// Set only from the login packet: no batch is ever run, so a USE statement leaves it
            /// unchanged here, whereas SQL Server switches the database and reports the switch with
            /// an ENVCHANGE token.
            /// </summary>
            public string Database = "master";
        }

        private void Serve(TcpClient Client)
        {
            using (Client)
            {
                var Session = new Session { Stream = Client.GetStream() };
                try
                {
                    byte Type;
                    byte[] Message;
                    while ((Message = ReadMessage(Session.Stream, out Type)) != null)
                    {
                        switch (Type)
                        {
                            case PacketPrelogin: Send(Session, Prelogin()); break;
                            case PacketLogin: Send(Session, Login(Session, Message)); break;
                            case PacketBatch: Send(Session, Answer(Session, Batch(Message), new Dictionary<string, object>(), false)); break;
                            case PacketRpc: Send(Session, Rpc(Session, Message)); break;
                            case PacketAttention: Send(Session, Done(0xFD, DoneAttention, 0)); break;
                            default: throw new InvalidDataException("Unsupported packet type " + Type);
                        }
                    }
                }
                catch (IOException) { }
                catch (Exception Ex) { Console.Error.WriteLine(Ex); }
            }
        }

        /// <summary>
        /// The payload of one message, its packets joined; null when the client has gone.
        /// </summary>
        private static byte[] ReadMessage(Stream Stream, out byte Type)
        {
            var Payload = new MemoryStream();
            Type = 0;
            while (true)
            {
                var Header = ReadExactly(Stream, 8);
                if (Header == null) return null;
                Type = Header[0];
                int Length = (Header[2] << 8) | Header[3];
                Payload.Write(ReadExactly(Stream, Length - 8), 0, Length - 8);
                // Status bit 0x01 ends the message; 0x08 (reset connection) needs nothing here,
                // since a session keeps no state between batches.
                if ((Header[1] & 0x01) != 0) return Payload.ToArray();
            }
        }

        private static byte[] ReadExactly(Stream Stream, int Count)
        {
            var Buffer = new byte[Count];
            int Read = 0;
            while (Read < Count)
            {
                int n = Stream.Read(Buffer, Read, Count - Read);
                if (n == 0)
                {
                    if (Read == 0) return null;
                    throw new IOException("Connection closed inside a packet");
                }
                Read += n;
            }
            return Buffer;
        }

        private static void Send(Session Session, byte[] Payload)
        {
            int Chunk = Session.PacketSize - 8;
            int Offset = 0;
            byte Id = 1;
            do
            {
                int Length = Math.Min(Chunk, Payload.Length - Offset);
                bool Last = Offset + Length >= Payload.Length;
                var Packet = new byte[Length + 8];
                Packet[0] = PacketReply;
                Packet[1] = (byte)(Last ? 0x01 : 0x00);
                Packet[2] = (byte)((Length + 8) >> 8);
                Packet[3] = (byte)(Length + 8);
                Packet[6] = Id++;
                Array.Copy(Payload, Offset, Packet, 8, Length);
                Session.Stream.Write(Packet, 0, Packet.Length);
                Offset += Length;
            } while (Offset < Payload.Length);
            Session.Stream.Flush();
        }

        private static byte[] Prelogin()
        {
            // Options VERSION, ENCRYPTION (not supported: the login then comes in clear) and MARS.
            var Options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 } };
            var Types = new byte[] { 0x00, 0x01, 0x04 };
            var Result = new MemoryStream();
            int Offset = Types.Length * 5 + 1;
            for (int i = 0; i < Types.Length; i++)
            {
                Result.WriteByte(Types[i]);
                Result.WriteByte((byte)(Offset >> 8)); Result.WriteByte((byte)Offset);
                Result.WriteByte(0); Result.WriteByte((byte)Options[i].Length);
                Offset += Options[i].Length;
            }
            Result.WriteByte(0xFF);
            foreach (var Option in Options) Result.Write(Option, 0, Option.Length);
            return Result.ToArray();
        }

        private static string LoginString(byte[] Login, int Position)
        {
            int Offset = BitConverter.ToUInt16(Login, Position), Length = BitConverter.ToUInt16(Login, Position + 2);
            return Encoding.Unicode.GetString(Login, Offset, Length * 2);
        }

        private byte[] Login(Session Session, byte[] Login)
        {
            var Tokens = new MemoryStream();
            // The password field is never read, so any user name with any password logs in here,
            // unlike SQL Server, which checks the credentials and fails a wrong login with error
            // 18456.
            var User = LoginString(Login, 40);
            // A Windows login (SSPI) is not served: only SQL logins with a user name.
            if ((Login[25] & 0x80) != 0 || User.Length == 0)
            {
                Error(Tokens, 18456, 14, "Login failed: this server takes SQL logins only (a User Id and Password).");
                Tokens.Write(Done(0xFD, DoneError, 0), 0, 13);
                return Tokens.ToArray();
            }
            int RequestedSize = BitConverter.ToInt32(Login, 8);
            // Any database name from the login is taken as given, with no check that it exists,
            // unlike SQL Server, which refuses a login to a database it cannot open.
            var Database = LoginString(Login, 68);
            if (Database.Length > 0) Session.Database = Database;

            EnvChange(Tokens, 1, Session.Database, "master");
            EnvChange(Tokens, 2, "us_english", "");
            var Body = new MemoryStream();
            Body.WriteByte(7);
            Body.WriteByte(5); Body.Write(Collation, 0, 5);
            Body.WriteByte(0);
            Token(Tokens, 0xE3, Body.ToArray());

            var Ack = new MemoryStream();
            Ack.WriteByte(1);
            Ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            BVarChar(Ack, "SQL Server stand-in");
            Ack.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
            Token(Tokens, 0xAD, Ack.ToArray());

            // Any requested size of at least 512 is accepted with no upper bound, unlike SQL
            // Server, which allows packet sizes up to 32767 only.
            if (RequestedSize >= 512) Session.PacketSize = RequestedSize;
            EnvChange(Tokens, 4, Session.PacketSize.ToString(), "4096");
            Tokens.Write(Done(0xFD, DoneFinal, 0), 0, 13);
            return Tokens.ToArray();
        }

        private static void Token(Stream Stream, byte Type, byte[] Body)
        {
            Stream.WriteByte(Type);
            Stream.WriteByte((byte)Body.Length); Stream.WriteByte((byte)(Body.Length >> 8));
            Stream.Write(Body, 0, Body.Length);
        }

        private static void EnvChange(Stream Stream, byte Type, string New, string Old)
        {
            var Body = new MemoryStream();
            Body.WriteByte(Type);
            BVarChar(Body, New);
            BVarChar(Body, Old);
            Token(Stream, 0xE3, Body.ToArray());
        }

        private static void BVarChar(Stream Stream, string Text)
        {
            Stream.WriteByte((byte)Text.Length);
            var Bytes = Encoding.Unicode.GetBytes(Text);
            Stream.Write(Bytes, 0, Bytes.Length);
        }

        private static void UsVarChar(Stream Stream, string Text)
        {
            Stream.WriteByte((byte)Text.Length); Stream.WriteByte((byte)(Text.Length >> 8));
            var Bytes = Encoding.Unicode.GetBytes(Text);
            Stream.Write(Bytes, 0, Bytes.Length);
        }

        private static void Error(Stream Stream, int Number, byte Class, string Message)
        {
            var Body = new MemoryStream();
            Body.Write(BitConverter.GetBytes(Number), 0, 4);
            Body.WriteByte(1);
            Body.WriteByte(Class);
            UsVarChar(Body, Message);
            BVarChar(Body, "STANDIN");
            BVarChar(Body, "");
            Body.Write(BitConverter.GetBytes(1), 0, 4);
            Token(Stream, 0xAA, Body.ToArray());
        }

        private static byte[] Done(byte Type, ushort Status, long Count)
        {
            var Result = new byte[13];
            Result[0] = Type;
            BitConverter.GetBytes(Status).CopyTo(Result, 1);
            BitConverter.GetBytes(Count).CopyTo(Result, 5);
            return Result;
        }

        /// <summary>
        /// Skips ALL_HEADERS, whose first four bytes give its whole length.
        /// </summary>
        private static int SkipHeaders(byte[] Message)
        {
            return BitConverter.ToInt32(Message, 0);
        }

        private static string Batch(byte[] Message)
        {
            int Start = SkipHeaders(Message);
            return Encoding.Unicode.GetString(Message, Start, Message.Length - Start);
        }

        /// <summary>
        /// sp_executesql: its statement and parameters; a named procedure: its name and parameters.
        /// </summary>
        private byte[] Rpc(Session Session, byte[] Message)
        {
            var Reader = new BinaryReader(new MemoryStream(Message));
            Reader.BaseStream.Position = SkipHeaders(Message);
            int NameLength = Reader.ReadUInt16();
            string Procedure = NameLength == 0xFFFF ? (Reader.ReadUInt16() == 10 ? "sp_executesql" : "unknown") : Encoding.Unicode.GetString(Reader.ReadBytes(NameLength * 2));
            Reader.ReadUInt16();
            var Values = new List<KeyValuePair<string, object>>();
            while (Reader.BaseStream.Position < Reader.BaseStream.Length)
            {
                var Name = Encoding.Unicode.GetString(Reader.ReadBytes(Reader.ReadByte() * 2));
                Reader.ReadByte();
                Values.Add(new KeyValuePair<string, object>(Name.TrimStart('@').ToLowerInvariant(), ReadValue(Reader)));
            }
            string Text = Procedure;
            if (Procedure == "sp_executesql")
            {
                // The statement and the parameter declarations come first, unnamed or named.
                Text = Convert.ToString(Values[0].Value);
                Values = Values.Skip(2).ToList();
            }
            var Parameters = new Dictionary<string, object>();
            foreach (var Pair in Values) Parameters[Pair.Key] = Pair.Value;
            return Answer(Session, Text, Parameters, true);
        }

        private static object ReadValue(BinaryReader Reader)
        {
            byte Type = Reader.ReadByte();
            switch (Type)
            {
                case 0x26: // INTN
                {
                    Reader.ReadByte();
                    int Length = Reader.ReadByte();
                    switch (Length)
                    {
                        case 0: return null;
                        case 1: return (int)Reader.ReadByte();
                        case 2: return (int)Reader.ReadInt16();
                        case 4: return Reader.ReadInt32();
                        default: return Reader.ReadInt64();
                    }
                }
                case 0x68: // BITN
                    Reader.ReadByte();
                    return Reader.ReadByte() == 0 ? null : (object)(Reader.ReadByte() != 0);
                case 0x6D: // FLTN
                {
                    Reader.ReadByte();
                    int Length = Reader.ReadByte();
                    return Length == 0 ? null : Length == 4 ? (object)(double)Reader.ReadSingle() : Reader.ReadDouble();
                }
                case 0x6F: // DATETIMN
                {
                    Reader.ReadByte();
                    if (Reader.ReadByte() == 0) return null;
                    int Days = Reader.ReadInt32();
                    uint Ticks = Reader.ReadUInt32();
                    return BaseDate.AddDays(Days).AddMilliseconds(Math.Round(Ticks * 10 / 3.0));
                }
                case 0x2A: // DATETIME2N
                {
                    int Scale = Reader.ReadByte();
                    int Length = Reader.ReadByte();
                    if (Length == 0) return null;
                    var Bytes = Reader.ReadBytes(Length);
                    long Time = 0;
                    for (int i = Length - 4; i >= 0; i--) Time = (Time << 8) | Bytes[i];
                    int Days = Bytes[Length - 3] | (Bytes[Length - 2] << 8) | (Bytes[Length - 1] << 16);
                    return new DateTime(1, 1, 1).AddDays(Days).AddTicks(Time * (long)Math.Pow(10, 7 - Scale));
                }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                {
                    int MaxLength = Reader.ReadUInt16();
                    Reader.ReadBytes(5);
                    var Encoding = Type == 0xA7 ? System.Text.Encoding.GetEncoding(1252) : System.Text.Encoding.Unicode;
                    if (MaxLength == 0xFFFF)
                    {
                        var Bytes = ReadPlp(Reader);
                        return Bytes == null ? null : Encoding.GetString(Bytes);
                    }
                    int Length = Reader.ReadUInt16();
                    return Length == 0xFFFF ? null : Encoding.GetString(Reader.ReadBytes(Length));
                }
                case 0x63: // NTEXT
                {
                    Reader.ReadInt32();
                    Reader.ReadBytes(5);
                    int Length = Reader.ReadInt32();
                    return Length < 0 ? null : Encoding.Unicode.GetString(Reader.ReadBytes(Length));
                }
                case 0x24: // GUID
                {
                    Reader.ReadByte();
                    int Length = Reader.ReadByte();
                    return Length == 0 ? null : (object)new Guid(Reader.ReadBytes(16));
                }
                default:
                    throw new InvalidDataException("Unsupported parameter type 0x" + Type.ToString("X2"));
            }
        }

        private static byte[] ReadPlp(BinaryReader Reader)
        {
            if (Reader.ReadUInt64() == ulong.MaxValue) return null;
            var Bytes = new MemoryStream();
            int Chunk;
            while ((Chunk = Reader.ReadInt32()) != 0) Bytes.Write(Reader.ReadBytes(Chunk), 0, Chunk);
            return Bytes.ToArray();
        }

        private byte[] Answer(Session Session, string Text, IDictionary<string, object> Parameters, bool Procedure)
        {
            var Tokens = new MemoryStream();
            byte DoneType = Procedure ? (byte)0xFF : (byte)0xFD;
            var Answer = _Answers.Find(Text, Parameters, Session.Database);
            if (Answer == null || Answer.ErrorMessage != null)
            {
                if (Answer == null) Console.Error.WriteLine("No answer for: " + Text.Trim());
                // Every statement without an answer gets error 208 with a message that names no
                // object, whereas SQL Server puts the object's name in that message and raises
                // other errors for other failures.
                Error(Tokens, Answer == null ? 208 : Answer.ErrorNumber, 16, Answer == null ? "Invalid object name." : Answer.ErrorMessage);
                Tokens.Write(Done(DoneType, (ushort)(DoneError | (Procedure ? DoneMore : DoneFinal)), 0), 0, 13);
            }
            else
            {
                for (int i = 0; i < Answer.ResultSets.Count; i++)
                {
                    WriteResultSet(Tokens, Answer.ResultSets[i]);
                    bool More = Procedure || i < Answer.ResultSets.Count - 1;
                    Tokens.Write(Done(DoneType, (ushort)(DoneCount | (More ? DoneMore : DoneFinal)), Answer.ResultSets[i].Rows.Count), 0, 13);
                }
                if (Answer.ResultSets.Count == 0 && !Procedure)
                    Tokens.Write(Done(0xFD, DoneFinal, 0), 0, 13);
            }
            if (Procedure)
            {
                // Every RPC reports a return status of 0, whatever answer was sent, unlike SQL
                // Server, which returns the value the procedure itself returned.
                Tokens.WriteByte(0x79);
                Tokens.Write(BitConverter.GetBytes(0), 0, 4);
                Tokens.Write(Done(0xFE, Answer == null || Answer.ErrorMessage != null ? DoneError : DoneFinal, 0), 0, 13);
            }
            return Tokens.ToArray();
        }

        private static void WriteResultSet(Stream Stream, ResultSet Set)
        {
            var Writer = new BinaryWriter(Stream);
            Writer.Write((byte)0x81);
            Writer.Write((ushort)Set.Columns.Count);
            foreach (var Column in Set.Columns)
            {
                Writer.Write(0);
                Writer.Write((ushort)0x0001);
                switch (Column.Type)
                {
                    case "bit": Writer.Write(new byte[] { 0x68, 1 }); break;
                    case "tinyint": Writer.Write(new byte[] { 0x26, 1 }); break;
                    case "smallint": Writer.Write(new byte[] { 0x26, 2 }); break;
                    case "int": Writer.Write(new byte[] { 0x26, 4 }); break;
                    case "bigint": Writer.Write(new byte[] { 0x26, 8 }); break;
                    case "float": Writer.Write(new byte[] { 0x6D, 8 }); break;
                    case "datetime": Writer.Write(new byte[] { 0x6F, 8 }); break;
                    case "uniqueidentifier": Writer.Write(new byte[] { 0x24, 16 }); break;
                    case "varbinary": Writer.Write((byte)0xA5); Writer.Write((ushort)8000); break;
                    case "nvarchar": Writer.Write((byte)0xE7); Writer.Write((ushort)8000); Writer.Write(Collation); break;
                }
                Writer.Write((byte)Column.Name.Length);
                Writer.Write(Encoding.Unicode.GetBytes(Column.Name));
            }
            foreach (var Row in Set.Rows)
            {
                Writer.Write((byte)0xD1);
                for (int i = 0; i < Row.Length; i++)
                    WriteValue(Writer, Set.Columns[i].Type, Row[i]);
            }
            Writer.Flush();
        }

        private static void WriteValue(BinaryWriter Writer, string Type, object Value)
        {
            if (Value == null)
            {
                if (Type == "nvarchar" || Type == "varbinary") Writer.Write((ushort)0xFFFF);
                else Writer.Write((byte)0);
                return;
            }
            switch (Type)
            {
                case "bit": Writer.Write((byte)1); Writer.Write((byte)((bool)Value ? 1 : 0)); break;
                case "tinyint": Writer.Write((byte)1); Writer.Write((byte)Value); break;
                case "smallint": Writer.Write((byte)2); Writer.Write((short)Value); break;
                case "int": Writer.Write((byte)4); Writer.Write((int)Value); break;
                case "bigint": Writer.Write((byte)8); Writer.Write((long)Value); break;
                case "float": Writer.Write((byte)8); Writer.Write((double)Value); break;
                case "datetime":
                {
                    var Date = (DateTime)Value;
                    Writer.Write((byte)8);
                    Writer.Write((Date.Date - BaseDate).Days);
                    Writer.Write((uint)Math.Round((Date - Date.Date).TotalMilliseconds * 3 / 10));
                    break;
                }
                case "uniqueidentifier": Writer.Write((byte)16); Writer.Write(((Guid)Value).ToByteArray()); break;
                case "varbinary": Writer.Write((ushort)((byte[])Value).Length); Writer.Write((byte[])Value); break;
                case "nvarchar":
                {
                    var Bytes = Encoding.Unicode.GetBytes((string)Value);
                    Writer.Write((ushort)Bytes.Length);
                    Writer.Write(Bytes);
                    break;
                }
            }
        }
    }
}
