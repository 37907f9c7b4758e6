using System;
using System.Net.Sockets;
using System.Text;

namespace LORRIVEX.Comms.AccessEngine.Telnet
{
    /// <summary>
    /// A small telnet client over TCP: it logs in, sends lines and reads the text the server sends,
    /// with the option negotiation answered and removed from that text.
    /// </summary>
    internal class TelnetClient : IDisposable
    {
        /// <summary>
        /// TerminatedRead gives up after this long without the terminator and returns what arrived.
        /// </summary>
        private const int TerminatedReadTimeoutMs = 30000;
        /// <summary>
        /// Read waits this long for the first bytes before it returns.
        /// </summary>
        private const int ReadWaitMs = 100;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly StringBuilder _text = new StringBuilder();
        private readonly byte[] _buffer = new byte[1024];
        /// <summary>
        /// Negotiation parser state: 0 text, 1 after IAC, 2 after IAC and a verb (waiting for the option).
        /// </summary>
        private int _state;
        private Commands _verb;

        public TelnetClient(string host, int port)
        {
            _client = new TcpClient(host, port);
            _stream = _client.GetStream();
        }

        /// <summary>
        /// Answers the login and password prompts; true once the command prompt follows in time.
        /// </summary>
        public bool Login(string user, string password, int timeoutMs)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            if (Take("login:", StringComparison.OrdinalIgnoreCase, deadline) == null)
                return false;
            WriteLine(user);
            if (Take("password:", StringComparison.OrdinalIgnoreCase, deadline) == null)
                return false;
            WriteLine(password);
            return Take(">", StringComparison.Ordinal, deadline) != null;
        }

        /// <summary>
        /// Sends the text and a line end.
        /// </summary>
        public void WriteLine(string text)
        {
            Send(Encoding.ASCII.GetBytes(text + "\r\n"));
        }

        /// <summary>
        /// Returns the text up to and including the terminator, or what arrived when it does not come.
        /// </summary>
        public string TerminatedRead(string terminator)
        {
            string read = Take(terminator, StringComparison.Ordinal, DateTime.UtcNow.AddMilliseconds(TerminatedReadTimeoutMs));
            return read ?? TakeAll();
        }

        /// <summary>
        /// Returns the text that has arrived, waiting briefly for the first bytes.
        /// </summary>
        public string Read()
        {
            if (Fill(ReadWaitMs))
            {
                while (_client.Available > 0 && Fill(0))
                {
                }
            }
            return TakeAll();
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Waits until the text holds the marker, then removes and returns the text up to and including
        /// it; null when the deadline passes or the connection closes first.
        /// </summary>
        private string Take(string marker, StringComparison comparison, DateTime deadline)
        {
            while (true)
            {
                int index = _text.ToString().IndexOf(marker, comparison);
                if (index >= 0)
                {
                    string read = _text.ToString(0, index + marker.Length);
                    _text.Remove(0, read.Length);
                    return read;
                }
                int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0 || !Fill(left))
                    return null;
            }
        }

        private string TakeAll()
        {
            string read = _text.ToString();
            _text.Clear();
            return read;
        }

        /// <summary>
        /// Waits up to waitMs for bytes and reads them; false on timeout or when the connection closed.
        /// </summary>
        private bool Fill(int waitMs)
        {
            if (!_client.Client.Poll(waitMs * 1000, SelectMode.SelectRead))
                return false;
            int count = _stream.Read(_buffer, 0, _buffer.Length);
            for (int i = 0; i < count; i++)
                Parse(_buffer[i]);
            return count > 0;
        }

        private void Parse(byte b)
        {
            if (_state == 0)
            {
                if (b == (byte)Commands.InterpretAsCommand)
                    _state = 1;
                else if (b != 0)
                    _text.Append((char)b);
            }
            else if (_state == 1)
            {
                // IAC IAC is a data byte 255; any other command but a negotiation verb is dropped.
                if (b == (byte)Commands.InterpretAsCommand)
                    _text.Append((char)b);
                _state = b >= (byte)Commands.Will && b <= (byte)Commands.Dont ? 2 : 0;
                _verb = (Commands)b;
            }
            else
            {
                _state = 0;
                Answer(_verb, b);
            }
        }

        /// <summary>
        /// Agrees to SuppressGoAhead and refuses every other option. DONT and WONT need no answer:
        /// nothing but SuppressGoAhead is ever turned on, and turning it off changes nothing here.
        /// </summary>
        private void Answer(Commands verb, byte option)
        {
            bool agree = option == (byte)Options.SuppressGoAhead;
            if (verb == Commands.Do)
                Send(new byte[] { (byte)Commands.InterpretAsCommand, (byte)(agree ? Commands.Will : Commands.Wont), option });
            else if (verb == Commands.Will)
                Send(new byte[] { (byte)Commands.InterpretAsCommand, (byte)(agree ? Commands.Do : Commands.Dont), option });
        }

        private void Send(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }
    }
}
