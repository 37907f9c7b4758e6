using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.DeviceConfiguration;
using LORRIVEX.Comms.DeviceScanner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LORRIVEX.Comms.AccessEngine.Managers.DeviceScanner
{
    using DeviceConfiguration = LORRIVEX.Comms.DeviceScanner.DeviceConfiguration;
    /// <summary>
    /// Runs network scans for the engine and forwards found devices to every adapter that has a
    /// configuration events section. Synchronous and asynchronous scans share one in-progress flag
    /// and one exception field.
    /// </summary>
    public class DeviceScannerManager
    {
        private AccessEngine _accessEngine;

        /// <summary>
        /// Last exception thrown by device scanner
        /// </summary>
        private Exception _scannerException;

        /// <summary>
        /// Specifies whether device scanner is running or not
        /// </summary>
        private bool _scannerInProgress = false;

        /// <summary>
        /// Asynchronous network scanner timeout timer
        /// </summary>
        private Timer _scannerAsyncTimeoutTimer;


        /// <summary>
        /// Cache of found device configurations
        /// </summary>
        private List<DeviceConfiguration> _scannedDevicesCache = new List<DeviceConfiguration>();

        public DeviceScannerManager(AccessEngine accessEngine)
        {            
            _accessEngine = accessEngine;
        }


        /// <summary>
        /// Searches local network for LORRIVEX IP addresses. Raises DevicesFound event when done
        /// or DevicesFoundException event if problem occured. Scanner searches only for LORRIVEX login
        /// service enabled devices
        /// </summary>
        /// <param name="networkScanTimeout">Time specified in miliseconds</param>
        /// <param name="subnetMask">Subnet mask of the network to scan</param>
        /// <param name="useAllNetworkInterfaces">Specify whether or not to use all network interfaces or only the first interface</param>
        public void ScanDevices(int networkScanTimeout, string subnetMask, bool useAllNetworkInterfaces)
        {
            int maskPart;
            string[] maskParts = subnetMask.Split('.');
            bool maskOk = false;
            subnetMask = subnetMask.Trim();
            if (maskParts.Length == 4 && maskParts.All(x => int.TryParse(x, out maskPart)))
            { maskOk = true; }

            if (!maskOk) throw new Exception("Invalid subnet specified. Subnet must be in the form x.x.x.x or specify 0.0.0.0 for all subnets.");
            if (networkScanTimeout < 1000) throw new Exception("Network scan timeout too small. Minimum is 1000ms");
            if (_scannerInProgress) throw new Exception("Scanner is already running");

            // The finally clears the in-progress flag even when ScanAll throws; a failure reported
            // through ScanFailed is rethrown only if it arrived before ScanAll returned.
            try
            {
                _scannerInProgress = true;
                LORRIVEXNetworkScanner networkScanner = new LORRIVEXNetworkScanner();
                GeneralSettings scanSettings = new GeneralSettings()
                {
                    NetworkScanTimeout = networkScanTimeout,
                    SubnetMask = subnetMask,
                    UseAdvancedInterfaceSettings = true,
                    UseAllNetworkInterfaces = useAllNetworkInterfaces
                };

                // Cleared before the scan so an error from an earlier scan is not rethrown.
                _scannerException = null;
                networkScanner.ScanFailed += new LORRIVEXNetworkScanner.ScanException(networkScanner_ScanFailed);
                networkScanner.ScanCompleted += new LORRIVEXNetworkScanner.ScanDone(networkScanner_ScanCompleted);
                networkScanner.ScanAll(scanSettings);
            }
            finally
            {
                _scannerInProgress = false;
            }

            if (_scannerException!=null)
                throw _scannerException;
        }

        /// <summary>
        /// Starts device search on all interfaces
        /// </summary>
        /// <param name="networkScanTimeout"></param>
        /// <param name="subnetMask"></param>
        /// <param name="useAllNetworkInterfaces"></param>
        public void ScanDevicesAsync(int networkScanTimeout, string subnetMask, bool useAllNetworkInterfaces)
        {
            int maskPart;
            string[] maskParts = subnetMask.Split('.');
            bool maskOk = false;
            if (_scannerInProgress) throw new Exception("Scanner is already running");
            subnetMask = subnetMask.Trim();
            if (maskParts.Length == 4 && maskParts.All(x => int.TryParse(x, out maskPart)))
            { maskOk = true; }

            if (!maskOk) throw new Exception("Invalid subnet specified. Subnet must be in the form x.x.x.x or specify 0.0.0.0 for all subnets.");
            if (networkScanTimeout < 1000) throw new Exception("Network scan timeout too small. Minimum is 1000ms");

            _scannerInProgress = true;
            // A timer left by an earlier async scan would clear this scan's flag and timer.
            if (_scannerAsyncTimeoutTimer != null) _scannerAsyncTimeoutTimer.Dispose();
            // One-shot timer: period Timeout.Infinite, so it fires once after the scan timeout and
            // clears the in-progress flag even if no completion event arrives.
            _scannerAsyncTimeoutTimer = new Timer(ScannerTimeoutTimer_Tick, null, networkScanTimeout, Timeout.Infinite);
            LORRIVEXNetworkScanner networkScanner = new LORRIVEXNetworkScanner();
            GeneralSettings scanSettings = new GeneralSettings() {
                NetworkScanTimeout = networkScanTimeout,
                SubnetMask = subnetMask,
                UseAdvancedInterfaceSettings = true,
                UseAllNetworkInterfaces = useAllNetworkInterfaces
            };

            _scannerException = null;
            networkScanner.DeviceFound += new LORRIVEXNetworkScanner.DeviceDiscovered(networkScanner_DeviceFound);
            networkScanner.ScanFailed += new LORRIVEXNetworkScanner.ScanException(networkScanner_ScanFailed);
            // The async completion only clears the flag; devices reach adapters one at a time
            // through DeviceFound, and the device cache is not filled.
            networkScanner.ScanCompleted += new LORRIVEXNetworkScanner.ScanDone(networkScanner_ScanCompletedAsync);
            networkScanner.ScanAllAsync(scanSettings);
        }

        private void ScannerTimeoutTimer_Tick(object state)
        {
            _scannerInProgress = false;
            _scannerAsyncTimeoutTimer.Dispose();
            _scannerAsyncTimeoutTimer = null;
        }


        /// <summary>
        /// Collects devices found per interface and notifies adapters after the last interface
        /// </summary>
        /// <param name="devices"></param>
        private void networkScanner_ScanCompleted(int deviceFoundCount, DeviceConfiguration[] devices, int interfaceIndex, int interfacesCount)
        {
            // Interface index counts from 1: the first call empties the cache and the call with
            // index equal to the count notifies. With 3 interfaces, calls 1, 2 and 3 add devices
            // and only call 3 sends all of them.
            if (interfaceIndex == 1)
                _scannedDevicesCache.Clear();

            _scannedDevicesCache.AddRange(devices);

            if (interfaceIndex == interfacesCount)
            {
                foreach (var pair in _accessEngine.Adapters)
                {
                    if (pair.Value.ConfigurationEventsSection != null)
                    {
                        // Adapters receive the cache list itself, which the first interface of the
                        // next synchronous scan empties.
                        pair.Value.ConfigurationEventsSection.DevicesFoundNotification(_scannedDevicesCache);
                    }
                }
            }
        }

        private void networkScanner_ScanCompletedAsync(int deviceFoundCount, DeviceConfiguration[] devices, int interfaceIndex, int interfacesCount)
        {
            // As in the blocking scan, the scan is done after its last interface.
            if (interfaceIndex == interfacesCount)
                _scannerInProgress = false;
        }

        /// <summary>
        /// Catch scanner scanning exception
        /// </summary>
        /// <param name="ex"></param>
        private void networkScanner_ScanFailed(Exception ex)
        {
            // Only the latest failure is kept; an earlier one in the same scan is logged and then
            // overwritten.
            Logging.ApplicationLogger.LogError("Error occured during network scan", ex);
            _scannerException = ex;
        }

        private void networkScanner_DeviceFound(int deviceFoundCount, DeviceConfiguration device)
        {
            foreach (var pair in _accessEngine.Adapters)
            {
                if (pair.Value.ConfigurationEventsSection != null)
                {
                    pair.Value.ConfigurationEventsSection.SingleDeviceFoundNotification(device);
                }
            }
        }

    }
}
