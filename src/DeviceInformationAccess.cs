using System.Net;
using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Holds the terminal's resolved address, port, bus address and identification mode. Settable
    /// only within this assembly.
    /// </summary>
    public class DeviceInformationAccess : IDeviceInformationAccess
    {
        public IPAddress IpAddress { get; internal set; }
        public int TcpPort { get; internal set; }
        public byte Address { get; internal set; }
        public bool UseFIUIdentification { get; internal set; }
    }
}
