// Stand-in for the outside LORRIVEX.Comms communication libraries (TCPIP, Serial); it is not
// those libraries. TCP_Client is a real TCP client; Serial_Client only holds its settings,
// since this machine has no serial ports.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace LORRIVEX.Comms
{
    public interface ICommunication
    {
        bool IsOpen { get; }

        bool Open();

        void Close();
    }
}

namespace LORRIVEX.Comms.TCPIP
{
    public static class DNSResolver
    {
        public static IPAddress GetHostEntryIP4(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }

            return Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork);
        }
    }

    public class TCP_Client : ICommunication
    {
        private TcpClient _client;

        public TCP_Client()
        {
            OpenTimeout = 5000;
        }

        public TCP_Client(string remoteLocation, int port) : this()
        {
            RemoteLocation = remoteLocation;
            Port = port;
        }

        public string RemoteLocation { get; set; }

        public int Port { get; set; }

        public int OpenTimeout { get; set; }

        public bool IsOpen
        {
            get { return _client != null && _client.Connected; }
        }

        public bool Open()
        {
            Close();
            try
            {
                _client = new TcpClient(AddressFamily.InterNetwork);
                if (!_client.ConnectAsync(DNSResolver.GetHostEntryIP4(RemoteLocation), Port).Wait(OpenTimeout))
                {
                    Close();
                }
            }
            catch (Exception)
            {
                Close();
            }

            return IsOpen;
        }

        public void Close()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}

namespace LORRIVEX.Comms.Serial
{
    public class Serial_Client : ICommunication
    {
        public int PortNumber { get; set; }

        public int BaudRate { get; set; }

        public bool IsOpen { get; private set; }

        public bool Open()
        {
            IsOpen = PortNumber > 0;
            return IsOpen;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }
}
