using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Holds how the writer is reached (COM port or serial number) and its keys. Settable only
    /// within this assembly.
    /// </summary>
    public class DeviceInformationCardReader : IDeviceInformationCardReader
    {
        public bool AutoScan { get; internal set; }
        public byte ComPort { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string MasterKey { get; internal set; }
        public byte LockerSegmentBlock { get; internal set; }
        public string RemoteLocation { get; internal set; }
        public uint RemotePort { get; internal set; }
    }
}
