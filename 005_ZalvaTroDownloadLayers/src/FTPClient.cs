using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace FTPClient
{
    /// <summary>
    /// Who opens the data connection: the server (Active, after a PORT command) or the client
    /// (Passive, to the address a PASV reply gives).
    /// </summary>
    public enum FTPMode
    {
        Active,
        Passive
    }

    public enum FTPFileTransferType
    {
        ASCII,
        Binary
    }

    /// <summary>
    /// One FTP control connection (RFC 959). Each call sends its commands and waits for the reply;
    /// a reply the command does not expect throws an IOException whose message is the raw reply
    /// text, so it starts with the three-digit code ("550 ..." for a missing file). Calls from
    /// several threads are run one at a time.
    /// </summary>
    public class FTPConnection
    {
        private static readonly Regex PassiveReply = new Regex(@"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)", RegexOptions.Compiled);

        private readonly object _lock = new object();
        private TcpClient _control;
        private StreamReader _reader;
        private Stream _stream;
        private FTPMode _mode;

        /// <summary>
        /// Milliseconds a read or write on the control or data connection may wait.
        /// </summary>
        private const int SocketTimeout = 60000;

        public void Open(string host, int port, string userName, string password, FTPMode mode)
        {
            lock (_lock)
            {
                CloseCore();
                _mode = mode;
                _control = new TcpClient { ReceiveTimeout = SocketTimeout, SendTimeout = SocketTimeout };
                _control.Connect(host, port);
                _stream = _control.GetStream();
                _reader = new StreamReader(_stream, Encoding.UTF8);

                Expect(ReadReply(), 220);

                string reply = Command("USER " + (string.IsNullOrEmpty(userName) ? "anonymous" : userName));
                if (Code(reply) == 331)
                {
                    reply = Command("PASS " + (password ?? string.Empty));
                }
                Expect(reply, 230, 202);
            }
        }

        /// <summary>
        /// Says goodbye when the connection is still up; closing a closed connection does nothing.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                if (_control != null && _control.Connected)
                {
                    try
                    {
                        Command("QUIT");
                    }
                    catch (IOException)
                    {
                    }
                }
                CloseCore();
            }
        }

        public void DeleteFile(string path)
        {
            lock (_lock)
            {
                Expect(Command("DELE " + path), 250);
            }
        }

        public void SetCurrentDirectory(string dir)
        {
            lock (_lock)
            {
                Expect(Command(dir == ".." ? "CDUP" : "CWD " + dir), 250, 200);
            }
        }

        /// <summary>
        /// The working directory, as the quoted path of the PWD reply (257 "/a/b").
        /// </summary>
        public string GetCurrentDirectory()
        {
            lock (_lock)
            {
                string reply = Expect(Command("PWD"), 257);
                int start = reply.IndexOf('"'), end = reply.LastIndexOf('"');
                if (end <= start)
                {
                    throw new IOException(reply);
                }
                return reply.Substring(start + 1, end - start - 1).Replace("\"\"", "\"");
            }
        }

        public void MakeDir(string dir)
        {
            lock (_lock)
            {
                Expect(Command("MKD " + dir), 257, 250);
            }
        }

        public void RenameFile(string oldName, string newName)
        {
            lock (_lock)
            {
                Expect(Command("RNFR " + oldName), 350);
                Expect(Command("RNTO " + newName), 250);
            }
        }

        /// <summary>
        /// The lines of a LIST of the current directory, as the server writes them.
        /// </summary>
        public string[] Dir()
        {
            lock (_lock)
            {
                var buffer = new MemoryStream();
                Transfer("LIST", FTPFileTransferType.ASCII, data => data.CopyTo(buffer));
                var lines = new List<string>();
                using (var reader = new StringReader(Encoding.UTF8.GetString(buffer.ToArray())))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                        {
                            lines.Add(line);
                        }
                    }
                }
                return lines.ToArray();
            }
        }

        /// <summary>
        /// Writes the remote file into stream, which is left open.
        /// </summary>
        public void GetStream(string remotePath, Stream stream, FTPFileTransferType transferType)
        {
            lock (_lock)
            {
                Transfer("RETR " + remotePath, transferType, data => data.CopyTo(stream));
                stream.Flush();
            }
        }

        /// <summary>
        /// Stores what is left of stream, from its current position, as the remote file.
        /// </summary>
        public void SendStream(Stream stream, string remotePath, FTPFileTransferType transferType)
        {
            lock (_lock)
            {
                Transfer("STOR " + remotePath, transferType, data => stream.CopyTo(data));
            }
        }

        /// <summary>
        /// Sets the type, opens the data connection the mode calls for, sends the command and
        /// moves the data; the server's closing reply must be 226 or 250.
        /// </summary>
        private void Transfer(string command, FTPFileTransferType transferType, Action<Stream> move)
        {
            EnsureOpen();
            Expect(Command(transferType == FTPFileTransferType.Binary ? "TYPE I" : "TYPE A"), 200);

            if (_mode == FTPMode.Passive)
            {
                IPEndPoint endPoint = ParsePassiveReply(Expect(Command("PASV"), 227));
                using (var data = new TcpClient { ReceiveTimeout = SocketTimeout, SendTimeout = SocketTimeout })
                {
                    data.Connect(endPoint);
                    Expect(Command(command), 150, 125);
                    using (Stream dataStream = data.GetStream())
                    {
                        move(dataStream);
                    }
                }
            }
            else
            {
                var localAddress = ((IPEndPoint)_control.Client.LocalEndPoint).Address;
                var listener = new TcpListener(localAddress, 0);
                listener.Start();
                try
                {
                    var local = (IPEndPoint)listener.LocalEndpoint;
                    byte[] address = local.Address.GetAddressBytes();
                    Expect(Command($"PORT {address[0]},{address[1]},{address[2]},{address[3]},{local.Port >> 8},{local.Port & 0xFF}"), 200);
                    Expect(Command(command), 150, 125);
                    using (TcpClient data = listener.AcceptTcpClient())
                    using (Stream dataStream = data.GetStream())
                    {
                        move(dataStream);
                    }
                }
                finally
                {
                    listener.Stop();
                }
            }

            Expect(ReadReply(), 226, 250);
        }

        private static IPEndPoint ParsePassiveReply(string reply)
        {
            Match match = PassiveReply.Match(reply);
            if (!match.Success)
            {
                throw new IOException(reply);
            }
            int part(int i) => int.Parse(match.Groups[i].Value);
            var address = new IPAddress(new[] { (byte)part(1), (byte)part(2), (byte)part(3), (byte)part(4) });
            return new IPEndPoint(address, part(5) * 256 + part(6));
        }

        private string Command(string command)
        {
            EnsureOpen();
            byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
            return ReadReply();
        }

        /// <summary>
        /// Reads one reply; a multi-line reply ("123-...") ends at the line "123 ...", and the
        /// whole text is returned.
        /// </summary>
        private string ReadReply()
        {
            string line = _reader.ReadLine() ?? throw new IOException("421 Connection closed by the server.");
            if (line.Length > 3 && line[3] == '-')
            {
                string end = line.Substring(0, 3) + " ";
                var text = new StringBuilder(line);
                string next;
                do
                {
                    next = _reader.ReadLine() ?? throw new IOException("421 Connection closed by the server.");
                    text.Append('\n').Append(next);
                }
                while (!next.StartsWith(end, StringComparison.Ordinal));
                return text.ToString();
            }
            return line;
        }

        private static int Code(string reply)
        {
            return reply.Length >= 3 && int.TryParse(reply.Substring(0, 3), out int code) ? code : 0;
        }

        private static string Expect(string reply, params int[] codes)
        {
            if (Array.IndexOf(codes, Code(reply)) < 0)
            {
                throw new IOException(reply);
            }
            return reply;
        }

        private void EnsureOpen()
        {
            if (_control == null || !_control.Connected)
            {
                throw new InvalidOperationException("The FTP connection is not open.");
            }
        }

        private void CloseCore()
        {
            _reader?.Dispose();
            _reader = null;
            _stream = null;
            _control?.Close();
            _control = null;
        }
    }
}
