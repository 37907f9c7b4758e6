/*
 * Holds a mobile terminal's device identifier, which is fixed at construction because its setter
 * is private; no other state or behaviour is defined.
 */
using LORRIVEX.Comms.AccessEngine.Managers.DeviceScanner;
using LORRIVEX.Comms.DeviceConfiguration;
using System.Net.Sockets;

namespace LORRIVEX.Comms.AccessEngine.Mobile.Server
{
    public class MobileTerminal
    {
        public MobileTerminal(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }
    }


}
