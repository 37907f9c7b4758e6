using System;
using System.Collections.Generic;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// The engine as an adapter sees it: building device descriptors, adding and removing
    /// managed devices, and the command sections. Implemented by AccessEngine.
    /// </summary>
    public interface IAccessEngine
    {
        IEnumerable<IDeviceInformation> ManagedDevices { get; }

        ICardReaderCommandsSection CardReaderCommandsSection { get; }

        IAccessCommandsSection AccessCommandsSection { get; }

        IFunlineCommandsSection FunlineCommandsSection { get; }

        IMobileCommandsSection MobileCommandsSection { get; }

        INetWriterCommandsSection NetWriterCommandsSection { get; }

        IGATIO055CommandsSection GATIO055CommandsSection { get; }

        IConfigurationCommandsSection ConfigurationCommandsSection { get; }

        IDeviceInformation CreateFunlineDevice(ManagedDeviceType deviceType,
            string ownerClientName, string remoteLocation, int tcpPort = 8000, byte address = 0xFF, bool isOnline = true);

        IDeviceInformation CreateAccessDevice(ManagedDeviceType deviceType, string ownerClientName, string remoteLocation,
            int tcpPort = 8226, byte address = 255, bool useFIUIdentification = false);

        IDeviceInformation CreateCardReaderDevice(ManagedDeviceType deviceType, string ownerClientName,
            byte comPort = 0, string serialNumber = "", bool autoScan = false, string masterKey = "", byte lockerSegmentBlock = 4);

        IDeviceInformation CreateNetWriterDevice(ManagedDeviceType deviceType, string ownerClientName,
            string remoteLocation, uint remotePort, string serialNumber = "");

        IDeviceInformation CreateGATIO055Device(ManagedDeviceType deviceType,
            string ownerClientName, string remoteLocation, uint tcpPort);

        IDeviceInformation CreateMobileDevice(string ownerClientName);

        bool AddManagedDevice(Guid adapterId, IDeviceInformation device, string uniqueId);

        bool RemoveManagedDevice(IDeviceInformation device);

        IDeviceInformation GetDeviceInformationByUniqueId(string uniqueId);
    }
}
