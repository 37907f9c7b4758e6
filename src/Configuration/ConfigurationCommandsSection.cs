using System;
using System.Linq;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Data.Configuration;
using LORRIVEX.Comms.AccessEngine.Data.Configuration.Results;
using LORRIVEX.Comms.AccessEngine.Data.Enums;
using LORRIVEX.Comms.AccessEngine.Managers.Configuration;
using LORRIVEX.Comms.AccessEngine.Managers.DeviceScanner;
using LORRIVEX.Comms.DeviceConfiguration.TimeSynchronizer;

namespace LORRIVEX.Comms.AccessEngine.Configuration
{
    /// <summary>
    /// Every public call locks this instance, so scans, configuration reads and writes and time
    /// commands issued through the same section run one at a time.
    /// </summary>
    public class ConfigurationCommandsSection : IConfigurationCommandsSection
    {
        private DeviceScannerManager _deviceScannerManager;
        private ConfigurationManager _configurationManager;

        /// <summary>
        /// Initializes a new ConfigurationCommandsSection class instance
        /// </summary>
        /// <param name="accessEngine"></param>
        public ConfigurationCommandsSection(AccessEngine accessEngine)
        {
            _deviceScannerManager = new DeviceScannerManager(accessEngine);
            _configurationManager = new ConfigurationManager();
        }

        /// <summary>
        /// Scans the network for devices
        /// </summary>
        public void ScanDevices(int networkScanTimeoutInMiliseconds, string subnetMask, bool useAllNetworkInterfaces)
        {
            // The lock only serialises callers of this section; whether the asynchronous scan
            // below still runs after the lock is released depends on the scanner manager.
            lock (this)
            {
                _deviceScannerManager.ScanDevices(networkScanTimeoutInMiliseconds, subnetMask, useAllNetworkInterfaces);
            }
        }

        /// <summary>
        /// Scans the network in asinc mode for devices
        /// </summary>
        public void ScanDevicesAsync(int networkScanTimeoutInMiliseconds, string subnetMask, bool useAllNetworkInterfaces)
        {
            lock (this)
            {
                _deviceScannerManager.ScanDevicesAsync(networkScanTimeoutInMiliseconds, subnetMask, useAllNetworkInterfaces);
            }
        }

        /// <summary>
        /// Gets the configuration of the specified device
        /// </summary>
        public DeviceConfigurationData GetDeviceConfiguration(IDeviceInformation device, ushort? configurationPortNumber = null)
        {
            var result = new DeviceConfigurationData();
            lock (this)
            {
                // The configuration is read inside the lock, but the result object is built and
                // returned outside it.
                result.Configuration = _configurationManager.GetDeviceConfiguration(device, configurationPortNumber);
            }
            return result;
        }
        
        /// <summary>
        /// Sets the configuration for the specified device.
        /// </summary>
        /// <param name="device">The configuration of this device will be modified.</param>
        /// <param name="configurationPortNumber">Alternate port for establishing a connection with the device.</param>
        /// <param name="configuration">Contains the new configuration.</param>
        /// <returns>A result object containing information about the outcome of the operation.</returns>
        public DeviceConfigurationResult SetDeviceConfiguration(IDeviceInformation device, ushort? configurationPortNumber, ConfigurationItem configuration)
        {
            var result = new DeviceConfigurationResult();

            lock (this)
            {
                result.Errors = this._configurationManager.SetDeviceConfiguration(device, configurationPortNumber, configuration);
                // A null or empty error list both count as success, so the manager may signal
                // success either way.
                result.IsSuccessfull = result.Errors == null || !result.Errors.Any();
            }

            return result;
        }

