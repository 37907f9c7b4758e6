/*
 * Holds a device's serial number, locker segment block, remote location and port; internal setters
 * mean only this assembly can assign these values.
 */
using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    public class DeviceInformationNetWriter : IDeviceInformationNetWriter
    {
        public string SerialNumber { get; internal set; }
        public byte LockerSegmentBlock { get; internal set; }
        public string RemoteLocation { get; internal set; }
        public uint RemotePort { get; internal set; }
    }
}
