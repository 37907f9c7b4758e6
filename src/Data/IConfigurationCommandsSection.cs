/*
 * Declares commands for discovering devices, reading and writing their configuration tree, and
 * setting device clocks.
 */
using System;
using LORRIVEX.Comms.AccessEngine.Data.Configuration;
using LORRIVEX.Comms.AccessEngine.Data.Configuration.Results;
using LORRIVEX.Comms.AccessEngine.Data.Enums;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// Device scanning, device configuration and time commands.
    /// </summary>
    public interface IConfigurationCommandsSection
    {
        void ScanDevices(int networkScanTimeoutInMiliseconds, string subnetMask, bool useAllNetworkInterfaces);

        void ScanDevicesAsync(int networkScanTimeoutInMiliseconds, string subnetMask, bool useAllNetworkInterfaces);

        /// <summary>
        /// The configuration port is optional when reading but must be passed, possibly as null,
        /// when writing; a write reports refusals through DeviceConfigurationResult.
        /// </summary>
        DeviceConfigurationData GetDeviceConfiguration(IDeviceInformation device, ushort? configurationPortNumber = null);

        DeviceConfigurationResult SetDeviceConfiguration(IDeviceInformation device, ushort? configurationPortNumber, ConfigurationItem configuration);

        /// <summary>
        /// Marked obsolete; the four methods below cover its three TimeSyncDeliveryMode choices and
        /// add custom time sent to chosen targets.
        /// </summary>
        [Obsolete("Please use the SetTimexxx and BroadcastTimexxx commands instead.")]
        void TimeSynchronize(string[] targetIPAddresses, bool UTCModeEnabled, int UDPPort,
                             TimeSyncDeliveryMode deliveryMode, int timeListenerPort, int timeServerTimeout, int timeServerPort, string timeServer, DateTime? customTime);

        /// <summary>
        /// Targeted setting defaults to device port 8216 over TCP. The broadcast forms use the same
        /// number as their UDP port, and the NTP forms default to server port 123 with a timeout of
        /// 5000.
        /// </summary>
        void SetTimeWithCustomTime(string[] targetIpAddresses, bool enableUtc, DateTime customTime, int devicePort = 8216, bool useTcp = true);

        void SetTimeWithNtp(string[] targetIpAddresses, bool enableUtc, string timeServer, int timeServerPort = 123, int timeServerTimeout = 5000, int devicePort = 8216, bool useTcp = true);

        void BroadcastTimeWithCustomTime(bool enableUtc, DateTime customTime, int udpPort = 8216);

        void BroadcastTimeWithNtp(bool enableUtc, string timeServer, int timeServerPort = 123, int timeServerTimeout = 5000, int udpPort = 8216);
    }
}
