// Stand-in for SQL Server, which can't be had here: a TDS listener on a loopback port that real
// SqlClient logs into. It executes no SQL. Each statement it receives (with its parameter values
// for parameterized RPC calls such as sp_executesql) is appended to a journal file; statements of
// a transaction reach the journal only when it commits. Every statement is answered with one
// affected row.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// A TDS 7.4 listener that journals the statements it is sent.
    /// </summary>
    public class TdsServer
    {
        private TcpListener _listener;
        private int _port;
        private readonly string _journalPath;
        private readonly object _journalLock = new object();

        /// <summary>
        /// The port the listener is bound to (the one first given when 0 was asked for); a restart
        /// keeps it.
        /// </summary>
        public int Port
        {
            get { return _port; }
        }

        public TdsServer(int port, string journalPath)
        {
            _journalPath = journalPath;
            _port = port;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            List<string> transaction = null;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: version 0.0.0, encryption not supported
                                Send(stream, new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 0, 0, 0, 0, 0, 0, 2 });
                                break;
                            case 0x10: // LOGIN7
                                // Any login is accepted without checking the user or password,
                                // whereas SQL Server rejects credentials it does not know.
                                Send(stream, Concat(EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[0]), LoginAck(), Done(0, 0)));
                                break;
                            case 0x01: // SQL batch
                                // The batch text is journaled as sent and never parsed. A BEGIN
                                // TRANSACTION or COMMIT written in SQL therefore opens or closes
                                // nothing here, as it would on SQL Server; only transaction
                                // manager requests do.
                                Record(ref transaction, Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)));
                                Send(stream, Done(0x10, 1));
                                break;
                            case 0x03: // RPC
                                Record(ref transaction, ReadRpc(message, HeadersLength(message)));
                                Send(stream, Done(0x10, 1));
                                break;
                            case 0x0E: // transaction manager request
                                Send(stream, Concat(Transact(ref transaction, BitConverter.ToUInt16(message, HeadersLength(message))), Done(0, 0)));
                                break;
                            default: // attention and anything else
                                Send(stream, Done(0x20, 0));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        #region Journal

        private void Record(ref List<string> transaction, string entry)
        {
            if (transaction != null)
            {
                transaction.Add(entry);
            }
            else
            {
                Append(new[] { entry });
            }
        }

        private byte[] Transact(ref List<string> transaction, int request)
        {
            // Every transaction gets the same descriptor, 1, whereas SQL Server hands out a
            // distinct one for each transaction.
            byte[] descriptor = BitConverter.GetBytes(1L);
            switch (request)
            {
                case 5: // begin
                    transaction = new List<string>();
                    return EnvChange(8, descriptor, new byte[0]);
                case 7: // commit
                    if (transaction != null)
                    {
                        Append(transaction);
                    }
                    transaction = null;
                    return EnvChange(9, new byte[0], descriptor);
                // Every request other than begin and commit, including a save point, ends the
                // transaction and drops its pending statements. SQL Server rolls back only on a
                // rollback request and keeps the transaction open after a save.
                default: // rollback
                    transaction = null;
                    return EnvChange(10, new byte[0], descriptor);
            }
        }

        private void Append(IEnumerable<string> entries)
        {
            lock (_journalLock)
            {
                foreach (string entry in entries)
                {
                    File.AppendAllText(_journalPath, entry + Environment.NewLine + "GO" + Environment.NewLine);
                }
            }
        }

        #endregion

        #region Reading

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }

        /// <summary>
        /// Length of the ALL_HEADERS block that starts batch, RPC and transaction requests.
        /// </summary>
        private static int HeadersLength(byte[] message)
        {
            return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        }

        /// <summary>
        /// Renders an RPC request as its statement followed by one comment line per parameter.
        /// </summary>
        private static string ReadRpc(byte[] message, int position)
        {
            int nameLength = BitConverter.ToUInt16(message, position);
            position += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                procedure = BitConverter.ToUInt16(message, position) == 10 ? "sp_executesql" : "proc " + BitConverter.ToUInt16(message, position);
                position += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
                position += nameLength * 2;
            }
            position += 2; // option flags

            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            while (position < message.Length)
            {
                int length = message[position++];
                string name = Encoding.Unicode.GetString(message, position, length * 2);
                position += length * 2 + 1; // name and status flags
                parameters.Add(new KeyValuePair<string, string>(name, ReadValue(message, ref position)));
            }

            StringBuilder text = new StringBuilder();
            int first = 0;
            if (procedure == "sp_executesql" && parameters.Count > 0)
            {
                text.Append(Unquote(parameters[0].Value));
                first = Math.Min(2, parameters.Count);
            }
            else
            {
                text.Append("EXEC ").Append(procedure);
            }
            for (int i = first; i < parameters.Count; i++)
            {
                text.Append(Environment.NewLine).Append("-- ").Append(parameters[i].Key).Append(" = ").Append(parameters[i].Value);
            }
            return text.ToString();
        }

        private static string Unquote(string literal)
        {
            return literal.StartsWith("N'") ? literal.Substring(2, literal.Length - 3).Replace("''", "'") : literal;
        }

        /// <summary>
        /// Reads one TYPE_INFO and value, and renders the value as a SQL literal.
        /// </summary>
        private static string ReadValue(byte[] message, ref int position)
        {
            byte type = message[position++];
            switch (type)
            {
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                    {
                        bool unicode = type == 0xE7 || type == 0xEF;
                        int maxLength = BitConverter.ToUInt16(message, position);
                        position += 2 + 5; // max length and collation
                        byte[] bytes = maxLength == 0xFFFF ? ReadPlp(message, ref position) : ReadShortLength(message, ref position);
                        if (bytes == null)
                        {
                            return "NULL";
                        }
                        string value = unicode ? Encoding.Unicode.GetString(bytes) : Encoding.UTF8.GetString(bytes);
                        return (unicode ? "N'" : "'") + value.Replace("'", "''") + "'";
                    }
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                    {
                        int maxLength = BitConverter.ToUInt16(message, position);
                        position += 2;
                        return Hex(maxLength == 0xFFFF ? ReadPlp(message, ref position) : ReadShortLength(message, ref position));
                    }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        position += 3; // length, precision and scale
                        return Hex(ReadByteLength(message, ref position));
                    }
                case 0x29: // TIMEN
                case 0x2A: // DATETIME2N
                case 0x2B: // DATETIMEOFFSETN
                    position++; // scale
                    return Hex(ReadByteLength(message, ref position));
                case 0x28: // DATEN
                    return Hex(ReadByteLength(message, ref position));
                default: // INTN, BITN, FLTN, GUID, DATETIMEN, MONEYN: a max length byte, then the value
                    {
                        position++;
                        byte[] bytes = ReadByteLength(message, ref position);
                        if (bytes == null)
                        {
                            return "NULL";
                        }
                        switch (type)
                        {
                            case 0x26: // INTN
                                return bytes.Length == 1 ? bytes[0].ToString() : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0).ToString() : bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0).ToString() : BitConverter.ToInt64(bytes, 0).ToString();
                            case 0x68: // BITN
                                return bytes[0].ToString();
                            case 0x6D: // FLTN
                                return bytes.Length == 4 ? BitConverter.ToSingle(bytes, 0).ToString(System.Globalization.CultureInfo.InvariantCulture) : BitConverter.ToDouble(bytes, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            case 0x24: // GUID
                                return "'" + new Guid(bytes) + "'";
                            default:
                                return Hex(bytes);
                        }
                    }
            }
        }

        private static byte[] ReadByteLength(byte[] message, ref int position)
        {
            int length = message[position++];
            return Take(message, ref position, length == 0 ? -1 : length);
        }

        private static byte[] ReadShortLength(byte[] message, ref int position)
        {
            int length = BitConverter.ToUInt16(message, position);
            position += 2;
            return Take(message, ref position, length == 0xFFFF ? -1 : length);
        }

        private static byte[] ReadPlp(byte[] message, ref int position)
        {
            long total = BitConverter.ToInt64(message, position);
            position += 8;
            if (total == -1)
            {
                return null;
            }
            MemoryStream value = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(message, position)) != 0)
            {
                value.Write(message, position + 4, chunk);
                position += 4 + chunk;
            }
            position += 4;
            return value.ToArray();
        }

        private static byte[] Take(byte[] message, ref int position, int length)
        {
            if (length < 0)
            {
                return null;
            }
            byte[] bytes = new byte[length];
            Array.Copy(message, position, bytes, 0, length);
            position += length;
            return bytes;
        }

        private static string Hex(byte[] bytes)
        {
            return bytes == null ? "NULL" : "0x" + BitConverter.ToString(bytes).Replace("-", "");
        }

        #endregion

        #region Writing

        private static void Send(Stream stream, byte[] payload)
        {
            byte[] packet = new byte[payload.Length + 8];
            packet[0] = 0x04; // tabular result
            packet[1] = 0x01; // end of message
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            Array.Copy(payload, 0, packet, 8, payload.Length);
            stream.Write(packet, 0, packet.Length);
        }

        private static byte[] EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            return Token(0xE3, Concat(new[] { type, (byte)newValue.Length }, newValue, new[] { (byte)oldValue.Length }, oldValue));
        }

        private static byte[] LoginAck()
        {
            byte[] name = Encoding.Unicode.GetBytes("SqlServerStandIn");
            return Token(0xAD, Concat(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) }, name, new byte[] { 10, 0, 0, 0 }));
        }

        private static byte[] Done(ushort status, long count)
        {
            return Concat(new byte[] { 0xFD }, BitConverter.GetBytes(status), new byte[2], BitConverter.GetBytes(count));
        }

        private static byte[] Token(byte token, byte[] data)
        {
            return Concat(new[] { token }, BitConverter.GetBytes((ushort)data.Length), data);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            MemoryStream result = new MemoryStream();
            foreach (byte[] part in parts)
            {
                result.Write(part, 0, part.Length);
            }
            return result.ToArray();
        }

        #endregion
    }
}
