/*
 * Holds a device's remote location and port, which can only be set from within this assembly.
 */
using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    public class DeviceInformationGATIO055 : IDeviceInformationGATIO055
    {
        public string RemoteLocation { get; internal set; }
        public uint RemotePort { get; internal set; }
    }
}
