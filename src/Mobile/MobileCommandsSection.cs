/*
 * Implements IMobileCommandsSection with no members of its own. The class holds no state and its
 * constructor does nothing.
 */
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Managers.DeviceScanner;
using LORRIVEX.Comms.AccessEngine.Mobile.Server;
using LORRIVEX.Comms.DeviceConfiguration;
using LORRIVEX.Comms.DeviceScanner;
using LORRIVEX.Comms.Utils;

#pragma warning disable 1591

namespace LORRIVEX.Comms.AccessEngine.Mobile
{
    public class MobileCommandsSection : IMobileCommandsSection
    {
        public MobileCommandsSection()
        {
        }
    }
}
