// Stand-in for the outside LORRIVEX.Comms.DeviceScanner library (network scanner of LORRIVEX
// devices); it is not that library. It probes nothing: a scan reports the devices listed in
// PresentDevices on the first interface and, when all interfaces are used, those listed in
// OtherInterfaceDevices on the further ones.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LORRIVEX.Comms.DeviceScanner
{
    public class DeviceConfiguration
    {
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
        /// The devices on further network interfaces, one array per interface after the first;
        /// scanned only when UseAllNetworkInterfaces is set.
        /// </summary>
        public static readonly List<DeviceConfiguration[]> OtherInterfaceDevices = new List<DeviceConfiguration[]>();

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

            List<DeviceConfiguration[]> interfaces;
            lock (PresentDevices)
            {
                interfaces = new List<DeviceConfiguration[]> { PresentDevices.ToArray() };
                if (settings.UseAllNetworkInterfaces)
                {
                    interfaces.AddRange(OtherInterfaceDevices);
                }
            }
            int found = 0;
            for (int i = 0; i < interfaces.Count; i++)
            {
                foreach (DeviceConfiguration device in interfaces[i])
                {
                    found++;
                    if (DeviceFound != null)
                    {
                        DeviceFound(found, device);
                    }
                }
                if (ScanCompleted != null)
                {
                    ScanCompleted(found, interfaces[i], i + 1, interfaces.Count);
                }
            }
        }

        public void ScanAllAsync(GeneralSettings settings)
        {
            Task.Run(() => ScanAll(settings));
        }
    }
}
