using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Holds the terminal's endpoint, bus address and online flag. Settable only within this
    /// assembly.
    /// </summary>
    public class DeviceInformationFunline : IDeviceInformationFunline
    {
        public string RemoteLocation { get; internal set; }
        public int TcpPort { get; internal set; }
        public byte Address { get; internal set; }
        public bool IsOnline { get; internal set; }
    }
}
