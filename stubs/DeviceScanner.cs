// Stand-in for the outside LORRIVEX.Comms.DeviceScanner library (network scanner of LORRIVEX
// devices); it is not that library. It probes nothing: a scan reports the devices listed in
// PresentDevices, on one interface.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LORRIVEX.Comms.DeviceScanner
{
    public class DeviceConfiguration
    {
        public string IPAddress { get; set; }

        public string DeviceModel { get; set; }
    }

    public class GeneralSettings
    {
        public int NetworkScanTimeout { get; set; }

        public string SubnetMask { get; set; }

        public bool UseAdvancedInterfaceSettings { get; set; }

        public bool UseAllNetworkInterfaces { get; set; }
    }

    public class LORRIVEXNetworkScanner
    {
        public delegate void ScanDone(int deviceFoundCount, DeviceConfiguration[] devices, int interfaceIndex, int interfacesCount);

        public delegate void DeviceDiscovered(int deviceFoundCount, DeviceConfiguration device);

        public delegate void ScanException(Exception ex);

        /// <summary>
        /// The devices a scan finds, as listed by whoever plays the network.
        /// </summary>
        public static readonly List<DeviceConfiguration> PresentDevices = new List<DeviceConfiguration>();

        /// <summary>
        /// When set, a scan fails with this exception instead of reporting devices.
        /// </summary>
        public static Exception ScanFailure;

        public ScanDone ScanCompleted;

        public DeviceDiscovered DeviceFound;

        public ScanException ScanFailed;

        public void ScanAll(GeneralSettings settings)
        {
            if (ScanFailure != null)
            {
                if (ScanFailed != null)
                {
                    ScanFailed(ScanFailure);
                }
                return;
            }

            DeviceConfiguration[] devices;
            lock (PresentDevices)
            {
                devices = PresentDevices.ToArray();
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (DeviceFound != null)
                {
                    DeviceFound(i + 1, devices[i]);
                }
            }
            if (ScanCompleted != null)
            {
                ScanCompleted(devices.Length, devices, 1, 1);
            }
        }

        public void ScanAllAsync(GeneralSettings settings)
        {
            Task.Run(() => ScanAll(settings));
        }
    }
}