        [Obsolete("Please use the SetTimexxx and BroadcastTimexxx commands instead.")]
        public void TimeSynchronize(string[] targetIPAddresses, bool UTCModeEnabled, int UDPPort,
                                           TimeSyncDeliveryMode deliveryMode, int timeListenerPort, int timeServerTimeout, int timeServerPort, string timeServer, DateTime? customTime)
        {
            lock (this)
            {
                // Targets live on the shared TimeSynchronizer singleton, so each call clears the
                // previous call's list before filling its own.
                TimeSynchronizer.Instance.Targets.Clear();
                if (targetIPAddresses != null)
                {
                    try
                    {
                        // Any parse failure, including a null entry, is rethrown as one generic
                        // exception; targets parsed before the bad entry stay in the list.
                        foreach (string ipAddress in targetIPAddresses)
                        {
                            TimeSynchronizer.Instance.Targets.Add(System.Net.IPAddress.Parse(ipAddress));
                        }
                    }
                    catch
                    {
                        throw new Exception("IP addresses specified in targets are invalid");
                    }
                }

                TimeSynchronizer.Instance.UTCModeEnabled = UTCModeEnabled;
                // Zero or negative port and timeout values leave the singleton's current setting
                // unchanged instead of overwriting it.
                if (UDPPort > 0)
                {
                    TimeSynchronizer.Instance.UDPPort = UDPPort;
                }
                switch (deliveryMode)
                {
                    case TimeSyncDeliveryMode.BroadcastWithNtp:
                        TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.BroadcastSyncSignal;
                        break;
                    case TimeSyncDeliveryMode.BroadcastWithCustomTime:
                        TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.CustomTime;
                        break;
                    case TimeSyncDeliveryMode.SyncWithNtp:
                        TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.TargetSyncSignal;
                        break;
                    default:
                        // Any delivery mode other than the three mapped here is rejected before
                        // any signal is sent.
                        throw new NotImplementedException();
                }
                if (timeListenerPort > 0)
                {
                    TimeSynchronizer.Instance.TimeListenerPort = timeListenerPort;
                }
                if (timeServerTimeout > 0)
                {
                    TimeSynchronizer.Instance.TimeServerTimeout = timeServerTimeout;
                }
                if (timeServerPort > 0)
                {
                    TimeSynchronizer.Instance.TimeServerPort = timeServerPort;
                }
                TimeSynchronizer.Instance.TimeServer = timeServer;
                // DateTime.MinValue is the value stored when no custom time is given; the NTP
                // methods below store the same value.
                TimeSynchronizer.Instance.CustomTime = customTime.HasValue ? customTime.Value : DateTime.MinValue;
                // One sync signal is generated per IPv4 address of every interface that is up and
                // not loopback, so a host with two such addresses sends twice.
                foreach (System.Net.NetworkInformation.NetworkInterface net in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (net.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && net.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in net.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                TimeSynchronizer.Instance.GenerateSyncSignal(ip.Address);
                            }
                        }
                    }
                }
            }
        }

        // Set, Sync
        /// <summary>
        /// Sets the time for the specified devices, using a custom time.
        /// </summary>
        /// <param name="targetIpAddresses">The targeted device IP addresses.</param>
        /// <param name="enableUtc">True if the device should use UTC time.</param>
        /// <param name="customTime">Represents the value to be used as the custom time.</param>
        /// <param name="devicePort">The device port to be used to send the command. The default value is 8216.</param>
        /// <param name="useTcp">True to set time using the TCP protocol. False to use UDP. Default value is True.</param>
        public void SetTimeWithCustomTime(string[] targetIpAddresses, bool enableUtc, DateTime customTime, int devicePort = 8216, bool useTcp = true)
        {
            lock (this)
            {
                // Start from an empty target list so targets from an earlier call are never
                // reused.
                TimeSynchronizer.Instance.Targets.Clear();

                // A null address array leaves the target list empty; what the synchronizer then
                // sends to is decided inside TimeSynchronizer.
                if (targetIpAddresses != null)
                {
                    foreach (string ipAddress in targetIpAddresses)
                    {
                        System.Net.IPAddress parsedIpAddress;
                        if (System.Net.IPAddress.TryParse(ipAddress, out parsedIpAddress))
                        {
                            TimeSynchronizer.Instance.Targets.Add(parsedIpAddress);
                        }
                        else
                        {
                            // On an invalid address the list is emptied before throwing, so no
                            // partial target set is left on the singleton.
                            TimeSynchronizer.Instance.Targets.Clear();
                            throw new ArgumentException("The specified IP address is invalid: " + ipAddress);
                        }
                    }
                }

                TimeSynchronizer.Instance.UTCModeEnabled = enableUtc;
                // Unlike the obsolete method, the port is stored as given, with no check for zero
                // or negative values.
                TimeSynchronizer.Instance.UDPPort = devicePort;
                // TargetSyncSignal is used even though a custom time is set; CustomTime being
                // other than DateTime.MinValue is what sets this call apart from SetTimeWithNtp.
                TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.TargetSyncSignal;
                TimeSynchronizer.Instance.CustomTime = customTime;
                TimeSynchronizer.Instance.UseTcpIpProtocol = useTcp;

                // All settings must be on the singleton before this loop, because
                // GenerateSyncSignal reads them when it is called for each local address.
                foreach (System.Net.NetworkInformation.NetworkInterface net in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (net.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && net.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in net.GetIPProperties().UnicastAddresses)
                        {
                            // Only IPv4 local addresses are used; IPv6 addresses on the same
                            // interface are skipped.
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                TimeSynchronizer.Instance.GenerateSyncSignal(ip.Address);
                            }
                        }
                    }
                }
            }
        }

        // Set, Sync
        /// <summary>
        /// Sets the time for the specified devices, using the specified NTP time server.
        /// </summary>
        /// <param name="targetIpAddresses">The targeted device IP addresses.</param>
        /// <param name="enableUtc">True if the device should use UTC time.</param>
        /// <param name="timeServerPort">The port to be used to connect to the time server. This value is not checked and is set as provided.</param>
        /// <param name="devicePort">The device port to be used to send the command. The default value is 8216.</param>
        /// <param name="timeServerTimeout">The maximum time to wait before a received packet from the time server.</param>
        /// <param name="timeServer">The uri of the time server.</param>
        /// <param name="useTcp">True to set time using the TCP protocol. False to use UDP. Default value is True.</param>
        public void SetTimeWithNtp(string[] targetIpAddresses, bool enableUtc, string timeServer, int timeServerPort = 123, int timeServerTimeout = 5000, int devicePort = 8216, bool useTcp = true)
        {
            lock (this)
            {
                TimeSynchronizer.Instance.Targets.Clear();

                if (targetIpAddresses != null)
                {
                    foreach (string ipAddress in targetIpAddresses)
                    {
                        System.Net.IPAddress parsedIpAddress;
                        if (System.Net.IPAddress.TryParse(ipAddress, out parsedIpAddress))
                        {
                            TimeSynchronizer.Instance.Targets.Add(parsedIpAddress);
                        }
                        else
                        {
                            TimeSynchronizer.Instance.Targets.Clear();
                            throw new ArgumentException("The specified IP address is invalid: " + ipAddress);
                        }
                    }
                }

                TimeSynchronizer.Instance.TimeServer = timeServer;
                // Port and timeout are stored unchecked, so a value of 0 reaches the synchronizer
                // as given.
                TimeSynchronizer.Instance.TimeServerPort = timeServerPort;
                TimeSynchronizer.Instance.TimeServerTimeout = timeServerTimeout;
                TimeSynchronizer.Instance.UTCModeEnabled = enableUtc;
                TimeSynchronizer.Instance.UDPPort = devicePort;
                TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.TargetSyncSignal;
                // Resetting CustomTime to DateTime.MinValue keeps a time left by an earlier
                // custom-time call from being sent instead of the server time.
                TimeSynchronizer.Instance.CustomTime = DateTime.MinValue;
                TimeSynchronizer.Instance.UseTcpIpProtocol = useTcp;

                foreach (System.Net.NetworkInformation.NetworkInterface net in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (net.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && net.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in net.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                TimeSynchronizer.Instance.GenerateSyncSignal(ip.Address);
                            }
                        }
                    }
                }
            }
        }

        // Broadcast, NtpSync
        /// <summary>
        /// Sets the time for the devices that are listening for Sync commands, using the specified time.
        /// </summary>
        /// <param name="enableUtc">True if the device should use UTC time.</param>
        /// <param name="customTime">Represents the value to be used as the custom time.</param>
        /// <param name="udpPort">The device port to be used to send the command. The default value is 8216.</param>
        public void BroadcastTimeWithCustomTime(bool enableUtc, DateTime customTime, int udpPort = 8216)
        {
            lock (this)
            {
                TimeSynchronizer.Instance.UTCModeEnabled = enableUtc;
                TimeSynchronizer.Instance.UDPPort = udpPort;
                // The broadcast methods do not touch Targets or UseTcpIpProtocol, so whatever an
                // earlier call left on the singleton stays in effect.
                TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.BroadcastSyncSignal;
                TimeSynchronizer.Instance.CustomTime = customTime;

                foreach (System.Net.NetworkInformation.NetworkInterface net in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (net.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && net.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in net.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                TimeSynchronizer.Instance.GenerateSyncSignal(ip.Address);
                            }
                        }
                    }
                }
            }
        }

        // Broadcast, NtpSync
        /// <summary>
        /// Sets the time for the devices that are listening for Sync commands, using the specified NTP time server.
        /// </summary>
        /// <param name="enableUtc">True if the device should use UTC time.</param>
        /// <param name="timeServerPort">The port to be used to connect to the time server. This value is not checked and is set as provided.</param>
        /// <param name="udpPort">The device port to be used to send the command. The default value is 8216.</param>
        /// <param name="timeServerTimeout">The maximum time to wait before a received packet from the time server.</param>
        /// <param name="timeServer">The uri of the time server.</param>
        public void BroadcastTimeWithNtp(bool enableUtc, string timeServer, int timeServerPort = 123, int timeServerTimeout = 5000, int udpPort = 8216)
        {
            lock (this)
            {
                TimeSynchronizer.Instance.TimeServer = timeServer;
                TimeSynchronizer.Instance.TimeServerPort = timeServerPort;
                TimeSynchronizer.Instance.TimeServerTimeout = timeServerTimeout;
                TimeSynchronizer.Instance.UTCModeEnabled = enableUtc;
                TimeSynchronizer.Instance.UDPPort = udpPort;
                TimeSynchronizer.Instance.UDPMode = TimeSynchronizer.UDPModes.BroadcastSyncSignal;
                // Clears any custom time left by an earlier call so the time server value is used.
                TimeSynchronizer.Instance.CustomTime = DateTime.MinValue;

                foreach (System.Net.NetworkInformation.NetworkInterface net in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (net.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && net.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in net.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                TimeSynchronizer.Instance.GenerateSyncSignal(ip.Address);
                            }
                        }
                    }
                }
            }
        }
    }
}
