/*
 * Implements IDeviceInformationMobile with only an empty parameterless constructor and no state.
 */
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Internal;
using LORRIVEX.Comms.DeviceConfiguration;

namespace LORRIVEX.Comms.AccessEngine.Mobile
{
    public class DeviceInformationMobile : IDeviceInformationMobile
    {
        public DeviceInformationMobile()
        {
        }

    }
}
